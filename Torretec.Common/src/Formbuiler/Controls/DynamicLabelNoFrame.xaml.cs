/*
 * Builds a label view for one form-builder control, with no frame around it. Visibility is bound
 * to a per-control entry on the form-builder context. Styling is applied in a fixed order.
 * Class-name keywords come first and pick a preset background and white text. One keyword replaces
 * the plain text with a notice made of tappable links and phone numbers. After that, explicit hex
 * colors on the control override whatever the class names chose.
 */
using System;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Torretec.Common.Formbuiler.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicLabelNoFrame : ContentView
    {
        /// <summary>
        /// Holds the control this view is bound to. Its default is null and the binding mode is
        /// one-way.
        /// </summary>
        public static BindableProperty FormsBindingObjectProperty = BindableProperty.Create("FormsBindingObject", typeof(TorretecControl), typeof(DynamicEntry), default(TorretecControl), BindingMode.OneWay);

        public TorretecControl FormsBindingObject
        {
            get { return (TorretecControl)GetValue(FormsBindingObjectProperty); }
            set
            {
                // Assigning an equal value returns early, so neither SetValue nor the change
                // notification runs.
                if (Equals(FormsBindingObject, value))
                {
                    return;
                }

                SetValue(FormsBindingObjectProperty, value);
                // Raised after SetValue stores the new value, so any listener reads the updated
                // control.
                OnPropertyChanged("FormsBindingObject");
            }
        }

        public DynamicLabelNoFrame(TorretecControl control, ITorretecFormBuilderContext context)
        {
            InitializeComponent();

            // Set before the binding below, so its path is resolved against the form-builder
            // context.
            BindingContext = context;

            // The path indexes ControlVisibility by the control's id. An id of "abc" gives
            // ControlVisibility[abc]. Because the binding is two-way, setting IsVisible on this
            // view also writes back to that entry.
            this.SetBinding(IsVisibleProperty, $"ControlVisibility[{control.BindingControlId}]", BindingMode.TwoWay);

            // Plain text is set first. The covid-notice branch later clears it and uses formatted
            // text instead.
            controlLabel.Text = control.Text;
            controlLabel.HorizontalTextAlignment = TextAlignment.Center;

            // The null check guards the ToLower calls. With no class name, only the explicit color
            // fields below can style the view.
            if (control.ClassName != null)
            {
                // The match is a case-insensitive substring test, and only the first matching
                // keyword applies. For example, "Big MFX-Red" lowers to contain "mfx-red" and gets
                // the error background.
                if (control.ClassName.ToLower().Contains("mfx-green"))
                {
                    // The cast assumes the application resources hold a Color under this key.
                    ControlStack.BackgroundColor = (Color)Application.Current.Resources["GreenColor"];
                    controlLabel.TextColor = Color.White;
                }
                else if (control.ClassName.ToLower().Contains("mfx-red"))
                {
                    ControlStack.BackgroundColor = (Color)Application.Current.Resources["ErrorColor"];
                    controlLabel.TextColor = Color.White;
                }
                else if (control.ClassName.ToLower().Contains("mfx-notice"))
                {
                    ControlStack.BackgroundColor = (Color)Application.Current.Resources["ErrorColor"];
                    controlLabel.TextColor = Color.White;
                }
                else if (control.ClassName.ToLower().Contains("mfx-covidnotice"))
                {
                    ControlStack.BackgroundColor = (Color)Application.Current.Resources["ErrorColor"];
                    controlLabel.TextColor = Color.White;

                    // Builds eight spans in reading order. Plain white text alternates with
                    // tappable web links and phone numbers.
                    var f = new FormattedString();

                    var span1 = new Span { Text = "For additional information regarding COVID-19, please visit the World Health Organization (WHO) website at ", TextColor = Color.White };

                    Span span2 = new Span { Text = "www.who.int ", TextDecorations = TextDecorations.Underline, TextColor = Color.FromHex("#0000EE") };

                    // Tapping the underlined span opens its address through the platform launcher.
                    span2.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(async () => await Launcher.OpenAsync("https://www.who.int"))
                    });

                    var span3 = new Span { Text = "or the National Institute for Communicable Diseases (NICD) website at ", TextColor = Color.White };

                    Span span4 = new Span { Text = "www.nicd.ac.za ", TextDecorations = TextDecorations.Underline, TextColor = Color.FromHex("#0000EE") };

                    span4.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(async () => await Launcher.OpenAsync("https://www.nicd.ac.za"))
                    });
                    var span5 = new Span { Text = "or contact the NICD public toll free numbers:", TextColor = Color.White };

                    // No TextColor is set here, so this span keeps the label's white text color
                    // set above.
                    Span span6 = new Span { Text = "0800 02 99 99" };

                    span6.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command( () =>
                                               {
                                                   // Any exception from dialing is caught and ignored,
                                                   // so a tap on a device that cannot dial does nothing
                                                   // instead of throwing.
                                                   try
                                                   {
                                                       PhoneDialer.Open("0800029999");
                                                   } 
                                                   catch (ArgumentNullException ex)
                                                   {
                                                   }
                                                   catch (FeatureNotSupportedException fbsEx)
                                                   {
                                                   }
                                                   catch (Exception ex)
                                                   {
                                                   }
                                               })
                    });

                    var span7 = new Span { Text = "or", TextColor = Color.White };

                    Span span8 = new Span { Text = "0800 11 11 32" };
                    // Uses the same guarded dialing pattern for the second number.
                    span8.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(() =>
                                              {
                                                  try
                                                  {
                                                      PhoneDialer.Open("0800111132");
                                                  }
                                                  catch (ArgumentNullException ex)
                                                  {
                                                  }
                                                  catch (FeatureNotSupportedException fbsEx)
                                                  {
                                                  }
                                                  catch (Exception ex)
                                                  {
                                                  }
                                              })
                    });

                    // The order of these Add calls is the order the spans are shown.
                    f.Spans.Add(span1);
                    f.Spans.Add(span2);
                    f.Spans.Add(span3);
                    f.Spans.Add(span4);
                    f.Spans.Add(span5);
                    f.Spans.Add(span6);
                    f.Spans.Add(span7);
                    f.Spans.Add(span8);

                    // Text is cleared so the formatted spans are what the label displays.
                    controlLabel.Text = null;

                    controlLabel.FormattedText = f;
                }

                // This test is case-sensitive, unlike the color checks above. It runs whichever
                // color branch matched, so "Html-Text" would not switch the label to HTML.
                if (control.ClassName.Contains("html-text"))
                {
                    controlLabel.TextType = TextType.Html;
                }
            }

            // Runs after the class-name styling, so an explicit background replaces any preset
            // color and forces white text.
            if (!string.IsNullOrEmpty(control.BackgroundColor))
            {
                ControlStack.BackgroundColor = Color.FromHex(control.BackgroundColor);
                controlLabel.TextColor = Color.White;
            }

            // Text color is applied last. For example, a class of "mfx-green" with BackgroundColor
            // "#000000" and TextColor "#FF0000" ends with a black background and red text.
            if (!string.IsNullOrEmpty(control.TextColor))
            {
                controlLabel.TextColor = Color.FromHex(control.TextColor);
            }
        }
    }
}
