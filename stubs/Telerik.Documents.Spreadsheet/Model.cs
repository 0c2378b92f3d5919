// Stand-in for Telerik.Windows.Documents.Spreadsheet.Model: workbook, worksheets, cells, styles and hyperlinks, kept in a ClosedXML workbook.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;
using Telerik.Documents.Common.Model;

namespace Telerik.Windows.Documents.Spreadsheet.Model
{
    public class Workbook
    {
        public Workbook() : this(new XLWorkbook()) { }

        internal Workbook(XLWorkbook book)
        {
            Book = book;
            Worksheets = new WorksheetCollection(this);
            Styles = new CellStyleCollection();
            foreach (var property in book.CustomProperties.Where(p => p.Name.StartsWith(StylePropertyPrefix)).ToList())
                Styles.Restore(property.Name.Substring(StylePropertyPrefix.Length), property.GetValue<string>());
        }

        // Named cell styles travel with the file as custom document properties.
        const string StylePropertyPrefix = "CellStyle:";

        internal void StoreStyles()
        {
            foreach (var style in Styles.All)
            {
                var name = StylePropertyPrefix + style.Name;
                if (Book.CustomProperties.Any(p => p.Name == name)) Book.CustomProperties.Delete(name);
                Book.CustomProperties.Add(name, style.Serialize());
            }
        }

        internal XLWorkbook Book { get; }
        public WorksheetCollection Worksheets { get; }
        public CellStyleCollection Styles { get; }
    }

    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        readonly Workbook workbook;
        readonly List<Worksheet> sheets = new List<Worksheet>();

        internal WorksheetCollection(Workbook workbook)
        {
            this.workbook = workbook;
            foreach (var sheet in workbook.Book.Worksheets) sheets.Add(new Worksheet(workbook, sheet));
        }

        public Worksheet Add()
        {
            var number = sheets.Count + 1;
            while (workbook.Book.Worksheets.Contains("Sheet" + number)) number++;
            var sheet = new Worksheet(workbook, workbook.Book.Worksheets.Add("Sheet" + number));
            sheets.Add(sheet);
            return sheet;
        }

        public bool Contains(string sheetName) => sheets.Any(s => string.Equals(s.Name, sheetName, StringComparison.OrdinalIgnoreCase));

        public Worksheet GetByName(string sheetName) => sheets.FirstOrDefault(s => string.Equals(s.Name, sheetName, StringComparison.OrdinalIgnoreCase));

        public IEnumerator<Worksheet> GetEnumerator() => sheets.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Worksheet
    {
        readonly Workbook workbook;

        internal Worksheet(Workbook workbook, IXLWorksheet sheet)
        {
            this.workbook = workbook;
            Sheet = sheet;
            Cells = new Cells(this);
            Rows = new Rows(this);
            Columns = new Columns(this);
            Hyperlinks = new HyperlinkCollection(this);
        }

        internal IXLWorksheet Sheet { get; }
        internal Workbook Workbook => workbook;

        public string Name { get => Sheet.Name; set => Sheet.Name = value; }
        public Cells Cells { get; }
        public Rows Rows { get; }
        public Columns Columns { get; }
        public HyperlinkCollection Hyperlinks { get; }
    }

    public class CellIndex
    {
        public CellIndex(int rowIndex, int columnIndex) { RowIndex = rowIndex; ColumnIndex = columnIndex; }
        public int RowIndex { get; }
        public int ColumnIndex { get; }
    }

    public class Cells
    {
        readonly Worksheet worksheet;
        internal Cells(Worksheet worksheet) { this.worksheet = worksheet; }

        public CellSelection this[int rowIndex, int columnIndex] => new CellSelection(worksheet, worksheet.Sheet.Cell(rowIndex + 1, columnIndex + 1));
    }

    public interface ICellValue
    {
        string RawValue { get; }
    }

    class TextCellValue : ICellValue
    {
        public TextCellValue(string rawValue) { RawValue = rawValue; }
        public string RawValue { get; }
    }

    public class RangePropertyValue<T>
    {
        internal RangePropertyValue(T value) { Value = value; }
        public bool IsIndeterminate => false;
        public T Value { get; }
    }

    public class CellSelection
    {
        readonly Worksheet worksheet;
        readonly IXLCell cell;

        internal CellSelection(Worksheet worksheet, IXLCell cell) { this.worksheet = worksheet; this.cell = cell; }

