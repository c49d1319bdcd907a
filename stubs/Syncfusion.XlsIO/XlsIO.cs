// Stand-in for Syncfusion XlsIO, which is not served here: only the members that XlsConv calls,
// handing the reading to NPOI.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NPOI.SS.UserModel;

namespace Syncfusion.XlsIO
{
    /// <summary>
    /// Imitates the XlsIO calls through NPOI: sheets take 1-based positions, shifted to NPOI's
    /// 0-based ones, and SaveAs writes the used range with a separator, quoting fields.
    /// </summary>
    public enum ExcelOpenType { Automatic }
    public interface IRange { }
    public interface IApplication { IWorkbooks Workbooks { get; } }
    public interface IWorkbooks { IWorkbook Open(string fileName, ExcelOpenType openType); }
    public interface IWorkbook { IList<IWorksheet> Worksheets { get; } }

    public interface IWorksheet
    {
        string Name { get; }
        IRange[] Rows { get; }
        string GetText(int row, int column);
        void SetBlank(int row, int column);
        void SaveAs(string fileName, string separator);
    }

    public class ExcelEngine : IApplication, IWorkbooks
    {
        public IApplication Excel => this;
        public IWorkbooks Workbooks => this;

        // Automatic: WorkbookFactory tells .xls from .xlsx by the content.
        public IWorkbook Open(string fileName, ExcelOpenType openType)
        {
            using var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            var book = WorkbookFactory.Create(stream);
            return new Workbook(Enumerable.Range(0, book.NumberOfSheets).Select(i => (IWorksheet)new Worksheet(book.GetSheetAt(i))).ToList());
        }
    }

    record Workbook(IList<IWorksheet> Worksheets) : IWorkbook;

    class Worksheet(ISheet sheet) : IWorksheet
    {
        readonly DataFormatter formatter = new() { UseCachedValuesForFormulaCells = true };

        public string Name => sheet.SheetName;
        /// <summary>
        /// Only the length matters here, because the array holds nulls, unlike XlsIO, whose Rows
        /// gives a range for each used row.
        /// </summary>
        public IRange[] Rows => new IRange[UsedRange() is { } used ? used[2] - used[0] + 1 : 0];

        public string GetText(int row, int column)
        {
            var cell = sheet.GetRow(row - 1)?.GetCell(column - 1);
            return cell == null ? null : formatter.FormatCellValue(cell);
        }

        public void SetBlank(int row, int column) => (sheet.GetRow(row - 1) ?? sheet.CreateRow(row - 1)).CreateCell(column - 1);

        public void SaveAs(string fileName, string separator)
        {
            var used = UsedRange();
            File.WriteAllLines(fileName, Enumerable.Range(used[0], used[2] - used[0] + 1).Select(row =>
                string.Join(separator, Enumerable.Range(used[1], used[3] - used[1] + 1).Select(column => Quote(GetText(row + 1, column + 1) ?? "", separator)))));
        }

        static string Quote(string text, string separator) =>
            text.Contains(separator) || text.IndexOfAny(['"', '\r', '\n']) >= 0 ? "\"" + text.Replace("\"", "\"\"") + "\"" : text;

        // First row, first column, last row, last column (0-based) of the cells; null when there are none.
        int[] UsedRange()
        {
            var cells = sheet.Cast<IRow>().SelectMany(row => row.Cells).ToList();
            return cells.Count == 0 ? null : [cells.Min(c => c.RowIndex), cells.Min(c => c.ColumnIndex), cells.Max(c => c.RowIndex), cells.Max(c => c.ColumnIndex)];
        }
    }
}
