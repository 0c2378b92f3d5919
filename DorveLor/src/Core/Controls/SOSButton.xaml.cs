/*
 * Renders a tappable image that runs a bound command with a short shrink-and-restore animation. A
 * tap calls Execute with the Command property, which does nothing when the command is missing or
 * cannot execute.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SOSButton : ContentView
    {
        /// <summary>
        /// This is the two-way bindable slot for the command run on tap, and it defaults to null.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SOSButton), default(ICommand),
                BindingMode.TwoWay, null);

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set
            {
                // When the new command equals the current one, this skips SetValue and the extra
                // change notification.
                if (Equals(Command, value))
                    return;
                SetValue(CommandProperty, value);
                OnPropertyChanged(nameof(Command));
            }
        }

        public static readonly BindableProperty ImgSourceProperty =
            BindableProperty.Create(nameof(ImgSource), typeof(string), typeof(SOSButton), default(string),
                BindingMode.TwoWay, null);
        /// <summary>
        /// Exposes the image source name for binding, with the same equality guard as Command.
        /// </summary>
        public string ImgSource
        {
            get => (string)GetValue(ImgSourceProperty);
            set
            {
                if (string.Equals(ImgSource, value))
                    return;
                SetValue(ImgSourceProperty, value);
                OnPropertyChanged(nameof(ImgSource));
            }
        }

        public SOSButton()
        {
            InitializeComponent();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            var td = img.Width;
            base.OnSizeAllocated(width, height);
        }
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            return base.OnMeasure(widthConstraint, heightConstraint);
        }

        public void Execute(ICommand command)
        {
            if (command == null)
                return;
            if (command.CanExecute(null))
            {
                //Animate Button Here//
                Task.Factory.StartNew(() =>
                {
                    // The animation is marshalled onto the UI thread. It scales the image to 55%
                    // over 100 ms and then back to full size over another 100 ms.
                    Device.BeginInvokeOnMainThread(async () =>
                    {

                        await img.ScaleTo(0.55, 100);
                        await img.ScaleTo(1, 100);
                    });
                });

                //End Animate Button Here//
                command.Execute(null);
            }
        }
        void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            Execute(Command);
        }

    }
}
