using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using FreshMvvm;
using Xamarin.Forms;
using Model = CYVOVAN.Core.Models.Mobile;

#if ANDROID
using Plugin.LocalNotifications;
#endif
using Acr.UserDialogs;
using System.Windows.Input;
using System.ComponentModel;
using Torretec.Interfaces;
using Torretec.Common.FormBuilder;
using Torretec.Common.FormBuilder.Models;
using Torretec.Common.FormBuilder.Interfaces;
using DorveLor.Providers.Interfaces;
using Torretec.Common.Formbuiler.CustomControls.Material;
using Xamarin.Essentials;
using System.Diagnostics.CodeAnalysis;

namespace DorveLor.Core.PageModels
{
    [SuppressMessage("Catalog", "CA2007:Consider calling ConfigureAwait on the awaited task")]
    public class ConsultationVitalsPageModel : FreshBasePageModel, ITorretecFormBuilderContext
    {
        private IShellMasterDetailContainer _shell;
        private IRepoService<SQLite.SQLiteAsyncConnection> _repo;
        private IWebApiComms _webApi;
        private ICredentialService _cred;
        private ISelectedUser _patientCreds;
        public Guid ConsultationId;

        #region ITorretecFormBuilderContext interface

        private bool _IsControlsLoaded;
        public bool IsControlsLoaded
        {
            get => _IsControlsLoaded;
            set
            {
                if (_IsControlsLoaded == value) return;
                _IsControlsLoaded = value;
                RaisePropertyChanged("IsControlsLoaded");
            }
        }

        public event EventHandler ControlsLoaded;
        public event EventHandler<Torretec.Common.Models.ReverseInitArgs> OnReverseInit;

        private Guid? _CurrentModalControlId;
        public Guid? CurrentModalControlId
        {
            get => _CurrentModalControlId;
            set
            {
                if (CurrentModalControlId == value)
                    return;
                _CurrentModalControlId = value;
                RaisePropertyChanged("CurrentModalControlId");
            }
        }


        private ObservableDictionary<string, object> _ControlValues;
        public ObservableDictionary<string, object> ControlValues
        {
            get => _ControlValues;
            set
            {
                if (Equals(ControlValues, value))
                    return;
                _ControlValues = value;
                RaisePropertyChanged("ControlValues");
            }
        }

        private Dictionary<string, object> _InitialControlValues;
        public Dictionary<string, object> InitialControlValues
        {
            get => _InitialControlValues;
            set
            {
                if (Equals(InitialControlValues, value))
                    return;
                _InitialControlValues = value;
                RaisePropertyChanged("InitialControlValues");
            }
        }

        private ObservableDictionary<string, bool> _ControlVisibility;
        public ObservableDictionary<string, bool> ControlVisibility
        {
            get => _ControlVisibility;
            set
            {
                if (Equals(ControlVisibility, value))
                    return;
                _ControlVisibility = value;
                RaisePropertyChanged("ControlVisibility");
            }
        }

        private ObservableDictionary<string, string> _ControlValidationMessages;
        public ObservableDictionary<string, string> ControlValidationMessages
        {
            get => _ControlValidationMessages;
            set
            {
                if (Equals(ControlValidationMessages, value))
                    return;
                _ControlValidationMessages = value;
                RaisePropertyChanged("ControlValidationMessages");
            }
        }

        private FormBuilder _FormBuilder;
        public FormBuilder FormBuilder
        {
            get => _FormBuilder;
            set
            {
                if (Equals(_FormBuilder, value))
                    return;
                _FormBuilder = value;
                RaisePropertyChanged("FormBuilder");
            }
        }

        public List<TorretecControl> TorretecControls;

        /* Here is where you can manage your validation dictionary.
         * 
         * You want the dictionary to be a Control ID (Guid) as the key, and the Func<bool> as the value.  
         * If there is a custom validation, then in here you would add the Key (the guid as a string) and 
         * the value you want executed to return true/false for the control you with to validate.
         */
        public Dictionary<string, Func<object, Task<bool>>> CustomValidations { get; set; }


