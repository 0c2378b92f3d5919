/*
 * Acts as a vertical list inside a StackLayout, rebuilding its children each time ItemSource is
 * assigned. A rebuild adds one header view from HeaderTemplate, bound to the control's own
 * BindingContext, and then one view per item from ItemTemplate, each bound to its item and given a
 * tap recognizer. A tap executes TappedCommand with the tapped view's BindingContext as the
 * parameter. Both templates must produce a ViewCell. Because the build runs only when ItemSource
 * changes, both templates must already be set by then.
 */
using System;
using System.Collections;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomStackLayoutListView : StackLayout
    {
        /// <summary>
        /// The property is typed Object, but OnItemSourceChanged casts the value to IList, so any
        /// non-IList value throws there.
        /// </summary>
        public static BindableProperty ItemSourceProperty = BindableProperty.Create("ItemSource", typeof(Object), typeof(CustomStackLayoutListView), defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnItemSourceChanged);

        public static BindableProperty TappedCommandProperty = BindableProperty.Create("TappedCommand", typeof(Command), typeof(CustomStackLayoutListView), defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnTapped);

        public static BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CustomStackLayoutListView), defaultBindingMode: BindingMode.TwoWay);

        public static BindableProperty HeaderTemplateProperty = BindableProperty.Create(nameof(HeaderTemplate), typeof(DataTemplate), typeof(CustomStackLayoutListView), defaultBindingMode: BindingMode.TwoWay);

        public CustomStackLayoutListView()
        {
            Orientation = StackOrientation.Vertical;
            InitializeComponent();
        }
        /// <summary>
        /// The new value is already stored when this runs, so the setter's Equals check returns at
        /// once.
        /// </summary>
        private static void OnTapped(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as CustomStackLayoutListView).TappedCommand = (Command)newValue;
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set
            {
                if (Equals(ItemTemplate, value))
                    return;

                SetValue(ItemTemplateProperty, value);
                OnPropertyChanged();
            }
        }

        public DataTemplate HeaderTemplate
        {
            get { return (DataTemplate)GetValue(HeaderTemplateProperty); }
            set
            {
                if (Equals(HeaderTemplate, value))
                    return;

                SetValue(HeaderTemplateProperty, value);
                OnPropertyChanged();
            }
        }

        public Command TappedCommand
        {
            get { return (Command)GetValue(TappedCommandProperty); }
            set
            {
                if (Equals(TappedCommand, value))
                    return;

                SetValue(TappedCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public Object ItemSource
        {
            get
            {
                return (Object)GetValue(ItemSourceProperty);
            }
            set
            {
                if (Equals(ItemSource, value))
                    return;

                this.SetValue(ItemSourceProperty, value);
                OnPropertyChanged();
            }
        }
        private static void OnItemSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {

            var itemviewlist = (CustomStackLayoutListView)bindable;
            itemviewlist.Children.Clear();

            if (newValue != null)
            {
                var itemsource = (IList)newValue;

                // An empty list produces no children at all, not even the header.
                if (itemsource == null || itemsource.Count == 0) return;

                if (itemviewlist.HeaderTemplate != null)
                {
                    var headerSource = (itemviewlist.HeaderTemplate.CreateContent() as ViewCell);
                    // Setting BindingContext explicitly pins the header to the control's context
                    // at build time, so a later change of the control's BindingContext does not
                    // reach the header.
                    headerSource.View.BindingContext = itemviewlist.BindingContext;

                    var s = headerSource.View;

                    itemviewlist.Children.Add(s);

                }

                foreach (var source in itemsource)
                {
                    // The `as ViewCell` cast yields null for templates whose root is a plain View,
                    // so ItemTemplate must have a ViewCell root.
                    var controls = (itemviewlist.ItemTemplate.CreateContent() as ViewCell);
                    controls.View.BindingContext = source;

                    var s = controls.View;
                    var t = new TapGestureRecognizer();
                    // Every item view shares one instance handler, and each item is recovered
                    // later from the tapped view.
                    t.Tapped += itemviewlist.tappedCommand;
                    s.GestureRecognizers.Add(t);

                    itemviewlist.Children.Add(s);

                }
            }
        }

        void tappedCommand(object sender, EventArgs e)
        {
            var indexTapped = sender as View;

            if (indexTapped != null)
            {
                var item = indexTapped.BindingContext;
                // CanExecute is asked with null rather than the item, so the command's can-execute
                // logic never sees which item was tapped.
                if (TappedCommand != null)
                    if (TappedCommand.CanExecute(null))
                        TappedCommand.Execute(item);
            }
        }
    }
}
