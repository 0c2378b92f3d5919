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
            var book = new XLWorkbook(copy);
            if (book.Worksheets.TryGetWorksheet(EmptyBookSheet, out var placeholder)) placeholder.Delete();
            return new Workbook(book);
        }

        // A workbook without worksheets is stored with one very hidden sheet of this name (an xlsx package needs a sheet); the import drops it again.
        const string EmptyBookSheet = "_EmptyWorkbook";

        // Saved through a stream of our own: a new ClosedXML book keeps the stream it was first saved to
        // and reads it again on the next save, while callers export repeatedly to streams they dispose.
        public void Export(Workbook workbook, Stream output)
        {
            workbook.StoreStyles();
            var buffer = new MemoryStream();
            var empty = workbook.Book.Worksheets.Count == 0;
            if (empty) workbook.Book.Worksheets.Add(EmptyBookSheet).Visibility = XLWorksheetVisibility.VeryHidden;
            workbook.Book.SaveAs(buffer);
            if (empty) workbook.Book.Worksheets.Delete(EmptyBookSheet);
            buffer.Position = 0;
            buffer.CopyTo(output);
        }
    }

    public class OpenXmlFormatProvider : XlsxFormatProvider
    {
    }
}
