/*
 * A Xamarin.Forms content view for a photo gallery field. Its bindable properties carry text,
 * colours, the title font size and a collection of photo items paired with positions. Each time
 * Items is replaced, a main-thread pass pads the list with placeholder entries so it holds at
 * least two. OpenGalleryCommand opens a modal GalleryPhotoPageModel through the FreshMvvm page
 * model in BindingContext and hands it the items without placeholders. OpenImageCommand resolves a
 * tapped path through IMobileHelper and shows it in an ImageView popup.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using FFImageLoading.Forms;
using FreshTinyIoC;
using Torretec.Common.FormBuilder.CustomControls.Material.Base;
using Torretec.Common.FormBuilder.Models;
using Torretec.Common.FormBuilder.PageModels;
using Torretec.Common.Models;
using Torretec.Interfaces;
using Plugin.Geolocator.Abstractions;
using Rg.Plugins.Popup.Services;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.Primitives;
using Button = ButtonCircle.FormsPlugin.Abstractions.CircleButton;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Torretec.Common.Formbuiler.CustomControls.Material
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaterialGallery : BaseMaterialContentView
    {
        public Entry txtEntryControl;

        public static BindableProperty TextProperty = BindableProperty.Create(
            propertyName: "Text",
            returnType: typeof(string),
            declaringType: typeof(MaterialGallery),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.TwoWay,
            validateValue: null, propertyChanged: null);

        public static BindableProperty FontFamilyProperty = BindableProperty.Create(
                propertyName: "FontFamily",
                returnType: typeof(string),
                declaringType: typeof(MaterialGallery),
                defaultValue: default(string)
        );

        public static BindableProperty ButtonTextProperty= BindableProperty.Create(
            propertyName: "ButtonText",
            returnType: typeof(string),
            declaringType: typeof(MaterialGallery),
            defaultValue: default(string)
        );

        /// <summary>
        /// Two-way, so the gallery page and the bound model share one collection instance, and the
        /// padding below is visible to both.
        /// </summary>
        public static BindableProperty ItemsProperty= BindableProperty.Create(
            propertyName: nameof(Items),
            returnType: typeof(ObservableCollection<Tuple<PhotoPageModelItem, Position>>),
            declaringType: typeof(MaterialGallery),
            defaultValue: default(ObservableCollection<Tuple<PhotoPageModelItem, Position>>),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var gallery = (MaterialGallery)bindable;
                ((MaterialGallery)bindable).ValidationMessage = null;
                // The padding is queued on the main thread, presumably because Items is bound to
                // UI that may observe the collection as it is being changed.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Padding starts when Items is null or fewer than two entries have a path
                    // other than "gallery_placeholder.png". Example: one real photo gives a count
                    // of 1, so the loop adds one placeholder and Items.Count becomes 2. A list
                    // that already has three entries gets nothing added, because the loop only
                    // runs while Count is below 2.
                    if (gallery.Items?.Where(c => c.Item1.Path != "gallery_placeholder.png").ToList()
                        .Count < 2 || gallery.Items == null)
                    {
                        //Add the placeholder to the list
                        PhotoPageModelItem placeHolder = new PhotoPageModelItem
                            {Path = "gallery_placeholder_invert.png", IsPhoto = true};

                        // Assigning a new collection here goes through the setter and fires this
                        // handler again, which queues one more pass. That pass sees the two
                        // inverted placeholders as non-placeholder entries and adds nothing.
                        if (gallery.Items == null)
                            gallery.Items =
                                new ObservableCollection<Tuple<PhotoPageModelItem, Position>>();

                        while (gallery.Items.Count < 2)
                        {
                            // The same placeholder instance fills every empty slot and has no
                            // position.
                            gallery.Items.Add(new Tuple<PhotoPageModelItem, Position>(placeHolder, null));
                        }
                    }
                });
            }
        );

        public static BindableProperty ButtonColorProperty= BindableProperty.Create(
                propertyName: nameof(ButtonColor),
                returnType: typeof(Color),
                declaringType: typeof(MaterialGallery),
                defaultValue: null
        );

        public static BindableProperty ButtonTextColorProperty= BindableProperty.Create(
                propertyName: nameof(ButtonTextColor),
                returnType: typeof(Color),
                declaringType: typeof(MaterialGallery),
                defaultValue: null
        );

        public static BindableProperty TitleTextColorProperty = BindableProperty.Create(
            propertyName: nameof(TitleTextColor),
            returnType: typeof(Color),
            declaringType: typeof(MaterialGallery),
            defaultValue: null
        );

        public static BindableProperty TitleFontSizeProperty = BindableProperty.Create(
            propertyName: nameof(TitleFontSize),
            returnType: typeof(NamedSize),
            declaringType: typeof(MaterialGallery),
            defaultValue: null,
            propertyChanged: (bindingObject, oldValue, newValue) =>
            {
                // Converts the enum name through FontSizeConverter, for example NamedSize.Large
                // becomes "Large", then the platform size for that name, which is applied to the
                // title label.
                FontSizeConverter fontSizeConverter = new FontSizeConverter();
                ((MaterialGallery) bindingObject).title.FontSize = (double) fontSizeConverter.ConvertFromInvariantString(newValue.ToString());
            }
        );


        public MaterialGallery()
        {
            // Must run first, since it creates the named elements that the next lines use.
            InitializeComponent();

            // These elements bind against the control itself rather than the inherited page model,
            // so their XAML bindings read ButtonText, ButtonColor and the title properties.
            btnLabel.BindingContext = this;
            btnContainer.BindingContext = this;
            title.BindingContext = this;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Reapplies the text colour after the page model is attached or swapped.
            TriggerTextColor();
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set
            {
                // Equal values return early, so no redundant SetValue happens and no extra
                // PropertyChanged is raised. OnPropertyChanged takes the caller's name, here
                // "Text". The other setters follow the same pattern.
                if (string.Equals(Text, value, StringComparison.Ordinal))
                    return;

                SetValue(TextProperty, value);
                OnPropertyChanged();
            }
        }

        public string FontFamily
        {
            get => (string)GetValue(FontFamilyProperty);
            set
            {
                if (string.Equals(FontFamily, value, StringComparison.Ordinal))
                    return;

                SetValue(FontFamilyProperty, value);
                OnPropertyChanged();
            }
        }

        public string ButtonText
        {
            get => (string)GetValue(ButtonTextProperty);
            set
            {
                if (string.Equals(ButtonText, value, StringComparison.Ordinal))
                    return;

                SetValue(ButtonTextProperty, value);
                OnPropertyChanged();
            }
        }

        public ObservableCollection<Tuple<PhotoPageModelItem, Position>> Items
        {
            get => (ObservableCollection<Tuple<PhotoPageModelItem, Position>>)GetValue(ItemsProperty);
            set
            {
                // Equals compares the collection references, so adding items to the same
                // collection never comes through this setter. Only a new instance reaches the
                // padding handler.
                if (Equals(Items, value))
                    return;

                SetValue(ItemsProperty, value);
                OnPropertyChanged();
            }
        }

        public Color ButtonColor
        {
            get => (Color)GetValue(ButtonColorProperty);
            set
            {
                if (ButtonColor == value)
                    return;

                SetValue(ButtonColorProperty, value);
                OnPropertyChanged();
            }
        }

        public Color ButtonTextColor
        {
            get => (Color)GetValue(ButtonTextColorProperty);
            set
            {
                if (ButtonTextColor == value)
                    return;

                SetValue(ButtonTextColorProperty, value);
                OnPropertyChanged();
            }
        }

        public Color TitleTextColor
        {
            get => (Color) GetValue(TitleTextColorProperty);
            set
            {
                if (TitleTextColor == value)
                    return;

                SetValue(TitleTextColorProperty, value);
                OnPropertyChanged();
            }
        }

        public NamedSize TitleFontSize
        {
            get => (NamedSize) GetValue(TitleFontSizeProperty);
            set
            {
                if (TitleFontSize == value)
                    return;

                SetValue(TitleFontSizeProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A new Command is built on every read. BindingContext must be a FreshBasePageModel, or
        /// the cast throws when the command runs.
        /// </summary>
        public ICommand OpenGalleryCommand => new Command(async () =>
        {
            // A null Items is treated as empty. Entries with the inverted placeholder path are
            // filtered out, so the gallery page receives only real photos, with geotagging on and
            // saving to the device off.
            await ((FreshMvvm.FreshBasePageModel) BindingContext).CoreMethods.PushPageModel<GalleryPhotoPageModel>(
                new GalleryPhotoPageModelConfig
                {
                    Data = (Items ?? Enumerable.Empty<Tuple<PhotoPageModelItem, Position>>()).Where(c => c.Item1.Path != "gallery_placeholder_invert.png").ToList(),
                    Geotag = true,
                    SaveToDevice = false
                }, modal: true, animate: true);
        });

        /// <summary>
        /// The parameter must be a string path. Null, other types and the inverted placeholder are
        /// ignored, so tapping an empty slot does nothing.
        /// </summary>
        public ICommand OpenImageCommand => new Command(async (object img) =>
        {
            if (img == null)
                return;

            if (!(img is string path))
                return;

            if (path == "gallery_placeholder_invert.png")
                return;

            // The stored path is converted by the platform helper before loading, so the popup
            // gets a path valid on this device.
            var imgPath = FreshTinyIoCContainer.Current.Resolve<IMobileHelper>().GetCorrectPathForFile(path);

            var popup = new FormBuilder.Controls.ImageView();
            popup.SetImage(imgPath);
            // The popup binds to this control, so its bindings can reach the gallery's properties.
            popup.BindingContext = this;

            // The push is marshalled to the main thread, because popup navigation touches the UI.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await PopupNavigation.Instance.PushAsync(popup);
            });
        });
    }
}
