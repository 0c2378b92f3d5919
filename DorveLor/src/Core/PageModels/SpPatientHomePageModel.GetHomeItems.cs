/*
 * Builds the ordered list of home-screen tiles for the selected patient from the local repository
 * (_repo) and from category, group-id and setting collections already held by the page model.
 * Tiles are appended to rtn in stages. First come the profile-group tiles. Next are "Back to"
 * tiles for reviewable and resumable consultations. Then come consultation-type tiles with one
 * History tile per group. Last are separate-questionnaire tiles plus one tile per saved answer,
 * with subtitles built from multi-instance identifiers. Each tile's Command is a closure that
 * navigates or starts work on tap. Only the final block is re-sorted before it is appended, and
 * UpdatePendingUploadStatus runs before the list is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FreshMvvm;
using CYVOVAN.Core.Models.Mobile;
using CYVOVAN.Core.Services;
using Torretec.Common.Models;
using Torretec.Common.PushNotifications;
using Torretec.Interfaces;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Repository.Models.ViewModels;

namespace DorveLor.Core.PageModels
{
    public partial class SpPatientHomePageModel : FreshMvvm.FreshBasePageModel
    {
        /// <summary>
        /// Besides returning the tiles, this renames profileGroup and replaces the UserProfiles
        /// property, so both change whenever the home list is rebuilt.
        /// </summary>
        public async Task<List<HomeItem>> GetHomeItems()
        {
            List<HomeItem> rtn = new List<HomeItem>();

            profileGroup.Name = App.PatientDisplayName + " Options";


            // UserProfiles holds the patients whose Id equals SelectedPersonId. Their ids become
            // patientIds, which scope every later consultation and answer query. If UserProfiles
            // is empty, none of those queries can match by patient.
            UserProfiles = await _repo.Database.Table<Patient>().Where(o => o.Id == _patientCreds.SelectedPersonId).ToListAsync();
            rtn.AddRange(UserProfiles.Select(o => new HomeItem() { Command = new Command(() => App.Current.MainPage.Navigation.PopToRootAsync()), Title = App.PatientDisplayName, Subtitle = App.PatientDisplayName, ImageType = HomeItem.ImageTypeEnum.Svg, SvgName = App.PersonIcon, Group = profileGroup }).ToList());
            var patientIds = UserProfiles.Select(o => o.Id).ToList();
            // The separate-patient questionnaire tile is only considered when such categories are
            // configured; a null or empty list skips the query entirely.
            if (SeperatePatientCategories != null && SeperatePatientCategories.Count > 0)
            {
                var seperatePatientGroupIds = SeperatePatientCategories.Select(o => (Guid?)o.Grp.Id).ToList();

                var answers = await _repo.Database.GetAllWithChildrenAsync<QuestionnaireGroupAnswer>(o => o.QuestionnaireGroupId != null && seperatePatientGroupIds.Contains(o.QuestionnaireGroupId) && patientIds.Contains((Guid)o.PartyId), true);
                // Join pairs each answer with every category sharing its group id. An answer whose
                // group matches two categories therefore yields two pairs.
                var joined = answers.Join(SeperatePatientCategories, answer => answer.QuestionnaireGroupId, cat => (Guid?)cat.Grp.Id, (answer, cat) => new { answer, cat }).ToList();
                if (joined.Count > 0)
                {
                    // Only the first pair becomes a tile, so this block adds at most one tile
                    // however many answers exist. The tap passes true as the last argument,
                    // whereas the separate-item tiles further down pass false.
                    var questionnaire = joined.FirstOrDefault();
                    rtn.Add(new HomeItem()
                    {
                        Title = questionnaire.cat.ButtonText,
                        FAIcon = "\uF4FF",
                        Group = profileGroup,
                        Command = new Command(() => GotoSeperateQuestionnaire(questionnaire.cat, questionnaire.answer, questionnaire.answer.PartyId, null,true))
                    });
                }
            }



            if (!ProjectSpecificSettings.HideQRCodeSPHomePage) { rtn.Add(new HomeItem() { Title = "QR Code", FAIcon = "\uF029", Group = profileGroup, Command = new Command(() => Application.Current.MainPage.Navigation.PushModalAsync(new NavigationPage(new QRCodePage()))) }); }

            rtn.Add(new HomeItem() { Title = "Documents", FAIcon = "\uF0C6", Group = profileGroup, Command = new Command(() => Documents()) });

            // Consultation ids are kept as nullable Guids so they can be compared directly with
            // the nullable ConsultationId on answers.
            var patientConsultations = (await _repo.Database.Table<Consultation>().Where(o => patientIds.Contains((Guid)o.PatientId)).ToListAsync()).Select(o => (Guid?)o.Id).ToList();
            // An answer counts for this patient either directly through PartyId or indirectly
            // through one of the patient's consultations.
            var allAnswers = await _repo.Database.Table<QuestionnaireGroupAnswer>().Where(o => o.QuestionnaireGroupId != null && SeperateGroupIds.Contains(o.QuestionnaireGroupId) && ((o.PartyId != null && patientIds.Contains((Guid)o.PartyId)) || (o.ConsultationId != null && patientConsultations.Contains(o.ConsultationId)))).ToListAsync();

            // joinedAnswers is left as a deferred LINQ query, so the join is re-run each time it
            // is enumerated: for exclude, for excludeAddIfInstanceExists, in the identifier loop
            // and for the answer tiles.
            var joinedAnswers = allAnswers.Join(SeperateQuestionnaireCategories, answer => answer.QuestionnaireGroupId, cat => (Guid?)cat.Grp.Id, (answer, cat) => new { answer, cat });
            // Consultation types belonging to separate-questionnaire categories are collected here
            // and used below to keep those consultations out of the resumable "Back to" tiles.
            var exclude = joinedAnswers.Select(o => (Guid?)o.cat.ConsultationTypeId).Union(SeperateQuestionnaireCategories.Select(o => (Guid?)o.ConsultationTypeId)).Distinct().ToList();

            var excludeAddIfInstanceExists = joinedAnswers.Where(o => (bool)!o.cat.Grp.AddButtonToHomePageOnceOnly).Select(o => o.cat.Grp.Id).ToList();

            // Taking the time once means every review answer is aged against the same instant.
            DateTime hourComparison = DateTime.Now;
            var spAppReviewConsultationIdsToExclude = new List<Guid?>();
            var reviewAnswers = await _repo.Database.GetAllWithChildrenAsync<QuestionnaireGroupAnswer>(o => o.QuestionnaireGroupId != null && patientConsultations.Contains(o.ConsultationId) && SpAppReviewGroupIds.Contains((Guid)o.QuestionnaireGroupId), true);
            foreach (var grp in reviewAnswers)
            {
                var questionnaireItemPropertyItemAnswer = grp.QuestionnaireItemPropertyItemAnswers.FirstOrDefault(o => o.QuestionnaireItemPropertyItemId == QuestionnaireGroup.spAppReviewQuestionId);
                // The review window in hours comes from the entry whose Item1 matches the answer's
                // group. For example, with Item2 = 48, an answer stamped more than 48 hours ago
                // excludes its consultation.
                var hours = SpAppReviewHoursPerGroup.FirstOrDefault(o => o.Item1 == grp.QuestionnaireGroupId);
                if (grp.Datestamp < hourComparison.AddHours(hours.Item2 * -1)) spAppReviewConsultationIdsToExclude.Add(grp.ConsultationId);

                // A review answer with no reply to the review question is only subject to the age
                // rule above.
                if (questionnaireItemPropertyItemAnswer == null) continue;
                // The first non-null typed value wins, in the order Guid, Integer, Float, Bit,
                // Date, String. Any reply at all excludes the consultation, whatever its content.
                if ((string)(questionnaireItemPropertyItemAnswer.GuidValue?.ToString() ??
                        questionnaireItemPropertyItemAnswer.IntegerValue?.ToString() ??
                        questionnaireItemPropertyItemAnswer.FloatValue?.ToString()        ??
                        questionnaireItemPropertyItemAnswer.BitValue?.ToString()          ??
                        questionnaireItemPropertyItemAnswer.DateValue?.ToString()         ??
                        questionnaireItemPropertyItemAnswer.StringValue) != null)
                    spAppReviewConsultationIdsToExclude.Add(grp.ConsultationId);
            }
            // What remains are the distinct consultations that have a review answer which is
            // neither too old nor already answered.
            var spAppReviewConsultationIds = reviewAnswers.Where(o => Convert.ToBoolean(!spAppReviewConsultationIdsToExclude.Contains(o.ConsultationId))).Select(o => o.ConsultationId).Distinct().ToList();





            var existingConsultations = await _repo.Database.GetAllWithChildrenAsync<Consultation>(o => spAppReviewConsultationIds.Contains(o.Id), true);
            // These tiles are listed newest first. CommandObject carries the consultation Id,
            // which the command casts back to Guid for ViewHistoryItem.
            rtn.AddRange(existingConsultations.OrderByDescending(o => o.Datestamp).Select(o => new HomeItem { Command = new Command((obj) => { ViewHistoryItem((Guid)obj); }, null), FAIcon = FontAwesomeIcons.ListAlt, Group = review, Title = "Back to: " + o.DisplayText, CommandObject = o.Id }));

            // Resumable consultations must belong to one of the patients, use a workflow in
            // ActiveWorkflows, and have a type not in exclude.
            var existing = await _repo.Database.GetAllWithChildrenAsync<Consultation>(o => patientIds.Contains((Guid)o.PatientId) && ActiveWorkflows.Contains(o.WorkFlowId) && !exclude.Contains(o.ConsultationTypeId), true);
            rtn.AddRange(existing.OrderByDescending(o => o.Datestamp).Select(o => new HomeItem { Command = new Command(ResumeConsultation), FAIcon = FontAwesomeIcons.ListAlt, Group = review, Title = "Back to: " + o.DisplayText, CommandObject = o.Id }));

            var multiInstanceIdentifiers = new Dictionary<Guid, string>();
            var questionnaireLookupValues = await _repo.Database.Table<QuestionnaireLookupValue>().Where(o => LookupGroupsToLoad.Contains(o.QuestionnaireLookupGroupId)).ToListAsync();
            // Lookup values are indexed by lookup group id so ExtractAnswerValue can resolve
            // answers against their group's value list.
            var lookupValueDictionary = questionnaireLookupValues.GroupBy(o => o.QuestionnaireLookupGroupId).ToDictionary(o => o.Key, i => i.ToList());

            var currentGroupingSequence = 5;   //existing gropus are always 1-4, so this will go under all of the inplementation groups
            var consultationTypeCustomHomeItems = ConsultationTypes.Where(o => o.GroupLabel != null && o.GroupLabel != "").Select(o => new HomeItemGroup() { Type = HomeItemGroup.GroupedListUsedForEnum.ConsultationTypesToBeUsed, Name = o.GroupLabel, Sequence = o.GroupSequence, SortGroupOrder = currentGroupingSequence }); //GroupLabel is another parameter

            // Builds one tile per consultation type with a non-empty GroupLabel. The type itself
            // is the CommandObject, so a tap starts a consultation of that type.
            var customHomeItems = ConsultationTypes.Where(o => o.GroupLabel != null && o.GroupLabel != "").Select(o => new HomeItem()
            {
                SortOrder = o.CatSequence,
                SortOrder2 = o.GroupSequence,
                Command = new Command((obj) => { StartConsultation((ConsultationType)obj); }),
                CommandObject = o,
                ImageType = HomeItem.ImageTypeEnum.AppendConsultationTypesToProjectIcon,
                FAIcon = "",
                Title = o.Label1,
                Subtitle = o.Label2
            }).ToList();

            QuestionnaireGroup.SetCustomIcons(customHomeItems);

            rtn.AddRange(customHomeItems);

            // Grouping uses whatever Group each tile has after SetCustomIcons. One History tile is
            // added per distinct group unless HideHistory is set.
            foreach (var pg in customHomeItems.GroupBy(o => o.Group))
            {
                if (pg.Count() > 0 && !ProjectSpecificSettings.HideHistory)
                {
                    rtn.Add(new HomeItem() { Title = "History", FAIcon = "\uF1DA", Group = pg.Key, Command = new Command(OpenHistoryPage) });
                }
            }



            DateTime? enrollDate = null;
            // enrollDate is only loaded for this one project id and falls back to the current time
            // when the lookup yields null. For every other project it stays null.
            if (App.SelectedProjectId == new Guid("FF0DA93D-9206-4B43-AC8F-4FCFA24CEC2A"))
            {
                enrollDate = await QuestionnaireGroupAnswer.GetBELVERELEnrollDate(_repo, _patientCreds.SelectedPatientId) ?? DateTime.Now;
            }



            // Builds a display identifier for each answer whose group has properties in
            // MultiInstanceGroupWithIdentifier. The result is stored by answer id and later shown
            // as that answer tile's subtitle.
            foreach (var cat in joinedAnswers)
            {
                var identifierProperties = MultiInstanceGroupWithIdentifier.Where(o => o.QuestionnaireGroupId == cat.cat.Grp.Id).ToList();
                if (identifierProperties.Count > 0)
                {
                    var identifierPropertyIds = identifierProperties.Select(o => o.Id).ToList();
                    var answers = await _repo.Database.Table<QuestionnaireItemPropertyItemAnswer>().Where(o => identifierPropertyIds.Contains(o.QuestionnaireItemPropertyItemId) && o.QuestionnaireGroupAnswerId == cat.answer.Id).ToListAsync();
                    QuestionnaireItemPropertyItemAnswer formIdentifierStringFormatAnswer = answers.FirstOrDefault(o => o.QuestionnaireItemPropertyItemId == identifierProperties.FirstOrDefault(o => o.Name == "formIdentifierStringFormat")?.Id);

                    string identifier = null;
                    var formIdentifierStringFormat = identifierProperties.FirstOrDefault(o => o.Name == "formIdentifierStringFormat")?.Value;



                    // There are two modes. Without a format value, the identifier is the extracted
                    // answer to the formIdentifierStringFormat property, or stays null if that
                    // property has no answer. With a format value, the format is filled from the
                    // group's other properties.
                    if (string.IsNullOrEmpty(formIdentifierStringFormat))
                    {
                        if (formIdentifierStringFormatAnswer != null)
                        {
                            identifier = ExtractAnswerValue(formIdentifierStringFormatAnswer, lookupValueDictionary, identifierProperties.FirstOrDefault().QuestionnaireLookupGroupId, multiInstanceIdentifiers, cat.answer.Id);
                        }
                    }
                    else
                    {
                        var args = new List<object>();
                        // Ordering by Name fixes the placeholder index. For example, properties
                        // named "a" and "b" feed {0} and {1} respectively.
                        foreach (var setting in identifierProperties.Where(o => o.Name != "formIdentifierStringFormat").OrderBy(o => o.Name).ToList())
                        {
                            object extract = "";
                            // Each setting's Value picks the source. An empty Value uses the
                            // format property's answer, "datestamp" uses the answer's date, and
                            // "sanbsenrollment" uses a date relative to enrollDate. Any other
                            // value uses this property's own answer.
                            if (string.IsNullOrEmpty(setting.Value))
                            {
                                extract = ExtractAnswerValue(formIdentifierStringFormatAnswer, lookupValueDictionary, identifierProperties.FirstOrDefault().QuestionnaireLookupGroupId, multiInstanceIdentifiers, cat.answer.Id);
                            }
                            else if (setting.Value.ToLower() == "datestamp") { extract = cat.answer.Datestamp; }
                            else if (setting.Value.ToLower() == "sanbsenrollment")
                            {
                                // This reads the first argument already collected. For example,
                                // "Day 14" becomes "14" and gives enrollDate plus 14 days. A text
                                // that does not parse leaves pp at 0, and with no prior arguments
                                // extract stays "". enrollDate.Value requires the project branch
                                // above to have set it.
                                if (args.Count > 0)
                                {
                                    var dayIncrement = args.First()?.ToString() ?? "";
                                    if (dayIncrement.Contains("Day"))
                                    {
                                        int pp = 0;
                                        int.TryParse(dayIncrement.Replace("Day", "").Trim(), out pp);
                                        extract = enrollDate.Value.AddDays(pp);
                                    }
                                    else extract = cat.answer.Datestamp;
                                }
                            }
                            else
                            {
                                extract = ExtractAnswerValue(answers.FirstOrDefault(o => o.QuestionnaireItemPropertyItemId == setting.Id), lookupValueDictionary, identifierProperties.FirstOrDefault().QuestionnaireLookupGroupId, multiInstanceIdentifiers, cat.answer.Id);
                            }
                            args.Add(extract);
                        }

                        // string.Format throws a FormatException if the format refers to an index
                        // beyond the number of collected arguments.
                        identifier = string.Format(formIdentifierStringFormat, args.ToArray());
                    }

                    if (identifier != null)
                    {
                        // If the same answer is reached again through another category pair, the
                        // later identifier overwrites the earlier one.
                        if (multiInstanceIdentifiers.ContainsKey(cat.answer.Id)) multiInstanceIdentifiers[cat.answer.Id] = identifier;
                        else multiInstanceIdentifiers.Add(cat.answer.Id, identifier);
                    }
                }
            }





            var seperateItems = new List<HomeItem>();
            // The consultation type of the first separate category decides which existing
            // consultation the separate-questionnaire tiles attach to.
            var consultationTypeId = SeperateQuestionnaireCategories.Select(o => o.ConsultationTypeId).FirstOrDefault();
            ExcludeBasedOnDependants excludeBasedOnDependants = new ExcludeBasedOnDependants() { CategoryIds = new List<Guid>(), GroupIds = new List<Guid>() };

            Consultation consultation = await _repo.Database.Table<Consultation>().Where(q => q.ConsultationTypeId == consultationTypeId && q.PatientId == _patientCreds.SelectedPatientId).FirstOrDefaultAsync();

            // The empty object created above is replaced by the computed exclusions. Only its
            // CategoryIds are read below.
            excludeBasedOnDependants = await QuestionnaireGroup.GetExcludedBasedOnDependants(_repo, SeperateQuestionnaireCategories, SeperateQuestionnaireCategoriesDependants, SeperateQuestionnaireGroupDependants, _patientCreds.SelectedPatientId, consultation?.Id, _cred.UserId, _patientCreds.IsPatientApp);



            // A category is shown when it has no dependant types or its group id appears in
            // CategoryIds. Tiles sort by category Sequence, then group Sequence.
            seperateItems.AddRange(SeperateQuestionnaireCategories.Where(o => o.QuestionnaireDependantTypeIds.Count == 0 || excludeBasedOnDependants.CategoryIds.Contains(o.Grp.Id)).OrderBy(o => o.Sequence).ThenBy(o => o.Grp.Sequence).Select(o => new HomeItem()
            {
                Title = o.Grp.ButtonText,
                CommandObject = o,
                Subtitle = o.AppendIdentifierToSubtitle ? identifierText(o.Grp.Id) : o.Grp.Subtitle,
                FAIcon = o.Grp.FAIcon,
                SortOrder = o.Sequence,
                Group = SeperateQuestionnaireCategoriesHomeGroups.FirstOrDefault(s => s.Name == o.SubMenu),
                IsVisible = o.Grp.ShowButton,
                Image = o.Grp.Image,
                PendingUpload = o.PendingUpload,
                PendingError = o.PendingError,
                PendingAbort = o.PendingAbort,
                Command = new Command(async () =>
                {
                    // Every tile's closure captures the same consultation variable. The first tap
                    // creates and saves a consultation from the type defaults, and later taps on
                    // any of these tiles reuse it. Unit and venue fall back to Guid.Empty.
                    if (consultation == null)
                    {
                        //create consultation
                        var typedefaults = await _repo.Database.Table<ConsultationType>().Where(o => o.Id == consultationTypeId).FirstOrDefaultAsync(); //use our repo to get the settings for this type and apply defaults
                        if (typedefaults != null)
                        {
                            consultation = new Consultation() { ConsultationTypeId = typedefaults.Id, Datestamp = DateTime.Now, WorkFlowId = typedefaults.WorkFlowId, Status = Consultation.ConsultationStatusEnum.InProgress, PatientId = _patientCreds.SelectedPatientId, StartURI = "sp", StopURI = "sp", UnitId = ForceDownloadSettings.HomeUnitId ?? Guid.Empty, VenueId = GetSeeVenueId() ?? Guid.Empty };
                            await _repo.Database.InsertOrReplaceAndChildrenAsync(consultation);
                        }
                    }

                    // If the consultation type is not found in the repository, the tap does
                    // nothing.
                    if (consultation == null) return;

                    await GotoSeperateQuestionnaire(o, consultation, _patientCreds.SelectedPatientId, consultation.Id,false);
                })
            }).ToList());

            // The Summary tile is added only for one project, and only when a specific group is
            // among the separate categories. It takes that section's sequences, so it sits beside
            // that section.
            if (App.SelectedProjectId == new Guid("FF0DA93D-9206-4B43-AC8F-4FCFA24CEC2A") && SeperateQuestionnaireCategories.Select(o => o.Grp.Id).ToList().Contains(new Guid("606b68ee-f567-4144-b603-fd4d21b6031e")))
            {
                var testResultsSection = SeperateQuestionnaireCategories.FirstOrDefault(o => o.Grp.Id == new Guid("606b68ee-f567-4144-b603-fd4d21b6031e"));
                seperateItems.Add(new HomeItem()
                {
                    Title = "Summary",
                    FAIcon = "\uF0C3",
                    SortOrder = testResultsSection.Sequence,
                    SortOrder2 = testResultsSection.Grp.Sequence,
                    SortOrder3 = DateTime.MinValue,
                    Group = SeperateQuestionnaireCategoriesHomeGroups.First(s => s.Name == testResultsSection.SubMenu),
                    Command = new Command(() => OpenTestResultsSummary())
                });
                // With SortOrder3 set to DateTime.MinValue and sorted descending, Summary follows
                // any item with equal sequences whose SortOrder3 is later.
                seperateItems = seperateItems.OrderBy(o => o.SortOrder).ThenBy(o => o.SortOrder2).ThenByDescending(o => o.SortOrder3).ToList();
            }

            // Adds one tile per saved answer under the same dependant filter, newest first within
            // each category. The subtitle is the computed identifier when one exists, otherwise
            // the answer's own subtitle.
            seperateItems.AddRange(joinedAnswers.Where(o => o.cat.QuestionnaireDependantTypeIds.Count == 0 || excludeBasedOnDependants.CategoryIds.Contains(o.cat.Grp.Id)).ToList().OrderBy(o => o.cat.Sequence).ThenBy(o => o.cat.Grp.Sequence).ThenByDescending(o => o.answer.Datestamp).Select(o => new HomeItem()
            {
                Command = new Command((obj) => { ViewHistoryItem((QuestionnaireGroupAnswer)obj); }),
                CommandObject = o.answer,
                Group = SeperateQuestionnaireCategoriesHomeGroups.FirstOrDefault(s => s.Name == o.cat.SubMenu),
                Title = o.answer.Title,
                Subtitle = multiInstanceIdentifiers.ContainsKey(o.answer.Id) ? multiInstanceIdentifiers[o.answer.Id] : o.answer.Subtitle,
                FAIcon = o.cat.Grp.FAIcon,
                SortOrder3 = o.answer.Datestamp,
                IsVisible = o.answer.VisibleInConsultation,
                SortOrder = o.cat.Sequence,
                SortOrder2 = o.cat.Grp.Sequence

            }).ToList());

            // LINQ OrderBy is stable, so items with equal SortOrder and SortOrder2 keep their
            // earlier order: category tiles first, then answers newest first.
            rtn.AddRange(seperateItems.OrderBy(o => o.SortOrder).ThenBy(o => o.SortOrder2));

            // UpdatePendingUploadStatus is started on a separate task and awaited before the list
            // is returned.
            await Task.Factory.StartNew(() => UpdatePendingUploadStatus());

            return rtn;
        }
    }
}