        public void SetValue(string value) => cell.SetValue(value);

        public void SetValueAsText(string value)
        {
            cell.SetValue(value ?? "");
            cell.Style.NumberFormat.Format = "@";
        }

        /// <summary>
        /// RawValue here is the cell's text as ClosedXML formats it, or an empty string for an
        /// empty cell; in the library it is the unformatted stored value, so numbers and dates can
        /// read differently.
        /// </summary>
        public RangePropertyValue<ICellValue> GetValue()
            => new RangePropertyValue<ICellValue>(cell.IsEmpty() ? new TextCellValue("") : new TextCellValue(cell.GetFormattedString()));

        public void SetIsWrapped(bool value) => cell.Style.Alignment.WrapText = value;

        /// <summary>
        /// The style's settings are copied onto the cell once here, so later edits to the style
        /// don't reach it; in the library the cell keeps a reference to the named style.
        /// </summary>
        public void SetStyleName(string styleName)
        {
            var style = worksheet.Workbook.Styles.GetByName(styleName);
            if (style == null) throw new ArgumentException("No style named " + styleName);
            style.ApplyTo(cell.Style);
        }
    }

    public struct RowHeight
    {
        public RowHeight(double value, bool isCustom) { Value = value; IsCustom = isCustom; }
        public double Value { get; }
        public bool IsCustom { get; }
    }

    public class Rows
    {
        readonly Worksheet worksheet;
        internal Rows(Worksheet worksheet) { this.worksheet = worksheet; }

        public RowSelection this[int rowIndex] => new RowSelection(worksheet.Sheet.Row(rowIndex + 1));
    }

    public class RowSelection
    {
        readonly IXLRow row;
        internal RowSelection(IXLRow row) { this.row = row; }

        /// <summary>
        /// IsCustom is always true here, and SetHeight ignores it; in the library it tells whether
        /// the height was set explicitly or left at the default.
        /// </summary>
        public RangePropertyValue<RowHeight> GetHeight() => new RangePropertyValue<RowHeight>(new RowHeight(row.Height, true));

        public void SetHeight(RowHeight height) => row.Height = height.Value;
    }

    public class Columns
    {
        readonly Worksheet worksheet;
        internal Columns(Worksheet worksheet) { this.worksheet = worksheet; }

        public ColumnSelection this[int fromIndex, int toIndex] => new ColumnSelection(worksheet.Sheet.Columns(fromIndex + 1, toIndex + 1));
    }

    public class ColumnSelection
    {
        readonly IXLColumns columns;
        internal ColumnSelection(IXLColumns columns) { this.columns = columns; }

        public void AutoFitWidth() => columns.AdjustToContents();
    }

    public class HyperlinkInfo
    {
        HyperlinkInfo(string address, string screenTip) { Address = address; ScreenTip = screenTip; }

        public string Address { get; }
        public string ScreenTip { get; }

        public static HyperlinkInfo CreateHyperlink(string address, string screenTip) => new HyperlinkInfo(address, screenTip);
    }

    public class HyperlinkCollection
    {
        readonly Worksheet worksheet;
        internal HyperlinkCollection(Worksheet worksheet) { this.worksheet = worksheet; }

        /// <summary>
        /// Backslashes in the address are turned into forward slashes here before the link is
        /// stored; the library keeps the address as given.
        /// </summary>
        public void Add(CellIndex cellIndex, HyperlinkInfo hyperlinkInfo)
        {
            var cell = worksheet.Sheet.Cell(cellIndex.RowIndex + 1, cellIndex.ColumnIndex + 1);
            cell.SetHyperlink(new XLHyperlink(new Uri(hyperlinkInfo.Address.Replace('\\', '/'), UriKind.RelativeOrAbsolute), hyperlinkInfo.ScreenTip));
        }
    }

    public enum CellBorderStyle { None, Hair, Dotted, DashDotDot, DashDot, Dashed, Thin, MediumDashDotDot, SlantDashDot, MediumDashDot, MediumDashed, Medium, Thick, Double }

    public class CellBorder
    {
        public CellBorder(CellBorderStyle style, ThemableColor color) { Style = style; Color = color; }
        public CellBorderStyle Style { get; }
        public ThemableColor Color { get; }
    }

    public enum PatternType { None, Solid, Gray75Percent, Gray50Percent, Gray25Percent, Gray12Percent, Gray6Percent }

    public interface IFill { }

