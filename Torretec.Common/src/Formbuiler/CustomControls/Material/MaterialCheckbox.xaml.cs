/*
 * A checkbox view whose tap flips a two-way-bound nullable IsChecked value, clears the validation
 * message, and refreshes text colour through TriggerTextColor.
 */
using System;
using Torretec.Common.FormBuilder.CustomControls.Material.Base;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Torretec.Common.Formbuiler.CustomControls.Material
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MaterialCheckbox : BaseMaterialContentView
    {
		public RadCheckBox txtEntryControl;

		/// <summary>
		/// The change callback reruns TriggerTextColor on every value change, including changes
		/// that arrive through the two-way binding.
		/// </summary>
		public static BindableProperty IsCheckedProperty =
			BindableProperty.Create("IsChecked", typeof(bool?), typeof(MaterialCheckbox), defaultBindingMode: BindingMode.TwoWay,  propertyChanged:
			(a, o, n) => ((MaterialCheckbox)a).TriggerTextColor() );

        
        public MaterialCheckbox()
		{
			InitializeComponent();
			txtEntryControl = txtEntry;
		}

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
			TriggerTextColor();
        }

		public bool? IsChecked
        {
			get => (bool?)GetValue(IsCheckedProperty);
			set
            {
				// Skipping equal values avoids a redundant SetValue and an extra change
				// notification.
				if (IsChecked == value) return;

				SetValue(IsCheckedProperty, value);
				OnPropertyChanged(nameof(IsChecked));
            }
        }

		private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			ValidationMessage = null;
			// Lifted negation turns true into false and false into true, but null stays null.
			IsChecked = !IsChecked;
		}
	}
}
