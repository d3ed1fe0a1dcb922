/*
 * Opens a workbook in a hidden Excel instance through COM interop and deletes every column and/or
 * row that holds no non-empty cell on each worksheet, then saves and closes it. Sheets that are
 * not worksheets, such as chart sheets, are skipped. Indices are scanned from the last used column
 * or row down to 1, so a deletion only shifts positions already checked. Each COM object obtained
 * is released explicitly with ReleaseComObject. The finally block saves the workbook, closes it
 * and quits Excel, including after a failure.
 */
using System;
using Microsoft.Office.Interop.Excel;
using Range = Microsoft.Office.Interop.Excel.Range;
using OBRIVIA.Exceptions;
using OBRIVIA.Utilities.General;

namespace OBRIVIA
{
    public class Excel
    {
        /// <summary>
        /// Path goes straight to Workbooks.Open, and the file is overwritten on close. When neither
        /// flag is set, the method returns true without starting Excel.
        /// </summary>
        public static bool ClearEmptyColumnsRows(string Path, bool ClearEmptyColumns, bool ClearEmptyRows)
        {
            // With nothing requested, the file is neither opened nor saved.
            if (!ClearEmptyColumns && !ClearEmptyRows)
            {
                return true;
            }
            // These are declared before the try so the finally block can release whatever was
            // created, including when Open fails.
            Microsoft.Office.Interop.Excel.Application excel = null;
            Microsoft.Office.Interop.Excel.Workbooks workbooks = null;
            Workbook workbook = null;
            Sheets sheets = null;
            try
            {
                excel = new Microsoft.Office.Interop.Excel.Application();
                // Turning off alerts keeps a dialog from waiting for user input during open,
                // delete or save in an instance nobody can see.
                excel.DisplayAlerts = false;
                excel.Visible = false;
                workbooks = excel.Workbooks;
                workbook = workbooks.Open(Path);
                sheets = workbook.Sheets;
                foreach (object sheetItem in sheets)
                {
                    Worksheet wsheet = sheetItem as Worksheet;
                    if (wsheet == null)
                    {
                        // The enumerator still handed out a COM reference for the skipped sheet,
                        // so it is released here before moving on.
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(sheetItem);
                        continue;
                    }
                    Worksheet worksheet = default;
                    worksheet = wsheet;
                    if (ClearEmptyColumns)
                    {
                        Range UsedRange = default;
                        Range Columns = default;
                        WorksheetFunction oWSF = default;
                        UsedRange = worksheet.UsedRange;
                        Columns = UsedRange.Columns;
                        oWSF = excel.WorksheetFunction;
                        // The start is the absolute index of the used range's last column. For a
                        // used range starting at column C (3) with 4 columns, 4+3-1=6, so columns
                        // 6 down to 1 are checked. Columns left of the used range, 1 and 2 here,
                        // are empty and so are also deleted.
                        for (int iColumnIndex = Columns.Count + UsedRange.Column - 1, loopTo = 1; iColumnIndex >= loopTo; iColumnIndex += -1)
                        {
                            Range Col = default;
                            // The worksheet's Columns collection is fetched again on each pass and
                            // released at the end of that pass.
                            Col = worksheet.Columns;
                            // Indexing the Columns range with one index yields the whole column i,
                            // held as dynamic so Delete can be called late-bound.
                            dynamic value = Col[iColumnIndex, Type.Missing];
                            // CountA counts non-empty cells, so a column with only a formula
                            // returning empty text still counts as non-empty and is kept.
                            if (oWSF.CountA(value) == 0)
                            {
                                value.Delete();
                            }

                            // The column range is released whether or not it was deleted.
                            if (OBRIVIA.Utilities.General.Util.IsBlank(value) == false)
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(value);
                                value = null;
                            }

                            if (OBRIVIA.Utilities.General.Util.IsBlank(Col) == false)
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(Col);
                                Col = null;
                            }
                        }

                        // Objects shared by the whole column pass are released only after the loop
                        // has finished with them.
                        if (OBRIVIA.Utilities.General.Util.IsBlank(Columns) == false)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(Columns);
                            Columns = null;
                        }

                        if (OBRIVIA.Utilities.General.Util.IsBlank(UsedRange) == false)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(UsedRange);
                            UsedRange = null;
                        }

                        if (OBRIVIA.Utilities.General.Util.IsBlank(oWSF) == false)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(oWSF);
                            oWSF = null;
                        }
                    }

                    // The row pass runs after the column pass on the same sheet and reads
                    // UsedRange again, because deleting columns may have changed it.
                    if (ClearEmptyRows)
                    {
                        Range UsedRange = default;
                        Range Rows = default;
                        WorksheetFunction oWSF = default;
                        UsedRange = worksheet.UsedRange;
                        Rows = UsedRange.Rows;
                        oWSF = excel.WorksheetFunction;
                        // The same arithmetic applies: a used range starting at row 2 with 10 rows
                        // gives 10+2-1=11, so rows 11 down to 1 are checked.
                        for (int iRowIndex = Rows.Count + UsedRange.Row - 1, loopTo1 = 1; iRowIndex >= loopTo1; iRowIndex += -1)
                        {
                            Range Rw = default;
                            Rw = worksheet.Rows;
                            dynamic value = Rw[iRowIndex, Type.Missing];
                            if (oWSF.CountA(value) == 0)
                            {
                                value.Delete();
                            }

                            if (OBRIVIA.Utilities.General.Util.IsBlank(value) == false)
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(value);
                                value = null;
                            }

                            if (OBRIVIA.Utilities.General.Util.IsBlank(Rw) == false)
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(Rw);
                                Rw = null;
                            }
                        }

                        if (OBRIVIA.Utilities.General.Util.IsBlank(Rows) == false)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(Rows);
                            Rows = null;
                        }

                        if (OBRIVIA.Utilities.General.Util.IsBlank(UsedRange) == false)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(UsedRange);
                            UsedRange = null;
                        }

                        if (OBRIVIA.Utilities.General.Util.IsBlank(oWSF) == false)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(oWSF);
                            oWSF = null;
                        }
                    }

                    // worksheet refers to the same object as wsheet, so this single release covers
                    // both.
                    if (OBRIVIA.Utilities.General.Util.IsBlank(worksheet) == false)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(worksheet);
                        worksheet = null;
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                // The error goes to ThrowLocalizedException with Error severity. The false return
                // is reached only if that call returns instead of throwing.
                LocalizedException.ThrowLocalizedException(e, LocalizedException.SeverityTypes.Error, null);
                return false;
            }
            finally
            {
                // Objects are released roughly in reverse order of creation, so child references
                // are gone before Excel quits.
                if (OBRIVIA.Utilities.General.Util.IsBlank(sheets) == false)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(sheets);
                    sheets = null;
                }

                if (OBRIVIA.Utilities.General.Util.IsBlank(workbook) == false)
                {
                    // xlSaveChanges writes the deletions back to Path. Because this runs in
                    // finally, changes made before an exception are also saved.
                    workbook.Close(XlSaveAction.xlSaveChanges, Type.Missing, Type.Missing);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(workbook);
                    workbook = null;
                }

                if (OBRIVIA.Utilities.General.Util.IsBlank(workbooks) == false)
                {
                    workbooks.Close();
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(workbooks);
                    workbooks = null;
                }

                if (OBRIVIA.Utilities.General.Util.IsBlank(excel) == false)
                {
                    // Quit ends the hidden Excel instance before its last reference is released.
                    excel.Quit();
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(excel);
                    excel = null;
                }
            }
        }
    }
}
