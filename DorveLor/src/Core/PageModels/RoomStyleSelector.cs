/*
 * Chooses the map style for each shape. Any shape that implements IShape gets FreeStyle, and any
 * other object falls back to the base selector.
 */
using Telerik.XamarinForms.Map;
using Telerik.XamarinForms.ShapefileReader;
using Xamarin.Forms;

namespace DorveLor.Core.PageModels
{
    public class RoomStyleSelector : MapShapeStyleSelector
    {
        public MapShapeStyle FreeStyle { get; set; }
        public MapShapeStyle ReservedStyle { get; set; }

        public override MapShapeStyle SelectStyle(object shape, BindableObject container)
        {
            // If FreeStyle was never assigned, these shapes get null.
            if (shape is IShape myShape)
            {

                return FreeStyle;

            }
            else

                return base.SelectStyle(shape, container);
        }
    }
}
