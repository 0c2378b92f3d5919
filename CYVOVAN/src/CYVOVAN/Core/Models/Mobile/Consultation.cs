/*
 * Defines the consultation record that sqlite-net stores in a local SQLite table, with
 * SQLiteNetExtensions attributes that link it to its consultation type and workflow rows. Most
 * members are plain columns. A few are computed, display-only properties: a workflow label, a
 * doctor name and a formatted date. Properties marked Ignore are not columns, so the caller must
 * fill them after loading the row.
 */
using Xamarin.Forms;
using Torretec.Interfaces;
using System;
using System.ComponentModel;
using SQLiteNetExtensions.Attributes;
using SQLite;
using System.Collections.Generic;

namespace CYVOVAN.Core.Models.Mobile
{
    public class Consultation : IGuidPrimaryKey, ISyncTable, IUserId, INotifyPropertyChanged
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        /// <summary>
        /// The index on PatientId speeds up queries that list one patient's consultations.
        /// </summary>
        [Indexed]
        public Guid PatientId { get; set; }
        /// <summary>
        /// Only this id is stored. The Practitioner object below is not loaded from it by any
        /// attribute.
        /// </summary>
        public Guid? PractitionerId { get; set; }
        
        public byte Status { get; set; }
        public string SickLetterDescription { get; set; }
        public string ReferralDescription { get; set; }
        public DateTime Datestamp { get; set; }
        public Guid ChangedBy { get; set; }
        public string Audit { get; set; }
        public DateTime ConsultationDate { get; set; }

        public int WorkFlowId { get; set; }
        /// <summary>
        /// Casts WorkFlowId to Repository.WorkFlows and returns a label for each of the nine named
        /// cases. Any other number, such as an id missing from that enum, gives an empty string
        /// rather than an error.
        /// </summary>
        public string FriendlyWorkflowStatus
        {
            get
            {
                switch ((Repository.WorkFlows)WorkFlowId)
                {
                    case Repository.WorkFlows.New:
                        return "New";                        
                    case Repository.WorkFlows.RequestedVideo:
                        return "Requested Video";
                    case Repository.WorkFlows.AcceptedVideo:
                        return "Accepted Video";
                    case Repository.WorkFlows.StartedVideo:
                        return "Started Video";
                    case Repository.WorkFlows.EndedVideo:
                        return "Ended Video";
                    
                    case Repository.WorkFlows.CompletedVideo:
                        return "Completed Video";
                    case Repository.WorkFlows.RejectedVideo:
                        return "Rejected Video";
                    case Repository.WorkFlows.Completed:
                        return "Completed";
                    case Repository.WorkFlows.Cancelled:
                        return "Cancelled";                    
                    default:
                        return "";
                }
            }
        }

        public Guid? PracticeId { get; set; }

        public bool? SickLetter { get; set; }
        public bool? Referral { get; set; }
        public DateTime? SickLetterFrom { get; set; }
        public DateTime? SickLetterTo { get; set; }

        public int HealthRating { get; set; }
        public Guid? RequestedById { get; set; }
        public int? MobileAppProjectId { get; set; }
        public Guid? ClinicId { get; set; }
        
        
        /// <summary>
        /// Not a column, so it is null after a plain load until the caller sets it.
        /// </summary>
        [IgnoreAttribute]        
        public Person Practitioner { get; set; }

        [IgnoreAttribute]
        public string DoctorName
        {
            get
            {
                // Gives an empty string when Practitioner is null. Otherwise it joins the first
                // and last names with a space. A null part concatenates as empty, so a first name
                // of "Ann" with no last name gives "Ann ".
                if (this.Practitioner == null)
                    return "";
                else
                    return this.Practitioner?.FirstName + " " + this.Practitioner?.LastName;
            }
        }


        /// <summary>
        /// The related row is found through ConsultationTypeId. ReadOnly means SQLiteNetExtensions
        /// reads the relation but does not write it back on cascade operations.
        /// </summary>
        [OneToOne("ConsultationTypeId", ReadOnly = true)]
        public ConsultationType ConsultationType { get; set; }

        
        /// <summary>
        /// Keyed by the same WorkFlowId integer that drives FriendlyWorkflowStatus, so changing
        /// WorkFlowId changes both.
        /// </summary>
        [OneToOne("WorkFlowId", ReadOnly = true)]
        public Workflow Workflow { get; set; }

        public Guid? ConsultationTypeId { get; set; }

        /// <summary>
        /// The consultation this one follows up; null for a main consultation.
        /// </summary>
        public Guid? MainConsultationId { get; set; }

        /// <summary>
        /// The booked time slot of a scheduled consultation.
        /// </summary>
        public Guid? BookingTimeSlotId { get; set; }

        public Guid AppId { get; set; }

        public Guid? MedicalAidId { get; set; }

        public string MedicalAidName { get; set; }

        public string MedicalAidOptionCode { get; set; }

        public string MedicalAidNumber { get; set; }

        public string MedicalAidDependantCode { get; set; }

        public string DiagnosisName { get; set; }
        /// <summary>
        /// Formats as a two-digit day, the abbreviated month name and a four-digit year. No format
        /// provider is passed, so the month abbreviation follows the current culture.
        /// </summary>
        public string sConsultationDate { get { return ConsultationDate.ToString("dd MMM yyyy"); } } 
        public DateTime ConsultationTime { get; set; }

        public string ConsultationTypeName { get; set; }

        public decimal? ConsultationFee { get; set; }

        public bool? WaiveConsultationFee { get; set; }

        public string ChronicConditions { get; set; }

        

        public Guid UserId { get; set; }

        /// <summary>
        /// Not stored in this table, so the answers must be loaded and assigned separately.
        /// </summary>
        [IgnoreAttribute]
        public List<QuestionnaireGroupAnswer> QuestionnaireGroupAnswers { get; set; }

        /// <summary>
        /// Excluded from the table like the answers above, so the caller fills it.
        /// </summary>
        [IgnoreAttribute]

        public WoundcareAssessment WoundcareAssessment { get; set; }

       

        public string ChronicMedication { get; set; }

        public string Allergies { get; set; }

        public string WorkflowName { get; set; }
        public bool? IsActiveStatus { get; set; }

        
        public bool ServerCreated { get; set; }       
        public double? Lat { get; set; }
        public double? Long { get; set; }
        public double? GpsAccuracy { get; set; }


        public string SymptonDescription { get; set; }

        public DateTime OnsetDate { get; set; }
        

        /// <summary>
        /// Unlike SymptonDescription and OnsetDate, this value is not persisted and is lost when
        /// the row is reloaded.
        /// </summary>
        [Ignore]
        public string SymptonPeriod { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Set when the consultation is opened from a save: the UI context it was opened in, the
        /// appointment or wound it is for and the organisation user who opened it.
        /// </summary>
        public string UiContext { get; set; }
        public bool Notified { get; set; }
        public Guid? AppointmentId { get; set; }
        public bool Opened { get; set; }
        public Guid? WoundcareWoundId { get; set; }
        public Guid OrgUserId { get; set; }
    }
}
