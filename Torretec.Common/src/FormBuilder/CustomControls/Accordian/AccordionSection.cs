using Torretec.Interfaces;
using Xamarin.Forms;

namespace Torretec.Common.FormBuilder.CustomControls.Accordian
{
    /// <summary>
    /// One section of an AccordionView: a header made from ItemTemplate (or the item's
    /// ProjectName) that opens and closes the list of its ContentList entries, each made from
    /// ContentTemplate. Tapping an entry makes it the view's SelectedItem.
    /// </summary>
    public class AccordionSection : StackLayout
    {
        readonly StackLayout _content;

        public AccordionSection(AccordionView accordion, IAccordianItem item, DataTemplate itemTemplate, DataTemplate contentTemplate)
        {
            Spacing = 0;
            BindingContext = item;

            var header = itemTemplate?.CreateContent() as View ?? new Label { Text = item.ProjectName, Padding = 10, FontAttributes = FontAttributes.Bold };
            header.BindingContext = item;
            var toggle = new TapGestureRecognizer();
            toggle.Tapped += (s, e) => _content.IsVisible = !_content.IsVisible;
            header.GestureRecognizers.Add(toggle);

            _content = new StackLayout { Spacing = 0, IsVisible = false };
            if (item.ContentList != null)
            {
                foreach (var entry in item.ContentList)
                {
                    var view = contentTemplate?.CreateContent() as View ?? new Label { Text = entry?.ToString(), Padding = 10 };
                    view.BindingContext = entry;
                    var select = new TapGestureRecognizer();
                    select.Tapped += (s, e) => accordion.SelectedItem = entry;
                    view.GestureRecognizers.Add(select);
                    _content.Children.Add(view);
                }
            }

            Children.Add(header);
            Children.Add(_content);
        }
    }
}
