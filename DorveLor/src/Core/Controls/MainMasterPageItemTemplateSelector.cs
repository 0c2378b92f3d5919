/*
 * Chooses the row template for a navigation menu item by reading flags on the item's navigation
 * model. Button items win over group headers, which win over child items, and anything else falls
 * back to the normal template. Apart from group headers, each kind has a plain and an icon-font
 * variant, picked by IsFAIcon.
 */
namespace DorveLor.Core.Controls
{
    using DorveLor.Core.Navigation.Containers;
    using Xamarin.Forms;

    public class MainMasterPageItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NormalTemplate { get; set; }
        public DataTemplate ButtonTemplate { get; set; }
        public DataTemplate FontAwesomeTemplate { get; set; }

        public DataTemplate GroupHeaderTemplate { get; set; }

        public DataTemplate ChildTemplate { get; set; }

        public DataTemplate NormalTemplateFontAwesome { get; set; }
        public DataTemplate ButtonTemplateFontAwesome { get; set; }
        public DataTemplate ChildTemplateFontAwesome { get; set; }
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Every item handed to this selector is expected to be that model, and the flags below
            // are read from it directly.
            var _data = item as ShellMasterDetailContainer.CustomNavigationItemModel;
            if (_data.IsButton)
            {
                if (_data.IsFAIcon)
                    return this.ButtonTemplateFontAwesome;
                else
                    return this.ButtonTemplate;

            }
            else if (_data.IsGroupHeader)
            {
                return this.GroupHeaderTemplate;
            }
            else if (_data.IsChildItem)
            {
                if (_data.IsFAIcon)
                    return this.ChildTemplateFontAwesome;
                else
                    return this.ChildTemplate;
            }
            else
            {
                if (_data.IsFAIcon)
                    return this.NormalTemplateFontAwesome;
                else
                    return this.NormalTemplate;

            }
        }
    }
}
