/*
 * Renders Crystal Reports for one parent process over a named pipe; the parent's process ID is the
 * first command-line argument. A one-minute timer ends this process once the parent is gone, while
 * the main thread serves pipe connections one at a time, forever. Each connection exchanges
 * length-prefixed frames: the pipe name goes out, a JSON request comes in, then a status string
 * and, on success, the report bytes go out.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.IO.Pipes;
using CrystalDecisions.Shared;
using priveNix.Reporting;
using Newtonsoft.Json;
namespace priveNix
{
    class Program
    {
        /// <summary>
        /// Parent process ID, set once in Main; the watchdog compares processes against it and the
        /// pipe loop builds the pipe name from it.
        /// </summary>
        private static int flxPID;

        private CrystalDecisions.CrystalReports.Engine.ReportDocument pLastReport = new CrystalDecisions.CrystalReports.Engine.ReportDocument();
        static void Main(string[] args)
        {
            try
            {
                // A missing, non-numeric or out-of-range argument throws here; the process then
                // reports it and exits before any pipe exists.
                flxPID = Convert.ToInt32(args[0]);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Linea de comandos no válida." + ex.Message);
                return;
            }
            // The timer must start first because InicializaPipe never returns; timer ticks run on
            // pool threads meanwhile.
            InicializaTimer(); 
            InicializaPipe();
        }
        private static void InicializaTimer()
        {


            System.Timers.Timer _TimerLogOn = new System.Timers.Timer();
            _TimerLogOn.Elapsed += (s, e) =>
            {
                // Disabled during the check so ticks cannot overlap; it is re-enabled at the end
                // only when the parent was found.
                _TimerLogOn.Enabled = false;
                System.Diagnostics.Process[] pro;
                // Which process name is searched depends on the platform and on a bin folder under
                // the current directory; among those processes one must then have the ID flxPID,
                // or the process exits with code 0.
                if (!OperatingSystem.IsWindows() || System.IO.Directory.Exists(System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(),"bin")))
                {
                    pro = System.Diagnostics.Process.GetProcessesByName("OBRIVIA.Backend");
                }
                else
                {
                    pro = System.Diagnostics.Process.GetProcessesByName("w3wp");
                }
                if (pro.Length == 0)
                {
                    System.Environment.Exit(0);
                }
                bool found = false;
                foreach(System.Diagnostics.Process p in pro)
                {
                    if(p.Id == flxPID)
                    {
                        found = true;
                    }
                }
                if(!found)
                {
                    System.Environment.Exit(0);
                }
                _TimerLogOn.Enabled = true;

            };
            _TimerLogOn.Interval = 60000;
            _TimerLogOn.Enabled = true;

        }
        /// <summary>
        /// Each pass creates a fresh single-instance server, handles exactly one client, closes it,
        /// and loops for the next.
        /// </summary>
        private static void InicializaPipe()
        {
            while (true)
            {
                String pipeName = "";
                PipeSecurity ps = null;
                PipeAccessRule par = null;
                pipeName = "Obrivia" + flxPID.ToString();
                if (OperatingSystem.IsWindows())
                {
                    ps = new PipeSecurity();
                    // On Windows the pipe gets an ACL whose single rule grants the identity
                    // running this process read, write and instance creation.
                    par = new PipeAccessRule(System.Security.Principal.WindowsIdentity.GetCurrent().User, PipeAccessRights.ReadWrite | PipeAccessRights.CreateNewInstance | PipeAccessRights.ReadAttributes | PipeAccessRights.WriteAttributes | PipeAccessRights.ReadExtendedAttributes | PipeAccessRights.WriteExtendedAttributes | PipeAccessRights.ReadPermissions | PipeAccessRights.Synchronize, System.Security.AccessControl.AccessControlType.Allow);
                    ps.AddAccessRule(par);
                }

                // Byte mode means message boundaries come only from the 4-byte length prefixes
                // written by StreamString and StreamByteArray; both buffers are 64 KB.
                using (var pipeServer = OperatingSystem.IsWindows() ? NamedPipeServerStreamAcl.Create(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.None, 65536, 65536, ps) : new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.None, 65536, 65536))
                {
                    pipeServer.WaitForConnection();

                    Utils.StreamString ss = null;

                    try
                    {
                        CrystalReportDocument.JSONCrystalReportDocument value = null;


                        ss = new Utils.StreamString(pipeServer);
                        // The server speaks first with the pipe name; the client must read that
                        // frame before its JSON request frame is read.
                        ss.WriteString(pipeName);
                        value = JsonConvert.DeserializeObject<CrystalReportDocument.JSONCrystalReportDocument>(ss.ReadString());

                        CrystalReportDocument cr = new CrystalReportDocument(value.ReportPath, value.ConnString, value.ReportMode, value.ReportParams, value.ObjectTableName, value.ObjSQLFilter, value.ReportSelectionFormula, value.FilterReportReplacingSentence, value.KeyCollection, value.UseTLS1_2);
                        // An unmapped ReportMode falls back to PDF through getExportMode.
                        byte[] buffer = cr.ExportReportToByteArray(cr, getExportMode(value.ReportMode));


                        // An empty export counts as failure: the client gets the ERROR status
                        // frame and no byte-array frame.
                        if (buffer.Length > 0)
                        {
                            ss.WriteString("OK");
                            Utils.StreamByteArray sb = new Utils.StreamByteArray(pipeServer);
                            sb.WriteByteArray(buffer);
                        }
                        else
                        {
                            ss.WriteString("ERROR");
                           
                        }
                       
                       
                    }
                    catch (Exception ex)
                    {
                        // Reports the error to the client if possible; a broken pipe makes that
                        // write throw, which is ignored so the loop keeps serving.
                        try
                        {
                            if (ss != null)
                                ss.WriteString("ERROR: " + ex.Message);
                        }
                        catch { }
                        Console.Error.Write("Error imprimiendo documento:" + ex.Message.ToString());
                    }
                    finally
                    {
                        // The using block then disposes the server and the while loop builds a new
                        // one.
                        pipeServer.Close();
                    }



                }
            }
        }
        /// <summary>
        /// PDF and any value without its own case map to PortableDocFormat.
        /// </summary>
        public static  CrystalDecisions.Shared.ExportFormatType getExportMode(eReportModes mode)
        {
            switch (mode)
            {
                case eReportModes.CRYSTAL:
                    return CrystalDecisions.Shared.ExportFormatType.CrystalReport;
                case eReportModes.WORD:
                    return CrystalDecisions.Shared.ExportFormatType.WordForWindows;
                case eReportModes.EXCEL:
                    return CrystalDecisions.Shared.ExportFormatType.Excel;
                case eReportModes.EXCELR:
                    return CrystalDecisions.Shared.ExportFormatType.ExcelRecord;
                case eReportModes.EXCELW:
                    return CrystalDecisions.Shared.ExportFormatType.ExcelWorkbook;
                default:
                    return CrystalDecisions.Shared.ExportFormatType.PortableDocFormat;
            }
            
            
        }
    }
}
