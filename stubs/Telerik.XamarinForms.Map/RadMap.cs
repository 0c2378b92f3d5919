// Stand-in for Telerik.XamarinForms.Map: RadMap lists the shapes of its shapefile layers as Forms buttons (labelled by the layer's label attribute); tapping one selects it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Telerik.XamarinForms.ShapefileReader;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Map
{
    public class MapSource
    {
        readonly Func<Stream> open;

        MapSource(Func<Stream> open) { this.open = open; }

        internal Stream Open() => open();

        public static MapSource FromResource(string resourceName, Type resolvingType)
            => new MapSource(() => resolvingType.Assembly.GetManifestResourceStream(resourceName));
    }

    public class MapShapeStyle : BindableObject
    {
        public Color FillColor { get; set; } = Color.Default;
        public Color StrokeColor { get; set; } = Color.Default;
        public double StrokeWidth { get; set; }
    }

    public class MapShapeLabelStyle : BindableObject
    {
        public Color TextColor { get; set; } = Color.Default;
        public double FontSize { get; set; }
        public string FontFamily { get; set; }
    }

    public class MapShapeStyleSelector
    {
        public virtual MapShapeStyle SelectStyle(object shape, BindableObject container) => null;
    }

    // Reads the shapes of its Source (.shp) with the attributes of its DataSource (.dbf).
    public class MapShapeReader : BindableObject
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(MapSource), typeof(MapShapeReader), null, propertyChanged: (b, o, n) => ((MapShapeReader)b).Read());
        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(nameof(DataSource), typeof(MapSource), typeof(MapShapeReader), null, propertyChanged: (b, o, n) => ((MapShapeReader)b).Read());

        public MapSource Source { get => (MapSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public MapSource DataSource { get => (MapSource)GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }

        internal List<IShape> Shapes { get; private set; } = new List<IShape>();
        internal event Action ShapesChanged;

        void Read()
        {
            var shapes = new List<Shape>();
            using (var shp = Source?.Open())
                if (shp != null) shapes = ShapefileParser.ReadShapes(shp);
            using (var dbf = DataSource?.Open())
                if (dbf != null) ShapefileParser.ReadAttributes(dbf, shapes);
            Shapes = shapes.Cast<IShape>().ToList();
            ShapesChanged?.Invoke();
        }
    }

    public enum MapSelectionMode { None, Single, Multiple }

    public abstract class MapLayer : BindableObject
    {
        internal event Action Changed;
        protected void OnChanged() => Changed?.Invoke();
    }

    public class ShapefileLayer : MapLayer
    {
        public static readonly BindableProperty ReaderProperty = BindableProperty.Create(nameof(Reader), typeof(MapShapeReader), typeof(ShapefileLayer), null, propertyChanged: (b, o, n) => ((ShapefileLayer)b).OnReaderChanged((MapShapeReader)o, (MapShapeReader)n));
        public static readonly BindableProperty ShapeStyleProperty = BindableProperty.Create(nameof(ShapeStyle), typeof(MapShapeStyle), typeof(ShapefileLayer), null);
        public static readonly BindableProperty SelectedShapeStyleProperty = BindableProperty.Create(nameof(SelectedShapeStyle), typeof(MapShapeStyle), typeof(ShapefileLayer), null);
        public static readonly BindableProperty ShapeStyleSelectorProperty = BindableProperty.Create(nameof(ShapeStyleSelector), typeof(MapShapeStyleSelector), typeof(ShapefileLayer), null, BindingMode.TwoWay);
        public static readonly BindableProperty ShapeLabelStyleProperty = BindableProperty.Create(nameof(ShapeLabelStyle), typeof(MapShapeLabelStyle), typeof(ShapefileLayer), null);
        public static readonly BindableProperty LabelAttributeNameProperty = BindableProperty.Create(nameof(LabelAttributeName), typeof(string), typeof(ShapefileLayer), null, propertyChanged: (b, o, n) => ((ShapefileLayer)b).OnChanged());
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(MapSelectionMode), typeof(ShapefileLayer), MapSelectionMode.None, propertyChanged: (b, o, n) => ((ShapefileLayer)b).OnChanged());
        public static readonly BindableProperty SelectedShapeProperty = BindableProperty.Create(nameof(SelectedShape), typeof(object), typeof(ShapefileLayer), null, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((ShapefileLayer)b).OnChanged());

        public MapShapeReader Reader { get => (MapShapeReader)GetValue(ReaderProperty); set => SetValue(ReaderProperty, value); }
        public MapShapeStyle ShapeStyle { get => (MapShapeStyle)GetValue(ShapeStyleProperty); set => SetValue(ShapeStyleProperty, value); }
        public MapShapeStyle SelectedShapeStyle { get => (MapShapeStyle)GetValue(SelectedShapeStyleProperty); set => SetValue(SelectedShapeStyleProperty, value); }
        public MapShapeStyleSelector ShapeStyleSelector { get => (MapShapeStyleSelector)GetValue(ShapeStyleSelectorProperty); set => SetValue(ShapeStyleSelectorProperty, value); }
        public MapShapeLabelStyle ShapeLabelStyle { get => (MapShapeLabelStyle)GetValue(ShapeLabelStyleProperty); set => SetValue(ShapeLabelStyleProperty, value); }
        public string LabelAttributeName { get => (string)GetValue(LabelAttributeNameProperty); set => SetValue(LabelAttributeNameProperty, value); }
        public MapSelectionMode SelectionMode { get => (MapSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public object SelectedShape { get => GetValue(SelectedShapeProperty); set => SetValue(SelectedShapeProperty, value); }

        internal IReadOnlyList<IShape> Shapes => Reader?.Shapes ?? new List<IShape>();

        // The rectangle that holds every shape of the layer.
        public LocationRect GetBestView()
        {
            var shapes = Shapes.OfType<Shape>().ToList();
            if (shapes.Count == 0) return new LocationRect();
            return new LocationRect(new Location(shapes.Max(s => s.MaxY), shapes.Min(s => s.MinX)), new Location(shapes.Min(s => s.MinY), shapes.Max(s => s.MaxX)));
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (Reader != null) SetInheritedBindingContext(Reader, BindingContext);
        }

        void OnReaderChanged(MapShapeReader oldReader, MapShapeReader newReader)
        {
            if (oldReader != null) oldReader.ShapesChanged -= OnChanged;
            if (newReader != null)
            {
                newReader.ShapesChanged += OnChanged;
                SetInheritedBindingContext(newReader, BindingContext);
            }
            OnChanged();
        }
    }

    public class RadMap : ContentView
    {
        readonly StackLayout shapesView = new StackLayout();

        public RadMap()
        {
            Layers.CollectionChanged += (s, e) =>
            {
                foreach (var layer in Layers)
                {
                    layer.Changed -= Build;
                    layer.Changed += Build;
                    SetInheritedBindingContext(layer, BindingContext);
                }
                Build();
            };
            Content = new ScrollView { Content = shapesView };
        }

        public ObservableCollection<MapLayer> Layers { get; } = new ObservableCollection<MapLayer>();

        public LocationRect? View { get; private set; }

        /// <summary>
        /// Unlike Telerik's RadMap, which pans and zooms to the rectangle, this stub only uses it
        /// to decide which shapes' bounding boxes are listed. An all-zero rectangle lists every
        /// shape.
        /// </summary>
        public void SetView(LocationRect view)
        {
            View = view;
            Build();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var layer in Layers) SetInheritedBindingContext(layer, BindingContext);
        }

        bool InView(IShape shape)
        {
            if (!View.HasValue || !(shape is Shape s)) return true;
            var v = View.Value;
            if (v.Northwest.Latitude == 0 && v.Southeast.Latitude == 0 && v.Northwest.Longitude == 0 && v.Southeast.Longitude == 0) return true;
            return s.MaxX >= v.Northwest.Longitude && s.MinX <= v.Southeast.Longitude && s.MaxY >= v.Southeast.Latitude && s.MinY <= v.Northwest.Latitude;
        }

        void Build()
        {
            shapesView.Children.Clear();
            foreach (var layer in Layers.OfType<ShapefileLayer>())
            {
                // Layers are listed only when they allow selection and name a label attribute, and
                // each shape becomes a labelled button. Telerik's RadMap draws every shape of its
                // layers as geometry on a map.
                if (layer.SelectionMode == MapSelectionMode.None || string.IsNullOrEmpty(layer.LabelAttributeName)) continue;
                foreach (var shape in layer.Shapes.Where(InView))
                {
                    var selected = Equals(layer.SelectedShape, shape);
                    var style = selected ? layer.SelectedShapeStyle : layer.ShapeStyleSelector?.SelectStyle(shape, layer) ?? layer.ShapeStyle;
                    var button = new Button
                    {
                        Text = shape.GetAttribute(layer.LabelAttributeName)?.ToString() ?? string.Empty,
                        FontAttributes = selected ? FontAttributes.Bold : FontAttributes.None,
                        Command = new Command(() => layer.SelectedShape = shape),
                    };
                    // Only a style's FillColor and the label style's TextColor are applied here.
                    // Stroke color, stroke width and label font, which Telerik's map uses when
                    // drawing, are ignored.
                    if (style != null && style.FillColor != Color.Default) button.BackgroundColor = style.FillColor;
                    if (layer.ShapeLabelStyle != null && layer.ShapeLabelStyle.TextColor != Color.Default) button.TextColor = layer.ShapeLabelStyle.TextColor;
                    shapesView.Children.Add(button);
                }
            }
        }
    }
}
