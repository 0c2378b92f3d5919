/*
 * Wraps a Xamarin.Forms Editor in a content view with bindable Text, KeyboardType, ShowLabel and
 * NonMaterialLabel properties. A change to Text raises TextChanged and, when Pattern is non-empty,
 * runs TestPattern on the new value; TriggerValidationCheck runs the same check on demand. A
 * change to ShowLabel posts layout updates to the main thread. Binding-context changes, focus and
 * unfocus each call TriggerTextColor, and gaining focus also clears ValidationMessage.
 */
using System;
using System.Runtime.CompilerServices;
using Torretec.Common.FormBuilder.CustomControls.Material.Base;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Torretec.Common.Formbuiler.CustomControls.Material
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaterialEditor : BaseMaterialContentView
    {
        /// <summary>
        /// Public handle to the XAML editor, assigned in the constructor and null before it runs.
        /// </summary>
        public Editor txtEntryControl;

        /// <summary>
        /// The change callback runs whenever the stored value changes, whether through the setter
        /// or a binding. It raises TextChanged before TestPattern, so subscribers see the text
        /// before any validation result.
        /// </summary>
        public static BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(MaterialEditor), null, BindingMode.TwoWay, null, (a, o, n) =>
        {
            (a as MaterialEditor).TextChanged?.Invoke(a, new TextChangedEventArgs(o as string, n as string));
            var view = (a as MaterialEditor);
            if (!string.IsNullOrEmpty(view.Pattern))
            {
                view.TestPattern(n);
            }
        });

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                // An ordinal comparison returns early for an equal value, so SetValue,
                // TriggerTextColor and the extra notification are skipped.
                if (string.Equals(Text, value, StringComparison.Ordinal))
                {
                    return;
                }
                SetValue(TextProperty, value);
                TriggerTextColor();
                OnPropertyChanged(nameof(Text));
            }
        }

        /// <summary>
        /// Registered under the name "KeyboardType" and defaulting to Keyboard.Default.
        /// </summary>
        public static BindableProperty KeyboardProperty = BindableProperty.Create("KeyboardType", typeof(Keyboard), typeof(MaterialEditor), Keyboard.Default, BindingMode.TwoWay);

        public Keyboard KeyboardType
        {
            get
            {
                return (Keyboard)GetValue(KeyboardProperty);
            }
            set
            {
                if (Equals(KeyboardType, value))
                {
                    return;
                }
                SetValue(KeyboardProperty, value);
                OnPropertyChanged(nameof(KeyboardType));
            }
        }

        /// <summary>
        /// When the value becomes true, the placeholder is cleared and the editor gets a left
        /// margin of 10. When it becomes false, the margin goes back to 0 and the placeholder is
        /// not restored. Both branches are posted to the main thread because they touch the UI.
        /// </summary>
        public static BindableProperty ShowLabelProperty = BindableProperty.Create("ShowLabel", typeof(bool), typeof(MaterialEditor), false, BindingMode.TwoWay, null, (BindableObject bindable, object old, object newval) =>
        {
            if ((bool)newval == true)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    (bindable as MaterialEditor).txtEntryControl.Placeholder = "";
                    (bindable as MaterialEditor).TriggerTextColor();
                    (bindable as MaterialEditor).txtEntry.Margin = new Thickness(10,0,0,0);
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    (bindable as MaterialEditor).TriggerTextColor();
                    (bindable as MaterialEditor).txtEntry.Margin = new Thickness(0);
                });
            }

        });

        public static BindableProperty NonMaterialLabelProperty = BindableProperty.Create("NonMaterialLabel", typeof(string), typeof(MaterialEditor), null, BindingMode.TwoWay);

        private void Hint_Tapped(object sender, EventArgs e)
        {
        }
        public string NonMaterialLabel
        {
            get
            {
                return (string)GetValue(NonMaterialLabelProperty);
            }
            set
            {
                if (string.Equals(NonMaterialLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                SetValue(NonMaterialLabelProperty, value);
                OnPropertyChanged(nameof(NonMaterialLabel));
            }
        }

        /// <summary>
        /// Checks the current Text against Pattern on demand, for example before a form is
        /// submitted. It does nothing when Pattern is null or empty.
        /// </summary>
        public void TriggerValidationCheck()
        {
            if (!string.IsNullOrEmpty(Pattern))
            {
                TestPattern(Text);
            }
        }

        public bool ShowLabel
        {
            get
            {
                return (bool)GetValue(ShowLabelProperty);
            }
            set
            {
                if (ShowLabel == value)
                {
                    return;
                }
                SetValue(ShowLabelProperty, value);
                OnPropertyChanged(nameof(ShowLabel));
            }
        }

        public MaterialEditor()
        {
            InitializeComponent();

            // This must follow InitializeComponent, because txtEntry is created there.
            txtEntryControl = txtEntry;

            // On devices whose OS major version is below 6, the editor gets a fixed height request
            // of 60.
            if (DeviceInfo.Version.Major < 6)
            {
                txtEntry.HeightRequest = 60;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Recomputes the colour for the new context's data.
            TriggerTextColor();
        }

        private void txtEntry_Focused(object sender, FocusEventArgs e)
        {
            // Gaining focus removes any earlier validation message before the colour is
            // recomputed.
            ValidationMessage = null;
            TriggerTextColor();
            // If TriggerTextColor left the text white, it is replaced with the application's
            // "TextColor" resource so the text stays visible while editing.
            if (TextColor == Color.White)
            {
                TextColor = (Color)Application.Current.Resources["TextColor"];
            }
        }

        private void txtEntry_Unfocused(object sender, FocusEventArgs e)
        {
            TriggerTextColor();
        }

    }
}
