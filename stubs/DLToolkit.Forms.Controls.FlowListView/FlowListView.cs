// Stand-in for DLToolkit.Forms.Controls.FlowListView: a Forms ListView; Init has nothing to register on this machine.
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    public class FlowListView : ListView
    {
        public static void Init() { }
    }
}

namespace DLToolkit
{
    internal static class NamespaceHolder { }
}
