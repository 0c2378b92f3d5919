/*
 * A form-builder view that keeps a list of photos, each with a position, for one control, and
 * opens a gallery page to edit them. The constructor loads the stored list from the context's
 * ControlValues by control id and rewrites each file path through the mobile helper. It then binds
 * Data two-way to the control's binding property. OpenGalleryCommand records this control as the
 * current modal and pushes the gallery page. When the page returns, the OnReverseInit handler
 * replaces Data and writes it back to ControlValues. Changes to Data rewrite paths again and
 * update DocCount, and ValidationMessage switches TextColor between red and the theme color.
 */
using FreshTinyIoC;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Torretec.Common.FormBuilder.PageModels;
using Torretec.Common.Models;
using Torretec.Interfaces;
using Plugin.FilePicker;
using Plugin.Geolocator.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Torretec.Common.Formbuiler.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DynamicImageGallery : ContentView
	{
		IMobileHelper MobileHelper;
		ITorretecFormBuilderContext MainContext;



    /// <summary>
    /// Backing field for DocCount, which mirrors the number of items in Data.
    /// </summary>
    int docCount;


		private TorretecControl torretecControl;

		public DynamicImageGallery
			(
			TorretecControl control,
			ITorretecFormBuilderContext context,
			bool isMinimal = false,
			bool allowFilepicker = false

			)
		{
			InitializeComponent();


			MainContext = context;




			// The form context is the binding source, so the ControlVisibility path bound later
			// resolves against it.
			BindingContext = MainContext;
			btnFrame.Command = OpenGalleryCommand;
			btnFrameMinimal.Command = OpenGalleryCommand;

			TorretecControl = control;

			if (isMinimal)
			{
				fullStack.IsVisible = false;
				minimalStack.IsVisible = true;
			}


			// Resolved before Data is first assigned, because the Data change callback calls this
			// helper on every item.
			MobileHelper = FreshTinyIoCContainer.Current.Resolve<IMobileHelper>();

			this.SetBinding(ValidationMessageProperty, control.ValidationMessageBindingProperty, BindingMode.TwoWay);
			// A missing value or one of another type gives null here, and Data then starts as an
			// empty list.
			var currentValue = context.ControlValues[control.ControlId.ToString()] as List<Tuple<PhotoPageModelItem, Position>>;
			if (currentValue != null)
			{
				foreach (var item in currentValue)
				{
					// Paths are rewritten in place on the same item objects held in ControlValues.
					item.Item1.Path = MobileHelper.GetCorrectPathForFile(item.Item1.Path);
				}
				Data = currentValue;


			}
			else
			{
				Data = new List<Tuple<PhotoPageModelItem, Position>>();
			}


			if (allowFilepicker)
			{
				btnFrameMinimal.Icon = "fa-file";
			}



			this.SetBinding(IsVisibleProperty, "ControlVisibility[" + control.BindingControlId + "]", BindingMode.TwoWay);

			this.SetBinding(DataProperty, TorretecControl.BindingProperty, BindingMode.TwoWay);


			controlLabel.Text = control.Text;
			controlLabel.ShowAsRequired = IsRequired = control.IsRequired ?? false;


			// The event is raised for the whole form, so the id check ignores results from modals
			// opened by other controls.
			MainContext.OnReverseInit += (object sender, ReverseInitArgs args) =>
			{
				if (MainContext.CurrentModalControlId != TorretecControl.ControlId)
				{
					return;
				}

				if (args != null)
				{
					// Only an ObservableCollection result replaces Data; any other result keeps
					// the current Data, which is still written back below.
					var response = args.ReturnedData as ObservableCollection<Tuple<PhotoPageModelItem, Position>>;
					if (response != null)
					{

						// Copying into a new list gives a different instance, so the reference
						// check in the Data setter lets the change through.
						Data = new List<Tuple<PhotoPageModelItem, Position>>(response);
					}


				}
				else
				{
					Data = new List<Tuple<PhotoPageModelItem, Position>>();
				}
				context.ControlValues[control.ControlId.ToString()] = Data;

			};
		}


    public int DocCount {
      get { return docCount; }
      set
      {
        if (docCount == value) return;
        docCount = value;
        OnPropertyChanged(nameof(DocCount));
      }
    }

		/// <summary>
		/// Reloads Data from ControlValues and rewrites paths; a null or mistyped stored value
		/// leaves Data as it is.
		/// </summary>
		public void RefreshBinding()
		{
		
			var currentValue = MainContext.ControlValues[TorretecControl.ControlId.ToString()] as List<Tuple<PhotoPageModelItem, Position>>;
			if (currentValue != null)
			{
				foreach (var item in currentValue)
				{
					item.Item1.Path = MobileHelper.GetCorrectPathForFile(item.Item1.Path);
				}
				Data = currentValue;

			}

		}

		public static BindableProperty DataProperty = BindableProperty.Create(nameof(Data), typeof(List<Tuple<PhotoPageModelItem, Position>>), typeof(DynamicImageGallery), defaultBindingMode: BindingMode.OneWay, propertyChanged: OnTabSizeOptionChanged);
		public List<Tuple<PhotoPageModelItem, Position>> Data
		{
			get { return (List<Tuple<PhotoPageModelItem, Position>>)GetValue(DataProperty); }
			set
			{
				// The comparison is by reference, so changes inside the same list instance do not
				// raise a change.
				if (Equals(Data, value)) return;
				SetValue(DataProperty, value);
				OnPropertyChanged(nameof(Data));
			}
		}

		static void OnTabSizeOptionChanged(BindableObject bindable, object oldValue, object newValue)
		{
			DynamicImageGallery dyn = bindable as DynamicImageGallery;
			if (dyn != null)
			{
				if (dyn.Data != null)
				{
					foreach (var item in dyn.Data)
					{
						item.Item1.Path = dyn.MobileHelper.GetCorrectPathForFile(item.Item1.Path);
					}
				}


				// A list of three photos gives a DocCount of 3, and a null Data gives 0.
				dyn.DocCount = dyn?.Data?.Count ?? 0;
			}

		}




		public TorretecControl TorretecControl
		{
			get { return torretecControl; }
			set
			{
				if (Equals(torretecControl, value)) return;

				torretecControl = value;
				OnPropertyChanged(nameof(TorretecControl));
			}
		}



		public static BindableProperty IsRequiredProperty = BindableProperty.Create(nameof(IsRequired), typeof(bool), typeof(DynamicEntry), false, defaultBindingMode: BindingMode.OneWay, propertyChanged: isrequiredChanged);
		static void isrequiredChanged(BindableObject bindable, object oldValue, object newValue) { }

		public bool IsRequired
		{
			get { return (bool)GetValue(IsRequiredProperty); }
			set
			{
				if (IsRequired == value) return;
				SetValue(IsRequiredProperty, value);
				// Keeps the label's required marker in step with the property.
				controlLabel.ShowAsRequired = IsRequired;
				OnPropertyChanged(nameof(IsRequired));
			}
		}

		public ICommand OpenGalleryCommand
		{
			get
			{
				// Each read builds a new command; the constructor reads it once per button.
				return new Command(async () =>
				{
					// Set before the push so that OnReverseInit accepts the returned data for this
					// control.
					MainContext.CurrentModalControlId = TorretecControl.ControlId;


					await MainContext.CoreMethods.PushPageModel<GalleryPhotoPageModel>(new GalleryPhotoPageModelConfig() { Data = Data, Geotag = false, SaveToDevice = false}, true, true);



				});
			}
		}



		public static BindableProperty ValidationMessageProperty = BindableProperty.Create(nameof(ValidationMessage), typeof(string), typeof(DynamicImageGallery), defaultBindingMode: BindingMode.OneWay, propertyChanged: (a, e, i) =>
		{
			(a as DynamicImageGallery).TriggerTextColor();
		});
		public string ValidationMessage
		{
			get { return (string)GetValue(ValidationMessageProperty); }
			set
			{
				// Ordinal comparison, so a change only in letter case still counts as a change.
				if (string.Equals(ValidationMessage, value, StringComparison.Ordinal)) return;
				SetValue(ValidationMessageProperty, value);
				TriggerTextColor();
				OnPropertyChanged(nameof(ValidationMessage));
			}
		}

		/// <summary>
		/// The color is applied on the main thread: red when a message is present, otherwise the
		/// theme's TextColor resource.
		/// </summary>
		public void TriggerTextColor()
		{
			var newColor = (Color)Application.Current.Resources["LabelColor"];
			var defColor = (Color)Application.Current.Resources["TextColor"];
			Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
			{
				if (!string.IsNullOrEmpty(ValidationMessage))
				{
					TextColor = Color.Red;
					return;

				}
				TextColor = defColor;
				return;

			});
		}

		/// <summary>
		/// The initial color comes from the application's TextColor resource when the view is
		/// created.
		/// </summary>
		Color textColor = (Color)Application.Current.Resources["TextColor"];
		public Color TextColor
		{
			get { return textColor; }
			set
			{
				if (textColor == value) return;
				textColor = value;
				OnPropertyChanged();
			}
		}
	}
}
