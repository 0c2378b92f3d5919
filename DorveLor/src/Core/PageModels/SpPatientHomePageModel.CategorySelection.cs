/*
 * Both methods pick a patient from UserProfiles, asking the user when there are several. They then
 * reuse that patient's newest Consultation of the category's type, or build a new one in memory,
 * and broadcast it in a SelectedConsultationModel. A new consultation is not saved here; it only
 * travels in the message. The two methods differ only in the last model argument.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FreshMvvm;
using CYVOVAN.Core.Models.Mobile;
using Repository.Models.ViewModels;
using Xamarin.Forms;

namespace DorveLor.Core.PageModels
{
	public partial class SpPatientHomePageModel : FreshBasePageModel
	{
		public async Task SelectQuestionnaireCategory(SeperateQuestionnaireCategories o)
		{
			// With no profiles the user is only prompted, and no consultation is looked up or
			// sent.
			if (UserProfiles.Count == 0)
			{
				ShowProfileRequired();
			}
			else
			{

				Guid? patientId = null;
				if (UserProfiles.Count > 1)
				{
					// A null result from RequestPatientId makes the check below skip the rest, so
					// nothing is sent.
					patientId = await RequestPatientId();
				}
				else
				{
					patientId = UserProfiles.First().Id;
				}

				if (patientId != null)
				{
					//
					// - Look for an exisiting Consultation for the current user - For the questionnaire
					//
					Loading = true;
					// Sorting by Datestamp descending makes FirstOrDefaultAsync return the newest
					// match, or null when none exists.
					Consultation consultation = await _repo.Database.Table<Consultation>().Where(
						q => q.ConsultationTypeId == o.ConsultationTypeId &&
							 q.PatientId == patientId.Value).
						OrderByDescending(q => q.Datestamp).
						FirstOrDefaultAsync();

					//
					// - If one doesn't exist - create one
					//
					if (consultation == null)
					{
						consultation = new Consultation()
						{
							Id = Guid.NewGuid(),
							Datestamp = DateTime.Now,
							ConsultationDate = DateTime.Now,
							PatientId = patientId.Value,
							ConsultationTypeId = o.ConsultationTypeId
						};

						// PractitionerId is the signed-in user only if a Person row with that Id
						// has IsPractitioner true; otherwise it is null.
						consultation.PractitionerId = await _repo.Database.Table<Person>().CountAsync(z => z.Id == _cred.UserId && z.IsPractitioner == true) > 0
							? _cred.UserId
							: new Guid?();

						consultation.MobileAppProjectId = DorveLor.Bootstrap.Constants.Constants.Config.ProjectId;
						consultation.RequestedById = _cred.UserId;

						// The value is 23 only when the category Id is a key in
						// QuestionnaireCategories mapped to true; a missing key or false gives 0.
						consultation.WorkFlowId = this.QuestionnaireCategories.ContainsKey(o.Cat.Id) && this.QuestionnaireCategories[o.Cat.Id] ? 23 : 0;
					}

					// This runs for reused and new consultations alike, and it throws if
					// SelectedProjectId has no value.
					consultation.AppId = App.SelectedProjectId.Value;
					_patientCreds.ConsultationId = consultation.Id;

					// The last argument is a fresh Guid when Grp.Multiple is true, so repeated
					// selections never share one; otherwise it is null.
					MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedConsultation", new SelectedConsultationModel(
						patientId.Value, consultation.Id, null, consultation, o.Cat.Id, o.Grp.Multiple == true ? Guid.NewGuid() : new Guid?()));
				}
			}
		}

		/// <summary>
		/// The tuple pairs an existing answer with its category, and the lookup below uses the
		/// category's ConsultationTypeId.
		/// </summary>
		public async Task SelectAnsweredTestResultGroup((QuestionnaireGroupAnswer answer, SeperateQuestionnaireCategories cat) o)
		{
			if (UserProfiles.Count == 0)
			{
				ShowProfileRequired();
			}
			else
			{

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
					//
					// - Look for an exisiting Consultation for the current user - For the questionnaire
					//
					Loading = true;
					Consultation consultation = await _repo.Database.Table<Consultation>().Where(
						q => q.ConsultationTypeId == o.cat.ConsultationTypeId &&
							 q.PatientId == patientId.Value).
						OrderByDescending(q => q.Datestamp).
						FirstOrDefaultAsync();

					//
					// - If one doesn't exist - create one
					//
					if (consultation == null)
					{
						consultation = new Consultation()
						{
							Id = Guid.NewGuid(),
							Datestamp = DateTime.Now,
							ConsultationDate = DateTime.Now,
							PatientId = patientId.Value,
							ConsultationTypeId = o.cat.ConsultationTypeId
						};

						consultation.PractitionerId = await _repo.Database.Table<Person>().CountAsync(z => z.Id == _cred.UserId && z.IsPractitioner == true) > 0
							? _cred.UserId
							: new Guid?();

						consultation.MobileAppProjectId = DorveLor.Bootstrap.Constants.Constants.Config.ProjectId;
						consultation.RequestedById = _cred.UserId;

						consultation.WorkFlowId = this.QuestionnaireCategories.ContainsKey(o.cat.Cat.Id) && this.QuestionnaireCategories[o.cat.Cat.Id] ? 23 : 0;
					}

					consultation.AppId = App.SelectedProjectId.Value;
					_patientCreds.ConsultationId = consultation.Id;

					// The answer's own Id takes the place of the generated Guid that
					// SelectQuestionnaireCategory sends.
					MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedConsultation", new SelectedConsultationModel(
						patientId.Value, consultation.Id, null, consultation, o.cat.Cat.Id, o.answer.Id));
				}
			}
		}
	}
}
