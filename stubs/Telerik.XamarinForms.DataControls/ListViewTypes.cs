// Stand-in for Telerik.XamarinForms.DataControls.ListView: the cells, layouts, descriptors, event args and data view RadListView works with.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using CommonData = Telerik.XamarinForms.Common.Data;

namespace Telerik.XamarinForms.DataControls.ListView
{
    [ContentProperty("View")]
    public class ListViewTemplateCell : ViewCell
    {
    }

    public enum ItemStyleBorderLocation { None, Top, Bottom, All }

    /// <summary>
    /// The stub's RadListView applies only BackgroundColor, and only to an item view that has no
    /// background of its own. BorderColor, BorderLocation and BorderWidth are ignored, unlike
    /// Telerik, which draws the item borders.
    /// </summary>
    public class ListViewItemStyle : BindableObject
    {
        public Color BackgroundColor { get; set; } = Color.Default;
        public Color BorderColor { get; set; } = Color.Default;
        public ItemStyleBorderLocation BorderLocation { get; set; }
        public double BorderWidth { get; set; }
    }

    public abstract class LayoutBase : BindableObject
    {
        public double VerticalItemSpacing { get; set; }
        public double HorizontalItemSpacing { get; set; }
        public double ItemLength { get; set; } = -1;
    }

    public class ListViewLinearLayout : LayoutBase
    {
        public StackOrientation Orientation { get; set; } = StackOrientation.Vertical;
    }

    public class ListViewGridLayout : LayoutBase
    {
        public int SpanCount { get; set; } = 1;
    }

    public enum LoadOnDemandMode { Manual, Automatic }

    public enum GroupScrollPosition { Top, FirstVisibleItem }

    public enum ListSortMode { None, Ascending, Descending }

    public abstract class SortDescriptorBase : CommonData.SortDescriptorBase
    {
    }

    public class PropertySortDescriptor : SortDescriptorBase
    {
        readonly CommonData.PropertySortDescriptor inner = new CommonData.PropertySortDescriptor();

        public string PropertyName { get => inner.PropertyName; set => inner.PropertyName = value; }
        public Telerik.XamarinForms.Common.SortOrder SortOrder { get => inner.SortOrder; set => inner.SortOrder = value; }

        internal override int Compare(object x, object y) => inner.Compare(x, y);
    }

    public abstract class GroupDescriptorBase : CommonData.GroupDescriptorBase
    {
    }

    public class PropertyGroupDescriptor : GroupDescriptorBase
    {
        readonly CommonData.PropertyGroupDescriptor inner = new CommonData.PropertyGroupDescriptor();

        public string PropertyName { get => inner.PropertyName; set => inner.PropertyName = value; }
        public ListSortMode SortMode { get; set; } = ListSortMode.Ascending;

        internal override object GetKey(object item) => inner.GetKey(item);
        internal override bool Descending => SortMode == ListSortMode.Descending;
    }

    public interface IGroup
    {
        object Key { get; }
        string GroupName { get; }
        IReadOnlyList<object> Items { get; }
    }

    // One group of the list: its key and items, and the context its header template binds to.
    public class GroupHeaderContext : INotifyPropertyChanged, IGroup
    {
        bool isExpanded = true;

        internal GroupHeaderContext(object key)
        {
            Key = key;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public object Key { get; }
        public string GroupName => Key?.ToString();
        public override string ToString() => GroupName;
        public IReadOnlyList<object> Items { get; internal set; } = new List<object>();
        /// <summary>
        /// Fixed at 0 because the stub groups by the first group descriptor only, unlike Telerik,
        /// which nests one level of groups for each group descriptor.
        /// </summary>
        public int Level => 0;

        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                if (isExpanded == value) return;
                isExpanded = value;
                OnPropertyChanged();
            }
        }

        void OnPropertyChanged([CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public interface IDataViewCollection : IEnumerable
    {
        IEnumerable<IGroup> GetGroups();
        bool GetIsExpanded(IGroup group);
        void ExpandGroup(IGroup group);
        void CollapseGroup(IGroup group);
        void ExpandAll();
        void CollapseAll();
    }

    public class ItemTapContext
    {
        internal ItemTapContext(object item) { Item = item; }
        public object Item { get; }
    }

    public class ItemTapEventArgs : EventArgs
    {
        internal ItemTapEventArgs(object item)
        {
            Item = item;
            Context = new ItemTapContext(item);
        }

        public object Item { get; }
        public ItemTapContext Context { get; }
    }

    public class ItemSelectionEventArgs : EventArgs
    {
        internal ItemSelectionEventArgs(object dataItem) { DataItem = dataItem; }
        public object DataItem { get; }
    }

    public class PullToRefreshRequestedEventArgs : EventArgs
    {
    }

    // A collection that fetches further items through its loader when the list asks for more.
    public class ListViewLoadOnDemandCollection : ObservableCollection<object>
    {
        readonly Func<CancellationToken, IEnumerable> loader;
        bool loading;

        public ListViewLoadOnDemandCollection(Func<CancellationToken, IEnumerable> loader)
        {
            this.loader = loader;
        }

        internal async Task LoadMoreAsync()
        {
            if (loading || loader == null) return;
            loading = true;
            try
            {
                var items = await Task.Run(() => loader(CancellationToken.None));
                if (items == null) return;
                foreach (var item in items) Add(item);
            }
            finally
            {
                loading = false;
            }
        }
    }
}

namespace Telerik.XamarinForms.DataControls.ListView.Commands
{
    public enum CommandId { ItemTap, GroupHeaderTap }

    public abstract class ListViewCommand : BindableObject, System.Windows.Input.ICommand
    {
        public CommandId Id { get; set; }

        public event EventHandler CanExecuteChanged;

        public virtual bool CanExecute(object parameter) => true;

        public virtual void Execute(object parameter)
        {
        }
    }
}

// The app imports these namespaces without using a type from them.
namespace Telerik.XamarinForms.DataControls.DataForm { internal static class NamespaceMarker { } }
namespace Telerik.XamarinForms.DataControls.DataForm.PropertyProviders { internal static class NamespaceMarker { } }
namespace Telerik.XamarinForms.DataControls.Cells { internal static class NamespaceMarker { } }