        #endregion

        public ConsultationVitalsPageModel(IShellMasterDetailContainer shell, IRepoService<SQLite.SQLiteAsyncConnection> repo,
            IWebApiComms webApi, ICredentialService cred, ISelectedUser patientCreds)
        {
            _shell = shell;
            _repo = repo;
            _webApi = webApi;
            _cred = cred;
            _patientCreds = patientCreds;
        }

        #region Controls


        /*
         * The consultation ID is passed in as the init data, and the existing vitals for that
         * consultation are loaded.
         * 
         * A control is then built for each of the vitals, and the weight and height entries are
         * hooked up to calculate the BMI.
         */
        public override async void Init(object initData)
        {
            base.Init(initData);

            Guid consultationId;

            if (initData is Guid)
            {
                consultationId = (Guid)initData;

                ConsultationId = consultationId;

                var currentItem = await _repo.Database.Table<Model.ConsultationVital>().Where(o => o.ConsultationId == consultationId).ToListAsync();
                if (currentItem.Count == 0) CurrentItem = new List<Model.ConsultationVital>();
                else CurrentItem = currentItem;
            }


            //Get the list of vitals
            var vitals = await _repo.Database.Table<Model.Vital>().OrderBy(o => o.Sequence).ToListAsync();

            //Build out your controls list for each of your properties
            var matControls = vitals.Select(item => new TorretecControl
            {
                ControlId = item.Id,
                ControlType = TorretecControlType.ValidatedInputControl,
                Text = item.Name + (String.IsNullOrEmpty(item.UnitOfMeasure) ? "" : " (" + item.UnitOfMeasure + ")"),
                DefaultValue = item.DefaultValue,
                ValueType = TorretecValueType.Decimal
            }).ToList();

            foreach (var control in matControls)
            {
                if (control.DefaultValue?.ToString() == "0")
                {
                    control.DefaultValue = null;
                }
            }

            TorretecControls = matControls;

            PageTitle = "Consultation Vitals";

            IsControlsLoaded = true;

            /*
             * Raise the loaded event, this will fire the initial loading of the controls onto the screen
             */
            ControlsLoaded?.Invoke(this, new EventArgs());

            //Recalculate the BMI whenever the weight or height is typed in
            weightControl = matControls.FirstOrDefault(c => c.ControlId == weightControlId);
            if (weightControl != null)
            {
                var view = FormBuilder.ViewControls[weightControl.BindingControlId];
                if (view != null)
                {
                    try
                    {
                        var entry = ((MaterialEntry)view).txtEntryControl;
                        entry.TextChanged += CalculateBMI;
                    }
                    catch
                    {
                    }
                }
            }

            heightControl = matControls.FirstOrDefault(c => c.ControlId == heightControlId);
            if (heightControl != null)
            {
                var view = FormBuilder.ViewControls[heightControl.BindingControlId];
                if (view != null)
                {
                    try
                    {
                        var entry = ((MaterialEntry)view).txtEntryControl;
                        entry.TextChanged += CalculateBMI;
                    }
                    catch
                    {
                    }
                }
            }
        }

        #endregion

        #region Page Members
        private string _PageTitle;

        public string PageTitle
        {
            get => _PageTitle;
            set
            {
                if (string.Equals(_PageTitle, value, StringComparison.Ordinal))
                    return;
                _PageTitle = value;
                RaisePropertyChanged("PageTitle");
            }
        }

        bool _isButtonsEnabled = false;

        public bool IsButtonsEnabled
        {
            get => _isButtonsEnabled;
            set
            {
                if (_isButtonsEnabled == value)
                    return;
                _isButtonsEnabled = value;
                RaisePropertyChanged("AddNewItemCommand");
                RaiseButtonStateChanged();
                RaisePropertyChanged("IsButtonsEnabled");
            }
        }

