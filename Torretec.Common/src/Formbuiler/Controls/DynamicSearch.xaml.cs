/*
 * A Xamarin.Forms view that shows the lookup item chosen for a form control and opens a popup
 * where the user can search a web API for another item. The constructor binds the view's
 * visibility and selected item to the form context and wires the frame button to push a
 * DynamicSearchPopup. SearchCommand resets the results, runs OnlineSearch when the control has
 * online search settings, then updates the empty flag and the count text. OnlineSearch resolves
 * the result type by name, calls GetAsync through reflection and turns each returned object into a
 * ControlLookup. Choosing an item while the popup is open closes all popups.
 */
namespace Torretec.Common.Formbuiler.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using Torretec.Common.FormBuilder.Interfaces;
    using Torretec.Common.FormBuilder.Models;
    using Torretec.Interfaces;
    using Rg.Plugins.Popup.Extensions;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// Dynamic search.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicSearch : ContentView
    {
        #region Bindable Properties
        /// <summary>
        /// On a null value, the placeholder text is shown and the detail label is hidden, but the
        /// popup is left open. On a non-null value, the detail label is shown only when DetailText
        /// is non-empty. If PopupOpen is set, all popups are popped on the main thread and the flag
        /// is reset, so picking an item closes the search.
        /// </summary>
        public static BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(ControlLookup), typeof(DynamicSearch), new ControlLookup(), BindingMode.TwoWay, propertyChanged: (BindableObject o, object oldValue, object newValue) =>
        {
            var c = (DynamicSearch)o;
            if (newValue == null)
            {
                c.txtLabel.Text = "No item Selected";
                c.txtLabelDetail.IsVisible = false;
            }
            else
            {
                var v = (ControlLookup)newValue;
                c.txtLabel.Text = v.DisplayText;
                if(!string.IsNullOrEmpty(v.DetailText )){
                    c.txtLabelDetail.IsVisible = true;
                    c.txtLabelDetail.Text = v.DetailText;
                }
                else
                {
                    c.txtLabelDetail.IsVisible = false;
                }
                if (c.PopupOpen)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await c.Navigation.PopAllPopupAsync();
                        c.PopupOpen = false;
                    });
                }
            }
        });

        public ControlLookup SelectedItem
        {
            get => (ControlLookup)GetValue(SelectedItemProperty);
            set
            {
                if (Equals(SelectedItem, value))
                {
                    return;
                }

                SetValue(SelectedItemProperty, value);
                OnPropertyChanged();
            }
        }
        #endregion

        #region ViewProperties
        private bool popupOpen;
        public bool PopupOpen
        {
            get => popupOpen;
            set
            {
                if (popupOpen == value)
                {
                    return;
                }

                popupOpen = value;
                OnPropertyChanged();
            }
        }

        private string _itemCountString;
        public string ItemCountString
        {
            get => _itemCountString;
            set
            {
                if (string.Equals(_itemCountString, value, StringComparison.Ordinal))
                {
                    return;
                }

                _itemCountString = value;
                OnPropertyChanged();
            }
        }

        #region TorretecControl Property
        private Label Label;
        private TorretecControl _torretecControl;
        private string _searchText;

        public TorretecControl TorretecControl
        {
            get => _torretecControl;
            set
            {
                if (Equals(_torretecControl, value))
                {
                    return;
                }

                _torretecControl = value;
                OnPropertyChanged();
            }
        }
        #endregion
        #region isrequired Property
        public static BindableProperty IsRequiredProperty =
        BindableProperty.Create("IsRequired", typeof(bool), typeof(DynamicEntry), false, BindingMode.OneWay, null, propertyChanged: isrequiredChanged);
        private static void isrequiredChanged(BindableObject bindable, object oldValue, object newValue)
        {

        }

        public bool IsRequired
        {
            get => (bool)GetValue(IsRequiredProperty);
            set
            {
                if (IsRequired == value)
                {
                    return;
                }

                SetValue(IsRequiredProperty, value);
                // A binding writes through SetValue and skips this setter, so controlLabel only
                // follows direct assignments. The constructor therefore sets ShowAsRequired itself
                // as well.
                controlLabel.ShowAsRequired = value;
                OnPropertyChanged();
            }
        }
        #endregion

        public string SearchText
        {
            get => _searchText;
            set
            {
                if (string.Equals(_searchText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _searchText = value;
                OnPropertyChanged();
            }
        }

        private bool searchLoading;
        public bool SearchLoading
        {
            get => searchLoading;
            set
            {
                if (searchLoading == value)
                {
                    return;
                }

                searchLoading = value;
                OnPropertyChanged();
            }
        }

        private bool noLookups;
        public bool NoLookups
        {
            get => noLookups;
            set
            {
                if (noLookups == value)
                {
                    return;
                }

                noLookups = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A new Command is built on every get. NoLookups stays true while the search runs. If the
        /// control has no online search settings, Lookups stays empty, and the view ends with
        /// NoLookups true and "Found 0 item(s)".
        /// </summary>
        public Command SearchCommand => new Command(async () =>
        {
            // SearchLoading is posted to the main thread rather than set directly, so the change
            // reaches the UI from whatever thread runs the command.
            Device.BeginInvokeOnMainThread(() => SearchLoading = true);
            Lookups = new ObservableCollection<ControlLookup>();
            NoLookups = true;
            if (TorretecControl.TorretecOnlineSearchParams != null)
            {
                await OnlineSearch();
            }

            NoLookups = Lookups.Count == 0;          
            ItemCountString = $"Found {Lookups.Count} item(s)";
            Device.BeginInvokeOnMainThread(() => SearchLoading = false);
        });

        public Command ClearCommand => new Command(async () =>
        {
            // The property-changed handler does not close popups for a null value, so this command
            // closes them itself after clearing the item.
            SelectedItem = null;
            await Navigation.PopAllPopupAsync();
            PopupOpen = false;
        });

        public Command CancelCommand => new Command(async () =>
        {
            await Navigation.PopAllPopupAsync();
            PopupOpen = false;
        });

        private ObservableCollection<ControlLookup> _lookups;
        public ObservableCollection<ControlLookup> Lookups
        {
            get => _lookups;
            set
            {
                if (Equals(_lookups, value))
                {
                    return;
                }

                _lookups = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Enteties

        private ITorretecFormBuilderContext MainContext;
        #endregion

        /// <summary>
        /// Bindings here resolve against the form context. Visibility reads the context's
        /// ControlVisibility indexer keyed by BindingControlId: an id of 7 gives the path
        /// "ControlVisibility[7]". The selected item is bound two-way to the path named by
        /// control.BindingProperty.
        /// </summary>
        public DynamicSearch(TorretecControl control, ITorretecFormBuilderContext context)
        {
            InitializeComponent();
            MainContext = context;
            BindingContext  = MainContext;
            TorretecControl = control;
            this.SetBinding(IsVisibleProperty, $"ControlVisibility[{control.BindingControlId}]", BindingMode.TwoWay);

            this.SetBinding(SelectedItemProperty, control.BindingProperty, BindingMode.TwoWay);
            Label = txtLabel;
            btnFrame.Command = new Command(() =>
            {
                // A new popup is created on each tap and is given this view. PopupOpen is set only
                // after the push completes.
                var popup = new DynamicSearchPopup(control, MainContext, this);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PushPopupAsync(popup);
                    PopupOpen = true;
                });
            });
            controlLabel.Text = control.Text;
            // A null IsRequired on the control is treated as false.
            controlLabel.ShowAsRequired = IsRequired = control.IsRequired.GetValueOrDefault();
            NoLookups = true;

        }      

        private async Task<bool> OnlineSearch()
        {
            // The named type is the element type of the results, and List<T> of it becomes the
            // generic argument for GetAsync. If the name cannot be resolved, t is null and
            // MakeGenericType throws.
            var t = Type.GetType(TorretecControl.TorretecOnlineSearchParams.TypeAssemblyQualifiedName);
            var gt = typeof(List<>).MakeGenericType(t);
            var to = Activator.CreateInstance(gt).GetType();
            var w = FreshTinyIoC.FreshTinyIoCContainer.Current.Resolve<IWebApiComms>();
            // The method is looked up on WebApiCommsService but invoked on the instance resolved
            // from the container. The URL is ApiSearchUrl with the trimmed search text appended,
            // so a null SearchText appends nothing.
            var mi = typeof(WebApiCommsService).GetMethod("GetAsync").MakeGenericMethod(to);
            var dtoWebs = (Task)mi.Invoke(w, new object[] { TorretecControl.TorretecOnlineSearchParams.ApiSearchUrl + SearchText?.Trim(), "", false, false });

            await dtoWebs;
            // The task's result type is only known at run time, so Result is read by reflection.
            // The result object is expected to carry the list in a property named Data.
            object dtoResult = dtoWebs.GetType().GetProperty("Result").GetValue(dtoWebs);
            // A null response gives an empty list and false. SearchCommand ignores the returned
            // flag and relies on Lookups.Count.
            if (dtoResult == null)
            {
                Lookups = new ObservableCollection<ControlLookup>();
                return false ;
            }

            var results = dtoResult.GetType().GetProperty("Data").GetValue(dtoResult);

            if (results == null)
            {
                Lookups = new ObservableCollection<ControlLookup>();
                return false ;
            }

            var model = new List<ControlLookup>();

            var keyProperty = t.GetProperty(TorretecControl.TorretecOnlineSearchParams.KeyPropertyName);
            var displayProperty = t.GetProperty(TorretecControl.TorretecOnlineSearchParams.DisplayPropertyName);
            // The detail property stays null when no detail name is configured, and each lookup
            // then keeps its default DetailText.
            PropertyInfo detailProperty = null;
            if (!string.IsNullOrEmpty(TorretecControl.TorretecOnlineSearchParams.DetailDisplayPropertyName))
            {
                detailProperty = t.GetProperty(TorretecControl.TorretecOnlineSearchParams.DetailDisplayPropertyName);
            }
            // Data is enumerated as a non-generic ICollection. If a configured key or display name
            // does not match a property on t, GetValue on the null PropertyInfo throws inside the
            // try. That item is then logged and skipped, and the rest are still processed.
            foreach (var r in (System.Collections.ICollection)results)
            {
                try
                {
                    var key = keyProperty.GetValue(r);
                    var display = displayProperty.GetValue(r);
                    // Key and display values are converted with ToString, and null values stay
                    // null.
                    var lookup = new ControlLookup(key?.ToString(), display?.ToString(), false);
                    if (detailProperty != null)
                    {
                        lookup.DetailText = detailProperty.GetValue(r)?.ToString();
                    }
                    // Every item gets the same configured image.
                    if (!string.IsNullOrEmpty(TorretecControl.TorretecOnlineSearchParams.ImageSource))
                    {
                        lookup.ImageSrc = TorretecControl.TorretecOnlineSearchParams.ImageSource;
                    }
                    model.Add(lookup);
                }
                catch (Exception)
                {
                    System.Console.WriteLine("Could not add lookup to dynamicSearch ");
                }
            }
            // Results are sorted by DisplayText with the default string comparer, so items with a
            // null DisplayText come first.
            Lookups = new ObservableCollection<ControlLookup>((model.OrderBy(o => o.DisplayText)));
            return true;
        }
    }
}
