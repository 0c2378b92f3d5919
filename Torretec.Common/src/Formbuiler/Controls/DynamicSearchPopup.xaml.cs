/*
 * A popup page for picking one ControlLookup. It works in two modes: it filters the control's
 * fixed ControlLookups locally on every text change, or it calls the async OnFilter callback from
 * the lookup setup. The constructor fills the list and the initial selection, then sets Loaded.
 * Only after that does a new selection get pushed into the originating picker and close every
 * popup. Loading, LazyEmpty and NoResults are flags that raise property change for the view.
 * Clear, cancel, the close button, a background tap and the back button all pop every popup.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Torretec.Common.Formbuiler.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicSearchPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public ITorretecFormBuilderContext MainContext;
        /// <summary>
        /// Supplies both the static lookup list and the filter setup. It is read in the constructor
        /// and on every text change.
        /// </summary>
        TorretecControl Control;
        /// <summary>
        /// Latest search text. Async filter results whose query no longer matches it are discarded.
        /// </summary>
        private string currentText;
        /// <summary>
        /// The object that opened the popup. It receives the chosen lookup when it is an
        /// IDynamicBindablePicker.
        /// </summary>
        public object FromBindingContext;
        bool loaded;
        /// <summary>
        /// Gates SelectedItem, so the selection set in the constructor neither writes back nor
        /// closes the popup.
        /// </summary>
        public bool Loaded
        {
            get => this.loaded;
            set
            {
                if (this.loaded != value)
                {
                    this.loaded = value;
                    OnPropertyChanged();
                }
            }
        }
        bool loading;
        public bool Loading
        {
            get => this.loading;
            set
            {
                if (this.loading != value)
                {
                    this.loading = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Set when the remote filter returns nothing for empty text. NoResults is used instead
        /// when the text is not empty.
        /// </summary>
        bool lazyEmpty;
        public bool LazyEmpty
        {
            get => this.lazyEmpty;
            set
            {
                if (this.lazyEmpty != value)
                {
                    this.lazyEmpty = value;
                    OnPropertyChanged();
                }
            }


        }
        bool noResults;
        public bool NoResults
        {
            get => this.noResults;
            set
            {
                if (this.noResults != value)
                {
                    this.noResults = value;
                    OnPropertyChanged();
                }
            }
        }
        ControlLookup _selectedItem;

        public ControlLookup SelectedItem
        {
            get => _selectedItem;
            set
            {
                // Reassigning the same item returns here, so it does not raise the change or close
                // the popup again.
                if (object.Equals(_selectedItem, value)) return;

                _selectedItem = value;

                OnPropertyChanged();
                // A null value, such as a cleared list selection, only raises the change and keeps
                // the popup open.
                if (Loaded && value != null)
                {
                    if(this.FromBindingContext is IDynamicBindablePicker binablePicker)
                    {
                        binablePicker.SelectedControlLookup = value;
                    }
                    CloseAllPopup();
                }
            }
        }
        public DynamicSearchPopup(TorretecControl control, ITorretecFormBuilderContext context, object search)
        {
            InitializeComponent();
            this.FromBindingContext = search;
            MainContext = context;
            Control = control;
            // Without OnFilter, the whole static list is shown. With OnFilter, the list stays
            // empty unless InitialFilterLoad runs the filter once with empty text.
            if (Control.LookupSetup?.OnFilter == null)
                listView.ItemsSource = Control.ControlLookups;
            else
            {
                if (Control.LookupSetup?.InitialFilterLoad == true)
                {
                    AutoCompleteView_TextChanged(null, new TextChangedEventArgs("",""));
                }
                
            }
            if (FromBindingContext is DynamicBindablePicker dynamicBindable)
            {
                // This runs while Loaded is still false, so it only marks the current item.
                SelectedItem = dynamicBindable.SelectedControlLookup;
            }
            // Must come after the initial selection. Once set, user selections write back and
            // close.
            Loaded = true;

        }

        private void AutoCompleteView_TextChanged(object sender, TextChangedEventArgs e)
        {

            if (Control.LookupSetup?.OnFilter != null)
            {
                Loading = true;
                // Each call records its text as current and captures it in query. If the user
                // types "a" then "ab", a late response for "a" fails the check below and is
                // dropped.
                currentText = e.NewTextValue??"";
                var query = currentText;
                // The async lambda is started without being awaited. Failures from OnFilter are
                // handled by the catch inside it.
                Task.Factory.StartNew(async () => {
                    try
                    {
                    var res = await Control.LookupSetup.OnFilter(this, query, e.NewTextValue ?? "");
                    if (query != currentText) return;
                    var lst = res;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        listView.ItemsSource = lst;
                        Loading = false;
                    });
                    // An empty result for empty text sets LazyEmpty, meaning nothing is shown
                    // until the user types. An empty result for typed text sets NoResults.
                    if (lst.Count == 0)
                    {
                        if (e.NewTextValue=="")
                        {
                            NoResults = false;
                            LazyEmpty = true;

                        }
                        else
                        {
                          
                           
                            LazyEmpty =false;

                            NoResults = true;
                        }
                    }
                    else
                    {
                       LazyEmpty = false;
                       NoResults = false;
                    }
                    }
                    catch (Exception)
                    {
                        // On failure, the popup clears loading and shows NoResults, but only if
                        // this query is still the current one.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (query != currentText) return;
                            Loading = false;
                            LazyEmpty = false;
                            NoResults = true;
                        });
                    }
                });
                currentText = e.NewTextValue ?? "";
            }
            else
            {
                currentText = e.NewTextValue ?? "";
                // Case-insensitive substring match on DisplayText, so "AB" matches "Cabin". Empty
                // text keeps every item.
                var lst = Control.ControlLookups.Where(i => currentText == "" || i.DisplayText.ToLower().Contains(currentText.ToLower())).ToList();
                listView.ItemsSource =lst;
                // The local path never touches LazyEmpty or Loading.
                NoResults = lst.Count == 0;
            }

        }
        protected override void OnAppearingAnimationBegin()
        {
            base.OnAppearingAnimationBegin();
            // A height request of -1 returns the frame to automatic sizing.
            FrameContainer.HeightRequest= -1;
            // Without animation, the close image is placed in its final state. Otherwise it starts
            // rotated, shrunk and transparent, and the end animation restores it.
            if (!IsAnimationEnabled)
            {
                CloseImage.Rotation = 0;
                CloseImage.Scale = 1;
                CloseImage.Opacity = 1;
                return;
            }
            CloseImage.Rotation = 30;
            CloseImage.Scale = 0.3;
            CloseImage.Opacity = 0;
        }

        protected override async Task OnAppearingAnimationEndAsync()
        {
            if (!IsAnimationEnabled) return;
            // Fade, scale and rotation run concurrently over 250 ms, and the method completes when
            // all three finish.
            await Task.WhenAll(CloseImage.FadeTo(1, 250), CloseImage.ScaleTo(1, 250, Easing.SpringOut), CloseImage.RotateTo(0, 250));
        }

        void OnCloseButtonTapped(object sender, EventArgs e)
        {
            CloseAllPopup();
        }

        /// <summary>
        /// Returning false keeps the plugin from closing the page itself. Closing is left to
        /// CloseAllPopup.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            CloseAllPopup();
            // dayim false q√§ytar
            return false;
        }
       /// <summary>
       /// Async void, so callers continue without waiting. It pops every popup on the stack with
       /// animation, not only this one.
       /// </summary>
       private async void CloseAllPopup()
        {
            await Navigation.PopAllPopupAsync(true);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        protected override bool OnBackButtonPressed()
        {
            CloseAllPopup();
            // Returning true marks the back press as handled, so the platform does not navigate
            // back as well.
            return true;
        }
        /// <summary>
        /// A new Command is built on each read. It clears the picker's selection only when the
        /// picker is a DynamicBindablePicker, then closes.
        /// </summary>
        public Command ClearCommand
        {
            get
            {
                return new Command(async () =>
                {
                    if (this.FromBindingContext is DynamicBindablePicker dynamicBindable)
                    {
                        dynamicBindable.SelectedControlLookup = null;

                    }
                    CloseAllPopup();
                });
            }
        }
        /// <summary>
        /// Closes without changing the picker's selection.
        /// </summary>
        public Command CancelCommand
        {
            get
            {
                return new Command(async () =>
                {
                   
                    CloseAllPopup();
                   
                   
                });
            } 
        }
    }
}
