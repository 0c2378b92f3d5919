/*
 * Turns a stored control value, normally a Guid in string form, into a ControlLookup key and
 * display-name pair for form pickers. It also lists candidates for a search popup. Each resolver
 * parses the value, queries one table through the shared _repo connection and falls back to the
 * raw string when no row matches. The questionnaire lookup resolvers also narrow rows by
 * projectId, by the consultation type held in the picker's form context and, for grouped values,
 * by propertyItem's lookup group, so these fields must be set before the resolvers run.
 */
using System;
using System.Threading.Tasks;
using Torretec.Interfaces;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using SQLite;
using System.Collections.Generic;
using System.Linq;

namespace CYVOVAN.Core.Models.Mobile
{
    public partial class QuestionnaireGroup : IGuidPrimaryKey, ISyncTable
    {
        /// <summary>
        /// Holds the settings that the lookup resolvers read on every call: the repository, the
        /// consultation filter flag, the project and the property item.
        /// </summary>
        internal sealed class ControlLookupSources
        {
            public IRepoService<SQLiteAsyncConnection> _repo;
            public bool filterByConsultationType;
            /// <summary>
            /// When null, only rows whose ProjectId is also null pass the project conditions; when
            /// set, rows for that project or with no project pass.
            /// </summary>
            public Guid? projectId;
            /// <summary>
            /// Read only by the grouped resolver, which takes its lookup group id from this item.
            /// </summary>
            public QuestionnaireItemPropertyItem propertyItem;

            #region ControlLookupItemsSources_Implementations    
            #region Medicine
            public async Task<ControlLookup> _ctrlLookupItemTypeMedicineToLookup(Torretec.Common.Formbuiler.Controls.DynamicBindablePicker picker, string val)
            {
                var lookupId = Guid.Empty;
                // A null or unparseable value leaves lookupId as Guid.Empty, so the query runs
                // against that id and normally finds nothing.
                if (val != null) Guid.TryParse(val, out lookupId);
                var lookupValueSource = await _repo.Database.Table<Medicine>().Where(z => z.Id == lookupId).FirstOrDefaultAsync();
                if (lookupValueSource != null) return new ControlLookup(lookupValueSource.Id.ToString(), lookupValueSource.Name);
                // Nothing matched, so the raw value becomes both the key and the text and still
                // shows in the picker, for example "abc" shows as "abc".
                return new ControlLookup(val, val);
            }
            #endregion Medicine

            #region MedicineCategory
            public async Task<ControlLookup> _ctrlLookupItemTypeMedicineCategoryToLookup(Torretec.Common.Formbuiler.Controls.DynamicBindablePicker picker, string val)
            {
                var lookupId = Guid.Empty;
                if (val != null) Guid.TryParse(val, out lookupId);
                var lookupValueSource = await _repo.Database.Table<MedicineCategory>().Where(z => z.Id == lookupId).FirstOrDefaultAsync();
                if (lookupValueSource != null) return new ControlLookup(lookupValueSource.Id.ToString(), lookupValueSource.Name);
                return new ControlLookup(val, val);
            }
            #endregion MedicineCategory


            /// <summary>
            /// Matches names case-insensitively by substring; a null or empty search term matches
            /// every category, and at most 100 are returned, sorted by name.
            /// </summary>
            public async Task<List<ControlLookup>> _ctrlLookupItemTypeMedicineCategoryAutoComplete(Torretec.Common.Formbuiler.Controls.DynamicSearchPopup picker, 
                string old, string newVal)
            {
                return (await _repo.Database.Table<MedicineCategory>()
                    .Where(z => (newVal == null || newVal == "" || z.Name.ToLower().Contains(newVal.ToLower())))
                    .OrderBy(o => o.Name)
                    .Take(100)
                    .ToListAsync()).Select(o => new ControlLookup(o.Id.ToString(), o.Name)).ToList();
            }

