/*
 * Carries one property value recorded against a consultation examination item, linked through the
 * two Guid ids. It also carries the name, grouping and ordering data needed to display it.
 */
using System;

namespace Repository.Models.BackendModels
{
   public class ConsultationExaminationPropertyItemDTO
   {
      public ConsultationExaminationPropertyItemDTO()
      {
      }

      public Guid Id { get; set; }
      public Guid ConsultationExaminationItemId { get; set; }
      public Guid ExaminationItemPropertyItemId { get; set; }
      /// <summary>
      /// Each value kind has its own nullable slot. This class does not decide which slot applies,
      /// so readers must pick it themselves.
      /// </summary>
      public bool? BitValue { get; set; }
      public string StringValue { get; set; }
      public Guid? GuidValue { get; set; }
      public int? IntegerValue { get; set; }
      public double? FloatValue { get; set; }
      public DateTime? DateValue { get; set; }
      public byte Status { get; set; }
      public DateTime Datestamp { get; set; }
      public Guid ChangedBy { get; set; }

      /// <summary>
      /// Grouping and ordering use separate nullable double sequences for group, item and property.
      /// </summary>
      public string DefaultValue { get; set; }
      public string Group { get; set; }
      public string GroupName { get; set; }
      public double? GroupSequence { get; set; }
      public double? ItemSequence { get; set; }
      public bool? MarkForDelete { get; set; }
      public string Name { get; set; }
      public double? PropertySequence { get; set; }
      public int? TypeId { get; set; }
   }
}
