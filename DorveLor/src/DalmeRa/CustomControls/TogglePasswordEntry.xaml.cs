/*
 * Wraps a masked password entry and a toggle image into one reusable layout that bindable
 * properties can drive. The entry's text comes from the Value of a bound ValidatableObject. The
 * entry's IsPassword is bound to IsPasswordShowing, so true means masked. ToggleCommand flips that
 * flag, and each flip pushes the inverse out through IsToggled.
 */
using Torretec.Common;
using Torretec.Common.Validations;

using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace DalmeRa.CustomControls
{
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TogglePasswordEntry : StackLayout
   {
       #region Public Properties
       public static BindableProperty PlaceHolderProperty =
           BindableProperty.Create(
               "PlaceHolder",
               typeof(string),
               typeof(TogglePasswordEntry),
               null,
               BindingMode.TwoWay);

       public static BindableProperty TextProperty =
           BindableProperty.Create(
               "Text",
               typeof(string),
               typeof(TogglePasswordEntry),
               "",
               BindingMode.TwoWay);

       public static BindableProperty PasswordObjectProperty =
           BindableProperty.Create(
               "PasswordObject",
               typeof(ValidatableObject<string>),
               typeof(TogglePasswordEntry),
               null,
               BindingMode.TwoWay);

       /// <summary>
       /// OneWayToSource: the control only reports IsToggled to the bound source and never reads it
       /// back.
       /// </summary>
       public static BindableProperty IsToggledProperty =
           BindableProperty.Create(
               "IsToggled",
               typeof(bool), typeof(TogglePasswordEntry), false, BindingMode.OneWayToSource);

       public string Text
       {
           get { return (string)GetValue(TextProperty); }
           // Bindings write through SetValue directly, so this guard and the extra notification
           // run only when code assigns the CLR property.
           set
           {
               if (string.Equals(Text, value)) return;
               SetValue(TextProperty, value);
               OnPropertyChanged("Text");
           }
       }
       public string PlaceHolder
       {
           get { return (string)GetValue(PlaceHolderProperty); }
           set
           {
               if (string.Equals(PlaceHolder, value)) return;
               SetValue(PlaceHolderProperty, value);
               OnPropertyChanged("PlaceHolder");
           }
       }

       public ValidatableObject<string> PasswordObject
       {
           get { return (ValidatableObject<string>)GetValue(PasswordObjectProperty); }
           set
           {
               if (object.Equals(PasswordObject, value)) return;
               SetValue(PasswordObjectProperty, value);
               OnPropertyChanged("PasswordObject");
           }
       }
       /// <summary>
       /// Starts true, which masks the entry and matches IsToggled's default of false.
       /// </summary>
       bool _isPasswordShowing = true;
       public bool IsPasswordShowing
       {
           get { return _isPasswordShowing; }
           set
           {
               // Traced: with the value true and a tap, this is set to false. The entry unmasks,
               // and IsToggled becomes true and is sent to its source.
               if (_isPasswordShowing == value) return;
               _isPasswordShowing = value;
               // Raises change notices for ToggleCommand as well as this property, so bindings
               // re-read both.
               OnPropertyChanged("ToggleCommand");
               OnPropertyChanged("IsPasswordShowing");
               // Keeps IsToggled the exact inverse of this flag after every real change.
               IsToggled = !_isPasswordShowing;
           }
       }
       public bool IsToggled
       {
           get { return (bool)GetValue(IsToggledProperty); }
           set
           {
               if (IsToggled == value) return;

               SetValue(IsToggledProperty, value);
               OnPropertyChanged("IsToggled");
           }

       }
      
       private Xamarin.Forms.ImageSource toggleImageSource;
       private Xamarin.Forms.Entry passwordEntry;
       private Xamarin.Forms.Label errorLabel;
       private ICommand toggleCommand;

       ICommand _toggleCommand;
       public ICommand ToggleCommand
       {
           get
           {
               // Created on first read and then reused, so every reader shares one command. The
               // second lambda lets it always execute.
               if (_toggleCommand == null)
                   _toggleCommand = new Command(() =>
                   {
                       IsPasswordShowing = !IsPasswordShowing;
                   }, () => true);
               return _toggleCommand;
           }
       }

       #endregion
       #region Constructors
       public TogglePasswordEntry()
       {
           InitializeComponent();
           // Points the inner controls at this control, so their paths resolve against its
           // properties rather than the page's context.
           ToggleImage.BindingContext = 
           EntryPassword.BindingContext = this;
           // Entry.Text binds two-way by default, so typing writes back into PasswordObject.Value.
           // A null PasswordObject leaves the path unresolved.
           EntryPassword.SetBinding(Xamarin.Forms.Entry.TextProperty, new Binding("PasswordObject.Value"));
           EntryPassword.SetBinding(Xamarin.Forms.Entry.IsPasswordProperty, new Binding("IsPasswordShowing"));
           EntryPassword.SetBinding(Xamarin.Forms.Entry.PlaceholderProperty, new Binding("PlaceHolder"));
       }
       #endregion


       protected override void OnBindingContextChanged()
       {
           // Only defers to the base. The inner controls keep the context set in the constructor,
           // because an explicitly set child context is not replaced by inheritance.
           base.OnBindingContextChanged();
       }
    }
}
