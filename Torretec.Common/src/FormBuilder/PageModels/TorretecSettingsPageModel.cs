/*
 * Loads every stored MDBTorretecSettings row through the SQLite repository, turns each row into an
 * editable form control, and writes edits back on save. Init reads the rows into CurrentItem and
 * derives one TorretecControl per row. It then either builds the form into MainStack and copies
 * row values into ControlValues, or raises ControlsLoaded when no stack is attached yet. MapValues
 * moves values between ControlValues and the rows in either direction. The save command pushes
 * form values onto the rows, stores them and broadcasts the list; the cancel command pushes them,
 * asks the repository about changes and confirms before leaving. The form builder receives this
 * page model as its ITorretecFormBuilderContext and shares MainStack, ControlValues and the other
 * context properties.
 */
namespace Torretec.Common.FormBuilder.PageModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;

    using Acr.UserDialogs;

    using FreshMvvm;

    using Torretec.Common.FormBuilder.Interfaces;
    using Torretec.Common.FormBuilder.Models;
    using Torretec.Common.MessagingCenterMessages;
    using Torretec.Common.Models;
    using Torretec.Interfaces;

    using SQLite;

    using Xamarin.Forms;

    /// <summary>
    /// Settings page model. Every stored MDBTorretecSettings row becomes one form control, and
    /// values move between those rows and ControlValues. ControlValues is keyed by the row Id as a
    /// Guid string.
    /// </summary>
    public class TorretecSettingsPageModel : FreshBasePageModel, ITorretecFormBuilderContext
    {
        private readonly IRepoService<SQLiteAsyncConnection> _repo;

        /// <summary>
        /// Stores the injected repository; its Database connection supplies, and later receives,
        /// every settings row.
        /// </summary>
        public TorretecSettingsPageModel(IRepoService<SQLiteAsyncConnection> repo)
        {
            _repo = repo;
        }

        /// <summary>
        /// This is async void, so the caller regains control at the first await, before CurrentItem
        /// and TorretecControls are set. Exceptions from the load do not reach the caller.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);

            // CurrentItem is typed object but holds this List<MDBTorretecSettings>. MapValues and
            // both commands cast it back, so it must keep that type.
            CurrentItem = await _repo.Database.Table<MDBTorretecSettings>().ToListAsync();

            // Each control takes the row's Id as ControlId and its Key as label text. A row with
            // BitValue set becomes a switch holding a Bool; any other row becomes an entry holding
            // an Int when IntValue is set, or a String otherwise.
            TorretecControls = ((List<MDBTorretecSettings>)CurrentItem).Select(o => new TorretecControl
                                                                                (){
                                                                                      ControlId = o.Id,
                                                                                      ControlType =
                                                                                          this.GetTorretecControlType(
                                                                                              o),
                                                                                      Text = o.Key,
                                                                                      ValueType =
                                                                                          this.GetValueType(o)
                                                                                  }).ToList();

            // An existing ControlValues is reused. MapValues reads it later, so it must not be
            // null by then.
            if (this.ControlValues == null)
            {
                this.ControlValues = new ObservableDictionary<string, object>();
            }

            this.IsControlsLoaded = true;


            // When a stack is already attached, the form is rebuilt in place: old children are
            // cleared and the builder lays out the controls. FormBuilder must be assigned before
            // MapValues, because MapValues reads FormBuilder.Controls. MapValues only fills keys
            // already present in ControlValues, so with an empty dictionary it copies nothing.
            if (this.MainStack != null)
            {
                this.MainStack.Children.Clear();
                var builder = new FormBuilder(this.MainStack, this);
                builder.BuildForm(TorretecControls);
                this.FormBuilder = builder;
                this.MapValues();
            }
            else
            {
                // Without a stack the form cannot be built yet, so listeners are told the controls
                // are ready instead. FormBuilder stays unset, and MapValues, which needs it, is
                // not called on this path.
                this.ControlsLoaded?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Picks the value type from which nullable column holds data, and BitValue wins when both
        /// are set. Example: a row with BitValue false and IntValue 5 gives Bool. A row with only
        /// StringValue, or with no values at all, gives String.
        /// </summary>
        private TorretecValueType GetValueType(MDBTorretecSettings o)
        {
            if (o.BitValue == null && o.IntValue == null)
            {
                return TorretecValueType.String;
            }

            if (o.BitValue != null)
            {
                return TorretecValueType.Bool;
            }

            return TorretecValueType.Int;
        }

        /// <summary>
        /// Agrees with GetValueType on Bool rows. Int and String settings both become plain entries
        /// and are told apart only by ValueType.
        /// </summary>
        private TorretecControlType GetTorretecControlType(MDBTorretecSettings o)
        {
            return o.BitValue != null ? TorretecControlType.CustomSwitch : TorretecControlType.Entry;
        }

        private bool _isControlsLoaded;

        /// <summary>
        /// Whether the controls are loaded.
        /// </summary>
        public bool IsControlsLoaded
        {
            get
            {
                return this._isControlsLoaded;
            }

            set
            {
                if (this._isControlsLoaded == value)
                {
                    return;
                }

                this._isControlsLoaded = value;
                this.RaisePropertyChanged("IsControlsLoaded");
            }
        }

        /// <summary>
        /// Raised from Init only when MainStack is null once the rows have loaded.
        /// </summary>
        public event EventHandler ControlsLoaded;

        private StackLayout mainStack;

        /// <summary>
        /// The main stack.
        /// </summary>
        public StackLayout MainStack
        {
            get
            {
                return this.mainStack;
            }

            set
            {
                if (object.Equals(this.mainStack,value))
                {
                    return;
                }

                this.mainStack = value;
                this.RaisePropertyChanged("MainStack");
            }
        }

        private FormBuilder formBuilder;

        public FormBuilder FormBuilder
        {
            get
            {
                return this.formBuilder;
            }

            set
            {
                if (object.Equals(this.formBuilder, value))
                {
                    return;
                }

                this.formBuilder = value;
                this.RaisePropertyChanged("FormBuilder");
            }
        }

        private ObservableDictionary<string, object> controlValues;

        /// <summary>
        /// The control values.
        /// </summary>
        public ObservableDictionary<string, object> ControlValues
        {
            get
            {
                return this.controlValues;
            }

            set
            {
                if (object.Equals(this.ControlValues,value))
                {
                    return;
                }

                this.controlValues = value;
                this.RaisePropertyChanged("ControlValues");
            }
        }

        private ObservableDictionary<string, bool> controlVisibility;

        /// <summary>
        /// The control visibility.
        /// </summary>
        public ObservableDictionary<string, bool> ControlVisibility
        {
            get
            {
                return this.controlVisibility;
            }

            set
            {
                if (object.Equals(this.ControlVisibility, value))
                {
                    return;
                }

                this.controlVisibility = value;
                this.RaisePropertyChanged("ControlVisibility");
            }
        }

        private ObservableDictionary<string, string> controlValidationMessages;

        /// <summary>
        /// The control validation messages.
        /// </summary>
        public ObservableDictionary<string, string> ControlValidationMessages
        {
            get
            {
                return this.controlValidationMessages;
            }

            set
            {
                if (object.Equals(this.ControlValidationMessages, value))
                {
                    return;
                }

                this.controlValidationMessages = value;
                this.RaisePropertyChanged("ControlValidationMessages");
            }
        }

        private object currentItem;

        /// <summary>
        /// The current item.
        /// </summary>
        public object CurrentItem
        {
            get
            {
                return this.currentItem;
            }

            set
            {
                if (Equals(this.currentItem, value))
                {
                    return;
                }

                this.currentItem = value;
                this.RaisePropertyChanged("CurrentItem");
            }
        }

        /// <summary>
        /// The torretec controls.
        /// </summary>
        public List<TorretecControl> TorretecControls;

        private ICommand _cancelItem;

        /// <summary>
        /// The cancel command.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                // Created once and cached in _cancelItem, so every read returns the same command.
                return _cancelItem ?? (_cancelItem = new Command(
                                           async () =>
                                               {
                                                   // Form values are copied onto the loaded rows first,
                                                   // so the change check sees the user's edits. Those
                                                   // in-memory rows stay modified even if the user then
                                                   // cancels.
                                                   this.MapValues(true);
                                                   var dirty = false;

                                                   // Stops at the first row the repository reports as
                                                   // changed, because one changed row is enough to
                                                   // prompt.
                                                   foreach (var setting in ((List<MDBTorretecSettings>)CurrentItem))
                                                   {
                                                       if (await _repo.AnyNewChanges(setting))
                                                       {
                                                           dirty = true;
                                                           break;
                                                       }
                                                   }

                                                   // With no changes the page is popped without asking.
                                                   // With changes it is popped only if the user answers
                                                   // Yes.
                                                   var nav = true;

                                                   if (dirty)
                                                   {
                                                       nav = await UserDialogs.Instance.ConfirmAsync(
                                                          new ConfirmConfig(){
                                                                                 Title = "Unsaved changes",
                                                                                 Message = "Are you sure you want to cancel?",
                                                                                 CancelText = "No",
                                                                                 OkText = "Yes"
                                                                             });
                                                   }

                                                   if (nav)
                                                   {
                                                       await this.CoreMethods.PopPageModel();
                                                   }
                                               }));
            }
        }

        public ICommand AddNewItemCommand
        {
            get
            {
                // Unlike CancelCommand, each read of this property builds a new Command.
                return new Command(
                    async () =>
                        {
                            // Writes form values into the rows, then saves them one at a time. If
                            // a save throws, earlier rows stay saved, and the toast and message
                            // are skipped.
                            this.MapValues(true);

                            foreach (var setting in ((List<MDBTorretecSettings>)CurrentItem))
                            {
                                await _repo.InsertOrUpdate(setting);
                            }

                            UserDialogs.Instance.Toast("Settings Updated");
                            // The same constant serves as both sender and message name.
                            // Subscribers must use the <string, List<MDBTorretecSettings>> type
                            // pair to receive it.
                            MessagingCenter.Send<string, List<MDBTorretecSettings>>(
                                MessagingCenterMessages.TorretecSettingsPageUpdated,
                                MessagingCenterMessages.TorretecSettingsPageUpdated,
                                (List<MDBTorretecSettings>)CurrentItem);
                        });
            }
        }

        /// <summary>
        /// With setValues false, row values are copied into ControlValues through GetValue; with
        /// true, ControlValues entries are parsed into the rows through SetValue. Only keys already
        /// in ControlValues are visited. Each key must be a Guid string matching both a row Id and
        /// a control Id, or the Guid constructor or dictionary lookup throws. Duplicate Ids among
        /// rows or controls make ToDictionary throw. FormBuilder must already be set.
        /// </summary>
        public void MapValues(bool setValues = false)
        {
            var settingsById = ((List<MDBTorretecSettings>)CurrentItem).ToDictionary(o => o.Id, i => i);
            var controlsById = this.FormBuilder.Controls.ToDictionary(o => o.ControlId, i => i);

            // ToList takes a snapshot of the entries, so GetValue can write into ControlValues
            // while the loop runs.
            foreach (var entry in this.ControlValues.ToList())
            {
                var controlId = new Guid(entry.Key);
                var setting = settingsById[controlId];

                if (setValues)
                {
                    this.SetValue(
                        setting,
                        controlsById[controlId],
                        entry.Value);
                }
                else
                {
                    this.GetValue(
                        setting,
                        controlsById[controlId]);
                }
            }

        }

        private void SetValue(
            MDBTorretecSettings setting,
            TorretecControl control,
            object value)
        {
            switch (control.ValueType)
            {
                case TorretecValueType.Int:
                    // Any value whose text parses as an int is stored, so "42" gives 42. Null,
                    // empty or non-numeric text such as "4.5" sets IntValue to null rather than
                    // keeping the old number.
                    if (value != null && int.TryParse(value.ToString(), out var i))
                    {
                        setting.IntValue = i;
                    }
                    else
                    {
                        setting.IntValue = null;
                    }

                    break;
                case TorretecValueType.Bool:
                    // bool.TryParse accepts "True" or "false" in any case, so a boxed bool works
                    // through ToString. Anything else, including "1", stores null.
                    if (value != null && bool.TryParse(value.ToString(), out var b))
                    {
                        setting.BitValue = b;
                    }
                    else
                    {
                        setting.BitValue = null;
                    }

                    break;
                default:
                    // String settings store the value's text, or null when the value is null.
                    setting.StringValue = value?.ToString();
                    break;
            }
        }

        private void GetValue(
            MDBTorretecSettings setting,
            TorretecControl control)
        {
            object value = null;
            switch (control.ValueType)
            {
                case TorretecValueType.Int:
                    value = setting.IntValue;
                    break;
                case TorretecValueType.Bool:
                    value = setting.BitValue;

                    break;
                default:
                    value = setting.StringValue;
                    break;
            }

            // Null column values are not written, so the key keeps whatever it already held. For
            // example, an Int setting whose IntValue is null leaves its entry unchanged.
            if (value != null)
            {
                this.ControlValues[control.ControlId.ToString()] = value;
            }
        }

        private Guid? currentModalControlId;

        /// <summary>
        /// The current modal control id.
        /// </summary>
        public Guid? CurrentModalControlId
        {
            get
            {
                return this.currentModalControlId;
            }

            set
            {
                // Both values are boxed nullable Guids, so two equal Ids, or two nulls, count as
                // unchanged.
                if (Equals(this.CurrentModalControlId,value))
                {
                    return;
                }

                this.currentModalControlId = value;
                this.RaisePropertyChanged("CurrentModalControlId");
            }
        }

        private Dictionary<string, object> initialControlValues;

        /// <summary>
        /// The initial control values.
        /// </summary>
        public Dictionary<string, object> InitialControlValues
        {
            get
            {
                return this.initialControlValues;
            }

            set
            {
                if (object.Equals(this.InitialControlValues,value))
                {
                    return;
                }

                this.initialControlValues = value;
                this.RaisePropertyChanged("InitialControlValues");
            }
        }

        private List<string> dirtyControls;

        /// <summary>
        /// The dirty controls.
        /// </summary>
        public List<string> DirtyControls
        {
            get
            {
                return this.dirtyControls;
            }

            set
            {
                if (object.Equals(this.DirtyControls, value))
                {
                    return;
                }

                this.dirtyControls = value;
                this.RaisePropertyChanged("DirtyControls");
            }
        }

        private Dictionary<string, Func<object, Task<bool>>> _contextFunctions;

        /// <summary>
        /// The context functions.
        /// </summary>
        public Dictionary<string, Func<object, Task<bool>>> ContextFunctions
        {
            get
            {
                return this._contextFunctions;
            }

            set
            {
                if (object.Equals(this._contextFunctions, value))
                {
                    return;
                }

                this._contextFunctions = value;
                this.RaisePropertyChanged("ContextFunctions");
            }
        }

        private bool reloadPending;

        /// <summary>
        /// The reload pending.
        /// </summary>
        public bool ReloadPending
        {
            get
            {
                return this.reloadPending;
            }

            set
            {
                if (this.reloadPending == value)
                {
                    return;
                }

                this.reloadPending = value;
                this.RaisePropertyChanged("ReloadPending");
            }
        }

        /// <summary>
        /// Starts as an empty dictionary. ControlVisibility, ControlValidationMessages and
        /// ContextFunctions stay null until assigned.
        /// </summary>
        private Dictionary<string, Func<object, Task<bool>>> customValidations = new Dictionary<string, Func<object, Task<bool>>>();

        /// <summary>
        /// Extra checks controls register to run before saving, keyed by control.
        /// </summary>
        public Dictionary<string, Func<object, Task<bool>>> CustomValidations
        {
            get
            {
                return this.customValidations;
            }

            set
            {
                if (object.Equals(this.customValidations, value))
                {
                    return;
                }

                this.customValidations = value;
                this.RaisePropertyChanged("CustomValidations");
            }
        }

        /// <summary>
        /// Takes the loaded values as the baseline of the form and starts with no dirty controls.
        /// </summary>
        public void SetupControlValues()
        {
            // Copies each entry into a new dictionary, so later changes to ControlValues leave
            // this baseline as it was. It throws if ControlValues is null, as it is before Init
            // assigns it.
            InitialControlValues = new Dictionary<string, object>();
            foreach (var controlValue in ControlValues)
                InitialControlValues.Add(controlValue.Key, controlValue.Value);
            // A fresh, empty list, so nothing counts as dirty right after the baseline is taken.
            DirtyControls = new List<string>();
        }

        public event EventHandler<ReverseInitArgs> OnReverseInit;

        /// <summary>
        /// Explicit interface member that forwards to FreshMvvm's CoreMethods, so code holding the
        /// ITorretecFormBuilderContext reads and writes this page model's own navigation methods.
        /// </summary>
        IPageModelCoreMethods ITorretecFormBuilderContext.CoreMethods { get => this.CoreMethods; set => this.CoreMethods = value; }
    }
}
