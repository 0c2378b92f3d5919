/*
 * Extends the consultation DTO with lists of symptoms, diagnoses, treatments and referrals. Each
 * list field starts empty rather than null, so callers can add to it or enumerate it without a
 * null check.
 */
using Torretec.Common;
using Repository.Models.BackendModels;
using System.Collections.Generic;

namespace CYVOVAN.Core.Models.Mobile {
	public class ConsultationOverviewDTO : ConsultationDTO {
		public List<ConsultationSymptomDTO> Symptoms = new List<ConsultationSymptomDTO>();
		public List<ConsultationDiagnosis> Diagnoses = new List<ConsultationDiagnosis>();
		public List<ConsultationTreatment> Treatments = new List<ConsultationTreatment>();
		public List<ConsultationReferral> Referrals = new List<ConsultationReferral>();
	}
}
