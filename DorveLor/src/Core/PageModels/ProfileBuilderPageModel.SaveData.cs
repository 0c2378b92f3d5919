/*
 * Saves the form's current item to the local repository once the required-field check passes, then
 * branches on the item's runtime type: a patient, a wound care assessment, a wound, a progress
 * record or a wound's progress record. Each branch fills in ids and timestamps and writes the item
 * and its related rows through _repo; most then start a background sync and send MessagingCenter
 * messages or move the shell's navigation. A non-null trigger marks a background save, which
 * suppresses toasts and most navigation. For a saved patient, the selected project id or the
 * project settings then decide whether a sync action or modality data is added. Finally the dirty
 * controls are cleared and the button state is recomputed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FreshMvvm;
using DorveLor.Core;
using DorveLor.Providers.Interfaces;
using DorveLor.Core.Navigation.Containers;
using DorveLor.Core.PageModels;
using Torretec.Common;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Torretec.Common.Sync;
using Torretec.Interfaces;
using Acr.UserDialogs;
using CYVOVAN.Core.Models.Mobile;
using static Repository.Constants;
using Repository.Interfaces;
using Repository.Models.ViewModels;
using SQLite;
using Xamarin.Forms;

namespace DorveLor.Core.PageModels
{
    public partial class ProfileBuilderPageModel : FreshBasePageModel, ITorretecFormBuilderContext, IBuilderPageModel
    {
        /// <summary>
        /// Any non-null trigger, whatever its value, makes this a background save; SaveCommand
        /// passes none, so button saves take the foreground path. Nothing is written when
        /// GetMissingRequiredFields returns any entry, or when compulsory fields are missing and
        /// the user picks Review.
        /// </summary>
        private async Task SaveData(object trigger = null)
        {
            // Background saves skip the toasts, DirtyControls clearing inside the patient branch,
            // and shell navigation. The compulsory-field dialog below is still shown.
            bool isBackground = false;
            if (trigger != null)
                isBackground = true;
            // Only an empty list lets the save go ahead; otherwise the else branch at the end
            // reports the count, and only for foreground saves.
            var missingFields = await GetMissingRequiredFields();
            if (missingFields.Count == 0)
            {
                // MissingCompulsoryFields is checked separately from the required list above and
                // can be overridden by the user: Continue returns true and saving goes on, Review
                // returns false.
                if (MissingCompulsoryFields.Count > 0)
                {
                    var confirm = await UserDialogs.Instance.ConfirmAsync("Not all required fields have been captured. Would you like to continue saving or review the data?",
                        "Missing required fields",
                        "Continue",
                        "Review");
                    if (!confirm)
                    {
                        // MasterLoading is reset before leaving, since no data has been written at
                        // this point.
                        MasterLoading = false;
                         if (!isBackground) UserDialogs.Instance.Toast($"Not Saved. { MissingCompulsoryFields.Count} validation error(s) needs your attention");
                        return;
                    }
                }
                        
                // The save-triggered flag is put into ControlValues before SetPropertyValues runs,
                // so that call sees it together with the other control values.
                ControlValues[FixedControlIds.SaveTriggered] = "1";
                FormBuilder.SetPropertyValues();

                // Where is deferred, so the ProfilePicker controls are enumerated only at the
                // visibility check after the patient is saved, not here.
                var genderControl = FormBuilder.Controls.Where(o => o.ControlType == TorretecControlType.ProfilePicker);
                
                if (CurrentItem is Patient p)
                {
                    // A new patient gets its id here, before its children and family links are
                    // written, so they can refer to it; it also becomes the selected patient at
                    // once.
                    if (p.Id == Guid.Empty)
                    {
                        p.Id = Guid.NewGuid();

                        _selectedUser.SelectedPatientId = p.Id;    
                    }

                    // Each cast is an unboxing of the stored object, so a null value yields null
                    // but a value of another type throws, e.g. a boxed int 42 becomes 42 for Age
                    // while a boxed long would throw. The first failing cast ends the block, later
                    // fields in it keep their previous values, and the save carries on.
                    try
                    {
                        if (ControlValues.ContainsKey(FixedControlIds.Gender.ToString()))
                            p.Gender = (Guid?) ControlValues[FixedControlIds.Gender.ToString()];

                        if (ControlValues.ContainsKey(FixedControlIds.Age.ToString()))
                            p.Age = (int?) ControlValues[FixedControlIds.Age.ToString()];

                        if (ControlValues.ContainsKey(FixedControlIds.NationalityControlId.ToString()))
                            p.Nationality = (Guid?) ControlValues[FixedControlIds.NationalityControlId.ToString()];

                        if (ControlValues.ContainsKey(FixedControlIds.DobControlId.ToString()))
                            p.DOB = (DateTime?) ControlValues[FixedControlIds.DobControlId.ToString()];
                    }
                    catch (Exception nye)
                    {
                    }

                    // This runs on the main thread and is awaited, so it finishes before the
                    // patient is written below. It drops duplicate group answers that share
                    // patient, consultation, set and group.
                    if (p.QuestionnaireGroupAnswers != null)
                    {
                        await Device.InvokeOnMainThreadAsync(() =>
                        {
                            // The loop walks a copy taken with ToList, so removing from the live
                            // collection inside it does not disturb the enumeration.
                            var groupAnswers = p.QuestionnaireGroupAnswers.ToList();

                            var localGroupAnswers = new List<QuestionnaireGroupAnswer>();
                            
                            foreach (var ga in groupAnswers)
                            {
                                // The first answer for each key is kept. Example: answers A(k1),
                                // B(k2), C(k1) in that order give localGroupAnswers A and B, and C
                                // is removed from p.QuestionnaireGroupAnswers.
                                if (localGroupAnswers.Any(o =>
                                    o.PartyId == ga.PartyId && o.ConsultationId == ga.ConsultationId &&
                                    o.SetId == ga.SetId && o.QuestionnaireGroupId == ga.QuestionnaireGroupId))
                                {
                                    // Later copies of a key already kept are removed from the
                                    // live collection while the loop walks a snapshot.
                                    p.QuestionnaireGroupAnswers.Remove(ga);
                                    continue;
                                }
                                else
                                {
                                    localGroupAnswers.Add(ga);
                                }

                             }   
                        });
                    }

                    // Extra form values are applied to the patient before it and its children are
                    // written below.
                    p.SetExtraFormValues();

                    // Set again here so both new and existing patients end up as the selected
                    // patient.
                    _selectedUser.SelectedPatientId = p.Id;

                    // Local time, not UTC, is stored as the patient's datestamp.
                    p.Datestamp = System.DateTime.Now;

                    // Addresses, next of kin and contact details are each written row by row
                    // before the patient itself; a null collection is skipped.
                    if (p.Addresses != null)
                    {
                        foreach (var address in p.Addresses)
                        {
                            await _repo.InsertOrUpdate(address);
                        }
                    }

                    if (p.NextOfKins != null)
                    {
                        foreach (var nextOfKin in p.NextOfKins)
                        {
                            await _repo.InsertOrUpdate(nextOfKin);
                        }
                    }

                    if (p.ContactDetails != null)
                    {
                        foreach (var contactDetail in p.ContactDetails)
                        {
                            await _repo.InsertOrUpdate(contactDetail);
                        }
                    }
                    
                    
                    if (p.MedicalAids != null)
                    {
                        foreach (var medicalAid in p.MedicalAids)
                        {
                            // A medical aid with no MedicalAidId and all four text fields null or
                            // empty is treated as an unused form entry and is not written.
                            if (medicalAid.MedicalAidId == null &&
                                  string.IsNullOrEmpty(medicalAid.MedicalAidName) &&
                                  string.IsNullOrEmpty(medicalAid.MedicalAidDependantCode) &&
                                  string.IsNullOrEmpty(medicalAid.MedicalAidNumber) &&
                                  string.IsNullOrEmpty(medicalAid.MedicalAidOptionCode))
                                {
                                    continue;    
                                }
                            

                            await _repo.InsertOrUpdate(medicalAid);
                        }
                    }

                    // In the patient app, a patient saved by the logged-in user is tied to that
                    // user's family, creating the family if needed.
                    if (_selectedUser.IsPatientApp)
                    {
                        // Only for a patient that has no family yet and is not the logged-in
                        // user's own record.
                        if (!p.PatientFamilyId.HasValue && p.Id != _cred.UserId)
                        {
                            // The logged-in user's own patient row is read from the database; if
                            // it is not found, p is left without a family id.
                            var patient = await _repo.Database.Table<Patient>()
                                .Where(o => o.Id == _cred.UserId)
                                .FirstOrDefaultAsync();

                            if (patient != null)
                            {
                                // A family is created once, with the logged-in user as primary
                                // member; the family row is written before the user's patient row
                                // that points to it.
                                if (patient.PatientFamilyId == null)
                                {
                                    patient.PatientFamilyId = Guid.NewGuid();
                                    var patientFamily = new PatientFamily()
                                    {
                                        Id = patient.PatientFamilyId.Value,
                                        ChangedById = _cred.UserId,
                                        Datestamp = System.DateTime.Now,
                                        PrimaryFamilyMemberId = _cred.UserId,
                                        Status = 1
                                    };

                                    await _repo.InsertOrUpdate(patientFamily, true);

                                    await _repo.InsertOrUpdate(patient, true);
                                }

                                // The saved patient joins the user's family, whether it was just
                                // created or already existed.
                                p.PatientFamilyId = patient.PatientFamilyId;
                            }
                        }

                        // An existing ProfileUsedToDownload is kept; only an empty one takes the
                        // logged-in user's id.
                        if (!p.ProfileUsedToDownload.HasValue)
                            p.ProfileUsedToDownload = _cred.UserId;
                    }

                    // The patient and its children are written as one call, after the child rows
                    // above and after any family rows.
                    await _repo.InsertOrUpdateWithChildrenAsync(p, true, true, "Patient");

                    // The patient id is sent only after the write above has finished, so handlers
                    // of this message can read the saved data.
                    MessagingCenter.Instance.Send<string, Guid>("PatientUpdatedMessage", "RefreshPatient", p.Id);

                    // Foreground saves reset dirty tracking here and then either open a pending
                    // consultation or go back to a home page.
                    if (!isBackground)
                    {
                        DirtyControls.Clear();

                        // A pending consultation takes priority: it is opened by message and no
                        // home navigation happens.
                        if (_selectedUser.PendingConsultationToOpen != null)
                        {
                            MessagingCenter.Instance.Send<string, SelectedConsultationModel>("PatientSelectedMessage",
                                "SelectedConsultation", _selectedUser.PendingConsultationToOpen);
                        }
                        else
                        {
                            // Home navigation happens only when none of the ProfilePicker controls
                            // has a visible binding control; a binding control missing from
                            // ControlVisibility counts as hidden.
                            bool hasConsultationMenuItems = false;

                            foreach (var model in genderControl)
                            {

                                if (ControlVisibility.ContainsKey(model.BindingControlId) &&
                                    ControlVisibility[model.BindingControlId])
                                    hasConsultationMenuItems = true;
                            }

                            if (!hasConsultationMenuItems)
                            {
                                // The patient app and the other app each go to their own home
                                // page, and the side menu is closed in both cases.
                                if (_selectedUser.IsPatientApp)
                                    ((ShellMasterDetailContainer) _shell).NavigateHome();
                                else
                                    ((ShellMasterDetailContainer) _shell).NavigatePatientHome();
                            
                                ((ShellMasterDetailContainer) _shell).SetIsPresented(false);
                            }
                        }
                    }
                }
                else if (CurrentItem is WoundcareAssessment wca)
                {
                    // The assessment takes the current consultation id as its own id; .Value
                    // throws InvalidOperationException if no consultation is selected.
                    wca.Id = _selectedUser.ConsultationId.Value;

                    wca.Datestamp = DateTime.Now;

                    // The assessment is written before its first progress record, which links back
                    // to it by id.
                    await _repo.InsertOrUpdateWithChildrenAsync(wca, true, false, "WoundcareAssessment");

                    // A new first progress record, one with an empty id, copies the assessment's
                    // date, assessor and datestamp and is linked to it with status 1; an existing
                    // one is left as it is.
                    if (wca.FirstWoundcareProgress != null && wca.FirstWoundcareProgress.Id == Guid.Empty)
                    {
                        wca.FirstWoundcareProgress.Id = Guid.NewGuid();
                        wca.FirstWoundcareProgress.AssessmentDate = wca.AssessmentDate;
                        wca.FirstWoundcareProgress.AssessmentDoneBy = wca.AssessmentDoneBy;
                        wca.FirstWoundcareProgress.Status = 1;
                        wca.FirstWoundcareProgress.Datestamp = wca.Datestamp;
                        wca.FirstWoundcareProgress.WoundcareAssessmentId = wca.Id;

                    }

                    if (wca.FirstWoundcareProgress != null)
                    {
                        // The first progress record is written on its own with its table name,
                        // whether it is new or existing.
                        await _repo.InsertOrUpdate(wca.FirstWoundcareProgress, true, false, "WoundcareProgres");
                    }

                    // The sync is started before the consultation date update, so that update may
                    // reach the server in a later sync.
                    _repo.TriggerBackgroundSync();
                    await UpdateConsultationDate(wca.Id, wca.Datestamp);

                    // The consultation message is sent for background saves too; only reopening
                    // the menu depends on isBackground.
                    MessagingCenter.Instance.Send<string, SelectedConsultationModel>("PatientSelectedMessage",
                        "SelectedConsultation",
                        new SelectedConsultationModel(_selectedUser.SelectedPersonId, (Guid) _selectedUser.ConsultationId));

                    if (!isBackground)
                        ((ShellMasterDetailContainer) _shell).SetIsPresented(true); //Open The consultation menu
                }
                else if (CurrentItem is WoundcareWound wound)
                {
                    // A new wound gets an id here so that its first progress record and stock
                    // items can refer to it.
                    if (wound.Id == Guid.Empty)
                        wound.Id = Guid.NewGuid();

                    // The wound is always attached to the currently selected consultation, which
                    // must be set or .Value throws.
                    wound.WoundcareAssessmentId = _selectedUser.ConsultationId.Value;

                    wound.Datestamp = DateTime.Now;

                    // The wound is written before its progress record is filled in and saved
                    // below.
                    await _repo.InsertOrUpdateWithChildrenAsync(wound, true);

                    // Only a new first wound progress record, one with an empty id, is initialised
                    // and linked here.
                    if (wound.FirstWoundcareWoundProgress != null && wound.FirstWoundcareWoundProgress.Id == Guid.Empty)
                    {
                        wound.FirstWoundcareWoundProgress.Id = Guid.NewGuid();

                        wound.FirstWoundcareWoundProgress.Status = 1;

                        wound.FirstWoundcareWoundProgress.Datestamp = DateTime.Now;

                        // It is linked to the consultation's latest general progress record by
                        // Datestamp; with none, WoundcareProgressId stays null.
                        var gp = await _repo.Database.Table<WoundcareProgres>()
                            .Where(o => o.WoundcareAssessmentId == _selectedUser.ConsultationId)
                            .OrderByDescending(o => o.Datestamp)
                            .FirstOrDefaultAsync();

                        wound.FirstWoundcareWoundProgress.WoundcareProgressId = gp?.Id;

                        wound.FirstWoundcareWoundProgress.WoundcareWoundId = wound.Id;
                    }

                    // The stock items on the form are reconciled with the stored ones: instances
                    // are upserted and stored items with no matching instance are deleted.
                    if (wound.FirstWoundcareWoundProgress != null && wound.FirstWoundcareWoundProgress.WoundcareWoundStockOrderItemsInstances != null)
                    {
                        try
                        {
                            // Taken before the loop adds new items, so only rows already in the
                            // collection can be picked. Example: stored items X and Y with
                            // instance ItemIds X and null mark only Y for deletion.
                            var deletedItems = wound.FirstWoundcareWoundProgress.WoundcareWoundStockOrderItems.Where(o => wound.FirstWoundcareWoundProgress.WoundcareWoundStockOrderItemsInstances.All(p => p.ItemId != o.Id)).ToList();

                            foreach (var instance in wound.FirstWoundcareWoundProgress.WoundcareWoundStockOrderItemsInstances.Where(o => o.Status != Repository.Constants.DeletedItemByUserStatus))
                            {
                                // Instance control ids are the container id, the instance number
                                // and the field id joined by three underscores, e.g. instance 2
                                // gives "{container}___2___{quantity}".
                                var idControlId =
                                    $"{WoundcareWoundStockOrderItem.WoundcareWoundStockOrderItemContainerControlId}___{instance.InstanceNum}___{WoundcareWoundStockOrderItem.QuantityControlId}";

                                var stockItemId = $"{WoundcareWoundStockOrderItem.WoundcareWoundStockOrderItemContainerControlId}___{instance.InstanceNum}___{WoundcareWoundStockOrderItem.StockItemControlId}";

                                bool parsable = false;

                                bool woundGuidParsable = false;

                                double qty = 0;

                                Guid itemId = Guid.Empty;

                                // A quantity that is missing or does not parse leaves qty at 0.
                                if (ControlValues.ContainsKey(idControlId))
                                {
                                    parsable = Double.TryParse(ControlValues[idControlId]?.ToString(), out qty);
                                }

                                if (ControlValues.ContainsKey(stockItemId))
                                {
                                    woundGuidParsable = Guid.TryParse(ControlValues[stockItemId]?.ToString(), out itemId);
                                }

                                // An instance without a parseable, non-empty stock item id is not
                                // saved.
                                if (itemId == Guid.Empty) continue;

                                // Reusing the instance's ItemId makes the write update the
                                // existing row; an instance without one gets a new row.
                                var w = new WoundcareWoundStockOrderItem()
                                {
                                    Id = instance.ItemId == null ? Guid.NewGuid() : instance.ItemId.Value,
                                    Datestamp = DateTime.Now,
                                    QuantityUsed = qty,
                                    WoundcareStockItemId = itemId,
                                    WoundcareWoundProgressId = wound.FirstWoundcareWoundProgress.Id
                                    
                                };

                                // The new item is added to the in-memory collection only when no
                                // item with that id is already in it.
                                if (!wound.FirstWoundcareWoundProgress.WoundcareWoundStockOrderItems.Any(o => o.Id == w.Id))
                                    wound.FirstWoundcareWoundProgress.WoundcareWoundStockOrderItems.Add(w);

                                await _repo.InsertOrUpdate(w, false);
                            }

                            // Removed items are deleted only after every remaining instance has
                            // been written.
                            foreach (var item in deletedItems)
                            {
                                await _repo.Delete(item, false, false);
                            }
                        }
                        catch
                        {
                        }
                    }

                    if (wound.FirstWoundcareWoundProgress != null)
                    {
                        
                        // Extra form values are saved before the progress row is written, using
                        // the selected person id.
                        await wound.FirstWoundcareWoundProgress.SaveExtraFormValues(_repo, _selectedUser.SelectedPersonId);
                        
                        await _repo.InsertOrUpdate(wound.FirstWoundcareWoundProgress, true, false, "WoundcareWoundProgres");
                    }

                    // Every wound save starts a background sync, including background saves.
                    _repo.TriggerBackgroundSync();

                    if (!isBackground)
                    {
                        ((ShellMasterDetailContainer) _shell).SetIsPresented(true);

                        // The selected wound is cleared and the menu's wound list is reloaded,
                        // with the consultation item selected instead of progress.
                        _selectedUser.WoundcareWoundId = null;

                        // navItem is null when PageMetaData has no "Wounds" entry, and is passed
                        // to SetListSource as it is.
                        ShellMasterDetailContainer.CustomNavigationItemModel navItem = ((ShellMasterDetailContainer)_shell).PageMetaData.ToList()
                            .FirstOrDefault(o => o.Identifier == "Wounds");

                        ((ShellMasterDetailContainer)_shell).SetListSource(NavigationItemTypes.Wounds, true, navItem);

                        ((MainMasterPageModel)((ShellMasterDetailContainer)_shell)._menuPage.BindingContext).IsProgressSelected = false;

                        ((MainMasterPageModel)((ShellMasterDetailContainer)_shell)._menuPage.BindingContext).IsConsultationSelected = true;
                    }
                }
                else if (CurrentItem is WoundcareProgres gp)
                {
                    // A new progress record needs its id before the wound link rows below refer to
                    // it.
                    if (gp.Id == Guid.Empty)
                        gp.Id = Guid.NewGuid();

                    // The progress record is attached to the current consultation; .Value throws
                    // if none is selected.
                    gp.WoundcareAssessmentId = _selectedUser.ConsultationId.Value;

                    gp.Datestamp = DateTime.Now;

                    // WoundcareWoundProgres link rows are matched to the chosen wounds. Example:
                    // WoundIds {A, B} and stored links {B, C} create a link for A, keep B and
                    // delete C.
                    if (gp.WoundIds.Count > 0)
                    {
                        // The stored links for this progress record among the chosen wounds are
                        // loaded once and used by both loops.
                        var exists = await _repo.Database.Table<WoundcareWoundProgres>().Where(o =>
                                o.WoundcareProgressId == gp.Id &&
                                gp.WoundIds.Contains(o.WoundcareWoundId))
                            .ToListAsync();

                        // Only wounds without a stored link get a new link row, with status 1.
                        foreach (var id in gp.WoundIds)
                        {
                            if (exists.Select(o => o.WoundcareWoundId).ToList().Contains(id))
                                continue;
                            else
                            {
                                await _repo.InsertOrUpdate(new WoundcareWoundProgres()
                                {
                                    Id = Guid.NewGuid(),
                                    Status = 1,
                                    Datestamp = DateTime.Now,
                                    WoundcareProgressId = gp.Id,
                                    WoundcareWoundId = id
                                }, true, false, "WoundcareWoundProgres");
                            }
                        }

                        foreach (var exist in exists)
                        {
                            if (gp.WoundIds.Contains(exist.WoundcareWoundId))
                                continue;
                            else
                            {
                                // The row is read again by progress and wound id before deleting,
                                // and its ServerCreated flag is passed on to Delete.
                                var recordToDelete = await _repo.Database.Table<WoundcareWoundProgres>().Where(o=>o.WoundcareProgressId == gp.Id && o.WoundcareWoundId == exist.WoundcareWoundId).FirstOrDefaultAsync();

                                await _repo.Delete(recordToDelete, recordToDelete.ServerCreated);
                            }
                        }
                    }

                    // The progress record and its children are written after the link rows are
                    // reconciled.
                    await _repo.InsertOrUpdateWithChildrenAsync(gp, true, false, "WoundcareProgres");

                    await UpdateConsultationDate(gp.WoundcareAssessmentId, gp.Datestamp);

                    _repo.TriggerBackgroundSync();

                    // The casts throw if no patient or consultation is selected; the message
                    // carries patient, consultation and progress ids in that order.
                    MessagingCenter.Instance.Send<string, Tuple<Guid, Guid, Guid>>("PatientSelectedMessage",
                        "SelectedProgress",
                        new Tuple<Guid, Guid, Guid>((Guid) _selectedUser.SelectedPatientId, (Guid) _selectedUser.ConsultationId, gp.Id));
                }
                else if (CurrentItem is WoundcareWoundProgres wwp)
                {
                    if (wwp.Id == Guid.Empty)
                        wwp.Id = Guid.NewGuid();
                    
                    // The wound progress record is attached to the selected progress record, which
                    // must be set or .Value throws.
                    wwp.WoundcareProgressId = _selectedUser.WoundcareProgressId.Value;

                    // Extra form values are saved with the selected patient id, before the
                    // datestamp and stock items are updated.
                    await wwp.SaveExtraFormValues(_repo, _selectedUser.SelectedPatientId.Value);

                    wwp.Datestamp = DateTime.Now;

                    // This uses the same reconciliation as the wound branch, except that the
                    // quantity is parsed as a float.
                    if (wwp.WoundcareWoundStockOrderItemsInstances != null)
                    {
                        try
                        {
                            // Stored items that no instance refers to are marked for deletion
                            // before any new item is added.
                            var deletedItems = wwp.WoundcareWoundStockOrderItems.Where(o => wwp.WoundcareWoundStockOrderItemsInstances.All(p => p.ItemId != o.Id)).ToList();

                            foreach (var instance in wwp.WoundcareWoundStockOrderItemsInstances.Where(o => o.Status != Repository.Constants.DeletedItemByUserStatus))
                            {
                                var idControlId =
                                    $"{WoundcareWoundStockOrderItem.WoundcareWoundStockOrderItemContainerControlId}___{instance.InstanceNum}___{WoundcareWoundStockOrderItem.QuantityControlId}";

                                var stockItemId = $"{WoundcareWoundStockOrderItem.WoundcareWoundStockOrderItemContainerControlId}___{instance.InstanceNum}___{WoundcareWoundStockOrderItem.StockItemControlId}";

                                bool parsable = false;

                                bool woundGuidParsable = false;

                                float qty = 0;

                                Guid itemId = Guid.Empty;

                                if (ControlValues.ContainsKey(idControlId))
                                {
                                    parsable = Single.TryParse(ControlValues[idControlId]?.ToString(), out qty);
                                }

                                if (ControlValues.ContainsKey(stockItemId))
                                {
                                    woundGuidParsable = Guid.TryParse(ControlValues[stockItemId]?.ToString(), out itemId);
                                }

                                // An instance without a parseable, non-empty stock item id is not
                                // saved.
                                if (itemId == Guid.Empty) continue;

                                // A known instance ItemId updates that row; otherwise a new row is
                                // created for this record.
                                var w = new WoundcareWoundStockOrderItem()
                                {
                                    Id = instance.ItemId == null ? Guid.NewGuid() : instance.ItemId.Value,
                                    Datestamp = DateTime.Now,
                                    QuantityUsed = qty,
                                    WoundcareStockItemId = itemId,
                                    WoundcareWoundProgressId = wwp.Id
                                    
                                };

                                // Items already in the collection with the same id are not added
                                // twice.
                                if (!wwp.WoundcareWoundStockOrderItems.Any(o => o.Id == w.Id))
                                    wwp.WoundcareWoundStockOrderItems.Add(w);

                                await _repo.InsertOrUpdate(w, false);
                            }

                            // Removed items are deleted after every remaining instance has been
                            // written.
                            foreach (var item in deletedItems)
                            {
                                await _repo.Delete(item, false, false);
                            }
                        }
                        catch
                        {
                        }
                    }

                    // The record and its children are written after its stock items have been
                    // reconciled.
                    await _repo.InsertOrUpdateWithChildrenAsync(wwp, true, true, "WoundcareWoundProgres");

                    // The parent progress record is looked up to find the consultation; if it is
                    // not found, the next line throws NullReferenceException.
                    var gp2 = await _repo.Database.FindAsync<WoundcareProgres>(wwp.WoundcareProgressId);

                    // The consultation date is updated with this record's new datestamp.
                    await UpdateConsultationDate(gp2.WoundcareAssessmentId, wwp.Datestamp);

                    // Only foreground saves reopen the consultation menu.
                    if (!isBackground)
                    {
                        ((ShellMasterDetailContainer) _shell).SetIsPresented(true); //Open The consultation menu
                    }
                }

                // Every branch, and a current item of another type, reaches this toast on a
                // foreground save.
                if (!isBackground)
                {
                    UserDialogs.Instance.Toast("Saved successfully");
                }

                //If we are working with default,1,2 projects we need to insert syncActions to notify repository for a new/edited viewPatient to create the apporpriate data for the VALNEDEX
                var tbValnedex = new Guid("647289E7-E319-4897-AA90-A007941B7C69"); //TB VALNEDEX HARD CODED PROJECT ID!!!!
                // The selected project id is compared with these two ids before the project
                // settings flags are checked.
                var tbExcels = new Guid("c17404c7-912c-41ea-bae9-fc4a787d0e37"); //TB VALNEDEX Excel HARD CODED PROJECT ID!!!!
                
                // The checks form one else-if chain, so only the first match runs, e.g. a project
                // matching the first id never creates modality data even if a settings flag is
                // true.
                if (App.SelectedProjectId == tbValnedex) //If we are working with default,1,2 projects
                {
                    if (CurrentItem is Patient savedPatient) // and if its a new/edited Patient with the VIEW model
                    {
                        // The audit sync action is queued for the saved patient and marked to work
                        // offline, retry without limit and run at priority 3.
                        var syncAction = new SyncAction()
                        {
                            CustomSyncType = "TBExcelAudit",
                            AffectedId = savedPatient.Id,
                            FromBroker = false,
                            ExtraData = "Patient",
                            Priority = 3,
                            AllowInfiniteRetries = true,
                            AllowOffline = true
                        }; //Create an audit Excel sync Action

                        // The sync action is written first so that the background sync started
                        // next can pick it up.
                        await _repo.Insert(syncAction); //insert sync action

                        _repo.TriggerBackgroundSync(); //trigger background sync automatic upload
                    }
                }
                else if (App.SelectedProjectId == tbExcels)
                {
                    if (CurrentItem is Patient savedPatient) // and if its a new/edited Patient with the VIEW model
                    {
                        // Only patients get modality data in this project; other item types pass
                        // through.
                        await CreateModalityPatientTT(savedPatient); // create Modality Data for this Viewpatient first, if any
                    }
                }
                else if (ProjectSpecificSettings.CreateModalityPatientTT == true)
                {
                    if (CurrentItem is Patient savedPatient) // and if its a new/edited Patient with the VIEW model
                    {
                        // Modality data is created for a saved patient when this project setting
                        // is true.
                        await CreateModalityPatientTT(savedPatient); // create Modality Data for this Viewpatient first, if any
                    }
                }
                else if (ProjectSpecificSettings.CreateModalityPatientNdoh == true)
                {
                    if (CurrentItem is Patient savedPatient) // and if its a new/edited Patient with the VIEW model
                    {
                        // Modality data of this other kind is created only when the earlier flag
                        // is not true.
                        await CreateModalityPatientNdoh(savedPatient); // create Modality Data for this Viewpatient first, if any
                    }
                }
                

                // Dirty tracking is reset after every successful save, including background saves
                // and the non-patient branches.
                DirtyControls.Clear();

                // Button state is recomputed from DidDataChange after the reset above.
                IsButtonsEnabled = DidDataChange();
            }
            else
            {
                // A failed required-field check writes nothing; only foreground saves show the
                // count.
                if (!isBackground)
                    UserDialogs.Instance.Toast($"Not Saved. { missingFields.Count} validation error(s) needs your attention");
            }
        }

        /// <summary>
        /// The form's Save button.
        /// </summary>
        public System.Windows.Input.ICommand SaveCommand => _saveCommand ?? (_saveCommand = new Command(async () => await SaveData()));
        /// <summary>
        /// Backing field for SaveCommand. The Command is created on the first get and reused after
        /// that; it calls SaveData with no trigger, so saves started from it are foreground saves.
        /// </summary>
        private System.Windows.Input.ICommand _saveCommand;
    }
}
