/*
 * Pairs a patient with a consultation batch by their ids.
 */
using System;

namespace Repository.Models.ViewModels
{
    public class VMLinkPatientGroupSession
    {
        public Guid PatientId { get; set; }
        public Guid ConsultationBatchId { get; set; }
    }
}
