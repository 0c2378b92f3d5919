using System;
using System.Collections.Generic;
using System.Linq;

namespace DorveLor.Core.PageModels
{
    public partial class ProfileConsultationDetailPageModel
    {
        // Moved out of ProfileConsultationDetailPageModel.cs: another product's treatment text (Constants.TreatmentTypes, typed denominations); left out of the build.
        /// <summary>
        /// Each treatment overwrites name, so only the last treatment's text is returned. Any
        /// exception, such as a denomination id that is not in the list, gives an empty string.
        /// </summary>
        private string SetTreatmentName(List<CYVOVAN.Core.Models.Mobile.ConsultationTreatment> cts)
        {
            string name = "";
            try
            {
                foreach(var ct in cts)
                {
                    string type = Constants.TreatmentTypes.GetTreatmentTypes.Where(t => t.Id == ct.TreatmentTypeId).FirstOrDefault()?.Name;
                    string denomination;

                    switch (type)
                    {
                        case "Medicine":
                            denomination = ct.Denomination == null ? null : Constants.denominations.FirstOrDefault(d => d.Id == ct.Denomination).Name;
                            if (denomination == "Other")
                                denomination = ct.Other;
                            name = !string.IsNullOrEmpty(ct.MedicineName) ? ct.MedicineName + " " : "";
                            name += ct.Dosage.HasValue ? ct.Dosage + " " : "";
                            name += !string.IsNullOrEmpty(ct.DosageText) ? ct.DosageText + " " : "";
                            name += !string.IsNullOrEmpty(denomination) ? denomination + " " : "";
                            name += !string.IsNullOrEmpty(ct.Quantity) ? "(" + ct.Quantity + ")" : "";
                            // A repeat count of 3 shows as " (X3/12)".
                            name += ct.Repeat > 0 ? " (X" + ct.Repeat + "/12)" : "";
                            break;
                        case "Procedure":
                            name = ct.Description;
                            break;
                        default:
                            break;
                    }

                }
            }
            catch
            {
                name = "";
            }

            return name;
        }
    }
}