        private object _CurrentItem;
        public object CurrentItem
        {
            get => _CurrentItem;
            set
            {
                if (Equals(_CurrentItem, value))
                    return;
                _CurrentItem = value;
                RaisePropertyChanged("CurrentItem");
            }
        }

        #endregion

        #region Commands
        ICommand _newItem;
        public ICommand AddNewItemCommand
        {
            get
            {
                if (_newItem == null)
                    _newItem = new Command(async () =>
                    {
                        MapValues(true);
                        foreach (Model.ConsultationVital item in (List<Model.ConsultationVital>)CurrentItem)
                        {
                            await _repo.InsertOrUpdate(item);
                        }

                        await CoreMethods.PopPageModel(CurrentItem, false, true);
                    }, () =>
                    {
                        return IsButtonsEnabled;
                    });
                return _newItem;
            }
        }

        ICommand _cancelItem;

        public ICommand CancelCommand
        {
            get
            {
                if (_cancelItem == null)
                    _cancelItem = new Command(async () =>
                    {
                        MapValues(true);

                        bool dirty = false;

                        foreach (Model.ConsultationVital item in (List<Model.ConsultationVital>)CurrentItem)
                        {
                            if (await _repo.AnyNewChanges(item, true))
                            {
                                dirty = true;
                                break;
                            }
                        }

                        if (!DidDataChange())
                        {
                            dirty = false;
                        }

                        bool success = true;
                        if (dirty)
                        {
                            success = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                            {
                                Title = "Unsaved changes",
                                Message = "Are you sure you want to cancel? Any unsaved changes will be lost",
                                CancelText = "No",
                                OkText = "Yes"
                            });
                        }

                        if (success)
                        {
                            await CoreMethods.PopPageModel(null, false, true);
                        }

                    }, () =>
                    {
                        return true;
                    });

                return _cancelItem;
            }
        }
        #endregion

        #region Form Builder Specific

        List<string> ITorretecFormBuilderContext.DirtyControls { get; set; }
        public Dictionary<string, Func<object, Task<bool>>> ContextFunctions { get; set; }

        IPageModelCoreMethods ITorretecFormBuilderContext.CoreMethods
        {
            get => base.CoreMethods;
            set => base.CoreMethods = value;
        }

        bool _ReloadPending;
        public bool ReloadPending
        {
            get => _ReloadPending;
            set
            {
                if (_ReloadPending == value)
                    return;
                _ReloadPending = value;
                RaisePropertyChanged("ReloadPending");
            }
        }

        public void MapValues(bool setValues = false)
        {
            var dictCurrentItem = ((List<Model.ConsultationVital>)CurrentItem).ToDictionary(o => o.VitalId, i => i);
            var controlsDictionary = FormBuilder.Controls.ToDictionary(o => o.ControlId, i => i);
            foreach (var item in ControlValues.ToList())
            {
                var controlId = new Guid(item.Key);
                Model.ConsultationVital vital;
                if (dictCurrentItem.ContainsKey(controlId))
                    vital = dictCurrentItem[controlId];
                else
                {
                    vital = new Model.ConsultationVital
                    {
                        Id = Guid.NewGuid(),
                        VitalId = controlId,
                        ConsultationId = ConsultationId,
                        DateStamp = DateTime.Now,
                        ChangedBy = _cred.UserId
                    };
                    ((List<Model.ConsultationVital>)CurrentItem).Add(vital);
                }

                if (setValues)
                    SetValue(vital, controlsDictionary[controlId], item.Value);
                else GetValue(vital, controlsDictionary[controlId]);
            }
        }


        private void GetValue(Model.ConsultationVital vital, TorretecControl control)
        {
            object value = null;
            switch (control.ValueType)
            {
                case TorretecValueType.Decimal:
                    value = vital.Value;
                    break;
            }

            if (value != null)
                ControlValues[control.ControlId.ToString()] = value;
        }

