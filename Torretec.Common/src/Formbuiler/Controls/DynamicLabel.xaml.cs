/*
 * Builds a read-only form view from a TorretecControl description, bound to a shared
 * ITorretecFormBuilderContext whose ControlVisibility dictionary drives whether each control is
 * shown. The constructor styles the label by text length, then by CSS-like class names, then by
 * explicit colours, with each later step able to override the earlier one. When the control has
 * inner controls, the label becomes a group: a coloured header frame is added, and each child is
 * given a visibility entry and built through ControlFactory into the same stack.
 * FormsBindingObject exposes a bindable TorretecControl slot on the view.
 */
using System;
using Torretec.Common.FormBuilder;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Torretec.Common.Formbuiler.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicLabel : ContentView
    {
        public DynamicLabel(TorretecControl control, ITorretecFormBuilderContext context)
        {
            InitializeComponent();
            this.BindingContext = context;
            // Binds visibility to the context's ControlVisibility indexer under this control's
            // BindingControlId, so a control with id "q1" follows ControlVisibility["q1"]; the
            // binding is two-way, so changing IsVisible on the view writes back to that entry.
            this.SetBinding(IsVisibleProperty, "ControlVisibility[" + control.BindingControlId + "]", BindingMode.TwoWay);


            controlLabel.Text = control.Text;
            // Both null and an empty list count as having no children here. A non-null empty list
            // still reaches the group-building block further down, which then adds a header with
            // no children.
            if (control.InnerControls == null || control.InnerControls.Count == 0)
            {
                // Texts of 60 or more characters get small, compact styling. Shorter texts are
                // treated as headings: large, bold, centred and indented on the left.
                if (control.Text.Length >= 60)
                {
                    controlLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                    ControlStack.Padding = new Thickness(10);
                    labelStack.Padding = new Thickness(5);
                    frmLbl.CornerRadius = 5;
                }
                else
                {
                    controlLabel.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
                    controlLabel.FontAttributes = FontAttributes.Bold;

                    controlLabel.HorizontalTextAlignment = TextAlignment.Center;
                    labelStack.Padding = new Thickness(25, 10, 10, 10);
                }
            }
            if (control.ClassName != null)
            {
                // Class names are lower-cased before matching and tested in order, so only the
                // first matching style among these four is applied; for example "MFX-Green
                // mfx-red" gets the green style.
                if (control.ClassName.ToLower().Contains("mfx-green"))
                {
                    // These resource keys are looked up in the application's resource dictionary
                    // at construction time, so they must be present before any such control is
                    // built.
                    frmLbl.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["GreenColor"];
                    controlLabel.TextColor = Color.White;
                }
                else if (control.ClassName.ToLower().Contains("mfx-red"))
                {
                    frmLbl.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["ErrorColor"];
                    controlLabel.TextColor = Color.White;
                }
                else if (control.ClassName.ToLower().Contains("mfx-notice"))
                {
                    frmLbl.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["ErrorColor"];
                    controlLabel.TextColor = Color.White;
                    frmLbl.CornerRadius = 0;
                }
                else if (control.ClassName.ToLower().Contains("mfx-covidnotice"))
                {
                    frmLbl.CornerRadius = 0;
                    frmLbl.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["ErrorColor"];
                    controlLabel.TextColor = Color.White;
                    // Replaces the plain text with a fixed notice made of eight spans: white
                    // explanatory text, alternating with tappable links and phone numbers shown in
                    // link blue or default colour.
                    var formattedString = new FormattedString();
                    var noticetxt = new Span
                    {
                        Text = "For additional information regarding COVID-19, please visit the World Health Organization (WHO) website at ",
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        TextColor = Color.White,

                    };
                    var span = new Span
                    {
                        Text = "www.who.int ",
                        TextDecorations = TextDecorations.Underline,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        TextColor = Color.FromHex("#0000EE"),
                    };

                    // Tapping this span opens the first site through the platform launcher; the
                    // command is async and is not awaited by the tap itself.
                    span.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(async () => await Launcher.OpenAsync("https://www.who.int")),
                    });
                    var nicdw = new Span
                    {
                        Text = "or the National Institute for Communicable Diseases (NICD) website at ",
                        TextColor = Color.White,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    };
                    var nicd = new Span
                    {
                        Text = "www.nicd.ac.za ",
                        TextDecorations = TextDecorations.Underline,
                        TextColor = Color.FromHex("#0000EE"),
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    };

                    nicd.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(async () => await Launcher.OpenAsync("https://www.nicd.ac.za")),
                    });
                    var nicdp = new Span
                    {
                        Text = "or contact the NICD public toll free numbers: ",
                        TextColor = Color.White,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    };
                    var nicdp1 = new Span
                    {
                        Text = "0800 02 99 99 ",

                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    };
                    // The dial command swallows every exception, including unsupported-device
                    // errors, so a tap that cannot dial does nothing visible.
                    nicdp1.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(() =>
                        {
                            try
                            {
                                PhoneDialer.Open("0800029999");
                            }
                            catch (ArgumentNullException)
                            {
                                // Number was null or white space
                            }
                            catch (FeatureNotSupportedException)
                            {
                                // Phone Dialer is not supported on this device.
                            }
                            catch (Exception)
                            {
                                // Other error has occurred
                            }
                        }),
                    });
                    var nicdp2 = new Span
                    {
                        Text = "or",
                        TextColor = Color.White,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    };
                    var nicdp3 = new Span
                    {
                        Text = " 0800 11 11 32",

                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    };
                    nicdp3.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(() =>
                        {
                            try
                            {
                                PhoneDialer.Open("0800111132");
                            }
                            catch (ArgumentNullException)
                            {
                                // Number was null or white space
                            }
                            catch (FeatureNotSupportedException)
                            {
                                // Phone Dialer is not supported on this device.
                            }
                            catch (Exception)
                            {
                                // Other error has occurred
                            }
                        }),
                    });
                    // Spans render in the order they are added, so this order fixes the reading
                    // order of the notice.
                    formattedString.Spans.Add(noticetxt);
                    formattedString.Spans.Add(span);
                    formattedString.Spans.Add(nicdw);
                    formattedString.Spans.Add(nicd);
                    formattedString.Spans.Add(nicdp);
                    formattedString.Spans.Add(nicdp1);
                    formattedString.Spans.Add(nicdp2);
                    formattedString.Spans.Add(nicdp3);

                    // Clears the plain text assigned earlier so that only the formatted notice is
                    // shown.
                    controlLabel.Text = null;
                    controlLabel.FormattedText = formattedString;
                }
                // Unlike the style checks above, this match is case-sensitive, and it is tested
                // independently, so it can combine with any of them.
                if (control.ClassName.Contains("html-text"))
                    controlLabel.TextType = TextType.Html;
            }


            // An explicit background colour is applied after class styling, so it overrides any
            // class colour and also forces white text. A colour set explicitly in the next step
            // then overrides that white.
            if (!string.IsNullOrEmpty(control.BackgroundColor))
            {
                frmLbl.BackgroundColor = Color.FromHex(control.BackgroundColor);
                controlLabel.TextColor = Color.White;
            }
            if (!string.IsNullOrEmpty(control.TextColor))
            {
                controlLabel.TextColor = Color.FromHex(control.TextColor);
            }

            if (control.InnerControls != null)
            {
                var stackGroup = new StackLayout();
                var accordionFrame = new Frame()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(5),
                    BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["GroupHeaderColor"],
                    Margin = new Thickness(0, 0, 0, 0)
                };
                // The header repeats the label's current text, which is the control's text unless
                // the notice branch cleared it.
                accordionFrame.Content = new Label()
                {
                    Text = controlLabel.Text,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold
                };
                stackGroup.Children.Add(accordionFrame);

                labelStack.Children.Add(stackGroup);
                foreach (var innerControl in control.InnerControls)
                {
                    // Each child gets a visibility entry, defaulting to visible, before its view
                    // is built, so that a binding to ControlVisibility[id] has a key to read.
                    // Entries that already exist keep their current value.
                    if (!context.ControlVisibility.ContainsKey(innerControl.BindingControlId))
                    {
                        context.ControlVisibility.Add(innerControl.BindingControlId, true);
                    }
                    // Each child view is built with the same context, so it shares the visibility
                    // dictionary and is appended under the header in list order.
                    var view = ControlFactory.GetFormControl(innerControl, context);
                    labelStack.Children.Add(view);
                }
                labelStack.Padding = new Thickness(2, 0, 2, 2);
                frmLbl.CornerRadius = 5;
                frmLbl.Margin = 0;
                // Negative spacing pulls each child 6 units up into the one above it, so the group
                // appears tightly packed.
                labelStack.Spacing = -6;
                labelStack.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["SubGroupColor"];
                // The original label is hidden because the header frame now shows the same text.
                controlLabel.IsVisible = false;
            }

        }
        /// <summary>
        /// Bindable property backing FormsBindingObject. It defaults to null and is not read
        /// anywhere in the constructor.
        /// </summary>
        public static BindableProperty FormsBindingObjectProperty = BindableProperty.Create("FormsBindingObject", typeof(TorretecControl), typeof(DynamicEntry));
        public TorretecControl FormsBindingObject
        {
            get { return (TorretecControl)GetValue(FormsBindingObjectProperty); }
            set
            {
                // Returns early when the new value equals the current one, so no value is stored
                // and no change is announced for a repeated assignment.
                if (object.Equals(FormsBindingObject, value))
                    return;
                SetValue(FormsBindingObjectProperty, value);
                // Raises a change notification under the property name after the new value has
                // been stored.
                OnPropertyChanged("FormsBindingObject");
            }
        }

    }
}
