/*
 * Shows a list of voice notes and opens a popup to record or edit one. Items is a two-way bindable
 * collection. When a new collection is assigned, the validation message is cleared, and each item
 * that has a path but no duration gets its length from the registered audio service.
 * OpenVoiceNoteCommand builds a fresh popup each time it runs. The popup's close and delete events
 * add its note to Items or remove it, matched by Id. The other bindable properties style the
 * button and the title.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ButtonCircle.FormsPlugin.Abstractions.Enums;
using FreshTinyIoC;
using Torretec.Common.FormBuilder.CustomControls.Material.Base;
using Torretec.Common.FormBuilder.Controls;
using Torretec.Common.FormBuilder.Models;
using Torretec.Interfaces;
using Rg.Plugins.Popup.Services;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Torretec.Common.Formbuiler.CustomControls.Material
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaterialVoiceNote : BaseMaterialContentView
    {
        public Entry txtEntryControl;

        public MaterialVoiceNote()
        {
            this.InitializeComponent();
            // The label, container and title bind to this control itself rather than to the
            // inherited context, so their XAML bindings resolve against ButtonText, ButtonColor
            // and the other properties declared here.
            this.btnLabel.BindingContext = this;
            this.btnContainer.BindingContext = this;
            this.title.BindingContext = this;
        }
        /// <summary>
        /// The callback runs only when a different collection is assigned. Items added later to the
        /// same collection are not given a duration here.
        /// </summary>
        public static BindableProperty ItemsProperty =
Xamarin.Forms.BindableProperty.Create("Items",
typeof(ObservableCollection<VoiceNoteModelItem>),
typeof(MaterialVoiceNote), default(ObservableCollection<VoiceNoteModelItem>), BindingMode.TwoWay,
propertyChanged: (a, e, newVal) =>
{
     ((MaterialVoiceNote)a).ValidationMessage = null;
     if (newVal != null)
     {
         if (newVal is ObservableCollection<VoiceNoteModelItem> items)
         {
             foreach (var item in items)
             {
                 if (!String.IsNullOrEmpty(item.Path))
                 {
                     if (!item.Duration.HasValue)
                     {
                         try
                         {
                             // The service is resolved once per item that needs a duration. The
                             // text it returns is read as minutes and seconds, so "03:25" becomes
                             // 3 minutes 25 seconds. If resolving or parsing throws, the exception
                             // is swallowed and Duration stays null.
                             var _audioService = FreshTinyIoCContainer.Current.Resolve<IAudioService>();
                             item.Duration = TimeSpan.ParseExact(_audioService.GetVoiceNoteLength(item.Path), "mm\\:ss", System.Globalization.CultureInfo.CurrentCulture);
                         }
                         catch (Exception)
                         {

                         }
                     }
                 }
             }
         }
     }
 });
        public ObservableCollection<VoiceNoteModelItem> Items
        {
            get { return (ObservableCollection<VoiceNoteModelItem>)GetValue(ItemsProperty); }
            set
            {
                // ObservableCollection uses reference equality, so assigning the same instance
                // again does nothing and does not rerun the duration lookup.
                if (Equals(Items, value))
                    return;

                SetValue(ItemsProperty, value);
                OnPropertyChanged("Items");
            }
        }

        /// <summary>
        /// Every read of this property returns a new Command, and each run creates its own popup
        /// and event handlers.
        /// </summary>
        public ICommand OpenVoiceNoteCommand
        {
            get
            {
                return new Command(async (note) =>
                {
                    VoiceNotePopup popup = new VoiceNotePopup();

                    // When the command parameter is not a VoiceNoteModelItem, Init is skipped and
                    // the popup opens without an existing note.
                    if (note != null)
                    {
                        if (note is VoiceNoteModelItem voiceNote)
                        {
                            popup.Init(voiceNote);
                        }
                    }
                    // On close, the note is added only if no item with the same Id is already
                    // listed. Editing an existing note therefore leaves the list unchanged instead
                    // of duplicating the entry.
                    popup.OnClose += (sender, e) =>
                    {
                        var vn = sender as VoiceNotePopup;
                        if (vn != null)
                        {
                            if (vn.VoiceNote != null)
                            {
                                var item = Items.FirstOrDefault(o => o.Id == vn.VoiceNote.Id);
                                if (item == null)
                                {
                                    Items.Add(vn.VoiceNote);
                                }

                            }

                        }

                    };

                    // On delete, the popup's note is removed only when an item with the same Id is
                    // present in the list.
                    popup.OnDelete += (sender, e) =>
                    {
                        var vn = sender as VoiceNotePopup;
                        if (vn != null)
                        {
                            if (vn.VoiceNote != null)
                            {
                                var item = Items.FirstOrDefault(o => o.Id == vn.VoiceNote.Id);
                                if (item != null)
                                {
                                    // Remove is given the popup's own note instance, not the item
                                    // found by the Id lookup.
                                    Items.Remove(vn.VoiceNote);
                                }
                            }

                        }

                    };
                    // The push is marshalled to the main thread because popup navigation changes
                    // the visible page stack.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await PopupNavigation.Instance.PushAsync(popup);

                    });


                });
            }
        }
        #region properties
        /// <summary>
        /// Each styling setter returns early when the value is unchanged, so bindings are notified
        /// only on a real change.
        /// </summary>
        public Color ButtonColor
        {
            get { return (Color)GetValue(ButtonColorProperty); }
            set
            {
                if (ButtonColor == value)
                    return;

                SetValue(ButtonColorProperty, value);
                OnPropertyChanged("ButtonColor");
            }
        }
        public Color ButtonTextColor
        {
            get { return (Color)GetValue(ButtonTextColorProperty); }
            set
            {
                if (ButtonTextColor == value)
                    return;

                SetValue(ButtonTextColorProperty, value);
                OnPropertyChanged("ButtonTextColor");
            }
        }
        public string FontFamily
        {
            get { return (string)GetValue(FontFamilyProperty); }
            set
            {
                if (string.Equals(FontFamily, value, StringComparison.Ordinal))
                    return;

                SetValue(FontFamilyProperty, value);
                OnPropertyChanged("FontFamily");
            }
        }
        public string ButtonText
        {
            get { return (string)GetValue(ButtonTextProperty); }
            set
            {
                if (string.Equals(ButtonText, value, StringComparison.Ordinal))
                    return;

                SetValue(ButtonTextProperty, value);
                OnPropertyChanged("ButtonText");
            }
        }
        public Color TitleTextColor
        {
            get { return (Color)GetValue(TitleTextColorProperty); }
            set
            {
                if (TitleTextColor == value)
                    return;

                SetValue(TitleTextColorProperty, value);
                OnPropertyChanged("TitleTextColor");
            }
        }
        public NamedSize TitleFontSize
        {
            get { return (NamedSize)GetValue(TitleFontSizeProperty); }
            set
            {
                if (TitleFontSize == value)
                    return;

                SetValue(TitleFontSizeProperty, value);
                OnPropertyChanged("TitleFontSize");
            }
        }


        public static BindableProperty ButtonColorProperty =
         BindableProperty.Create("ButtonColor",
        typeof(Color),
        typeof(MaterialVoiceNote),
        null,
        propertyChanged: null);

        public static BindableProperty ButtonTextColorProperty =
BindableProperty.Create("ButtonTextColor",
typeof(Color),
typeof(MaterialVoiceNote),
null,
propertyChanged: null);
        public static BindableProperty FontFamilyProperty =
BindableProperty.Create("FontFamily",
typeof(string),
typeof(MaterialVoiceNote),
default(string),
propertyChanged: null);
        public static BindableProperty ButtonTextProperty =
    BindableProperty.Create("ButtonText",
    typeof(string),
    typeof(MaterialVoiceNote),
    default(string),
    propertyChanged: null);
        public static BindableProperty TitleTextColorProperty =
BindableProperty.Create("TitleTextColor",
typeof(Color),
typeof(MaterialVoiceNote),
null,
propertyChanged: null);
        /// <summary>
        /// The enum is turned into its name and then into a point size. For example,
        /// NamedSize.Large becomes "Large", which FontSizeConverter maps to the platform's large
        /// size. That size is written straight to the title label.
        /// </summary>
        public static BindableProperty TitleFontSizeProperty =
BindableProperty.Create("TitleFontSize",
typeof(NamedSize),
typeof(MaterialVoiceNote),
null, propertyChanged: (bindingObject, oldValue, newValue) =>
{
    var converter = new Xamarin.Forms.FontSizeConverter();

    ((MaterialVoiceNote)bindingObject).title.FontSize = (double)converter.ConvertFromInvariantString((newValue).ToString());
});
        #endregion
        /// <summary>
        /// After the base class handles the new context, the text colour is applied again so it
        /// reflects the updated bindings.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            TriggerTextColor();
        }
    }


}
