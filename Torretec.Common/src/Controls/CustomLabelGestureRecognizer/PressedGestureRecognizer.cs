using System.Windows.Input;
using Xamarin.Forms;

namespace Torretec.Common.Controls.CustomLabelGestureRecognizer
{
    /// <summary>
    /// Runs Command when a finger goes down on the view (press and hold to record).
    /// </summary>
    public class PressedGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(PressedGestureRecognizer));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
    }

    /// <summary>
    /// Runs Command when the finger is lifted from the view.
    /// </summary>
    public class ReleasedGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ReleasedGestureRecognizer));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
    }
}
