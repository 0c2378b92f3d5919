/*
 * Wraps the XAML picker txtEntry as a form control whose selection can be set either as a
 * ControlLookup item or as that item's Id, given as a string, Guid or int. A user's pick goes from
 * OnSelectedIndexChanged into SelectedItem. The SelectedItem change callback raises
 * SelectedItemChange, pushes the item into the inner picker and derives SelectedGuidValue or
 * SelectedIntValue, plus SelectedValue, from the item's Id. In the other direction, bound changes
 * to SelectedValue, SelectedGuidValue or SelectedIntValue search ItemsSource for the item with a
 * matching Id and assign SelectedItem; the Id comparisons in those callbacks end the round trip.
 * ItemsSource, SelectedItem and ItemDisplayBinding are copied to the inner picker in code instead
 * of being bound.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Torretec.Common.FormBuilder.CustomControls.Material.Base;
using Torretec.Common.FormBuilder.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Torretec.Common.Formbuiler.CustomControls.Material
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MaterialPicker : BaseMaterialContentView
	{
		/// <summary>
		/// Public handle on the XAML picker, assigned in the constructor; the selection callbacks
		/// read its SelectedIndex and Items and write its SelectedItem.
		/// </summary>
		public Picker txtEntryControl;

		public MaterialPicker()
		{
			InitializeComponent();

			txtEntryControl = txtEntry;

			// On devices whose OS major version is below 6, the inner picker gets a fixed height
			// request of 60.
			if (Xamarin.Essentials.DeviceInfo.Version.Major < 6)
				txtEntryControl.HeightRequest = 60;

		}
		/// <summary>
		/// Maps the inner picker's index back into this control's ItemsSource, which
		/// OnItemsSourceChanged handed to the inner picker, so the indices line up. An index of -1
		/// or beyond the last item yields null; for example, index 3 with three items clears
		/// SelectedItem.
		/// </summary>
		private void OnSelectedIndexChanged(object sender, EventArgs e)
		{
			SelectedItem = txtEntryControl.SelectedIndex < 0 || txtEntryControl.SelectedIndex > txtEntryControl.Items.Count - 1 ? null : ItemsSource[txtEntryControl.SelectedIndex];
		}


		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			// A new binding context re-runs TriggerTextColor so colouring follows the newly bound
			// values.
			TriggerTextColor();
		}


		public static BindableProperty TextProperty = BindableProperty.Create("Text",
			typeof(string), typeof(MaterialPicker), default(string), defaultBindingMode: BindingMode.TwoWay);
		public string Text
		{
			get
			{
				return (string)GetValue(TextProperty);
			}
			set
			{
				// Bindings write through SetValue and bypass this setter, so TriggerTextColor here
				// runs only when Text is assigned in code.
				if(string.Equals(Text, value, StringComparison.Ordinal))
					return;
				SetValue(TextProperty, value);
				TriggerTextColor();
				OnPropertyChanged();
			}
		}


		public event EventHandler<SelectedItemChangedEventArgs> SelectedItemChange;


		/// <summary>
		/// Every change to the list, whether from a binding or from the setter, reaches
		/// OnItemsSourceChanged.
		/// </summary>
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource",
			typeof(IList), typeof(MaterialPicker), null, BindingMode.TwoWay, null, (bindable, oldVal, newVal) => ((MaterialPicker)bindable).OnItemsSourceChanged((IList)newVal));
		public IList ItemsSource
		{
			get
			{
				return (IList)GetValue(ItemsSourceProperty);
			}
			set
			{
				if(object.Equals(ItemsSource, value))
					return;
				SetValue(ItemsSourceProperty, value);
				OnPropertyChanged();
			}
		}

		public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create("SelectedItem",
			typeof(object), typeof(MaterialPicker), default(object), BindingMode.TwoWay, null, (bindable, oldVal, newVal) => ((MaterialPicker)bindable).OnSelectedItemChanged(bindable, oldVal, newVal));
		public object SelectedItem
		{
			get
			{
				return GetValue(SelectedItemProperty);
			}
			set
			{
				if(object.Equals(SelectedItem, value))
					return;
				SetValue(SelectedItemProperty, value);
				OnPropertyChanged();
			}
		}

		public static readonly BindableProperty ItemDisplayBindingProperty = BindableProperty.Create("ItemDisplayBinding",
			typeof(string), typeof(MaterialPicker), null, BindingMode.TwoWay, null, (bindable, oldVal, newVal) => ((MaterialPicker)bindable).OnItemDisplayBindingChanged((string)newVal));
		public string ItemDisplayBinding
		{
			get
			{
				return (string)GetValue(ItemDisplayBindingProperty);
			}
			set
			{
				if(string.Equals(ItemDisplayBinding, value, StringComparison.Ordinal))
					return;
				SetValue(ItemDisplayBindingProperty, value);
				OnPropertyChanged();
			}
		}



		/// <summary>
		/// Hands the list to the inner picker, then re-runs the Guid and int lookups with a null
		/// old value. This way, an Id bound before the items arrived selects its item once they
		/// exist.
		/// </summary>
		void OnItemsSourceChanged(IList list)
		{
			txtEntry.ItemsSource = list; // Binding does not work well
			if(SelectedGuidValue.HasValue)
				OnSelectedGuidItemChanged(this, null, SelectedGuidValue);

			if(SelectedIntValue.HasValue)
				OnSelectedIntItemChanged(this, null, SelectedIntValue);

		}

		/// <summary>
		/// Raises SelectedItemChange, then derives the Id-based properties: a Guid parse is tried
		/// first, then an int parse, and otherwise SelectedValue becomes null. For Id "42", the
		/// Guid parse fails, SelectedGuidValue is cleared, SelectedIntValue becomes 42 and
		/// SelectedValue becomes "42".
		/// </summary>
		void OnSelectedItemChanged(object bindable, object oldVal, object obj)
		{
			try
			{
				// Both values are cast to ControlLookup; a failed cast or an exception thrown by a
				// handler is swallowed by the empty catch, so the rest of the update still runs.
				SelectedItemChange?.Invoke(bindable, new SelectedItemChangedEventArgs(oldVal == null ? null : (ControlLookup)oldVal, obj == null ? null : (ControlLookup)obj));
			}
			catch
			{
			}
			// Any selection, including clearing it, removes the current validation message.
			ValidationMessage = null;

			txtEntryControl.SelectedItem = obj; // Binding does not work well
			if(obj != null && Guid.TryParse(((ControlLookup)obj).Id, out Guid guidResult))
				{
				SelectedGuidValue = guidResult;
				// Guid.ToString gives the lowercase hyphenated form, so SelectedValue can differ
				// in case from the item's Id; the lookups therefore compare lowercased text.
				SelectedValue = guidResult.ToString();
				return;
				}
			SelectedGuidValue = null;

			if (obj != null && int.TryParse(((ControlLookup)obj).Id, out int intResult))
				{
				SelectedIntValue = intResult;
				SelectedValue = intResult.ToString();
				return;
				}
			SelectedIntValue = null;

			SelectedValue = null;

		}

		void OnItemDisplayBindingChanged(string newvalue)
		{
			txtEntryControl.ItemDisplayBinding = new Binding(newvalue); // Binding does not work well
		}
		/// <summary>
		/// Resolves a bound string Id to an item, and does nothing while ItemsSource is null. A
		/// null value clears the selection when IsStringValue is true; otherwise it clears the
		/// selection only when neither a Guid nor an int value is held.
		/// </summary>
		public static BindableProperty SelectedValueProperty = BindableProperty.Create("SelectedValue",
			typeof(string), typeof(MaterialPicker), null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
			{
				var picker = bindable as MaterialPicker;
				if(picker.ItemsSource == null) return;

				if (newValue == null)
					{
					if (picker.IsStringValue)
						{
						picker.SelectedItem = null;
						}
					else
						{
						if (!picker.SelectedIntValue.HasValue)
							{

							if (!picker.SelectedGuidValue.HasValue)
								picker.SelectedItem = null;

							return;
							}
						}
						

					return;
					}


				// The search runs only when the current item's Id differs ignoring case, so value
				// "ABC" against Id "abc" is left alone. Only List<ControlLookup> and
				// ObservableCollection<ControlLookup> are searched; other IList types keep the
				// current item, and no match sets SelectedItem to null.
				if (picker.SelectedItem == null || ((ControlLookup)picker.SelectedItem).Id.ToLower() != newValue.ToString().ToLower())
				{

					if (picker.ItemsSource is List<ControlLookup> list)
						{
						var obj = list.FirstOrDefault(o =>
							{
							return o.Id.ToLower() == newValue.ToString().ToLower();
							});
						picker.SelectedItem = obj;


						}
					else
						{
						if (picker.ItemsSource is ObservableCollection<ControlLookup> collection)
							{
							var obj = collection.FirstOrDefault(o =>
							{
								return o.Id.ToLower() == newValue.ToString().ToLower();
							});
							picker.SelectedItem = obj;
							}
						}
				}
			});
		

		public string SelectedValue
		{
			set
			{
				if(string.Equals(SelectedValue, value, StringComparison.Ordinal))
					return;
				SetValue(SelectedValueProperty, value);
				OnPropertyChanged();
			}
			get
			{
				return (string)GetValue(SelectedValueProperty);
			}
		}

		/// <summary>
		/// Read by the SelectedValue callback when the value becomes null; it has no change
		/// callback of its own.
		/// </summary>
		public static BindableProperty IsStringValueProperty = BindableProperty.Create("IsStringValue",
			 typeof(bool), typeof(MaterialPicker), default(bool));

		public bool IsStringValue
		{
			set
			{
				if(IsStringValue == value)
					return;
				SetValue(IsStringValueProperty, value);
				OnPropertyChanged();
			}
			get
			{
				return (bool)GetValue(IsStringValueProperty);
			}
		}

		public static BindableProperty SelectedGuidValueProperty = BindableProperty.Create("SelectedGuidValue",
			typeof(Guid?), typeof(MaterialPicker), null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnSelectedGuidItemChanged);

		public Guid? SelectedGuidValue
		{
			set
			{
				if(Nullable.Equals(SelectedGuidValue, value))
					return;
				SetValue(SelectedGuidValueProperty, value);
				OnPropertyChanged();
			}
			get
			{
				return GetValue(SelectedGuidValueProperty) == null ? null : (Guid?)GetValue(SelectedGuidValueProperty);
			}
		}


		/// <summary>
		/// Resolves a Guid to the item whose Id matches it ignoring case, so an uppercase Guid Id
		/// still matches. As with SelectedValue, only List and ObservableCollection sources are
		/// searched.
		/// </summary>
		static void OnSelectedGuidItemChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var picker = bindable as MaterialPicker;

			if (picker.ItemsSource == null) return;

			// The values arrive boxed, so == compares references and stops here only when both are
			// null or are the same object.
			if (oldValue == newValue) return;


			// A cleared Guid clears the selection only when no int value is currently held.
			if (newValue == null)
			{

				if(!picker.SelectedIntValue.HasValue)
					picker.SelectedItem = null; 

				return;
			}



			if (picker.SelectedItem == null || ((ControlLookup)picker.SelectedItem).Id.ToLower() != newValue.ToString().ToLower())
			{
				if (picker.ItemsSource is List<ControlLookup> list)
				{
					var obj = list.FirstOrDefault(o =>
					{
					return o.Id.ToLower() == newValue.ToString().ToLower();
					});
					picker.SelectedItem = obj;


				}
				else
				{
					if (picker.ItemsSource is ObservableCollection<ControlLookup> collection)
					{
					var obj = collection.FirstOrDefault(o =>
					{
					return o.Id.ToLower() == newValue.ToString().ToLower();
					});
					picker.SelectedItem = obj;
					}
				}

			}
		}



		public static BindableProperty SelectedIntValueProperty = BindableProperty.Create("SelectedIntValue",
			typeof(int?), typeof(MaterialPicker), null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnSelectedIntItemChanged);

		public int? SelectedIntValue
		{
			set
			{
				if(Nullable.Equals(SelectedIntValue, value))
					return;
				SetValue(SelectedIntValueProperty, value);
				OnPropertyChanged();
			}
			get
			{
				return GetValue(SelectedIntValueProperty) == null ? null : (int?)GetValue(SelectedIntValueProperty);
			}
		}


		/// <summary>
		/// Resolves an int to the item whose Id equals its decimal text. Unlike the other lookups,
		/// it searches any IList by casting each element to ControlLookup.
		/// </summary>
		static void OnSelectedIntItemChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var picker = bindable as MaterialPicker;

			if (picker.ItemsSource == null) return;

			if (oldValue == newValue) return;


			// Cleared only when no Guid value is set and the selected item still carries the old
			// int value.
			if (newValue == null)
				{

				if(!picker.SelectedGuidValue.HasValue && (picker.SelectedItem == null || ((ControlLookup)picker.SelectedItem).Id == oldValue?.ToString()))
					picker.SelectedItem = null; 

				return;
				}



			// The comparison is case-sensitive and exact on the decimal form, so 42 matches Id
			// "42" but not "042".
			if (picker.SelectedItem == null || ((ControlLookup)picker.SelectedItem).Id != newValue.ToString())
			{
				var obj = picker.ItemsSource.Cast<ControlLookup>().FirstOrDefault(o => o.Id == newValue.ToString());
				picker.SelectedItem = obj;

			}
		}



		
		/// <summary>
		/// Field-backed and not bindable; it starts from the application's "TextColor" resource.
		/// </summary>
		public Color TextColor
		{
			get
			{
				return textColor;
			}
			set
			{
				if(textColor == value)
					return;
				textColor = value;
				OnPropertyChanged();
			}
		}
		public static BindableProperty ValidationMessageProperty = BindableProperty.Create("ValidationMessage",
			typeof(string), typeof(MaterialPicker), default(string), defaultBindingMode: BindingMode.OneWay);
		/// <summary>
		/// OneWay by default. As with Text, TriggerTextColor runs only through this setter, which
		/// OnSelectedItemChanged and the focus handler use.
		/// </summary>
		public string ValidationMessage
		{
			set
			{
				if(string.Equals(ValidationMessage, value, StringComparison.Ordinal))
					return;
				SetValue(ValidationMessageProperty, value);
				TriggerTextColor();
				OnPropertyChanged();
			}
			get
			{
				return (string)GetValue(ValidationMessageProperty);
			}
		}
		public static BindableProperty LabelProperty = BindableProperty.Create("Label",
			typeof(string), typeof(MaterialPicker), default(string), defaultBindingMode: BindingMode.OneWay);
		public string Label
		{
			get
			{
				return (string)GetValue(LabelProperty);
			}
			set
			{
				if(string.Equals(Label, value, StringComparison.Ordinal))
					return;
				SetValue(LabelProperty, value);
				OnPropertyChanged();
			}
		}

		public static BindableProperty NonMaterialLabelProperty = BindableProperty.Create("NonMaterialLabel",
			typeof(string), typeof(MaterialEntry), default(string), defaultBindingMode: BindingMode.OneWay);

		public string NonMaterialLabel
		{
			get
			{
				return (string)GetValue(NonMaterialLabelProperty);
			}
			set
			{
				if(string.Equals(NonMaterialLabel, value, StringComparison.Ordinal))
					return;
				SetValue(NonMaterialLabelProperty, value);
				OnPropertyChanged();
			}
		}


		public static BindableProperty IsRequiredProperty = BindableProperty.Create("IsRequired",
		   typeof(bool), typeof(MaterialPicker), false, defaultBindingMode: BindingMode.OneWay);
		public bool IsRequired
		{
			get
			{
				return (bool)GetValue(IsRequiredProperty);
			}
			set
			{
				if(IsRequired == value)
					return;
				SetValue(IsRequiredProperty, value);
				OnPropertyChanged();
			}
		}

		public static BindableProperty IsDisabledProperty = BindableProperty.Create("IsDisabled",
			typeof(bool), typeof(MaterialPicker), false, defaultBindingMode: BindingMode.OneWay);

		Color placeHolderColor;


		/// <summary>
		/// Read during construction, so Application.Current must exist and hold a Color under
		/// "TextColor".
		/// </summary>
		Color textColor = (Color)Application.Current.Resources["TextColor"];


		public Color PlaceHolderColor
		{
			get
			{
				return placeHolderColor;
			}
			set
			{
				if(placeHolderColor == value)
					return;
				placeHolderColor = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Focusing clears the validation message and, if the colour was left white, restores the
		/// resource text colour.
		/// </summary>
		void txtEntry_Focused(object sender, FocusEventArgs e)
		{
			ValidationMessage = null;
			TriggerTextColor();
			if(TextColor == Color.White)
				TextColor = (Color)Application.Current.Resources["TextColor"];
		}

		/// <summary>
		/// Leaving the picker recomputes the colour through TriggerTextColor.
		/// </summary>
		void txtEntry_Unfocused(object sender, FocusEventArgs e)
		{
			TriggerTextColor();
		}

		/// <summary>
		/// Payload of SelectedItemChange: the previous and the new item, either of which is null
		/// when the selection was empty or has been cleared.
		/// </summary>
		public class SelectedItemChangedEventArgs : EventArgs
		{
			public SelectedItemChangedEventArgs(ControlLookup oldValue, ControlLookup newValue)
			{
				OldValue = oldValue;
				NewValue = newValue;
			}

			public ControlLookup NewValue { get; }

			public ControlLookup OldValue { get; }
		}
	}
}
