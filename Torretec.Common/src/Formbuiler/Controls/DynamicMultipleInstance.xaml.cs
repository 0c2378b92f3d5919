/*
 * Renders a repeatable group of form controls as one collapsible RadExpander per
 * MultiInstanceModel in the bound Instances collection. When Instances changes, every expander is
 * rebuilt through AddNewInstance, which creates the inner controls with ControlFactory and seeds
 * the shared context dictionaries (ControlValues, InitialControlValues, ControlVisibility,
 * FormBuilder.ViewControls) under each control's BindingControlId. Edits to ControlValues raise
 * PropertyChanged, which ControlValues_PropertyChanged parses back into an instance number and
 * control id, copies the value into that model's Data, rewrites the header text and reruns
 * CalcVisibility. The TorretecControl definitions in InnerControls are the same objects for every
 * instance, so their InstanceNum is overwritten before each per-instance use.
 */
using ButtonCircle.FormsPlugin.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Torretec.Common.Converters;
using Torretec.Common.FormBuilder;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Telerik.XamarinForms.Primitives;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Torretec.Common.Formbuiler.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicMultipleInstance : ContentView
    {
        /// <summary>
        /// Shared form context, also used as BindingContext so the constructor's bindings resolve
        /// against it.
        /// </summary>
        private ITorretecFormBuilderContext MainContext;
        private string _instanceText;

        public string InstanceText
        {
            get { return _instanceText; }
            set
            {
                // Equal text returns early, so no change notifications are raised for a repeated
                // value.
                if (string.Equals(_instanceText, value, StringComparison.Ordinal))
                    return;
                _instanceText = value;
                // AddNewInstanceCommand builds a new Command on each read, so this notification
                // makes bindings fetch a fresh one.
                OnPropertyChanged(nameof(AddNewInstanceCommand));
                OnPropertyChanged(nameof(InstanceText));
            }
        }
        /// <summary>
        /// Maps each instance model to its expander; RemoveInstance uses it to find the view to
        /// drop, and the change handler uses it to find header labels by InstanceNum.
        /// </summary>
        Dictionary<MultiInstanceModel, RadExpander> Expanders =
            new Dictionary<MultiInstanceModel, RadExpander>();
        /// <summary>
        /// Order matters: TorretecControl must be set before the Instances binding is applied,
        /// because that binding's property-changed callback can immediately call AddNewInstance,
        /// which reads TorretecControl and MainContext.
        /// </summary>
        public DynamicMultipleInstance(TorretecControl control,
           ITorretecFormBuilderContext context)
        {
            InitializeComponent();
            MainContext = context;
            BindingContext = MainContext;
            TorretecControl = control;

            // Stamps every inner definition with this group's id before any instance is built from
            // them.
            foreach (var innerControl in control.InnerControls)
            {
                innerControl.ParentControlId = control.ControlId;
            }
            this.SetBinding(InstancesProperty, control.BindingProperty ?? "", BindingMode.OneWay);
            // Visibility follows this control's entry in the context's ControlVisibility indexer.
            this.SetBinding(IsVisibleProperty, $"ControlVisibility[{control.BindingControlId}]", BindingMode.OneWay);
            InstanceText = control.Text;
            // A null IsRequired on the definition becomes false.
            IsRequired = control.IsRequired.GetValueOrDefault();
            // The validation label's visibility goes through InverseNullOrEmptyConverter on the
            // same message property that supplies its text.
            lblValidation.SetBinding(IsVisibleProperty, control.ValidationMessageBindingProperty, converter: new InverseNullOrEmptyConverter());
            lblValidation.SetBinding(Label.TextProperty, control.ValidationMessageBindingProperty);

            MainContext.ControlValues.PropertyChanged += ControlValues_PropertyChanged;
        }

        /// <summary>
        /// Indexer changes arrive with names like "Item[key]"; only keys of the form
        /// "{groupId}___{instance}___{controlId}" belonging to this group are handled.
        /// </summary>
        private void ControlValues_PropertyChanged(object sender,
            PropertyChangedEventArgs e)
        {
            // Drops the trailing "]" and the "Item[" prefix, e.g. "Item[abc]" becomes "abc".
            var key = e.PropertyName.Substring(0, e.PropertyName.Length - 1)
                      .Replace("Item[", "");
            // A GUID string is 36 characters, so the bare group key (exactly 36 long, as written
            // by RemoveInstance) is skipped and only composite keys go on.
            if (!key.StartsWith(this.TorretecControl.ControlId.ToString()) || key.Length <= 36)
                return;
            try
            {
                // TryParse leaves 0 on failure, so an unparsable instance number finds no model
                // unless some instance has InstanceNum 0.
                var instance = 0;

                // For "G___3___C", removing "G___" leaves "3___C" and the text before the first
                // "___" is "3", giving instance 3. With no "___" left, IndexOf returns -1 and
                // Substring throws, which the catch below swallows.
                int.TryParse(key.Replace(this.TorretecControl.ControlId.ToString() + "___", "")
                    ?.Substring(0, key.Replace(this.TorretecControl.ControlId.ToString() + "___", "").IndexOf("___")), out instance);

                var model = this.Instances.FirstOrDefault(o => o.InstanceNum == instance);

                var redundantCheck = key.Replace(this.TorretecControl.ControlId.ToString() + "___", "");
                var comboId = redundantCheck?.Substring(redundantCheck.Length - 36, 36);


                var parentControlID = this.TorretecControl.ControlId.ToString();

                var keyInstance = instance;

                // The last 36 characters must be a GUID; otherwise the constructor throws and the
                // change is ignored by the catch.
                Guid controlId = new Guid(key.Substring(key.Length - 36, 36));

                // Keeps the model's Data in step with the edited value, keyed by the control id
                // string.
                if (MainContext.ControlValues.ContainsKey(key) && model != null)
                {
                    if (!model.Data.ContainsKey(controlId.ToString()))
                        model.Data.Add(controlId.ToString(), MainContext.ControlValues[key]);
                    else
                        model.Data[controlId.ToString()] = MainContext.ControlValues[key];
                }
                // Only controls listed in MultiInstanceSetup.ControlValueIds feed the header text,
                // so other edits skip straight to CalcVisibility.
                if (this.TorretecControl.MultiInstanceSetup != null && this.TorretecControl.MultiInstanceSetup.ControlValueIds != null && this.TorretecControl.MultiInstanceSetup.ControlValueIds.Contains(controlId))
                {
                    // Prefix of this instance's keys; Guid.ToString already gives lowercase, so
                    // the ToLower calls below do not change it.
                    var parentModelString = $"{parentControlID}___{keyInstance.ToString()}___";
                    foreach (var exp in this.Expanders.Where(o => o.Key.InstanceNum == keyInstance))
                    {
                        if (this.TorretecControl.MultiInstanceSetup != null)
                        {
                            var override_vals = new List<object>();
                            foreach (var seqControlId in this.TorretecControl.MultiInstanceSetup.ControlValueIds)
                            {
                                // A missing value becomes an empty string, so the format
                                // placeholder still gets an argument.
                                var value = MainContext.ControlValues.ContainsKey(parentModelString + seqControlId.ToString().ToLower())
                                        ? MainContext.ControlValues[parentModelString + seqControlId.ToString().ToLower()] : "";

                                var controlToCheck = this.TorretecControl.InnerControls.FirstOrDefault(p => p.ControlId == seqControlId);
                                // For pickers, the header shows the picker view's SelectedDisplay,
                                // found in ViewControls under the same composite key, instead of
                                // the stored value.
                                if (controlToCheck != null && controlToCheck.ControlType == TorretecControlType.BindablePicker && value != null)
                                {
                                    var viewControl = MainContext.FormBuilder.ViewControls.ContainsKey(parentModelString + seqControlId.ToString().ToLower()) ?
                                            MainContext.FormBuilder.ViewControls[parentModelString + seqControlId.ToString().ToLower()] : null;
                                    if (viewControl != null)
                                    {
                                        var pickerToCheck = viewControl as DynamicBindablePicker;
                                        if (pickerToCheck != null)
                                            value = pickerToCheck.SelectedDisplay;
                                    }
                                }
                                override_vals.Add(value ?? "");
                            }
                            // With SortOrder 2, StringFormat "{0} - {1}" and values "Pump" and
                            // "A", the header becomes "2. Pump - A".
                            var updatedInstanceText = $"{exp.Key.SortOrder}. " + string.Format(this.TorretecControl.MultiInstanceSetup.StringFormat, override_vals.ToArray());

                            // When every value is empty the existing header is left as it is.
                            if (override_vals.Any(o => o != null && o.ToString() != "") && exp.Key.HeaderLabelInstance != null)
                            {
                                // The label is updated on the main thread because the change event
                                // may be raised from another thread.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    exp.Key.HeaderLabelInstance.Text = updatedInstanceText;
                                });
                            }
                        }
                    }
                }
                // Visibility is recomputed for this instance after any composite-key change,
                // whether or not the control feeds the header.
                this.CalcVisibility(keyInstance, controlId);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// The new number is one above the highest existing one, so numbers stay unique after
        /// removals: instances 1 and 3 give a new InstanceNum 4 with SortOrder 3.
        /// </summary>
        public Command AddNewInstanceCommand =>
            new Command(() =>
            {
                var maxInstance = (Instances.Count > 0 ? Instances.Max(o => o.InstanceNum) : 0);
                lblValidation.Text = null;
                this.AddNewInstance(new MultiInstanceModel
                {
                    InstanceNum = maxInstance + 1,
                    SortOrder = this.Instances.Count + 1,
                    Data = new Dictionary<string, object>()
                }, addedFromUserCommand: true);
            });
        /// <summary>
        /// The parameter is the instance model, supplied as CommandParameter on each header's
        /// delete button.
        /// </summary>
        public Command RemoveInstanceCommand =>
            new Command((e) =>
            {
                RemoveInstance((MultiInstanceModel)e);
            });
        /// <summary>
        /// When addedFromUserCommand is true the instance is new: it opens expanded, marks its
        /// controls dirty and is appended to Instances. When false it is being rebuilt from the
        /// bound collection and is already in Instances.
        /// </summary>
        public void AddNewInstance(MultiInstanceModel instance, bool addedFromUserCommand = false)
        {
            var displayText = this.InstanceText;
            try
            {
                if (this.TorretecControl.MultiInstanceSetup != null)
                {
                    var override_vals = new List<object>();
                    // This prefix is built from the definition's ParentControlId, while the change
                    // handler builds its prefix from ControlId.
                    var parentModelString = $"{this.TorretecControl.ParentControlId.ToString()}___{instance.InstanceNum.ToString()}___";
                    foreach (var controlId in this.TorretecControl.MultiInstanceSetup.ControlValueIds)
                    {
                        // Values come from the instance's Data under the lowercase control id, or
                        // an empty string when that key is missing.
                        var value = instance.Data.ContainsKey(controlId.ToString().ToLower()) ?
                            instance.Data[controlId.ToString().ToLower()] : "";

                        var controlToCheck = this.TorretecControl.InnerControls.FirstOrDefault(p => p.ControlId == controlId);
                        if (controlToCheck != null && controlToCheck.ControlType == TorretecControlType.BindablePicker && value != null)
                        {
                            var viewControl = MainContext.FormBuilder.ViewControls.ContainsKey(parentModelString + controlId.ToString().ToLower()) ?
                                    MainContext.FormBuilder.ViewControls[parentModelString + controlId.ToString().ToLower()] : null;
                            if (viewControl != null)
                            {
                                var pickerToCheck = viewControl as DynamicBindablePicker;
                                if (pickerToCheck != null)
                                    value = pickerToCheck.SelectedDisplay;
                            }
                        }
                        override_vals.Add(value);
                    }
                    // The default InstanceText is replaced only when at least one value is
                    // non-empty.
                    if (override_vals.Any(o => o != null && o.ToString() != ""))
                        displayText = instance.SortOrder + ". " + string.Format(this.TorretecControl.MultiInstanceSetup.StringFormat, override_vals.ToArray());
                }
            }
            catch
            {
            }

            // Collapses every existing expander, so a user-added instance is the only one left
            // open.
            if (this.Expanders.Count > 0)
            {
                foreach (var exp in this.Expanders)
                {
                    if (exp.Value.IsExpanded)
                        exp.Value.IsExpanded = false;
                }
            }


            var headerStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            var lblInstance = new Label
            {
                Text = $"{instance.InstanceNum}. " + (string.IsNullOrEmpty(displayText) ? InstanceText : displayText),
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Stored on the model so the change handler can rewrite this header later.
            instance.HeaderLabelInstance = lblInstance;

            headerStack.Children.Add(lblInstance);
            headerStack.Children.Add(
                new CircleButton()
                {
                    HorizontalOptions = LayoutOptions.End,
                    Icon = "md-delete",
                    TextColor = Color.Red,
                    FontSize = 25,
                    FontIcon = ButtonCircle.FormsPlugin.Abstractions.Enums.Fonts.Material,
                    BackgroundColor = Color.WhiteSmoke,
                    Command = this.RemoveInstanceCommand,
                    CommandParameter = instance
                });
            var expander = new RadExpander
            {
                Header = new ExpanderHeader
                {
                    HeightRequest = 50,
                    Content = headerStack
                },
                IsExpanded = addedFromUserCommand
            };
            // Dictionary.Add throws on a model already present; the Instances callback clears
            // Expanders before rebuilding, which avoids that on a rebuild.
            this.Expanders.Add(instance, expander);
            var innerContent = new StackLayout
            {
                Margin = new Thickness( 10, 20, 10, 20)
            };

            foreach (var control in this.TorretecControl.InnerControls)
            {
                // The shared definition is restamped with this instance's number before any key or
                // view is built from it.
                control.InstanceNum = instance.InstanceNum;
                // Ensures Data holds an entry for every inner control, null when there was none,
                // so the lookup below yields null rather than failing.
                if (!instance.Data.ContainsKey(control.ControlId.ToString()))
                {
                    instance.Data.Add(control.ControlId.ToString(), null);
                }
                var value = instance.Data.ContainsKey(control.ControlId.ToString()) ? instance.Data[control.ControlId.ToString()] : null;

                // New controls default to visible; an existing visibility entry is kept.
                if (!this.MainContext.ControlVisibility.ContainsKey(control.BindingControlId))
                    this.MainContext.ControlVisibility.Add(control.BindingControlId, true);

                // Controls with a PropertyName take their value from FormBuilder.GetProperty, then
                // DefaultValue, then the type default; the others use the instance's stored value
                // in the same fallback order. Either way the result is copied into
                // InitialControlValues as the baseline.
                if (!string.IsNullOrEmpty(control.PropertyName))
                {
                    if (MainContext.ControlValues.ContainsKey(control.BindingControlId))
                        MainContext.ControlValues[control.BindingControlId] = this.MainContext.FormBuilder.GetProperty(control, this.MainContext) ??
                            control.DefaultValue ?? ControlFactory.GetFormControlTypeDefault(control.ControlType);
                    else
                        MainContext.ControlValues.Add(control.BindingControlId, this.MainContext.FormBuilder.GetProperty(control, this.MainContext) ??
                            control.DefaultValue ?? ControlFactory.GetFormControlTypeDefault(control.ControlType));

                    if (this.MainContext.InitialControlValues.ContainsKey(control.BindingControlId))
                        MainContext.InitialControlValues[control.BindingControlId] = MainContext.ControlValues[control.BindingControlId];
                    else
                        MainContext.InitialControlValues.Add(control.BindingControlId, MainContext.ControlValues[control.BindingControlId]);
                }
                else
                {
                    if (MainContext.ControlValues.ContainsKey(control.BindingControlId))
                        MainContext.ControlValues[control.BindingControlId] = value ?? control.DefaultValue ??
                            ControlFactory.GetFormControlTypeDefault(control.ControlType);
                    else
                        MainContext.ControlValues.Add(control.BindingControlId, value ?? control.DefaultValue ??
                            ControlFactory.GetFormControlTypeDefault(control.ControlType));
                    if (this.MainContext.InitialControlValues.ContainsKey(control.BindingControlId))
                        MainContext.InitialControlValues[control.BindingControlId] = MainContext.ControlValues[control.BindingControlId];
                    else
                        MainContext.InitialControlValues.Add(control.BindingControlId, MainContext.ControlValues[control.BindingControlId]);
                }

                if (!string.IsNullOrEmpty(control.PropertyName))
                {
                    control.IsViewModelProperty = true;
                }
                // The created view replaces any earlier view registered under the same binding id,
                // so later lookups by key find this one.
                var c = ControlFactory.GetFormControl(control, MainContext);
                if (this.MainContext.FormBuilder.ViewControls.ContainsKey(control.BindingControlId))
                    this.MainContext.FormBuilder.ViewControls[control.BindingControlId] = c;
                else
                    this.MainContext.FormBuilder.ViewControls.Add(control.BindingControlId, c);
                innerContent.Children.Add(c);
                // User-added controls are recorded in DirtyControls and the form is flagged dirty.
                if (addedFromUserCommand)
                {
                    this.MainContext.DirtyControls.Add(control.BindingControlId);
                    MainContext.FormBuilder.IsDirty = true;
                }
            }

            // Appended only after the loop, so change notifications raised while seeding values do
            // not find this model in Instances.
            if (addedFromUserCommand)
            {
                this.Instances.Add(instance);
            }

            if (addedFromUserCommand)
                MainContext.FormBuilder.IsDirty = true;
            expander.Content = innerContent;
            expander.BackgroundColor = (Color)Application.Current.Resources["GroupFrameStackBackgroundColor"];
            this.InstanceStack.Children.Add(expander);
            // Runs after the expander is in the stack, once for each inner control of this
            // instance.
            foreach (var control in this.TorretecControl.InnerControls)
            {
                CalcVisibility(instance.InstanceNum, control.ControlId);
            }
            // HasItems mirrors whether Instances is non-empty after every add.
            this.HasItems = this.Instances.Count > 0;
        }

        /// <summary>
        /// Finds the inner controls that list specificControlId among their
        /// ControlVisibilityDependents, asks FormBuilder for the controls those affect, and hands
        /// them to CalcVisibilityForGroups.
        /// </summary>
        private void CalcVisibility(int keyInstance, Guid specificControlId)
        {
            var innerControl = this.TorretecControl.InnerControls.FirstOrDefault(o => o.ControlId == specificControlId);

            var parentControl = this.TorretecControl.InnerControls.Where(o => o.ControlVisibilityDependents != null && o.ControlVisibilityDependents.Any(q => q.ControlId == innerControl.ControlId)).ToList();

            var affectedVisibilityControls = new List<TorretecControl>();

            MainContext.FormBuilder.GetAffectedControls(affectedVisibilityControls, parentControl);


            // The inner definitions and their dependents are stamped with this group id and
            // instance number, so the visibility pass receives definitions pointing at this group
            // and instance.
            List<TorretecControl> controlSeq = new List<TorretecControl>(this.TorretecControl.InnerControls);

            foreach (var control in controlSeq)
            {
                control.ParentControlId = this.TorretecControl.ControlId;
                if (control.ControlVisibilityDependents != null)
                    foreach (var vis in control.ControlVisibilityDependents)
                    {
                        vis.InstanceNum = keyInstance;
                        vis.ParentControlId = this.TorretecControl.ControlId;
                    }
            }

            // Affected controls also get this instance number, because they are not necessarily in
            // InnerControls.
            foreach (var control in affectedVisibilityControls)
            {
                control.ParentControlId = this.TorretecControl.ControlId;
                control.InstanceNum = keyInstance;
                if (control.ControlVisibilityDependents != null)
                    foreach (var vis in control.ControlVisibilityDependents)
                    {
                        vis.InstanceNum = keyInstance;
                        vis.ParentControlId = this.TorretecControl.ControlId;
                    }
            }
            MainContext.FormBuilder.CalcVisibilityForGroups(affectedVisibilityControls, false, controlSeq);
        }
        /// <summary>
        /// The model must be a key of Expanders, or the indexer throws KeyNotFoundException.
        /// </summary>
        public void RemoveInstance(MultiInstanceModel instance)
        {
            var innerContent = this.Expanders[instance];

            foreach (var control in this.TorretecControl.InnerControls)
            {
                control.InstanceNum = instance.InstanceNum;

                if (MainContext.ControlValues.ContainsKey(control.BindingControlId))
                {
                    // Assigning null before removing the key raises a change for the cleared
                    // value, which the change handler copies into the model's Data while the key
                    // still exists.
                    MainContext.ControlValues[control.BindingControlId] = null;
                    MainContext.ControlValues.Remove(control.BindingControlId);
                }

                // Removed controls are marked dirty, with each binding id added at most once.
                if (!MainContext.DirtyControls.Contains(control.BindingControlId))
                    MainContext.DirtyControls.Add(control.BindingControlId);
            }
            this.InstanceStack.Children.Remove(innerContent);
            this.Expanders.Remove(instance);

            // Matched by InstanceNum; First throws if no instance has that number.
            this.Instances.Remove(
            this.Instances.First(o => o.InstanceNum == instance.InstanceNum));

            // Renumbers SortOrder contiguously by InstanceNum, e.g. remaining 1, 3, 4 get 1, 2, 3.
            var next = 1;

            foreach (var item in this.Instances.OrderBy(o => o.InstanceNum))
            {
                item.SortOrder = next++;
            }
            // Stores the whole collection under the bare group id; at 36 characters that key is
            // skipped by the change handler.
            this.MainContext.ControlValues[this.TorretecControl.ControlId.ToString()] = this.Instances;
            this.HasItems = this.Instances.Count > 0;
        }
        /// <summary>
        /// Any change rebuilds every expander from the new collection. Instances are replayed in
        /// InstanceNum order with SortOrder reset to 1..n, and are passed with addedFromUserCommand
        /// false so nothing is marked dirty or appended again. A null or non-ObservableCollection
        /// value leaves the stack empty.
        /// </summary>
        public static BindableProperty InstancesProperty =
            BindableProperty.Create(
                "Instances",
                typeof(ObservableCollection<MultiInstanceModel>),
                typeof(DynamicMultipleInstance),
                new ObservableCollection<MultiInstanceModel>(),
                BindingMode.TwoWay,
                null,
                propertyChanged: (c, o, n) =>
                {
                    DynamicMultipleInstance control = (DynamicMultipleInstance)c;
                    control.Expanders.Clear();
                    control.InstanceStack.Children.Clear();
                    if (n == null)
                        return;

                    if (n is ObservableCollection<MultiInstanceModel> collection)
                    {
                        var next = 1;
                        foreach (var instance in collection.OrderBy(q => q.InstanceNum))
                        {
                            instance.SortOrder = next++;
                            control.AddNewInstance(instance);
                        }
                        control.HasItems = control.Instances.Count > 0;
                    }
                });

        public ObservableCollection<MultiInstanceModel> Instances
        {
            get { return (ObservableCollection<MultiInstanceModel>)GetValue(InstancesProperty); }
            set
            {
                // Setting the same collection again returns early, so the rebuild in the
                // property-changed callback is not triggered.
                if (object.Equals(Instances, value))
                    return;
                SetValue(InstancesProperty, value);
                OnPropertyChanged(nameof(AddNewInstanceCommand));
                OnPropertyChanged(nameof(RemoveInstanceCommand));
                OnPropertyChanged(nameof(Instances));
            }
        }

        private TorretecControl _torretecControl;
        /// <summary>
        /// Definition of the group being rendered; the commands and AddNewInstance read its
        /// InnerControls and MultiInstanceSetup.
        /// </summary>
        public TorretecControl TorretecControl
        {
            get { return _torretecControl; }
            set
            {
                if (object.Equals(_torretecControl, value))
                    return;
                _torretecControl = value;
                // The command properties build new Command objects when read, so bindings are told
                // to fetch them again.
                OnPropertyChanged(nameof(AddNewInstanceCommand));
                OnPropertyChanged(nameof(RemoveInstanceCommand));
                OnPropertyChanged(nameof(TorretecControl));
            }
        }
        /// <summary>
        /// True while Instances has at least one entry; set after each add, remove and rebuild.
        /// </summary>
        public bool HasItems
        {
            get { return (bool)GetValue(HasItemsProperty); }
            set
            {
                // An unchanged value returns early without calling SetValue.
                if (HasItems == value)
                    return;
                SetValue(HasItemsProperty, value);
                OnPropertyChanged(nameof(HasItems));
            }
        }
        /// <summary>
        /// Default false until an instance is added or a rebuilt collection has entries.
        /// </summary>
        public static BindableProperty HasItemsProperty =
            BindableProperty.Create(
                "HasItems",
                typeof(bool),
                typeof(DynamicMultipleInstance),
                false,
                BindingMode.TwoWay);

        /// <summary>
        /// Set from the definition's IsRequired in the constructor.
        /// </summary>
        public static BindableProperty IsRequiredProperty =
            BindableProperty.Create(
                "IsRequired",
                typeof(bool),
                typeof(DynamicMultipleInstance),
                false,
                BindingMode.TwoWay);
        public static BindableProperty IsDisabledProperty =
            BindableProperty.Create(
                "IsDisabled",
                typeof(bool),
                typeof(DynamicMultipleInstance),
                false,
                BindingMode.TwoWay);
        /// <summary>
        /// Bound two-way; the setter only stores the value and raises a notification.
        /// </summary>
        public bool IsDisabled
        {
            get { return (bool)GetValue(IsDisabledProperty); }
            set
            {
                if (IsDisabled == value)
                    return;
                SetValue(IsDisabledProperty, value);
                OnPropertyChanged(nameof(IsDisabled));
            }
        }
        /// <summary>
        /// Backed by IsRequiredProperty; the setter returns early when the value is unchanged.
        /// </summary>
        public bool IsRequired
        {
            get { return (bool)GetValue(IsRequiredProperty); }
            set
            {
                if (IsRequired == value)
                    return;
                SetValue(IsRequiredProperty, value);
                OnPropertyChanged(nameof(IsRequired));
            }
        }
    }
}