    public class PatternFill : IFill
    {
        public PatternFill(PatternType patternType, ThemableColor patternColor, ThemableColor backgroundColor)
        {
            PatternType = patternType;
            PatternColor = patternColor;
            BackgroundColor = backgroundColor;
        }

        public PatternType PatternType { get; }
        public ThemableColor PatternColor { get; }
        public ThemableColor BackgroundColor { get; }
    }

    public enum RadHorizontalAlignment { General, Left, Center, Right, Fill, Justify, CenterContinuous, Distributed }
    public enum RadVerticalAlignment { Top, Center, Bottom, Justify, Distributed }

    /// <summary>
    /// The collection starts empty here, so built-in names such as Normal are not found; the
    /// library's collection comes with its predefined styles.
    /// </summary>
    public class CellStyleCollection
    {
        readonly List<CellStyle> styles = new List<CellStyle>();

        public CellStyle Add(string name, Telerik.Windows.Documents.Spreadsheet.PropertySystem.CellStyleCategory category, bool isRemoveable)
        {
            if (GetByName(name) != null) throw new ArgumentException("A style named " + name + " already exists.");
            var style = new CellStyle(name);
            styles.Add(style);
            return style;
        }

        public CellStyle GetByName(string name) => styles.FirstOrDefault(s => s.Name == name);

        internal IEnumerable<CellStyle> All => styles;

        internal void Restore(string name, string settings)
        {
            var style = new CellStyle(name);
            style.Deserialize(settings);
            styles.Add(style);
        }
    }

    // A named cell style; SetStyleName copies its settings onto the cell.
    public class CellStyle
    {
        internal CellStyle(string name) { Name = name; }

        public string Name { get; }
        public CellBorder LeftBorder { get; set; }
        public CellBorder TopBorder { get; set; }
        public CellBorder RightBorder { get; set; }
        public CellBorder BottomBorder { get; set; }
        public IFill Fill { get; set; }
        public RadHorizontalAlignment HorizontalAlignment { get; set; }
        public RadVerticalAlignment VerticalAlignment { get; set; }
        public ThemableColor ForeColor { get; set; }

        /// <summary>
        /// Both are empty here; in the library they group a batch of property changes into one
        /// update.
        /// </summary>
        public void BeginUpdate() { }
        public void EndUpdate() { }

        internal string Serialize() => string.Join(";", new[]
        {
            Border(LeftBorder), Border(TopBorder), Border(RightBorder), Border(BottomBorder),
            Fill is PatternFill fill ? fill.PatternType + "|" + Color(fill.PatternColor) + "|" + Color(fill.BackgroundColor) : "",
            HorizontalAlignment.ToString(), VerticalAlignment.ToString(), Color(ForeColor),
        });

        internal void Deserialize(string settings)
        {
            var parts = settings.Split(';');
            LeftBorder = ParseBorder(parts[0]);
            TopBorder = ParseBorder(parts[1]);
            RightBorder = ParseBorder(parts[2]);
            BottomBorder = ParseBorder(parts[3]);
            if (parts[4].Length > 0)
            {
                var fill = parts[4].Split('|');
                Fill = new PatternFill((PatternType)Enum.Parse(typeof(PatternType), fill[0]), ParseColor(fill[1]), ParseColor(fill[2]));
            }
            HorizontalAlignment = (RadHorizontalAlignment)Enum.Parse(typeof(RadHorizontalAlignment), parts[5]);
            VerticalAlignment = (RadVerticalAlignment)Enum.Parse(typeof(RadVerticalAlignment), parts[6]);
            ForeColor = ParseColor(parts[7]);
        }

        static string Border(CellBorder border) => border == null ? "" : border.Style + "|" + Color(border.Color);

        static CellBorder ParseBorder(string text)
        {
            if (text.Length == 0) return null;
            var parts = text.Split('|');
            return new CellBorder((CellBorderStyle)Enum.Parse(typeof(CellBorderStyle), parts[0]), ParseColor(parts[1]));
        }

        static string Color(ThemableColor color)
        {
            if (color == null) return "";
            if (color.IsFromTheme) return "theme:" + color.ThemeColorType;
            var c = color.LocalValue;
            return string.Join(",", c.A, c.R, c.G, c.B);
        }

