// Stand-in for Telerik's RadListView: shows its items through the item template (grouped, sorted and filtered by its descriptors) as real Forms views, and raises tap, selection, pull-to-refresh and load-on-demand.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.DataControls.ListView.Commands;
using Xamarin.Forms;
using CommonData = Telerik.XamarinForms.Common.Data;

namespace Telerik.XamarinForms.DataControls
{
    public class RadListView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RadListView), null, propertyChanged: (b, o, n) => ((RadListView)b).OnItemsSourceChanged(o as IEnumerable, n as IEnumerable));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(RadListView), null, propertyChanged: RebuildViews);
        public static readonly BindableProperty ItemTemplateSelectorProperty = BindableProperty.Create(nameof(ItemTemplateSelector), typeof(DataTemplateSelector), typeof(RadListView), null, propertyChanged: RebuildViews);
        public static readonly BindableProperty GroupHeaderTemplateProperty = BindableProperty.Create(nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(RadListView), null, propertyChanged: RebuildViews);
        public static readonly BindableProperty HeaderTemplateProperty = BindableProperty.Create(nameof(HeaderTemplate), typeof(DataTemplate), typeof(RadListView), null, propertyChanged: Rebuild);
        public static readonly BindableProperty FooterTemplateProperty = BindableProperty.Create(nameof(FooterTemplate), typeof(DataTemplate), typeof(RadListView), null, propertyChanged: Rebuild);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(RadListView), null, BindingMode.TwoWay);
        /// <summary>
        /// Any mode other than None sets the single SelectedItem on each tap, so Multiple behaves
        /// like Single here, unlike Telerik, which collects multiple selections.
        /// </summary>
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(RadListView), SelectionMode.Single);
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(RadListView), false, propertyChanged: Rebuild);
        public static readonly BindableProperty IsPullToRefreshActiveProperty = BindableProperty.Create(nameof(IsPullToRefreshActive), typeof(bool), typeof(RadListView), false, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((RadListView)b).SyncRefreshing());
        public static readonly BindableProperty IsLoadOnDemandEnabledProperty = BindableProperty.Create(nameof(IsLoadOnDemandEnabled), typeof(bool), typeof(RadListView), false, propertyChanged: Rebuild);
        /// <summary>
        /// LoadOnDemandBufferItemsCount and LoadOnDemandMode are stored but never read by the stub.
        /// </summary>
        public static readonly BindableProperty LoadOnDemandBufferItemsCountProperty = BindableProperty.Create(nameof(LoadOnDemandBufferItemsCount), typeof(int), typeof(RadListView), 10);
        public static readonly BindableProperty LoadOnDemandModeProperty = BindableProperty.Create(nameof(LoadOnDemandMode), typeof(LoadOnDemandMode), typeof(RadListView), LoadOnDemandMode.Manual);
        public static readonly BindableProperty SortDescriptorsProperty = BindableProperty.Create(nameof(SortDescriptors), typeof(IList), typeof(RadListView), null, BindingMode.OneWayToSource, defaultValueCreator: b => ((RadListView)b).sortDescriptors);
        public static readonly BindableProperty ItemStyleProperty = BindableProperty.Create(nameof(ItemStyle), typeof(ListViewItemStyle), typeof(RadListView), null, propertyChanged: RebuildViews);
        public static readonly BindableProperty LayoutDefinitionProperty = BindableProperty.Create(nameof(LayoutDefinition), typeof(LayoutBase), typeof(RadListView), null, propertyChanged: RebuildViews);

        readonly SortDescriptorList sortDescriptors = new SortDescriptorList();
        readonly Dictionary<object, GroupHeaderContext> groupContexts = new Dictionary<object, GroupHeaderContext>();
        readonly DataView dataView;
        readonly RefreshView refreshView = new RefreshView();
        readonly ScrollView scrollView = new ScrollView();
        List<object> visibleItems = new List<object>();
        List<GroupHeaderContext> groups = new List<GroupHeaderContext>();
        // Views already made for items and group headers, reused when the list is rebuilt.
        Dictionary<object, View> itemViews = new Dictionary<object, View>();
        Dictionary<object, View> usedViews = new Dictionary<object, View>();
        int trailingViews;
        bool syncingRefresh;
        bool nativeLoaded;

        public RadListView()
        {
            dataView = new DataView(this);
            GroupDescriptors.CollectionChanged += (s, e) => Refresh();
            FilterDescriptors.CollectionChanged += (s, e) => Refresh();
            sortDescriptors.Changed += Refresh;
            refreshView.Refreshing += (s, e) => OnRefreshing();
            Refresh();
        }

        public event EventHandler<ItemTapEventArgs> ItemTapped;
        public event EventHandler<ItemTapEventArgs> ItemTap;
        public event EventHandler<ItemSelectionEventArgs> ItemSelected;
        public event EventHandler<PullToRefreshRequestedEventArgs> RefreshRequested;
        public event EventHandler NativeControlLoaded;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public DataTemplateSelector ItemTemplateSelector { get => (DataTemplateSelector)GetValue(ItemTemplateSelectorProperty); set => SetValue(ItemTemplateSelectorProperty, value); }
        public DataTemplate GroupHeaderTemplate { get => (DataTemplate)GetValue(GroupHeaderTemplateProperty); set => SetValue(GroupHeaderTemplateProperty, value); }
        public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
        public DataTemplate FooterTemplate { get => (DataTemplate)GetValue(FooterTemplateProperty); set => SetValue(FooterTemplateProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public bool IsPullToRefreshEnabled { get => (bool)GetValue(IsPullToRefreshEnabledProperty); set => SetValue(IsPullToRefreshEnabledProperty, value); }
        public bool IsPullToRefreshActive { get => (bool)GetValue(IsPullToRefreshActiveProperty); set => SetValue(IsPullToRefreshActiveProperty, value); }
        public bool IsLoadOnDemandEnabled { get => (bool)GetValue(IsLoadOnDemandEnabledProperty); set => SetValue(IsLoadOnDemandEnabledProperty, value); }
        public int LoadOnDemandBufferItemsCount { get => (int)GetValue(LoadOnDemandBufferItemsCountProperty); set => SetValue(LoadOnDemandBufferItemsCountProperty, value); }
        public LoadOnDemandMode LoadOnDemandMode { get => (LoadOnDemandMode)GetValue(LoadOnDemandModeProperty); set => SetValue(LoadOnDemandModeProperty, value); }
        public IList SortDescriptors { get => (IList)GetValue(SortDescriptorsProperty); set => SetValue(SortDescriptorsProperty, value); }
        public ListViewItemStyle ItemStyle { get => (ListViewItemStyle)GetValue(ItemStyleProperty); set => SetValue(ItemStyleProperty, value); }
        public LayoutBase LayoutDefinition { get => (LayoutBase)GetValue(LayoutDefinitionProperty); set => SetValue(LayoutDefinitionProperty, value); }

        public ObservableCollection<GroupDescriptorBase> GroupDescriptors { get; } = new ObservableCollection<GroupDescriptorBase>();
        public ObservableCollection<CommonData.FilterDescriptorBase> FilterDescriptors { get; } = new ObservableCollection<CommonData.FilterDescriptorBase>();
        public ListViewCommand GroupHeaderTapCommand { get; set; }

        public List<object> Groups => groups.Cast<object>().ToList();

        public IDataViewCollection GetDataView() => dataView;

        public void ScrollItemIntoView(object item)
        {
            var view = FindView(item);
            if (view != null) scrollView.ScrollToAsync(view, ScrollToPosition.MakeVisible, false);
        }

        public void ScrollToGroup(int index, GroupScrollPosition position, bool animate)
        {
            // The position argument is ignored and the group header is always scrolled to the
            // start, unlike Telerik, where GroupScrollPosition picks where the group lands.
            if (index < 0 || index >= groups.Count) return;
            var view = FindView(groups[index]);
            if (view != null) scrollView.ScrollToAsync(view, ScrollToPosition.Start, animate);
        }

        static void Rebuild(BindableObject bindable, object oldValue, object newValue) => ((RadListView)bindable).Refresh();

        static void RebuildViews(BindableObject bindable, object oldValue, object newValue)
        {
            var list = (RadListView)bindable;
            list.itemViews.Clear();
            list.Refresh();
        }

        void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (oldValue is INotifyCollectionChanged oldCollection) oldCollection.CollectionChanged -= OnItemsChanged;
            if (newValue is INotifyCollectionChanged newCollection) newCollection.CollectionChanged += OnItemsChanged;
            Refresh();
        }

        // Items appended to an ungrouped, unsorted list are added in place; any other change rebuilds the list.
        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var appended = e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null
                && GroupDescriptors.Count == 0 && !sortDescriptors.All.Any()
                && (LayoutDefinition as ListViewGridLayout)?.SpanCount > 1 != true
                && scrollView.Content is StackLayout rows
                && (e.NewStartingIndex < 0 || e.NewStartingIndex + e.NewItems.Count == (ItemsSource as ICollection)?.Count);
            if (!appended)
            {
                Refresh();
                return;
            }
            var content = (StackLayout)scrollView.Content;
            foreach (var item in e.NewItems)
            {
                if (!FilterDescriptors.All(f => f.PassesFilter(item))) continue;
                visibleItems.Add(item);
                content.Children.Insert(content.Children.Count - trailingViews, CreateItemView(item));
            }
            itemViews = usedViews;
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // NativeControlLoaded is raised once, the first time the list gets a parent, and not
            // when a platform control loads, unlike Telerik, which raises it once its native
            // control has loaded.
            if (Parent != null && !nativeLoaded)
            {
                nativeLoaded = true;
                NativeControlLoaded?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            Refresh();
        }

        // Recomputes the data view (filter, sort, group) and rebuilds the child views from it.
        void Refresh()
        {
            var items = (ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
                .Where(item => FilterDescriptors.All(f => f.PassesFilter(item)))
                .ToList();
            var sorts = sortDescriptors.All.ToList();
            if (sorts.Count > 0)
                items = items.OrderBy(i => i, Comparer<object>.Create((a, b) =>
                {
                    foreach (var sort in sorts)
                    {
                        var result = sort.Compare(a, b);
                        if (result != 0) return result;
                    }
                    return 0;
                })).ToList();
            visibleItems = items;

            groups = new List<GroupHeaderContext>();
            // Only the first group descriptor is used and any others are ignored, unlike Telerik,
            // which nests groups for each descriptor.
            var grouping = GroupDescriptors.FirstOrDefault();
            if (grouping != null)
            {
                var keyed = items.GroupBy(i => grouping.GetKey(i) ?? DBNull.Value);
                var ordered = grouping.Descending
                    ? keyed.OrderByDescending(g => g.Key, Comparer<object>.Create(CompareKeys))
                    : keyed.OrderBy(g => g.Key, Comparer<object>.Create(CompareKeys));
                foreach (var g in ordered)
                {
                    var key = g.Key == DBNull.Value ? null : g.Key;
                    var mapKey = g.Key;
                    if (!groupContexts.TryGetValue(mapKey, out var context))
                    {
                        context = new GroupHeaderContext(key);
                        context.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(GroupHeaderContext.IsExpanded)) BuildViews(); };
                        groupContexts[mapKey] = context;
                    }
                    context.Items = g.ToList();
                    groups.Add(context);
                }
            }
            BuildViews();
        }

        static int CompareKeys(object a, object b) => Telerik.XamarinForms.Common.PropertyPath.Compare(a == DBNull.Value ? null : a, b == DBNull.Value ? null : b);

        void BuildViews()
        {
            var layout = LayoutDefinition;
            var horizontal = (layout as ListViewLinearLayout)?.Orientation == StackOrientation.Horizontal;
            usedViews = new Dictionary<object, View>();
            if (scrollView.Content is StackLayout oldRows)
            {
                // Only the grids that lay out items in columns are emptied; an item's own view may be a grid too, and is reused.
                foreach (var grid in oldRows.Children.OfType<Grid>().Where(g => !itemViews.ContainsValue(g))) grid.Children.Clear();
                oldRows.Children.Clear();
            }
            var rows = new StackLayout { Spacing = layout?.VerticalItemSpacing ?? 0, Orientation = horizontal ? StackOrientation.Horizontal : StackOrientation.Vertical };
            if (horizontal) rows.Spacing = layout.HorizontalItemSpacing;

            if (HeaderTemplate != null) rows.Children.Add(CreateView(HeaderTemplate, BindingContext));

            if (groups.Count > 0)
            {
                foreach (var group in groups)
                {
                    rows.Children.Add(CreateGroupHeader(group));
                    if (group.IsExpanded) AddItems(rows, group.Items);
                }
            }
            else
                AddItems(rows, visibleItems);

            var itemsEnd = rows.Children.Count;
            // Loading more happens only when the "Load more" button is tapped, and only when
            // ItemsSource is a ListViewLoadOnDemandCollection, whichever LoadOnDemandMode is set.
            // In Telerik, Automatic mode loads as scrolling nears the end of the list.
            if (IsLoadOnDemandEnabled && ItemsSource is ListViewLoadOnDemandCollection onDemand)
                rows.Children.Add(new Button { Text = "Load more", Command = new Command(async () => await onDemand.LoadMoreAsync()) });

            if (FooterTemplate != null) rows.Children.Add(CreateView(FooterTemplate, BindingContext));

            itemViews = usedViews;
            trailingViews = rows.Children.Count - itemsEnd;

            scrollView.Orientation = horizontal ? ScrollOrientation.Horizontal : ScrollOrientation.Vertical;
            scrollView.Content = rows;
            if (IsPullToRefreshEnabled)
            {
                refreshView.Content = scrollView;
                if (Content != refreshView) Content = refreshView;
            }
            else
            {
                refreshView.Content = null;
                if (Content != scrollView) Content = scrollView;
            }
        }

        void AddItems(StackLayout rows, IEnumerable<object> items)
        {
            var span = (LayoutDefinition as ListViewGridLayout)?.SpanCount ?? 1;
            if (span <= 1)
            {
                foreach (var item in items) rows.Children.Add(CreateItemView(item));
                return;
            }
            var grid = new Grid { ColumnSpacing = LayoutDefinition.HorizontalItemSpacing, RowSpacing = LayoutDefinition.VerticalItemSpacing };
            for (var c = 0; c < span; c++) grid.ColumnDefinitions.Add(new ColumnDefinition());
            var index = 0;
            foreach (var item in items)
            {
                grid.Children.Add(CreateItemView(item), index % span, index / span);
                index++;
            }
            rows.Children.Add(grid);
        }

        View CreateItemView(object item)
        {
            if (item != null && itemViews.TryGetValue(item, out var cached) && !usedViews.ContainsKey(item))
            {
                Detach(cached);
                usedViews[item] = cached;
                return cached;
            }
            var template = ItemTemplateSelector?.SelectTemplate(item, this) ?? ItemTemplate;
            var view = template != null ? CreateView(template, item) : new Label { Text = item?.ToString() };
            view.BindingContext = item;
            if (ItemStyle != null && ItemStyle.BackgroundColor != Color.Default && view.BackgroundColor == Color.Default)
                view.BackgroundColor = ItemStyle.BackgroundColor;
            if (LayoutDefinition != null && LayoutDefinition.ItemLength > 0)
            {
                if ((LayoutDefinition as ListViewLinearLayout)?.Orientation == StackOrientation.Horizontal) view.WidthRequest = LayoutDefinition.ItemLength;
                else view.HeightRequest = LayoutDefinition.ItemLength;
            }
            view.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => OnItemTapped(item)) });
            if (item != null && !usedViews.ContainsKey(item)) usedViews[item] = view;
            return view;
        }

        static void Detach(View view)
        {
            if (view.Parent is Layout<View> parent) parent.Children.Remove(view);
        }

        View CreateGroupHeader(GroupHeaderContext group)
        {
            if (itemViews.TryGetValue(group, out var cached) && !usedViews.ContainsKey(group))
            {
                Detach(cached);
                usedViews[group] = cached;
                return cached;
            }
            var view = GroupHeaderTemplate != null ? CreateView(GroupHeaderTemplate, group) : new Label { Text = group.GroupName };
            view.BindingContext = group;
            view.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => OnGroupHeaderTapped(group)) });
            usedViews[group] = view;
            return view;
        }

        static View CreateView(DataTemplate template, object context)
        {
            if (template is DataTemplateSelector selector) template = selector.SelectTemplate(context, null);
            var content = template.CreateContent();
            if (content is ViewCell cell)
            {
                var view = cell.View;
                cell.View = null;
                content = view;
            }
            var result = content as View ?? new Label();
            result.BindingContext = context;
            return result;
        }

        View FindView(object context)
        {
            var rows = scrollView.Content as StackLayout;
            return rows?.Children.FirstOrDefault(v => v.BindingContext == context)
                ?? rows?.Children.OfType<Grid>().SelectMany(g => g.Children).FirstOrDefault(v => v.BindingContext == context);
        }

        void OnItemTapped(object item)
        {
            var args = new ItemTapEventArgs(item);
            ItemTapped?.Invoke(this, args);
            ItemTap?.Invoke(this, args);
            if (SelectionMode == SelectionMode.None) return;
            SelectedItem = item;
            ItemSelected?.Invoke(this, new ItemSelectionEventArgs(item));
        }

        void OnGroupHeaderTapped(GroupHeaderContext group)
        {
            if (GroupHeaderTapCommand != null)
            {
                if (GroupHeaderTapCommand.CanExecute(group)) GroupHeaderTapCommand.Execute(group);
            }
            else
                group.IsExpanded = !group.IsExpanded;
        }

        void OnRefreshing()
        {
            if (syncingRefresh) return;
            IsPullToRefreshActive = true;
            RefreshRequested?.Invoke(this, new PullToRefreshRequestedEventArgs());
        }

        void SyncRefreshing()
        {
            syncingRefresh = true;
            refreshView.IsRefreshing = IsPullToRefreshActive;
            syncingRefresh = false;
        }

        // The groups as the list shows them, with their expanded state.
        class DataView : IDataViewCollection
        {
            readonly RadListView owner;

            public DataView(RadListView owner) { this.owner = owner; }

            public IEnumerable<IGroup> GetGroups() => owner.groups.ToList();
            public bool GetIsExpanded(IGroup group) => ((GroupHeaderContext)group).IsExpanded;
            public void ExpandGroup(IGroup group) => ((GroupHeaderContext)group).IsExpanded = true;
            public void CollapseGroup(IGroup group) => ((GroupHeaderContext)group).IsExpanded = false;
            public void ExpandAll() { foreach (var g in owner.groups) g.IsExpanded = true; }
            public void CollapseAll() { foreach (var g in owner.groups) g.IsExpanded = false; }
            public IEnumerator GetEnumerator() => owner.visibleItems.GetEnumerator();
        }
    }

    // The list's sort descriptors. A view model may hold them as a collection of either
    // namespace's SortDescriptorBase; the other shape is a linked collection handed out on conversion.
    class SortDescriptorList : ObservableCollection<CommonData.SortDescriptorBase>, IConvertible
    {
        readonly ObservableCollection<SortDescriptorBase> listViewShape = new ObservableCollection<SortDescriptorBase>();

        public SortDescriptorList()
        {
            CollectionChanged += (s, e) => Changed?.Invoke();
            listViewShape.CollectionChanged += (s, e) => Changed?.Invoke();
        }

        public event Action Changed;

        public IEnumerable<CommonData.SortDescriptorBase> All => this.Concat(listViewShape);

        object IConvertible.ToType(Type conversionType, IFormatProvider provider)
        {
            if (conversionType.IsInstanceOfType(listViewShape)) return listViewShape;
            if (conversionType.IsInstanceOfType(this)) return this;
            throw new InvalidCastException();
        }

        TypeCode IConvertible.GetTypeCode() => TypeCode.Object;
        bool IConvertible.ToBoolean(IFormatProvider provider) => throw new InvalidCastException();
        byte IConvertible.ToByte(IFormatProvider provider) => throw new InvalidCastException();
        char IConvertible.ToChar(IFormatProvider provider) => throw new InvalidCastException();
        DateTime IConvertible.ToDateTime(IFormatProvider provider) => throw new InvalidCastException();
        decimal IConvertible.ToDecimal(IFormatProvider provider) => throw new InvalidCastException();
        double IConvertible.ToDouble(IFormatProvider provider) => throw new InvalidCastException();
        short IConvertible.ToInt16(IFormatProvider provider) => throw new InvalidCastException();
        int IConvertible.ToInt32(IFormatProvider provider) => throw new InvalidCastException();
        long IConvertible.ToInt64(IFormatProvider provider) => throw new InvalidCastException();
        sbyte IConvertible.ToSByte(IFormatProvider provider) => throw new InvalidCastException();
        float IConvertible.ToSingle(IFormatProvider provider) => throw new InvalidCastException();
        string IConvertible.ToString(IFormatProvider provider) => ToString();
        ushort IConvertible.ToUInt16(IFormatProvider provider) => throw new InvalidCastException();
        uint IConvertible.ToUInt32(IFormatProvider provider) => throw new InvalidCastException();
        ulong IConvertible.ToUInt64(IFormatProvider provider) => throw new InvalidCastException();
    }
}
