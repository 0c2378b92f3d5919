/*
 * Holds a symptom's name, free-text comments and a byte-coded period, with no behaviour.
 */
namespace Repository.Models.BackendModels
{
   public class ConsultationSymptomDTO
   {
      public ConsultationSymptomDTO()
      {
      }

      public string Comments { get; set; }
      public string SymptomName { get; set; }
      public byte SymptomPeriod { get; set; }
   }
}
