// Stand-in for Telerik.XamarinForms.Common: the shared enums and event args the app uses.
using System;

namespace Telerik.XamarinForms.Common
{
    public enum SortOrder { Ascending, Descending }

    public class ValueChangedEventArgs<T> : EventArgs
    {
        public ValueChangedEventArgs(T previousValue, T newValue)
        {
            PreviousValue = previousValue;
            NewValue = newValue;
        }

        public T PreviousValue { get; }
        public T NewValue { get; }
    }

    // Reads a dotted property path ("Group.SortOrder") off an item by reflection.
    internal static class PropertyPath
    {
        public static object GetValue(object item, string path)
        {
            if (string.IsNullOrEmpty(path)) return item;
            foreach (var name in path.Split('.'))
            {
                if (item == null) return null;
                var prop = item.GetType().GetProperty(name);
                if (prop == null) return null;
                item = prop.GetValue(item);
            }
            return item;
        }

        public static int Compare(object a, object b)
        {
            if (a == null) return b == null ? 0 : -1;
            if (b == null) return 1;
            if (a is IComparable ca && a.GetType() == b.GetType()) return ca.CompareTo(b);
            return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture);
        }
    }
}

// The app imports these namespaces without using a type from them.
namespace Telerik.XamarinForms.Common.Caching { internal static class NamespaceMarker { } }
namespace Telerik.Windows.Data { internal static class NamespaceMarker { } }
