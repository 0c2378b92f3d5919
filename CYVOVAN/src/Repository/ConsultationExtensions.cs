/*
 * Loads a consultation's main consultation by its MainConsultationId through the shared
 * consultation manager, and returns null when no main id is set.
 */
using CYVOVAN.Core.Models.Mobile;
using Torretec.Common.FormBuilder.Controls;
using System;
using System.Threading.Tasks;

namespace Repository
{
    public static partial class ConsultationExtensions
    {
        public static async Task<Consultation> GetMainConsultation(this Consultation x)
        {
            if (x.MainConsultationId.HasValue)
                return await MobileEndpoints.Instance.ConsultationManager.GetById((Guid)x.MainConsultationId);
            else
                return null;
        }
    }
}
