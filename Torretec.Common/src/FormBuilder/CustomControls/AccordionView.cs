/*
 * Shows a vertical stack of AccordionSection views inside a ScrollView, one for each element of
 * ItemsSource. Setting ItemsSource fires the static PopulateList callback, which casts the
 * bindable back to the view and calls the instance PopulateList to clear and rebuild every
 * section. Each section receives the view itself, its item, and the ItemTemplate and
 * ContentTemplate in effect at rebuild time, so the templates should be set before ItemsSource.
 * The template and selected-item change callbacks do nothing here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;
using Torretec.Common.FormBuilder.CustomControls.Accordian;
using Torretec.Interfaces;

namespace Torretec.Common.FormBuilder.CustomControls
{
    public class AccordionView : ScrollView
    {
        /// <summary>
        /// Two-way by default, so a binding on SelectedItem also sends values set on the view back
        /// to the source.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create("SelectedItem", typeof(object), typeof(AccordionView), null, BindingMode.TwoWay,
            null, SelectedItemPropertyChanged);

        /// <summary>
        /// Read only when sections are built; because its change callback does nothing, changing it
        /// later leaves the existing sections unchanged.
        /// </summary>
        public static readonly BindableProperty ContentTemplateProperty = BindableProperty.Create("ContentTemplate", typeof(DataTemplate), typeof(AccordionView), null, BindingMode.OneWay,
            null, DataTemplatePropertyChanged);

        /// <summary>
        /// Only assigning a different list fires PopulateList. Adding to or removing from the same
        /// IList instance does not rebuild the sections.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IList), typeof(AccordionView), null, BindingMode.OneWay,
            null, PopulateList);

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create("ItemTemplate", typeof(DataTemplate), typeof(AccordionView), null, BindingMode.OneWay,
            null, DataTemplatePropertyChanged);

        /// <summary>
        /// This is the ScrollView's only child, set in the constructor, and it holds one
        /// AccordionSection per item.
        /// </summary>
        private StackLayout _layout;

        public DataTemplate ContentTemplate
        {
            get
            {
                return (DataTemplate)GetValue(ContentTemplateProperty);
            }
            set
            {
                if (Equals(ContentTemplate, value)) return;

                SetValue(ContentTemplateProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the DataTemplate inside the Header
        /// </summary>
        /// <value>A Header template that will instantiate for each IAccordianItem</value>
        public DataTemplate ItemTemplate
        {
            get
            {
                return (DataTemplate)GetValue(ItemTemplateProperty);
            }
            set
            {
                if (Equals(ItemTemplate, value)) return;

                SetValue(ItemTemplateProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a collection of IAccordianItem
        /// </summary>
        /// <value>A collection of IAccordianItem</value>
        /// <see cref="IAccordianItem"/>
        public IList ItemsSource
        {
            get
            {
                return (IList)GetValue(ItemsSourceProperty);
            }
            set
            {
                if (Equals(ItemsSource, value)) return;

                SetValue(ItemsSourceProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the currently selected item.
        /// </summary>
        /// <value>The selected item.</value>
        public object SelectedItem
        {
            get
            {
                return GetValue(SelectedItemProperty);
            }
            set
            {
                if (Equals(SelectedItem, value)) return;

                SetValue(SelectedItemProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Initializes a new instance of the AccordionView class.
        /// </summary>
        public AccordionView()
        {

            // Zero spacing and zero margin keep the sections flush against each other.
            _layout = new StackLayout
            {
                Spacing = 0,
                Margin = 0
            };

            Content = _layout;
        }

        /// <summary>
        /// Old sections are removed first, so a null ItemsSource leaves the view empty. The foreach
        /// casts each element to IAccordianItem, and an element of another type throws
        /// InvalidCastException, which is rethrown and leaves the sections built so far in place.
        /// </summary>
        private void PopulateList()
        {

            _layout.Children.Clear();
            if (ItemsSource == null) return;
            try
            {

                foreach (IAccordianItem item in ItemsSource)
                {
                    var section = new AccordionSection(this, item, ItemTemplate, ContentTemplate)
                    {
                    };

                    _layout.Children.Add(section);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// This connects the BindableProperty callback to the instance method. The reference check
        /// skips a rebuild when the same list object is passed in again.
        /// </summary>
        private static void PopulateList(BindableObject bindable, object oldValue, object newValue)
        {
            if (oldValue == newValue) return;

            var accordian = (AccordionView)bindable;
            accordian.PopulateList();
        }

        private static void DataTemplatePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        private static void SelectedItemPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }
    }
}
