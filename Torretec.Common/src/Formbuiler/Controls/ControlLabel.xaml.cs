/*
 * Label view for a form control that exposes caption text, a required marker flag and a text
 * colour as bindable properties. The view is its own binding context, so its XAML markup binds
 * straight to these properties. Each CLR setter ignores an unchanged value, stores the new one
 * through SetValue and raises PropertyChanged.
 */
using System; using System.Collections.Generic; using System.ComponentModel; using System.Reflection; using System.Runtime.CompilerServices; using Xamarin.Forms; using Xamarin.Forms.Xaml; using System.IO; using Xamarin.Forms.Internals;
namespace Torretec.Common.Formbuiler.Controls { 
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ControlLabel : global::Xamarin.Forms.ContentView {

	public ControlLabel ()
	{
		InitializeComponent ();
		// With the view as its own source, the inner XAML bindings read Text, ShowAsRequired and
		// TextColor, and a binding on this view with no explicit source resolves here, not against
		// a parent's context.
		BindingContext = this;
	}

	public static readonly global::Xamarin.Forms.BindableProperty TextProperty = global::Xamarin.Forms.BindableProperty.Create("Text", typeof(string), typeof(object), null, global::Xamarin.Forms.BindingMode.OneWay, null, null, null, null, null);

	/// <summary>
	/// Defaults to false, so the label is unmarked until a caller sets it.
	/// </summary>
	public static readonly global::Xamarin.Forms.BindableProperty ShowAsRequiredProperty = global::Xamarin.Forms.BindableProperty.Create("ShowAsRequired", typeof(bool), typeof(ControlLabel), false, global::Xamarin.Forms.BindingMode.OneWay, null, null, null, null, null);
    
    public string Text
    {
        get { return (string)GetValue(TextProperty); }
        set
        {
            // Bindings write through SetValue directly, so this guard and the extra notification
            // only apply to code assigning the CLR property.
            if (Equals(Text, value))
                return;
            SetValue(TextProperty, value);
            OnPropertyChanged(nameof(Text));
        }
    }

    public bool ShowAsRequired
    {
        get { return (bool)GetValue(ShowAsRequiredProperty); }
        set
        {
            if (ShowAsRequired == value)
                return;
            SetValue(ShowAsRequiredProperty, value);
            OnPropertyChanged(nameof(ShowAsRequired));
        }
    }

	public static readonly global::Xamarin.Forms.BindableProperty TextColorProperty = global::Xamarin.Forms.BindableProperty.Create("TextColor", typeof(Color), typeof(ControlLabel), Color.Black, global::Xamarin.Forms.BindingMode.OneWay, null, null, null, null, null);
    
    public Color TextColor
    {
        get { return (Color)GetValue(TextColorProperty); }
        set
        {
            if (TextColor == value)
                return;
            SetValue(TextColorProperty, value);
            OnPropertyChanged(nameof(TextColor));
        }
    }
 }
}
