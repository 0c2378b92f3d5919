// Stand-in for CarouselView.FormsPlugin.Abstractions: holds the namespace that DigitalCabinetPage.xaml declares.
namespace CarouselView.FormsPlugin.Abstractions
{
    internal static class NamespaceHolder { }
}
