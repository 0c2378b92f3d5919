/*
 * Describes a wound record stored in a SQLite table and supplies the form used to edit it.
 * GetControls builds the form's ordered list of controls, each bound through a property path on
 * CurrentItem, with pickers for location, category, type and sub type. The type and sub type
 * pickers narrow their choices by reading the value their parent picker currently holds in the
 * form's shared ControlValues dictionary. PropertyChanged takes the key of a changed control and
 * shows or hides the type, sub type and other type controls in ControlVisibility, based on what
 * the database holds for the chosen parent. The static control ids connect the two methods,
 * because both use their string forms as keys in ControlValues and ControlVisibility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using System.Threading.Tasks;
using SQLiteNetExtensions.Attributes;
using Torretec.Common.FormBuilder;
using Torretec.Interfaces;
using System.ComponentModel;
using SQLite;
using SQLiteNetExtensions.Extensions;
using Torretec.Common.FormBuilder.Models;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// Each instance is one row of the wound table. The class also defines the form controls that
    /// edit a wound and reacts to value changes in that form.
    /// </summary>
    [AddInotifyPropertyChangedInterface]
    public class WoundcareWound : IGuidPrimaryKey, ISyncTable
    {
        /// <summary>
        /// These fixed ids identify picker and text controls across the form. Their ToString()
        /// forms are the keys into MainContext.ControlValues and ControlVisibility, so changing one
        /// means changing every lookup and visibility rule that uses it.
        /// </summary>
        static public Guid categoryControlId = Guid.Parse("fd9e50e5-4f42-4609-85d4-9d7e104d7653");
        static public Guid typeControlId = Guid.Parse("2544dd14-f082-447f-bfc3-d6eaaa27791d");
        static public Guid subTypeControlId = Guid.Parse("506e1409-1a15-4dca-ad42-24f89f039f3f");
        static public Guid otherTypeControlId = Guid.Parse("1dd69f55-9975-4e86-a945-a8d0edb1d16a");
        static public Guid locationControlId = Guid.Parse("039521a2-b02d-49f1-8636-45af415d1f7c");
        [PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        /// <summary>
        /// Keyed on WoundcareAssessmentId. It is read-only and does not cascade, so saving the wound
        /// never writes the assessment.
        /// </summary>
        [OneToOne("WoundcareAssessmentId", CascadeOperations = CascadeOperation.None, ReadOnly = true)]
        public WoundcareAssessment WoundcareAssessment { get; set; }
        public Guid WoundcareAssessmentId { get; set; }
        public int WoundNumber { get; set; }
        public Guid WoundcareCategoryId { get; set; }
        /// <summary>
        /// Navigation properties like this one stay null unless the row is read with
        /// SQLiteNetExtensions' WithChildren calls, so the friendly text properties below guard
        /// each one with ?.
        /// </summary>
        [OneToOne("WoundcareCategoryId", CascadeOperations = CascadeOperation.None, ReadOnly = true)]
        public WoundcareCategory WoundcareCategory { get; set; }
        public Guid WoundcareLocationId { get; set; }
        [OneToOne("WoundcareLocationId", CascadeOperations = CascadeOperation.None, ReadOnly = true)]
        public WoundcareLocation WoundcareLocation { get; set; }
        public Guid WoundcareTypeId { get; set; }
        public string WoundcareOtherType { get; set; }
        /// <summary>
        /// Nullable because a type may have no sub types. PropertyChanged clears the sub type
        /// control value in that case.
        /// </summary>
        public Guid? WoundcareSubTypeId { get; set; }
        [OneToOne("WoundcareSubTypeId", CascadeOperations = CascadeOperation.None, ReadOnly = true)]
        public WoundcareSubType WoundcareSubType { get; set; }
        [OneToOne("WoundcareTypeId", CascadeOperations = CascadeOperation.None, ReadOnly = true)]
        public WoundcareType WoundcareType { get; set; }
        public string PrimaryDiagnosis { get; set; }
        public string SecondaryDiagnosis { get; set; }
        public string ICD10Codes { get; set; }
        public string PMB { get; set; }
        /// <summary>
        /// Not stored as a table column. It only holds a progress object in memory alongside the
        /// wound.
        /// </summary>
        [Ignore]
        public WoundcareWoundProgres FirstWoundcareWoundProgress { get; set; }
        public bool ServerCreated { get; set; }
        [Ignore]
        public string TitleFriendly
        {
            get
            {
                // Example: WoundNumber 2 with a location named "Left heel" gives "2. - Left heel".
                // With the location not loaded, it gives "2. - ".
                return $"{this.WoundNumber}. - {this.WoundcareLocation?.Name}";
            }
        }
        public string DetailFriendly
        {
            get
            {
                // When the category or sub type is not loaded, its side of the " - " is empty. For
                // example, a category "Burn" with no sub type gives "Burn - ".
                return $"{this.WoundcareCategory?.Name} - {this.WoundcareSubType?.Name}" ;
            }
        }

        /// <summary>
        /// Builds the controls in display order, grouped under "Wound Details" and "Diagnosis", and
        /// marks every one as required. The location and category lists are read once while the
        /// form is built. The type and sub type lists are fetched on demand through LookupSetup, so
        /// they can follow the parent choice.
        /// </summary>
        static public async Task<List<TorretecControl>> GetControls(IRepoService<SQLiteAsyncConnection> _repo, List<ExcludedObjectModel> excludedObjects, Guid projectId)
        {
            // Wound number has no ControlId, so PropertyChanged never reacts to it. It is bound as
            // an integer through CurrentItem.WoundNumber.
            var controls = new List<TorretecControl>();
            controls.Add(new TorretecControl 
                {
                   ControlType = TorretecControlType.Text,
                   ValueType = TorretecValueType.IntNumber,
                   Text = "Wound Number", 
                   PropertyName = "CurrentItem.WoundNumber",
                   IsRequired = true,
                   GroupName = "Wound Details",
                });
            // The location lookups are sorted by name in the database query, and each uses the
            // row's Guid string as its key and the name as its display text.
            controls.Add(new TorretecControl
            {
                ControlId = locationControlId,
                ControlType = TorretecControlType.Picker,
                ValueType = TorretecValueType.Guid,
                Text = "Wound Location",
                PropertyName = "CurrentItem.WoundcareLocationId",
                IsRequired = true,
                ControlLookups = (await _repo.Database.Table<WoundcareLocation>()
                            .OrderBy(o => o.Name)
                            .ToListAsync())
                           .Select(o => new ControlLookup(o.Id.ToString(), o.Name)).ToList(),
                GroupName = "Wound Details",
            });
            // The category picker carries categoryControlId, so its selection drives both the type
            // filter below and the type visibility set in PropertyChanged.
            controls.Add(new TorretecControl
            {
                ControlId = categoryControlId,
                ControlType = TorretecControlType.Picker,
                ValueType = TorretecValueType.Guid,
                Text = "Wound Category",
                PropertyName = "CurrentItem.WoundcareCategoryId",
                IsRequired = true,
                ControlLookups = (await _repo.Database.Table<WoundcareCategory>()
                           .OrderBy(o => o.Name)
                           .ToListAsync())
                           .Select(o => new ControlLookup(o.Id.ToString(), o.Name)).ToList(),
                GroupName = "Wound Details",
            });
            controls.Add(
               new TorretecControl
               {
                   ControlId = typeControlId,
                   ControlType = TorretecControlType.Picker,
                   ValueType = TorretecValueType.Guid,
                   Text = "Wound Type",
                   GroupName = "Wound Details",
                   PropertyName = "CurrentItem.WoundcareTypeId",
                   IsRequired = true,
                   LookupSetup = new LookupSetup
                   {
                       GetInitialValue = async (picker, val) =>
                        {
                            // When val is not a Guid, TryParse leaves lookupId as Guid.Empty, and
                            // the lookup by id is then expected to find no row.
                            Guid lookupId = Guid.Empty;
                            if (val != null)
                                Guid.TryParse(val, out lookupId);
                            var dbRec = await _repo.Database.Table<WoundcareType>().Where(z => z.Id == lookupId).FirstOrDefaultAsync();
                            // There are three outcomes. A matching type row shows its name. The
                            // empty-Guid string means no selection and returns null. Any other
                            // text is shown as given, for example "abc" becomes a lookup with key
                            // and text both "abc".
                            if (dbRec != null)
                                return new ControlLookup(dbRec.Id.ToString(), dbRec.Name);
                            else if (val == Guid.Empty.ToString())
                                return null;
                            else
                                return new ControlLookup(val, val);
                        },
                       OnFilter = async (picker, old, newVal) =>
                       {
                           // Reads the category picker's current value from the shared form
                           // context, so the type list depends on what the user picked there.
                           var prov = picker
                               .MainContext
                               .ControlValues[categoryControlId.ToString()];

                           Guid parentId = Guid.Empty;
                           if (prov != null)
                               Guid.TryParse(prov.ToString(), out parentId);
                           // A type passes the parent check when no category is chosen, when the
                           // chosen value is not a parsable Guid, or when its category matches. It
                           // passes the name check when the search text is empty or appears in its
                           // name, ignoring case; for example, "ul" matches "Ulcer". Sorting by
                           // Sequence happens in memory, after the rows are loaded.
                           return (await _repo.Database.Table<WoundcareType>()
                               .Where(z => (
                                    (prov == null ||
                                     z.WoundcareCategoryId == null ||
                                     parentId == Guid.Empty ||
                                     z.WoundcareCategoryId == parentId
                                     ) &&
                                     ((newVal == null || newVal == "") || z.Name.ToLower().Contains(newVal.ToLower()))))
                               .ToListAsync())
                               .OrderBy(o => o.Sequence)
                               .Select(o => new ControlLookup(o.Id.ToString(), o.Name))
                               .ToList();
                       },
                       InitialFilterLoad = true
                   }
               });
            // Mirrors the type picker one level down: the initial value is resolved the same way,
            // and the list is filtered by the type picker's current value instead of the
            // category's.
            controls.Add(
               new TorretecControl
               {
                   ControlId = subTypeControlId,
                   ControlType = TorretecControlType.Picker,
                   ValueType = TorretecValueType.Guid,
                   Text = "Wound Sub Type",
                   GroupName = "Wound Details",
                   PropertyName = "CurrentItem.WoundcareSubTypeId",
                   IsRequired = true,
                   LookupSetup = new LookupSetup
                   {
                       GetInitialValue = async (picker, val) =>
                       {
                           Guid lookupId = Guid.Empty;
                           if (val != null)
                               Guid.TryParse(val, out lookupId);
                           var dbRec = await _repo.Database.Table<WoundcareSubType>().Where(z => z.Id == lookupId).FirstOrDefaultAsync();
                           if (dbRec != null)
                               return new ControlLookup(dbRec.Id.ToString(), dbRec.Name);
                           else if (val == Guid.Empty.ToString())
                               return null;
                           else
                               return new ControlLookup(val, val);
                       },
                       OnFilter = async (picker, old, newVal) =>
                       {
                           var prov = picker
                               .MainContext
                               .ControlValues[typeControlId.ToString()];
                           // As with the type filter, an unparsable parent value leaves parentId
                           // at Guid.Empty, and the filter then drops the parent restriction.
                           Guid parentId = Guid.Empty;
                           if (prov != null)
                               Guid.TryParse(prov.ToString(), out parentId);
                           return (await _repo.Database.Table<WoundcareSubType>()
                               .Where(z => (
                                    (prov == null ||
                                     z.WoundcareTypeId == null ||
                                     parentId == Guid.Empty ||
                                     z.WoundcareTypeId == parentId
                                     ) &&
                                     ((newVal == null || newVal == "") || z.Name.ToLower().Contains(newVal.ToLower()))))
                               .ToListAsync())
                               .OrderBy(o => o.Sequence)
                               .Select(o => new ControlLookup(o.Id.ToString(), o.Name))
                               .ToList();
                       },
                       InitialFilterLoad = true
                   }
               });
            // Shown only while a type named "Other" is selected. PropertyChanged controls this
            // through otherTypeControlId.
            controls.Add(new TorretecControl
            {
                ControlId = otherTypeControlId,
                ControlType = TorretecControlType.Text,
                Text = "Wound Other Type",
                GroupName = "Wound Details",
                PropertyName = "CurrentItem.WoundcareOtherType",
                IsRequired = true,
            });
            // The diagnosis controls have no ControlId, so PropertyChanged leaves their visibility
            // untouched.
            controls.Add(new TorretecControl
            {
                ControlType = TorretecControlType.MultilineText,
                Text = "Primary Diagnosis",
                PropertyName = "CurrentItem.PrimaryDiagnosis",
                IsRequired = true,
                GroupName = "Diagnosis",
            });
            controls.Add(new TorretecControl
            {
                ControlType = TorretecControlType.MultilineText,
                Text = "Secondary Diagnosis",
                PropertyName = "CurrentItem.SecondaryDiagnosis",
                IsRequired = true,
                GroupName = "Diagnosis",
            });
            controls.Add(new TorretecControl
            {
                ControlType = TorretecControlType.Text,
                Text = "ICD10 Codes",
                PropertyName = "CurrentItem.ICD10Codes",
                IsRequired = true,
                GroupName = "Diagnosis",
            });
            controls.Add(new TorretecControl
            {
                ControlType = TorretecControlType.Text,
                Text = "PMB",
                PropertyName = "CurrentItem.PMB",
                IsRequired = true,
                GroupName = "Diagnosis",
            });
            return controls;
        }
        /// <summary>
        /// Reacts to one changed form value, identified by key. It first makes sure the stock order
        /// item controls have a visibility entry, then handles a category change or a type change.
        /// Because the two ids differ, at most one of those branches runs for a given key.
        /// </summary>
        public async Task PropertyChanged(string key, FormBuilder formBuilder, IRepoService<SQLiteAsyncConnection> _repo, object sender)
        {
            // The sender must be the form's ObservableDictionary of control values, otherwise the
            // cast throws before anything else runs.
            var controlValues = (ObservableDictionary<string, object>)sender;
            // Controls nested in the stock order item container are addressed by the container id
            // and the inner control id joined with "___".
            var quantityControlId = $"{WoundcareWoundStockOrderItem.WoundcareWoundStockOrderItemContainerControlId}___{WoundcareWoundStockOrderItem.QuantityControlId}";
            var stockItemControlId = $"{WoundcareWoundStockOrderItem.WoundcareWoundStockOrderItemContainerControlId}___{WoundcareWoundStockOrderItem.StockItemControlId}";
            // Hides each nested control only when it has no visibility entry yet, so a visibility
            // already set elsewhere is not overwritten.
            if (!formBuilder.MainContext.ControlVisibility.ContainsKey(quantityControlId))
            {
                formBuilder.MainContext.ControlVisibility[quantityControlId] = false;
            }
            if (!formBuilder.MainContext.ControlVisibility.ContainsKey(stockItemControlId))
            {
                formBuilder.MainContext.ControlVisibility[stockItemControlId] = false;
            }
            // Both sides are lowercased, so the key matches whatever letter case the form uses for
            // the Guid string.
            if (key.ToLower() == categoryControlId.ToString().ToLower())
            {
                if (Guid.TryParse(controlValues[key]?.ToString(), out var woundcareCategoryId))
                {
                    // The type picker stays visible only when at least one type belongs to the
                    // chosen category. For example, a category with zero types hides it.
                    var typeCount = await _repo.Database.Table<WoundcareType>().Where(o => o.WoundcareCategoryId == woundcareCategoryId).CountAsync();
                    formBuilder.MainContext.ControlVisibility[typeControlId.ToString()] = typeCount > 0;
                }
                else
                {
                    // A cleared or unparsable category hides the type picker.
                    formBuilder.MainContext.ControlVisibility[typeControlId.ToString()] = false;
                }
            }
            if (key.ToLower() == typeControlId.ToString().ToLower())
            {
                if (Guid.TryParse(controlValues[key]?.ToString(), out var woundcareTypeId))
                {
                    // Counts the sub types under the chosen type. With none, the sub type value is
                    // cleared first, so a hidden picker does not keep a stale selection.
                    var typeCount = await _repo.Database.Table<WoundcareSubType>().Where(o => o.WoundcareTypeId == woundcareTypeId).CountAsync();
                    if (typeCount == 0)
                        formBuilder.MainContext.ControlValues[subTypeControlId.ToString()] = null;
                    formBuilder.MainContext.ControlVisibility[subTypeControlId.ToString()] = typeCount > 0;
                    // Collects the ids of every type named "Other". More than one such type can
                    // exist, for example one per category, so the check uses Contains rather than
                    // a single id.
                    var otherSubTypeIds = (await _repo.Database.Table<WoundcareType>().Where(z => z.Name == "Other").ToListAsync()).Select(o => o.Id).ToList();
                    var otherTypeSelected = otherSubTypeIds.Contains(woundcareTypeId);
                    // Clears the free-text other type on this wound when a different type is
                    // picked, so text entered earlier is not kept.
                    if (!otherTypeSelected)
                        this.WoundcareOtherType = null;
                    formBuilder.MainContext.ControlVisibility[otherTypeControlId.ToString()] = otherTypeSelected;
                }
                else
                {
                    // Without a valid type id, both dependent controls are hidden, but their
                    // current values are left as they are.
                    formBuilder.MainContext.ControlVisibility[subTypeControlId.ToString()] = false;
                    formBuilder.MainContext.ControlVisibility[otherTypeControlId.ToString()] = false;
                }
            }

        }

        /// <summary>
        /// The patient and practice of the wound, and the wound-type details of the Telvatec forms;
        /// WoundcareWoundTypeId is one of WoundcareWoundTypes.
        /// </summary>
        public Guid? PatientId { get; set; }
        public Guid? PracticeId { get; set; }
        public int? WoundcareWoundTypeId { get; set; }
        /// <summary>
        /// Non-nullable flags default to false. The bool? flags below can also hold null, meaning
        /// no answer has been given, besides yes or no.
        /// </summary>
        public bool VascularDisorder { get; set; }
        public string WoundLocation { get; set; }
        public bool PeripheralPulse { get; set; }
        public bool PresenceOfSlough { get; set; }
        public bool Slip { get; set; }
        public bool TrappedUnderPressureCooker { get; set; }
        public bool Staff { get; set; }
        public bool? Cellulitis { get; set; }
        public bool? Cement { get; set; }
        public bool? FootCare { get; set; }
        public bool? FootReduction { get; set; }
        public bool? FootStatus { get; set; }
        public bool? FootUcler { get; set; }
        public bool? Glucometer { get; set; }
        public bool? LRDr { get; set; }
        public bool? LRPPU { get; set; }
        public bool? LRSSE { get; set; }
        public bool? Lowerlimb { get; set; }
        public bool? OffloadingTools { get; set; }
        public bool? ShoeInsole { get; set; }
        /// <summary>
        /// Like the first flags above, this one is non-nullable, so an unset value reads as false.
        /// </summary>
        public bool Nephrectomy { get; set; }
    }
}
