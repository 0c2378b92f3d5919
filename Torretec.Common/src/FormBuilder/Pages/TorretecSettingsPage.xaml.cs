/*
 * Settings page that passes its MainStack to the bound TorretecSettingsPageModel and fills that
 * stack with a FormBuilder built from the model's TorretecControls. The form is built at once if
 * the controls are already loaded, or when the model raises ControlsLoaded. Either way, the
 * builder is stored on the context and MapValues(false) then runs.
 */
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Torretec.Common.FormBuilder.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TorretecSettingsPage : ContentPage
    {
        public TorretecSettingsPage()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext != null)
            {
                // A binding context of any other type makes this cast throw.
                var context = (TorretecSettingsPageModel)this.BindingContext;
                context.MainStack = this.MainStack;

                if (context.IsControlsLoaded)
                {
                    FormBuilder formBuilder = new FormBuilder(MainStack, (ITorretecFormBuilderContext)BindingContext, null);

                    formBuilder.BuildForm(context.TorretecControls);

                    ((ITorretecFormBuilderContext)BindingContext).FormBuilder = formBuilder;

                    context.MapValues(false);
                }
                else
                {
                    context.ControlsLoaded += (o, e) =>
                    {
                        FormBuilder formBuilder = new FormBuilder(MainStack, (ITorretecFormBuilderContext)BindingContext, null);

                        formBuilder.BuildForm(context.TorretecControls);

                        ((ITorretecFormBuilderContext)BindingContext).FormBuilder = formBuilder;

                        context.MapValues(false);
                    };
                }

            }
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext != null)
            {
                var context = (ITorretecFormBuilderContext)this.BindingContext;
                if (context.CancelCommand.CanExecute(null))
                {
                    context.CancelCommand.Execute(null);

                }
            }

            // Returning true stops the platform's default back navigation, even when CancelCommand
            // cannot execute.
            return true;

        }
    }
}
