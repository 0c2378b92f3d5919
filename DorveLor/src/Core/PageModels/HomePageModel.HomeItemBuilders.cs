/*
 * Builds the home screen's items and groups. Each item's command resolves a patient from
 * UserProfiles, asking the user only when there is more than one. It then creates a new
 * Consultation from the current credentials and config, records its id on _patientCreds, and
 * announces it through MessagingCenter under the message "SelectedConsultation", with the string
 * "PatientSelectedMessage" as sender. QuestionnaireCategories drives both grouping and workflow:
 * an id mapped to true puts the item in screeningGroup and gives WorkFlowId 23. The questionnaire
 * builders look up their group in SeperateQuestionnaireCategoriesHomeGroups with First, so a group
 * whose Name equals the category's MobileGroupHeader must exist first, or they throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;
using Convert = System.Convert;
using String = System.String;
using StringBuilder = System.Text.StringBuilder;
using CYVOVAN.Core.Extensions;
using CYVOVAN.Core.Models.Mobile;
using Torretec.Common.PushNotifications;
using Repository.Models.ViewModels;
using Torretec.Interfaces;
using SQLite;
using static DorveLor.Bootstrap.Constants.Constants;
using Config = DorveLor.Bootstrap.Constants.Constants.Config;

namespace DorveLor.Core.PageModels
{
    public partial class HomePageModel : FreshMvvm.FreshBasePageModel
    {
        /// <summary>
        /// Builds the command for a questionnaire category that has no consultation type. It turns
        /// on Loading and sends "SelectedNonLinked", carrying only the category id and an optional
        /// instance id.
        /// </summary>
        private Command CreateNonLinkedQuestionnaireCommand(SeperateQuestionnaireCategories o)
        {
            return new Command(async () =>
            {
                Loading = true;
                // Multiple is compared to true, so a null or false flag passes a null Guid?, while
                // a group allowing multiple instances gets a fresh Guid on every tap.
                MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedNonLinked", new SelectedConsultationModel(null, null, null, null, o.Cat.Id, o.Grp.Multiple == true ? Guid.NewGuid() : new Guid?()));
            });
        }

        /// <summary>
        /// Builds the family command, which sends "SelectedFamily" with a tuple of the patient id
        /// and a null string.
        /// </summary>
        private Command CreateFamilyCommand(Patient o)
        {
            return new Command(() =>
            {
                Loading = true;
                // The send is posted to the main thread, so subscribers run there even if the
                // command is executed from elsewhere.
                Device.BeginInvokeOnMainThread(() => MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedFamily", new Tuple<Guid?, string>(o.Id, null)));
            });
        }

        /// <summary>
        /// Hands out sequence numbers through the ref counter: each call uses the current value and
        /// then increments it. Starting at 3, two calls yield groups 3 and 4 and leave the counter
        /// at 5.
        /// </summary>
        private HomeItemGroup CreateConsultationTypeGroup(ConsultationType o, ref int currentGroupingSequence)
        {
            return new HomeItemGroup(currentGroupingSequence++, o.GroupLabel);
        }

        /// <summary>
        /// True when the category's group id is absent from the list, so an empty list excludes
        /// nothing.
        /// </summary>
        private static bool IsNotExcluded(SeperateQuestionnaireCategories o, List<Guid> excludeAddIfInstanceExists)
        {
            return !excludeAddIfInstanceExists.Contains(o.Grp.Id);
        }

        /// <summary>
        /// Primary tile for a consultation type. A type flagged true in QuestionnaireCategories
        /// goes to screeningGroup. Otherwise a type with no GroupLabel goes to consultationsGroup,
        /// and a labelled type goes to the custom group of that name, or to a null Group when no
        /// name matches.
        /// </summary>
        private HomeItem CreateConsultationTypeHomeItem(ConsultationType consultationType, IEnumerable<HomeItemGroup> consultationTypeCustomHomeItems)
        {
            HomeItem homeitem = new HomeItem
            {
                Title = consultationType.Name,
                Icon = GetIcon(consultationType.Id, consultationType.Name),
                Group = QuestionnaireCategories.ContainsKey(consultationType.Id) && QuestionnaireCategories[consultationType.Id] == true
                    ? screeningGroup
                    : (String.IsNullOrEmpty(consultationType.GroupLabel) ? consultationsGroup : consultationTypeCustomHomeItems.FirstOrDefault(z => z.Name == consultationType.GroupLabel)),
                BackgroundColor =  Color.WhiteSmoke,
                Command = new Command(async() =>
                {
                    // With no profiles the user gets the profile-required prompt and nothing is
                    // created.
                    if (UserProfiles.Count == 0)
                    {
                        ShowProfileRequired();
                        return;
                    }

                    Guid? patientId = null;

                    // With several profiles the user picks one; a null result leaves patientId
                    // null and skips the creation below. A single profile is used directly.
                    if (UserProfiles.Count > 1)
                    {
                        patientId = await RequestPatientId();
                    }
                    else
                    {
                        patientId = UserProfiles.First().Id;
                    }

                    if (patientId != null)
                    {
                        // Loading is raised only once a patient is known, so backing out of the
                        // picker never leaves the page loading.
                        Loading = true;
                        var consultation = new Consultation
                        {
                            Id = Guid.NewGuid(),
                            Datestamp = DateTime.Now,
                            ConsultationDate = DateTime.Now,
                            PatientId = patientId.Value,
                            ConsultationTypeId = consultationType.Id
                        };

                        // The current user becomes practitioner only if a Person row with that id
                        // is marked IsPractitioner; otherwise PractitionerId is null.
                        consultation.PractitionerId = await _repo.Database.Table<Person>().Where(z => z.Id == _cred.UserId && z.IsPractitioner == true).CountAsync() > 0 ? _cred.UserId : new Guid?();

                        consultation.MobileAppProjectId = Config.ProjectId;
                        consultation.RequestedById = _cred.UserId;
                        // Uses the same QuestionnaireCategories flag that chose screeningGroup
                        // above, so screening tiles always carry workflow 23 and the rest carry 0.
                        consultation.WorkFlowId = (QuestionnaireCategories.ContainsKey(consultationType.Id) && QuestionnaireCategories[consultationType.Id] == true) ? 23 : 0;
                        consultation.AppId = App.SelectedProjectId.Value;
                        // The new id is stored on _patientCreds before the message goes out.
                        _patientCreds.ConsultationId = consultation.Id;
                        // The whole Consultation object travels with the message; this method does
                        // not write it to the database.
                        MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedConsultation", new SelectedConsultationModel(patientId.Value, consultation.Id, null, consultation));
                    }
                }),
                
            };
            return homeitem;
        }

        /// <summary>
        /// Secondary tile for a consultation type, with the same grouping and command rules as the
        /// primary. It differs only in its icon fields and in the accent background read from the
        /// application resources.
        /// </summary>
        private HomeItem CreateConsultationTypeSecondaryHomeItem(ConsultationType consultationType, IEnumerable<HomeItemGroup> consultationTypeCustomHomeItems)
        {
            var homeitemsecondary = new HomeItem
            {
                Title = consultationType.Name, 
                FAIcon = "\uf055",
                SecondaryIcon = consultationType.MobileNavIcon,
                Group = QuestionnaireCategories.ContainsKey(consultationType.Id) && QuestionnaireCategories[consultationType.Id] == true
                ? screeningGroup
                : (String.IsNullOrEmpty(consultationType.GroupLabel) ? consultationsGroup : consultationTypeCustomHomeItems.FirstOrDefault(z => z.Name == consultationType.GroupLabel)),
                BackgroundColor = (Color)Application.Current.Resources["AccentColor"],
                Command = new Command(async()=>
                {
                    if (UserProfiles.Count == 0)
                    {
                        ShowProfileRequired();
                        return;
                    }

                    Guid? patientId = null;

                    if (UserProfiles.Count > 1)
                    {
                        patientId = await RequestPatientId();
                    }
                    else
                    {
                        patientId = UserProfiles.First().Id;
                    }

                    if (patientId != null)
                    {
                        Loading = true;

                        var consultation = new Consultation
                        {
                            Id = Guid.NewGuid(),
                            Datestamp = DateTime.Now,
                            ConsultationDate = DateTime.Now,
                            PatientId = patientId.Value,
                            ConsultationTypeId = consultationType.Id
                        };
                        consultation.PractitionerId = await _repo.Database.Table<Person>().Where(z => z.Id == _cred.UserId && z.IsPractitioner == true).CountAsync() > 0 ? _cred.UserId : new Guid?();

                        consultation.MobileAppProjectId = Config.ProjectId;
                        consultation.RequestedById = _cred.UserId;
                        consultation.WorkFlowId = (QuestionnaireCategories.ContainsKey(consultationType.Id) &&QuestionnaireCategories[consultationType.Id] == true) ? 23 : 0;
                        consultation.AppId = App.SelectedProjectId.Value;
                        _patientCreds.ConsultationId = consultation.Id;
                        MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedConsultation", new SelectedConsultationModel(patientId.Value, consultation.Id, null, consultation));
                    }
                })
            };
            return homeitemsecondary;
        }

        /// <summary>
        /// Adds a tile only for groups whose Multiple is not true; multi-instance groups instead
        /// get one tile per answer from CreateMultiInstanceHomeItem. The tile is appended to
        /// SeperateQuestionnaireCategoriesHomeItems rather than returned. Its title is the group's
        /// rich text with tags removed.
        /// </summary>
        private void AddSeperateQuestionnaireCategories(SeperateQuestionnaireCategories o)
        { 
            if (o.Grp.Multiple != true)
            {
                var homeitem = new HomeItem()
                {
                    Title = o.Grp.RichText.RemoveTags(),
                    FAIcon = "\uf058",
                    Group = SeperateQuestionnaireCategoriesHomeGroups.First(z => z.Name == o.MobileGroupHeader),
                    Command = new Command(async () =>
                    {
                        if (UserProfiles.Count == 0)
                        {
                            ShowProfileRequired();
                            return;
                        }

                        Guid? patientId = null;

                        if (UserProfiles.Count > 1)
                        {
                            patientId = await RequestPatientId();
                        }
                        else
                        {
                            patientId = UserProfiles.First().Id;
                        }

                        if (patientId != null)
                        {
                            Loading = true;

                            // No ConsultationTypeId is set here; the category id is sent alongside
                            // the consultation instead, with a null instance id.
                            var consultation = new Consultation
                            {
                                Id = Guid.NewGuid(),
                                Datestamp = DateTime.Now,
                                ConsultationDate = DateTime.Now,
                                PatientId = patientId.Value
                            };
                            consultation.PractitionerId = await _repo.Database.Table<Person>().Where(z => z.Id == _cred.UserId && z.IsPractitioner == true).CountAsync() > 0 ? _cred.UserId : new Guid?();

                            consultation.MobileAppProjectId = Config.ProjectId;
                            consultation.RequestedById = _cred.UserId;
                            // The screening flag is looked up by the category id, not by a
                            // consultation type id.
                            consultation.WorkFlowId = (QuestionnaireCategories.ContainsKey(o.Cat.Id) && QuestionnaireCategories[o.Cat.Id] == true) ? 23 : 0;
                            consultation.AppId = App.SelectedProjectId.Value;
                            _patientCreds.ConsultationId = consultation.Id;
                            MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedConsultation", new SelectedConsultationModel(patientId.Value, consultation.Id, null, consultation, o.Cat.Id, null));
                        }

                    })
                };
                SeperateQuestionnaireCategoriesHomeItems.Add(homeitem);
            }
        }

        /// <summary>
        /// Builds a heading for one multi-instance answer set from the group's identifier question.
        /// Only the first identifier setting for this group is used to find the matching answer.
        /// The answer value is then shown as the label of the option whose id equals it.
        /// </summary>
        private static string GetMultiInstanceIdentifier(SeperateQuestionnaireCategories cat, IEnumerable<QuestionnaireItemPropertyItemAnswer> answers, IEnumerable<MultiInstanceGroupWithIdentifier> multiInstanceGroupsWithIdentifier)
        {
            var identifierProperties = multiInstanceGroupsWithIdentifier.Where(z => z.QuestionnaireGroupId == cat.Grp.Id).ToList();
            string identifierValue = "";
            if (identifierProperties.Any())
            {
                // When no answer exists for that property item, identifierValue stays empty and
                // the method returns an empty string.
                var identifierValueResult = answers.FirstOrDefault(z => z.QuestionnaireItemPropertyItemId == identifierProperties.First().QuestionnaireItemPropertyItemId);
                if (identifierValueResult != null)
                {
                    var setting = identifierProperties.First(z => z.QuestionnaireItemPropertyItemId == identifierValueResult.QuestionnaireItemPropertyItemId);
                    // Ids are compared as lower-case text against the answer's value. If no
                    // option matches, the raw answer value is shown instead.
                    var result = setting.QuestionnaireResponseOptions.FirstOrDefault(z => z.QuestionnaireItemPropertyItemId.ToString().ToLower() == identifierValueResult.Value?.ToLower())?.Label;
                    // An empty or missing label falls back to the raw answer text; if that is
                    // empty too, the header below comes out empty.
                    identifierValue = result.IsEmpty() ? identifierValueResult.Value : result;
                }
            }
            // The heading is all or nothing: without an identifier the caller gets "" rather than
            // the bare category text.
            var mobileChildGroupHeader = identifierValue.IsEmpty() ? "" : cat.Cat.RichText.RemoveTags() + " (" + identifierValue + ")";
            return mobileChildGroupHeader;
        }

        /// <summary>
        /// Tile for one existing instance of a multi-instance questionnaire group. It is titled
        /// from multiInstanceIdentifiers by answer id, falling back to the category's ButtonText
        /// when no identifier was built.
        /// </summary>
        private HomeItem CreateMultiInstanceHomeItem(QuestionnaireGroupAnswer answer, SeperateQuestionnaireCategories cat, Dictionary<Guid, string> multiInstanceIdentifiers)
        {
            var homeitem = new HomeItem()
            {
                Title = multiInstanceIdentifiers.ContainsKey(answer.Id) ? multiInstanceIdentifiers[answer.Id] : cat.ButtonText,
                FAIcon = "\uf058",
                Group = SeperateQuestionnaireCategoriesHomeGroups.First(z => z.Name == cat.MobileGroupHeader),
                Command = new Command(async () => {
                    if (UserProfiles.Count == 0)
                    {
                        ShowProfileRequired();
                        return;
                    }

                    Guid? patientId = null;

                    if (UserProfiles.Count > 1)
                    {
                        patientId = await RequestPatientId();
                    }
                    else
                    {
                        patientId = UserProfiles.First().Id;
                    }

                    if (patientId != null)
                    {
                        Loading = true;

                        var consultation = new Consultation
                        {
                            Id = Guid.NewGuid(),
                            Datestamp = DateTime.Now,
                            ConsultationDate = DateTime.Now,
                            PatientId = patientId.Value
                        };
                        consultation.PractitionerId = await _repo.Database.Table<Person>().Where(z => z.Id == _cred.UserId && z.IsPractitioner == true).CountAsync() > 0 ? _cred.UserId : new Guid?();

                        consultation.MobileAppProjectId = Config.ProjectId;

                        consultation.RequestedById = _cred.UserId;
                        consultation.WorkFlowId = (QuestionnaireCategories.ContainsKey(cat.Cat.Id) && QuestionnaireCategories[cat.Cat.Id] == true) ? 23 : 0;
                        consultation.AppId = App.SelectedProjectId.Value;
                        _patientCreds.ConsultationId = consultation.Id;
                        // Unlike the other builders, no Consultation object is sent; the answer id
                        // is passed instead, so the existing instance is identified by that id.
                        MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedConsultation", new SelectedConsultationModel(patientId.Value, consultation.Id, null, null, cat.Cat.Id, answer.Id));
                    }
                })
            };
            return homeitem;
        }
    }

    
}
