/*
 * Stores per-field overrides for forms as SQLite rows and applies the ones that fit a form control
 * at run time. ProcessControl matches rows to a control by form identifier and field name. It
 * passes the matched rows to CanViewField, GetLabel and GetGroup, and, when any row carries
 * extended settings, to ProcessExtendedSettings. Those four share one scoring scheme over AppId
 * and OrganisationId, so the most specific matching row decides each value. ProcessControl also
 * renames some rows in the caller's list in place, so later calls that share the list see the new
 * names. Search controls get lookup lists or filter callbacks that read the local SQLite
 * repository.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

using Torretec.Common.FormBuilder.Models;
using static Repository.Constants;
using Repository.Models.DbModels.Ext;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.Formbuiler.Controls;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// Each row ties an override to one field: Name and ParentName pick the field and its form,
    /// AppId and OrganisationId set how specific the override is, and Excluded, LabelName,
    /// GroupName and ExtendedSettings carry the override itself.
    /// </summary>
    public class ExcludedObjectModel : IGuidPrimaryKey, ISyncTable
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        /// <summary>
        /// Matched case-insensitively against the control's derived field name; ProcessControl may
        /// rename it in place.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Compared case-insensitively with the control's FormIdentifier; a row with a null
        /// ParentName never matches any control.
        /// </summary>
        public string ParentName { get; set; }
        public string Description { get; set; }
        public Guid? ParentId { get; set; }
        /// <summary>
        /// Compared with both the current project id and the app id; a null AppId moves the row
        /// down to the organisation-only tier.
        /// </summary>
        public Guid? AppId { get; set; }
        public Guid? OrganisationId { get; set; }
        public Guid? RoleId { get; set; }
        /// <summary>
        /// True hides the field. A false row whose AppId equals the current project makes
        /// CanViewField return true before any hiding row is scored.
        /// </summary>
        public bool Excluded { get; set; }
        /// <summary>
        /// Replaces the control's Text when this row wins in GetLabel; rows with a null or empty
        /// value take no part there.
        /// </summary>
        public string LabelName { get; set; }
        /// <summary>
        /// Either a group identifier that is looked up in the controls' GroupIdentifier values or,
        /// when none matches, a group name used as it is.
        /// </summary>
        public string GroupName { get; set; }
        public bool ServerCreated { get; set; }

        /// <summary>
        /// Child settings are linked through their ApplicationObjectSettingId column.
        /// ProcessControl reads Count on this list without a null check, so it must be loaded
        /// before the rows reach it.
        /// </summary>
        [OneToMany("ApplicationObjectSettingId", CascadeOperations = CascadeOperation.All)]
        public List<ApplicationObjectExtendedSetting> ExtendedSettings { get; set; }



        /// <summary>
        /// Matches the rows to one control, then sets Excluded, Text, GroupName and, through
        /// ProcessExtendedSettings, the extended settings. The control is changed in place, and a
        /// control with no matching row is left as it was.
        /// </summary>
        public static async Task ProcessControl(TorretecControl torretecControl,
                                                List<ExcludedObjectModel> excludedObjects,
                                                Guid currentProjectId,
                                                Guid currentOrganisationId,
                                                Guid appId,
                                                List<Guid> userOrganisations,
                                                IRepoService<SQLiteAsyncConnection> _repo,
                                                List<TorretecControl> torretecControls,
                                                List<TorretecControl> otherTorretecControls = null)
        {
            // The field name is the last segment of PropertyName. For example,
            // "CurrentItem.PatientName" gives "PatientName".
            string fieldName = "";
            // A control without a property path is matched by its ControlId text instead.
            if (torretecControl.PropertyName != null)
            {
                var propertyNameSplit = torretecControl.PropertyName.Split('.');
                fieldName = propertyNameSplit[propertyNameSplit.Length - 1];
                // A three-part path ending in ContactNo, such as
                // "CurrentItem.PatientMobileNumber.ContactNo", is matched by its middle segment
                // "PatientMobileNumber"; otherwise every such field would be named ContactNo.
                if (fieldName == "ContactNo" && propertyNameSplit.Length == 3)
                    fieldName = propertyNameSplit[1];
            }
            else
                fieldName = torretecControl.ControlId.ToString();

            //Workaround to include alternate number if Excluded from SecondAlternateNo portal field :)
            if (excludedObjects.FirstOrDefault(o => o.Name == "AlternativeNumber") != null)
            {
                // Only the first row with this name is renamed in each call. The object in the
                // caller's list is changed, so the new name persists for later calls.
                var alt = excludedObjects.FirstOrDefault(o => o.Name == "AlternativeNumber");
                alt.Name = "PatientAlternativeNumber";
            }

            // Same in-place rename as above, for the mobile number row.
            if (excludedObjects.FirstOrDefault(o => o.Name == "MobileNumber") != null)
            {
                var alt = excludedObjects.FirstOrDefault(o => o.Name == "MobileNumber");
                alt.Name = "PatientMobileNumber";
            }


            //Get excluded object for field instance
            var excludedObjectsForField = excludedObjects.Where(o => o.ParentName != null && (o.ParentName?.ToLower() == torretecControl.FormIdentifier?.ToLower() && o.Name != null && o.Name?.ToLower() == fieldName.ToLower())).ToList();
            // Matching on ParentName and Name is case-insensitive, and a control with a null
            // FormIdentifier matches no row. With no rows, Excluded, Text and GroupName keep their
            // current values.
            if (excludedObjectsForField.Count == 0)
                return;

            //Process field exclusion
            torretecControl.Excluded = !CanViewField(excludedObjectsForField, currentProjectId, currentOrganisationId, appId, userOrganisations);

            //Process field Label
            var label = GetLabel(excludedObjectsForField, currentProjectId, currentOrganisationId, appId, userOrganisations);
            // A null label, meaning no row with a LabelName fitted a tier, leaves the control's
            // own Text.
            if (label != null)
                torretecControl.Text = label;

            //Process field Group
            var group = GetGroup(excludedObjectsForField, currentProjectId, currentOrganisationId, appId, userOrganisations);
            if (group != null)
            {
                // The group string is first treated as an identifier. A control carrying that
                // GroupIdentifier lends its GroupName, so several fields can join one named group.
                var isIdentifier = torretecControls.FirstOrDefault(o => o.GroupIdentifier != null && o.GroupIdentifier.ToLower() == group.ToLower());

                // if its not in the first collection also check in other collection
                if (isIdentifier == null && otherTorretecControls != null)
                    isIdentifier = otherTorretecControls.FirstOrDefault(o => o.GroupIdentifier != null && o.GroupIdentifier.ToLower() == group.ToLower());

                // For example, group "g1" matching a control whose GroupName is "Contact" gives
                // "Contact"; with no match, "g1" itself becomes the GroupName.
                torretecControl.GroupName = isIdentifier != null ? isIdentifier.GroupName : group;
            }

            // Only torretecControls, not otherTorretecControls, is passed on, so the province
            // control that the city filter looks up has to be in the first list.
            if (excludedObjectsForField.Any(o => o.ExtendedSettings.Count > 0))
                await ProcessExtendedSettings(torretecControl, excludedObjectsForField, currentProjectId, currentOrganisationId, appId, userOrganisations, _repo, torretecControls);
        }


        //Singling out extended settings processing for performance
        private static async Task ProcessExtendedSettings(TorretecControl torretecControl,
                                                          List<ExcludedObjectModel> excludedObjects,
                                                          Guid currentProjectId,
                                                          Guid currentOrganisationId,
                                                          Guid appId,
                                                          List<Guid> userOrganisations,
                                                          IRepoService<SQLiteAsyncConnection> _repo,
                                                          List<TorretecControl> torretecControls)
        {
            // Picks a single row's whole settings list by the tiers GetGroup uses, then applies
            // each setting. Settings from lower-tier rows are not merged in.
            int level = 0;
            List<ApplicationObjectExtendedSetting> extendedSettings = new List<ApplicationObjectExtendedSetting>();
            // Entries are visited in list order and each tier test uses "<", so among entries of
            // equal level the first one wins. A project entry is only considered while level is
            // below 5, and an appId entry only while level is below 3.
            excludedObjects.Where(f => f.ExtendedSettings.Count > 0).ToList().ForEach(delegate (ExcludedObjectModel field)
            {
                if (field.AppId != null)
                {
                    if ((level < 5) && (field.AppId == currentProjectId))
                    {
                        if (field.OrganisationId != null)
                        {
                            if ((level < 5) && userOrganisations.Contains((Guid)field.OrganisationId))
                            {
                                extendedSettings = field.ExtendedSettings;
                                level = 5;
                            }
                        }
                        else
                        {
                            if (level < 4)
                            {
                                extendedSettings = field.ExtendedSettings;
                                level = 4;
                            }
                        }
                    }
                    else if ((level < 3) && (field.AppId == appId))
                    {
                        if (field.OrganisationId != null)
                        {
                            if ((level < 3) && userOrganisations.Contains((Guid)field.OrganisationId))
                            {
                                extendedSettings = field.ExtendedSettings;
                                level = 3;
                            }
                        }
                        else
                        {
                            if (level < 2)
                            {
                                extendedSettings = field.ExtendedSettings;
                                level = 2;
                            }
                        }
                    }
                }
                else if ((level == 0) && (field.OrganisationId != null && field.OrganisationId == currentOrganisationId))
                {
                    extendedSettings = field.ExtendedSettings;
                    level = 1;
                }
            });

            // Setting names are compared exactly and unknown names are skipped. When a name
            // repeats, the later entry overwrites the earlier one's effect.
            foreach (var item in extendedSettings)
            {
                // The field type setting is not applied to the control here.
                if (item.Name == ApplicationExtendedSettingTypes.fieldType)
                {
                    continue;
                }
                else if (item.Name == ApplicationExtendedSettingTypes.required)
                {
                    // bool.TryParse takes "true" or "false" in any letter case; any other value,
                    // such as "yes", leaves IsRequired unchanged.
                    if (bool.TryParse(item.Value, out bool val))
                        torretecControl.IsRequired = val;
                }
                else if (item.Name == ApplicationExtendedSettingTypes.searchEndPoint_url)
                {
                    // A null URL makes the control plain text entry; a URL ending in anything
                    // other than "ADDRESS_CITY/" leaves the control type as it was.
                    if (item.Value == null)
                        torretecControl.ControlType = TorretecControlType.TextEntry;
                    else if (item.Value != null && item.Value.EndsWith("ADDRESS_CITY/"))
                    {
                        torretecControl.ControlType = TorretecControlType.Search;
                        // The city list is not loaded now; these callbacks query the local
                        // LookupValue table each time the picker asks.
                        torretecControl.LookupSetup = new LookupSetup
                        {
                            GetInitialValue = async (picker, val) =>
                            {
                                // A null or non-Guid stored value searches for Guid.Empty. When no
                                // row is found, the raw value is shown as both key and text.
                                Guid lookupId = Guid.Empty;
                                if (val != null)
                                    Guid.TryParse(val, out lookupId);

                                var dbRec = await _repo.Database.Table<LookupValue>().Where(z => z.ProjectId == currentProjectId && z.LookupId == lookupId).FirstOrDefaultAsync();
                                if (dbRec != null)
                                    return new ControlLookup(dbRec.LookupId.ToString(), dbRec.Name, false);

                                return new ControlLookup(val, val, false);
                            },
                            OnFilter = async (picker, old, newVal) =>
                            {
                                // The selected province is read from the control bound to
                                // PatientAddress.Line3. That control must be in torretecControls,
                                // or the lookup of its BindingControlId fails.
                                var prov = picker.MainContext.ControlValues[torretecControls.FirstOrDefault(o => o.PropertyName == "CurrentItem.PatientAddress.Line3").BindingControlId];
                                Guid parentId = Guid.Empty;
                                if (prov != null)
                                    Guid.TryParse(prov.ToString(), out parentId);

                                // Cities are narrowed to the chosen province only when a province
                                // value is set and parses to a Guid, and cities with no ParentId
                                // are always kept. The text filter is a case-insensitive substring
                                // match, so "ton" keeps a city named "Easton"; null or empty text
                                // keeps all.
                                var lookupValues = await _repo.Database.Table<LookupValue>()
                                                                .Where(z => z.ProjectId == currentProjectId
                                                                       && z.LookupValueGroupId == LookupValueGroupTypes.ADDRESS_CITY
                                                                       && (prov == null || z.ParentId == null || parentId == Guid.Empty || z.ParentId == (Guid?)parentId)
                                                                       && (newVal == null || newVal == "" || (z.Name.ToLower().Contains(newVal.ToLower()))))
                                                                .ToListAsync();

                                // Rows are sorted by Sequence in memory, after the query returns.
                                return lookupValues.OrderBy(o => o.Sequence).Select(o => new ControlLookup(o.LookupId.ToString(), o.Name, false)).ToList();
                            },
                            InitialFilterLoad = true
                        };
                    }

                }
                else if (item.Name == ApplicationExtendedSettingTypes.dataEndPoint_url)
                {
                    // A null URL makes the control plain text entry, as in the search branch;
                    // other endings leave it unchanged.
                    if (item.Value == null)
                        torretecControl.ControlType = TorretecControlType.TextEntry;
                    else if (item.Value != null && item.Value.EndsWith("ADDRESS_PROVINCE"))
                    {
                        torretecControl.ControlType = TorretecControlType.Search;
                        torretecControl.ValueType = TorretecValueType.SearchString;
                        // Unlike cities, province choices are loaded once, here, ordered by
                        // Sequence and stored on the control. The value type is also switched to
                        // SearchString.
                        torretecControl.ControlLookups = (await _repo.Database.Table<LookupValue>().Where(z => z.ProjectId == currentProjectId && z.LookupValueGroupId == LookupValueGroupTypes.ADDRESS_PROVINCE).ToListAsync()).OrderBy(o => o.Sequence).Select(o => new ControlLookup(o.LookupId.ToString(), o.Name, false)).ToList();
                    }
                    else if (item.Value != null && item.Value.EndsWith("PATIENT_OCCUPATION"))
                    {
                        torretecControl.ControlType = TorretecControlType.Search;
                        // Occupation choices load the same way, but ValueType keeps its current
                        // value.
                        torretecControl.ControlLookups = (await _repo.Database.Table<LookupValue>().Where(z => z.ProjectId == currentProjectId && z.LookupValueGroupId == LookupValueGroupTypes.PATIENT_OCCUPATION).ToListAsync()).OrderBy(o => o.Sequence).Select(o => new ControlLookup(o.LookupId.ToString(), o.Name, false)).ToList();
                    }
                }
                else if (item.Name == ApplicationExtendedSettingTypes.parentFieldId)
                {
                    // A null Value makes Replace throw; that is caught below, and LookupSetup is
                    // then not replaced.
                    try
                    {
                        // For example, "CurrentItem___Province" becomes "CurrentItem.Province",
                        // and its last segment "Province" is stored as CascadeBindingControlId.
                        var val = item.Value.Replace("___", ".");
                        var propertyNameSplit = val.Split('.');
                        var fieldName = propertyNameSplit[propertyNameSplit.Length - 1];

                        // This replaces any LookupSetup built by an earlier setting for the same
                        // control, including the city search.
                        torretecControl.LookupSetup = new LookupSetup
                        {
                            OnFilter = async (picker, old, newVal) =>
                            {
                                // The id is read from LookupSetup when the filter runs, not when
                                // it is built. Until CascadeBindingControlId holds Guid text, the
                                // filter returns an empty list.
                                if (!Guid.TryParse(torretecControl.LookupSetup.CascadeBindingControlId, out Guid cascadeBindingControlId))
                                    return new List<ControlLookup>();

                                // The binding id must also match a QuestionnaireItemPropertyItem
                                // row, which serves only as an existence check.
                                var qipi = await _repo.Database.Table<QuestionnaireItemPropertyItem>().Where(s => s.Id == cascadeBindingControlId).FirstOrDefaultAsync();
                                if (qipi == null)
                                    return new List<ControlLookup>();

                                var context = picker.MainContext;
                                if (context != null && context.ControlValues.ContainsKey(torretecControl.LookupSetup.CascadeBindingControlId))
                                {
                                    // A missing or non-Guid parent value leaves parentId as
                                    // Guid.Empty, which matches only parent links stored with that
                                    // empty id.
                                    Guid.TryParse(context.ControlValues[torretecControl.LookupSetup.CascadeBindingControlId]?.ToString(), out Guid parentId);

                                    // Child lookup ids are collected from the parent-link table
                                    // first. The project's LookupValue rows with those ids are
                                    // then fetched and sorted by Sequence. The typed text newVal
                                    // is not used by this filter.
                                    var questionnaireLookupValueParents = (await _repo.Database.Table<QuestionnaireLookupValueParents>().Where(o => o.QuestionnaireLookupValueParentId == parentId).ToListAsync()).Select(o => o.QuestionnaireLookupValueId).ToList();
                                    var lookupValues = (await _repo.Database.Table<LookupValue>()
                                                                                    .Where(s => s.ProjectId == currentProjectId &&
                                                                                    (questionnaireLookupValueParents.Contains(s.LookupId)))
                                                                                    .ToListAsync()).OrderBy(o => o.Sequence)
                                                                                    .Select(o => new ControlLookup(o.LookupId.ToString(), o.Name, false)).ToList();

                                    return lookupValues;
                                }

                                return new List<ControlLookup>();
                            },
                            InitialFilterLoad = true,
                            CascadeBindingControlId = fieldName

                        };
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Debugger.Break();
                    }
                }
                else if (item.Name == ApplicationExtendedSettingTypes.sortOrder)
                {
                    // A non-numeric value leaves ControlSequence unchanged.
                    if (int.TryParse(item.Value, out int sOrder))
                    {
                        torretecControl.ControlSequence = sOrder;
                    }
                }
                else if (item.Name == ApplicationExtendedSettingTypes.enableNA)
                {
                    // Parsed like the required setting; an unparsable value leaves AllowNA
                    // unchanged.
                    if (bool.TryParse(item.Value, out bool allow))
                    {
                        torretecControl.AllowNA = allow;
                    }
                }
            }
        }



        #region Methods

        /// <summary>
        /// Returns the GroupName of the most specific matching row, or null when none fits. Tiers,
        /// from highest: AppId equals currentProjectId and OrganisationId is one of
        /// userOrganisations (5); AppId equals currentProjectId and there is no organisation (4);
        /// AppId equals appId with a user organisation (3); AppId equals appId alone (2); no AppId
        /// and OrganisationId equals currentOrganisationId (1). Other rows are ignored.
        /// </summary>
        public static string GetGroup(List<ExcludedObjectModel> excludedObjects, Guid currentProjectId, Guid currentOrganisationId, Guid appId, List<Guid> userOrganisations)
        {
            // Holds the winning GroupName, despite its name.
            string label = null;
            int level = 0;

            excludedObjects.Where(f => !string.IsNullOrEmpty(f.GroupName)).ToList()
                .ForEach(delegate (ExcludedObjectModel field)
                {
                    if (field.AppId != null)
                    {
                        // A project row whose organisation is not one of the user's still enters
                        // this branch and sets nothing. It is never tried against appId.
                        if ((level < 5) && (field.AppId == currentProjectId))
                        {
                            if (field.OrganisationId != null)
                            {
                                if ((level < 5) && userOrganisations.Contains((Guid)field.OrganisationId))
                                {
                                    label = field.GroupName;
                                    level = 5;
                                }
                            }
                            else
                            {
                                if (level < 4)
                                {
                                    label = field.GroupName;
                                    level = 4;
                                }
                            }
                        }
                        else if ((level < 3) && (field.AppId == appId))
                        {
                            if (field.OrganisationId != null)
                            {
                                if ((level < 3) && userOrganisations.Contains((Guid)field.OrganisationId))
                                {
                                    label = field.GroupName;
                                    level = 3;
                                }
                            }
                            else
                            {
                                if (level < 2)
                                {
                                    label = field.GroupName;
                                    level = 2;
                                }
                            }
                        }
                    }
                    else if ((level == 0) && (field.OrganisationId != null && field.OrganisationId == currentOrganisationId))
                    {
                        // An organisation-only row wins only while nothing has been chosen, so the
                        // first such row is kept and later ones are ignored.
                        label = field.GroupName;
                        level = 1;
                    }
                });

            // An empty list, or a list with no fitting row, gives null.
            return label;
        }



        /// <summary>
        /// Uses the same tier selection as GetGroup over rows with a non-empty LabelName. Example:
        /// a row with no AppId and the current organisation sets level 1. A later row with AppId
        /// equal to appId and no organisation raises it to 2, and a later project row with no
        /// organisation wins at 4.
        /// </summary>
        public static string GetLabel(List<ExcludedObjectModel> excludedObjects, Guid currentProjectId, Guid currentOrganisationId, Guid appId, List<Guid> userOrganisations)
        {
            string label = null;
            int level = 0;

            excludedObjects.Where(f => !string.IsNullOrEmpty(f.LabelName)).ToList()
                .ForEach(delegate (ExcludedObjectModel field)
                {
                    if (field.AppId != null)
                    {
                        if ((level < 5) && (field.AppId == currentProjectId))
                        {
                            if (field.OrganisationId != null)
                            {
                                if ((level < 5) && userOrganisations.Contains((Guid)field.OrganisationId))
                                {
                                    label = field.LabelName;
                                    level = 5;
                                }
                            }
                            else
                            {
                                if (level < 4)
                                {
                                    label = field.LabelName;
                                    level = 4;
                                }
                            }
                        }
                        else if ((level < 3) && (field.AppId == appId))
                        {
                            if (field.OrganisationId != null)
                            {
                                if ((level < 3) && userOrganisations.Contains((Guid)field.OrganisationId))
                                {
                                    label = field.LabelName;
                                    level = 3;
                                }
                            }
                            else
                            {
                                if (level < 2)
                                {
                                    label = field.LabelName;
                                    level = 2;
                                }
                            }
                        }
                    }
                    else if ((level == 0) && (field.OrganisationId != null && field.OrganisationId == currentOrganisationId))
                    {
                        label = field.LabelName;
                        level = 1;
                    }
                });

            return label;
        }


        /// <summary>
        /// Decides visibility from the rows for one field. The result is false when a hiding row
        /// fits a tier, unless a showing row exists for the current project.
        /// </summary>
        public static bool CanViewField(List<ExcludedObjectModel> excludedObjects, Guid currentProjectId, Guid currentOrganisationId, Guid appId, List<Guid> userOrganisations)
        {
            bool canView = true;
            int level = 0;

            // A non-excluded row whose AppId equals currentProjectId shows the field whatever its
            // organisation, overriding every hiding row. A null AppId never equals the project id.
            if (excludedObjects.Any(e => !e.Excluded && e.AppId == currentProjectId))
                return true;

            // Only hiding rows are scored here. canView only ever moves from true to false, so the
            // result is fixed once any row fits a tier; the level gates, which differ from
            // GetLabel's, only decide which branch later rows enter.
            excludedObjects.Where(f => f.Excluded).ToList()
                .ForEach(delegate (ExcludedObjectModel field)
                {
                    if (field.AppId != null)
                    {
                        // Example: a hiding row at app level sets level 2; a later project row
                        // still enters here because 2 is below 4, and the result stays false.
                        if ((level < 4) && (field.AppId == currentProjectId))
                        {
                            if (field.OrganisationId != null)
                            {
                                if ((level < 5) && userOrganisations.Contains((Guid)field.OrganisationId))
                                {
                                    canView = false;
                                    level = 5;
                                }
                            }
                            else
                            {
                                if (level < 4)
                                {
                                    canView = false;
                                    level = 4;
                                }
                            }
                        }
                        else if ((level < 2) && (field.AppId == appId))
                        {
                            if (field.OrganisationId != null)
                            {
                                if ((level < 3) && userOrganisations.Contains((Guid)field.OrganisationId))
                                {
                                    canView = false;
                                    level = 3;
                                }
                            }
                            else
                            {
                                if (level < 2)
                                {
                                    canView = false;
                                    level = 2;
                                }
                            }
                        }
                    }
                    else if ((level == 0) && (field.OrganisationId != null && field.OrganisationId == currentOrganisationId))
                    {
                        canView = false;
                        level = 1;
                    }
                });

            // True when no hiding row fitted any tier, which includes an empty list.
            return canView;
        }
        #endregion
    }
}
