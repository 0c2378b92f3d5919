// Stand-in for ButtonCircle.FormsPlugin.Droid.ButtonCircleRenderer: CircleButton is a plain Forms Button here, so there is no renderer to register.
namespace ButtonCircle.FormsPlugin.Droid
{
    public static class ButtonCircleRenderer
    {
        public static void Init() { }
    }
}
