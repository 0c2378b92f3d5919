/*
 * Picks the row template for a consultation detail list. A DigitalCabinetGenericListItem that
 * carries a Command gets DocumentTemplate, and every other item gets SummaryTemplate.
 */
using DorveLor.Core.Controls.Models;

using Xamarin.Forms;

namespace DorveLor.Core.Controls
{
    public class ConsultationDetailTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SummaryTemplate { get; set; }
        public DataTemplate DocumentTemplate { get; set; }
        public DataTemplate NoDocumentsTemplate { get; set; }
        
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            DigitalCabinetGenericListItem listItem = item as DigitalCabinetGenericListItem;

            if (listItem.Command != null)
                return DocumentTemplate;

            return SummaryTemplate;
        }
    }
}
