using FreshMvvm;
using DorveLor.Core.Interfaces;
using DorveLor.Core.Pages;
using DorveLor.Models.Common.Enum;
using DorveLor.Models.Mobile.Product;
using DorveLor.Providers.Interfaces;
using CYVOVAN.Core.Models.Mobile;
using CYVOVAN.Core.Models.Mobile.Business;
using Torretec.Common.FormBuilder;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Torretec.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Repository.Interfaces;
using SkiaSharp;
using SMBLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.QrCode; 
using Device = Xamarin.Forms.Device;

namespace DorveLor.Core.PageModels
{
    public partial class QuestionnaireBuilderPageModel
    {
        public void InitializeContextFunctions()
        {
            ContextFunctions.Add("GenerateTBExcel", GenerateTBExcel);
            ContextFunctions.Add("UpdateWorkflowToNextAvailable", async (o) =>
            {
                try
                {
                    var repo = DependencyService.Get<IRepoService<SQLite.SQLiteAsyncConnection>>(Xamarin.Forms.DependencyFetchTarget.NewInstance);
                    var creds = DependencyService.Get<ICredentialService>();
                    var items = await repo.Database.Table<WorkflowWorkflowNode>().Where(o => o.WorkflowId == creds.SelectedConsultation.WorkflowId).OrderBy(o => o.OrderNumber).ToListAsync();

                    foreach (var item in items)
                    {
                        var cons = await repo.Database.GetAsync<TheConsultation>(creds.SelectedConsultation.Id);

                        if (cons != null)
                        {
                            var con = cons.TheConsultationWorkflows?.Where(o => o.WorkflowWorkflowNodeId == item.Id).FirstOrDefault();

                            var workflowItem = await QuestionnaireGroupAnswer.GetWorkflowItem(repo, item, "WorkflowWorkflowNodeId");

                            if (workflowItem != null)
                            {
                                //Check if the item is accessible
                                if (WorkflowWorkflowNode.IsWorkflowWorkflowNodeAccessible(workflowItem))
                                {
                                    if (con == null)
                                    {
                                        var p = await repo.Database.GetAsync<Models.Mobile.Patient>(creds.SelectedPatientId);
                                        var ch = new TheConsultationWorkflow();
                                        ch.WorkflowWorkflowNodeId = item.Id;
                                        ch.StatusId = WorkflowStatus.CheckedIn;
                                        ch.ChildPatientMedicalProfessionalId = creds.SelectedUserId;
                                        ch.ChildPatientMedicalProfessionalType = Models.Common.Enum.PatientMedicalProfessionalType.Other;
                                        ch.ChildPatientId = p?.Id;

                                        if (cons.TheConsultationWorkflows == null)
                                            cons.TheConsultationWorkflows = new System.Collections.Generic.List<TheConsultationWorkflow>() { ch };
                                        else
                                            cons.TheConsultationWorkflows.Add(ch);

                                        await cons.SaveAsync(repo);
                                    }
                                    else
                                    {
                                        //We need to update it
                                        con.StatusId = WorkflowStatus.CheckedIn;
                                        con.ChildPatientMedicalProfessionalId = creds.SelectedUserId;
                                        con.ChildPatientMedicalProfessionalType = Models.Common.Enum.PatientMedicalProfessionalType.Other;

                                        await con.SaveAsync(repo);
                                    }
                                }
                            }
                        }
                    }
                    return true;
                }
                catch { return true; }

            });

            ContextFunctions.Add("OpenNextQuestionnaire", async (o) =>
            {
                return true;
            });

            ContextFunctions.Add("UpdateWorkflow", async (o) =>
            {
                return true;
            });

            ContextFunctions.Add("EmergencyButton", async (o) =>
            {
                var runTask = Task.Factory.StartNew(async () =>
                {
                    try
                    {
                        //Now we need to notify the doctors
                        var t = await CyvovanInitializer.RequestEmergency(true);

                        if (t != null)
                        {
                            CyvovanInitializer.DeletedOldNotifications();

                            await Task.Factory.StartNew(() =>
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    var btnCircle = Xamarin.Forms.DependencyService.Get<ButtonCircle.FormsPlugin.Abstractions.IButtonCirclePlugin>();

                                    if (btnCircle != null)
                                    {
                                        await NavigationService.PushModal<ButtonCircle.FormsPlugin.Abstractions.CircleButtonPage>(btnCircle.AddButton("beatingheart.json", "Emergency medical staff have been contacted", (obj) =>
                                        {
                                            Device.BeginInvokeOnMainThread(async () =>
                                            {
                                                await General.General.ShowCYVOVANMessageDialog(new CYVOVANMessageDialog().SetMessage("Medical professionals have been contact and will be in contact with you shortly to prepare the theatre.").SetTwoOptionAlert().SetOption1Button("Ok", null, Xamarin.Forms.Color.FromHex("#44A147"), Xamarin.Forms.Color.FromHex("#FFFFFF")).SetOption2Button("Call Emergency (112)", async (obj) =>
                                                {
                                                    try
                                                    {
                                                        PhoneDialer.Open("112");
                                                    }
                                                    catch { }
                                                }, Xamarin.Forms.Color.Black, Xamarin.Forms.Color.White), async () =>
                                                    {
                                                        PhoneDialer.Open("112");
                                                    });
                                            });
                                        }));
                                    }
                                    else
                                    {
                                        await General.General.ShowCYVOVANMessageDialog(new CYVOVANMessageDialog().SetMessage("Medical professionals have been contact and will be in contact with you shortly to prepare the theatre.").SetTwoOptionAlert().SetOption1Button("Ok", null, Xamarin.Forms.Color.FromHex("#44A147"), Xamarin.Forms.Color.FromHex("#FFFFFF")).SetOption2Button("Call Emergency (112)", async (obj) =>
                                        {
                                            try
                                            {
                                                PhoneDialer.Open("112");
                                            }
                                            catch { }
                                        }, Xamarin.Forms.Color.Black, Xamarin.Forms.Color.White), async () =>
                                            {
                                                PhoneDialer.Open("112");
                                            });
                                    }
                                });
                            });
                        }
                        else
                        {
                            CyvovanInitializer.DeletedOldNotifications();

                            await Task.Factory.StartNew(() =>
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    var btnCircle = Xamarin.Forms.DependencyService.Get<ButtonCircle.FormsPlugin.Abstractions.IButtonCirclePlugin>();
                                    if (btnCircle != null)
                                    {
                                        await NavigationService.PushModal<ButtonCircle.FormsPlugin.Abstractions.CircleButtonPage>(btnCircle.AddButton("beatingheart.json", "Emergency medical staff have been contacted", (obj) =>
                                        {
                                            Device.BeginInvokeOnMainThread(async () =>
                                            {
                                                await General.General.ShowCYVOVANMessageDialog(new CYVOVANMessageDialog().SetMessage("Medical professionals have been contacted and will be in contact with you shortly to prepare the theatre.").SetTwoOptionAlert().SetOption1Button("Ok", null, Xamarin.Forms.Color.FromHex("#44A147"), Xamarin.Forms.Color.FromHex("#FFFFFF")).SetOption2Button("Call Emergency (112)", async (obj) =>
                                                {
                                                    try
                                                    {
                                                        PhoneDialer.Open("112");
                                                    }
                                                    catch { }
                                                }, Xamarin.Forms.Color.Black, Xamarin.Forms.Color.White), async () =>
                                                    {
                                                        PhoneDialer.Open("112");
                                                    });
                                            });
                                        }));
                                    }
                                    else
                                    {
                                        await General.General.ShowCYVOVANMessageDialog(new CYVOVANMessageDialog().SetMessage("Medical professionals have been contacted and will be in contact with you shortly to prepare the theatre.").SetTwoOptionAlert().SetOption1Button("Ok", null, Xamarin.Forms.Color.FromHex("#44A147"), Xamarin.Forms.Color.FromHex("#FFFFFF")).SetOption2Button("Call Emergency (112)", async (obj) =>
                                        {
                                            try
                                            {
                                                PhoneDialer.Open("112");
                                            }
                                            catch { }
                                        }, Xamarin.Forms.Color.Black, Xamarin.Forms.Color.White), async () =>
                                            {
                                                PhoneDialer.Open("112");
                                            });
                                    }
                                });
                            });
                        }
                    }
                    catch
                    {
                    }
                });

                return true;
            });

            Task CompleteConsultationTaskAsync(bool pushToHomePage)
            {
                var runTask = Task.Factory.StartNew(async () =>
                {
                    IsBusy = true;

                    #region SPApp Review integration
                    try
                    {
                        //Do not wait for the task to complete
                        var c1 = Task.Factory.StartNew(async () =>
                        {
                            List<QuestionnaireItemPropertyItemAnswer> items = new List<QuestionnaireItemPropertyItemAnswer>();

                            try
                            {
                                // A failed login is tried once more.
                                var loggedin = CYVOVAN.Core.Models.Mobile.Patient.SpApp_Login();
                                if (!loggedin)
                                    loggedin = CYVOVAN.Core.Models.Mobile.Patient.SpApp_Login();

                                if (loggedin)
                                {
                                    var repo = DependencyService.Get<IRepoService<SQLite.SQLiteAsyncConnection>>(Xamarin.Forms.DependencyFetchTarget.NewInstance);
                                    var groups = await repo.Database.GetAllWithChildrenAsync<QuestionnaireGroupAnswer>(o => o.ConsultationId == _patientCreds.SelectedConsultation.Id, recursive: true);
                                    //Get the outgoing review...

                                    GetQuestionnaireGroupAnswerChildrenRecursive(groups, out items);

                                    var i = items.Where(o => o.Item != null ? o.Item.Name == "SPAPP_AUTO_PUBLISH" : false).FirstOrDefault();

                                    if (i != null)
                                    {
                                        if (i.BitValue.HasValue)
                                        {
                                            if (i.BitValue.Value)
                                            {
                                                //Auto publish the review...
                                                var i2 = items.Where(o => o.Item != null ? o.Item.Name == "SPAPP_OUTGOING_REVIEW" : false).FirstOrDefault();

                                                if (i2 != null)
                                                {
                                                    if (!string.IsNullOrWhiteSpace(i2.StringValue))
                                                    {
                                                        //Save the review to Spapp
                                                        var r = new CYVOVAN.Core.Models.Mobile.DocServiceReview();
                                                        r.ReviewText = i2.StringValue;
                                                        r.Rating = 1;//1unsatisfied, 2neutral, 3satisified, 4very satisfied

                                                        var settings = await repo.GetSettings();

#if DEBUG
                                                        r.ServiceId = "YOUR_SPAPP_SERVICE_ID";
#else
                                                        r.ServiceId = settings.SPAppServiceId; 
#endif

                                                        var resp = await CYVOVAN.Core.Models.Mobile.Patient.SpApp_PublishReview(_patientCreds.SelectedPatient.Email, _patientCreds.SelectedPatient.Firstname + " " + _patientCreds.SelectedPatient.Lastname, r, _patientCreds.SelectedPatient.Cellphone);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch
                            {

                            }

                            var i3 = items.Where(o => o.Item != null ? o.Item.Name == "SPAPP_REMINDER_TIME" : false).FirstOrDefault();

                            if (i3 != null)
                            {
                                if (i3.IntegerValue != null)
                                {
                                    CYVOVAN.Core.Models.Mobile.Patient.SpapReminderHours = (int)i3.IntegerValue;
                                }

                                var i4 = items.Where(o => o.Item != null ? o.Item.Name == "SPAPP_REMINDER_ITEMS" : false).FirstOrDefault();

                                if (i4 != null && i4.Value is List<Guid>)
                                {
                                    CYVOVAN.Core.Models.Mobile.Patient.SpapReminderItemPropertyItemIds = i4.Value as List<Guid>;
                                }
                            }
                        });
                    }
                    catch
                    {
                        //Just continue
                    }
                    #endregion

                    try
                    {
                        var repo = DependencyService.Get<IRepoService<SQLite.SQLiteAsyncConnection>>(Xamarin.Forms.DependencyFetchTarget.NewInstance);
                        var creds = DependencyService.Get<ICredentialService>();

                        creds.SelectedConsultation.StatusId = (int)WorkflowStatus.Completed;
                        creds.SelectedConsultation.CompletionDateTime = DateTime.Now;

                        if (creds.SelectedConsultation.ConsultationWorkflows != null)
                        {
                            foreach (var c in creds.SelectedConsultation.ConsultationWorkflows)
                            {
                                if (c.WorkflowNode != null)
                                {
                                    if (c.WorkflowNode.NodeType == Models.Mobile.Business.Enums.WorkflowNodeType.Normal)
                                    {
                                        if (c.StatusId != WorkflowStatus.Completed && c.StatusId != WorkflowStatus.Declined && c.StatusId != WorkflowStatus.Cancelled)
                                        {
                                            c.StatusId = WorkflowStatus.ActionRequired;

                                            if (c.WorkflowItem != null)
                                                await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => CyvovanInitializer.CreateNotification($"{c.WorkflowItem.Name} was outstanding", "No action required.."));
                                            else
                                                await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => CyvovanInitializer.CreateNotification($"{c.WorkflowNode.Name} was outstanding", "No action required.."));
                                        }
                                    }
                                }
                            }
                        }

                        await creds.SelectedConsultation.SaveAsync(repo);

                        CyvovanInitializer.DeletedOldNotifications();

                        if (pushToHomePage)
                        {
                            await Xamarin.Forms.Device.InvokeOnMainThreadAsync(async () =>
                            {
                                await NavigationService.PopToRootAsync();
                            });
                        }

                        Preferences.Remove("CurrentConsultationId");

                        Preferences.Clear();
                        var items = new List<AppPreference>(await repo.GetAll<AppPreference>());
                        await repo.DeleteAll<AppPreference>();
                    }
                    catch
                    {
                    }

                    IsBusy = false;


                });

                return runTask.Unwrap();
            }

            ContextFunctions.Add("CompleteConsultation", async (o) => 
            {
                //this gets called from flutter app...
                CompleteConsultationTask(o == null);

                return true;
            });

            ContextFunctions.Add("CompleteConsultationBackground", async (o) => { 
                CompleteConsultationTask(o == null);
                return true;
            });


            ContextFunctions.Add("RequestVirtualConsultation", async (o) =>
            {
                Task<bool> worker()
                {
                    var runTask = Task.Factory.StartNew(async () =>
                    {
                        try
                        {
                            var repo = DependencyService.Get<IRepoService<SQLite.SQLiteAsyncConnection>>(Xamarin.Forms.DependencyFetchTarget.NewInstance);
                            var creds = DependencyService.Get<ICredentialService>();

                            creds.SelectedConsultation.StatusId = (int)WorkflowStatus.Completed;
                            creds.SelectedConsultation.CompletionDateTime = DateTime.Now;

                            await creds.SelectedConsultation.SaveAsync(repo);

                            creds.SimulationMode = Models.Common.Enum.ClinicSimulationMode.None;

                            //Now we need to notify someone of a virtual consultation request..   
                            try
                            {
                                var member = creds.SelectedConsultation.GroupProfessionalName.Replace("Dr", "").Replace("Ms", "").Replace("Mr", "").Trim();

                                if (string.IsNullOrEmpty(member))
                                    member = "5d00f078-3c7f-40cd-84f9-381a1b135386";

                                var p = await repo.Database.Table<Patient>().Where(o => o.Firstname.ToLower().Contains(member.ToLower()) || o.Lastname.ToLower().Contains(member.ToLower())).FirstOrDefaultAsync();

                                await CyvovanInitializer.MakeDoctorAvailable(p.Id);
                            }
                            catch
                            {
                                await CyvovanInitializer.MakeDoctorAvailable();
                            }

                            return await Device.InvokeOnMainThreadAsync(async () =>
                            {
                                try
                                {
                                    await NavigationService.PushModal<VirtualConsultationRequest>();
                                    return true;
                                }
                                catch { return false; }
                            });
                        }
                        catch { return false; }
                    });
                    return runTask.Unwrap();
                }

                General.General.ShowCYVOVANMessageDialog(new CYVOVANMessageDialog().SetTitle("Done").SetMessage("Contacting medical staff..").SetOption1Button("OK", async (o) => { await Task.Delay(4000); return true; }), async () => await Task.Delay(4000));
                
                var t = await worker();

                if (t)
                {
                    
                } else
                {
                    General.General.ShowCYVOVANMessageDialog(new CYVOVANMessageDialog().SetTitle("Oops").SetMessage("We could not connect you with a doctor at this moment. Please call reception and they will assist you."));
                }

                return true;
            });

            ContextFunctions.Add("CloseConsultation", async (o) =>
            {
                async Task<bool> worker2()
                {
                    try
                    {
                        if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Colse?", "This will close consultation without finishing pending workflows.", "Ok", "Cancel"))
                        {
                            IsBusy = true;

                            var repo = DependencyService.Get<IRepoService<SQLite.SQLiteAsyncConnection>>(Xamarin.Forms.DependencyFetchTarget.NewInstance);
                            var creds = DependencyService.Get<ICredentialService>();

                            if (!Preferences.ContainsKey("CurrentConsultationId"))
                            {
                                //We need to update the ohters
                                var items = new List<AppPreference>(await repo.GetAll<AppPreference>());
                                items.Add(new AppPreference() { Name = "CurrentConsultationId", Value = creds.SelectedConsultation.Id.ToString() });
                                await repo.Save(items);
                            }

                            creds.SimulationMode = Models.Common.Enum.ClinicSimulationMode.None;

                            await repo.DeleteConsultation(creds.SelectedConsultation);
                            //Here we just destroy the current creds and go home...
                            creds.SelectedConsultation = null;
                            creds.SelectedPatient = null;
                            creds.SelectedUser = null;
                            creds.SelectedUserId = Guid.Empty;
                            creds.SelectedPatientId = Guid.Empty;
                            IsBusy = false;

                            var preferences = new List<AppPreference>(await repo.GetAll<AppPreference>());
                            await repo.DeleteAll<AppPreference>();

                            Preferences.Remove("CurrentConsultationId");
                            await Device.InvokeOnMainThreadAsync(async () =>
                            {
                                await NavigationService.PopToRootAsync();
                            });


                        }
                    }
                    catch { }

                    return true;
                }

                var t = worker2();
                return true;
            });

            ContextFunctions.Add("ConvertToPatient", async (o) =>
            {
                General.General.ShowProgress("Processing", CompleteConsultationTaskAsync(false));

                try
                {
                    var repo = DependencyService.Get<IRepoService<SQLite.SQLiteAsyncConnection>>(Xamarin.Forms.DependencyFetchTarget.NewInstance);
                    var creds = DependencyService.Get<ICredentialService>();

                    creds.SelectedConsultation.StatusId = (int)WorkflowStatus.Completed;
                    creds.SelectedConsultation.CompletionDateTime = DateTime.Now;

                    if (creds.SelectedConsultation.ConsultationWorkflows != null)
                    {
                        foreach (var c in creds.SelectedConsultation.ConsultationWorkflows)
                        {
                            if (c.WorkflowNode != null)
                            {
                                if (c.WorkflowNode.NodeType == Models.Mobile.Business.Enums.WorkflowNodeType.Normal)
                                {
                                    if (c.StatusId != WorkflowStatus.Completed && c.StatusId != WorkflowStatus.Declined && c.StatusId != WorkflowStatus.Cancelled)
                                    {
                                        c.StatusId = WorkflowStatus.ActionRequired;

                                        if (c.WorkflowItem != null)
                                            await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => CyvovanInitializer.CreateNotification($"{c.WorkflowItem.Name}", "This entry is outstanding. No action required by the patient"));
                                        else
                                            await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => CyvovanInitializer.CreateNotification($"{c.WorkflowNode.Name}", "This entry is outstanding. No action required by the patient"));
                                    }
                                }
                            }
                        }
                    }

                    await creds.SelectedConsultation.SaveAsync(repo);

                    CyvovanInitializer.DeletedOldNotifications();

                    await Device.InvokeOnMainThreadAsync(async () =>
                    {
                        await NavigationService.PopToRootAsync();
                    });

                    await creds.ResetAppPreferences(repo);
                }
                catch { }

                DependencyService.Get<ICredentialService>().SimulationMode = Models.Common.Enum.ClinicSimulationMode.None;

                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    ClearVoiceAssistants();
                    await CyvovanInitializer.ResetApplication(null, clearScreen: false, true, (o) =>
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await NavigationService.PushModal<Pages.CyvovanResetScreen>();
                        });
                    });
                });

                return true;
            });

            ContextFunctions.Add("ConvertToPatientNav", async (o) =>
            {
                General.General.ShowProgress("Processing", CompleteConsultationTaskAsync(true));

                try
                {
                    var repo = DependencyService.Get<IRepoService<SQLite.SQLiteAsyncConnection>>(Xamarin.Forms.DependencyFetchTarget.NewInstance);
                    var creds = DependencyService.Get<ICredentialService>();

                    creds.SelectedConsultation.StatusId = (int)WorkflowStatus.Completed;
                    creds.SelectedConsultation.CompletionDateTime = DateTime.Now;

                    if (creds.SelectedConsultation.ConsultationWorkflows != null)
                    {
                        foreach (var c in creds.SelectedConsultation.ConsultationWorkflows)
                        {
                            if (c.WorkflowNode != null)
                            {
                                if (c.WorkflowNode.NodeType == Models.Mobile.Business.Enums.WorkflowNodeType.Normal)
                                {
                                    if (c.StatusId != WorkflowStatus.Completed && c.StatusId != WorkflowStatus.Declined && c.StatusId != WorkflowStatus.Cancelled)
                                    {
                                        c.StatusId = WorkflowStatus.ActionRequired;

                                        if (c.WorkflowItem != null)
                                            await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => CyvovanInitializer.CreateNotification($"{c.WorkflowItem.Name}", "This entry is outstanding. No action required by the patient"));
                                        else
                                            await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => CyvovanInitializer.CreateNotification($"{c.WorkflowNode.Name}", "This entry is outstanding. No action required by the patient"));
                                    }
                                }
                            }
                        }
                    }

                    await creds.SelectedConsultation.SaveAsync(repo);

                    CyvovanInitializer.DeletedOldNotifications();

                    await Device.InvokeOnMainThreadAsync(async () =>
                    {
                        await NavigationService.PopToRootAsync();
                    });

                    await creds.ResetAppPreferences(repo);
                }
                catch { }

                DependencyService.Get<ICredentialService>().SimulationMode = Models.Common.Enum.ClinicSimulationMode.None;

                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    ClearVoiceAssistants();
                    await CyvovanInitializer.ResetApplication(null, clearScreen: false, true, (o) =>
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await NavigationService.GoToAsync("//CyvovanResetScreen");
                        });
                    });
                });

                return true;
            });

            ContextFunctions.Add("NavPatientHome", async (o) =>
            {                
                
                try
                {
                    var repo = DependencyService.Get<IRepoService<SQLite.SQLiteAsyncConnection>>(Xamarin.Forms.DependencyFetchTarget.NewInstance);
                    var creds = DependencyService.Get<ICredentialService>();

                    if (o is PageNavigationAction pn)
                    {
                        if (!string.IsNullOrWhiteSpace(pn.PageName))
                        {
                            var appOpenString = $"{{ \"patient\" : \"{creds.SelectedPatient.Firstname} {creds.SelectedPatient.Lastname}\",  \"segment\" : \"{pn.PageName}\"  }}";

                            var t = await DependencyService.Get<IAlvolinDevice>().StartFlutterActivityAsync(appOpenString);
                        }
                    }

                    return true;
                }
                catch { throw; }
            });

            ContextFunctions.Add("OpenDigitalCabinet", async (o) =>
            {

                try
                {
                    var repo = DependencyService.Get<IRepoService<SQLite.SQLiteAsyncConnection>>(Xamarin.Forms.DependencyFetchTarget.NewInstance);
                    var creds = DependencyService.Get<ICredentialService>();

                    if (o is PageNavigationAction pn)
                    {
                        if (!string.IsNullOrWhiteSpace(pn.PageName))
                        {
                            var appOpenString = $"{{ \"patient\" : \"{creds.SelectedPatient.Firstname} {creds.SelectedPatient.Lastname}\",  \"segment\" : \"{pn.PageName}\"  }}";

                            var t = await DependencyService.Get<IAlvolinDevice>().StartFlutterActivityAsync("DigitalCabinet" , appOpenString);
                        }
                    }

                    return true;
                }
                catch { throw; }
            });

            ContextFunctions.Add("DefaultButtonActions", async (o) => {

                if (o is PageNavigationAction a)
                {
                    if(!string.IsNullOrWhiteSpace(a.PageName))
                    {
                        switch (a.PageName)
                        {
                            case "FillQuestionnaireBuilderPage":
                                {
                                    //Fasttrack

                                    try
                                    {
                                        var repo = DependencyService.Get<IRepoService<SQLite.SQLiteAsyncConnection>>(Xamarin.Forms.DependencyFetchTarget.NewInstance);
                                        var creds = DependencyService.Get<ICredentialService>();

                                        creds.SelectedConsultation.StatusId = (int)WorkflowStatus.Completed;
                                        creds.SelectedConsultation.CompletionDateTime = DateTime.Now;

                                        if(creds.SelectedConsultation.ConsultationWorkflows == null)
                                        {
                                            var wf = await repo.Database.GetAllWithChildrenAsync<WorkflowWorkflowNode>(o => o.WorkflowId == creds.SelectedConsultation.WorkflowId, recursive: true);

                                            //This is a new patient
                                            foreach(var w in wf)
                                            {
                                                var cw = new Models.Mobile.Business.TheConsultationWorkflow();

                                                cw.TheConsultationId = creds.SelectedConsultation.Id;
                                                cw.StatusId = WorkflowStatus.Pending;
                                                cw.WorkflowWorkflowNodeId = w.Id;
                                                cw.ChildPatientId = creds.SelectedPatient.Id;
                                                cw.ChildPatientMedicalProfessionalId = null;
                                                cw.ChildPatientMedicalProfessionalType = PatientMedicalProfessionalType.AppPatient;
                                                
                                                if(cw.WorkflowNode != null)
                                                {
                                                    if(!string.IsNullOrWhiteSpace(cw.WorkflowNode.ControlArguments))
                                                    {
                                                        //Load the control query...
                                                        var dic = io.jsondb.introspect.PropertyQueryParser.ParseMap(cw.WorkflowNode.ControlArguments);

                                                        if(dic.ContainsKey("WorkflowControlId"))
                                                        {
                                                            var dg = await repo.Database.GetWithChildrenAsync<Models.Mobile.DataGrid.DataGridGroup>(Guid.Parse(dic["WorkflowControlId"]), recursive: true);

                                                            if(dg != null)
                                                            {
                                                                dg.QuestionnaireStatusId = 4;
                                                                await dg.SaveAsync(repo);
                                                            }
                                                        }
                                                    }
                                                }

                                                if (creds.SelectedConsultation.ConsultationWorkflows == null)
                                                    creds.SelectedConsultation.ConsultationWorkflows = new List<Models.Mobile.Business.TheConsultationWorkflow>() { cw };
                                                else
                                                    creds.SelectedConsultation.ConsultationWorkflows.Add(cw);
                                            }

                                            await creds.SelectedConsultation.SaveAsync(repo);
                                        }

                                        await repo.Database.ExecuteAsync("UPDATE TheConsultationWorkflows SET statusId = ? WHERE TheConsultationId = ? and statusId != 4", WorkflowStatus.ActionRequired, creds.SelectedConsultation.Id);
                                    }
                                    catch { }

                                    //Go to home page..
                                    await NavigationService.GoToAsync($"//HomeWifiGradientPage");

                                    return true;
                                }
                            case "DataGridPageX":
                                {
                                    await NavigationService.GoToAsync($"//DataGridPageX");
                                    return true;
                                }

                            case "FullCMSWebPage":
                                {
                                    try
                                    {

                                        var result = await NavigationService.PushModal<WebBrowserPage, FullCMSWebPageModel>(new CMSPageNavigationObject(a.QuestionnaireGroup.FlutterRoute, "AC4AA1D7-4827-4BC9-AA4E-2F8DC7100567", null, null));
                                    }
                                    catch { }

                                    return true;


                                }
                            case "SelectConsultationReason":
                                {
                                    await NavigationService.PushModal<Pages.QuestionnaireBuilderPage, QuestionnaireBuilderPageModel>(new Questionnaire() { Id = Guid.Parse("3203DE79-35AF-4245-AD76-AA34AD606FAC"), WorkflowNodeId = Guid.Parse("A7F935DE-1CFB-47FE-8B2E-BAC3FB684BDA"), Name = "Select consultation reason" });

                                    return true;
                                }
                            case "CaptureBmiHeightWeight":
                                {
                                    await NavigationService.PushModal<Pages.QuestionnaireBuilderPage, QuestionnaireBuilderPageModel>(new Questionnaire() { Id = Guid.Parse("C24EE564-2C49-11EA-A330-126A0D67E9BC"), WorkflowNodeId = Guid.Parse("0595E922-F475-44FE-884A-DB3F0EE8C0CC"), Name = "Capture height and weight" });
                                    return true;
                                }
                            case "TeleConsultation":
                                {
                                    await NavigationService.PushModal<Pages.QuestionnaireBuilderPage, QuestionnaireBuilderPageModel>(new Questionnaire() { Id = Guid.Parse("8fbc1792-9591-4936-8c7f-e6e5db0a5eea"), WorkflowNodeId = Guid.Parse("b3dcd3c8-0d55-452c-9830-6614ecc2c52e"), Name = "Start consultation with doctor" });

                                    return true;
                                }
                        }

                        //Are we on app card or patency card
                        var cardType = CardToCardParser.GetCardType(a.Barcode);

                        if(cardType == CardToCardParser.CardType.AppCard)
                        {
                            var parsedCard = CardToCardParser.ParseAppCard(a.Barcode);

                            if (parsedCard != null)
                            {
                                var repo = DependencyService.Get<IRepoService<SQLite.SQLiteAsyncConnection>>(Xamarin.Forms.DependencyFetchTarget.NewInstance);
                                var creds = DependencyService.Get<ICredentialService>();


                            }
                        }

                        await NavigationService.GoToAsync($"//{a.PageName}");
                    }
                }
                return false; }
            );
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

    }
}
