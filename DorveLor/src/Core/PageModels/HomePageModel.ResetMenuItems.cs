/*
 * Builds the home screen menu as a flat list of HomeItem entries, each tagged with a HomeItemGroup
 * and a Command that runs when the entry is tapped. The single method branches twice on whether
 * the app runs for patients. The first branch adds the profile actions. The second branch either
 * queries the local database for the user's profiles, active consultations, consultation types and
 * saved questionnaire answers, or adds questionnaire categories and group-action batches. Both
 * paths then add the same settings-group entries. Along the way the method reads shared fields
 * such as SeperateQuestionnaireCategories and MultiInstanceGroupWithIdentifier, renames
 * profileGroup, writes UserProfiles and toggles Loading around the work.
 */
using FreshMvvm;
using CYVOVAN.Core;
using CYVOVAN.Core.Models.Mobile;
using DorveLor.Bootstrap.Constants;
using Torretec.Interfaces;
using Repository;
using Repository.Models.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DorveLor.Core.PageModels
{
    public partial class HomePageModel : FreshBasePageModel
    {
        /// <summary>
        /// Returns the new list without storing it, so the caller decides what to do with it; the
        /// patient path also leaves UserProfiles holding the profiles it found.
        /// </summary>
        private async Task<List<HomeItem>> ResetMenuItems()
        {
            // Set before the first await and cleared just before returning; if a query throws, the
            // method leaves without reaching the reset at the end.
            Loading = true;
            var newItems = new List<HomeItem>();

            // Patient apps get one generic Add Profile entry; the other app kind builds its own
            // add entries plus search and scanning tools.
            if (_patientCreds.IsPatientApp)
            {
                // profileGroup is a shared field, so renaming it here changes the name seen by
                // every item that references this same instance, including items built in earlier
                // calls.
                profileGroup.Name = ProjectSpecificSettings.ProfileOptionsGroupName;
                newItems.Add(new HomeItem()
                {
                    Title = "Add Profile",
                    FAIcon = "\uF234",
                    Group = profileGroup,
                    BackgroundColor = (Color)Application.Current.Resources["AccentColor"],
                    Command = new Command(AddPatient)
                });
            }
            else
            {
                profileGroup.Name = App.PatientDisplayName + " Options";
                // With no custom add groups configured, a single entry uses the older add flow;
                // otherwise one entry per matching questionnaire category is shown instead.
                if (CustomAddPatientGroups.Count == 0)
                {
                    newItems.Add(new HomeItem
                    {
                        Title = "Add " + App.PatientDisplayName,
                        FAIcon = "\uF234",
                        Group = profileGroup,
                        BackgroundColor = (Color)Application.Current.Resources["AccentColor"],
                        Command = new Command(AddPatientOldMethod)
                    });
                }
                else
                {
                    // Only categories whose MobileGroupHeader equals exactly "Add " plus the
                    // display name qualify, e.g. "Add Client" when the display name is "Client";
                    // they are ordered by category Sequence, then group Sequence, and each command
                    // captures its own category.
                    newItems.AddRange(SeperateQuestionnaireCategories
                        .Where(o => o.MobileGroupHeader == "Add " + App.PatientDisplayName)
                        .OrderBy(o => o.Sequence).ThenBy(o => o.Grp.Sequence)
                        .Select(o => new HomeItem()
                        {
                            Title = o.Grp.Name,
                            FAIcon = o.MobileIcon,
                            Group = profileGroup,
                            BackgroundColor = (Color)Application.Current.Resources["AccentColor"],
                            Command = new Command(() => AddQuestionnaireSeperateCategory(o))
                        }).ToList());
                }
                // Search is always offered in this branch and has no background colour set, unlike
                // the add entries.
                newItems.Add(new HomeItem
                {
                    Title = App.PatientDisplayName + " Search",
                    FAIcon = "\uF002",
                    Group = profileGroup,
                    Command = new Command(SearchProfile)
                });

                // The remaining profile tools are gated independently: an environment flag, the
                // Bookings permission, and two project settings.
                if (Constants.CurrentAppConfigEnvironment.IsFord)
                    newItems.Add(new HomeItem
                    {
                        Title = "Scheduled Consultations",
                        FAIcon = "\uF4FF",
                        Group = profileGroup,
                        Command = new Command(ScheduledConsultationsPage.PageCommand())
                    });

                if (App.UserPermissionWithRights.Any(o => o.Permission == PermissionList.Bookings))
                    newItems.Add(new HomeItem
                    {
                        Title = "Scheduled Bookings",
                        FAIcon = "\uF133",
                        Group = profileGroup,
                        Command = new Command(BookingsPage.PageCommand())
                    });

                if (ProjectSpecificSettings.ScanQRCode)
                    newItems.Add(new HomeItem
                    {
                        Title = "Scan QR Code",
                        FAIcon = "\uF029",
                        Group = profileGroup,
                        Command = new Command(QRCodePage.PageCommand())
                    });

                if (ProjectSpecificSettings.ScanBarcode)
                    newItems.Add(new HomeItem
                    {
                        Title = "Bar Code",
                        FAIcon = "\uF02A",
                        Group = profileGroup,
                        Command = new Command(BarCodeScanPage.PageCommand())
                    });
            }

            if (_patientCreds.IsPatientApp)
            {
                // Looks up the signed-in user's own Patient row; if there is none, the ?. yields
                // null and only the other two conditions below can match.
                var patientFamilyId = (await _repo.Database
                    .Table<Patient>()
                    .Where(o => o.Id == _cred.UserId)
                    .FirstOrDefaultAsync() as Person)?.PatientFamilyId;

                // A profile belongs to the user when it shares the user's family id, is the user's
                // own record, or was downloaded using the user's profile. It must also belong to
                // the selected project or to none, and have no MasterPartyId. The null check on
                // patientFamilyId stops every profile with a null family id from matching when the
                // user has none.
                UserProfiles = await _repo.Database.Table<Patient>()
                .Where(o => ((patientFamilyId != null && o.PatientFamilyId == patientFamilyId)
                    || o.Id == _cred.UserId
                    || o.ProfileUsedToDownload == (Guid?)_cred.UserId)
                    && (o.AppId == App.SelectedProjectId
                    || o.AppId == null)
                    && o.MasterPartyId == null)
                .ToListAsync();

                // These ids scope every later consultation and answer query; an empty list yields
                // no consultations and no answers.
                var patientIds = UserProfiles.Select(o => o.Id).ToList();

                // Workflow ids that count as active; id 23 is always left out even when marked
                // active.
                var activeWorkflows = (await _repo.Database.Table<Workflow>().Where(o => o.IsActiveStatus == true && o.Id != 23)
                    .ToListAsync())
                    .Select(o => o.Id)
                    .ToList();

                // Consultations of the listed profiles whose workflow is active, loaded with their
                // child records.
                var activeConsultations = await _repo.Database.GetAllWithChildrenAsync<Consultation>(o =>
                        patientIds.Contains(o.PatientId) &&
                        activeWorkflows.Contains(o.WorkFlowId), true);

                // Every consultation of these profiles, whatever its workflow, cast to Guid? so
                // Contains can be compared with the nullable ConsultationId below.
                var patientConsultations = (await _repo.Database.Table<Consultation>()
                        .Where(o => patientIds.Contains(o.PatientId)).ToListAsync())
                        .Select(o => (Guid?)o.Id).ToList();

                // Saved answers whose group id is in SeperateGroupIds and that belong to a profile
                // directly through PartyId or through one of its consultations. The in-memory Join
                // then pairs each answer with every category whose group has the same id: an
                // answer with no such category is dropped, and an answer matching two categories
                // appears twice.
                var patientAnswers = (await _repo.Database.Table<QuestionnaireGroupAnswer>()
                    .Where(o => o.QuestionnaireGroupId != null &&
                        SeperateGroupIds.Contains(o.QuestionnaireGroupId)
                        && ((o.PartyId != null && patientIds.Contains((Guid)o.PartyId))
                        || (o.ConsultationId != null && patientConsultations.Contains(o.ConsultationId)))
                    ).ToListAsync()).Join(SeperateQuestionnaireCategories, answer => answer.QuestionnaireGroupId,
                        cat => (Guid?)cat.Grp.Id, (answer, cat) => new {answer, cat}).ToList();


                /*excludeAddIfInstanceExists contains the a list of all consultation type ids were an the groupings (a patient has to be part of the grouping) and are unique
                */
                var excludeAddIfInstanceExists =
                    patientAnswers.Select(answer => answer.cat.ConsultationTypeId).Union(SeperateQuestionnaireCategories.Select(o => (Guid?) o.ConsultationTypeId)).Distinct().ToList();

                // Active consultations come first in the patient path, newest Datestamp first,
                // with a null Group.
                newItems.AddRange(activeConsultations.OrderByDescending(o => o.Datestamp).Select(o => new HomeItem() { Group = null, Title = o.Name, Command = new Command(ConsultationDrawer.ConsultationCommand(o)) }).ToList());

                // One entry per found profile, in query order, under the profile group.
                newItems.AddRange(UserProfiles.Select(o => new HomeItem
                {
                    Group = profileGroup,
                    Title = o.FullName,
                    Command = new Command(ViewPatientPageModel.DefaultCommand(o))
                }).ToList());

                if (!ProjectSpecificSettings.HideQRCodeHomePage)
                    newItems.Add(new HomeItem
                    {
                        Title = "QR Code",
                        FAIcon = "\uF029",
                        Group = profileGroup,
                        Command = new Command(QRCodePage.PageCommand())
                    });

                // Consultation types enabled for this app, ordered by Sequence; the ordering is
                // lazy, so each of the two enumerations below re-sorts the same loaded list.
                var consultationTypes = (await _repo.Database.Table<ConsultationType>()
                .Where(o => AppConsultationTypes.Contains(o.Id)).ToListAsync())
                    .OrderBy(o => o.Sequence).ThenBy(o => o.Sequence);

                // Consultation type groups are numbered from 5 upward in the order they are
                // enumerated. The list is built once, so every item's FirstOrDefault looks up
                // the same HomeItemGroup instances.
                var currentGroupingSequence = 5;
                // Each labelled type gets its own group even when labels repeat, and a label is
                // replaced by its GroupingNames entry when one exists. For example, three labelled
                // types create groups 5, 6 and 7 and leave currentGroupingSequence at 8, so the
                // later category filter keeps categories with Sequence 8 or more. Two types with
                // the same label create two groups with one name, and the lookups below always
                // pick the first.
                var groupNames = consultationTypes.Where(o => o.GroupLabel != null && o.GroupLabel != "")
                    .Select(o => new HomeItemGroup(currentGroupingSequence++, ProjectSpecificSettings.GroupingNames.ContainsKey(o.GroupLabel) ?
                    ProjectSpecificSettings.GroupingNames[o.GroupLabel] : o.GroupLabel)).ToList();

                List<HomeItem> ctypeHomeItems = new List<HomeItem>();
                // ZENSAVIO gives a type no command unless ShowCreateHomeScreenButton is set, and
                // takes its colours from the type; other environments always give a command and
                // then pass the items to SetCustomIcons.
                if(Constants.CurrentAppConfigEnvironment.IsZENSAVIO)
                {
                    // Group repeats the name mapping used for groupNames, so a labelled type
                    // resolves to a group created from its label; unlabelled types fall into
                    // profileGroup.
                    ctypeHomeItems = consultationTypes.Select(o => new HomeItem
                    {
                        Title = o.Name,
                        Command = (o.ShowCreateHomeScreenButton ? new Command(ConsultationDrawer.ConsultationByConsultationTypeCommand(o)) : null),
                        FAIcon = o.Icon,
                        BackgroundColor = o.HomeItemBackgroundColor,
                        TextColor = o.HomeItemTextColor,
                        Group = (
                            (o.GroupLabel != null && o.GroupLabel != "") ?
                                groupNames.FirstOrDefault(g => g.Name ==
                                (ProjectSpecificSettings.GroupingNames.ContainsKey(o.GroupLabel) ?
                                    ProjectSpecificSettings.GroupingNames[o.GroupLabel] : o.GroupLabel))
                            : profileGroup)
                    }).ToList();
                }
                else
                {
                    ctypeHomeItems = consultationTypes.Select(o => new HomeItem
                    {
                        Title = o.Name,
                        Command = new Command(ConsultationDrawer.ConsultationByConsultationTypeCommand(o)),
                        FAIcon = o.Icon,
                        Group = (
                            (o.GroupLabel != null && o.GroupLabel != "") ?
                                groupNames.FirstOrDefault(g => g.Name ==
                                (ProjectSpecificSettings.GroupingNames.ContainsKey(o.GroupLabel) ?
                                    ProjectSpecificSettings.GroupingNames[o.GroupLabel] : o.GroupLabel))
                            : profileGroup)
                    }).ToList();
                    // Applied only in this branch, after every type item has been built.
                    QuestionnaireGroup.SetCustomIcons(ctypeHomeItems);
                }

                newItems.AddRange(ctypeHomeItems);

                // GroupBy uses the group objects' equality, so each distinct group among the type
                // items gets one History entry unless HideHistory is set; this includes
                // profileGroup when an unlabelled type exists.
                foreach (var grp in ctypeHomeItems.GroupBy(o => o.Group))
                {
                    if (grp.Count() > 0 && !ProjectSpecificSettings.HideHistory)
                        newItems.Add(new HomeItem
                        {
                            Title = "History",
                            FAIcon = "\uF1DA",
                            Group = grp.Key,
                            Command = new Command(HistoryPage.PageCommand())
                        });
                }

                // Maps an answer id to the title shown for that answer; answers without an entry
                // fall back to their group's name when the answer items are built below.
                var multiInstanceIdentifiers = new Dictionary<Guid, string>();
                // Lookup values for all identifier lookup groups are read in one query and grouped
                // by lookup group id, so the loop passes the ready dictionary to
                // ExtractAnswerValue instead of querying per answer.
                var lookupGroupsToLoad = MultiInstanceGroupWithIdentifier.Select(o => o.QuestionnaireLookupGroupId).Distinct().ToList();
                var lookupValues = await _repo.Database.Table<QuestionnaireLookupValue>()
                    .Where(o => lookupGroupsToLoad.Contains((Guid?)o.QuestionnaireLookupGroupId)).ToListAsync();
                var lookupValueByGroup = lookupValues.GroupBy(o => o.QuestionnaireLookupGroupId).ToDictionary(o => o.Key, i => i.ToList());
                foreach (var cat in patientAnswers)
                {
                    /*With each answer group, find the groups with the relevant identifiers
                     the properties on each property group type*/
                    var identifierProperties = MultiInstanceGroupWithIdentifier.Where(o => o.QuestionnaireGroupId == cat.answer.QuestionnaireGroupId).ToList();
                    // Answers whose group has no identifier properties are skipped and keep the
                    // group name as their title.
                    if (identifierProperties.Count > 0)
                    {
                        /*extract out the ids into an easy list*/
                        var identifierPropertyIds = identifierProperties.Select(o => o.Id).ToList();

                        /*if a formIdentifierStringFormat exists get the string*/
                        var formIdentifierStringFormat = identifierProperties.FirstOrDefault(o => o.Name == "formIdentifierStringFormat")?.Value;

                        /*load in the complete property group and all values connected for the group*/
                        var answerItems = await _repo.Database.Table<QuestionnaireItemPropertyItemAnswer>()
                            .Where(o => identifierPropertyIds.Contains(o.QuestionnaireItemPropertyItemId) &&
                                        o.QuestionnaireGroupAnswerId == cat.answer.Id).ToListAsync();

                        /*take a single answer where the "ItemId" is the same as the MULTIINSTANCE ItemId used to identify*/
                        var identifyingProperty = answerItems
                            .FirstOrDefault(o => o.QuestionnaireItemPropertyItemId == identifierProperties.FirstOrDefault().Id);

                        // Stays null when nothing is extracted, which leaves the dictionary
                        // untouched for this answer.
                        string returnValue = null;
                        if (String.IsNullOrEmpty(formIdentifierStringFormat))
                        {
                            /*if no string format was set then follow the old behaviour of just loading back the first value*/
                            if (identifyingProperty != null)
                                returnValue = ExtractAnswerValue(identifyingProperty, lookupValueByGroup,
                                    identifierProperties.FirstOrDefault().QuestionnaireLookupGroupId, multiInstanceIdentifiers, cat.answer.Id);
                        }
                        else
                        {
                          
                            /*if we're going to be building a string we need to call the ExtractAnswerValue method using the relevant group Id
                            * along with the item */
                            var identifierValues = new List<object>();
                            // Placeholders are filled in alphabetical order of property Name, with
                            // the format entry left out: with properties named "a" and "b", {0}
                            // takes a's value and {1} takes b's. An empty Value means the
                            // identifying answer, "datestamp" in any letter case means the
                            // answer's own Datestamp, and anything else means the answer item for
                            // that property's id.
                            foreach (var setting in identifierProperties.OrderBy(o => o.Name).Where(o => o.Name != "formIdentifierStringFormat").ToList())
                            {
                                object content = "";
                                if (String.IsNullOrEmpty(setting.Value))
                                    content = ExtractAnswerValue(identifyingProperty, lookupValueByGroup,
                                        identifierProperties.FirstOrDefault().QuestionnaireLookupGroupId, multiInstanceIdentifiers, cat.answer.Id);
                                else if (setting.Value.ToLower() == "datestamp")
                                    content = cat.answer.Datestamp;
                                else
                                {
                                    // Every call passes the first identifier property's lookup
                                    // group id, whichever setting is being read.
                                    content = ExtractAnswerValue(answerItems.FirstOrDefault(o => o.QuestionnaireItemPropertyItemId == setting.Id), lookupValueByGroup,
                                        identifierProperties.FirstOrDefault().QuestionnaireLookupGroupId, multiInstanceIdentifiers, cat.answer.Id);
                                }
                                identifierValues.Add(content);
                            }
                            // String.Format throws FormatException if the format names a
                            // placeholder index beyond the number of collected values.
                            returnValue = String.Format(formIdentifierStringFormat, identifierValues.ToArray());
                        }

                        // Because the join can yield the same answer more than once, a later pass
                        // overwrites the earlier title for that answer id instead of adding a
                        // duplicate key.
                        if (returnValue != null)
                        {
                            if (multiInstanceIdentifiers.ContainsKey(cat.answer.Id))
                                multiInstanceIdentifiers[cat.answer.Id] = returnValue;
                            else
                                multiInstanceIdentifiers.Add(cat.answer.Id, returnValue);
                        }
                    }
                }
                // This filter reads currentGroupingSequence after groupNames has been built, so
                // its threshold follows the number of grouped consultation types.
                newItems.AddRange(SeperateQuestionnaireCategories
                    .Where(o => currentGroupingSequence <= o.Sequence).OrderBy(o => o.Sequence).ThenBy(o => o.Grp.Sequence)
                    .Select(o => new HomeItem
                    {
                        Group = empty,
                        Title = o.Grp.Name,
                        FAIcon = o.MobileIcon,
                        Command = new Command(() => AddQuestionnaireSeperateCategory(o))
                    }).ToList());

                // One entry per answer-category pair, ordered by category Sequence, then group
                // Sequence, then newest answer first; the command passes the group and that answer
                // id to QuestionnaireGroupCommand.
                newItems.AddRange(patientAnswers.OrderBy(o => o.cat.Sequence).ThenBy(o => o.cat.Grp.Sequence).ThenByDescending(o => o.answer.Datestamp)
                    .Select(o => new HomeItem
                {
                    Title = multiInstanceIdentifiers.ContainsKey(o.answer.Id) ? multiInstanceIdentifiers[o.answer.Id] : o.cat.Grp.Name,
                    FAIcon = o.cat.MobileIcon,
                    Group = null,
                    Command = new Command(() => QuestionnaireGroup.QuestionnaireGroupCommand(o.cat.Grp, o.answer.Id, true))
                })
                .ToList());
                // The education entry appears only when a URL is configured; its title comes from
                // settings.
                if (!string.IsNullOrEmpty(ProjectSpecificSettings.EducationArticlesUrl))
                {
                    newItems.Add(new HomeItem
                    {
                        Title = ProjectSpecificSettings.EducationArticlesTitle,
                        FAIcon = "\uF19D",
                        BackgroundColor = (Color)Application.Current.Resources["AccentColor"],
                        Group = profileGroup,
                        Command = new Command(EducationArticlePage.PageCommand())
                    });
                }
            }
            else
            {
                // Each distinct non-null MobileGroupHeader becomes a group, numbered from 4 in
                // order of first appearance; e.g. headers "A", "B", "A" give A=4 and B=5 and leave
                // the counter at 6.
                var currentGroupingSequence = 4;
                var seperateQuestionnaireCategoriesHomeGroups = SeperateQuestionnaireCategories
                    .Where(o => o.MobileGroupHeader != null)
                    .Select(o => o.MobileGroupHeader)
                    .Distinct().Select(o => new HomeItemGroup(currentGroupingSequence++, o)).ToList();

                // Categories with a null header match no group and are left out; the rest go under
                // the group for their header, ordered by category Sequence, then group Sequence.
                newItems.AddRange(
                    SeperateQuestionnaireCategories
                    .Where(o => seperateQuestionnaireCategoriesHomeGroups.Any(g => g.Name == o.MobileGroupHeader))
                    .OrderBy(o => o.Sequence).ThenBy(o => o.Grp.Sequence)
                    .Select(o => new HomeItem
                    {
                        Group = seperateQuestionnaireCategoriesHomeGroups.FirstOrDefault(g => g.Name == o.MobileGroupHeader),
                        Title = o.Grp.Name,
                        FAIcon = o.MobileIcon,
                        Command = new Command(() => { AddQuestionnaireSeperateCategory(o); })
                    }).ToList());

                // Group actions need the Consultaions permission; batch types come from the
                // selected project's home-screen batch entries, and only task batch types are
                // kept.
                if (App.UserPermissionWithRights.Any(o => o.Permission == PermissionList.Consultaions))
                {
                    var cbatchIds = (await _repo.Database.Table<AppConsultationBatchType>().Where(m =>
                        m.IsHomeScreenItem && m.AppId == App.SelectedProjectId
                        ).ToListAsync()).Select(m => m.ConsultationBatchTypeId).ToList();

                    var batches = await _repo.Database.GetAllWithChildrenAsync<ConsultationBatchType>(o => cbatchIds.Contains(o.Id) && o.TypeId == (int)ConsultationBatchType.BatchTypes.task);
                    // Takes the next number after the header groups (6 in the example above) and
                    // is created even when no batch matches, in which case no item uses it.
                    var batchGroup = new HomeItemGroup(currentGroupingSequence++, "Group Actions");
                    foreach (var batch in batches)
                    {
                        // C# foreach gives each iteration a fresh batch variable, so each command
                        // captures its own batch.
                        newItems.Add(
                            new HomeItem
                            {
                                Title = batch.Name,
                                FAIcon = "\uF055",
                                BackgroundColor = (Color) Application.Current.Resources["AccentColor"],
                                Group = batchGroup,
                                Command = new Command(() => QuestionnaireGroupBatchPage.Command(batch))
                            }
                        );
                    }
                }
            }

            // These settings entries are added in both paths under settingsGroup, each unless its
            // Hide flag is set.
            if (!ProjectSpecificSettings.HideTutorial)
                newItems.Add(new HomeItem
                {
                    Title = "Tutorial",
                    FAIcon = "\uF059",
                    Group = settingsGroup,
                    Command = new Command(TutorialPage.PageCommand())
                });

            if (!ProjectSpecificSettings.HidePrivacyPolicyHomePage)
                newItems.Add(new HomeItem
                {
                    Title = "Privacy Policy",
                    FAIcon = "\uF21B",
                    Group = settingsGroup,
                    Command = new Command(PrivacyPolicyPage.PageCommand())
                });

            if (!ProjectSpecificSettings.HidePaymentMethods)
                newItems.Add(new HomeItem
                {
                    Title = "Payment Methods",
                    FAIcon = "\uF09D",
                    Group = settingsGroup,
                    Command = new Command(PinPayCardListPage.PageCommand())
                });

            if (!ProjectSpecificSettings.HideSettingsHomePage)
                newItems.Add(new HomeItem
                {
                    Title = "Settings",
                    FAIcon = "\uF013",
                    Group = settingsGroup,
                    Command = new Command(SettingsPage.PageCommand())
                });
            // Reached only when every awaited query above has completed.
            Loading = false;
            return newItems;
        }
    }
}
