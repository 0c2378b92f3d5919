/*
 * Defines a partial XAML-compiled control that wraps an entry named txtEntry and exposes bindable
 * Text, IsPassword and keyboard properties, whose setters return early when the value is
 * unchanged. Binding-context changes and the entry's focus and unfocus handlers all call
 * TriggerTextColor. Focusing also replaces white text with the application's "TextColor" resource.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Torretec.Common.Formbuiler.CustomControls.Material
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaterialVideo
    {
        /// <summary>
        /// Assigned only in the constructor, after InitializeComponent has created the XAML
        /// elements, so outside code can reach the inner entry directly.
        /// </summary>
        public Entry txtEntryControl;

        public MaterialVideo()
        {
            InitializeComponent();

            txtEntryControl = txtEntry;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Runs after the base handler so the inherited binding-context handling happens before
            // the color is refreshed.
            TriggerTextColor();
        }

        /// <summary>
        /// Two-way binding lets edits flow back to the bound source; the default value is null.
        /// </summary>
        public static BindableProperty TextProperty =
            BindableProperty.Create(
                nameof(Text),
                typeof(string),
                typeof(MaterialEntry),
                default(string),
                BindingMode.TwoWay);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set
            {
                // Ordinal comparison, so "a" and "A" count as different and the new value is
                // stored.
                if (string.Equals(Text, value, System.StringComparison.Ordinal))
                    return;
                SetValue(TextProperty, value);
                OnPropertyChanged(nameof(Text));
            }
        }


        public static BindableProperty IsPasswordProperty =
            BindableProperty.Create(
                nameof(IsPassword),
                typeof(bool),
                typeof(MaterialEntry),
                false,
                BindingMode.OneWay);

        public bool IsPassword
        {
            get => (bool)GetValue(IsPasswordProperty);
            set
            {
                if (IsPassword == value)
                    return;
                SetValue(IsPasswordProperty, value);
                OnPropertyChanged(nameof(IsPassword));
            }
        }

        /// <summary>
        /// Registered under the name "KeyboardType", matching the property name rather than the
        /// field name.
        /// </summary>
        public static BindableProperty KeyboardProperty =
            BindableProperty.Create(
                "KeyboardType",
                typeof(Keyboard),
                typeof(MaterialEntry),
                Keyboard.Default,
                BindingMode.OneWay);

        public Keyboard KeyboardType
        {
            get => (Keyboard)GetValue(KeyboardProperty);
            set
            {
                if (Equals(KeyboardType, value))
                    return;
                SetValue(KeyboardProperty, value);
                OnPropertyChanged(nameof(KeyboardType));
            }
        }

        void txtEntry_Focused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            TriggerTextColor();

            // Only an exact white color is swapped, after TriggerTextColor has run.
            if (TextColor == Color.White)
            {
                TextColor = (Color)Application.Current.Resources["TextColor"];
            }
        }

        void txtEntry_Unfocused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            // Unfocusing only re-runs TriggerTextColor and never swaps white text.
            TriggerTextColor();
        }

    }
}
