// Stands in for Microsoft.Office.Interop.Excel (Excel's COM automation), which is not on these
// machines; only what 003_OBRIVIA/src/Excel.cs calls. No Excel is started: a workbook is an
// .xlsx file opened with DocumentFormat.OpenXml, and deleting whole columns or rows moves the
// cells, column widths and merged ranges that follow. Formulas, defined names and other
// references to moved cells are not rewritten (Excel would rewrite them).
using System.Reflection;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using OpenXmlColumn = DocumentFormat.OpenXml.Spreadsheet.Column;
using OpenXmlRow = DocumentFormat.OpenXml.Spreadsheet.Row;
using OpenXmlWorksheet = DocumentFormat.OpenXml.Spreadsheet.Worksheet;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlSaveAction
    {
        xlSaveChanges
    }

    public class Application
    {
        // Kept for the callers; with no Excel window there is nothing to show or to prompt.
        public bool DisplayAlerts { get; set; }
        public bool Visible { get; set; }

        public Workbooks Workbooks { get; } = new Workbooks();
        public WorksheetFunction WorksheetFunction { get; } = new WorksheetFunction();

        /// <summary>Closes, without saving, any workbook still open.</summary>
        public void Quit()
        {
            Workbooks.Close();
        }
    }

    public class Workbooks
    {
        private readonly List<Workbook> _open = new List<Workbook>();

        /// <summary>Opens an .xlsx file for editing; changes reach the file only through Close(xlSaveChanges).</summary>
        public Workbook Open(string Filename)
        {
            SpreadsheetDocument document = SpreadsheetDocument.Open(Filename, true, new OpenSettings { AutoSave = false });
            Workbook workbook = new Workbook(document, this);
            _open.Add(workbook);
            return workbook;
        }

        /// <summary>Closes, without saving, every workbook still open.</summary>
        public void Close()
        {
            foreach (Workbook workbook in _open.ToList())
                workbook.Discard();
        }

        internal void Closed(Workbook workbook)
        {
            _open.Remove(workbook);
        }
    }

    public class Workbook
    {
        private readonly SpreadsheetDocument _document;
        private readonly Workbooks _owner;

        internal Workbook(SpreadsheetDocument document, Workbooks owner)
        {
            _document = document;
            _owner = owner;
            Sheets = new Sheets(document);
        }

        public Sheets Sheets { get; }

        /// <summary>Saves the workbook to its file, then closes it.</summary>
        public void Close(XlSaveAction SaveChanges, object Filename, object RouteWorkbook)
        {
            foreach (Worksheet sheet in Sheets)
            {
                if (sheet.Changed)
                {
                    // Excel rebuilds the calculation chain; a stale one would point at moved cells.
                    WorkbookPart workbookPart = _document.WorkbookPart;
                    if (workbookPart.CalculationChainPart != null)
                        workbookPart.DeletePart(workbookPart.CalculationChainPart);
                    sheet.Part.Worksheet.Save();
                }
            }
            _document.Save();
            Discard();
        }

        internal void Discard()
        {
            _document.Dispose();
            _owner.Closed(this);
        }
    }

    /// <summary>The workbook's worksheets in tab order (chart sheets are left out).</summary>
    public class Sheets : IEnumerable<Worksheet>
    {
        private readonly List<Worksheet> _sheets = new List<Worksheet>();

        internal Sheets(SpreadsheetDocument document)
        {
            WorkbookPart workbookPart = document.WorkbookPart;
            foreach (Sheet sheet in workbookPart.Workbook.Sheets.Elements<Sheet>())
            {
                if (workbookPart.GetPartById(sheet.Id) is WorksheetPart part)
                    _sheets.Add(new Worksheet(part));
            }
        }

        public IEnumerator<Worksheet> GetEnumerator()
        {
            return _sheets.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Worksheet
    {
        internal const int MaxRows = 1048576;
        internal const int MaxColumns = 16384;

        internal WorksheetPart Part { get; }
        internal bool Changed { get; private set; }

        internal Worksheet(WorksheetPart part)
        {
            Part = part;
        }

        internal SheetData Data
        {
            get { return Part.Worksheet.GetFirstChild<SheetData>(); }
        }

        /// <summary>The block from the first to the last row and column holding any cell (A1 when none).</summary>
        public Range UsedRange
        {
            get
            {
                int firstRow = int.MaxValue, lastRow = 0, firstColumn = int.MaxValue, lastColumn = 0;
                foreach (CellAt cell in Cells())
                {
                    firstRow = Math.Min(firstRow, cell.Row);
                    lastRow = Math.Max(lastRow, cell.Row);
                    firstColumn = Math.Min(firstColumn, cell.Column);
                    lastColumn = Math.Max(lastColumn, cell.Column);
                }
                if (lastRow == 0)
                    return new Range(this, RangeKind.Cells, 1, 1, 1, 1);
                return new Range(this, RangeKind.Cells, firstRow, firstColumn, lastRow - firstRow + 1, lastColumn - firstColumn + 1);
            }
        }

        public Range Columns
        {
            get { return new Range(this, RangeKind.Columns, 1, 1, MaxRows, MaxColumns); }
        }

        public Range Rows
        {
            get { return new Range(this, RangeKind.Rows, 1, 1, MaxRows, MaxColumns); }
        }

        internal struct CellAt
        {
            internal Cell Cell;
            internal int Row;
            internal int Column;
        }

        // Every cell element with its position; rows or cells that carry no reference take the
        // position that follows the previous one, as the file format allows.
        internal IEnumerable<CellAt> Cells()
        {
            SheetData data = Data;
            if (data == null)
                yield break;
            int row = 0;
            foreach (OpenXmlRow r in data.Elements<OpenXmlRow>())
            {
                row = r.RowIndex != null ? (int)r.RowIndex.Value : row + 1;
                int column = 0;
                foreach (Cell c in r.Elements<Cell>())
                {
                    column = c.CellReference != null ? Reference.Parse(c.CellReference.Value).Column : column + 1;
                    yield return new CellAt { Cell = c, Row = row, Column = column };
                }
            }
        }

        /// <summary>Deletes whole column number <paramref name="column"/>; the columns right of it move left.</summary>
        internal void DeleteColumn(int column)
        {
            PinReferences();
            foreach (CellAt at in Cells().ToList())
            {
                if (at.Column == column)
                    at.Cell.Remove();
                else if (at.Column > column)
                    at.Cell.CellReference = Reference.Format(at.Row, at.Column - 1);
            }

            Columns widths = Part.Worksheet.GetFirstChild<Columns>();
            if (widths != null)
            {
                foreach (OpenXmlColumn width in widths.Elements<OpenXmlColumn>().ToList())
                {
                    uint min = width.Min, max = width.Max;
                    if (min == column && max == column)
                    {
                        width.Remove();
                        continue;
                    }
                    if (min > column) width.Min = min - 1;
                    if (max >= column) width.Max = max - 1;
                }
                if (!widths.HasChildren)
                    widths.Remove();
            }

            ShiftMerges(column, false);
            Touch();
        }

        /// <summary>Deletes whole row number <paramref name="row"/>; the rows below it move up.</summary>
        internal void DeleteRow(int row)
        {
            PinReferences();
            SheetData data = Data;
            if (data != null)
            {
                foreach (OpenXmlRow r in data.Elements<OpenXmlRow>().ToList())
                {
                    int index = (int)r.RowIndex.Value;
                    if (index == row)
                    {
                        r.Remove();
                    }
                    else if (index > row)
                    {
                        r.RowIndex = (uint)(index - 1);
                        foreach (Cell c in r.Elements<Cell>())
                            c.CellReference = Reference.Format(index - 1, Reference.Parse(c.CellReference.Value).Column);
                    }
                }
            }

            ShiftMerges(row, true);
            Touch();
        }

        // Writes every position out, so that moving cells never depends on their order.
        private void PinReferences()
        {
            foreach (CellAt at in Cells().ToList())
            {
                OpenXmlRow r = (OpenXmlRow)at.Cell.Parent;
                if (r.RowIndex == null)
                    r.RowIndex = (uint)at.Row;
                if (at.Cell.CellReference == null)
                    at.Cell.CellReference = Reference.Format(at.Row, at.Column);
            }
        }

        // A merged range loses the deleted line; one made only of that line goes.
        private void ShiftMerges(int line, bool rows)
        {
            MergeCells merges = Part.Worksheet.GetFirstChild<MergeCells>();
            if (merges == null)
                return;
            foreach (MergeCell merge in merges.Elements<MergeCell>().ToList())
            {
                string[] ends = merge.Reference.Value.Split(':');
                Reference first = Reference.Parse(ends[0]);
                Reference last = Reference.Parse(ends.Length > 1 ? ends[1] : ends[0]);
                int from = rows ? first.Row : first.Column;
                int to = rows ? last.Row : last.Column;
                if (from == line && to == line)
                {
                    merge.Remove();
                    continue;
                }
                if (from > line) from--;
                if (to >= line) to--;
                merge.Reference = rows
                    ? Reference.Format(from, first.Column) + ":" + Reference.Format(to, last.Column)
                    : Reference.Format(first.Row, from) + ":" + Reference.Format(last.Row, to);
            }
            if (!merges.HasChildren)
                merges.Remove();
            else
                merges.Count = (uint)merges.Elements<MergeCell>().Count();
        }

        // Marks the sheet for saving and brings its <dimension> up to date.
        private void Touch()
        {
            Changed = true;
            SheetDimension dimension = Part.Worksheet.GetFirstChild<SheetDimension>();
            if (dimension != null)
            {
                Range used = UsedRange;
                dimension.Reference = Reference.Format(used.Row, used.Column) + ":" + Reference.Format(used.Row + used.RowCount - 1, used.Column + used.ColumnCount - 1);
            }
        }
    }

    internal enum RangeKind
    {
        Cells,
        Columns,
        Rows
    }

    /// <summary>A block of cells, or the columns or rows of one.</summary>
    public class Range
    {
        private readonly Worksheet _sheet;
        private readonly RangeKind _kind;

        internal int RowCount { get; }
        internal int ColumnCount { get; }

        internal Range(Worksheet sheet, RangeKind kind, int row, int column, int rowCount, int columnCount)
        {
            _sheet = sheet;
            _kind = kind;
            Row = row;
            Column = column;
            RowCount = rowCount;
            ColumnCount = columnCount;
        }

        /// <summary>Number of the first row (1-based).</summary>
        public int Row { get; }

        /// <summary>Number of the first column (1-based).</summary>
        public int Column { get; }

        public Range Columns
        {
            get { return new Range(_sheet, RangeKind.Columns, Row, Column, RowCount, ColumnCount); }
        }

        public Range Rows
        {
            get { return new Range(_sheet, RangeKind.Rows, Row, Column, RowCount, ColumnCount); }
        }

        /// <summary>Columns for a column range, rows for a row range, cells otherwise.</summary>
        public int Count
        {
            get
            {
                switch (_kind)
                {
                    case RangeKind.Columns: return ColumnCount;
                    case RangeKind.Rows: return RowCount;
                    default: return RowCount * ColumnCount;
                }
            }
        }

        /// <summary>
        /// With the column index missing: column number RowIndex of a column range, or row
        /// number RowIndex of a row range. Otherwise the single cell at (RowIndex, ColumnIndex).
        /// </summary>
        public object this[object RowIndex, object ColumnIndex]
        {
            get
            {
                int index = Convert.ToInt32(RowIndex);
                if (ColumnIndex == null || ColumnIndex is Missing)
                {
                    if (_kind == RangeKind.Columns)
                        return new Range(_sheet, RangeKind.Columns, Row, Column + index - 1, RowCount, 1);
                    if (_kind == RangeKind.Rows)
                        return new Range(_sheet, RangeKind.Rows, Row + index - 1, Column, 1, ColumnCount);
                    throw new NotSupportedException("A cell range needs both a row and a column index.");
                }
                return new Range(_sheet, RangeKind.Cells, Row + index - 1, Column + Convert.ToInt32(ColumnIndex) - 1, 1, 1);
            }
        }

        /// <summary>Deletes the whole columns of a column range, or the whole rows of a row range.</summary>
        public void Delete()
        {
            if (_kind == RangeKind.Columns)
            {
                for (int i = ColumnCount - 1; i >= 0; i--)
                    _sheet.DeleteColumn(Column + i);
            }
            else if (_kind == RangeKind.Rows)
            {
                for (int i = RowCount - 1; i >= 0; i--)
                    _sheet.DeleteRow(Row + i);
            }
            else
            {
                throw new NotSupportedException("Only whole columns or rows can be deleted.");
            }
        }

        /// <summary>Cells inside the range that hold a value or a formula.</summary>
        internal int CountFilled()
        {
            return _sheet.Cells().Count(c =>
                c.Row >= Row && c.Row < Row + RowCount &&
                c.Column >= Column && c.Column < Column + ColumnCount &&
                (c.Cell.CellFormula != null
                 || (c.Cell.CellValue != null && !string.IsNullOrEmpty(c.Cell.CellValue.Text))
                 || (c.Cell.InlineString != null && !string.IsNullOrEmpty(c.Cell.InlineString.InnerText))));
        }
    }

    public class WorksheetFunction
    {
        /// <summary>Counts the cells of a range that are not empty; a cell with formatting only is empty.</summary>
        public double CountA(object Arg1)
        {
            return ((Range)Arg1).CountFilled();
        }
    }

    // An A1-style cell reference.
    internal struct Reference
    {
        private static readonly Regex Pattern = new Regex(@"^\$?([A-Za-z]+)\$?(\d+)$");

        internal int Row;
        internal int Column;

        internal static Reference Parse(string text)
        {
            Match m = Pattern.Match(text);
            if (!m.Success)
                throw new FormatException("Not a cell reference: " + text);
            int column = 0;
            foreach (char c in m.Groups[1].Value.ToUpperInvariant())
                column = column * 26 + (c - 'A' + 1);
            return new Reference { Row = int.Parse(m.Groups[2].Value), Column = column };
        }

        internal static string Format(int row, int column)
        {
            string letters = "";
            for (int c = column; c > 0; c = (c - 1) / 26)
                letters = (char)('A' + (c - 1) % 26) + letters;
            return letters + row;
        }
    }
}