        static ThemableColor ParseColor(string text)
        {
            if (text.Length == 0) return null;
            if (text.StartsWith("theme:")) return new ThemableColor((ThemeColorType)Enum.Parse(typeof(ThemeColorType), text.Substring(6)), null);
            var c = text.Split(',').Select(byte.Parse).ToArray();
            return new ThemableColor(new Telerik.Documents.Media.Color(c[0], c[1], c[2], c[3]));
        }

        internal void ApplyTo(IXLStyle style)
        {
            ApplyBorder(LeftBorder, v => style.Border.LeftBorder = v, c => style.Border.LeftBorderColor = c);
            ApplyBorder(TopBorder, v => style.Border.TopBorder = v, c => style.Border.TopBorderColor = c);
            ApplyBorder(RightBorder, v => style.Border.RightBorder = v, c => style.Border.RightBorderColor = c);
            ApplyBorder(BottomBorder, v => style.Border.BottomBorder = v, c => style.Border.BottomBorderColor = c);
            // Only solid fills reach the cell here; the other pattern types, which the library
            // renders, are dropped.
            if (Fill is PatternFill fill && fill.PatternType == PatternType.Solid)
            {
                style.Fill.PatternType = XLFillPatternValues.Solid;
                style.Fill.BackgroundColor = ToXLColor(fill.BackgroundColor);
            }
            // CenterContinuous and Distributed fall back to General here, and vertical Distributed
            // to Bottom, where the library keeps those alignments.
            style.Alignment.Horizontal = HorizontalAlignment switch
            {
                RadHorizontalAlignment.Left => XLAlignmentHorizontalValues.Left,
                RadHorizontalAlignment.Center => XLAlignmentHorizontalValues.Center,
                RadHorizontalAlignment.Right => XLAlignmentHorizontalValues.Right,
                RadHorizontalAlignment.Fill => XLAlignmentHorizontalValues.Fill,
                RadHorizontalAlignment.Justify => XLAlignmentHorizontalValues.Justify,
                _ => XLAlignmentHorizontalValues.General,
            };
            style.Alignment.Vertical = VerticalAlignment switch
            {
                RadVerticalAlignment.Top => XLAlignmentVerticalValues.Top,
                RadVerticalAlignment.Center => XLAlignmentVerticalValues.Center,
                RadVerticalAlignment.Justify => XLAlignmentVerticalValues.Justify,
                _ => XLAlignmentVerticalValues.Bottom,
            };
            if (ForeColor != null) style.Font.FontColor = ToXLColor(ForeColor);
        }

        static void ApplyBorder(CellBorder border, Action<XLBorderStyleValues> setStyle, Action<XLColor> setColor)
        {
            if (border == null) return;
            // DashDot, DashDotDot and the medium and slanted dash styles all come out Thin here,
            // unlike in the library, which draws each style as set.
            setStyle(border.Style switch
            {
                CellBorderStyle.None => XLBorderStyleValues.None,
                CellBorderStyle.Medium => XLBorderStyleValues.Medium,
                CellBorderStyle.Thick => XLBorderStyleValues.Thick,
                CellBorderStyle.Double => XLBorderStyleValues.Double,
                CellBorderStyle.Dotted => XLBorderStyleValues.Dotted,
                CellBorderStyle.Dashed => XLBorderStyleValues.Dashed,
                CellBorderStyle.Hair => XLBorderStyleValues.Hair,
                _ => XLBorderStyleValues.Thin,
            });
            if (border.Color != null) setColor(ToXLColor(border.Color));
        }

        /// <summary>
        /// TintAndShade is dropped here, so a tinted theme colour comes out at its plain theme
        /// shade; the library applies the tint.
        /// </summary>
        static XLColor ToXLColor(ThemableColor color)
        {
            if (color.IsFromTheme) return XLColor.FromTheme((XLThemeColor)Enum.Parse(typeof(XLThemeColor), color.ThemeColorType.ToString()));
            var c = color.LocalValue;
            return XLColor.FromArgb(c.A, c.R, c.G, c.B);
        }
    }
}

namespace Telerik.Windows.Documents.Spreadsheet.PropertySystem
{
    public enum CellStyleCategory { Custom, GoodBadAndNeutral, DataAndModel, TitlesAndHeadings, Themed, NumberFormat }
}

// The app imports these namespaces without using a type from them.
namespace Telerik.Windows.Documents.Spreadsheet.Properties { internal static class NamespaceMarker { } }
namespace Telerik.Windows.Documents.Spreadsheet.Expressions.Functions { internal static class NamespaceMarker { } }
