/*
 * Builds the consultation vitals form at runtime from the page model's control list and wires it
 * to that model. When the binding context is set, a background task builds the form into a
 * detached layout, hands the builder to the model, and queues two main-thread steps: swap the
 * layout into MainStack, then map and set up the control values. The back button is routed to the
 * model's cancel command instead of popping the page.
 */
using DorveLor.Core.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Torretec.Common.PushNotifications;
using FreshMvvm;
using System.Threading.Tasks;
using Torretec.Common.FormBuilder;
using Torretec.Common.FormBuilder.Interfaces;
using DorveLor.Core.PageModels;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    
    public partial class ConsultationVitalsPage : ContentPage
    {
        public ConsultationVitalsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs each time the binding context is assigned, and is skipped when it is null. The
        /// context must implement ITorretecFormBuilderContext and be a ConsultationVitalsPageModel,
        /// or the casts throw.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext != null)
            {
                var context = (ITorretecFormBuilderContext)this.BindingContext;
                if (((ConsultationVitalsPageModel)context).IsControlsLoaded == true)
                {
                    // The form is built on a background task into a StackLayout that is not yet on
                    // screen, and only the finished layout goes to the main thread.
                    Task.Factory.StartNew(() =>
                    {
                        StackLayout sTest = new StackLayout();
                        FormBuilder f = new FormBuilder(sTest, (ITorretecFormBuilderContext)this.BindingContext, null);
                        f.BuildForm(((ConsultationVitalsPageModel)context).TorretecControls);
                        // Changes to MainStack's children, and the values set on the controls in it,
                        // must run on the main thread, so the swap and then the mapping are
                        // marshalled there.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MainStack.Children.Clear();
                            MainStack.Children.Add(sTest);   
                        });
                        ((ITorretecFormBuilderContext)this.BindingContext).FormBuilder = f;
                        // The builder is stored on the context before the mapping is queued, so
                        // MapValues and SetupControlValues run with it in place and after the
                        // queued layout swap.
                        ConsultationVitalsPageModel m = (ConsultationVitalsPageModel)context;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            m.MapValues(false);
                            m.SetupControlValues();
                        });

                    });
                }
                else
                {
                    // Follows the same build, swap and mapping sequence as the branch above.
                    Task.Factory.StartNew(() =>
                    {
                        StackLayout sTest = new StackLayout();
                        FormBuilder f = new FormBuilder(sTest, (ITorretecFormBuilderContext)this.BindingContext, null);
                        f.BuildForm(((ConsultationVitalsPageModel)context).TorretecControls);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MainStack.Children.Clear();
                            MainStack.Children.Add(sTest);
                        });
                        ((ITorretecFormBuilderContext)this.BindingContext).FormBuilder = f;
                        ConsultationVitalsPageModel m = (ConsultationVitalsPageModel)context;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            m.MapValues(false);
                            m.SetupControlValues();
                        });

                    });
                }
                
            }
        }

        /// <summary>
        /// Returning true always consumes the back press, so the page leaves only through
        /// CancelCommand, and only when its CanExecute(null) is true.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (BindingContext != null)
            {
                ITorretecFormBuilderContext model = (ITorretecFormBuilderContext)BindingContext;
                if (model.CancelCommand.CanExecute(null))
                    model.CancelCommand.Execute(null);
            }
            return true;
        }



    }
}
