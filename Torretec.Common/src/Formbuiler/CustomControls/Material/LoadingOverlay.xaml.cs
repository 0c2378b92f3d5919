/*
 * Hosts a busy overlay whose bindable properties carry a title, loading text and progress strings
 * for the XAML to display. Setting Loading to true animates the whole view in on the main thread,
 * and setting it to false hides it at once.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Torretec.Common.Formbuiler.CustomControls.Material
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoadingOverlay : ContentView
	{
        private StackLayout _overlayStack;

        public LoadingOverlay()
        {
            InitializeComponent();
            // overlayStack is created by InitializeComponent, so it can only be captured after
            // that call.
            _overlayStack = overlayStack;
        }

        public static BindableProperty LoadingProperty = BindableProperty.Create("Loading", typeof(bool), typeof(LoadingOverlay), false, BindingMode.TwoWay,
          propertyChanged: (bindable, oldValue, newValue) =>
          {
              if (oldValue != newValue)
              {
                  // The cast yields the overlay control itself, so the scale and fade below apply
                  // to the whole view, not only its inner stack.
                  LoadingOverlay _overlayStack = (LoadingOverlay)bindable;
                  // Loading may be set from a background thread, and view properties must be
                  // changed on the main thread.
                  Device.BeginInvokeOnMainThread(() =>
                  {
                      // The same input goes to both Scale and Opacity, so the overlay grows and
                      // fades in together.
                      Action<double> animation = input =>
                      {
                          _overlayStack.Scale = input;
                          _overlayStack.Opacity = input;
                      };
                      if((bool)newValue)
                          _overlayStack.Animate("invis", animation, 0, 1, 16, 250);
                      else
                      {
                          // Hiding is not animated: both values snap to 0 at once.
                          _overlayStack.Scale = 0;
                          _overlayStack.Opacity = 0;
                      }
                  });
              }
          });

        public static BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(LoadingOverlay), default(string), BindingMode.TwoWay);



        public static BindableProperty LoadingTextProperty = BindableProperty.Create("LoadingText", typeof(string), typeof(LoadingOverlay), default(string), BindingMode.TwoWay);


        /// <summary>
        /// Progress is stored as text, not as a number.
        /// </summary>
        public static BindableProperty ProgressProperty = BindableProperty.Create("Progress", typeof(string), typeof(LoadingOverlay), default(string), BindingMode.TwoWay);


        public static BindableProperty ProgressTextProperty = BindableProperty.Create("ProgressText", typeof(string), typeof(LoadingOverlay), default(string), BindingMode.TwoWay);

        public bool Loading
        {
            get => (bool)GetValue(LoadingProperty);
            set
            {
                // Returning early means setting the current value again runs neither SetValue nor
                // OnPropertyChanged.
                if (value == Loading) return;

                SetValue(LoadingProperty, value);

                OnPropertyChanged(nameof(Loading));
            }
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set
            {
                // The ordinal comparison is case-sensitive, and two nulls count as equal, so
                // null-to-null assignments are skipped.
                if (string.Equals(value, Title, StringComparison.Ordinal)) return;

                SetValue(TitleProperty, value);

                OnPropertyChanged(nameof(Title));
            }
        }

        public string LoadingText
        {
            get => (string)GetValue(LoadingTextProperty);
            set
            {
                if (string.Equals(value, LoadingText, StringComparison.Ordinal)) return;

                SetValue(LoadingTextProperty, value);

                OnPropertyChanged(nameof(LoadingText));
            }
        }

        public string Progress
        {
            get => (string)GetValue(ProgressProperty);
            set
            {
                if (string.Equals(value, Progress, StringComparison.Ordinal)) return;

                SetValue(ProgressProperty, value);

                OnPropertyChanged(nameof(Progress));
            }
        }

        public string ProgressText
        {
            get => (string)GetValue(ProgressTextProperty);
            set
            {
                if (string.Equals(value, ProgressText, StringComparison.Ordinal)) return;

                SetValue(ProgressTextProperty, value);

                OnPropertyChanged(nameof(ProgressText));
            }
        }
    }
}
