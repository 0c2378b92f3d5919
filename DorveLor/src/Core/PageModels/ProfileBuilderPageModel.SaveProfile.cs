/*
 * Saves the profile being edited, together with its wound care data and its linked addresses, next
 * of kin, contact details and medical aids, into the local database, and queues a sync action.
 * CalcVisibilityOnSave moves the form to its first control, recalculates visibility, maps every
 * group answer onto its object and stores it. SaveProfile first prunes wound stock order and photo
 * lists. It then validates and writes each linked record inside one database transaction, and
 * rolls back and stops on the first invalid entry or failed write. Only after commit is the sync
 * action marked Ready and saved, and the page is popped.
 */
using FreshMvvm;
using CYVOVAN.Core.Helpers;
using CYVOVAN.Core.Models.Mobile;
using DorveLor.Core.Helpers;
using DorveLor.Core.Models;
using DorveLor.Core.Navigation.Containers;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Torretec.Common.Models;
using Torretec.Common.Sync;
using Repository;
using Repository.Interfaces;
using Repository.Models;
using Repository.Models.DbModels;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using static DorveLor.Core.Navigation.Containers.ShellMasterDetailContainer;

namespace DorveLor.Core.PageModels {
    public partial class ProfileBuilderPageModel :FreshBasePageModel, ITorretecFormBuilderContext, IBuilderPageModel {
        /// <summary>
        /// Focuses the form's first child and scrolls to it, then recalculates visibility and
        /// persists every group answer of p with its children; being async void, callers cannot
        /// await it, so the writes may still be running when the caller continues.
        /// </summary>
        private async void CalcVisibilityOnSave() {
            // With no children, or an empty stack, the focus and scroll step is skipped and
            // visibility is still recalculated below.
            var children = FormBuilder.MainStack.Children;
            if (children?.Count > 0) {
                View focused = children.FirstOrDefault();
                if (focused != null) {
                    focused.Focus();
                    // Scrolls without animation so the first control sits at the top of the form
                    // before the visibility pass runs.
                    await FormBuilder.MainScroll?.ScrollToAsync(focused, ScrollToPosition.Start, false);
                }
            }
            // Visibility is recalculated before DirtyControls is cleared and before answers are
            // mapped, so the mapping below runs against the form's updated state.
            FormBuilder.CalcVisibilityOnSave();
            DirtyControls.Clear();
            foreach (var groupItem in p.QuestionnaireGroupAnswers)
            {
                try {
                    // Each group answer is mapped onto its object for p.Id and then written with
                    // its children; a failure in one group does not stop the others.
                    await groupItem.MapValues(this, _repo, _cred, p.Id, true, true, true);
                    await _repo.Database.InsertOrReplaceWithChildrenAsync(groupItem, true);
                } catch(Exception ex) {
                    // The failure is otherwise swallowed: nothing is rolled back or reported, and
                    // the loop moves on to the next group.
                    Debugger.Break();
                }
            }
            // Cleared again after every group has been mapped and stored, so the dirty set is
            // empty when the method finishes.
            DirtyControls.Clear();
        }

