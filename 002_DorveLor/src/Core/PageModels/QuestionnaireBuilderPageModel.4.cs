using System;
using System.Collections.Generic;
using Xamarin.Forms;
using FreshMvvm;
using System.Linq;
using Torretec.Common.Helpers;
using Torretec.Common.Models;
using Torretec.Interfaces;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Torretec.Common.FormBuilder.Controls;
using Torretec.Common.FormBuilder.Models;
using Torretec.Common.FormBuilder.Interfaces;
using CYVOVAN.Core.Models.Mobile;
using Plugin.Connectivity;
using Newtonsoft.Json;
using Acr.UserDialogs;
using DorveLor.Core.Controls;
using DorveLor.Core.Navigation.Containers;
using DorveLor.Providers.Interfaces;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter;
using Rg.Plugins.Popup.Pages;
using Repository.Interfaces;

namespace DorveLor.Core.PageModels
{
    public partial class QuestionnaireBuilderPageModel : FreshBasePageModel, ITorretecFormBuilderContext, IBuilderPageModel
    {
        #region Visibility Bindings

        /// <summary>
        /// When afterSave is true, only PatientKnowledgeBase dependents are evaluated. When it is
        /// false, every dependent type except PatientKnowledgeBase is evaluated. The two passes
        /// therefore never handle the same rule.
        /// </summary>
        private void CalcVisibilityForGroups(List<TorretecControl> controls, bool afterSave = false)
        {
            // set the dependent group visibilities from dependencies
            List<(string BindingControlId, string Text, List<ControlVisibilityDependent> Dependents)> dependentControls = controls.Where(o => o.ControlVisibilityDependents != null)
                .Select(q => (q.BindingControlId, q.Text, q.ControlVisibilityDependents
                    .Where(o => (o.DependantType == DependantType.PatientKnowledgeBase && afterSave == true) ||
                                (afterSave == false && o.DependantType != DependantType.PatientKnowledgeBase)).ToList())).ToList();

            // add groups with inner controls to dependent controls
            dependentControls.AddRange(FormBuilder.Controls.Where(o => o.InnerControls != null && o.InnerControls.Any(i => i.ControlVisibilityDependents != null)).SelectMany(o => o.InnerControls)
                .Select(q => (q.BindingControlId, q.Text, q.ControlVisibilityDependents
                    .Where(o => (o.DependantType == DependantType.PatientKnowledgeBase && afterSave == true) ||
                                (afterSave == false && o.DependantType != DependantType.PatientKnowledgeBase)).ToList())).ToList());

            // Entries from the passed controls and from grouped inner controls can describe the
            // same control, so they are de-duplicated and merged by BindingControlId. Each
            // control's visibility and values are then worked out once.
            foreach (var dependentControl in dependentControls.Distinct().ToList().GroupBy(o => o.BindingControlId).Select(o => (BindingControlId: o.Key, Combined: o.ToList())).ToList())
            {
                var groupedByDependentGroup = dependentControl.Combined.SelectMany(q => q.Dependents).GroupBy(o => new { o.DependentGroup })
                    .Select(o => new { dependentControl.BindingControlId, o.Key.DependentGroup, Requirements = o.ToList() });
                bool newIsVisible = false;
                var visibilityList = new List<bool>();
                var setValueList = new List<Tuple<string, int, string, bool>>();
                // A dependent group whose requirement list is empty after the afterSave filter
                // adds nothing to either list.
                foreach (var dependents in groupedByDependentGroup.Where(o => o.Requirements.Count > 0))
                {
                    foreach (var item in dependents.Requirements.GroupBy(o => o.DependentGroup).Select(o => new { Key = o.Key, Requirements = o.ToList() }).ToList())
                    {
                        // A requirement counts for visibility only when it is a visibility check
                        // and does not set a value. Groups are combined with OR, so a single group
                        // evaluating true makes the control visible.
                        var visCheck = item.Requirements.Where(o => o.SetValue == false && o.IsVisibilityCheck == true).ToList();
                        if (visCheck.Count > 0) visibilityList.Add(FormBuilder.CalcVisibility(visCheck));

                        // PatientKnowledgeBase requirements always go through CalcSetValue, even
                        // when SetValue is false.
                        var setValList = item.Requirements.Where(o => o.SetValue == true || o.DependantType == DependantType.PatientKnowledgeBase).ToList();
                        if (setValList.Count > 0) setValueList.AddRange(FormBuilder.CalcSetValue(setValList, dependentControl.BindingControlId, afterSave));
                    }
                }

                //iterate the booleans calculating the visibility and assigning them to the control views
                if (visibilityList.Any(o => o == true)) newIsVisible = true;

                // Visibility is only touched when at least one visibility check exists. A control
                // with only set-value rules keeps its current visibility instead of being hidden.
                if (visibilityList.Count > 0)
                {
                    // Assigning only on a real change avoids raising a change notification for the
                    // same value.
                    if (ControlVisibility[dependentControl.BindingControlId] != newIsVisible)
                        ControlVisibility[dependentControl.BindingControlId] = newIsVisible;

                    // Runs after each control's update so that a group is hidden once all of its
                    // controls are hidden.
                    FormBuilder.HideGroupsIfAllControlsHidden();
                }

                // Several rules can set the same control. Entries are grouped by control and group
                // number, and a group is kept only if every entry in it reports true. The first
                // non-null value wins, first within the group and then across groups for that
                // control.
                if (setValueList.Count > 0)
                {
                    // This is one-to-many, that means findings multiple results on the same control i.e. (title, groupnum) => value, bool. 
                    // The bool was used to determine that all values are identical per control, group and value were matching.  
                    var newValues = setValueList.GroupBy(o => new { o.Item1, o.Item2 })
                        .Select(o => new { o.Key, Val = o.FirstOrDefault(q => q.Item3 != null)?.Item3, AllSame = o.All(q => q.Item4) })
                        .Where(o => o.AllSame == true)
                        .GroupBy(o => o.Key.Item1)
                        .Select(o => new { o.Key, Val = o.FirstOrDefault(q => q.Val != null)?.Val });

                    foreach (var newDependentValue in newValues)
                    {
                        // Writing to ControlValues raises PropertyChanged and can mark the control
                        // dirty.
                        ControlValues[newDependentValue.Key] = newDependentValue.Val;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns true whenever this is a questionnaire group answer, even if no control is dirty.
        /// Otherwise it returns true only when at least one control has been marked dirty.
        /// </summary>
        public bool DidDataChange()
        {
            bool changes = true;

            bool locDirtyControlCheck = DirtyControls.Count == 0;
            // if we didn't load  from a group - then we need to check false
            // and if there is no dirty control then we are exiting without checking values, 
            if (!(IsQuestionnaireGroupAnswer == true) && locDirtyControlCheck == true)
            {
                changes = false;
            }
            return changes;
        }

        // Add an event handler to detect future changes and setup an list one the data when it loads initally. 
        public void SetupControlValues()
        {
            // Snapshot of the values at load time. Collection values are copied into a new
            // ObservableCollection, so later adds and removes on the live collection do not change
            // the snapshot. The items themselves are shared.
            InitialControlValues = new Dictionary<string, object>();
            // Resetting the dirty list here means DidDataChange below reflects a fresh load.
            DirtyControls = new List<string>();
            foreach (var controlId in ControlValues)
            {
                ObservableCollection<MultiInstanceModel> tempCollectionValues = default;
                if (controlId.Value != null && (tempCollectionValues = controlId.Value as ObservableCollection<MultiInstanceModel>) != null)
                    InitialControlValues.Add(controlId.Key, new ObservableCollection<MultiInstanceModel>(tempCollectionValues.ToList()));
                else
                    InitialControlValues.Add(controlId.Key, controlId.Value);
            }
            

            // Removing the handler before adding it keeps repeated calls from attaching it twice.
            ControlValues.PropertyChanged -= this.ControlValues_PropertyChanged;

            // The handler is detached at this point, so setting IsButtonsEnabled cannot trigger
            // change tracking.
            IsButtonsEnabled = DidDataChange();

            ControlValues.PropertyChanged += this.ControlValues_PropertyChanged;
        }

        #region commands
        public ICommand CancelCommand
        {
            get
            {
                if (_cancelItem == null)
                {
                    _cancelItem = new Command(async () =>
                    {
                        // Values are mapped onto CurrentItem first, so the repository compares the
                        // latest answers. CurrentItem must be a QuestionnaireGroupAnswer, or the
                        // cast below throws.
                        await MapValues(true, true);

                        bool dirty = false;
                        foreach (var item in ((QuestionnaireGroupAnswer)CurrentItem).QuestionnaireItemPropertyItemAnswers)
                        {
                            // Stops at the first answer with new changes; one is enough to ask for
                            // confirmation.
                            if (await _repo.AnyNewChanges(item, true))
                            {
                                dirty = true;
                                break;
                            }
                        }

                        // With no changes, cancel goes straight back to the patient view without
                        // prompting.
                        bool success = true;

                        // Confirm cancellation with the user if there are changes
                        if (dirty)
                            success = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                            {
                                Title = "Unsaved changes",
                                Message = "Are you sure you want to cancel? Any unsaved changes will be lost.",
                                CancelText = "No",
                                OkText = "Yes"
                            });

                        if (success)
                        {
                            ((MainMasterPageModel)((ShellMasterDetailContainer)_shell)._menuPage.BindingContext).PatientCommand.Execute(null);
                        }
                    }, () =>
                    {
                        return true;
                    });
                }
                return _cancelItem;
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    _closeCommand = new Command(async () =>
                    {
                        // When the form is shown modally, it is popped from the modal stack.
                        // Otherwise the app navigates through the shell's menu.
                        if (CurrentPage.Navigation.ModalStack.Any())
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await CoreMethods.PopPageModel(null, true, true);
                            });
                        }
                        else
                        {
                            MasterLoading = true;

                            // Goes home when no patient is selected (null or empty Guid) or in the
                            // patient app. Otherwise it returns to the patient view.
                            if (_patientCreds.SelectedPatientId == null || _patientCreds.SelectedPatientId == Guid.Empty || _patientCreds.IsPatientApp == true)
                                ((MainMasterPageModel)((ShellMasterDetailContainer)_shell)._menuPage.BindingContext).HomeCommand.Execute(null);
                            else
                                ((MainMasterPageModel)((ShellMasterDetailContainer)_shell)._menuPage.BindingContext).PatientCommand.Execute(null);
                        }
                    }, () =>
                    {
                        return true;
                    });
                }
                return _closeCommand;
            }
        }
        #endregion

        public override async void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);

            // Passes returned data on to subscribers, with a null sender.
            OnReverseInit?.Invoke(null, new ReverseInitArgs() { ReturnedData = returnedData });
        }
        #region Implementations
        List<string> ITorretecFormBuilderContext.DirtyControls
        {
            get => hmp;
            set
            {
                // The setter raises the change notification only when the reference changes.
                // Replacing a list with an equal-by-reference list is ignored.
                if (Equals(DirtyControls, value))
                    return;

                hmp = value;
                RaisePropertyChanged("Torretec.Common.FormBuilder.Interfaces.ITorretecFormBuilderContext.DirtyControls");
            }
        }
        #endregion
    }
}
