// Stands in for Xamarin.Forms.InputKit's RadioButton and RadioButtonGroupView: plain Forms layouts whose label shows the choice and takes the tap.
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Plugin.InputKit.Shared.Controls
{
    public class RadioButton : StackLayout
    {
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(RadioButton), Color.Default,
            propertyChanged: (b, o, n) => ((RadioButton)b)._label.TextColor = (Color)n);

        readonly Label _label = new Label();
        string _text;
        bool _isChecked;

        public RadioButton()
        {
            Orientation = StackOrientation.Horizontal;
            Children.Add(_label);
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(Click) });
            Show();
        }

        public object Value { get; set; }
        public string Text { get => _text; set { _text = value; Show(); } }
        public double TextFontSize { get => _label.FontSize; set => _label.FontSize = value; }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public ICommand ClickCommand { get; set; }

        internal bool IsChecked { get => _isChecked; set { _isChecked = value; Show(); } }

        /// <summary>
        /// The check mark is plain text in the label here, "(o) " or "( ) " before the text, unlike
        /// InputKit, which draws an icon beside the label.
        /// </summary>
        void Show() => _label.Text = (_isChecked ? "(o) " : "( ) ") + _text;

        void Click()
        {
            if (Parent is RadioButtonGroupView group) group.SelectedItem = Value;
            else IsChecked = true;
            ClickCommand?.Execute(null);
        }
    }

    public class RadioButtonGroupView : StackLayout
    {
        object _selectedItem;

        // Checks the button whose Value is the item and clears the others.
        public object SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                foreach (var button in Children.OfType<RadioButton>())
                    button.IsChecked = value != null && Equals(button.Value, value);
            }
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            if (child is RadioButton button) button.IsChecked = _selectedItem != null && Equals(button.Value, _selectedItem);
        }
    }
}
