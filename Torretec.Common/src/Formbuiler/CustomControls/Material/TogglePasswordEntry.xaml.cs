/*
 * Implements a Xamarin.Forms view for a password entry whose visibility can be switched, exposing
 * placeholder, text, a validatable password object and a toggled flag as bindable properties.
 * ToggleCommand flips IsPasswordShowing, which raises change notifications and pushes its inverse
 * into IsToggled. Each property setter returns early when the value is unchanged, so repeated
 * assignments raise no notifications.
 */
using System;
using System.Windows.Input;
using Torretec.Common.FormBuilder.CustomControls.Material.Base;
using Torretec.Common.Validations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Torretec.Common.Formbuiler.CustomControls.Material
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TogglePasswordEntry : BaseMaterialContentView
    {

        //* Bindable Properties *
        #region Bindable Properties

        public static BindableProperty PlaceHolderProperty = BindableProperty.Create(nameof(PlaceHolder), typeof(string), typeof(TogglePasswordEntry), null, BindingMode.TwoWay);
        public static BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TogglePasswordEntry), "", BindingMode.TwoWay);
        public static BindableProperty PasswordObjectProperty = BindableProperty.Create(nameof(PasswordObject), typeof(ValidatableObject<string>), typeof(TogglePasswordEntry), null, BindingMode.TwoWay);
        /// <summary>
        /// OneWayToSource means the control writes this value out to its binding source and never
        /// reads it back; the default false matches the initial showing state of true.
        /// </summary>
        public static BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(TogglePasswordEntry), false, BindingMode.OneWayToSource);


        #endregion


        //* Fields *
        #region Fields

        private ICommand _toggleCommand = null;

        /// <summary>
        /// This is a plain field, not a bindable property, so only the setter below (usually via
        /// ToggleCommand) changes it.
        /// </summary>
        private bool _isPasswordShowing = true;

        #endregion

        //* Constructor *
        #region Constructor

        public TogglePasswordEntry()
        {
            InitializeComponent();
        }
        #endregion

        //* Events *
        #region Events

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

        }
        #endregion


        //* Properties *
        #region Properties

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                // Ordinal comparison; an equal value leaves before SetValue, so no PropertyChanged
                // is raised.
                if (string.Equals(Text, value, StringComparison.Ordinal))
                    return;

                SetValue(TextProperty, value);
                OnPropertyChanged("Text");
            }
        }
        public string PlaceHolder
        {
            get { return (string)GetValue(PlaceHolderProperty); }
            set
            {
                if (string.Equals(PlaceHolder, value, StringComparison.Ordinal))
                    return;

                SetValue(PlaceHolderProperty, value);
                OnPropertyChanged("PlaceHolder");
            }
        }

        public ValidatableObject<string> PasswordObject
        {
            get { return (ValidatableObject<string>)GetValue(PasswordObjectProperty); }
            set
            {
                // Uses object.Equals, so two nulls or the same instance count as unchanged and
                // skip the update.
                if (object.Equals(PasswordObject, value))
                    return;

                SetValue(PasswordObjectProperty, value);
                OnPropertyChanged("PasswordObject");
            }
        }

        public bool IsPasswordShowing
        {
            get => _isPasswordShowing;
            set
            {

                if (_isPasswordShowing == value)
                {
                    return;
                }

                _isPasswordShowing = value;
                // Notifies listeners of ToggleCommand as well as IsPasswordShowing, although the
                // command instance itself does not change.
                OnPropertyChanged("ToggleCommand");
                OnPropertyChanged("IsPasswordShowing");
                // Keeps IsToggled as the inverse, e.g. showing false gives IsToggled true, which
                // then flows to the bound source.
                IsToggled = !_isPasswordShowing;
            }


        }

        public bool IsToggled
        {
            get { return (bool)GetValue(IsToggledProperty); }
            set
            {
                if (IsToggled == value)
                {
                    return;
                }

                SetValue(IsToggledProperty, value);
                OnPropertyChanged(nameof(IsToggled));
            }
        }
        public ICommand ToggleCommand
        {
            get
            {

                // The command is created lazily once and cached; its can-execute delegate always
                // returns true.
                if (_toggleCommand == null)
                    _toggleCommand = new Command(() =>
                    {
                        // Each execution inverts the flag: true becomes false, and a second tap
                        // restores true.
                        IsPasswordShowing = !IsPasswordShowing; ;
                    }, () => true);

                return _toggleCommand;
            }
        }

        #endregion
    }
}
