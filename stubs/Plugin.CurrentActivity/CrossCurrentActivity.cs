// Stands in for Plugin.CurrentActivity: holds the activity Android last brought forward (an Android.App.Activity of the Mono.Android stand-in).
namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        object Activity { get; set; }
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
    }

    class CurrentActivityImplementation : ICurrentActivity
    {
        public object Activity { get; set; }
    }
}
