/*
 * Shows a form that is built at runtime inside a scrolling page, using the bound page model as the
 * form's data context. When a model is bound, the page subscribes to the model's refresh event,
 * which scrolls to the top and unfocuses text entries. It then builds the form at once if the
 * model says its controls are loaded, or waits for the model's ControlsLoaded event. Each build
 * creates a FormBuilder over a new StackLayout, stores that builder back on the model and calls
 * SetupControlValues, and the stack is placed into MainStack on the main thread. The back button
 * is routed to the model's cancel command, and on iOS the bottom button area is padded for the
 * safe area.
 */
using DorveLor.Core.PageModels;
using Torretec.Common.FormBuilder;
using Torretec.Common.FormBuilder.Controls;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;
namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileBuilderPage : ContentPage
                {
                   /// <summary>
                   /// Holds the most recently built form stack. Both build paths share it, so a
                   /// later ControlsLoaded event with AddStack set can attach this stack again
                   /// without building a new one.
                   /// </summary>
                   StackLayout FormBuilderStack = null;
                    public ProfileBuilderPage()
                    {
                        InitializeComponent();
                    }
                    /// <summary>
                    /// Handlers are attached every time a non-null binding context is set, so
                    /// binding the same model twice leaves it with two subscriptions to each event.
                    /// </summary>
                    protected override void OnBindingContextChanged()
                    {
                        base.OnBindingContextChanged();

                        if (BindingContext != null)
                        {
                            // A direct cast, so a binding context of any other type throws
                            // InvalidCastException here.
                            var context = (ProfileBuilderPageModel)BindingContext;
                            context.RefreshPage += (o, e) =>
                             {
                                 // Does nothing until a builder with view controls has been stored
                                 // on the model by one of the build paths below.
                                 if (context.FormBuilder != null && context.FormBuilder.ViewControls != null)
                                 {
                                     Device.BeginInvokeOnMainThread(async () =>
                                     {
                                         try
                                         {
                                             // The scroll is reset before and again after
                                             // unfocusing. The 250 ms pause lets the unfocus calls
                                             // settle before the second scroll.
                                             await MainScroll.ScrollToAsync(0, 0, false);

                                             foreach (var control in context.FormBuilder.ViewControls)
                                             {
                                                 var prop = control.Value;

                                                 // Only DynamicEntry controls are unfocused. The
                                                 // null-conditional chain skips entries whose inner
                                                 // entry control has not been created.
                                                 if (prop is Torretec.Common.Formbuiler.Controls.DynamicEntry entry)
                                                 {
                                                     try
                                                     {
                                                         entry.txtEntryControl?.txtEntryControl?.Unfocus();
                                                     }
                                                     catch (Exception ex)
                                                     {

                                                     }
                                                 }
                                             }

                                             await Task.Delay(250);

                                             await MainScroll.ScrollToAsync(0, 0, false);
                                         }
                                         catch (Exception ex)
                                         {
                                         }
                                     });
                                 }
                             };

                            // The controls are already loaded, so the form is built straight away
                            // rather than waiting for ControlsLoaded.
                            if (((ProfileBuilderPageModel)context).IsControlsLoaded)
                            {

                                FormBuilderStack = new StackLayout();

                                // The builder fills the new stack, reads and writes values through
                                // the model as its form context, and is given the page's scroll
                                // view.
                                var formBuilder = new FormBuilder(FormBuilderStack, (ITorretecFormBuilderContext)BindingContext, MainScroll);
                                formBuilder.MainPage = MainPage;

                                try
                                {
                                    // When the model asks for the main thread, BuildForm is queued
                                    // and runs later. In that case the builder is stored and
                                    // SetupControlValues runs before the form exists, and the
                                    // surrounding catch only covers the synchronous branch.
                                    if (context.UseMainThreadToBuildForm)
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            formBuilder.BuildForm(context.TorretecControls);
                                        });
                                    }
                                    else
                                    {
                                        formBuilder.BuildForm(context.TorretecControls);
                                    }
                                }
                                catch (System.Exception ex)
                                {
                                }

                                // In this path the stack is always attached. The background colour
                                // comes from an application resource, so that key must exist in
                                // Application.Current.Resources.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    MainStack.Children.Clear();
                                    MainStack.Children.Add(FormBuilderStack);
                                    BackgroundColor =
                                 (Color)Application.Current.Resources["GroupFrameStackBackgroundColor"];
                                });


                                ((ITorretecFormBuilderContext)BindingContext).FormBuilder = formBuilder;

                                var ctx = (ProfileBuilderPageModel)context;

                                ctx.SetupControlValues();

                            }
                            else
                            {


                                // The controls are not loaded yet. If the event carries AddStack
                                // and a stack already exists, the handler only attaches that stack
                                // again. In every other case it builds a new form and attaches it
                                // only when AddStack is set. Example: a first event with AddStack
                                // false builds and stores a stack without showing it; a later
                                // event with AddStack true then shows that same stack.
                                context.ControlsLoaded += (o, e) =>
                                {
                                    if(e!=null && e.AddStack && FormBuilderStack!=null)
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            MainStack.Children.Clear();
                                            MainStack.Children.Add(FormBuilderStack);
                                            BackgroundColor = (Color)Application.Current.Resources["GroupFrameStackBackgroundColor"];
                                        });
                                    }
                                    else
                                    {
                                        FormBuilderStack = new StackLayout();
                                        // The stack created on the line above replaces the shared
                                        // field, so every later re-attach uses this newest build.
                                        var formBuilder = new FormBuilder(FormBuilderStack, (ITorretecFormBuilderContext)BindingContext, MainScroll);

                                        formBuilder.MainPage = MainPage;

                                        try
                                        {
                                            if (context.UseMainThreadToBuildForm)
                                            {
                                                Device.BeginInvokeOnMainThread(() =>
                                                {
                                                    formBuilder.BuildForm(context.TorretecControls);
                                                });
                                            }
                                            else
                                            {
                                                formBuilder.BuildForm(context.TorretecControls);
                                            }
                                        }
                                        catch (System.Exception ex)
                                        {
                                        }

                                        ((ITorretecFormBuilderContext)BindingContext).FormBuilder = formBuilder;

                                        var ctx = (ProfileBuilderPageModel)context;

                                        ctx.SetupControlValues();

                                        if (e != null && e.AddStack)
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                MainStack.Children.Clear();
                                                MainStack.Children.Add(FormBuilderStack);
                                                BackgroundColor =
                                             (Color)Application.Current.Resources["GroupFrameStackBackgroundColor"];
                                            });
                                        }

                                    }


                                };
                            }
                        }
                    }

                    /// <summary>
                    /// Makes sure the context has its value, visibility and validation-message
                    /// dictionaries. It then registers every control with the builder, inner
                    /// controls before their parent. Next it creates one view per top-level control
                    /// through ControlFactory, keyed by ControlId. Finally it recomputes visibility
                    /// dependents over the top-level and inner controls together.
                    /// </summary>
                    public void BuildForm(FormBuilder fOrmBuilder, List<TorretecControl> controls)
                    {
                        try
                        {
                            // Existing dictionaries are kept, so values already held by the
                            // context survive a rebuild; only missing dictionaries are created
                            // empty.
                            if (((ITorretecFormBuilderContext)BindingContext).ControlValues == null)
                                ((ITorretecFormBuilderContext)BindingContext).ControlValues = new System.Collections.ObjectModel.ObservableDictionary<string, object>();
                            if (((ITorretecFormBuilderContext)BindingContext).ControlVisibility == null)
                                ((ITorretecFormBuilderContext)BindingContext).ControlVisibility = new System.Collections.ObjectModel.ObservableDictionary<string, bool>();
                            if (((ITorretecFormBuilderContext)BindingContext).ControlValidationMessages == null)
                                ((ITorretecFormBuilderContext)BindingContext).ControlValidationMessages = new System.Collections.ObjectModel.ObservableDictionary<string, string>();


                            var sortedControlSets = new List<View>();
                            StackLayout currentSTack = null;
                            string headerText = null;

                            var headers = new List<Tuple<string, StackLayout, Guid?>>();
                            var currentHeader = new Tuple<string, StackLayout, Guid?>(headerText, currentSTack, new Guid?());

                            foreach (var ctrl in controls)
                            {
                                if (ctrl.InnerControls != null)
                                {
                                    foreach (var ict in ctrl.InnerControls)
                                    {
                                        fOrmBuilder.AddControlToContext(ict);
                                    }
                                }

                                fOrmBuilder.AddControlToContext(ctrl);
                            }
                            var generatedControls = new ConcurrentDictionary<Guid, View>();

                            foreach (var ctrl in controls)
                            {
                                var newCtrl = ControlFactory.GetFormControl(ctrl, (ITorretecFormBuilderContext)BindingContext);
                                // TryAdd keeps the first view for a ControlId; a later control
                                // with the same id is dropped from this dictionary.
                                generatedControls.TryAdd(ctrl.ControlId, newCtrl);
                            }


                            if (controls != null)
                                fOrmBuilder.ResetVisDependents(controls.Union(controls.Where(o => o.InnerControls != null).SelectMany(o => o.InnerControls)).ToList());
                        }
                        catch (Exception ex)
                        {
                            // The error is logged and then rethrown, so the builder's Controls is
                            // not assigned when building fails.
                            Console.WriteLine(ex.Message + " - " + ex.InnerException?.Message + " : " + ex.StackTrace, "Error building form");
                            throw ex;
                        }

                        // Runs only after the whole build above has succeeded.
                        fOrmBuilder.Controls = controls;
                    }

                    /// <summary>
                    /// Always returns true, so the platform's default back navigation never runs.
                    /// The model's cancel command runs only when CanExecute(null) allows it.
                    /// </summary>
                    protected override bool OnBackButtonPressed()
                    {
                        if (BindingContext != null)
                        {
                            var viewModel = (ITorretecFormBuilderContext)BindingContext;
                            if (viewModel.CancelCommand.CanExecute(null))
                                viewModel.CancelCommand.Execute(null);

                        }
                        return true;
                    }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Only on iOS: the spacer's height is the bottom safe-area inset plus the save
            // button's corner radius. For example, an inset of 34 and a radius of 20 give a height
            // of 54. The container's bottom margin of 34 then lifts the buttons above the inset.
            if (Device.RuntimePlatform == Device.iOS)
            {
                Thickness thickness = On<iOS>().SafeAreaInsets();

                iosBoxview.HeightRequest = thickness.Bottom + saveBtn.CornerRadius;
                ButtonContainer.Margin = new Thickness(0, 0, 0, thickness.Bottom);
            }
        }
    }
}
