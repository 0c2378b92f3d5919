using Acr.UserDialogs;
using FreshMvvm;
using CYVOVAN.Core.Models.Mobile;
using Torretec.Common;
using Torretec.Common.FormBuilder;
using Torretec.Common.FormBuilder.Helpers;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Torretec.Common.Formbuiler.Controls;
using Torretec.Common.Standard.Exceptions;
using Torretec.Common.Standard.Extensions;
using Torretec.Interfaces;
using DorveLor.Core.Controls;
using DorveLor.Core.Providers;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.Media.Abstractions;
using Repository;
using Repository.Enums;
using Repository.Interfaces;
using Repository.Models;
using Repository.Models.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DorveLor.Core.PageModels
{
    public partial class QuestionnaireBuilderPageModel : FreshBasePageModel, ITorretecFormBuilderContext, IBuilderPageModel
    {
        public QuestionnaireBuilderPageModel()
        {
            IsFirstLoad = true;
            QuestionnaireGroupId = new Guid("17BBF7DC-82E3-4693-9A31-C9BD584E5BDC");
        }




        private async Task CreateAndShowBanners()
        {
            var banners = await _patientCreds.GetBanners(_repo);

            // A read-only consultation adds one extra banner to those returned for the patient.
            if (this._patientCreds.ConsultationReadOnly)
            {
                banners.Add(new Banner()
                {
                    Text = "Form is readonly",
                    Icon = "\uF05A",
                    Color = (System.Drawing.Color)((Color)Application.Current.Resources["PrimaryBlue"]),
                });
            }

            // Banners is replaced on the main thread because the call above may have resumed on a
            // background thread.
            Device.BeginInvokeOnMainThread(() =>
            {

                Banners = new ObservableCollection<Banner>(banners);
            });
        }

        

        public List<object> DraftActionsheetOptions { get; private set; }

        /// <summary>
        /// Returns null for an unknown key instead of throwing.
        /// </summary>
        public object this[string key]
        {
            get
            {
                if (!this.ControlValues.ContainsKey(key))
                    return null;

                return this.ControlValues[key];
            }
        }
        public string SelectedPatientPIN
        {
            get
            {
                string pin = "";
                if (SelectedPatientIdentifiers != null)
                {
                    // Uses the first HealthCareClient identifier. If there are no identifiers, or
                    // none of that type, the result is "".
                    var hcfnum = SelectedPatientIdentifiers.Where(x => x.IdType == IdentifierTypeEnum.HealthCareClient.ToIntIdentifier()).FirstOrDefault();

                    if (hcfnum != null)
                    {
                        pin = hcfnum.PublicIdentifier;
                    }

                }
                return pin;
            }
        }
        public string SelectedPatientMedicare
        {
            get
            {
                string pin = "";
                if (SelectedPatientIdentifiers != null)
                {
                    // Unlike the PIN lookup, if several Medicare identifiers exist the last one
                    // wins.
                    foreach (var ident in SelectedPatientIdentifiers)
                    {
                        if (ident.IdType == IdentifierTypeEnum.Medicare.ToIntIdentifier())
                        {
                            pin = ident.PublicIdentifier;
                        }
                    }

                }
                return pin;
            }
        }
        private class PatienPINValidateResult
        {
            public bool PINUnique { get; set; }
        }
        
        public override async void Init(object initData)
        {
            
            await ExceptionHandler.CatchAndDisplay(async () =>
            {
                

                var questionnaireGroupIds = new List<Guid>()
                {
                    new Guid("17BBF7DC-82E3-4693-9A31-C9BD584E5BDC"),
                };

                // This only sets a flag when the shown patient is refreshed elsewhere. The reload
                // itself happens later in ReverseInit.
                MessagingCenter.Instance.Subscribe<string, Guid>("PatientSelectedMessage",
                   "RefreshPatient", async (s, patientId) =>
                   {
                       if (_patientCreds.SelectedPatientId == patientId)
                           ReloadPending = true;
                   });

                // initData may arrive in one of three shapes, and each check below is independent.
                // A shape that matches none of them leaves QuestionnaireGroupId at the default set
                // in the constructor.
                var inits = initData as Tuple<Guid, bool>;
                if (inits != null)
                {
                    QuestionnaireGroupId = inits.Item1;
                    IsPatientQuestionnaire = inits.Item2;
                }

                // Opening an existing answer also carries over its consultation, party and batch,
                // and marks the page as editing a QuestionnaireGroupAnswer.
                var ogGroup = initData as QuestionnaireGroupAnswer;
                if (ogGroup != null)
                {
                    this.QuestionnaireGroupId = ogGroup.QuestionnaireGroupId.Value;
                    this.ConsultationId = ogGroup.ConsultationId;
                    this.PartyId = ogGroup.PartyId;
                    this.CurrentItem = ogGroup;
                    this.IsQuestionnaireGroupAnswer = true;
                    this.ConsultationBatchId = ogGroup.ConsultationBatchId;
                }

                var initsInstance = initData as Tuple<Guid, double?, bool>;
                if (initsInstance != null)
                {
                    QuestionnaireGroupId = initsInstance.Item1;
                    QuestionnaireGroupAnswerInstance = initsInstance.Item2;
                    IsPatientQuestionnaire = initsInstance.Item3;
                }

                QuestionnaireGroup = await _repo.Database.GetWithChildrenAsync<QuestionnaireGroup>(QuestionnaireGroupId, true);

                // Only the first matching setting across all items is used. Any later
                // "validateUniquePIN" settings are ignored.
                var validateUniquePIN = QuestionnaireGroup.QuestionnaireItems.SelectMany(grp => grp.QuestionnaireItemPropertyItems, (grp, propertyItem) => new { grp, propertyItem }).SelectMany(a => a.propertyItem.QuestionnaireItemPropertyItemSettings.Where(o => o.Name == "validateUniquePIN"), (a, setting) => new { qipi = a.propertyItem.Id, setting.Value }).FirstOrDefault();


                    if (validateUniquePIN != null)
                    {
                        // Registered only when some property item carries a "validateUniquePIN"
                        // setting. The setting's Value becomes the alert text shown to the user,
                        // and qipi is the ControlValues key of the field being checked.
                        CustomValidations.Add("validateUniquePIN",new Func<object, Task<bool>>(async (o) =>
                        {
                            // A missing, null or empty field value counts as valid and skips both
                            // the local and the server checks.
                            if (ControlValues.ContainsKey(validateUniquePIN.qipi.ToString()) && ControlValues[validateUniquePIN.qipi.ToString()] != null && ControlValues[validateUniquePIN.qipi.ToString()].ToString() != "")
                            {
                                // The value is lowercased and trimmed before either lookup, so "
                                // AB12 " and "ab12" are treated as the same number.
                                var identifier = ControlValues[validateUniquePIN.qipi.ToString()]?.ToString().ToLower().Trim();
                                // This checks the patients already stored on the device first. A
                                // match fails validation without calling the server.
                                int countResult = await _repo.Database.Table<Patient>().Where(p => p.PublicIdentifier != null && p.PublicIdentifier.ToLower() == identifier).CountAsync();

                                if (countResult > 0)
                                {
                                    UserDialogs.Instance.Alert(validateUniquePIN.Value, "Validation Error");

                                    return false;
                                }

                                // The server check is scoped to the currently selected project
                                // through the "project" header.
                                var pinValidateRes = await _webApi.GetAsync<PatienPINValidateResult>($"api/patient/validateUniqueIdentifier/{identifier}", "", false, false, new Dictionary<string, string>() { { "project", App.SelectedProjectId.ToString() } }, null);
                                // If the request itself does not succeed, the result is ignored
                                // and the validation passes. Only a successful reply with
                                // PINUnique false blocks the number.
                                if (pinValidateRes.Success)
                                {
                                    if (!pinValidateRes.Data.PINUnique)
                                    {
                                        UserDialogs.Instance.Alert(validateUniquePIN.Value, "Validation Error");

                                        return false;
                                    }
                                }




                            }

                            return true;
                        }));
                    }
                


                try
                {
                    // The catch below reports load failures to AppCenter with the group and
                    // project ids, then rethrows so CatchAndDisplay can still show the error.
                    TorretecControls = await QuestionnaireGroup.GetControls(_repo, _cred.UserId, new List<TorretecControl>(), App.SelectedProjectId, FormBuilder, _patientCreds, App.UserPermissionWithRights);


                    if (this.TorretecControls.Any(o => o.ControlType == TorretecControlType.AppointmentSearch))
                    {
                        // Each AppointmentSearch control is given a booking control, and its value
                        // is stored as a PrescriptionRequest.
                        foreach (var booking in this.TorretecControls.Where(o => o.ControlType == TorretecControlType.AppointmentSearch))
                        {
                            booking.CustomControl = new DynamicBookingControl(booking, this, this._patientCreds, this._repo, this._webApi);
                            booking.ValueType = TorretecValueType.PrescriptionRequest;
                        }
                    }

                    // Emergency buttons are added only when the project defines an emergency
                    // number. Every Button control then gets one as an inner control.
                    if (!string.IsNullOrEmpty(ProjectSpecificSettings.EmergencyNumber))
                    {
                        var emergencyControls = TorretecControls.Where(o => o.ControlType == TorretecControlType.Button);
                        foreach (var control in emergencyControls)
                        {
                            control.InnerControls.Add(
                                new TorretecControl()
                                {

                                    CustomControl = new SOSButton() { ImgSource = "emergency", HeightRequest = 80, Command = new Command(() =>
                                    {
                                        // Each context function is called only if it has been
                                        // registered. Either one, both or neither may run.
                                        if (ContextFunctions.ContainsKey("EmergencyButton"))
                                            this.ContextFunctions["EmergencyButton"](null);
                                        if (ContextFunctions.ContainsKey("CompleteConsultationBackground"))
                                            this.ContextFunctions["CompleteConsultationBackground"](null);
                                    })},
                                    ControlVisibilityDependents = new List<ControlVisibilityDependent>()

                                }
                                );
                        }
                    }

                    this.PageTitle = this.QuestionnaireGroup.Name;

                    // The flag is set before the event is raised, so handlers already see the
                    // controls as loaded.
                    this.IsControlsLoaded = true;
                    ControlsLoaded?.Invoke(this, new ControlsLoadedArgs());
                }
                catch (System.Exception e)
                {
                    Dictionary<string, string> properties = new Dictionary<string, string>();
                    properties.Add("QuestionnaireGroupId", this.QuestionnaireGroup?.Id.ToString());
                    properties.Add("ProjectId", App.SelectedProjectId.ToString());
                    Crashes.TrackError(e,properties);
                    throw;
                }
            });
        }

        public class QuestionnaireBuilderInitState
        {
            public QuestionnaireBuilderPageModel PageModel { get; set; }
        }

        public override void ReverseInit(object value)
        {
            var state = value as QuestionnaireBuilderInitState;
            if (state != null)
            {
                // ReloadPending is read from the page model passed back in the state, and is
                // cleared on that model after the reload starts.
                if (state.PageModel.ReloadPending)
                {
                    // Init is async void, so this call does not wait for loading to finish before
                    // the flag is cleared.
                    this.Init(QuestionnaireGroupId);
                    state.PageModel.ReloadPending = false;
                    state.PageModel.CommitPage();
                }
            }
        }
        
        /// <summary>
        /// Recursively adds the parent groups that the items link to. A cycle of links would keep
        /// recursing, and a group reached twice is added again.
        /// </summary>
        async Task<List<QuestionnaireGroup>> GetLinkedParentQuestionnaireGroups(List<Guid> ids)
        {
            var questionnaireGroups = await this._repo.GetActiveQuestionnaireGroupsAsync(ids);

            var linkedIds = questionnaireGroups.SelectMany(o => o.QuestionnaireItems).Where(o => o.LinkedParentQuestionnaireGroupId != null)
                .Select(o => o.LinkedParentQuestionnaireGroupId).ToList();

            if (linkedIds.Count > 0)
            {
                questionnaireGroups.AddRange(await this.GetLinkedParentQuestionnaireGroups(linkedIds));
            }

            return questionnaireGroups;
        }
    }
}
