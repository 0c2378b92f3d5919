/*
 * Lays out one child view per item of a bound collection and turns taps on those views into
 * events. Assigning ItemsSource runs ItemsChanged, which clears the children and inflates each
 * item through InflateView from ItemTemplate. NavigationItemModel items are included only when
 * their NavTypes contain ButtonBar, while items of any other type are always included. A tap
 * raises SelectedItemTapped first and then, for navigation items, a MessagingCenter message. Views
 * are built only when ItemsSource changes, so ItemTemplate must already be set by then.
 */
using Torretec.Common.Models;
using Torretec.Interfaces;
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BindableButtonBar : StackLayout
    {
        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create("ItemTemplate",
                typeof(DataTemplate),
                typeof(BindableButtonBar));

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create("ItemsSource",
                typeof(ICollection),
                typeof(BindableButtonBar),
                propertyChanged: ItemsChanged);

        public BindableButtonBar()
        {
            InitializeComponent();
        }

        public ICollection ItemsSource
        {
            get => (ICollection)GetValue(ItemsSourceProperty);
            set
            {
                if (Equals(ItemsSource, value))
                    return;

                SetValue(ItemsSourceProperty, value);
                OnPropertyChanged();
            }
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set
            {
                if (Equals(ItemTemplate, value))
                    return;

                SetValue(ItemTemplateProperty, value);
                OnPropertyChanged();
            }
        }

        private static void ItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            
            // The property-changed callback is static, so the owning instance is recovered from
            // the bindable argument.
            if (!(bindable is BindableButtonBar layout))
                return;

            // Clearing before the null check means assigning null removes every button.
            layout.Children.Clear();

            var itemCollection = (ICollection)newValue;
            if (itemCollection == null)
                return;

            // The bar is rebuilt only when a different collection is assigned, because adding to
            // the same ICollection does not change the property value.
            foreach (var obj in itemCollection)
            {
                if(obj is NavigationItemModel) {
                    NavigationItemModel nav = obj as NavigationItemModel;
                    if (nav.NavTypes.Contains(NavigationItemTypes.ButtonBar))
                        layout.Children.Add(layout.InflateView(obj));
                } else
                    layout.Children.Add(layout.InflateView(obj));
            }
        }

        protected virtual View InflateView(object item)
        {
                       
            View view = null;

            if(ItemTemplate != null)
            {
                var content = ItemTemplate.CreateContent();

                // The template may produce a bare View or a ViewCell, whose View is unwrapped; any
                // other content type makes this cast throw.
                view = content is View ? content as View : ((ViewCell)content).View;

                var tapGestureRecognizer = new TapGestureRecognizer();

                view.GestureRecognizers.Add(tapGestureRecognizer);
                // The lambda captures this view's own item, so each button reports the item it was
                // built for.
                tapGestureRecognizer.Tapped += (s, r) =>
                {
                    OnSelectedItemTapped(item);
                    // Only NavigationItemModel items are sent to the button bar navigation, after the
                    // SelectedItemTapped event has already fired.
                    if (item is NavigationItemModel navItem)
                        MessagingCenter.Send<string, NavigationItemModel>("ButtonBarNav", "ButtonBarNavEvent", navItem);
                };

                // Bindings inside the template resolve against the item, not the bar's
                // BindingContext.
                view.BindingContext = item;
            }
            

            return view;
        }

        public event EventHandler<SelectedItemChangedEventArgs> SelectedItemTapped;

        private void OnSelectedItemTapped(object selectedItem)
        {
            if (SelectedItemTapped != null)
            {
                SelectedItemTapped(this, new SelectedItemChangedEventArgs(selectedItem));
            }
        }
    }
}
