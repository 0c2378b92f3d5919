/*
 * Hosts a form that is generated at runtime from the control list of a
 * QuestionnaireBuilderPageModel bound as the page's context. When the context is set, the page
 * subscribes to the model's refresh event, which scrolls to the top and unfocuses entries. It then
 * either builds the form at once, if the model reports its controls as loaded, or waits for the
 * model's ControlsLoaded event to build it. After a build, the FormBuilder is stored back on the
 * context and the loading flags are cleared before SetupControlValues runs. The back button is
 * routed to the context's cancel command, and on iOS the bottom spacing follows the safe-area
 * inset.
 */
using DorveLor.Core.Controls;
using DorveLor.Core.PageModels;
using Torretec.Common.Formbuiler.Controls;
using Torretec.Common.FormBuilder;
using Torretec.Common.FormBuilder.Interfaces;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionnaireBuilderPage : ContentPage
    {
        /// <summary>
        /// Holds the stack the FormBuilder fills. It stays null until a build runs, and a later
        /// ControlsLoaded with AddStack reuses it instead of rebuilding.
        /// </summary>
        StackLayout FormBuilderStack = null;
        public QuestionnaireBuilderPage()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext != null)
            {
                // Precondition: the context must implement ITorretecFormBuilderContext and also be
                // a QuestionnaireBuilderPageModel, since every member used below is reached
                // through that cast.
                var context = (ITorretecFormBuilderContext)BindingContext;

                (context as QuestionnaireBuilderPageModel).RefreshPage += (o, e) =>
                {
                    // Nothing is done until a form has been built and exposes its controls.
                    if ((context as QuestionnaireBuilderPageModel).FormBuilder != null && (context as QuestionnaireBuilderPageModel).FormBuilder.ViewControls != null)
                    {
                        // Scrolling and focus changes are UI work, so they are marshalled to the
                        // main thread.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await MainScroll.ScrollToAsync(0, 0, false);

                            foreach (var control in (context as QuestionnaireBuilderPageModel).FormBuilder.ViewControls)
                            {
                                var view = control.Value;
                                if (view is DynamicEntry)
                                {
                                    // Any exception from one entry is swallowed so the loop still
                                    // reaches the remaining controls.
                                    try
                                    {
                                        (view as DynamicEntry).txtEntryControl?.txtEntryControl?.Unfocus();
                                    }
                                    catch (Exception)
                                    { }
                                }
                            }

                            // After the unfocus calls, the page waits 250 ms and scrolls to the
                            // top a second time, so the final position is applied after the
                            // unfocusing has had time to take effect.
                            await Task.Delay(250);

                            await MainScroll.ScrollToAsync(0, 0, false);
                        });
                    }
                };

                // If the controls are already loaded, the form is built now. Otherwise the build
                // is deferred to the ControlsLoaded handler below.
                if ((context as QuestionnaireBuilderPageModel).IsControlsLoaded)
                {
                    Console.WriteLine("Start IsControlsLoaded " + (context as QuestionnaireBuilderPageModel).PageTitle);

                    try
                    {
                        FormBuilderStack = new StackLayout();

                        // The builder fills FormBuilderStack, reads values through the context and
                        // is given MainScroll.
                        var builder = new FormBuilder(FormBuilderStack, (ITorretecFormBuilderContext)BindingContext, MainScroll);
                        builder.MainPage = MainPage;
                        builder.BuildForm((context as QuestionnaireBuilderPageModel).TorretecControls);

                        (BindingContext as ITorretecFormBuilderContext).FormBuilder = builder;

                        var pageModel = (context as QuestionnaireBuilderPageModel);

                        pageModel.IsLoading = false;
                        pageModel.MasterLoading = false;

                        // This runs only after the builder has been assigned to the context and
                        // the loading flags are cleared.
                        pageModel.SetupControlValues();

                        Console.WriteLine("Complete IsControlsLoaded " + (context as QuestionnaireBuilderPageModel).PageTitle);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Fail IsControlsLoaded " + (context as QuestionnaireBuilderPageModel).PageTitle);
                    }
                }
                else
                {
                    (context as QuestionnaireBuilderPageModel).ControlsLoaded += (o, e) =>
                    {
                        // When AddStack is requested and a stack was already built, it is only
                        // swapped into MainStack and the handler returns without rebuilding.
                        if (e != null && e.AddStack && FormBuilderStack != null)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                MainStack.Children.Clear();
                                MainStack.Children.Add(FormBuilderStack);
                                BackgroundColor = (Color)Application.Current.Resources["GroupFrameStackBackgroundColor"];
                            });

                            return;
                        }

                        Console.WriteLine("Start ControlsLoaded " + (context as QuestionnaireBuilderPageModel).PageTitle);

                        try
                        {
                            FormBuilderStack = new StackLayout();

                            var builder = new FormBuilder(FormBuilderStack, (ITorretecFormBuilderContext)BindingContext, MainScroll);
                            builder.MainPage = MainPage;
                            builder.BuildForm((context as QuestionnaireBuilderPageModel).TorretecControls);

                            (BindingContext as ITorretecFormBuilderContext).FormBuilder = builder;

                            var pageModel = (context as QuestionnaireBuilderPageModel);

                            pageModel.IsLoading = false;
                            pageModel.MasterLoading = false;

                            pageModel.SetupControlValues();

                            // After a fresh build, the stack replaces MainStack's children only
                            // when the event asks for it.
                            if (e != null && e.AddStack)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    MainStack.Children.Clear();
                                    MainStack.Children.Add(FormBuilderStack);
                                    BackgroundColor = (Color)Application.Current.Resources["GroupFrameStackBackgroundColor"];
                                });
                            }

                            // PreLoad is started on a separate task without being awaited, so the
                            // handler returns straight away.
                            if (pageModel.IsControlsLoaded && pageModel.delayedLoadDetails)
                            {
                                Task.Factory.StartNew(async () =>
                                {
                                    await pageModel.PreLoad();
                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Fail IsControlsLoaded " + (context as QuestionnaireBuilderPageModel).PageTitle);
                        }

                    };
                }
            }
        }
        
        /// <summary>
        /// Always returns true, so the platform's own back navigation never runs. Whether the page
        /// leaves depends only on the cancel command.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (BindingContext != null)
            {
                var context = (ITorretecFormBuilderContext)BindingContext;
                if (context.CancelCommand.CanExecute(null))
                    context.CancelCommand.Execute(null);
            }

            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Device.RuntimePlatform == Device.iOS)
            {
                var inset = this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets();

                // For example, an inset of 34 and a corner radius of 20 give a height request of
                // 54, while the button container is lifted by 34.
                iosBoxview.HeightRequest = inset.Bottom + saveBtn.CornerRadius;
                ButtonContainer.Margin = new Thickness(0, 0, 0, inset.Bottom);
            }
        }
    }
}