        private void SetValue(Model.ConsultationVital vital, TorretecControl control, object value)
        {
            switch (control.ValueType)
            {
                case TorretecValueType.Decimal:
                    {
                        if (value != null && decimal.TryParse(value.ToString(), out decimal valueAsDecimal)) vital.Value = valueAsDecimal;
                        else vital.Value = null;
                        break;
                    }
            }

        }


        private bool IsPersonMedicalHistoryItem = false;

        /*
         * Here are the key points to determining if there have been changes to the form
         */
        private bool DidDataChange()
        {
            var didChange = true;

            var dirtycontrols = DirtyControls.Count == 0;

            //Any time we aren't coming from the View, and we have nothing in the dirty controls, we didn't have any changes
            if (IsPersonMedicalHistoryItem == false && dirtycontrols == true)
            {
                didChange = false;
            }

            return didChange;
        }

        private List<string> DirtyControls = new List<string>();

        /*
         * Setup control values is here to setup the initial values.  We will copy the values into the
         * InitialControlValues dictionary, so that we have a copy of the initial set.
         * 
         * We also will hookup the property changed event for the controlvalues dictionary.
         */
        public void SetupControlValues()
        {
            InitialControlValues = new Dictionary<string, object>();
            DirtyControls = new List<string>();

            foreach (var pair in ControlValues) InitialControlValues.Add(pair.Key, pair.Value);

            ControlValues.PropertyChanged -= ControlValues_PropertyChanged;

            IsButtonsEnabled = DidDataChange();

            ControlValues.PropertyChanged += ControlValues_PropertyChanged;
        }

        /*
         * This event is what handles all of the events from control values, and based on them
         * decides whether the data is dirty.
         */
        private void ControlValues_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var key = e.PropertyName.Substring(0, e.PropertyName.Length - 1).Replace("Item[", "");

            //Check to see if these are different
            var currentValue = ControlValues[key];
            bool? changed = !(currentValue == null ? null : currentValue.ToString()?.Equals(InitialControlValues[key]?.ToString()));
            if (changed == true)
            {
                DirtyControls.Add(key);
            }
            else if (DirtyControls.FirstOrDefault(o => o == key) != null)
            {
                var removed = DirtyControls.Where(o => o == key).ToList();
                foreach (var item in removed)
                    DirtyControls.Remove(item);
            }

            //Call this on the main thread because we are doing UI things here.  
            Device.BeginInvokeOnMainThread(() =>
            {
                IsButtonsEnabled = DidDataChange();
            });
        }

        /*
         * Any time we change values, the state of the form buttons might change.  This is where we centralize the call
         * 
         * Note that we need a ChangeCanExecute on each of the commands, or they don't fire.
         */
        private void RaiseButtonStateChanged()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ((Command)CancelCommand).ChangeCanExecute();
                ((Command)AddNewItemCommand).ChangeCanExecute();
            });
        }


        private Guid weightControlId = Guid.Parse("2A06A622-3E48-473E-852A-9B6BED11EE0D");
        private Guid heightControlId = Guid.Parse("D1BA0F31-DF09-4A03-A042-6BF786727B21");
        private Guid bmiControlId = Guid.Parse("D8ED5DA7-61B3-4435-8788-547E604D6E5E");

        private TorretecControl weightControl = null;
        private TorretecControl heightControl = null;

        private void CalculateBMI(object sender, TextChangedEventArgs e)
        {
            try
            {
                var w = decimal.Parse(ControlValues[weightControlId.ToString()].ToString());
                var h = decimal.Parse(ControlValues[heightControlId.ToString()].ToString());

                if (w > 0M && h > 0M)
                {
                    ControlValues[bmiControlId.ToString()] = CalculateBMI(h, w);
                }
            }
            catch
            {
                ControlValues[bmiControlId.ToString()] = "";
            }
        }

        public decimal CalculateBMI(decimal heightInCm, decimal weight)
        {
            var heightInMetres = heightInCm / 100;

            var bmi = weight / (decimal)Math.Pow((double)heightInMetres, 2);

            return Math.Round(bmi, 2);
        }

        #endregion
    }
}
