// Stand-in for Telerik.XamarinForms.Common.Data: the sort, group and filter descriptors the app builds.
using System;
using Telerik.XamarinForms.Common;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Common.Data
{
    public abstract class SortDescriptorBase : BindableObject
    {
        internal abstract int Compare(object x, object y);
    }

    public class PropertySortDescriptor : SortDescriptorBase
    {
        /// <summary>
        /// Plain properties here, so changing them after the descriptor is added does not re-sort
        /// the list, unlike Telerik's bindable ones, which do.
        /// </summary>
        public string PropertyName { get; set; }
        public SortOrder SortOrder { get; set; }

        internal override int Compare(object x, object y)
        {
            var result = PropertyPath.Compare(PropertyPath.GetValue(x, PropertyName), PropertyPath.GetValue(y, PropertyName));
            return SortOrder == SortOrder.Descending ? -result : result;
        }
    }

    public abstract class GroupDescriptorBase : BindableObject
    {
        internal abstract object GetKey(object item);
        internal virtual bool Descending => false;
    }

    public class PropertyGroupDescriptor : GroupDescriptorBase
    {
        public string PropertyName { get; set; }

        internal override object GetKey(object item) => PropertyPath.GetValue(item, PropertyName);
    }

    public abstract class FilterDescriptorBase : BindableObject
    {
        internal abstract bool PassesFilter(object item);
    }

    public class DelegateFilterDescriptor : FilterDescriptorBase
    {
        public Func<object, bool> Filter { get; set; }

        internal override bool PassesFilter(object item) => Filter == null || Filter(item);
    }
}
