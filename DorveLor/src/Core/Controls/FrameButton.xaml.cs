/*
 * A tappable Grid control with bindable Text, FaIcon, Icon, Command and BackgroundColor
 * properties. Both the tap handler and the ExecuteCommand wrapper call Execute. Execute plays a
 * shrink-and-restore animation on the container element and then runs the bound command if it
 * allows execution. Each property setter returns early on an unchanged value before storing it and
 * raising change notification.
 */
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FrameButton : Grid
    {        
        public static BindableProperty TextProperty = BindableProperty.Create(
            propertyName: "Text",
            returnType: typeof(string),
            declaringType: typeof(FrameButton),
            defaultValue: default(string)
        );
        public string Text
        {
            get => (String)GetValue(TextProperty);
            set
            {
                // The comparison is ordinal, so "ok" and "OK" count as different values and
                // trigger an update, while identical strings skip both SetValue and notification.
                if (String.Equals(Text, value, StringComparison.Ordinal))
                    return;

                SetValue(TextProperty, value);
                OnPropertyChanged();
            }
        }
                
        public static BindableProperty FaIconProperty = BindableProperty.Create(
                propertyName: "FaIcon",
                returnType: typeof(string),
                declaringType: typeof(FrameButton),
                defaultValue: default(string)
            );
        public string FaIcon
        {
            get => (String)GetValue(FaIconProperty);
            set
            {
                if (String.Equals(FaIcon, value, StringComparison.Ordinal))
                    return;

                SetValue(FaIconProperty, value);
                OnPropertyChanged();
            }
        }
                
        public static BindableProperty IconProperty = BindableProperty.Create(
                propertyName: "Icon",
                returnType: typeof(string),
                declaringType: typeof(FrameButton),
                defaultValue: default(string)
            );
        public string Icon
        {
            get => (String)GetValue(IconProperty);
            set
            {
                if (String.Equals(Icon, value, StringComparison.Ordinal))
                    return;

                SetValue(IconProperty, value);
                OnPropertyChanged();
            }
        }
                
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            propertyName: "Command",
            returnType: typeof(ICommand),
            declaringType: typeof(FrameButton),
            defaultValue: default(ICommand)
        );
        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set
            {
                if (Equals(Command, value))
                    return;

                SetValue(CommandProperty, value);
                // ExecuteCommand wraps Command, so bindings to it are told to re-read as well.
                OnPropertyChanged(nameof(ExecuteCommand));
                OnPropertyChanged();
            }
        }
        
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(
            propertyName: "BackgroundColor",
            returnType: typeof(Color),
            declaringType: typeof(FrameButton),
            defaultValue: null
        );
        /// <summary>
        /// The new keyword hides the inherited member, so only code that goes through a FrameButton
        /// reference reads or writes this separate bindable property.
        /// </summary>
        public new Color BackgroundColor
        {
            get => (Color)GetValue(BackgroundColorProperty);
            set
            {
                if (BackgroundColor == value)
                    return;

                SetValue(BackgroundColorProperty, value);
                OnPropertyChanged();
            }
        }

        public FrameButton()
        {
            InitializeComponent();
        }

        public void Execute(ICommand command)
        {
            // The animation is queued rather than awaited, so the command below runs without
            // waiting for it. It scales to 65% over 100 ms and back to full size over another 100
            // ms, about 200 ms in all.
            Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await container.ScaleTo(.65, 100);
                    await container.ScaleTo(1, 100);
                });
            });
            // A null command still gets the animation, and nothing more happens.
            if (command == null) return;
            // CanExecute and Execute both receive a null parameter; if CanExecute returns false,
            // only the animation plays.
            if (command.CanExecute(null))
            {
                command.Execute(null);
            }
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Passes whatever Command holds at tap time.
            Execute(Command);
        }

        /// <summary>
        /// Each read builds a new Command object, and that object reads the Command property when
        /// invoked rather than when created.
        /// </summary>
        public ICommand ExecuteCommand => new Command(() => Execute(Command));
    }
}
