/*
 * Maps form control values to and from the typed columns of answer rows owned by a questionnaire
 * group answer, and files photo and signature documents as chains of cabinet records in an SQLite
 * database. MapValues drives the work: it builds lookups of controls and stored answers, then, for
 * each entry in the context's control values, calls SetValue to write an answer (setValues true)
 * or GetValue to read it back into the context, handling Grid controls row by row. SetValue and
 * GetValue use CreateDigitalCabinet, GetDocIds and RemoveDeletedDocs to create, find and prune the
 * cabinet records behind file answers. Every cabinet lookup depends on ConsultationId: when it is
 * set, documents hang under the consultation; otherwise they hang under this group answer's own
 * Id. A static helper also reads a patient's enrolment date from stored answers.
 */
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Torretec.Interfaces;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using SQLiteNetExtensionsAsync.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// One stored set of answers to a questionnaire group. It is keyed by a Guid and takes part in
    /// syncing through the two interfaces it implements. Its child answer rows are edited in place
    /// by MapValues.
    /// </summary>
    public class QuestionnaireGroupAnswer : IGuidPrimaryKey, ISyncTable
    {
        /// <summary>
        /// SQLiteNetExtensions loads these rows with the WithChildren calls, matching on each
        /// child's QuestionnaireGroupAnswerId, and cascades all operations to them. MapValues adds
        /// and removes entries in this list, so it must not be null when MapValues runs.
        /// </summary>
        [OneToMany("QuestionnaireGroupAnswerId", CascadeOperations = CascadeOperation.All)]
        public List<QuestionnaireItemPropertyItemAnswer> QuestionnaireItemPropertyItemAnswers { get; set; }

        /// <summary>
        /// Writes one control value into the typed field of an answer that matches the control's
        /// ValueType. For file controls it can also create or delete cabinet records and save the
        /// answer row directly. The answer's Datestamp changes only if one of its typed values
        /// changed.
        /// </summary>
        public void SetValue(QuestionnaireItemPropertyItemAnswer QuestionnaireItemPropertyItemAnswer, TorretecControl control, object value, ITorretecFormBuilderContext context, IRepoService<SQLiteAsyncConnection> _repo, Guid selectedPersonId, bool saveDocuments)
        {
            // Snapshot of the answer before any edit. The check at the end compares against it to
            // decide whether the Datestamp moves.
            QuestionnaireItemPropertyItemAnswer clonedQipia = null;
            try
            {
                // A JSON round trip gives a separate copy whose values stay fixed while the
                // original is edited. If serialisation throws, the copy stays null and the
                // Datestamp is always refreshed.
                clonedQipia = JsonConvert.DeserializeObject<QuestionnaireItemPropertyItemAnswer>(JsonConvert.SerializeObject(QuestionnaireItemPropertyItemAnswer));
            }
            catch
            {

            }
            // The raw text form is kept for every value type, before the typed handling below. A
            // null value clears it.
            QuestionnaireItemPropertyItemAnswer.MobileValue = value?.ToString();

            // For this control type, a booking id from the live view control is stored as the
            // answer's GuidValue when the control has one. Any error here is swallowed so that the
            // typed mapping below still runs.
            if (control.ControlType == TorretecControlType.SumCYVOVANDocumentForm)
            {
                try
                {
                    // ViewControls is keyed by the control id as a string. A missing key or a view
                    // that is not a booking control leaves GuidValue as it is.
                    if (context.FormBuilder.ViewControls.ContainsKey(control.ControlId.ToString()))
                    {
                        var bookingControl = context.FormBuilder.ViewControls[control.ControlId.ToString()] as Repository.Interfaces.IDynamicBookingControl;

                        if (bookingControl != null && bookingControl.NewScheduledBookingId.HasValue)
                            QuestionnaireItemPropertyItemAnswer.GuidValue = bookingControl.NewScheduledBookingId;
                    }
                }
                catch
                {
                }
                
            }

            // Each branch parses the text of value with the culture-dependent TryParse. A failed
            // parse stores null rather than keeping the old value. For example, "42" gives
            // IntegerValue 42, while "abc" or null gives null.
            switch (control.ValueType)
            {
                case TorretecValueType.Integer:
                    if (value != null && int.TryParse(value.ToString(), out int intVal))
                        QuestionnaireItemPropertyItemAnswer.IntegerValue = intVal;
                    else
                        QuestionnaireItemPropertyItemAnswer.IntegerValue = null;
                    break;
                case TorretecValueType.Decimal:
                    if (value != null && double.TryParse(value.ToString(), out double doubleVal))
                        QuestionnaireItemPropertyItemAnswer.FloatValue = doubleVal;
                    else
                        QuestionnaireItemPropertyItemAnswer.FloatValue = null;
                    break;
                // bool.TryParse accepts only "true" or "false" in any letter case, so "True" sets
                // BitValue to true and "1" clears it to null.
                case TorretecValueType.Boolean:
                    if (value != null && bool.TryParse(value.ToString(), out bool boolVal))
                        QuestionnaireItemPropertyItemAnswer.BitValue = boolVal;
                    else
                        QuestionnaireItemPropertyItemAnswer.BitValue = null;
                    break;
                case TorretecValueType.DateTime:
                    if (value != null && DateTime.TryParse(value.ToString(), out DateTime dateVal))
                        QuestionnaireItemPropertyItemAnswer.DateValue = dateVal;
                    else
                        QuestionnaireItemPropertyItemAnswer.DateValue = null;
                    break;
                // A Picker supplies a ControlLookup object, so both its Guid id and its text are
                // kept. Any other lookup control supplies something whose text is parsed as a
                // Guid, and StringValue is left untouched.
                case TorretecValueType.LookupValue:
                    if (control.ControlType == TorretecControlType.Picker)
                    {
                        // If value is not a ControlLookup, or its Id is not a Guid, both fields
                        // are cleared.
                        if (value != null && value is ControlLookup && Guid.TryParse(((ControlLookup)value).Id, out Guid guidPickerVal))
                        {
                            QuestionnaireItemPropertyItemAnswer.GuidValue = guidPickerVal;
                            QuestionnaireItemPropertyItemAnswer.StringValue = ((ControlLookup)value).ToString();
                        }
                        else
                        {
                            QuestionnaireItemPropertyItemAnswer.GuidValue = null;
                            QuestionnaireItemPropertyItemAnswer.StringValue = null;
                        }
                    }
                    else
                    {
                        if (value != null && Guid.TryParse(value.ToString(), out Guid guidVal))
                            QuestionnaireItemPropertyItemAnswer.GuidValue = guidVal;
                        else
                            QuestionnaireItemPropertyItemAnswer.GuidValue = null;
                    }
                    break;
                // File answers are only touched when saveDocuments is true. Otherwise this branch
                // leaves the answer unchanged.
                case TorretecValueType.File:
                    if (saveDocuments)
                    {
                        if (control.ControlType == TorretecControlType.Gallery)
                        {
                            var notDeleted = new List<Guid>();
                            // The gallery work is queued on the main thread and is not awaited, so
                            // SetValue returns, and the Datestamp check below runs, before any
                            // cabinet or answer row is written.
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                            {
                                // The gallery value is a list of photo and position pairs, the
                                // same shape that the instance GetValue builds for Gallery
                                // controls.
                                if (value != null && value is List<Tuple<PhotoPageModelItem, Plugin.Geolocator.Abstractions.Position>> photos)
                                {
                                    foreach (var pic in photos)
                                    {
                                        // A photo with an empty Id has not been filed yet. It gets
                                        // a new Id here, and that Id is also used as the cabinet
                                        // document's Id.
                                        var newItem = pic.Item1.Id == Guid.Empty;
                                        pic.Item1.Id = pic.Item1.Id == Guid.Empty ? Guid.NewGuid() : pic.Item1.Id;
                                        if (newItem)
                                        {
                                            // The answer's item id is passed both as the cabinet
                                            // reference and as the id used to find the control for
                                            // the description and name. The answer's own Id
                                            // becomes the lowest link of the chain.
                                            var cabinet = await CreateDigitalCabinet(new Models.Mobile.DigitalCabinetDocument { DateStamp = DateTime.Now, Id = pic.Item1.Id, FilePath = pic.Item1.Path }, QuestionnaireItemPropertyItemAnswer.QuestionnaireItemPropertyItemId, _repo, selectedPersonId, QuestionnaireItemPropertyItemAnswer.QuestionnaireItemPropertyItemId, System.IO.Path.GetFileName(pic.Item1.Path), context, QuestionnaireItemPropertyItemAnswer.Id);

                                        }
                                        // This rebuilds the full list of ids on each pass. After
                                        // the loop it holds every photo id, including ids just
                                        // assigned, and RemoveDeletedDocs keeps exactly these.
                                        notDeleted = photos.Select(o => o.Item1.Id).ToList();
                                    }
                                    // The answer row is read back from the database, and a new row
                                    // is built if none is stored. The comma list is therefore
                                    // saved on that row and not on the in-memory answer passed in.
                                    var qipia = await _repo.Database.Table<QuestionnaireItemPropertyItemAnswer>().Where(d => d.Id == QuestionnaireItemPropertyItemAnswer.Id).FirstOrDefaultAsync();
                                    if (qipia == null)
                                        qipia = new QuestionnaireItemPropertyItemAnswer { Id = QuestionnaireItemPropertyItemAnswer.Id, QuestionnaireGroupAnswerId = QuestionnaireItemPropertyItemAnswer.QuestionnaireGroupAnswerId, Datestamp = DateTime.Now, QuestionnaireItemPropertyItemId = QuestionnaireItemPropertyItemAnswer.QuestionnaireItemPropertyItemId, ChangedBy = "", Status = 1 };
                                    // For example, two photos give "id1,id2", and an empty list
                                    // gives "".
                                    qipia.StringValue = notDeleted.Count > 0 ? String.Join(",", notDeleted.Select(d => d.ToString()).ToList()) : "";
                                    await _repo.InsertOrUpdate(qipia, true);

                                }
                                // This also runs when value is not a photo list. notDeleted is
                                // then empty, so every document linked to this item or answer is
                                // removed.
                                await RemoveDeletedDocs(notDeleted, QuestionnaireItemPropertyItemAnswer.QuestionnaireItemPropertyItemId, _repo, QuestionnaireItemPropertyItemAnswer.Id);
                            });
                        }
                        else if (control.ControlType == TorretecControlType.DocumentSignature)
                        {
                            var notDeleted = new List<Guid>();
                            // Signature saving runs on a pool thread, and WaitAll blocks the
                            // caller until it finishes. So, unlike the gallery branch, the rows
                            // are written before SetValue returns.
                            var foo = Task.Run(async () =>
                            {
                                // A signature is one image. A new one is filed under the
                                // RawSignature category with Status 1 and not marked as
                                // server-created.
                                if (value != null && value is PhotoPageModelItem pic)
                                {
                                    var newItem = pic.Id == Guid.Empty;
                                    pic.Id = pic.Id == Guid.Empty ? Guid.NewGuid() : pic.Id;
                                    if (newItem)
                                    {
                                        var cabinet = await CreateDigitalCabinet(new Models.Mobile.DigitalCabinetDocument { DateStamp = DateTime.Now, Id = pic.Id, FilePath = pic.Path, Status = 1, DocumentCategoryId = Repository.Constants.DocumentCategories.RawSignature, ServerCreated = false }, QuestionnaireItemPropertyItemAnswer.QuestionnaireItemPropertyItemId, _repo, selectedPersonId, QuestionnaireItemPropertyItemAnswer.QuestionnaireItemPropertyItemId, System.IO.Path.GetFileName(pic.Path), context, QuestionnaireItemPropertyItemAnswer.Id);

                                    }
                                    var qipia = await _repo.Database.Table<QuestionnaireItemPropertyItemAnswer>().Where(d => d.Id == QuestionnaireItemPropertyItemAnswer.Id).FirstOrDefaultAsync();
                                    if (qipia == null)
                                        qipia = new QuestionnaireItemPropertyItemAnswer { Id = QuestionnaireItemPropertyItemAnswer.Id, QuestionnaireGroupAnswerId = QuestionnaireItemPropertyItemAnswer.QuestionnaireGroupAnswerId, Datestamp = DateTime.Now, QuestionnaireItemPropertyItemId = QuestionnaireItemPropertyItemAnswer.QuestionnaireItemPropertyItemId, ChangedBy = "", Status = 1 };
                                    // The stored answer row holds the single document id as text.
                                    qipia.StringValue = pic.Id.ToString();
                                    await _repo.InsertOrUpdate(qipia, true);
                                    // Only the current signature is kept. Any earlier signature
                                    // documents for this answer are deleted by the call below, and
                                    // if value is not an image, all of them are.
                                    notDeleted = new List<Guid> { pic.Id };
                                }
                                await RemoveDeletedDocs(notDeleted, QuestionnaireItemPropertyItemAnswer.QuestionnaireItemPropertyItemId, _repo, QuestionnaireItemPropertyItemAnswer.Id);
                            });
                            Task.WaitAll(foo);

                        }
                    }
                    break;
                // Value types with no branch of their own, such as text, are stored as their
                // ToString text, and null clears the field.
                default:
                    QuestionnaireItemPropertyItemAnswer.StringValue = value?.ToString();
                    break;
            }

            // The answer is treated as changed if the snapshot is missing or any of the six typed
            // fields differs. MobileValue is not compared, so a change only to the raw text does
            // not move the Datestamp.
            if (clonedQipia == null || !(
                clonedQipia.BitValue == QuestionnaireItemPropertyItemAnswer.BitValue &&
                clonedQipia.StringValue == QuestionnaireItemPropertyItemAnswer.StringValue &&
                clonedQipia.IntegerValue == QuestionnaireItemPropertyItemAnswer.IntegerValue &&
                clonedQipia.FloatValue == QuestionnaireItemPropertyItemAnswer.FloatValue &&
                clonedQipia.DateValue == QuestionnaireItemPropertyItemAnswer.DateValue &&
                clonedQipia.GuidValue == QuestionnaireItemPropertyItemAnswer.GuidValue))

                QuestionnaireItemPropertyItemAnswer.Datestamp = DateTime.Now;
        }

        /// <summary>
        /// Turns a stored value into display text for a control. It returns null for a null value.
        /// Values of control types not handled below are returned as their plain text.
        /// </summary>
        public static async Task<string> GetFriendlyValue(object valueObj, TorretecControl control)
        {
            var valueString = valueObj?.ToString();
            if (valueString is null) return null;
            // For choice controls with lookups, an integer value is used as a position in the
            // lookup list. For example, "2" gives the third entry's DisplayText, and a position
            // past the end gives null. Without lookups, or with non-numeric text, "1" reads as Yes
            // and anything else as No.
            if (control.ControlType == TorretecControlType.RadioButton || control.ControlType == TorretecControlType.Switch || control.ControlType == TorretecControlType.Checkbox)
            {
                if (control.ControlLookups != null && control.ControlLookups.Count > 0 && int.TryParse(valueString, out int intVal))
                    valueString = control.ControlLookups.Skip(intVal).FirstOrDefault()?.DisplayText;
                else
                    valueString = valueString == "1" ? "Yes" : "No";
            }
            else if (control.ControlType == TorretecControlType.BindablePicker || control.ControlType == TorretecControlType.Fodacode)
            {
                // The value is matched against lookup Ids. No match gives null.
                if (control.ControlLookups != null && control.ControlLookups.Count > 0)
                {
                    valueString = control.ControlLookups.FirstOrDefault(o => o.Id == valueString)?.DisplayText;
                }
                // The LookupSetup query runs after the lookup match, so it receives the
                // already-replaced text, or null, and its DisplayText (or null) is what the method
                // returns.
                if (control.LookupSetup != null)
                {
                    var test = await control.LookupSetup.GetInitialValue(null, valueString);
                    valueString = test?.DisplayText;
                }
            }
            else if (control.ControlType == TorretecControlType.DocumentSignature)
            {
            }
            return valueString;
        }

        /// <summary>
        /// Reads the typed field that matches the value type, with no control or database access. A
        /// Boolean comes back as "1", "0" or null, the same form that GetFriendlyValue reads as Yes
        /// or No for choice controls without lookups. A LookupValue with no Guid gives null.
        /// </summary>
        public static object GetValue(QuestionnaireItemPropertyItemAnswer QuestionnaireItemPropertyItemAnswer, Torretec.Common.FormBuilder.Models.TorretecValueType torretecValueType)
        {
            object value = null;
            switch (torretecValueType)
            {
                case TorretecValueType.Integer:
                    value = QuestionnaireItemPropertyItemAnswer.IntegerValue;
                    break;
                case TorretecValueType.Decimal:
                    value = QuestionnaireItemPropertyItemAnswer.FloatValue;
                    break;
                case TorretecValueType.Boolean:
                    value = QuestionnaireItemPropertyItemAnswer.BitValue == null ? null : QuestionnaireItemPropertyItemAnswer.BitValue == true ? "1" : "0";
                    break;
                case TorretecValueType.DateTime:
                    value = QuestionnaireItemPropertyItemAnswer.DateValue;
                    break;
                case TorretecValueType.LookupValue:
                    if (QuestionnaireItemPropertyItemAnswer.GuidValue.HasValue)
                        value = QuestionnaireItemPropertyItemAnswer.GuidValue;
                    break;

                default:
                    value = QuestionnaireItemPropertyItemAnswer.StringValue;
                    break;
            }
            return value;
        }

        /// <summary>
        /// Reads the typed field into the object shape each control expects. File controls are
        /// rebuilt from cabinet records in the database, and the call blocks until that is done.
        /// When both the value and the context are non-null, the value is also written into the
        /// context under the control's binding id.
        /// </summary>
        public object GetValue(QuestionnaireItemPropertyItemAnswer QuestionnaireItemPropertyItemAnswer, TorretecControl control, ITorretecFormBuilderContext context, IRepoService<SQLiteAsyncConnection> _repo, ICredentialService _cred)
        {
            object value = null;
            switch (control.ValueType)
            {
                case TorretecValueType.Integer:
                    value = QuestionnaireItemPropertyItemAnswer.IntegerValue;
                    break;
                case TorretecValueType.Decimal:
                    value = QuestionnaireItemPropertyItemAnswer.FloatValue;
                    break;
                case TorretecValueType.Boolean:
                    value = QuestionnaireItemPropertyItemAnswer.BitValue;
                    break;
                case TorretecValueType.DateTime:
                    value = QuestionnaireItemPropertyItemAnswer.DateValue;
                    break;
                case TorretecValueType.LookupValue:
                    if (control.ControlType == TorretecControlType.Picker)
                    {
                        // A Picker always gets a ControlLookup, even when GuidValue is null. In
                        // that case its id is the empty text of a null Guid? and its text is
                        // whatever StringValue holds.
                        value = new ControlLookup(QuestionnaireItemPropertyItemAnswer.GuidValue.ToString(), QuestionnaireItemPropertyItemAnswer.StringValue, false);
                    }
                    else
                    {
                        if (QuestionnaireItemPropertyItemAnswer.GuidValue.HasValue)
                            value = QuestionnaireItemPropertyItemAnswer.GuidValue;
                    }
                    break;
                case TorretecValueType.File:
                    if (control.ControlType == TorretecControlType.Gallery)
                    {
                        // StartNew with an async lambda returns a task that wraps the inner task,
                        // which is why the result is read twice below. Reading Result blocks the
                        // calling thread until the queries finish.
                        var task = Task.Factory.StartNew(async () =>
                        {
                            var isMultipleQuestionnaire = false;
                            // The group's Multiple flag decides whether documents are looked up
                            // per item or per answer. A missing group counts as not multiple.
                            var qGroup = await _repo.Database.Table<QuestionnaireGroup>().Where(d => d.Id == QuestionnaireGroupId).FirstOrDefaultAsync();
                            if (qGroup is object)
                                isMultipleQuestionnaire = qGroup.Multiple.GetValueOrDefault();
                            // These are the ids of the consultation-level or group-answer-level
                            // cabinets, depending on ConsultationId. Item-level cabinets point to
                            // them through ParentDigitalCabinetId.
                            var allDocIds = await GetDocIds(_repo);
                            // This matches the item-level links that CreateDigitalCabinet writes
                            // under the ids above, for the answer's item.
                            var pictures = await _repo.Database.GetAllWithChildrenAsync<DigitalCabinet>(o => allDocIds.Contains(o.ParentDigitalCabinetId) && o.ReferenceId == QuestionnaireItemPropertyItemAnswer.QuestionnaireItemPropertyItemId
                                                                && o.ReferenceTableName == "QuestionnaireItemPropertyItem");
                            // For a multiple group, the search goes one level deeper, to the
                            // answer-level links under those item links that reference this
                            // answer's own Id. This keeps the photos of separate answers to the
                            // same item apart.
                            if (isMultipleQuestionnaire)
                            {
                                // The cast to Guid? lets the list be compared with the nullable
                                // ParentDigitalCabinetId in the query.
                                var docQipiIds = pictures.Select(d => (Guid?)d.Id).ToList();
                                pictures = await _repo.Database.GetAllWithChildrenAsync<DigitalCabinet>(o => docQipiIds.Contains(o.ParentDigitalCabinetId)
                                                                && o.ReferenceId == QuestionnaireItemPropertyItemAnswer.Id
                                                                && o.ReferenceTableName == "QuestionnaireItemPropertyItemAnswer");
                            }
                            // Links whose document did not load are skipped. Each photo gets an
                            // empty position, and its Id is the document id, which is what
                            // SetValue's gallery branch keeps or files.
                            var cabinetDocs = pictures.Where(o => o.DigitalCabinetDocument is object).Select(o =>
                                                new Tuple<PhotoPageModelItem, Plugin.Geolocator.Abstractions.Position>
                                                (new PhotoPageModelItem
                                                {
                                                    Path = o.DigitalCabinetDocument.FilePath,
                                                    Id = o.DigitalCabinetDocumentId
                                                }, new Plugin.Geolocator.Abstractions.Position())
                                                ).ToList();
                            return cabinetDocs;
                        });
                        value = task.Result.Result;

                    }
                    else if (control.ControlType == TorretecControlType.DocumentSignature)
                    {
                        // This follows the same lookup path as Gallery above but returns only one
                        // document.
                        var task = Task.Factory.StartNew(async () =>
                        {
                            var isMultipleQuestionnaire = false;
                            var qGroup = await _repo.Database.Table<QuestionnaireGroup>().Where(d => d.Id == QuestionnaireGroupId).FirstOrDefaultAsync();
                            if (qGroup is object)
                                isMultipleQuestionnaire = qGroup.Multiple.GetValueOrDefault();
                            var allDocIds = await GetDocIds(_repo);
                            var pictures = await _repo.Database.GetAllWithChildrenAsync<DigitalCabinet>(o => allDocIds.Contains(o.ParentDigitalCabinetId) && o.ReferenceId == QuestionnaireItemPropertyItemAnswer.QuestionnaireItemPropertyItemId
                                                                && o.ReferenceTableName == "QuestionnaireItemPropertyItem");
                            if (isMultipleQuestionnaire)
                            {
                                var docQipiIds = pictures.Select(d => (Guid?)d.Id).ToList();
                                pictures = await _repo.Database.GetAllWithChildrenAsync<DigitalCabinet>(o => docQipiIds.Contains(o.ParentDigitalCabinetId)
                                                                && o.ReferenceId == QuestionnaireItemPropertyItemAnswer.Id
                                                                && o.ReferenceTableName == "QuestionnaireItemPropertyItemAnswer");
                            }
                            // This takes the first link with a loaded document, or null when there
                            // is none.
                            var doc = pictures.Where(o => o.DigitalCabinetDocument is object).Count() > 0 ? pictures.Where(o => o.DigitalCabinetDocument is object).FirstOrDefault() : null;
                            // The signature is rebuilt as a selected image that carries the
                            // cabinet link's DateStamp.
                            return doc is null ? null : new PhotoPageModelItem { Id = doc.DigitalCabinetDocument.Id, Path = doc.DigitalCabinetDocument.FilePath, Datestamp = doc.DateStamp, IsSelected = true };
                        });
                        value = task.Result.Result;
                    }
                    break;
                default:
                    value = QuestionnaireItemPropertyItemAnswer.StringValue;
                    break;
            }
            // Null values never reach the context. The entry is added on first sight and is
            // replaced only when it is a different object, because != here compares object
            // references.
            if (value is object && context is object)
            {
                if (!context.ControlValues.ContainsKey(control.BindingControlId))
                    context.ControlValues.Add(control.BindingControlId, value);
                if (context.ControlValues[control.BindingControlId] != value)
                    context.ControlValues[control.BindingControlId] = value;
            }
            return value;
        }

        /// <summary>
        /// Returns the ids of the top-level cabinets in the documents tree for this group answer,
        /// keyed by ConsultationId when set and by the group answer's own Id otherwise. The Guid?
        /// type lets callers test these ids against ParentDigitalCabinetId.
        /// </summary>
        private async Task<List<Guid?>> GetDocIds(IRepoService<SQLiteAsyncConnection> _repo)
        {
            var allDocsReferenceId = ConsultationId ?? Id;
            var allDocsReferenceTable = ConsultationId.HasValue ? "Consultation" : "QuestionnaireGroupAnswers";
            var allDocs = await _repo.Database.Table<DigitalCabinet>().Where(o => o.ReferenceId == allDocsReferenceId && o.ReferenceTableName == allDocsReferenceTable).ToListAsync();
            var allDocIds = allDocs.Select(o => (Guid?)o.Id).ToList(); return allDocIds;
        }

        /// <summary>
        /// For example, text "Wound" and file "img1.jpg" give "Wound_img1.jpg".
        /// </summary>
        private string GetDocName(string text, string v)
        {
            return $"{text}_{v}";
        }

        /// <summary>
        /// Finds the distinct document ids linked to an item, or to an answer when the group is
        /// multiple, that are not in keepPhotos. It uses the same lookup as RemoveDeletedDocs but
        /// deletes nothing.
        /// </summary>
        private async Task<List<Guid>> GetDocumentIds(List<Guid> keepPhotos, Guid referenceId, IRepoService<SQLiteAsyncConnection> _repo, Guid? qipiaId = null)
        {
            var ids = new List<Guid>();

            var allDocsReferenceId = ConsultationId ?? Id;
            var allDocsReferenceTable = ConsultationId.HasValue ? "Consultation" : "QuestionnaireGroupAnswers";

            var allDocs = await _repo.Database.Table<DigitalCabinet>().Where(o => o.ReferenceId == allDocsReferenceId && o.ReferenceTableName == allDocsReferenceTable).ToListAsync();
            var allDocIds = allDocs.Select(o => (Guid?)o.Id).ToList();

            var qipiRelatedDocsDeleted = await _repo.Database.Table<DigitalCabinet>().Where(o => allDocIds.Contains(o.ParentDigitalCabinetId) && o.ReferenceId == referenceId && o.ReferenceTableName == "QuestionnaireItemPropertyItem" && !keepPhotos.Contains(o.DigitalCabinetDocumentId)).ToListAsync();
            var isMultipleQuestionnaire = false;
            var qGroup = await _repo.Database.Table<QuestionnaireGroup>().Where(d => d.Id == QuestionnaireGroupId).FirstOrDefaultAsync();
            if (qGroup is object)
            {
                isMultipleQuestionnaire = qGroup.Multiple.GetValueOrDefault();
                // The answer-level narrowing needs the group to be multiple and a non-empty
                // qipiaId. Otherwise the item-level links are used.
                if (isMultipleQuestionnaire && qipiaId.HasValue && qipiaId != Guid.Empty)
                {
                    var docQipiIds = qipiRelatedDocsDeleted.Select(d => (Guid?)d.Id).ToList();
                    qipiRelatedDocsDeleted = await _repo.Database.Table<DigitalCabinet>().Where(o => docQipiIds.Contains(o.ParentDigitalCabinetId) && o.ReferenceId == qipiaId.Value
                                                                                                    && o.ReferenceTableName == "QuestionnaireItemPropertyItemAnswer" && !keepPhotos.Contains(o.DigitalCabinetDocumentId)).ToListAsync();
                }
            }
            return qipiRelatedDocsDeleted.Select(d => d.DigitalCabinetDocumentId).Distinct().ToList();
        }

        /// <summary>
        /// Deletes every document linked to the item, or to this answer in a multiple group, whose
        /// document id is not in keepPhotos, together with every cabinet that points at those
        /// documents. An empty keepPhotos deletes them all.
        /// </summary>
        private async Task RemoveDeletedDocs(List<Guid> keepPhotos, Guid referenceId, IRepoService<SQLiteAsyncConnection> _repo, Guid? qipiaId = null)
        {
            var allDocsReferenceId = ConsultationId ?? Id;
            var allDocsReferenceTable = ConsultationId.HasValue ? "Consultation" : "QuestionnaireGroupAnswers";

            var allDocs = await _repo.Database.Table<DigitalCabinet>().Where(o => o.ReferenceId == allDocsReferenceId && o.ReferenceTableName == allDocsReferenceTable).ToListAsync();
            var allDocIds = allDocs.Select(o => (Guid?)o.Id).ToList();

            // This gathers the item-level links under this group answer's or consultation's
            // cabinets whose document is not being kept.
            var qipiRelatedDocsDeleted = await _repo.Database.Table<DigitalCabinet>().Where(o => allDocIds.Contains(o.ParentDigitalCabinetId) && o.ReferenceId == referenceId && o.ReferenceTableName == "QuestionnaireItemPropertyItem" && !keepPhotos.Contains(o.DigitalCabinetDocumentId)).ToListAsync();
            var isMultipleQuestionnaire = false;
            var qGroup = await _repo.Database.Table<QuestionnaireGroup>().Where(d => d.Id == QuestionnaireGroupId).FirstOrDefaultAsync();
            if (qGroup is object)
            {
                isMultipleQuestionnaire = qGroup.Multiple.GetValueOrDefault();
                // In a multiple group with a known answer id, the candidates become the
                // answer-level links under the item links just found. So only this answer's
                // documents are removed, and other answers to the same item keep theirs.
                if (isMultipleQuestionnaire && qipiaId.HasValue && qipiaId != Guid.Empty)
                {
                    var docQipiIds = qipiRelatedDocsDeleted.Select(d => (Guid?)d.Id).ToList();
                    qipiRelatedDocsDeleted = await _repo.Database.Table<DigitalCabinet>().Where(o => docQipiIds.Contains(o.ParentDigitalCabinetId)
                                                                       && o.ReferenceId == qipiaId.Value
                                                                       && o.ReferenceTableName == "QuestionnaireItemPropertyItemAnswer"
                                                                       && !keepPhotos.Contains(o.DigitalCabinetDocumentId)).ToListAsync();
                }
            }

            // For each link to remove, the document row goes first, then every other cabinet
            // sharing the document (such as the patient, consultation or item levels of the same
            // chain), and finally the link itself.
            foreach (var deletedDoc in qipiRelatedDocsDeleted)
            {
                foreach (var otherCabinetsWithFile in await _repo.Database.Table<DigitalCabinetDocument>().Where(o => o.Id == deletedDoc.DigitalCabinetDocumentId).ToListAsync())
                    await _repo.Delete(otherCabinetsWithFile, otherCabinetsWithFile.ServerCreated, otherCabinetsWithFile.ServerCreated);
                foreach (var otherCabinetsWithFile in await _repo.Database.Table<DigitalCabinet>().Where(o => o.DigitalCabinetDocumentId == deletedDoc.DigitalCabinetDocumentId && o.Id != deletedDoc.Id).ToListAsync())
                    await _repo.Delete(otherCabinetsWithFile, false, false);
                await _repo.Delete(deletedDoc, false, false);
            }
        }

        /// <summary>
        /// Files a document under linked cabinet records. With a consultation the chain is patient,
        /// then consultation, then item, then answer. Without one it is group answer, then item, then answer. It
        /// returns the top record.
        /// </summary>
        private async Task<DigitalCabinet> CreateDigitalCabinet(DigitalCabinetDocument document, Guid referenceId, IRepoService<SQLiteAsyncConnection> _repo, Guid selectedPersonId, Guid questionnaireItemPropertyItemId, string filename, ITorretecFormBuilderContext context, Guid? qipiaId = null)
        {

            // The control is matched by id at the top level or among inner controls. With no
            // match, both the description and the document name stay unset.
            var control = context.FormBuilder.Controls.Where(o => o.ControlId == questionnaireItemPropertyItemId || (o.InnerControls != null && o.InnerControls.Any(z => z.ControlId == questionnaireItemPropertyItemId))).FirstOrDefault();
            var description = "";
            if (control != null)
                description = $"{DateTime.Now.ToString("dd MMM yyyy HH:mm")} - {control.Text}";
            if (control?.Text != null)
                document.DocumentName = GetDocName(control?.Text.Length > 50 ? control?.Text.Substring(0, 50) : control?.Text, filename);
            var cabinetBookmarkId = Guid.NewGuid();
            // With a consultation, the chain has four levels and qipiaId is required: reading
            // qipiaId.Value on a null value throws InvalidOperationException.
            if (ConsultationId.HasValue)
            {
                // The document is saved before any cabinet that references it. Every write passes
                // the consultation id as its last argument.
                await _repo.InsertOrUpdate(document, true, false, null, null, ConsultationId);
                var cabinetBookmark = new DigitalCabinet { Id = cabinetBookmarkId, ReferenceId = selectedPersonId, ReferenceTableName = "Patient", DigitalCabinetDocumentId = document.Id, ParentDigitalCabinetId = null, Status = 1, DateStamp = DateTime.Now, DigitalCabinetDocument = document, Description = description };

                await _repo.InsertOrUpdate(cabinetBookmark, true, false, null, null, ConsultationId);
                var cabinetConsultationId = Guid.NewGuid();
                var cabinetConsultation = new DigitalCabinet { Id = cabinetConsultationId, ReferenceId = ConsultationId.Value, ReferenceTableName = "Consultation", DigitalCabinetDocumentId = document.Id, ParentDigitalCabinetId = cabinetBookmarkId, Status = 1, DateStamp = DateTime.Now, DigitalCabinetDocument = document, Description = description };

                await _repo.InsertOrUpdate(cabinetConsultation, true, false, null, null, ConsultationId);

                var cabinetConsultationItem = new DigitalCabinet { Id = Guid.NewGuid(), ReferenceId = referenceId, ReferenceTableName = "QuestionnaireItemPropertyItem", DigitalCabinetDocumentId = document.Id, ParentDigitalCabinetId = cabinetConsultationId, Status = 1, DateStamp = DateTime.Now, DigitalCabinetDocument = document, Description = description };

                await _repo.InsertOrUpdate(cabinetConsultationItem, true, false, null, null, ConsultationId);
                // This answer-level link is what GetValue and RemoveDeletedDocs look for in
                // multiple groups.
                var cabinetConsultationBatchItem = new DigitalCabinet { Id = Guid.NewGuid(), ReferenceId = qipiaId.Value, ReferenceTableName = "QuestionnaireItemPropertyItemAnswer", DigitalCabinetDocumentId = document.Id, ParentDigitalCabinetId = cabinetConsultationItem.Id, Status = 1, DateStamp = DateTime.Now, DigitalCabinetDocument = document, Description = description };

                await _repo.InsertOrUpdate(cabinetConsultationBatchItem, true, false, null, null, ConsultationId);
                return cabinetBookmark;
            }

            // Without a consultation, writes pass this group answer's Id as their last argument,
            // and the answer-level link is only written when qipiaId is given.
            await _repo.InsertOrUpdate(document, true, false, null, null, Id);
            var cabinetConsultationBatchGroup = new DigitalCabinet { Id = Guid.NewGuid(), ReferenceId = this.Id, ReferenceTableName = "QuestionnaireGroupAnswers", DigitalCabinetDocumentId = document.Id, Status = 1, DateStamp = DateTime.Now, DigitalCabinetDocument = document, Description = description };

            await _repo.InsertOrUpdate(cabinetConsultationBatchGroup, true, false, null, null, Id);
            var cabinetConsultationBatchGroupItemProperty = new DigitalCabinet { Id = Guid.NewGuid(), ReferenceId = referenceId, ReferenceTableName = "QuestionnaireItemPropertyItem", DigitalCabinetDocumentId = document.Id, ParentDigitalCabinetId = cabinetConsultationBatchGroup.Id, Status = 1, DateStamp = DateTime.Now, DigitalCabinetDocument = document, Description = description };

            await _repo.InsertOrUpdate(cabinetConsultationBatchGroupItemProperty, true, false, null, null, Id);
            if (qipiaId.HasValue)
            {
                var cabinetConsultationBatchGroupItem = new DigitalCabinet { Id = Guid.NewGuid(), ReferenceId = qipiaId.Value, ReferenceTableName = "QuestionnaireItemPropertyItemAnswer", DigitalCabinetDocumentId = document.Id, ParentDigitalCabinetId = cabinetConsultationBatchGroupItemProperty.Id, Status = 1, DateStamp = DateTime.Now, DigitalCabinetDocument = document, Description = description };

                await _repo.InsertOrUpdate(cabinetConsultationBatchGroupItem, true, false, null, null, Id);
            }
            return cabinetConsultationBatchGroup;
        }

        /// <summary>
        /// Runs over the context's control values and either stores them into answers (setValues
        /// true) or loads stored answers back into the context. Answers linked through lookup
        /// batches are also used. It returns true when the group has any item set up to look up
        /// another group's answers.
        /// </summary>
        public async Task<bool> MapValues(ITorretecFormBuilderContext context,
            IRepoService<SQLiteAsyncConnection> _repo, ICredentialService _cred,
            Guid selectedPatientId, bool isPatientQuestionnaire,
            bool setValues = false, bool saveDocuments = true)
        {
            List<Guid> qipiIds = new List<Guid>();
            List<Guid?> batchIds = new List<Guid?>();
            List<QuestionnaireItemPropertyItemAnswer> linkedAnswers = new List<QuestionnaireItemPropertyItemAnswer>();
            var IsReadOnly = false;

            // Errors in the lookup phase are caught, so mapping continues with whatever ids and
            // linked answers were gathered before the failure.
            try
            {
                // Check the questionnaire group for lookup questions
                var qGroup = await _repo.Database.GetWithChildrenAsync<QuestionnaireGroup>(QuestionnaireGroupId, true);
                // Loop through all questionnaire items with a questionnaire group lookup setting
                // And find all their questionnaire item property items 
                foreach (var item in qGroup.QuestionnaireItems.Where(o => o.QuestionnaireItemPropertyItems != null
                    && o.QuestionnaireItemPropertyItems.Any(q => q.QuestionnaireItemPropertyItemSettings != null
                    && q.QuestionnaireItemPropertyItemSettings.Any(qipis => qipis.Name.ToLower().Equals("questionnairegrouplookupid") && qipis.Value != null))))
                {
                    // The loop above already picks only items whose property items carry a lookup
                    // setting. This check and the count test collect those property item ids, and
                    // any hit marks the result as read-only.
                    if (item.QuestionnaireItemPropertyItems is object)
                    {
                        var lookupQipis = item.QuestionnaireItemPropertyItems.Where(ss => ss.QuestionnaireItemPropertyItemSettings.Any(qipis => qipis.Name.ToLower().Equals("questionnairegrouplookupid") && qipis.Value != null)).Select(a => a.Id).ToList();
                        if (lookupQipis.Count > 0)
                        {
                            qipiIds.AddRange(lookupQipis);
                            IsReadOnly = true;
                        }

                    }
                }
                // Get the Guid / BatchId of the lookup for later
                batchIds.AddRange(QuestionnaireItemPropertyItemAnswers.Where(qipia => qipiIds.Contains(qipia.QuestionnaireItemPropertyItemId) && qipia.GuidValue != null && qipia.GuidValue != Guid.Empty).Select(s => s.GuidValue));
                // Get the Answers for the linked questionnaire groups
                var linkedQuestionnaireGroupAnswers = new List<QuestionnaireGroupAnswer>();
                // The Guid answers to the lookup items name batches. Every other group answer
                // whose ConsultationBatchId is one of them supplies answers that are merged in
                // below.
                if (batchIds.Count > 0)
                {
                    linkedQuestionnaireGroupAnswers = await _repo.Database.GetAllWithChildrenAsync<QuestionnaireGroupAnswer>(q => batchIds.Contains(q.ConsultationBatchId), true);
                    if (linkedQuestionnaireGroupAnswers.SelectMany(a => a.QuestionnaireItemPropertyItemAnswers).Count() > 0)
                        linkedAnswers.AddRange(linkedQuestionnaireGroupAnswers.SelectMany(a => a.QuestionnaireItemPropertyItemAnswers));
                }
            }
            catch (Exception ex)
            {
                Debugger.Break();
            }

            // Inner controls are 1 level deep.
            var controlDic = context.FormBuilder.Controls.Where(o => o.PropertyName == null).GroupBy(o => o.BindingControlId).ToDictionary(o => o.Key, i => i.FirstOrDefault());
            // Grid inner controls are left out because the Grid branch handles them per row. Only
            // one level of nesting is read.
            var innerControls = context.FormBuilder.Controls.Where(o => o.PropertyName == null && o.ControlType != TorretecControlType.Grid && o.InnerControls != null && o.InnerControls.Count > 0).SelectMany(i => i.InnerControls).GroupBy(o => o.BindingControlId).ToDictionary(o => o.Key, i => i.FirstOrDefault());

            // When an inner control shares a binding id with a top-level control, the top-level
            // control is kept.
            foreach (var inner in innerControls)
            {
                if (!controlDic.ContainsKey(inner.Key))
                    controlDic.Add(inner.Key, inner.Value);
            }

            // Own answers come first in the Union, so where an own answer and a linked answer
            // share an item id, the own one is chosen. Grid row answers, which have an Instance,
            // are left out. Keys are item ids as text and are matched against the control value
            // keys below.
            var dic = QuestionnaireItemPropertyItemAnswers.Union(linkedAnswers).Where(o => o.Instance is null).GroupBy(o => o.QuestionnaireItemPropertyItemId).Select(o => new { QuestionnaireItemPropertyItemId = o.Key, Answer = o.FirstOrDefault() }).ToDictionary(o => o.QuestionnaireItemPropertyItemId.ToString(), i => i.Answer);

            // The loop works on a copy because GetValue adds and replaces entries in
            // context.ControlValues during the loop, and changing a dictionary while enumerating
            // it throws.
            foreach (var val in context.ControlValues.ToList())
            {
                // Each control is wrapped on its own, so one failing control, such as a key that
                // is not a Guid, does not stop the rest.
                try
                {
                    var controlId = val.Key;
                    QuestionnaireItemPropertyItemAnswer currentQuestionnaireItemPropertyItemAnswer = null;

                    // Keys with no matching control are skipped entirely.
                    if (controlDic.ContainsKey(controlId))
                    {
                        var torretecControl = controlDic[controlId];
                        if (torretecControl.ControlType == TorretecControlType.Grid)
                        {
                            // When storing, the grid's value is expected to be a collection of
                            // rows. Each row is matched to answers by inner control id and row
                            // number.
                            if (setValues)
                            {
                                if (val.Value is ObservableCollection<MultiInstanceModel> multiInstances)
                                {
                                    foreach (var multi in multiInstances)
                                    {
                                        foreach (var innerControl in torretecControl.InnerControls)
                                        {
                                            // InstanceNum is set on the shared inner control
                                            // object before each use, so it holds the last row
                                            // processed after the loop.
                                            innerControl.InstanceNum = multi.InstanceNum;
                                            currentQuestionnaireItemPropertyItemAnswer = QuestionnaireItemPropertyItemAnswers.FirstOrDefault(o => o.QuestionnaireItemPropertyItemId == innerControl.ControlId && o.Instance == multi.InstanceNum);
                                            if (currentQuestionnaireItemPropertyItemAnswer == null)
                                            {

                                                currentQuestionnaireItemPropertyItemAnswer = new QuestionnaireItemPropertyItemAnswer
                                                {
                                                    Id = Guid.NewGuid(),
                                                    ChangedBy = _cred.UserId.ToString(),
                                                    Datestamp = DateTime.Now,
                                                    QuestionnaireGroupAnswerId = Id,
                                                    QuestionnaireItemPropertyItemId = innerControl.ControlId,
                                                    Instance = multi.InstanceNum
                                                };

                                                QuestionnaireItemPropertyItemAnswers.Add(currentQuestionnaireItemPropertyItemAnswer);
                                            }
                                            // An inner control id missing from the row's Data is
                                            // saved as an empty answer.
                                            SetValue(currentQuestionnaireItemPropertyItemAnswer, innerControl, multi.Data.TryGetValue(innerControl.ControlId.ToString(), out var cellValue) ? cellValue : null, context, _repo, selectedPatientId, saveDocuments);
                                        }
                                    }
                                    // Stored answers of this grid whose row number is not among
                                    // the current rows are dropped, and a null Instance counts as
                                    // row 0. For example, with rows 1 and 3 present, row 2's
                                    // answers go.
                                    var deleted = QuestionnaireItemPropertyItemAnswers.Where(o => torretecControl.InnerControls.Select(z => z.ControlId).ToList().Contains(o.QuestionnaireItemPropertyItemId) && !multiInstances.Select(z => z.InstanceNum).Distinct().ToList().Contains(o.Instance.GetValueOrDefault()));
                                    foreach (var del in deleted.ToList())
                                    {
                                        QuestionnaireItemPropertyItemAnswers.Remove(del);
                                        // The database delete is queued on the main thread and not
                                        // awaited. Only the removal from the list takes effect at
                                        // once.
                                        Device.BeginInvokeOnMainThread(async () =>
                                        {
                                            await _repo.Delete(del, del.ServerCreated, false);
                                        });
                                    }
                                }

                            }
                            else
                            {
                                if (torretecControl.InnerControls != null)
                                {
                                    // When loading, one row is built for each distinct Instance
                                    // value among the grid's stored answers, and a null Instance
                                    // becomes row 0.
                                    var multiInstances = QuestionnaireItemPropertyItemAnswers.Where(o => torretecControl.InnerControls.Select(i => i.ControlId).Contains(o.QuestionnaireItemPropertyItemId)).Select(o => o.Instance).Distinct()
                                        .Select(o => new MultiInstanceModel { InstanceNum = o.GetValueOrDefault(), Data = new Dictionary<string, object>() }).Distinct().ToList();
                                    foreach (var multi in multiInstances)
                                    {
                                        foreach (var innerControl in torretecControl.InnerControls)
                                        {
                                            innerControl.InstanceNum = multi.InstanceNum;
                                            currentQuestionnaireItemPropertyItemAnswer = QuestionnaireItemPropertyItemAnswers.FirstOrDefault(o => o.QuestionnaireItemPropertyItemId == innerControl.ControlId && o.Instance == multi.InstanceNum);
                                            if (currentQuestionnaireItemPropertyItemAnswer == null)
                                            {

                                                currentQuestionnaireItemPropertyItemAnswer = new QuestionnaireItemPropertyItemAnswer
                                                {
                                                    Id = Guid.NewGuid(),
                                                    ChangedBy = _cred.UserId.ToString(),
                                                    Datestamp = DateTime.Now,
                                                    QuestionnaireGroupAnswerId = Id,
                                                    QuestionnaireItemPropertyItemId = innerControl.ControlId,
                                                    Instance = multi.InstanceNum
                                                };

                                                QuestionnaireItemPropertyItemAnswers.Add(currentQuestionnaireItemPropertyItemAnswer);
                                            }
                                            // GetValue puts the answer's value into
                                            // context.ControlValues under the inner control's
                                            // binding id, and from there it is copied into the
                                            // row's Data keyed by control id.
                                            GetValue(currentQuestionnaireItemPropertyItemAnswer, innerControl, context, _repo, _cred);
                                            if (context.ControlValues.ContainsKey(innerControl.BindingControlId))
                                            {
                                                if (multi.Data.ContainsKey(innerControl.ControlId.ToString()))
                                                    multi.Data[innerControl.ControlId.ToString()] = context.ControlValues[innerControl.BindingControlId];
                                                else
                                                    multi.Data.Add(innerControl.ControlId.ToString(), context.ControlValues[innerControl.BindingControlId]);
                                            }

                                        }
                                    }
                                    // The grid's entry is replaced by its rows in ascending row
                                    // order.
                                    context.ControlValues[controlId] = new ObservableCollection<MultiInstanceModel>(multiInstances.OrderBy(o => o.InstanceNum).ToList());
                                }
                            }

                        }
                        // This is still null for non-grid controls, and for a grid that produced
                        // no rows. In that case the grid falls through and is handled as a single
                        // answer.
                        if (currentQuestionnaireItemPropertyItemAnswer == null)
                        {
                            if (dic.ContainsKey(controlId))
                                currentQuestionnaireItemPropertyItemAnswer = dic[controlId];
                            else
                            {
                                // A new answer takes its item id from the control value key, so
                                // new Guid throws FormatException, which is caught above, when the
                                // key is not a Guid.
                                currentQuestionnaireItemPropertyItemAnswer = new QuestionnaireItemPropertyItemAnswer
                                {
                                    Id = Guid.NewGuid(),
                                    ChangedBy = _cred.UserId.ToString(),
                                    Datestamp = DateTime.Now,
                                    QuestionnaireGroupAnswerId = Id,
                                    QuestionnaireItemPropertyItemId = new Guid(controlId)
                                };

                                QuestionnaireItemPropertyItemAnswers.Add(currentQuestionnaireItemPropertyItemAnswer);
                            }
                            if (controlDic.ContainsKey(controlId))
                            {
                                if (setValues)
                                    SetValue(currentQuestionnaireItemPropertyItemAnswer, torretecControl, val.Value, context, _repo, selectedPatientId, saveDocuments);
                                else
                                    GetValue(currentQuestionnaireItemPropertyItemAnswer, torretecControl, context, _repo, _cred);
                            }
                        }
                    }
                    // This is cleared so the next control starts fresh.
                    currentQuestionnaireItemPropertyItemAnswer = null;
                }
                catch (Exception ex)
                {
                    Debugger.Break();
                }
            }
            // True only if a lookup item was found before any error in the lookup phase.
            return IsReadOnly;
        }

        /// <summary>
        /// retreive the enrolment date recorded for a patient
        /// </summary>        
        public static async Task<DateTime?> GetBELVERELEnrollDate(IRepoService<SQLiteAsyncConnection> _repo, Guid? patientId)
        {
            DateTime? enrollDate = null;
            // The first consultation row found for the patient is tried first. A date stored on
            // the product infusion group answer there takes priority.
            var consultation = await _repo.Database.Table<Consultation>().Where(q => q.PatientId == patientId).FirstOrDefaultAsync();
            if (consultation != null)
            {
                var enrollGroup = await _repo.Database.Table<QuestionnaireGroupAnswer>().Where(o => o.QuestionnaireGroupId == Repository.Constants.BELVERELSettings.ProductInfusionGroupId && o.ConsultationId == consultation.Id).FirstOrDefaultAsync();
                if (enrollGroup != null)
                    enrollDate = (await _repo.Database.Table<QuestionnaireItemPropertyItemAnswer>().Where(o => o.QuestionnaireGroupAnswerId == enrollGroup.Id && o.QuestionnaireItemPropertyItemId == Repository.Constants.BELVERELSettings.ProductInsusionDateControlId).FirstOrDefaultAsync())?.DateValue;
            }

            // If there is no such consultation, group answer or date, the enrolment group answer
            // held under the patient's PartyId is used. If neither source has a date, the result
            // is null.
            if (!enrollDate.HasValue)
            {
                var enrollGroup = await _repo.Database.Table<QuestionnaireGroupAnswer>().Where(o => o.QuestionnaireGroupId == Repository.Constants.BELVERELSettings.EnrollQuestionnaireGroupId && o.PartyId == patientId).FirstOrDefaultAsync();
                if (enrollGroup != null)
                    enrollDate = (await _repo.Database.Table<QuestionnaireItemPropertyItemAnswer>().Where(o => o.QuestionnaireGroupAnswerId == enrollGroup.Id && o.QuestionnaireItemPropertyItemId == Repository.Constants.BELVERELSettings.EnrollmentDateControlId).FirstOrDefaultAsync())?.DateValue;
            }
            return enrollDate;
        }

        [PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        /// <summary>
        /// SetValue moves a child answer's Datestamp only on a real change. This field is this
        /// group answer's own timestamp.
        /// </summary>
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        [Indexed]
        public Guid? QuestionnaireGroupId { get; set; }
        /// <summary>
        /// When set, it selects the consultation-based cabinet chain and lookup key used by
        /// CreateDigitalCabinet, GetDocIds and RemoveDeletedDocs.
        /// </summary>
        [Indexed]
        public Guid? ConsultationId { get; set; }
        public Guid? PartyId { get; set; }
        public Guid? AppId { get; set; }
        public bool ServerCreated { get; set; }
        /// <summary>
        /// MapValues loads group answers whose value here matches a lookup answer's Guid and merges
        /// in their answers.
        /// </summary>
        public Guid? ConsultationBatchId { get; set; }
        public double? Instance { get; set; }
        /// <summary>
        /// The answer set the group answer belongs to; answers of one patient, consultation, set
        /// and group are one answer.
        /// </summary>
        public Guid? SetId { get; set; }
    }
}
