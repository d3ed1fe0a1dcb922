/*
 * Imports uploaded spreadsheets into a configured process and serves import templates.
 * GetImportSettings loads the import setting for an ImportId and, when the setting's type is
 * excel, turns the file into a JSON string through ExcelToJSON. It passes that string as the
 * JSONVALUE parameter to the process the setting names, then records the outcome with ImportLog.
 * ExcelToJSON reads each worksheet into a DataTable under impersonation, using GetValue for cell
 * text and CellReferenceToIndex for column placement, then deletes the file according to the
 * setting's flags. DownloadTemplate answers with client script that opens a link to the setting's
 * template file.
 */
using OBRIVIA.Data;
using OBRIVIA.Objects;
using OBRIVIA.Security;
using OBRIVIA.Utilities;
using OBRIVIA.Utilities.General;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace OBRIVIA
{
    public class SysImports
    {
        public static Boolean GetImportSettings(EntityObject Entity, string ImportId, string FileName, ref OBRIVIA.Processing.ProcessManager.ProcessHelper Ret)
        {

            // Taken before any work so the log records the full duration of the import.
            DateTime startDate = DateTime.Now;              

            try
            {
                // Loads the setting row; the id is embedded with single quotes doubled.
                EntityObject Imports = new EntityObject("sysImportSetting", "Import_Settings.ImportId='" + ImportId?.Replace("'", "''") + "'", Ret.ConfToken);

                string jsonValue = null;

                // For any other type, jsonValue stays null and the process still runs with a null
                // JSONVALUE.
                if (Imports["TypeId"] as string =="excel")
                {
                    jsonValue = SysImports.ExcelToJSON(FileName, Util.ConvertToBoolean(Imports["SuccessDeleteFile"]), Util.ConvertToBoolean(Imports["ErrorDeleteFile"]), ref Ret);
                }

                OBRIVIA.Processing.ProcessManager processManager = new OBRIVIA.Processing.ProcessManager(Imports["ProcessName"].ToString(), Ret.ConfToken);
                KeyValuePairs[] Pars = new KeyValuePairs[] { new KeyValuePairs("JSONVALUE", jsonValue) };
                // From this result, Ret receives the JSCode on success and the LastException on
                // failure.
                OBRIVIA.Processing.ProcessManager.ProcessHelper Ret1 = processManager.run(Entity,ref Pars, true);

                if (Ret1.Success == true )
                {
                    Ret.JSCode = Ret1.JSCode;
                    Ret.Success = true;
                    ImportLog(ImportId, Ret.ConfToken.UserSecurity.UserId, Ret.Success, null, FileName,startDate,ref Ret);
                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = Ret1.LastException;
                    ImportLog(ImportId, Ret.ConfToken.UserSecurity.UserId, Ret.Success, Ret1.LastException.Message, FileName, startDate, ref Ret);
                }

                

                return Ret.Success;

            }
            catch (Exception ex)
            {
                // Failures from loading the setting, converting the file or running the process
                // are logged here with the exception message and returned as false.
                Ret.Success = false;
                Ret.LastException = ex;
                ImportLog(ImportId, Ret.ConfToken.UserSecurity.UserId, Ret.Success, ex.Message, FileName, startDate, ref Ret);
                return false;
            }
          
        }

        /// <summary>
        /// Writes one row per import attempt through the stored procedure, with start and end times
        /// and the outcome; any error is wrapped in a LocalizedException and thrown to the caller.
        /// </summary>
        static void ImportLog(string ImportId,string UserId, Boolean Success, dynamic Message, string FileName,DateTime StartDate, ref OBRIVIA.Processing.ProcessManager.ProcessHelper Ret)
        {
            try
            {
                DataManager _Dm = new DataManager("ConfConnectionString"); 

                BaseCollection _Collection = new BaseCollection();
                _Collection["ImportId"] = ImportId;
                _Collection["UserId"] = UserId;
                _Collection["Success"] = Success;
                // A blank message is stored as a database null, so successful imports have no
                // comment.
                _Collection["Comments"] = !Util.IsBlank(Message) ? Message : DBNull.Value;
                _Collection["FileName"] = FileName;
                _Collection["StartDateTime"] = StartDate;
                _Collection["EndDateTime"] = DateTime.Now;

                _Dm.ExecuteStored("pNet_LogImportSettings", _Collection);
                _Dm.Close();

            }
            catch (Exception ex)
            {
                throw new OBRIVIA.Exceptions.LocalizedException(ex, "Error insert log ", OBRIVIA.Exceptions.LocalizedException.SeverityTypes.Error, null);
            }
        }

 
        /// <summary>
        /// Returns a JSON object whose property names are the worksheet names and whose values are
        /// arrays of row objects keyed by the header row. For one sheet named Año whose row 1 holds
        /// Name and Qty and row 2 holds pen and 3, the result is {"Ano":
        /// [{"Name":"pen","Qty":"3"}]}.
        /// </summary>
        public static string ExcelToJSON(string Path, Boolean SuccessDeleteFile, Boolean ErrorDeleteFile, ref OBRIVIA.Processing.ProcessManager.ProcessHelper Ret)
        {
           
            Impersonate impersonate = new Impersonate();

            // Set only after every sheet has been read, so the finally block can tell which delete
            // flag applies.
            Boolean success = false;

            // A ref parameter cannot be used inside a lambda, so the lambda works on this local
            // copy of Ret.
            var _ret = Ret;

            try
            {             
                string JSONString = "{";           

                // The file check and reads run inside the action given to startImpersonation; the
                // deletion in finally runs after that call has ended.
                impersonate.startImpersonation(() => {

                    if (!File.Exists(_ret.ConfToken.MapFrontPath(Path)))
                    {
                        throw new OBRIVIA.Exceptions.LocalizedException("The file does not exist: " + Path, OBRIVIA.Exceptions.LocalizedException.SeverityTypes.Error, null);
                    }

                    using (SpreadsheetDocument doc = SpreadsheetDocument.Open(_ret.ConfToken.MapFrontPath(Path), false))
                    {
                        foreach (var item in doc.WorkbookPart.Workbook.Sheets.ChildElements)
                        {

                            Sheet thesheet = (Sheet)item;
                            // FormD normalization splits accented letters into a base letter plus
                            // a mark. The regex then drops the marks and every other
                            // non-alphanumeric character, so "Año 1" becomes "Ano1".
                            JSONString += "\"" + Regex.Replace(thesheet.Name.ToString().Normalize(NormalizationForm.FormD), "[^A-Za-z0-9]", "") + "\": ";

                            DataTable dt = new DataTable();

                            foreach (var row in ((WorksheetPart)doc.WorkbookPart.GetPartById(thesheet.Id)).Worksheet.GetFirstChild<SheetData>().Descendants<DocumentFormat.OpenXml.Spreadsheet.Row>())
                            {
                                // Only the row whose index is 1 supplies headers. If a sheet has
                                // no such row, no columns exist and the bounds check below drops
                                // every data cell.
                                if (row.RowIndex.Value == 1)
                                {
                                    foreach (var cell in row.Descendants<Cell>())
                                    {

                                        // Headers that strip to the same name, or an empty header,
                                        // follow DataTable's own rules for duplicates and blanks. An
                                        // absent header cell leaves a blank header in its column.
                                        while (dt.Columns.Count < CellReferenceToIndex(cell)) dt.Columns.Add();
                                        dt.Columns.Add(Regex.Replace(GetValue(doc, cell).Normalize(NormalizationForm.FormD), "[^A-Za-z0-9]", ""));
                                    }
                                }
                                else
                                {

                                    // Each row element other than row 1 becomes one DataRow; rows
                                    // absent from the sheet data produce none, so skipped
                                    // spreadsheet rows leave no gap.
                                    dt.Rows.Add();

                                    foreach (var cell in row.Descendants<Cell>())
                                    {
                                        int c = CellReferenceToIndex(cell);
                                        // Cells to the right of the last header column are
                                        // ignored.
                                        if (c < dt.Columns.Count)
                                        {
                                            dt.Rows[dt.Rows.Count - 1][c] = GetValue(doc, cell);    
                                            // Empty text becomes DBNull, which the serializer
                                            // writes as null.
                                            if (dt.Rows[dt.Rows.Count - 1][c].Equals(""))
                                            {
                                                dt.Rows[dt.Rows.Count - 1][c] = System.DBNull.Value;
                                            }
                                        }
                                    }
                                }
                            }
                            // Each sheet's table is serialized as an array of row objects and
                            // followed by a comma; the comma after the last sheet is cut off
                            // below.
                            JSONString += Newtonsoft.Json.JsonConvert.SerializeObject(dt) + ",";
                        }

                        JSONString = JSONString.Substring(0, JSONString.Length - 1) + "}";

                        success = true;

                    }

                    return true;
                });

                return JSONString;

            }
            catch (Exception ex)
            {
                success = false;
                // The finally block still applies the delete flags while this wrapped exception
                // propagates.
                throw new OBRIVIA.Exceptions.LocalizedException(ex, "Error import file " + Path, OBRIVIA.Exceptions.LocalizedException.SeverityTypes.Error, null);
            }
            finally
            {

                // SuccessDeleteFile applies when reading finished and ErrorDeleteFile when it did
                // not.
                if (((success == true) && (SuccessDeleteFile == true)) || ((success == false) && (ErrorDeleteFile == true)))
                { 
                    if (System.IO.File.Exists(Ret.ConfToken.MapFrontPath(Path)))
                    {
                        DirectoryInfo _di = new DirectoryInfo(Ret.ConfToken.MapFrontPath(Path)).Parent;

                        // When the file is the only one in its folder, the folder is deleted with
                        // it.
                        if (_di.GetFiles("*.*").Count() > 1)
                        {
                            System.IO.File.Delete(Ret.ConfToken.MapFrontPath(Path));
                        }
                        else
                        {
                            System.IO.File.Delete(Ret.ConfToken.MapFrontPath(Path));
                            _di.Delete();
                        }

                    }
                }
            }

        }


        /// <summary>
        /// Turns one cell into text. Cells without a value give their inner text or an empty
        /// string. Shared strings are looked up by index, and plain strings are returned as stored.
        /// Styled numbers are read through their number format.
        /// </summary>
        private static string GetValue(SpreadsheetDocument doc, Cell cell)
        {
            if (cell.CellValue == null)
            {
                if (cell.InnerText == null)
                    return "";
                else
                    return cell.InnerText;
            }

            string value = cell.CellValue.InnerText;
            if (cell.DataType != null && cell.DataType.Value == CellValues.SharedString)
            {
                // The stored value is an index into the shared string table; for value 5 the text
                // of the sixth entry is returned.
                return doc.WorkbookPart.SharedStringTablePart.SharedStringTable.ChildElements[Int32.Parse(value)].InnerText;
            }
            else if (cell.DataType != null && cell.DataType.Value == CellValues.String)
            {
                return value;
            }
            else if (cell.StyleIndex != null)
            {
                // StyleIndex selects an entry in the stylesheet's CellFormats, and that entry's
                // NumberFormatId picks the case below.
                UInt32Value styleIndex = ((CellFormat)doc.WorkbookPart.WorkbookStylesPart.Stylesheet.CellFormats.ChildElements[Int32.Parse(cell.StyleIndex.InnerText)]).NumberFormatId;         


                switch (styleIndex.Value)
                 {
                      // Every id listed here is handled as an OLE date value.
                      case 14:
                      case 15:
                      case 16:
                      case 17:
                      case 18:
                      case 19:
                      case 20:
                      case 21:
                      case 22:
                      case 30:
                      case 34:
                      case 45:
                      case 46:
                      case 47:
                      case 51:
                      case 52:
                      case 53:
                      case 55:
                      case 56:
                      case 58:
                      case 164:
                      case 165:
                      case 166:
                      case 167:
                      case 168:
                      case 169:
                      case 170:
                      case 171:
                      case 172:
                      case 173:
                      case 174:
                      case 175:
                      case 176:
                      case 177:
                      case 178:
                      case 179:
                      case 180:
                      case 181:
                      case 182:
                      case 183:
                      case 184:
                      case 185:
                      case 186:
                      case 187:
                         // The OLE date is split into whole days and a fractional day. For
                         // example, 45000.5 gives 45000 days plus 0.5, which is 12:00. The stored
                         // value always uses a dot, so it is read in the invariant culture.
                         Decimal dec = Math.Truncate(Convert.ToDecimal(value, System.Globalization.CultureInfo.InvariantCulture));
                         Decimal dec1 = Convert.ToDecimal(value, System.Globalization.CultureInfo.InvariantCulture) - dec;


                         // A whole-day part of zero shows only the time, so 0.25 gives 06:00 in
                         // the current long time format. A zero fraction shows only the short
                         // date; otherwise both date and time are shown.
                         if (dec == Decimal.Zero)
                         {
                             DateTime dt = DateTime.FromOADate((double)dec);
                             dt = dt.AddDays((double)dec1);                             
                             value = dt.ToLongTimeString();
                         }
                        else if (dec1 == Decimal.Zero)
                        {
                             DateTime dt = DateTime.FromOADate((double)dec);
                             value = dt.ToShortDateString();
                         }
                         else
                         {
                             DateTime dt = DateTime.FromOADate((double)dec);
                             dt = dt.AddDays((double)dec1);
                             value = dt.ToString();
                         }

                         break;


                    // Only values that parse as Int32 are reformatted. These have no dot, so the
                    // Replace leaves them unchanged and the double prints in the current culture,
                    // so 42 stays 42. Other values, such as 3.5, are returned as stored.
                    case 0:
                    case 2:
                        if (Int32.TryParse(value, out _)==true)    { 

                            value = double.Parse(value.Replace(".",",")).ToString();
                        }
                        else
                        {
                            value = cell.CellValue.InnerText;
                        }
                        break;

                    // Any other format id returns the stored text.
                    default:
                        value = cell.CellValue.InnerText;
                        break;

                }

            }
               
            // Unstyled cells that are not string typed reach here with their stored text
            // unchanged.
            return value;
                         
            
        }
        /// <summary>
        /// Converts the letters of a reference such as C7 into a zero-based column index, stopping
        /// at the first digit. A gives 0, Z gives 25, AA gives (0+1)*26+0 = 26 and BA gives
        /// (1+1)*26+0 = 52.
        /// </summary>
        private static int CellReferenceToIndex(Cell cell)
        {
            int index = 0;
            string reference = cell.CellReference.ToString().ToUpper();
            int charactersSeen = 0;
            foreach (char ch in reference)
            {
                if (Char.IsLetter(ch))
                {
                    charactersSeen++;
                    int value = (int)ch - (int)'A';
                    if (index == 0 & charactersSeen == 1)
                        index = value;
                    else
                        index = ((index + 1) * 26) + value;
                }
                else
                    return index;
            }
            return index;
        }

        /// <summary>
        /// Loads the setting for ImportId, maps its TemplateFile to a path and returns client
        /// script that opens the link built by Download. Failures are reported through Ret with
        /// false.
        /// </summary>
        public static Boolean DownloadTemplate(EntityObject Entity,string ImportId, ref OBRIVIA.Processing.ProcessManager.ProcessHelper Ret)
        {

           
              try
              {
                  EntityObject Imports = new EntityObject("sysImportSetting", "Import_Settings.ImportId='" + ImportId?.Replace("'", "''") + "'", Ret.ConfToken);

                  Download dl = new Download();

                  dl.Path = Ret.ConfToken.MapFrontPath(Imports["TemplateFile"].ToString());            
                  // The link is resolved to a client URL before being placed in window.open.
                  Ret.JSCode = string.Format("window.open('{0}')", Ret.ConfToken.ResolveUrl(dl.GetLink(false)));
                  Ret.Success = true;

                  return Ret.Success;

              }
              catch (Exception ex)
              {
                  Ret.Success = false;
                  Ret.LastException = ex;
                  return false;
              }
           
        }

    }
}
