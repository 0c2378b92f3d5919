// Stand-in for Telerik's spreadsheet format providers: the xlsx provider writes and reads real .xlsx packages.
using System.IO;
using ClosedXML.Excel;
using Telerik.Windows.Documents.Spreadsheet.Model;

namespace Telerik.Windows.Documents.Spreadsheet.FormatProviders
{
    public interface IWorkbookFormatProvider
    {
        Workbook Import(Stream input);
        void Export(Workbook workbook, Stream output);
    }
}

namespace Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx
{
    public class XlsxFormatProvider : Telerik.Windows.Documents.Spreadsheet.FormatProviders.IWorkbookFormatProvider
    {
        // The package is copied first: the loaded book reads from its stream again when saved,
        // and callers dispose theirs right after the import.
        public Workbook Import(Stream input)
        {
            var copy = new MemoryStream();
            input.CopyTo(copy);
            copy.Position = 0;
            return new Workbook(new XLWorkbook(copy));
        }

        public void Export(Workbook workbook, Stream output)
        {
            workbook.StoreStyles();
            workbook.Book.SaveAs(output);
        }
    }

    public class OpenXmlFormatProvider : XlsxFormatProvider
    {
    }
}
