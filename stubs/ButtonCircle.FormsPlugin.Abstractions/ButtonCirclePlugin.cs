// Stand-in for the app's ButtonCircle plug-in service and page: a service that builds a circle button, and the modal page it is shown on.
using System;
using Xamarin.Forms;

namespace ButtonCircle.FormsPlugin.Abstractions
{
    public interface IButtonCirclePlugin
    {
        CircleButton AddButton(string animation, string message, Action<object> clicked);
    }

    public class CircleButtonPage : ContentPage
    {
    }
}
