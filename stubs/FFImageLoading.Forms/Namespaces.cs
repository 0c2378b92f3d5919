// Stand-in for FFImageLoading namespaces the app imports without using a member of them.
namespace FFImageLoading.Config { internal static class NamespaceHolder { } }
namespace FFImageLoading.Cache { internal static class NamespaceHolder { } }