            #region QuestionnaireLookupValue
            public async Task<ControlLookup> _ctrlLookupItemTypeQuestionnaireLookupValueToLookup(Torretec.Common.Formbuiler.Controls.DynamicBindablePicker picker, string val)
            {
                var lookupId = Guid.Empty;
                Guid? consultationTypeId = null;
                // The consultation type is read from the picker's form context only when this flag
                // is set; otherwise consultationTypeId stays null and the type condition passes
                // every row.
                if (filterByConsultationType)
                {
                    var context = picker.BindingContext as ITorretecFormBuilderContext;
                    if (context != null)
                    {
                        if (context.ControlValues.ContainsKey(Repository.Constants.FixedControlIds.ConsultationTypeId)
                            && context.ControlValues[Repository.Constants.FixedControlIds.ConsultationTypeId] != null)
                        {
                            // A value that is present but not a Guid leaves consultationTypeId
                            // null, so the lookup is not narrowed by type.
                            if (Guid.TryParse(context.ControlValues[Repository.Constants.FixedControlIds.ConsultationTypeId].ToString(), out var parsedConsultationTypeId))
                                consultationTypeId = parsedConsultationTypeId;
                        }
                    }
                }
                if (val != null) Guid.TryParse(val, out lookupId);
                // A row passes if it has no project or matches projectId, and if no type was
                // found, or its type matches, or it has no type.
                var lookupValueSource = await _repo.Database.Table<QuestionnaireLookupValue>()
                    .Where(z => z.QuestionnaireLookupValueId == lookupId
                        && (z.ProjectId == null || z.ProjectId == projectId)
                        && (consultationTypeId == null || z.ConsultationTypeId == consultationTypeId || z.ConsultationTypeId == null))
                    .FirstOrDefaultAsync();
                // This returns the QuestionnaireLookupValueId used for matching, so the stored value
                // resolves again after a round trip.
                if (lookupValueSource != null) return new ControlLookup(lookupValueSource.QuestionnaireLookupValueId.ToString(), lookupValueSource.Name);
                return new ControlLookup(val, val);
            }

            public async Task<ControlLookup> _ctrlLookupItemTypeQuestionnaireLookupGroupValueToLookup(Torretec.Common.Formbuiler.Controls.DynamicBindablePicker picker, string val)
            {
                var lookupId = Guid.Empty;
                if (val != null) Guid.TryParse(val, out lookupId);
                Guid? consultationTypeId = null;
                // This resolver reads the consultation type from the context whatever
                // filterByConsultationType holds.
                var context = picker.BindingContext as ITorretecFormBuilderContext;
                if (context != null)
                {
                    if (context.ControlValues.ContainsKey(Repository.Constants.FixedControlIds.ConsultationTypeId)
                        && context.ControlValues[Repository.Constants.FixedControlIds.ConsultationTypeId] != null)
                    {
                        if (Guid.TryParse(context.ControlValues[Repository.Constants.FixedControlIds.ConsultationTypeId].ToString(), out var parsedConsultationTypeId))
                            consultationTypeId = parsedConsultationTypeId;
                    }
                }
                // Loads the group rows whose QuestionnaireLookupGroupId equals the property item's
                // group id and that are global or belong to projectId.
                var lookupGroups = await _repo.Database.Table<QuestionnaireLookupGroup>()
                    .Where(o => o.QuestionnaireLookupGroupId == propertyItem.QuestionnaireLookupGroupId
                        && (o.ProjectId == null || o.ProjectId == projectId))
                    .ToListAsync();
                // The values are matched on the group rows' own Id, not on
                // QuestionnaireLookupGroupId, so a value's QuestionnaireLookupGroupId must hold a
                // group row's Id to be found.
                var lookupValueGroupIds = lookupGroups.ToList().Select(o => o.Id).Distinct().ToList();
                // An empty id list means no group passed, so the query finds nothing and the raw
                // value is returned.
                var lookupValueSource = await _repo.Database.Table<QuestionnaireLookupValue>()
                    .Where(z => lookupValueGroupIds.Contains(z.QuestionnaireLookupGroupId)
                        && (z.ConsultationTypeId == consultationTypeId || z.ConsultationTypeId == null)
                        && (z.ProjectId == null || z.ProjectId == projectId)
                        && z.QuestionnaireLookupValueId == lookupId)
                    .FirstOrDefaultAsync();
                // The key is the QuestionnaireLookupValueId, which is the field the query matched
                // on.
                if (lookupValueSource != null) return new ControlLookup(lookupValueSource.QuestionnaireLookupValueId.ToString(), lookupValueSource.Name);
                return new ControlLookup(val, val);
            }
            #endregion QuestionnaireLookupValue
            #endregion ControlLookupItemsSources_Implementations
        }
    }

}
