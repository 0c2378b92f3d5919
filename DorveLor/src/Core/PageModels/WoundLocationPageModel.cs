/*
 * Lets the user pick a wound location on a body map. The constructor loads an outline shapefile, a
 * detailed shapefile and its attribute table from embedded resources. Selecting a shape maps its
 * location attribute to a matching picker lookup, and Accept pops the page, returning that lookup.
 * Init must supply Lookups from a DynamicBindablePickerWithMap before a shape is selected, because
 * selection searches that list. ToggleDetails flips DetailColor between transparent and red.
 */
using System.Collections.Generic;
using System.Linq;
using Torretec.Common.FormBuilder.Models;
using Torretec.Common.Formbuiler.Controls;
using Telerik.XamarinForms.Common.Caching;
using Telerik.XamarinForms.ShapefileReader;
using Xamarin.Forms;
using Telerik.XamarinForms.Map;
using System.Threading;

namespace DorveLor.Core.PageModels
{
    class WoundLocationPageModel : FreshMvvm.FreshBasePageModel
    {
        private MapShapeStyleSelector shapeStyleSelector;
        private string registrationText;
        private IShape selectedRoom;
        private bool isRegisterEnabled;
        private string registrationOperationText;
        private CancellationTokenSource cancellation;
        private List<ControlLookup> _lookups;
        private ControlLookup _selectedControlLookup;
        private MapSource _outlineShapes;
        private MapSource _detailedShapes;
        private MapSource _detailedShapesDataSource;

        public override void Init(object initData)
        {
            base.Init(initData);
            // Any other init data is ignored, leaving Lookups and the selection null.
            var initPickerWithData = initData as DynamicBindablePickerWithMap;
            if (initPickerWithData != null)
            {
                Lookups = initPickerWithData.TorretecControl.ControlLookups;
                SelectedControlLookup = initPickerWithData.SelectedControlLookup;
            }
            
        }

        public List<ControlLookup> Lookups
        {
            get => _lookups;
            set
            {
                // Compares against the Lookups property, which returns the same field, so
                // assigning the same list instance again raises no notification.
                if (Equals(Lookups, value))
                    return;
                _lookups = value;
                RaisePropertyChanged("Lookups");
            }
        }


        public ControlLookup SelectedControlLookup
        {
            get => _selectedControlLookup;
            set
            {
                if (Equals(_selectedControlLookup, value))
                    return;
                _selectedControlLookup = value;
                RaisePropertyChanged("SelectedControlLookup");
            }
        }

        public WoundLocationPageModel()
        {
            // Set before GetShapeStyleSelector runs below, because that method reads DetailColor
            // for the free style's stroke.
            _detailColor = Color.Transparent;
            // Prefix of the embedded resource names, looked up in the assembly that contains
            // WoundLocationPageModel. The .shp files hold the geometry, and the .dbf file holds
            // the per-shape attributes, such as the location value read in SelectedRoom.
            var shapePath = "DorveLor.Core.PageModels.Shapes.";
            this.OutlineShapes = MapSource.FromResource(shapePath + "Outline.shp", typeof(WoundLocationPageModel));
            this.DetailedShapes = MapSource.FromResource(shapePath + "Details.shp", typeof(WoundLocationPageModel));
            this.DetailedShapesDataSource = MapSource.FromResource(shapePath + "Details.dbf", typeof(WoundLocationPageModel));
            this.ShapeStyleSelector = this.GetShapeStyleSelector();
            this.cancellation = new CancellationTokenSource();
        }

        public MapSource OutlineShapes
        {
            get => _outlineShapes;
            set
            {
                if (Equals(_outlineShapes, value))
                    return;
                _outlineShapes = value;
                RaisePropertyChanged("OutlineShapes");
            }
        }

        public MapSource DetailedShapes
        {
            get => _detailedShapes;
            set
            {
                if (Equals(_detailedShapes, value))
                    return;
                _detailedShapes = value;
                RaisePropertyChanged("DetailedShapes");
            }
        }

        public MapSource DetailedShapesDataSource
        {
            get => _detailedShapesDataSource;
            set
            {
                if (Equals(_detailedShapesDataSource, value))
                    return;
                _detailedShapesDataSource = value;
                RaisePropertyChanged("DetailedShapesDataSource");
            }
        }


        /// <summary>
        /// Returns SelectedControlLookup to the page model that pushed this one. If nothing was
        /// picked, it passes null.
        /// </summary>
        public Command AcceptCommand => new Command(
            async () =>
            {
                await CoreMethods.PopPageModel(SelectedControlLookup, true, true);
            });

        public Command ToggleDetails => new Command(
            async () =>
            {
                // Transparent becomes Red, and any other value, including Red, becomes
                // Transparent.
                DetailColor = DetailColor == Color.Transparent ? Color.Red : Color.Transparent;
            });

        public MapShapeStyleSelector ShapeStyleSelector
        {
            get
            {
                return this.shapeStyleSelector;
            }
            set
            {
                if (this.shapeStyleSelector != value)
                {
                    this.shapeStyleSelector = value;
                    this.RaisePropertyChanged("ShapeStyleSelector");
                }
            }
        }

        public Color DetailColor
        {
            get => _detailColor;
            set
            {
                if (_detailColor == value)
                    return;
                _detailColor = value;
                RaisePropertyChanged("DetailColor");
            }
        }
        /// <summary>
        /// Gets or sets the selected room.
        /// </summary>
        public IShape SelectedRoom
        {
            get
            {
                return this.selectedRoom;
            }
            set
            {
                // Setting the room to null keeps the last SelectedControlLookup; only a non-null
                // room changes it.
                if (this.selectedRoom != value)
                {
                    this.selectedRoom = value;
                    this.RaisePropertyChanged("SelectedRoom");
                    if (this.selectedRoom != null)
                    {

                        // The shape's location attribute is matched case-insensitively against
                        // lookup Ids, so a value of KNEE selects a lookup whose Id is knee. When
                        // no Id matches, FirstOrDefault returns null and the current selection is
                        // cleared.
                        var roomState = this.selectedRoom.GetAttribute("location").ToString();
                        SelectedControlLookup = this.Lookups.FirstOrDefault(o => o.Id.ToLower() == roomState.ToLower());
                    }
                }
            }
        }


        private MapShapeStyleSelector GetShapeStyleSelector()
        {
            RoomStyleSelector shapeStyle = new RoomStyleSelector();
            // The free style takes its stroke from DetailColor as it is when this runs, which in
            // the constructor is Transparent. With zero stroke width and transparent fill, both
            // styles start out drawing nothing visible.
            shapeStyle.FreeStyle = new MapShapeStyle() { FillColor = Color.Transparent, StrokeWidth = 0, StrokeColor = DetailColor };
            shapeStyle.ReservedStyle = new MapShapeStyle() { FillColor = Color.Transparent, StrokeWidth = 0, StrokeColor = Color.Transparent };

            return shapeStyle;

        }

        private async void OnGoToMap()
        {
            DetailColor = DetailColor == Color.Transparent ? Color.Red : Color.Transparent;
        }



        private Color _detailColor;
    }
}