        /// <summary>
        /// Saves the whole profile; the obj argument is not read, and being async void, exceptions
        /// outside its try blocks are not returned to the caller.
        /// </summary>
        public async void SaveProfile(object obj) {
            // p may be some other type, so patient is null when p is not a Patient, and the
            // notification update is then skipped.
            var patient = p as Patient;
            if(patient != null) {
                var myType = MyType.Patient;
                // The checks run in order and the later one wins: a patient flagged both
                // IsEmployee and IsCarer ends as MyType.Carer, one flagged only IsEmployee as
                // Employee, and one with neither as Patient.
                if(patient.IsEmployee) {
                    myType = MyType.Employee;
                }
                if(patient.IsCarer) {
                    myType = MyType.Carer;
                }
                LocalNotificationsHelper.UpdateBootStrapper(myType, patient.Id, _repo);
            }
            // Handling WoundcareWoundProgres entities before MapValues
            if(CurrentQuestionnaire.CurrentWoundcareAssessment != null && (patient.IsCarer || patient.IsEmployee)) {

                string desfolder = _repo.GetDBFileFolderNew(patient, "Assessments", CurrentQuestionnaire.CurrentWoundcareAssessment.AssessmentDesignId.ToString());
                var directory = new DirectoryInfo(desfolder);

                // Wounds are read back from the form controls and replace the assessment's wound
                // list, so the list holds exactly the wounds the form currently shows.
                var woundcareWoundStockOrderItemsInstances = FormBuilder.GetObjectFromControlsList(FormBuilder.Controls, typeof(WoundcareWound)).Cast<WoundcareWound>();


                CurrentQuestionnaire.CurrentWoundcareAssessment.WoundcareWounds = woundcareWoundStockOrderItemsInstances.ToList();

                // For each named wound, the four progress objects (first, second, third and
                // WoundcareProgres) are created if missing, their delete lists are pruned, and the
                // wound's own stock order items are filtered against each progress in turn.
                foreach(var b in CurrentQuestionnaire.CurrentWoundcareAssessment.WoundcareWounds) {
                    // Latest 3 progress
                    if(!string.IsNullOrEmpty(b.Name)) {
                        // Creating an empty progress here lets the pruning below and the copies
                        // onto the assessment at the end of this loop read its lists without a
                        // null check.
                        if(b.FirstWoundcareWoundProgress == null) {
                            b.FirstWoundcareWoundProgress = new WoundcareWoundProgres();
                        }
                        // This captures delete entries whose Id is the ItemId of a current item.
                        // For example, with delete entries {A, B} and item ItemIds {A}, this
                        // yields {A}, the delete list becomes {A} and item A is removed below.
                        var deletedItems = b.FirstWoundcareWoundProgress.WoundcareWoundStockOrderDeleteInstances
                            .Where(c => b.FirstWoundcareWoundProgress.WoundcareWoundStockOrderItemsInstances.Select(g => g.ItemId).Contains(c.Id))
                            .ToList();

                        // This is the same filter as deletedItems, negated for RemoveAll, so after
                        // this line the delete list holds exactly the entries in deletedItems.
                        b.FirstWoundcareWoundProgress.WoundcareWoundStockOrderDeleteInstances.RemoveAll(c => !b.FirstWoundcareWoundProgress.WoundcareWoundStockOrderItemsInstances.Select(g => g.ItemId).Contains(c.Id));

                        // Remove arrys from the main list if the Id is in the deletedItems list
                        b.FirstWoundcareWoundProgress.WoundcareWoundStockOrderItemsInstances.RemoveAll(v => v.ItemId.HasValue && deletedItems.Select(d => d.Id).ToList().Contains((Guid)v.ItemId));

                        // Iterates over a ToList snapshot so that items can be removed from the
                        // wound's collection inside the loop. Because this filter runs once for
                        // each progress object, an item survives only if all four instance lists
                        // contain its Id. For example, with wound items {X, Y}, first instances
                        // {X, Y} and second instances {X}, Y is removed at the second pass.
                        foreach(WoundcareWoundStockOrderItem woundcareWoundStockOrderItem in b.WoundcareWoundStockOrderItems.ToList()) {
                            if(!b.FirstWoundcareWoundProgress.WoundcareWoundStockOrderItemsInstances.Any(c => c.Id == woundcareWoundStockOrderItem.Id)) {
                                b.WoundcareWoundStockOrderItems.Remove(woundcareWoundStockOrderItem);
                            }
                        }
                    }
                    // Photo pruning for the first progress; an exception here only breaks into the
                    // debugger and the wound continues with the next progress.
                    if(!string.IsNullOrEmpty(b.Name) && b.FirstWoundcareWoundProgress != null) {
                        try {
                            var deletedItems = b.FirstWoundcareWoundProgress.WoundcareWoundPhotosDeleteInstances
                            .Where(c => b.FirstWoundcareWoundProgress.WoundcareWoundPhotosInstances.Select(g => g.ItemId).Contains(c.Id))
                            .ToList();

                            b.FirstWoundcareWoundProgress.WoundcareWoundPhotosDeleteInstances.RemoveAll(c => !b.FirstWoundcareWoundProgress.WoundcareWoundPhotosInstances.Select(g => g.ItemId).Contains(c.Id));

                            // Remove arrys from the main list if the Id is in the deletedItems list
                            b.FirstWoundcareWoundProgress.WoundcareWoundPhotosInstances.RemoveAll(v => v.ItemId.HasValue && deletedItems.Select(d => d.Id).ToList().Contains((Guid)v.ItemId));
                        } catch(Exception ex) {
                            System.Diagnostics.Debugger.Break();
                        }
                    }

                    if(!string.IsNullOrEmpty(b.Name)) {
                        if(b.SecondWoundcareWoundProgress == null) {
                            b.SecondWoundcareWoundProgress = new WoundcareWoundProgres();
                        }
                        // Here the filter keeps delete entries whose Id matches no item's ItemId.
                        // For example, with delete entries {A, B} and item ItemIds {A},
                        // deletedItems is {B}.
                        var deletedItems = b.SecondWoundcareWoundProgress.WoundcareWoundStockOrderDeleteInstances
                            .Where(c => !b.SecondWoundcareWoundProgress.WoundcareWoundStockOrderItemsInstances.Select(g => g.ItemId).Contains(c.Id))
                            .ToList();

                        // Removes exactly the entries collected in deletedItems, so in the example
                        // above the delete list becomes {A}, keeping only entries that match a
                        // current item.
                        b.SecondWoundcareWoundProgress.WoundcareWoundStockOrderDeleteInstances.RemoveAll(c => !b.SecondWoundcareWoundProgress.WoundcareWoundStockOrderItemsInstances.Select(g => g.ItemId).Contains(c.Id));

                        // Remove arrys from the main list if the Id is in the deletedItems list
                        b.SecondWoundcareWoundProgress.WoundcareWoundStockOrderItemsInstances.RemoveAll(v => v.ItemId.HasValue && deletedItems.Select(d => d.Id).ToList().Contains((Guid)v.ItemId));

                        // Second of the four passes over the wound's stock order items; items
                        // missing from this progress's instances are dropped.
                        foreach(WoundcareWoundStockOrderItem woundcareWoundStockOrderItem in b.WoundcareWoundStockOrderItems.ToList()) {
                            if(!b.SecondWoundcareWoundProgress.WoundcareWoundStockOrderItemsInstances.Any(c => c.Id == woundcareWoundStockOrderItem.Id)) {
                                b.WoundcareWoundStockOrderItems.Remove(woundcareWoundStockOrderItem);
                            }
                        }
                    }

                    // Photo pruning for the second progress follows the same pattern as its stock
                    // order pruning: delete entries without a matching photo ItemId are dropped
                    // from the delete list.
                    if(!string.IsNullOrEmpty(b.Name) && b.SecondWoundcareWoundProgress != null) {
                        try {
                            var deletedItems = b.SecondWoundcareWoundProgress.WoundcareWoundPhotosDeleteInstances
                                .Where(c => !b.SecondWoundcareWoundProgress.WoundcareWoundPhotosInstances.Select(g => g.ItemId).Contains(c.Id))
                                .ToList();

                            b.SecondWoundcareWoundProgress.WoundcareWoundPhotosDeleteInstances.RemoveAll(c => !b.SecondWoundcareWoundProgress.WoundcareWoundPhotosInstances.Select(g => g.ItemId).Contains(c.Id));

                            // Remove arrys from the main list if the Id is in the deletedItems list
                            b.SecondWoundcareWoundProgress.WoundcareWoundPhotosInstances.RemoveAll(v => v.ItemId.HasValue && deletedItems.Select(d => d.Id).ToList().Contains((Guid)v.ItemId));
                        } catch(Exception ex) {
                            System.Diagnostics.Debugger.Break();
                        }
                    }
                    // Third progress: created if missing, then pruned in the same way as the
                    // second.
                    if(!string.IsNullOrEmpty(b.Name)) {
                        if(b.ThirdWoundcareWoundProgress == null) {
                            b.ThirdWoundcareWoundProgress = new WoundcareWoundProgres();
                        }
                        var deletedItems = b.ThirdWoundcareWoundProgress.WoundcareWoundStockOrderDeleteInstances
                            .Where(c => !b.ThirdWoundcareWoundProgress.WoundcareWoundStockOrderItemsInstances.Select(g => g.ItemId).Contains(c.Id))
                            .ToList();

                        b.ThirdWoundcareWoundProgress.WoundcareWoundStockOrderDeleteInstances.RemoveAll(c => !b.ThirdWoundcareWoundProgress.WoundcareWoundStockOrderItemsInstances.Select(g => g.ItemId).Contains(c.Id));

                        // Remove arrys from the main list if the Id is in the deletedItems list
                        b.ThirdWoundcareWoundProgress.WoundcareWoundStockOrderItemsInstances.RemoveAll(v => v.ItemId.HasValue && deletedItems.Select(d => d.Id).ToList().Contains((Guid)v.ItemId));

                        // Third pass over the wound's stock order items against the third
                        // progress's instances.
                        foreach(WoundcareWoundStockOrderItem woundcareWoundStockOrderItem in b.WoundcareWoundStockOrderItems.ToList()) {
                            if(!b.ThirdWoundcareWoundProgress.WoundcareWoundStockOrderItemsInstances.Any(c => c.Id == woundcareWoundStockOrderItem.Id)) {
                                b.WoundcareWoundStockOrderItems.Remove(woundcareWoundStockOrderItem);
                            }
                        }
                    }
                    // Photo pruning for the third progress; failures break into the debugger and
                    // are otherwise ignored.
                    if(!string.IsNullOrEmpty(b.Name) && b.ThirdWoundcareWoundProgress != null) {
                        try {
                            var deletedItems = b.ThirdWoundcareWoundProgress.WoundcareWoundPhotosDeleteInstances
                                .Where(c => !b.ThirdWoundcareWoundProgress.WoundcareWoundPhotosInstances.Select(g => g.ItemId).Contains(c.Id))
                                .ToList();

                            b.ThirdWoundcareWoundProgress.WoundcareWoundPhotosDeleteInstances.RemoveAll(c => !b.ThirdWoundcareWoundProgress.WoundcareWoundPhotosInstances.Select(g => g.ItemId).Contains(c.Id));

                            // Remove arrys from the main list if the Id is in the deletedItems list
                            b.ThirdWoundcareWoundProgress.WoundcareWoundPhotosInstances.RemoveAll(v => v.ItemId.HasValue && deletedItems.Select(d => d.Id).ToList().Contains((Guid)v.ItemId));
                        } catch(Exception ex) {
                            System.Diagnostics.Debugger.Break();
                        }
                    }
                    // WoundcareProgres is a different type from the three WoundcareWoundProgres
                    // objects but exposes the same instance and delete lists, and is pruned the
                    // same way.
                    if(!string.IsNullOrEmpty(b.Name)) {
                        if(b.WoundcareProgres == null) {
                            b.WoundcareProgres = new WoundcareProgres();
                        }
                        var deletedItems = b.WoundcareProgres.WoundcareWoundStockOrderDeleteInstances
                           .Where(c => !b.WoundcareProgres.WoundcareWoundStockOrderItemsInstances.Select(g => g.ItemId).Contains(c.Id))
                           .ToList();

                        b.WoundcareProgres.WoundcareWoundStockOrderDeleteInstances.RemoveAll(c => !b.WoundcareProgres.WoundcareWoundStockOrderItemsInstances.Select(g => g.ItemId).Contains(c.Id));

                        // Remove arrys from the main list if the Id is in the deletedItems list
                        b.WoundcareProgres.WoundcareWoundStockOrderItemsInstances.RemoveAll(v => v.ItemId.HasValue && deletedItems.Select(d => d.Id).ToList().Contains((Guid)v.ItemId));

                        // Last of the four passes; after it, the wound keeps only the stock order
                        // items whose Id appears in all four instance lists.
                        foreach(WoundcareWoundStockOrderItem woundcareWoundStockOrderItem in b.WoundcareWoundStockOrderItems.ToList()) {
                            if(!b.WoundcareProgres.WoundcareWoundStockOrderItemsInstances.Any(c => c.Id == woundcareWoundStockOrderItem.Id)) {
                                b.WoundcareWoundStockOrderItems.Remove(woundcareWoundStockOrderItem);
                            }
                        }
                    }
                    // Photo pruning for WoundcareProgres, with the same swallow-and-continue
                    // handling as the other three.
                    if(!string.IsNullOrEmpty(b.Name) && b.WoundcareProgres != null) {
                        try {
                            var deletedItems = b.WoundcareProgres.WoundcareWoundPhotosDeleteInstances
                               .Where(c => !b.WoundcareProgres.WoundcareWoundPhotosInstances.Select(g => g.ItemId).Contains(c.Id))
                               .ToList();

                            b.WoundcareProgres.WoundcareWoundPhotosDeleteInstances.RemoveAll(c => !b.WoundcareProgres.WoundcareWoundPhotosInstances.Select(g => g.ItemId).Contains(c.Id));

                            // Remove arrys from the main list if the Id is in the deletedItems list
                            b.WoundcareProgres.WoundcareWoundPhotosInstances.RemoveAll(v => v.ItemId.HasValue && deletedItems.Select(d => d.Id).ToList().Contains((Guid)v.ItemId));
                        } catch(Exception ex) {
                            System.Diagnostics.Debugger.Break();
                        }
                    }
                    // These eight assignments run once for each wound and overwrite the previous
                    // wound's values, so after the loop the assessment holds the lists of the last
                    // wound in the list.
                    CurrentQuestionnaire.CurrentWoundcareAssessment.FirstWoundStockOrderItemsInstances = b.FirstWoundcareWoundProgress.WoundcareWoundStockOrderItemsInstances;
                    CurrentQuestionnaire.CurrentWoundcareAssessment.FirstWoundStockOrderDeleteInstances = b.FirstWoundcareWoundProgress.WoundcareWoundStockOrderDeleteInstances;

                    CurrentQuestionnaire.CurrentWoundcareAssessment.SecondWoundStockOrderItemsInstances = b.SecondWoundcareWoundProgress.WoundcareWoundStockOrderItemsInstances;
                    CurrentQuestionnaire.CurrentWoundcareAssessment.SecondWoundStockOrderDeleteInstances = b.SecondWoundcareWoundProgress.WoundcareWoundStockOrderDeleteInstances;

                    CurrentQuestionnaire.CurrentWoundcareAssessment.ThirdWoundStockOrderItemsInstances = b.ThirdWoundcareWoundProgress.WoundcareWoundStockOrderItemsInstances;
                    CurrentQuestionnaire.CurrentWoundcareAssessment.ThirdWoundStockOrderDeleteInstances = b.ThirdWoundcareWoundProgress.WoundcareWoundStockOrderDeleteInstances;

                    CurrentQuestionnaire.CurrentWoundcareAssessment.WoundStockOrderItemsInstances = b.WoundcareProgres.WoundcareWoundStockOrderItemsInstances;
                    CurrentQuestionnaire.CurrentWoundcareAssessment.WoundStockOrderDeleteInstances = b.WoundcareProgres.WoundcareWoundStockOrderDeleteInstances;
                }
            }
            var name = FormBuilder.GetDisplayText(p, _repo);
            // Set before any write, so each later write of p, including the final one before
            // commit, stores the profile as complete.
            p.DemographicsComplete = true;
            _repo.UpdatePatientRelationships(patient);
            // The sync action is built now but saved only after a successful commit; every early
            // return below leaves it unsaved.
            var s = new SyncAction(_repo);
            s.ActionGuid = Guid.NewGuid();
            s.ObjectName = p.GetType().Name;
            s.ObjectId = p.Id;
            // Ties the sync action to the questionnaire being filled in, alongside the profile's
            // type name and Id.
            s.OtherId = CurrentQuestionnaire.SelectedQuestionnaire.Id;
            s.Name = p.__DisplayText;
            // A record still flagged new is synced as an Add, and any other record as an Update.
            s.ActionTypeId = (int)(p.__IsNewRecord ? WebAPIHelpers.ActionType.Add : WebAPIHelpers.ActionType.Update);
            // Marked Inprogress while the database work runs, and switched to Ready only after
            // Commit.
            s.SyncStatus = WebAPIHelpers.SyncStatus.Inprogress;
            s.AdditionalData = Data;

            // Every write below runs inside this one transaction, and each early return after this
            // point first calls Rollback, so a failing section discards the sections already
            // written.
            _repo.Database.BeginTransaction();
            var isscsc = _repo.Database.Table<QuestionnaireGroup>().Where(c => c.QuestionnaireId == CurrentQuestionnaire.SelectedQuestionnaire.Id).ToList().Where(d => d.MappedObject == nameof(PatientFamily)).ToList().FirstOrDefault();
            bool isspquestionair = isscsc != null && isscsc.Id == CurrentQuestionnaire.SelectedQuestionnaire.Id;
            // Collects the Address objects from every group answer mapped to Address, across all
            // groups, into a single list.
            List<Address> addresses = CurrentQuestionnaire.QuestionnaireGroupAnswers.Where(c => c.MappedParentObject == nameof(Address)).SelectMany(m => m.QuestionnaireGroupAnswerItemsIFrameData).Cast<Address>().ToList();
            // The same address can come from more than one group answer; for example, Ids {A, A,
            // B} become {A, B}, so each address is written and linked once.
            addresses = addresses.DistinctBy(c => c.Id).ToList();
            foreach(var nextOfKin in addresses) {
                if(nextOfKin != null) {
                    // All eight fields are required. One blank or whitespace-only value shows the
                    // alert, rolls back everything written so far, including earlier addresses,
                    // and ends the save.
                    if(string.IsNullOrWhiteSpace(nextOfKin.FirstName) || string.IsNullOrWhiteSpace(nextOfKin.LastName) ||
                       string.IsNullOrWhiteSpace(nextOfKin.CellPhoneNo) || string.IsNullOrWhiteSpace(nextOfKin.PostalCode) ||
                       string.IsNullOrWhiteSpace(nextOfKin.Suburb) || string.IsNullOrWhiteSpace(nextOfKin.StreetAddress) ||
                       string.IsNullOrWhiteSpace(nextOfKin.StreetNo) || string.IsNullOrWhiteSpace(nextOfKin.Town)) {
                        allSectionsValid = false;
                        if(!allSectionsValid) {
                            _repo.TelerikInAppAlert("Alert", "Please complete all required fields (*) in all sections, before saving.");
                        }
                        _repo.Database.Rollback();
                        return;
                    } else {
                        try {
                            // An address already stored under this Id is removed first, along with
                            // every PatientAddress row pointing to it, whichever patient that row
                            // links to. The address is then re-inserted with a fresh link.
                            var address = _repo.Database.Table<Address>().Where(c => c.Id == nextOfKin.Id).FirstOrDefault();
                            if(address!=null) {
                                List<PatientAddress> patientAddresses = await _repo.Database.Table<PatientAddress>().Where(c => c.AddressId == nextOfKin.Id).ToListAsync();
                                foreach(var item in patientAddresses) {
                                    await _repo.Database.DeleteAsync(item, true);
                                }
                                await _repo.Database.DeleteAsync(nextOfKin);

                            }
                            await _repo.Database.InsertAsync(nextOfKin);
                            await _repo.Database.InsertOrReplaceAsync(nextOfKin);
                            // A new link row with a new Guid ties this address to p; the deletion
                            // above ensures that an existing address ends up with only this one
                            // link.
                            var patientAdress = new PatientAddress() { Id = Guid.NewGuid(), AddressId = nextOfKin.Id, PatientId = p.Id };
                            await _repo.Database.InsertAsync(patientAdress, true);
                            // Ids are kept as strings, and the Contains check stops the same
                            // address Id from being listed twice on p.
                            if(!p.MyAdreseesIds.Contains(patientAdress.AddressId.ToString()))
                                p.MyAdreseesIds.Add(patientAdress.AddressId.ToString());
                            // p is written after each address so its Id list and relationships
                            // match the links created so far in the transaction.
                            await _repo.Database.InsertOrReplaceAsync(p, true);
                            await _repo.Database.UpdateWithChildrenAsync(p);
                        } catch(Exception ex) {
                            System.Diagnostics.Debugger.Break();
                            allSectionsValid = false;
                            _repo.Database.Rollback();
                            return;
                        }
                    }
                }
            }
            // Next of kin are not deduplicated. One that appears in two groups is processed twice,
            // and the second pass deletes the link made by the first before creating another, so a
            // single link remains.
            var nextOfKins = CurrentQuestionnaire.QuestionnaireGroupAnswers.Where(c => c.MappedParentObject == nameof(NextOfKin)).SelectMany(m => m.QuestionnaireGroupAnswerItemsIFrameData).Cast<NextOfKin>().ToList();
           
            foreach(var nextOfKin in nextOfKins) {
                if(nextOfKin != null) {
                    // Four fields are required for a next of kin; a blank one shows the same
                    // alert, rolls back and ends the save.
                    if(string.IsNullOrWhiteSpace(nextOfKin.FirstName) || string.IsNullOrWhiteSpace(nextOfKin.LastName) ||
                       string.IsNullOrWhiteSpace(nextOfKin.CellNo) || string.IsNullOrWhiteSpace(nextOfKin.Relationship)) {
                        allSectionsValid = false;
                        if(!allSectionsValid) {
                            _repo.TelerikInAppAlert("Alert", "Please complete all required fields (*) in all sections, before saving.");
                        }
                        _repo.Database.Rollback();
                        return;
                    } else {
                        try {
                            var nextofkinexcist = _repo.Database.Table<NextOfKin>().Where(c => c.Id == nextOfKin.Id).FirstOrDefault();
                            // As with addresses, an existing next of kin and all PatientNextOfKin
                            // rows pointing to it are deleted before it is inserted again and
                            // linked to p.
                            if(nextofkinexcist != null) {
                                List<PatientNextOfKin> patientNextOfKins = await _repo.Database.Table<PatientNextOfKin>().Where(c => c.NextOfKinId == nextOfKin.Id).ToListAsync();
                                foreach(var item in patientNextOfKins) {
                                    await _repo.Database.DeleteAsync(item, true);
                                }
                                await _repo.Database.DeleteAsync(nextOfKin);

                            }
                            await _repo.Database.InsertAsync(nextOfKin);
                            await _repo.Database.InsertOrReplaceAsync(nextOfKin);
                            var patientNextOfKin = new PatientNextOfKin() { Id = Guid.NewGuid(), NextOfKinId = nextOfKin.Id, PatientId = p.Id };
                            await _repo.Database.InsertAsync(patientNextOfKin);
                            // The Contains check keeps each next of kin Id at most once in p's
                            // list.
                            if(!p.MyNextOfKinIds.Contains(patientNextOfKin.NextOfKinId.ToString()))
                                p.MyNextOfKinIds.Add(patientNextOfKin.NextOfKinId.ToString());

                            await _repo.Database.InsertOrReplaceAsync(p, true);
                            await _repo.Database.UpdateWithChildrenAsync(p);
                        } catch(Exception ex) {
                            System.Diagnostics.Debugger.Break();
                            allSectionsValid = false;
                            _repo.Database.Rollback();
                            return;
                        }
                    }
                }
            }
            var contactDetails = CurrentQuestionnaire.QuestionnaireGroupAnswers.Where(c => c.MappedParentObject == nameof(ContactDetail)).SelectMany(m => m.QuestionnaireGroupAnswerItemsIFrameData).Cast<ContactDetail>().ToList();
            // Contact details have no required fields; null entries are skipped and every other
            // entry is written.
            foreach(var contactDetail in contactDetails) {
                if(contactDetail == null) {
                    continue;
                }
                try {
                    var contactDetailexcist = _repo.Database.Table<ContactDetail>().Where(c => c.Id == contactDetail.Id).FirstOrDefault();
                    // An existing contact detail and all its PatientContactDetail rows are removed
                    // before it is written again and linked to p with a new Guid.
                    if(contactDetailexcist != null) {
                        List<PatientContactDetail> patientContactDetails = await _repo.Database.Table<PatientContactDetail>().Where(c => c.ContactDetailId == contactDetail.Id).ToListAsync();
                        foreach(var item in patientContactDetails) {
                            await _repo.Database.DeleteAsync(item, true);
                        }
                        await _repo.Database.DeleteAsync(contactDetail);
                    }
                    await _repo.Database.InsertOrReplaceAsync(contactDetail);
                    var patientContactDetail = new PatientContactDetail() { Id = Guid.NewGuid(), ContactDetailId = contactDetail.Id, PatientId = p.Id };
                    await _repo.Database.InsertAsync(patientContactDetail.TryCast<PatientContactDetail>());
                    // The Id is stored in the form ToHackedLowerCaseGuid returns, and the Contains
                    // check uses the same form, so an Id already listed on p is not added twice.
                    if(!p.MyContactdetailIds.Contains(patientContactDetail.ContactDetailId.ToString().ToHackedLowerCaseGuid()))
                        p.MyContactdetailIds.Add(patientContactDetail.ContactDetailId.ToString().ToHackedLowerCaseGuid());
                    await _repo.Database.UpdateWithChildrenAsync(p);
                } catch(Exception ex) {
                    allSectionsValid = false;
                    _repo.Database.Rollback();
                    return;
                }
            }
            // Medical aids are not validated field by field; null entries are skipped.
            var patientMedicalAids = CurrentQuestionnaire.QuestionnaireGroupAnswers.Where(c => c.MappedParentObject == nameof(Repository.Models.DbModels.PatientMedicalAid)).SelectMany(m => m.QuestionnaireGroupAnswerItemsIFrameData).Cast<Repository.Models.DbModels.PatientMedicalAid>().ToList();
            foreach(var patientMedicalAid in patientMedicalAids) {
                if(patientMedicalAid == null) {
                    continue;
                }

                try {
                    // The stored copy of the patient is read to decide whether this medical aid is
                    // new for it.
                    var p_old = await _repo.Database.Table<Patient>().Where(c => c.Id == p.Id).FirstOrDefaultAsync();
                    // The aid is written and added to p only when no stored patient exists or the
                    // stored patient's list does not already contain it; otherwise nothing is done
                    // for this aid.
                    if(p_old == null || !p_old.MyPatientMedicalAids.Contains(patientMedicalAid)) {
                        await _repo.Database.InsertOrReplaceWithChildrenAsync(patientMedicalAid.TryCast<Repository.Models.DbModels.PatientMedicalAid>());
                        p.MyPatientMedicalAids.Add(patientMedicalAid);
                        await _repo.Database.UpdateWithChildrenAsync<Patient>(p);
                        await _repo.Database.InsertOrReplaceWithChildrenAsync(patientMedicalAid.TryCast<Repository.Models.DbModels.PatientMedicalAid>());
                    }
                } catch(Exception ex) {
                    allSectionsValid = false;
                    _repo.Database.Rollback();
                    return;
                }
            }
            try {
                // Writes p with its children, then updates it, so the profile reflects every link
                // added above before commit; a failure here rolls back every section.
                await _repo.Database.InsertOrReplaceWithChildrenAsync(p);
                await _repo.Database.UpdateWithChildrenAsync<Patient>(p);
            } catch(Exception ex) {
                allSectionsValid = false;
                System.Diagnostics.Debugger.Break();
                _repo.Database.Rollback();
                return;
            }
            await _repo.Database.UpdateWithChildrenAsync<Patient>(p);
            // Commit happens only after every section has been written, and only then is the sync
            // action moved from Inprogress to Ready and saved.
            _repo.Database.Commit();
            s.SyncStatus = WebAPIHelpers.SyncStatus.Ready;
            _repo.SyncSave(s, null, true, true);
            // allSectionsValid is not set to true anywhere in this method, so the confirmation
            // appears only if it was already true before the save began.
            if(allSectionsValid) {
                _repo.TelerikInAppAlert("Alert", "Profile saved.");
            }
            // The page is popped after every successful save, whether or not the confirmation
            // alert was shown; early returns keep the user on the form.
            await CoreMethods.PopPageModel(false, true);
        }
    }
}
