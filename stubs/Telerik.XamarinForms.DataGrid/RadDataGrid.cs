// Stand-in for Telerik.XamarinForms.DataGrid: RadDataGrid shows a header row and one row per item (grouped by its group descriptors) in a Forms Grid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.Common.Data;
using Xamarin.Forms;

namespace Telerik.XamarinForms.DataGrid
{
    public abstract class DataGridColumn : BindableObject
    {
        public string HeaderText { get; set; }
        public string PropertyName { get; set; }
        public DataTemplate CellContentTemplate { get; set; }

        internal virtual string Format(object value) => value?.ToString() ?? string.Empty;
    }

    public class DataGridTextColumn : DataGridColumn
    {
    }

    public class DataGridDateColumn : DataGridColumn
    {
        internal override string Format(object value) => value is DateTime date ? date.ToString("d", CultureInfo.CurrentCulture) : base.Format(value);
    }

    public class DataGridNumericalColumn : DataGridColumn
    {
    }

    public class RadDataGrid : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RadDataGrid), null, propertyChanged: (b, o, n) => ((RadDataGrid)b).OnItemsSourceChanged(o, n));
        public static readonly BindableProperty AutoGenerateColumnsProperty = BindableProperty.Create(nameof(AutoGenerateColumns), typeof(bool), typeof(RadDataGrid), true, propertyChanged: (b, o, n) => ((RadDataGrid)b).Build());

        public RadDataGrid()
        {
            Columns.CollectionChanged += (s, e) => Build();
            GroupDescriptors.CollectionChanged += (s, e) => Build();
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public bool AutoGenerateColumns { get => (bool)GetValue(AutoGenerateColumnsProperty); set => SetValue(AutoGenerateColumnsProperty, value); }
        public ObservableCollection<DataGridColumn> Columns { get; } = new ObservableCollection<DataGridColumn>();
        public ObservableCollection<GroupDescriptorBase> GroupDescriptors { get; } = new ObservableCollection<GroupDescriptorBase>();

        void OnItemsSourceChanged(object oldValue, object newValue)
        {
            if (oldValue is INotifyCollectionChanged oldCollection) oldCollection.CollectionChanged -= OnItemsChanged;
            if (newValue is INotifyCollectionChanged newCollection) newCollection.CollectionChanged += OnItemsChanged;
            Build();
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Build();

        List<DataGridColumn> ShownColumns(List<object> items)
        {
            var columns = Columns.ToList();
            if (AutoGenerateColumns && columns.Count == 0 && items.Count > 0)
                columns = items[0].GetType().GetProperties().Select(p => (DataGridColumn)new DataGridTextColumn { PropertyName = p.Name, HeaderText = p.Name }).ToList();
            return columns;
        }

        /// <summary>
        /// Every change to the items, columns, group descriptors or AutoGenerateColumns rebuilds
        /// all rows as plain labels in a ScrollView, with no sorting, filtering, selection or
        /// editing, which Telerik's RadDataGrid provides.
        /// </summary>
        void Build()
        {
            var items = ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var columns = ShownColumns(items);
            var grid = new Grid { ColumnSpacing = 4, RowSpacing = 2 };
            foreach (var _ in columns) grid.ColumnDefinitions.Add(new ColumnDefinition());
            var row = 0;
            for (var c = 0; c < columns.Count; c++)
                grid.Children.Add(new Label { Text = columns[c].HeaderText ?? columns[c].PropertyName, FontAttributes = FontAttributes.Bold }, c, row);
            row++;

            // Only the first group descriptor is used, so a second one adds no nested level of
            // groups, whereas Telerik's grid nests a level for each descriptor.
            var grouping = GroupDescriptors.FirstOrDefault();
            var groups = grouping == null
                ? new[] { items.GroupBy(i => (object)null).FirstOrDefault() }.Where(g => g != null)
                : items.GroupBy(i => grouping.GetKey(i)).OrderBy(g => g.Key, Comparer<object>.Create(PropertyPath.Compare));
            foreach (var group in groups)
            {
                if (grouping != null)
                {
                    var header = new Label { Text = group.Key?.ToString() ?? string.Empty, FontAttributes = FontAttributes.Bold };
                    grid.Children.Add(header, 0, row);
                    if (columns.Count > 1) Grid.SetColumnSpan(header, columns.Count);
                    row++;
                }
                foreach (var item in group)
                {
                    for (var c = 0; c < columns.Count; c++)
                        grid.Children.Add(CreateCell(columns[c], item), c, row);
                    row++;
                }
            }
            Content = new ScrollView { Content = grid };
        }

        static View CreateCell(DataGridColumn column, object item)
        {
            View view;
            if (column.CellContentTemplate != null)
            {
                var content = column.CellContentTemplate.CreateContent();
                view = content is ViewCell cell ? cell.View : content as View;
            }
            else
                view = new Label { Text = column.Format(PropertyPath.GetValue(item, column.PropertyName)) };
            view = view ?? new Label();
            view.BindingContext = item;
            return view;
        }
    }
}

namespace Telerik.XamarinForms.DataGrid.Commands
{
    // The app imports this namespace without using a type from it.
    internal static class NamespaceMarker { }
}
