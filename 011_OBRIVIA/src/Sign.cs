/*
 * Connects application entities to an external signing service over REST. The configuration
 * methods keep the confJalsaliaSign and confJalsaliaSignReports tables consistent. The send
 * methods render a report, or read a stored file, as Base64 and post it with signer data, and
 * JalsaliaGetSign polls pending signatures and stores the returned PDFs. Every send path, whether
 * report, document or ERP file, ends in JalsaliaSendSign, optionally under impersonation, and
 * reports its outcome through the shared ProcessHelper's Success, LastException and JSCode. Each
 * REST call first gets a bearer token from Token.getAdminToken, using account settings read from
 * the confJalsaliaSign row. SqlValue and JsonText escape values that are spliced into SQL text and
 * hand-built JSON.
 */
using OBRIVIA.Exceptions;
using OBRIVIA.Utilities.General;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Data;
using System.IO;
using System.Net;
using static OBRIVIA.UI.DocumentManager;
using static OBRIVIA.Models.ui.DocumentManagerControllerModel;

namespace OBRIVIA
{
    /// <summary>
    /// Only static members and no fields, so each method takes its state from the entity passed in,
    /// the ProcessHelper and fresh database reads.
    /// </summary>
    public class Sign
    {

        #region  InsertJalsaliaSignSetting
        /// <summary>
        /// Creates the new Jalsalia Sign setting to config table
        /// </summary>
        /// <param name="Entity">Instance of the EntityObject with the ObjectName = confJalsaliaSign object</param>
        /// <param name="Ret">Process Helper</param>
        /// <returns></returns>
        public static bool InsertJalsaliaSignSetting(Objects.EntityObject Entity, Processing.ProcessManager.ProcessHelper Ret)
        {
            // Any exception thrown below, including from the count queries or the insert pipeline,
            // is caught at the end and becomes Success = false, with the exception kept on Ret.
            try
            {
                // The permission check sets a warning on LastException and returns false without
                // touching Ret.Success, so Success keeps whatever value the caller's helper
                // already held.
                if (!Entity.CanInsert)
                {
                    Ret.LastException = new LocalizedException($$"""You don't have the insert permission over Entity""", LocalizedException.SeverityTypes.Warning);
                    return false;
                }

                // Counts existing rows that have the same key. SqlValue doubles single quotes, so
                // a key such as O'Neil is written as O''Neil inside the literal. If Entity["key"]
                // is null, ToString throws and the catch below reports a failure.
                if (Convert.ToInt64(Entity.DataManager.GetValue($$"""SELECT count(*) from confJalsaliaSign where key = '""" + SqlValue(Entity[$$"""key"""].ToString()) + $$"""'""")) > 0)
                {
                    // A duplicate key is not reported as a failure. The method puts a window.open
                    // script on JSCode for the client to run, sets Success to true and returns
                    // before inserting anything.
                    Ret.JSCode = $$"""window.open('""" + (new Localization.Translator()).Translate($$"""info""", Localization.eTranslation_Areas.Enums) + $$"""','Documento no disponible','Ya existe un conjunto de configuración para la entidad""" + Entity[$$"""key"""].ToString() + $$"""')""";
                    Ret.Success = true;
                    return Ret.Success;
                }

                // Inserts through the entity's standard pipeline on the "Default" connection. When
                // that returns false, the entity's own LastException is copied to Ret so the
                // caller sees the real cause.
                if (Entity.InsertProcess(Entity.TableName, Objects.Settings.ObjectSettings.eUpdateType.Standard, $$"""Default"""))
                {

                    // COUNT(*) is converted to bool, so 0 becomes false and any positive count
                    // becomes true. The block runs only when no signStatus property mapping exists
                    // yet for confJalsaliaSign.
                    if (!Convert.ToBoolean(Entity.DataManager.GetValue($$"""SELECT COUNT(*) FROM confMapObjectProperty where property = 'signStatus' and objectName='confJalsaliaSign'""")))
                    {
                        // Loads the confProcessRoot object for confJalsaliaSign with the caller's
                        // ConfToken, sets hidden to 1 and saves straight away with Update(true).
                        Objects.EntityObject objConfCustomProp = new Objects.EntityObject($$"""confProcessRoot""", $$"""confJalsaliaSign""", Ret.ConfToken);
                        objConfCustomProp[$$"""hidden"""] = 1; objConfCustomProp.Update(true);
                    }

                    // Same check for the signId mapping. Here the hidden flag is set on the
                    // confProcessRoot object for confJalsaliaSignReports, not for
                    // confJalsaliaSign.
                    if (!Convert.ToBoolean(Entity.DataManager.GetValue($$"""SELECT COUNT(*) FROM confMapObjectProperty where property = 'signId' and objectName='confJalsaliaSign'""")))
                    {
                        Objects.EntityObject objConfCustomProp = new Objects.EntityObject($$"""confProcessRoot""", $$"""confJalsaliaSignReports""", Ret.ConfToken);
                        objConfCustomProp[$$"""hidden"""] = 1; objConfCustomProp.Update(true);
                    }

                    // Success is reported only after the insert and both optional hidden-flag
                    // updates have finished without throwing.
                    Ret.Success = true;
                    return true;
                }
                else
                {
                    // The insert pipeline reported failure without throwing, so its stored
                    // exception is passed through to Ret.
                    Ret.Success = false;
                    Ret.LastException = Entity.LastException;
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                Ret.Success = false; Ret.LastException = ex;
                return false;
            }
        }
        #endregion

        #region  UpdateJalsaliaSignSetting
        /// <summary>
        /// Change the settings Jalsalia Sign from config table.
        /// </summary>
        /// <param name="Entity">Instance of the EntityObject with the ObjectName = confJalsaliaSign object</param>
        /// <param name="Ret">Process Helper</param>
        /// <returns></returns>
        public static bool UpdateJalsaliaSignSetting(Objects.EntityObject Entity, Processing.ProcessManager.ProcessHelper Ret)
        {
            try
            {
                // Same permission rule as on insert, but for update: it returns false with a
                // warning and leaves Ret.Success unchanged.
                if (!Entity.CanUpdate)
                {
                    Ret.LastException = new LocalizedException($$"""You don't have the update permission over Entity""", LocalizedException.SeverityTypes.Warning);
                    return false;
                }

                // GetChanges returns a table holding only the modified rows, and the code reads
                // its first row. With no pending changes GetChanges returns null, the Rows access
                // throws, and the catch below turns that into a failure.
                DataTable dtChanged = Entity.GetData.Tables[0].GetChanges();
                // The Original and Current versions of the key are compared so that the duplicate
                // lookup runs only on a rename. An unchanged key would otherwise always find its
                // own row and be rejected.
                String BeforeUpdate = dtChanged.Rows[0][$$"""key""", DataRowVersion.Original].ToString();
                String AfterUpdate = dtChanged.Rows[0][$$"""key""", DataRowVersion.Current].ToString();

                if (AfterUpdate != BeforeUpdate)
                {
                    // Same duplicate rule as on insert. If another row already has the new key,
                    // JSCode gets the notice, Success becomes true and the update is skipped.
                    if (Convert.ToInt64(Entity.DataManager.GetValue($$"""SELECT count(*) from confJalsaliaSign where key = '""" + SqlValue(AfterUpdate) + $$"""'""")) > 0)
                    {
                        Ret.JSCode = $$"""window.open('""" + (new Localization.Translator()).Translate($$"""info""", Localization.eTranslation_Areas.Enums) + $$"""','Documento no disponible','Ya existe un conjunto de configuración para la entidad""" + AfterUpdate + $$"""')""";
                        Ret.Success = true;
                        return Ret.Success;
                    }
                }


                // Saves through the entity's standard update pipeline on the "Default" connection.
                // On failure the entity's LastException is copied to Ret.
                if (Entity.UpdateProcess(Objects.Settings.ObjectSettings.eUpdateType.Standard, $$"""Default"""))
                {

                    Ret.Success = true;
                    return true;
                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = Entity.LastException;
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                Ret.Success = false; Ret.LastException = ex;
                return false;
            }
        }
        #endregion

        #region  DeleteJalsaliaSignReportConfig
        /// <summary>
        /// Deletes a confJalsaliaSignReports row only if no sys record still points at it. What
        /// counts as "in use" depends on signaturesType. Types other than Report and ReportCategory
        /// skip the usage check and go straight to the delete.
        /// </summary>
        public static bool DeleteJalsaliaSignReportConfig(Objects.EntityObject Entity, Processing.ProcessManager.ProcessHelper Ret)
        {
            try
            {
                // Checks CanDelete. As in the other methods, the denied path returns false and
                // leaves Ret.Success unchanged.
                if (!Entity.CanDelete)
                {
                    Ret.LastException = new LocalizedException($$"""You don't have the insert permission over Entity""", LocalizedException.SeverityTypes.Warning);
                    return false;
                }

                // For Report configurations, usage means a sysJalsaliaSignReports row joined to a
                // configuration with the same entity, signature type and report name.
                if (Entity[$$"""signaturesType"""].ToString() == $$"""Report""")
                {
                    // Without a FormProcess value, the match ignores the form process. With one,
                    // the query below also filters on confJalsaliaSignReports.formProcess.
                    if (Entity[$$"""FormProcess"""].ToString().IsBlank())
                    {
                        if (Convert.ToInt64(Entity.DataManager.GetValue(string.Format($$"""SELECT count(*) from sysJalsaliaSignReports INNER JOIN confJalsaliaSignReports on sysJalsaliaSignReports.confJalsaliaSignReport = confJalsaliaSignReports.Id where entity = '{0}' AND signaturesType = '{1}' AND reportName = '{2}'""", SqlValue(Entity[$$"""entity"""].ToString()), SqlValue(Entity[$$"""signaturesType"""].ToString()), SqlValue(Entity[$$"""reportName"""].ToString())))) > 0)
                        {
                            // Returning false here blocks the delete. The warning is left on
                            // LastException for the caller to show.
                            Ret.LastException = new LocalizedException($$"""No se puede eliminar una configuración de informe que esté asignada a un informe.""", LocalizedException.SeverityTypes.Warning);
                            return false;
                        }
                    }
                    else
                    {
                        // Adds a LEFT OUTER JOIN to sysJalsaliaSign by entity and form process.
                        // Every matching report row is kept whether or not a sysJalsaliaSign row
                        // exists, so the result is still decided by report rows. The test only
                        // needs a count above zero, so rows repeated by the join do not change the
                        // outcome.
                        if (Convert.ToInt64(Entity.DataManager.GetValue(string.Format($$"""SELECT count(*) from   (sysJalsaliaSignReports INNER JOIN confJalsaliaSignReports on sysJalsaliaSignReports.confJalsaliaSignReport = confJalsaliaSignReports.Id) LEFT OUTER JOIN sysJalsaliaSign ON sysJalsaliaSignReports.entity = sysJalsaliaSign.gEntity AND confJalsaliaSignReports.formProcess = sysJalsaliaSign.gFormProcess WHERE confJalsaliaSignReports.entity = '{0}' AND confJalsaliaSignReports.formProcess = '{1}' AND confJalsaliaSignReports.signaturesType = '{2}' AND confJalsaliaSignReports.reportName = '{3}'""", SqlValue(Entity[$$"""entity"""].ToString()), SqlValue(Entity[$$"""formProcess"""].ToString()), SqlValue(Entity[$$"""signaturesType"""].ToString()), SqlValue(Entity[$$"""reportName"""].ToString())))) > 0)
                        {
                            Ret.LastException = new LocalizedException($$"""No se puede eliminar una configuración de informe que esté asignada a un informe.""", LocalizedException.SeverityTypes.Warning);
                            return false;
                        }
                    }
                }
                else if (Entity[$$"""signaturesType"""].ToString() == $$"""ReportCategory""")
                {
                    // For ReportCategory configurations, usage is checked through
                    // sysJalsaliaSignReportCategories joined to the configuration by its Id.
                    // String.Format fills the placeholders from the escaped form values.
                    if (Convert.ToInt64(Entity.DataManager.GetValue(string.Format($$"""SELECT count(*) from sysJalsaliaSignReportCategories INNER JOIN confJalsaliaSignReports on sysJalsaliaSignReportCategories.confJalsaliaSignReport = confJalsaliaSignReports.Id where entity = '{0}' AND signaturesType = '{2}' AND reportCategory = '{3}'""", SqlValue(Entity[$$"""entity"""].ToString()), SqlValue(Entity[$$"""signId"""].ToString()), SqlValue(Entity[$$"""signaturesType"""].ToString()), SqlValue(Entity[$$"""reportCategory"""].ToString())))) > 0)
                    {
                        Ret.LastException = new LocalizedException($$"""No se puede eliminar una configuración de informe que esté asignada a un informe.""", LocalizedException.SeverityTypes.Warning);
                        return false;
                    }
                }

                // Deletes through the standard pipeline. The caches are cleared only after a
                // successful delete, so values cached before the delete are not served afterwards.
                if (Entity.DeleteProcess(Entity.TableName, Objects.Settings.ObjectSettings.eUpdateType.Standard, $$"""Default"""))
                {
                    Caching.MyCache.Clear();
                    Caching.MySession.Clear();
                    Ret.Success = true;
                    return true;
                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = Entity.LastException;
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                Ret.Success = false; Ret.LastException = ex;
                return false;
            }

        }
        #endregion

        #region  JalsaliaSendSignReport
        /// <summary>
        /// Public entry for sending a rendered report to be signed. Only the first signer's name
        /// and mail are positional. The other four signer slots, phone, subject, body and device
        /// default to null, and JsonText later writes each null as an empty JSON string.
        /// </summary>
        public static bool JalsaliaSendSignReport(Objects.EntityObject Entity, String Type, String ReportName, String Company, String SignerName, String SignerMail, ref Processing.ProcessManager.ProcessHelper Ret, String SignerPhone = null, String Subject = null, String Body = null, String DeviceName = null, String SignerName2 = null, String SignerMail2 = null, String SignerPhone2 = null, String SignerName3 = null, String SignerMail3 = null, String SignerPhone3 = null, String SignerName4 = null, String SignerMail4 = null, String SignerPhone4 = null, String SignerName5 = null, String SignerMail5 = null, String SignerPhone5 = null)
        {

            // Created before the try block so that the anonymous delegate below can close over it.
            Security.Impersonate oImpersonat = new Security.Impersonate();
            // An anonymous delegate cannot capture a ref parameter, so the helper reference is
            // copied into a local. Both names point to the same ProcessHelper object, so field
            // changes made through oRet are visible through Ret.
            Processing.ProcessManager.ProcessHelper oRet = Ret;

            try
            {
                // Impersonation is used only when the signImpersonateUser setting exists and
                // equals "true" ignoring case. For example, "True" turns it on and "yes" does not.
                if (Config.AppSettings.Contains($$"""signImpersonateUser""") && Config.AppSettings[$$"""signImpersonateUser"""].Value.ToLower() == $$"""true""")
                {
                    // The value returned by startImpersonation is cast to bool, so the delegate's
                    // result from SendSignReport becomes Ret.Success.
                    Ret.Success = (bool)oImpersonat.startImpersonation(delegate ()
                    {
                        return SendSignReport(Entity, Type, ReportName, Company, SignerName, SignerMail, oRet, SignerPhone, Subject, Body, DeviceName, SignerName2, SignerMail2, SignerPhone2, SignerName3, SignerMail3, SignerPhone3, SignerName4, SignerMail4, SignerPhone4, SignerName5, SignerMail5, SignerPhone5);
                    });
                }
                else
                {
                    Ret.Success = SendSignReport(Entity, Type, ReportName, Company, SignerName, SignerMail, oRet, SignerPhone, Subject, Body, DeviceName, SignerName2, SignerMail2, SignerPhone2, SignerName3, SignerMail3, SignerPhone3, SignerName4, SignerMail4, SignerPhone4, SignerName5, SignerMail5, SignerPhone5);
                }
                // Success is read back after the call because SendSignReport may also have set it
                // through the shared helper.
                return Ret.Success;
            }
            catch (System.Exception ex)
            {
                // Errors that SendSignReport rethrows from Ret.LastException end up here and are
                // stored again on the same helper.
                Ret.Success = false;
                Ret.LastException = ex;
                return Ret.Success;
            }
        }

        /// <summary>
        /// Renders ReportName as a PDF, Base64-encodes it, reads the report's description from
        /// confJalsaliaSign, and selects the confJalsaliaSignReports rows for this entity whose
        /// signId equals the report name. These become the signer layout passed to
        /// JalsaliaSendSign.
        /// </summary>
        private static bool SendSignReport(Objects.EntityObject Entity, String Type, String ReportName, String Company, String SignerName, String SignerMail, Processing.ProcessManager.ProcessHelper Ret, String SignerPhone = null, String Subject = null, String Body = null, String DeviceName = null, String SignerName2 = null, String SignerMail2 = null, String SignerPhone2 = null, String SignerName3 = null, String SignerMail3 = null, String SignerPhone3 = null, String SignerName4 = null, String SignerMail4 = null, String SignerPhone4 = null, String SignerName5 = null, String SignerMail5 = null, String SignerPhone5 = null)
        {
            // The report is rendered in PDF mode on the "Default" connection, and the resulting
            // stream is read from its current position to the end.
            string Base64 = ConvertToBase64(Entity.GetCrystalReportDocumentStream(ReportName, $$"""Default""", priveNix.ReportMode.eReportModes.PDF));
            // This confJalsaliaSign row is keyed by the report name and supplies only the
            // description. JalsaliaSendSign later loads another row, keyed by the entity name, for
            // host and credentials.
            Objects.EntityObject oEntConfJalsaliaSign = new Objects.EntityObject($$"""confJalsaliaSign""", $$"""key = '""" + SqlValue(ReportName) + $$"""'""", Ret.ConfToken);
            Objects.EntityCollection colConfJalsaliaSignReports = new Objects.EntityCollection($$"""confJalsaliaSignReports""", $$"""entity = '""" + SqlValue(Entity.Name) + $$"""' AND signId = '""" + SqlValue(ReportName) + $$"""'""", Ret.ConfToken);
            // Ret is a by-value parameter here, so ref passes this method's local parameter.
            // JalsaliaSendSign only sets fields on it, so the caller's object still receives the
            // results.
            JalsaliaSendSign(Entity, Type, ReportName, Company, SignerName, SignerMail, Base64, oEntConfJalsaliaSign[$$"""descrip"""].ToString(), colConfJalsaliaSignReports, ref Ret, SignerPhone, Subject, Body, DeviceName, SignerName2, SignerMail2, SignerPhone2, SignerName3, SignerMail3, SignerPhone3, SignerName4, SignerMail4, SignerPhone4, SignerName5, SignerMail5, SignerPhone5);
            // JalsaliaSendSign catches its own errors and stores them. Rethrowing here hands them
            // to the public wrapper's catch, which sets Success to false.
            if (Ret.LastException != null)
            {
                throw Ret.LastException;
            }

            return Ret.Success;
        }
        #endregion

        #region  JalsaliaSendSignDocument
        /// <summary>
        /// Public entry for sending a stored document, identified by its GUID in sysDocuments, to
        /// be signed. Impersonation and error handling follow the same pattern as the report entry.
        /// </summary>
        public static bool JalsaliaSendSignDocument(Objects.EntityObject Entity, String Type, String DocGuid, String Company, String SignerName, String SignerMail, ref Processing.ProcessManager.ProcessHelper Ret, String SignerPhone = null, String Subject = null, String Body = null, String DeviceName = null, String SignerName2 = null, String SignerMail2 = null, String SignerPhone2 = null, String SignerName3 = null, String SignerMail3 = null, String SignerPhone3 = null, String SignerName4 = null, String SignerMail4 = null, String SignerPhone4 = null, String SignerName5 = null, String SignerMail5 = null, String SignerPhone5 = null)
        {

            Security.Impersonate oImpersonat = new Security.Impersonate();
            Processing.ProcessManager.ProcessHelper oRet = Ret;

            try
            {

                if (Config.AppSettings.Contains($$"""signImpersonateUser""") && Config.AppSettings[$$"""signImpersonateUser"""].Value.ToLower() == $$"""true""")
                {
                    Ret.Success = (bool)oImpersonat.startImpersonation(delegate ()
                    {
                        // ref oRet is allowed inside the delegate because oRet is a local, not a
                        // ref parameter.
                        return SendSignDocument(Entity, Type, DocGuid, Company, SignerName, SignerMail, ref oRet, SignerPhone, Subject, Body, DeviceName, SignerName2, SignerMail2, SignerPhone2, SignerName3, SignerMail3, SignerPhone3, SignerName4, SignerMail4, SignerPhone4, SignerName5, SignerMail5, SignerPhone5);
                    });
                }
                else
                {
                    Ret.Success = SendSignDocument(Entity, Type, DocGuid, Company, SignerName, SignerMail, ref oRet, SignerPhone, Subject, Body, DeviceName, SignerName2, SignerMail2, SignerPhone2, SignerName3, SignerMail3, SignerPhone3, SignerName4, SignerMail4, SignerPhone4, SignerName5, SignerMail5, SignerPhone5);
                }
                return Ret.Success;
            }
            catch (System.Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return Ret.Success;
            }
        }

        /// <summary>
        /// Loads the document and its attribute row by GUID, reads the stored file into Base64, and
        /// picks the signer configuration. The file name is used as the signature description.
        /// </summary>
        private static bool SendSignDocument(Objects.EntityObject Entity, String Type, String DocGuid, String Company, String SignerName, String SignerMail, ref Processing.ProcessManager.ProcessHelper Ret, String SignerPhone = null, String Subject = null, String Body = null, String DeviceName = null, String SignerName2 = null, String SignerMail2 = null, String SignerPhone2 = null, String SignerName3 = null, String SignerMail3 = null, String SignerPhone3 = null, String SignerName4 = null, String SignerMail4 = null, String SignerPhone4 = null, String SignerName5 = null, String SignerMail5 = null, String SignerPhone5 = null)
        {

            // A separate connection is used for the configuration lookup and is closed in the
            // finally block, even when an exception passes through to the wrapper.
            Data.DataManager oDM = new Data.DataManager($$"""Default""");

            try
            {
                // The sysDocuments and sysDocumentsAttr rows are both loaded by the same escaped
                // GUID. The first supplies gDocument and fileName, the second supplies filePath.
                Objects.EntityObject eDocument = new Objects.EntityObject($$"""sysDocuments""", $$"""gDocument = '""" + SqlValue(DocGuid) + $$"""'""", Ret.ConfToken);
                Objects.EntityObject eDocumentAttr = new Objects.EntityObject($$"""sysDocumentsAttr""", $$"""gDocument = '""" + SqlValue(DocGuid) + $$"""'""", Ret.ConfToken);

                string docAttrFile;
                // filePath is resolved through the ConfToken's MapDocumentPath before opening. The
                // using block closes the file once ConvertToBase64 has read all of it.
                using (FileStream ms = File.OpenRead(Ret.ConfToken.MapDocumentPath(eDocumentAttr[$$"""filePath"""].ToString())))
                {
                    docAttrFile = ConvertToBase64(ms);
                }


                Objects.EntityCollection colConfJalsaliaSignReports = null;
                // Chooses the signer configuration. If no sysJalsaliaSignReports row links this
                // document to one of the entity's configurations, every configuration of type
                // 'Documents' for the entity is used. Otherwise the one already linked is used.
                if (Convert.ToInt32(oDM.GetValue($$"""SELECT COUNT(*) FROM confJalsaliaSignReports INNER JOIN sysJalsaliaSignReports ON confJalsaliaSignReports.id = sysJalsaliaSignReports.confJalsaliaSignReport   where confJalsaliaSignReports.entity= '""" + SqlValue(Entity.Name) + $$"""'""" + $$""" AND sysJalsaliaSignReports.gDocument = '""" + SqlValue(eDocument[$$"""gDocument"""].ToString()) + $$"""'""")) == 0)
                {
                    colConfJalsaliaSignReports = new Objects.EntityCollection($$"""confJalsaliaSignReports""", $$"""entity = '""" + SqlValue(Entity.Name) + $$"""' AND signaturesType = 'Documents'""", Ret.ConfToken);
                }
                else
                {
                    // The '=' comparison needs the subquery to return a single value, so a
                    // document is expected to be linked to one configuration.
                    colConfJalsaliaSignReports = new Objects.EntityCollection($$"""confJalsaliaSignReports""", $$"""entity = '""" + SqlValue(Entity.Name) + $$"""'""" + $$""" AND id = (SELECT confJalsaliaSignReport FROM sysJalsaliaSignReports WHERE sysJalsaliaSignReports.gDocument = '""" + SqlValue(eDocument[$$"""gDocument"""].ToString()) + $$"""' )""", Ret.ConfToken);
                }

                // The document's fileName becomes Descrip, which JalsaliaSendSign sends as the
                // signature name.
                JalsaliaSendSign(Entity, Type, DocGuid, Company, SignerName, SignerMail, docAttrFile, eDocument[$$"""fileName"""].ToString(), colConfJalsaliaSignReports, ref Ret, SignerPhone, Subject, Body, DeviceName, SignerName2, SignerMail2, SignerPhone2, SignerName3, SignerMail3, SignerPhone3, SignerName4, SignerMail4, SignerPhone4, SignerName5, SignerMail5, SignerPhone5);
                if (Ret.LastException != null)
                {
                    // Hands any failure recorded by JalsaliaSendSign to the wrapper's catch block.
                    throw Ret.LastException;
                }

                return Ret.Success;
            }
            finally
            {
                oDM.Close();
            }
        }
        #endregion

        #region  JalsaliaSendSignDocumentERP
        /// <summary>
        /// Public entry for files listed in the sysDOCItems ERP view, identified by a document code
        /// instead of a GUID. The wrapper works the same way as the other two send entries.
        /// </summary>
        public static bool JalsaliaSendSignDocumentERP(Objects.EntityObject Entity, String Type, String DocId, String Company, String SignerName, String SignerMail, ref Processing.ProcessManager.ProcessHelper Ret, String SignerPhone = null, String Subject = null, String Body = null, String DeviceName = null, String SignerName2 = null, String SignerMail2 = null, String SignerPhone2 = null, String SignerName3 = null, String SignerMail3 = null, String SignerPhone3 = null, String SignerName4 = null, String SignerMail4 = null, String SignerPhone4 = null, String SignerName5 = null, String SignerMail5 = null, String SignerPhone5 = null)
        {

            Security.Impersonate oImpersonat = new Security.Impersonate();
            Processing.ProcessManager.ProcessHelper oRet = Ret;

            try
            {
                if (Config.AppSettings.Contains($$"""signImpersonateUser""") && Config.AppSettings[$$"""signImpersonateUser"""].Value.ToLower() == $$"""true""")
                {
                    Ret.Success = (bool)oImpersonat.startImpersonation(delegate ()
                    {
                        return SendSignDocumentERP(Entity, Type, DocId, Company, SignerName, SignerMail, ref oRet, SignerPhone, Subject, Body, DeviceName, SignerName2, SignerMail2, SignerPhone2, SignerName3, SignerMail3, SignerPhone3, SignerName4, SignerMail4, SignerPhone4, SignerName5, SignerMail5, SignerPhone5);
                    });
                }
                else
                {
                    Ret.Success = SendSignDocumentERP(Entity, Type, DocId, Company, SignerName, SignerMail, ref oRet, SignerPhone, Subject, Body, DeviceName, SignerName2, SignerMail2, SignerPhone2, SignerName3, SignerMail3, SignerPhone3, SignerName4, SignerMail4, SignerPhone4, SignerName5, SignerMail5, SignerPhone5);
                }
                return Ret.Success;
            }
            catch (System.Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return Ret.Success;
            }
        }

        /// <summary>
        /// Finds the entity's confProcess row to learn which property holds its identifier, then
        /// uses that identifier to find the ERP file. The rest of the path matches
        /// SendSignDocument, except that the file path is used as stored and idDocumento drives the
        /// configuration lookup.
        /// </summary>
        private static bool SendSignDocumentERP(Objects.EntityObject Entity, String Type, String DocId, String Company, String SignerName, String SignerMail, ref Processing.ProcessManager.ProcessHelper Ret, String SignerPhone = null, String Subject = null, String Body = null, String DeviceName = null, String SignerName2 = null, String SignerMail2 = null, String SignerPhone2 = null, String SignerName3 = null, String SignerMail3 = null, String SignerPhone3 = null, String SignerName4 = null, String SignerMail4 = null, String SignerPhone4 = null, String SignerName5 = null, String SignerMail5 = null, String SignerPhone5 = null)
        {

            Data.DataManager oDM = new Data.DataManager($$"""Default""");
            try
            {

                // The confProcess row's EntityIdent names the entity property whose value is
                // matched against the cross column below.
                Objects.EntityObject objConfPToJalsaliaSignDoc = new Objects.EntityObject($$"""confProcess""", $$"""gEntity = '""" + SqlValue(Entity.Name) + $$"""'""", Ret.ConfToken);
                // Filters sysDOCItems by document code, entity and that identifier value, and
                // reads up to 5000 rows of the sysDocumentsFiles view. Only the first row is used.
                // An empty view throws on Rows[0], and the exception reaches the wrapper's catch.
                DataTable dtOrderReq = (new Objects.EntityObject($$"""sysDOCItems""", $$"""code = '""" + SqlValue(DocId) + $$"""' AND gEntity = '""" + SqlValue(objConfPToJalsaliaSignDoc[$$"""gEntity"""].ToString()) + $$"""' AND cross = '""" + SqlValue(Entity[objConfPToJalsaliaSignDoc[$$"""EntityIdent"""].ToString()].ToString()) + $$"""'""", Ret.ConfToken)).GetDataView($$"""sysDocumentsFiles""", 0, 5000, "", "", "");


                string docAttrFile;
                // rutaFichero is opened as given, without MapDocumentPath. The using block closes
                // the file after encoding.
                using (FileStream ms = File.OpenRead(dtOrderReq.Rows[0][$$"""rutaFichero"""].ToString()))
                {
                    docAttrFile = ConvertToBase64(ms);
                }



                Objects.EntityCollection colConfJalsaliaSignReports = null;
                // Same choice as for stored documents, keyed on idDocumento: no existing link
                // means all 'Documents' configurations for the entity, and an existing link means
                // the linked configuration only.
                if (Convert.ToInt32(oDM.GetValue($$"""SELECT COUNT(*) FROM confJalsaliaSignReports INNER JOIN sysJalsaliaSignReports ON confJalsaliaSignReports.id = sysJalsaliaSignReports.confJalsaliaSignReport   where confJalsaliaSignReports.entity= '""" + SqlValue(Entity.Name) + $$"""'""" + $$""" AND sysJalsaliaSignReports.idDocumento = '""" + SqlValue(dtOrderReq.Rows[0][$$"""idDocumento"""].ToString()) + $$"""'""")) == 0)
                {
                    colConfJalsaliaSignReports = new Objects.EntityCollection($$"""confJalsaliaSignReports""", $$"""entity = '""" + SqlValue(Entity.Name) + $$"""' AND signaturesType = 'Documents'""", Ret.ConfToken);
                }
                else
                {
                    colConfJalsaliaSignReports = new Objects.EntityCollection($$"""confJalsaliaSignReports""", $$"""entity = '""" + SqlValue(Entity.Name) + $$"""'""" + $$""" AND id = (SELECT confJalsaliaSignReport FROM sysJalsaliaSignReports WHERE sysJalsaliaSignReports.idDocumento = '""" + SqlValue(dtOrderReq.Rows[0][$$"""idDocumento"""].ToString()) + $$"""' )""", Ret.ConfToken);
                }

                // idDocumento is passed as Descrip. Unlike the other two private senders, this
                // method does not rethrow LastException, so a failure reaches the wrapper only as
                // Ret.Success being false.
                JalsaliaSendSign(Entity, Type, DocId, Company, SignerName, SignerMail, docAttrFile, dtOrderReq.Rows[0][$$"""idDocumento"""].ToString(), colConfJalsaliaSignReports, ref Ret, SignerPhone, Subject, Body, DeviceName, SignerName2, SignerMail2, SignerPhone2, SignerName3, SignerMail3, SignerPhone3, SignerName4, SignerMail4, SignerPhone4, SignerName5, SignerMail5, SignerPhone5);

                return Ret.Success;
            }
            finally
            {
                oDM.Close();
            }
        }
        #endregion

        #region  JalsaliaSendSign

        /// <summary>
        /// Create a new syAbhsign row and send to Jalsalia Sign
        /// </summary>
        /// <param name="Entity">Instance of the EntityObject with the ObjectName = sysJalsaliaSign object</param>
        /// <param name="Type">Type of the EntityObject associated with the form</param>
        /// <param name="Name">Name of the Document report, table or category</param>
        /// <param name="Company">Customer company</param>
        /// <param name="SignerName">Name of the signer1</param>
        /// <param name="SignerMail">E-mail de de signer1</param>
        /// <param name="Base64">Base64 file or report</param>
        /// <param name="Descrip">Description of the Document referenced</param>
        /// <param name="confJalsaliaSignReports">Configuration of the Document referenced</param>
        /// <param name="Ret">Process Helper</param>
        /// <param name="SignerPhone">Phone for SMS from signer1</param>
        /// <param name="Subject">Mail Subject</param>
        /// <param name="Body">Mail</param>
        /// <param name="DeviceName">Sms Device Name</param>
        /// <param name="SignerName2">Name of the signer2</param>
        /// <param name="SignerMail2">E-mail de de signer2</param>
        /// <param name="SignerPhone2">Phone for SMS from signer2</param>
        /// <param name="SignerName3">Name of the signer3</param>
        /// <param name="SignerMail3">E-mail de de signer3</param>
        /// <param name="SignerPhone3">Phone for SMS from signer3</param>
        /// <param name="SignerName4">Name of the signer4</param>
        /// <param name="SignerMail4">E-mail de de signer4</param>
        /// <param name="SignerPhone4">Phone for SMS from signer4</param>
        /// <param name="SignerName5">Name of the signer5</param>
        /// <param name="SignerMail5">E-mail de de signer5</param>
        /// <param name="SignerPhone5">Phone for SMS from signer5</param>
        /// <returns></returns>
        public static bool JalsaliaSendSign(Objects.EntityObject Entity, String Type, String Name, String Company, String SignerName, String SignerMail, String Base64, String Descrip, Objects.EntityCollection confJalsaliaSignReports, ref Processing.ProcessManager.ProcessHelper Ret, String SignerPhone = null, String Subject = null, String Body = null, String DeviceName = null, String SignerName2 = null, String SignerMail2 = null, String SignerPhone2 = null, String SignerName3 = null, String SignerMail3 = null, String SignerPhone3 = null, String SignerName4 = null, String SignerMail4 = null, String SignerPhone4 = null, String SignerName5 = null, String SignerMail5 = null, String SignerPhone5 = null)
        {

            // Posts one signature request and records it locally. It builds the signers array from
            // the configuration rows, posts the payload with a bearer token, and on HTTP 200
            // stores the returned identifiers through spJalsaliaSignReports. Errors never escape:
            // they become Success = false with LastException set.
            Data.DataManager oDM = new Data.DataManager($$"""Default""");
            Localization.Translator oTranslator = new Localization.Translator();

            try
            {

                // This configuration row is keyed by the entity name and supplies the host,
                // account code, admin user and password, user server and, later, keyIdent.
                Objects.EntityObject oEntConfJalsaliaSign = new Objects.EntityObject($$"""confJalsaliaSign""", $$"""key = '""" + SqlValue(Entity.Name) + $$"""'""", Ret.ConfToken);
                string hostValue = oEntConfJalsaliaSign[$$"""signHost"""].ToString();
                // apiSignPass comes from application settings and is shared by every account. Only
                // the account-specific values come from the table.
                string apiSignPass = Config.AppSettings[$$"""apiSignPass"""].Value;
                string adminCode = oEntConfJalsaliaSign[$$"""accountAdmin"""].ToString();
                string apiParams = "";

                // Builds one JSON signer object per configuration row. The row's signer column,
                // Signer1 to Signer5, chooses which set of name, phone and mail arguments fills
                // that object.
                foreach (Objects.EntityObject confJalsaliaSign in confJalsaliaSignReports)
                {
                    // Adds a comma before every object after the first, so two rows produce
                    // "{...},{...}" inside the brackets.
                    if (!apiParams.IsBlank())
                        apiParams += $$""",""";

                    // When samePhoneAndDocument is true, codeSigner is sent as the literal
                    // "email". Otherwise the row's own codeSigner value is sent.
                    string strCodeSigner = Util.ConvertToBoolean(confJalsaliaSign[$$"""samePhoneAndDocument"""]) ? $$"""email""" : confJalsaliaSign[$$"""codeSigner"""].ToString();
                    string strSigner = confJalsaliaSign[$$"""signer"""].ToString();
                    if (strSigner == $$"""Signer1""")
                    {
                        // Every value passes through JsonText, so quotes and backslashes in names
                        // or mails are escaped and null becomes an empty string. Coordinates and
                        // page are sent as JSON strings, not numbers.
                        apiParams += "{\"signerName\":\"" + JsonText(SignerName) + "\",\"signerTelephone\":\"" + JsonText(SignerPhone) + "\",\"signerMail\":\"" + JsonText(SignerMail) + "\",\"codeSigner\":\"" + JsonText(strCodeSigner) + "\",\"cod1\":\"" + JsonText(confJalsaliaSign[$$"""cod1"""].ToString()) + "\",\"xPosition\":\"" + JsonText(confJalsaliaSign[$$"""xPosition"""].ToString()) + "\",\"yPosition\":\"" + JsonText(confJalsaliaSign[$$"""yPosition"""].ToString()) + "\",\"page\":\"" + JsonText(confJalsaliaSign[$$"""page"""].ToString()) + "\"}";
                    }
                    else if (strSigner == $$"""Signer2""")
                        apiParams += "{\"signerName\":\"" + JsonText(SignerName2) + "\",\"signerTelephone\":\"" + JsonText(SignerPhone2) + "\",\"signerMail\":\"" + JsonText(SignerMail2) + "\",\"codeSigner\":\"" + JsonText(strCodeSigner) + "\",\"cod1\":\"" + JsonText(confJalsaliaSign[$$"""cod1"""].ToString()) + "\",\"xPosition\":\"" + JsonText(confJalsaliaSign[$$"""xPosition"""].ToString()) + "\",\"yPosition\":\"" + JsonText(confJalsaliaSign[$$"""yPosition"""].ToString()) + "\",\"page\":\"" + JsonText(confJalsaliaSign[$$"""page"""].ToString()) + "\"}";
                    else if (strSigner == $$"""Signer3""")
                        apiParams += "{\"signerName\":\"" + JsonText(SignerName3) + "\",\"signerTelephone\":\"" + JsonText(SignerPhone3) + "\",\"signerMail\":\"" + JsonText(SignerMail3) + "\",\"codeSigner\":\"" + JsonText(strCodeSigner) + "\",\"cod1\":\"" + JsonText(confJalsaliaSign[$$"""cod1"""].ToString()) + "\",\"xPosition\":\"" + JsonText(confJalsaliaSign[$$"""xPosition"""].ToString()) + "\",\"yPosition\":\"" + JsonText(confJalsaliaSign[$$"""yPosition"""].ToString()) + "\",\"page\":\"" + JsonText(confJalsaliaSign[$$"""page"""].ToString()) + "\"}";
                    else if (strSigner == $$"""Signer4""")
                        apiParams += "{\"signerName\":\"" + JsonText(SignerName4) + "\",\"signerTelephone\":\"" + JsonText(SignerPhone4) + "\",\"signerMail\":\"" + JsonText(SignerMail4) + "\",\"codeSigner\":\"" + JsonText(strCodeSigner) + "\",\"cod1\":\"" + JsonText(confJalsaliaSign[$$"""cod1"""].ToString()) + "\",\"xPosition\":\"" + JsonText(confJalsaliaSign[$$"""xPosition"""].ToString()) + "\",\"yPosition\":\"" + JsonText(confJalsaliaSign[$$"""yPosition"""].ToString()) + "\",\"page\":\"" + JsonText(confJalsaliaSign[$$"""page"""].ToString()) + "\"}";
                    else if (strSigner == $$"""Signer5""")
                        apiParams += "{\"signerName\":\"" + JsonText(SignerName5) + "\",\"signerTelephone\":\"" + JsonText(SignerPhone5) + "\",\"signerMail\":\"" + JsonText(SignerMail5) + "\",\"codeSigner\":\"" + JsonText(strCodeSigner) + "\",\"cod1\":\"" + JsonText(confJalsaliaSign[$$"""cod1"""].ToString()) + "\",\"xPosition\":\"" + JsonText(confJalsaliaSign[$$"""xPosition"""].ToString()) + "\",\"yPosition\":\"" + JsonText(confJalsaliaSign[$$"""yPosition"""].ToString()) + "\",\"page\":\"" + JsonText(confJalsaliaSign[$$"""page"""].ToString()) + "\"}";
                }


                // Assembles the full payload. The document is always named document.pdf with an
                // application/pdf type, whatever its source. With Descrip "Invoice" and one
                // signer, the result is
                // {"nameSign":"Invoice","document":{...},"customer":"...","subject":"...","message":"...","signers":[{...}]}.
                string jsonParams = ("{\"nameSign\":\"" + JsonText(Descrip) + "\",\"document\":{\"name\":\"document.pdf\",\"mimeType\":\"application/pdf\",\"safeContent\":\"" + JsonText(Base64) + "\"}" + ",\"customer\":\"" + JsonText(Company) + "\",\"subject\":\"" + JsonText(Subject) + "\",\"message\":\"" + JsonText(Body) + "\",\"signers\":[" + apiParams + $$"""]}""");

                RestClient oClient;
                // Only Type "Device" changes the endpoint, by appending DeviceName. With
                // accountAdmin "A1" and DeviceName "D", the path ends in
                // /API/Account/A1/sendSign/D. "Report" and any other type use the path without a
                // device segment.
                if (Type == $$"""Report""")
                {
                    oClient = new RestClient(hostValue + $$"""/API/Account/""" + adminCode + $$"""/sendSign""");
                }
                else if (Type == $$"""Device""")
                {
                    oClient = new RestClient(hostValue + $$"""/API/Account/""" + adminCode + $$"""/sendSign/""" + DeviceName);
                }
                else
                    oClient = new RestClient(hostValue + $$"""/API/Account/""" + adminCode + $$"""/sendSign""");
                // A fresh admin token is requested on every send, from the shared apiSignPass and
                // the account's admin user, password and user server.
                string strAdminToken = Token.getAdminToken(apiSignPass, adminCode, oEntConfJalsaliaSign[$$"""userAdmin"""].ToString(), oEntConfJalsaliaSign[$$"""passAdmin"""].ToString(), oEntConfJalsaliaSign[$$"""serverUsers"""].ToString());
                var request = new RestRequest(Method.POST);
                request.AddHeader($$"""Authorization""", $$"""Bearer """ + strAdminToken);
                request.RequestFormat = DataFormat.Json;
                // With ParameterType.RequestBody, RestSharp sends jsonParams as the raw request
                // body, using the parameter name as the content type.
                request.AddParameter($$"""application/json""", jsonParams, ParameterType.RequestBody);
                // RestSharp's Execute does not throw on transport failures. It records them on
                // ErrorException, which is checked and thrown explicitly next.
                IRestResponse response = oClient.Execute(request);

                if (response.ErrorException != null)
                {
                    throw response.ErrorException;
                }

                //Checks if the return was success or not
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // The body is read as a flat string-to-string dictionary. A nested JSON value
                    // makes deserialization throw, and a missing key such as gSign throws
                    // KeyNotFoundException later. Both are caught below.
                    System.Collections.Generic.Dictionary<String, String> data = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<String, String>>(response.Content);

                    //If return was empty throw error
                    if (data == null)
                    {
                        throw new LocalizedException($$"""El envío no se ha realizado con éxito""", LocalizedException.SeverityTypes.Warning);
                    }

                    // Reloads the same confJalsaliaSign row to read keyIdent, the name of the
                    // entity property used as the document key.
                    Objects.EntityObject oEntConfJalsaliaSign1 = new Objects.EntityObject($$"""confJalsaliaSign""", $$"""key = '""" + SqlValue(Entity.Name) + $$"""'""", Ret.ConfToken);
                    Utilities.General.BaseCollection sqlParams = new Utilities.General.BaseCollection();
                    // The parameter names match the columns JalsaliaGetSign reads back (entity,
                    // gSign, gKeyDocument, condition, type, reportName). They let the poller
                    // reload this entity and attach the signed file to it.
                    sqlParams.Add($$"""gSign""", data[$$"""gSign"""]);
                    // Only the first configuration row is recorded, even when several signers were
                    // sent. An empty collection throws here after the remote request has already
                    // been accepted.
                    sqlParams.Add($$"""confJalsaliaSignReport""", confJalsaliaSignReports[0][$$"""id"""]);
                    sqlParams.Add($$"""type""", Type);
                    sqlParams.Add($$"""entity""", Entity.Name);
                    sqlParams.Add($$"""gKeyDocument""", Entity[oEntConfJalsaliaSign1[$$"""keyIdent"""].ToString()].ToString());
                    // Entity.Where is stored so that JalsaliaGetSign can rebuild the same entity
                    // later by name and condition.
                    sqlParams.Add($$"""condition""", Entity.Where);
                    sqlParams.Add($$"""idDocument""", data[$$"""idDocument"""]);
                    sqlParams.Add($$"""signId""", Name);
                    sqlParams.Add($$"""reportName""", confJalsaliaSignReports[0][$$"""reportName"""]);
                    sqlParams.Add($$"""signStatus""", data[$$"""signStatus"""]);

                    // ExecuteStored reports failure by returning false, so the DataManager's
                    // stored exception is thrown to the catch below.
                    if (!oDM.ExecuteStored($$"""spJalsaliaSignReports""", sqlParams))
                        throw oDM.LastException;

                }
                else//Error if it's not
                {
                    // A 401 response means the account user lacks the SendSign permission, and is
                    // raised as a warning-level LocalizedException.
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new LocalizedException($$"""Usuario de Jalsalia Sign sin permisos SendSign""", LocalizedException.SeverityTypes.Warning);
                    }
                    else
                    {
                        // Running out of credits is detected by a case-insensitive text match on
                        // the body. It is handled like the duplicate-key case: a JSCode notice,
                        // Success set to true, and nothing stored locally.
                        if (response.Content.ToLower().Contains($$"""has no credits available"""))
                        {
                            Ret.JSCode = $$"""window.open('""" + oTranslator.Translate($$"""info""", Localization.eTranslation_Areas.Enums) + $$"""','Firma no permitida','No existen creditos criptográficos disponibles para esta cuenta, contacte con su admnistrador de firma.')""";
                            Ret.Success = true;
                            return Ret.Success;
                        }
                        else
                        {
                            // Any other status is raised with the raw response body as the
                            // exception message.
                            throw new System.Exception(response.Content);
                        }
                    }
                }

                // Reached only after HTTP 200 and a successful stored procedure call.
                Ret.Success = true;
                return Ret.Success;
            }
            catch (System.Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return Ret.Success;
            }
            finally
            {
                // The connection is closed on every path, including the early return for missing
                // credits.
                oDM.Close();
            }


        }
        #endregion

        #region  JalsaliaGetSign

        /// <summary>
        /// Creates new documents or report attachments.
        /// </summary>
        /// <param name="Entity">Instance of the EntityObject with the ObjectName = sysJalsaliaSign object</param>
        /// <param name="Ret">Process Helper</param>
        /// <returns></returns>
        public static bool JalsaliaGetSign(Objects.EntityObject Entity, ref Processing.ProcessManager.ProcessHelper Ret)
        {
            // Polls every pending signature returned by spJalsaliaGetSigns. For each finished one,
            // it saves two PDFs on the owning record, updates the local status, and runs the
            // configured post-process on the reloaded entity.
            Data.DataManager oDM = new Data.DataManager($$"""Default""");
            DataTable dtConfJalsaliaSign = new DataTable();
            try
            {

                // The stored procedure takes no parameters and fills dtConfJalsaliaSign. A false
                // return throws the DataManager's exception.
                if (oDM.ExecuteStoredResult($$"""spJalsaliaGetSigns""", null, ref dtConfJalsaliaSign))
                {
                    if (dtConfJalsaliaSign.Rows.Count > 0)
                    {
                        // Rows are processed in order, and any exception leaves the loop. Rows
                        // after a failing one wait for the next call, while rows already handled
                        // keep their saved documents and status.
                        foreach (DataRow drConfJalsaliaSign in dtConfJalsaliaSign.Rows)
                        {
                            //Get confJalsaliaSign from sysJalsaliaSign data to set the configuration
                            Objects.EntityObject oEntConfJalsaliaSign = new Objects.EntityObject($$"""confJalsaliaSign""", $$"""key = '""" + SqlValue(drConfJalsaliaSign[$$"""entity"""].ToString()) + $$"""'""", Ret.ConfToken);

                            string hostValue = oEntConfJalsaliaSign[$$"""signHost"""].ToString();
                            string apiSignPass = Config.AppSettings[$$"""apiSignPass"""].Value;
                            string adminCode = oEntConfJalsaliaSign[$$"""accountAdmin"""].ToString();
                            // Status endpoint for one signature: host +
                            // /API/Account/{accountAdmin}/signStatus/{gSign}, using the account
                            // settings of that row's entity.
                            RestClient oClient = new RestClient(hostValue + $$"""/API/Account/""" + adminCode + $$"""/signStatus/""" + drConfJalsaliaSign[$$"""gSign"""].ToString());

                            string strAdminToken = Token.getAdminToken(apiSignPass, adminCode, oEntConfJalsaliaSign[$$"""userAdmin"""].ToString(), oEntConfJalsaliaSign[$$"""passAdmin"""].ToString(), oEntConfJalsaliaSign[$$"""serverUsers"""].ToString());

                            //Get the last status of the sign
                            var request = new RestRequest(Method.GET);
                            // A new token is requested for every row, since rows may belong to
                            // entities with different accounts.
                            request.AddHeader($$"""Authorization""", $$"""Bearer """ + strAdminToken);

                            IRestResponse response = oClient.Execute(request);

                            if (response.ErrorException != null)
                            {
                                // Transport errors recorded by RestSharp stop the whole poll, not
                                // just this row.
                                throw response.ErrorException;
                            }

                            //Checks if the return was success or not
                            if (response.StatusCode == HttpStatusCode.OK)
                            {

                                // Same flat dictionary parsing as in the send path. Missing keys
                                // in the index operations below throw KeyNotFoundException.
                                System.Collections.Generic.Dictionary<String, String> data = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<String, String>>(response.Content);

                                // Acts only when the status is "end" (any case) and both
                                // documentBase64 and certificateBase64 are non-empty. Any other
                                // status leaves the row untouched, so it is polled again next
                                // time.
                                if ((data[$$"""signStatus"""].ToString().ToLower() == $$"""end""" && data[$$"""documentBase64"""] != null && !data[$$"""documentBase64"""].ToString().IsBlank()) && data[$$"""certificateBase64"""] != null && !data[$$"""certificateBase64"""].ToString().IsBlank())
                                {
                                    // Makes sure the name ends in ".pdf": "contract" becomes
                                    // "contract.pdf" and "contract.pdf" stays as it is. The check
                                    // is case-sensitive, so "X.PDF" becomes "X.PDF.pdf".
                                    String docName = data[$$"""documentName"""].ToString().EndsWith($$""".pdf""") ? data[$$"""documentName"""].ToString() : data[$$"""documentName"""].ToString() + $$""".pdf""";

                                    //Save the Document signed
                                    DocumentResult webreqSignedDoc = SetDocument(drConfJalsaliaSign[$$"""entity"""].ToString(), drConfJalsaliaSign[$$"""gKeyDocument"""].ToString(), $$"""Signed""" + docName, $$"""application/pdf""", data[$$"""certificateBase64"""].ToString(), null, null, null, $$"""Saved from jalsaliaSign""", false, false, Ret.ConfToken);
                                    //Save the certificate
                                    SetDocument(drConfJalsaliaSign[$$"""entity"""].ToString(), drConfJalsaliaSign[$$"""gKeyDocument"""].ToString(), $$"""Certificate""" + docName, $$"""application/pdf""", data[$$"""documentBase64"""].ToString(), null, null, null, $$"""Saved from jalsaliaSign""", false, false, Ret.ConfToken);

                                    //Update the status in sysJalsaliaSign
                                    Utilities.General.BaseCollection sqlParams = new Utilities.General.BaseCollection();
                                    // Parameters for spJalsaliaUpdateSilgn. dateUpdated uses the
                                    // server's local time.
                                    sqlParams.Add($$"""gSign""", drConfJalsaliaSign[$$"""gSign"""].ToString());
                                    sqlParams.Add($$"""signStatus""", data[$$"""signStatus"""].ToString());
                                    sqlParams.Add($$"""signDocument""", webreqSignedDoc.docGuid);
                                    sqlParams.Add($$"""dateUpdated""", DateTime.Now);
                                    if (oDM.ExecuteStored($$"""spJalsaliaUpdateSilgn""", sqlParams))
                                    {
                                        // Rebuilds the signed entity from the stored entity name
                                        // and Where condition. This is the object passed to the
                                        // post-process.
                                        Objects.EntityObject oDocEntity = new Objects.EntityObject(drConfJalsaliaSign[$$"""entity"""].ToString(), drConfJalsaliaSign[$$"""condition"""].ToString(), Ret.ConfToken);
                                        Objects.EntityObject objCCProcess = null;
                                        // The stored type decides how confProcess is looked up.
                                        // ReportCategory matches reportCategory against the stored
                                        // reportName. Report matches reportName, or IS NULL when
                                        // it is blank. Other types leave objCCProcess null, so no
                                        // post-process runs.
                                        String signaturesType = drConfJalsaliaSign[$$"""type"""].ToString();
                                        if (signaturesType == $$"""ReportCategory""")
                                        {
                                            objCCProcess = new Objects.EntityObject($$"""confProcess""", $$"""gEntity = '""" + SqlValue(drConfJalsaliaSign[$$"""entity"""].ToString()) + $$"""' AND reportCategory = '""" + SqlValue(drConfJalsaliaSign[$$"""reportName"""].ToString()) + $$"""'""", Ret.ConfToken);
                                        }
                                        else if (signaturesType == $$"""Report""")
                                        {
                                            if (drConfJalsaliaSign[$$"""reportName"""].ToString().IsBlank())
                                            {
                                                objCCProcess = new Objects.EntityObject($$"""confProcess""", $$"""gEntity = '""" + SqlValue(drConfJalsaliaSign[$$"""entity"""].ToString()) + $$"""' AND ReportName IS NULL""", Ret.ConfToken);
                                            }
                                            else
                                            {
                                                objCCProcess = new Objects.EntityObject($$"""confProcess""", $$"""gEntity = '""" + SqlValue(drConfJalsaliaSign[$$"""entity"""].ToString()) + $$"""' AND reportName = '""" + SqlValue(drConfJalsaliaSign[$$"""reportName"""].ToString()) + $$"""'""", Ret.ConfToken);
                                            }

                                        }

                                        // A post-process runs only when a confProcess row was
                                        // found and its gPostProcess names a process.
                                        if (objCCProcess != null && !objCCProcess[$$"""gPostProcess"""].ToString().IsBlank())
                                        {
                                            Processing.ProcessManager procM = new Processing.ProcessManager(objCCProcess[$$"""gPostProcess"""].ToString(), Ret.ConfToken);
                                            // The signed document's GUID is passed to the process
                                            // as the custom value signDocument.
                                            KeyValuePairs[] cust = { new KeyValuePairs($$"""signDocument""", webreqSignedDoc.docGuid) };//Set the Document GUID on the $JalsaliaSignedDocument Custom
                                            // run receives the reloaded entity and the custom
                                            // values by ref. A failed run throws its
                                            // LastException, which stops the poll.
                                            Processing.ProcessManager.ProcessHelper ret2 = procM.run(oDocEntity, ref cust, true);//Send the entity to the Custom to retrieve all the values required

                                            if (!ret2.Success)
                                                throw ret2.LastException;
                                        }

                                    }
                                    else
                                        throw oDM.LastException;
                                }

                            }
                            else//Error if it's not
                            {
                                // A 401 from the status endpoint stops the poll with a warning.
                                // Any other non-200 status stops it with the raw body as the
                                // message.
                                if (response.StatusCode == HttpStatusCode.Unauthorized)
                                {
                                    throw new LocalizedException($$"""Usuario de Jalsalia Sign sin permisos""", LocalizedException.SeverityTypes.Warning);
                                }
                                else
                                {
                                    throw new System.Exception(response.Content);
                                }
                            }

                        }
                    }
                }
                else
                    throw oDM.LastException;


                // Reached when every pending row was handled, or when the procedure returned no
                // rows.
                Ret.Success = true;
                return Ret.Success;
            }
            catch (System.Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return Ret.Success;
            }
            finally
            {
                oDM.Close();
            }
        }
        #endregion

        #region  JalsaliaResendSign

        /// <summary>
        /// Resend a sign by mail or sms
        /// </summary>
        /// <param name="Entity">Instance of the EntityObject with the ObjectName = sysJalsaliaSign object</param>
        /// <param name="Channel">Channel could be Email or SMS</param>
        /// <param name="Ret">Process Helper</param>
        /// <returns></returns>
        public static bool JalsaliaResendSign(Objects.EntityObject Entity, String Channel, ref Processing.ProcessManager.ProcessHelper Ret)
        {
            // Asks the service to resend a pending signature on a channel (Email or SMS) with a
            // body-less PUT. Here Entity is a sysJalsaliaSign record, so its entity column, not
            // Entity.Name, selects the account configuration.
            try
            {
                //Get confJalsaliaSign from sysJalsaliaSign data to set the configuration
                Objects.EntityObject oEntConfJalsaliaSign = new Objects.EntityObject($$"""confJalsaliaSign""", $$"""key = '""" + SqlValue(Entity[$$"""entity"""].ToString()) + $$"""'""", Ret.ConfToken);

                string hostValue = oEntConfJalsaliaSign[$$"""signHost"""].ToString();
                string apiSignPass = Config.AppSettings[$$"""apiSignPass"""].Value;
                string adminCode = oEntConfJalsaliaSign[$$"""accountAdmin"""].ToString();
                // Path: host + /API/Account/{accountAdmin}/signStatus/{gSign}/{Channel}. Channel
                // is inserted as given, without escaping.
                RestClient oClient = new RestClient(hostValue + $$"""/API/Account/""" + adminCode + $$"""/signStatus/""" + Entity[$$"""gSign"""].ToString() + $$"""/""" + Channel);

                string strAdminToken = Token.getAdminToken(apiSignPass, adminCode, oEntConfJalsaliaSign[$$"""userAdmin"""].ToString(), oEntConfJalsaliaSign[$$"""passAdmin"""].ToString(), oEntConfJalsaliaSign[$$"""serverUsers"""].ToString());

                // PUT with only the Authorization header. The outcome depends solely on the status
                // code.
                var request = new RestRequest(Method.PUT);
                request.AddHeader($$"""Authorization""", $$"""Bearer """ + strAdminToken);

                IRestResponse response = oClient.Execute(request);

                if (response.ErrorException != null)
                {
                    throw response.ErrorException;
                }

                //Checks if the return was success or not
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // HTTP 200 is the only status treated as success. The response body is not
                    // read.
                    Ret.Success = true;
                    return Ret.Success;
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // As elsewhere, a 401 becomes a warning-level LocalizedException and any other
                    // status uses the raw body.
                    throw new LocalizedException($$"""Usuario de Jalsalia Sign sin permisos""", LocalizedException.SeverityTypes.Warning);
                }
                else
                {
                    throw new System.Exception(response.Content);
                }

            }
            catch (System.Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return Ret.Success;
            }
        }
        #endregion

        #region  JalsaliaGetCredits

        /// <summary>
        /// Gets the credits available
        /// </summary>
        /// <param name="Entity">Instance of the EntityObject with the ObjectName = confJalsaliaSign object</param>
        /// <param name="Ret">Process Helper</param>
        /// <returns></returns>
        public static String JalsaliaGetCredits(Objects.EntityObject Entity, ref Processing.ProcessManager.ProcessHelper Ret)
        {
            // Returns the account's available credits as text. It returns "0" when credentials are
            // missing, on a 401, or when the body reports no credits. Any other failure is
            // rethrown as a plain Exception carrying only the original message, so form builders
            // calling it fail as a whole.
            try
            {
                //Get confJalsaliaSign from sysJalsaliaSign data to set the configuration
                Objects.EntityObject eConfJalsaliaSign = new Objects.EntityObject($$"""confJalsaliaSign""", $$"""key = '""" + SqlValue(Entity.Name) + $$"""'""", Ret.ConfToken);

                string hostValue = eConfJalsaliaSign[$$"""signHost"""].ToString();
                string apiSignPass = Config.AppSettings[$$"""apiSignPass"""].Value;
                string adminCode = eConfJalsaliaSign[$$"""accountAdmin"""].ToString();
                string admin = eConfJalsaliaSign[$$"""userAdmin"""].ToString();
                string password = eConfJalsaliaSign[$$"""passAdmin"""].ToString();
                // Missing admin user, password or account code short-circuits to "0" before any
                // token request or network call.
                if (admin.IsBlank() || password.IsBlank() || adminCode.IsBlank())
                {
                    return $$"""0""";
                }

                // Credits endpoint: host + /API/Account/{accountAdmin}/credits.
                RestClient oClient = new RestClient(hostValue + $$"""/API/Account/""" + adminCode + $$"""/credits""");

                string strAdminToken = Token.getAdminToken(apiSignPass, adminCode, admin, password, eConfJalsaliaSign[$$"""serverUsers"""].ToString());


                var request = new RestRequest(Method.GET);
                request.AddHeader($$"""Authorization""", $$"""Bearer """ + strAdminToken);
                request.RequestFormat = DataFormat.Json;
                request.AddParameter($$"""application/json""", ParameterType.RequestBody);
                IRestResponse response = oClient.Execute(request);

                if (response.ErrorException != null)
                {
                    throw response.ErrorException;
                }

                //Checks if the return was success or not
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // The body is read as a flat string dictionary. A missing creditsAvailable key
                    // throws KeyNotFoundException, which the catch below rewraps.
                    dynamic dynObj = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<String, String>>(response.Content);
                    return dynObj[$$"""creditsAvailable"""].ToString();
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // A 401 is treated as having no credits rather than as an error.
                    return $$"""0""";
                }
                else
                {
                    // A non-200 body that contains the no-credits text also gives "0". Anything
                    // else becomes an exception carrying the body.
                    if (response.Content.ToLower().Contains($$"""has no credits available"""))
                    {
                        return $$"""0""";
                    }
                    throw new System.Exception(response.Content);
                }

            }
            catch (System.Exception ex)
            {
                // Only ex.Message is kept. The original exception type, such as LocalizedException
                // with its severity, is not passed on to callers.
                throw new System.Exception(ex.Message);
            }


        }

        #endregion

        #region  JalsaliaGetDevices


        /// <summary>
        /// Gets the devices available by account code
        /// </summary>
        /// <param name="Entity">Instance of the EntityObject with the ObjectName = confJalsaliaSign object</param>
        /// <param name="Ret">Process Helper</param>
        /// <returns>Devices available from Jalsalia Sign</returns>
        public static String JalsaliaGetDevices(Objects.EntityObject Entity, ref Processing.ProcessManager.ProcessHelper Ret)
        {
            // Returns the account's device list as JSON text, or null when credentials are
            // missing, on a 401, or when the body reports no devices. Other failures are rethrown
            // as a plain Exception, as in JalsaliaGetCredits.
            try
            {

                //Get confJalsaliaSign from sysJalsaliaSign data to set the configuration
                Objects.EntityObject eConfJalsaliaSign = new Objects.EntityObject($$"""confJalsaliaSign""", $$"""key = '""" + SqlValue(Entity.Name) + $$"""'""", Ret.ConfToken);

                string hostValue = eConfJalsaliaSign[$$"""signHost"""].ToString();
                string apiSignPass = Config.AppSettings[$$"""apiSignPass"""].Value;
                string adminCode = eConfJalsaliaSign[$$"""accountAdmin"""].ToString();
                string admin = eConfJalsaliaSign[$$"""userAdmin"""].ToString();
                string password = eConfJalsaliaSign[$$"""passAdmin"""].ToString();
                // Blank credentials return null without contacting the service. Callers check for
                // null before parsing.
                if (admin.IsBlank() || password.IsBlank() || adminCode.IsBlank())
                {
                    return null;
                }

                // Devices endpoint: host + /API/Account/{accountAdmin}/devices.
                RestClient oClient = new RestClient(hostValue + $$"""/API/Account/""" + adminCode + $$"""/devices""");

                string strAdminToken = Token.getAdminToken(apiSignPass, adminCode, admin, password, eConfJalsaliaSign[$$"""serverUsers"""].ToString());


                var request = new RestRequest(Method.GET);
                request.AddHeader($$"""Authorization""", $$"""Bearer """ + strAdminToken);
                request.RequestFormat = DataFormat.Json;
                request.AddParameter($$"""application/json""", ParameterType.RequestBody);
                IRestResponse response = oClient.Execute(request);

                if (response.ErrorException != null)
                {
                    throw response.ErrorException;
                }

                //Checks if the return was success or not
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // The body is parsed into a JToken and written back out as text. Callers parse
                    // it with JArray.Parse, so the service is expected to return a JSON array of
                    // objects.
                    return JsonConvert.DeserializeObject<dynamic>(response.Content).ToString();
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return null;
                }
                else
                {
                    // The no-devices case is detected by text in a non-200 body and treated the
                    // same as having no devices.
                    if (response.Content.ToLower().Contains($$"""has no devices available"""))
                    {
                        return null;
                    }
                    throw new System.Exception(response.Content);
                }

            }
            catch (System.Exception ex)
            {
                throw new System.Exception(ex.Message);
            }
        }
        #endregion

        #region JalsaliaSetReports
        /// <summary>
        /// Builds the form actions for report signing forms: the signId choice list, the credit
        /// count, and, for the JalsaliaSignReport process only, the device list. A null Entity
        /// yields an empty list with Success true. Any exception yields null with the error on Ret.
        /// </summary>
        public static System.Collections.Generic.List<Processing.ProcessManager.FormAction> JalsaliaSetReports(Processing.ProcessManager.FormSender aSender, ref Processing.ProcessManager.ProcessHelper Ret)
        {
            try
            {
                System.Collections.Generic.List<Processing.ProcessManager.FormAction> ret = new System.Collections.Generic.List<Processing.ProcessManager.FormAction>();

                if (aSender.Entity != null)
                {

                    Processing.ProcessManager.FormAction act = new Processing.ProcessManager.FormAction();
                    act.PropertyName = $$"""signId""";
                    act.changeSQL = true;
                    // The choice list shows "signatureKey - descrip" and stores reportName. It is
                    // restricted to configurations of the form's object name, joined to
                    // confJalsaliaSign on signId = key.
                    act.newSQL = $$"""SELECT CONCAT(signatureKey, ' - ', descrip) as descrip, reportName FROM confJalsaliaSignReports INNER JOIN confJalsaliaSign ON signId = key where confJalsaliaSignReports.entity='""" + SqlValue(aSender.ObjectName) + $$"""'""";
                    ret.Add(act);

                    Processing.ProcessManager.FormAction actCredits = new Processing.ProcessManager.FormAction();
                    actCredits.PropertyName = $$"""signCredits""";
                    actCredits.changeValue = true;
                    // Calls the remote credits endpoint while the form is being built. An
                    // exception from it fails the whole form action list.
                    actCredits.newValue = JalsaliaGetCredits(aSender.Entity, ref Ret);
                    ret.Add(actCredits);

                    // The device table is built only for the JalsaliaSignReport process, since
                    // that form offers a device choice.
                    if (aSender.ProcessName == $$"""JalsaliaSignReport""")
                    {
                        Processing.ProcessManager.FormAction actTable = new Processing.ProcessManager.FormAction();
                        actTable.PropertyName = $$"""signDevice""";
                        System.Collections.Generic.List<Utilities.General.BaseCollection> atable = new System.Collections.Generic.List<Utilities.General.BaseCollection>();
                        String signDevice = JalsaliaGetDevices(aSender.Entity, ref Ret);
                        if (signDevice != null)
                        {
                            // Each device object contributes its signDevice and descrip values as
                            // one selectable item.
                            foreach (dynamic device in Newtonsoft.Json.Linq.JArray.Parse(signDevice))
                            {
                                atable.Add(new Utilities.General.BaseCollection() {
                                    {
                                        $$"""signDevice""",
                                        device[$$"""signDevice"""].ToString()
                                    },
                                    {
                                        $$"""descrip""",
                                        device[$$"""descrip"""].ToString()
                                    }
                                });
                            }
                        }
                        // The device choice is given as an item list in newSqlItems instead of SQL
                        // text. The list is empty when no devices came back.
                        actTable.changeSQL = true;
                        actTable.newSqlItems = atable;
                        ret.Add(actTable);
                    }
                }
                Ret.Success = true;
                return ret;
            }
            catch (System.Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return null;
            }
        }
        #endregion

        #region JalsaliaSetDocuments
        /// <summary>
        /// Same form setup for stored-document signing. The idDocument list joins
        /// sysDocumentsReferences on the entity and on the record's identifier, and the device list
        /// is built only for the JalsaliaSignDocument process.
        /// </summary>
        public static System.Collections.Generic.List<Processing.ProcessManager.FormAction> JalsaliaSetDocuments(Processing.ProcessManager.FormSender aSender, ref Processing.ProcessManager.ProcessHelper Ret)
        {
            try
            {
                System.Collections.Generic.List<Processing.ProcessManager.FormAction> ret = new System.Collections.Generic.List<Processing.ProcessManager.FormAction>();

                if (aSender.Entity != null)
                {

                    // The confProcess row for the entity names the identifier property. Without
                    // it, no idDocument action is added.
                    Objects.EntityObject eConfProcess = new Objects.EntityObject($$"""confProcess""", $$"""gEntity = '""" + SqlValue(aSender.Entity.Name) + $$"""'""", Ret.ConfToken);

                    // IsNew means no confProcess row was found for the entity, so the document
                    // list is skipped while credits and devices are still set.
                    if (!eConfProcess.IsNew)
                    {
                        // The property named by EntityIdent supplies the value matched against
                        // gKeyDocument in the list query.
                        String strKeyIdent = aSender.Entity[eConfProcess[$$"""EntityIdent"""].ToString()].ToString();

                        Processing.ProcessManager.FormAction act = new Processing.ProcessManager.FormAction();
                        act.PropertyName = $$"""idDocument""";
                        act.changeSQL = true;
                        // Items show "fileName - signatureKey" and store signId, for references
                        // whose gKeyDocument equals the identifier.
                        act.newSQL = $$"""SELECT CONCAT(fileName, ' - ', signatureKey) as descrip, signId FROM confJalsaliaSignReports INNER JOIN confJalsaliaSign ON signId = key INNER JOIN sysDocumentsReferences ON confJalsaliaSignReports.entity = gEntity where confJalsaliaSignReports.entity='""" + SqlValue(aSender.ObjectName) + $$"""' AND gKeyDocument='""" + SqlValue(strKeyIdent) + $$"""'""";
                        ret.Add(act);
                    }

                    Processing.ProcessManager.FormAction actCredits = new Processing.ProcessManager.FormAction();
                    actCredits.PropertyName = $$"""signCredits""";
                    actCredits.changeValue = true;
                    actCredits.newValue = JalsaliaGetCredits(aSender.Entity, ref Ret);
                    ret.Add(actCredits);

                    // Devices are loaded only for the JalsaliaSignDocument process.
                    if (aSender.ProcessName == $$"""JalsaliaSignDocument""")
                    {
                        Processing.ProcessManager.FormAction actTable = new Processing.ProcessManager.FormAction();
                        actTable.PropertyName = $$"""signDevice""";
                        System.Collections.Generic.List<Utilities.General.BaseCollection> atable = new System.Collections.Generic.List<Utilities.General.BaseCollection>();
                        String signDevice = JalsaliaGetDevices(aSender.Entity, ref Ret);
                        if (signDevice != null)
                        {
                            foreach (dynamic device in Newtonsoft.Json.Linq.JArray.Parse(signDevice))
                            {
                                atable.Add(new Utilities.General.BaseCollection() {
                                    {
                                        $$"""signDevice""",
                                        device[$$"""signDevice"""].ToString()
                                    },
                                    {
                                        $$"""descrip""",
                                        device[$$"""descrip"""].ToString()
                                    }
                                });
                            }
                        }
                        actTable.changeSQL = true;
                        actTable.newSqlItems = atable;
                        ret.Add(actTable);
                    }
                }
                Ret.Success = true;
                return ret;
            }
            catch (System.Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return null;
            }
        }
        #endregion

        #region  JalsaliaSetDocumentsERP
        /// <summary>
        /// ERP variant of the document form. The idDocumento list comes from sysDOCItems rows whose
        /// code equals the record's identifier, and devices are loaded only for the
        /// JalsaliaSignDocumentERP process.
        /// </summary>
        public static System.Collections.Generic.List<Processing.ProcessManager.FormAction> JalsaliaSetDocumentsERP(Processing.ProcessManager.FormSender aSender, ref Processing.ProcessManager.ProcessHelper Ret)
        {
            try
            {
                System.Collections.Generic.List<Processing.ProcessManager.FormAction> ret = new System.Collections.Generic.List<Processing.ProcessManager.FormAction>();

                if (aSender.Entity != null)
                {

                    Objects.EntityObject eConfProcess = new Objects.EntityObject($$"""confProcess""", $$"""gEntity = '""" + SqlValue(aSender.Entity.Name) + $$"""'""", Ret.ConfToken);

                    if (!eConfProcess.IsNew)
                    {
                        // Same identifier lookup as in JalsaliaSetDocuments, here compared with
                        // sysDOCItems.code.
                        String strKeyIdent = aSender.Entity[eConfProcess[$$"""EntityIdent"""].ToString()].ToString();

                        Processing.ProcessManager.FormAction act = new Processing.ProcessManager.FormAction();
                        act.PropertyName = $$"""idDocumento""";
                        act.changeSQL = true;
                        // Items show "idDocumento - signatureKey" and store signId.
                        act.newSQL = $$"""SELECT CONCAT(idDocumento, ' - ', signatureKey) as descrip, signId FROM confJalsaliaSignReports INNER JOIN confJalsaliaSign ON signId = key INNER JOIN sysDOCItems ON confJalsaliaSignReports.entity = gEntity where confJalsaliaSignReports.entity='""" + SqlValue(aSender.ObjectName) + $$"""' AND code='""" + SqlValue(strKeyIdent) + $$"""'""";
                        ret.Add(act);
                    }

                    Processing.ProcessManager.FormAction actCredits = new Processing.ProcessManager.FormAction();
                    actCredits.PropertyName = $$"""signCredits""";
                    actCredits.changeValue = true;
                    actCredits.newValue = JalsaliaGetCredits(aSender.Entity, ref Ret);
                    ret.Add(actCredits);

                    // Devices are loaded only for the JalsaliaSignDocumentERP process.
                    if (aSender.ProcessName == $$"""JalsaliaSignDocumentERP""")
                    {
                        Processing.ProcessManager.FormAction actTable = new Processing.ProcessManager.FormAction();
                        actTable.PropertyName = $$"""signDevice""";
                        System.Collections.Generic.List<Utilities.General.BaseCollection> atable = new System.Collections.Generic.List<Utilities.General.BaseCollection>();
                        String signDevice = JalsaliaGetDevices(aSender.Entity, ref Ret);
                        if (signDevice != null)
                        {
                            foreach (dynamic device in Newtonsoft.Json.Linq.JArray.Parse(signDevice))
                            {
                                atable.Add(new Utilities.General.BaseCollection() {
                                    {
                                        $$"""signDevice""",
                                        device[$$"""signDevice"""].ToString()
                                    },
                                    {
                                        $$"""descrip""",
                                        device[$$"""descrip"""].ToString()
                                    }
                                });
                            }
                        }
                        actTable.changeSQL = true;
                        actTable.newSqlItems = atable;
                        ret.Add(actTable);
                    }
                }
                Ret.Success = true;
                return ret;
            }
            catch (System.Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return null;
            }
        }
        #endregion

        #region  JalsaliaSetCategoryERP
        /// <summary>
        /// Returns exactly one form action. When sysJalsaliaSign already has rows for the form's
        /// entity value, the action fills the category list from GetCategories. Otherwise the
        /// returned action keeps its default values.
        /// </summary>
        public static System.Collections.Generic.List<Processing.ProcessManager.FormAction> JalsaliaSetCategoryERP(Processing.ProcessManager.FormSender aSender, ref Processing.ProcessManager.ProcessHelper Ret)
        {
            try
            {
                Processing.ProcessManager.FormAction actTable = new Processing.ProcessManager.FormAction();

                // The entity name comes from the form values, not from aSender.Entity.Name, but
                // the count query still runs through aSender.Entity's DataManager.
                if (Convert.ToInt64(aSender.Entity.DataManager.GetValue($$"""SELECT count(*) from sysJalsaliaSign where gEntity = '""" + SqlValue(aSender.FormValues[$$"""entity"""].ToString()) + $$"""'""")) > 0)
                {
                    actTable.PropertyName = $$"""category""";
                    System.Collections.Generic.List<Utilities.General.BaseCollection> atable = new System.Collections.Generic.List<Utilities.General.BaseCollection>();
                    // GetCategories reads sysDOCCategories for that entity. Each category's id is
                    // stored and its name is shown.
                    foreach (CategoryResult category in GetCategories($$"""sysDOCCategories""", aSender.FormValues[$$"""entity"""].ToString()))
                        atable.Add(new Utilities.General.BaseCollection() {
                            {
                                $$"""category""",
                                category.categoryId
                            },
                            {
                                $$"""descrip""",
                                category.category
                            }
                        });
                    actTable.changeSQL = true;
                    actTable.newSqlItems = atable;
                }
                Ret.Success = true;
                // The collection expression wraps the single action in a new list.
                return [actTable];
            }
            catch (System.Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return null;
            }
        }
        #endregion

        #region  ConvertToBase64
        /// <summary>
        /// Reads the stream from its current position to the end and returns standard Base64. For
        /// example, the bytes of "Ma" become "TWE=". The stream is not disposed here: callers that
        /// open files close them in their own using blocks.
        /// </summary>
        public static string ConvertToBase64(Stream stream)
        {
            byte[] bytes;
            using (var memoryStream = new MemoryStream())
            {
                // Copying into a MemoryStream works for streams whose length is not known in
                // advance.
                stream.CopyTo(memoryStream);
                bytes = memoryStream.ToArray();
            }

            return Convert.ToBase64String(bytes);
        }

        #endregion

        #region  SqlValue
        /// <summary>
        /// Escapes a value for a single-quoted SQL literal by doubling each single quote: O'Neil
        /// becomes O''Neil. Null stays null, which string concatenation then writes as nothing,
        /// giving ''.
        /// </summary>
        private static string SqlValue(string value)
        {
            return value == null ? null : value.Replace($$"""'""", $$"""''""");
        }

        /// <summary>
        /// Escapes a value for use inside a JSON string. JsonConvert.ToString returns a quoted JSON
        /// literal, and the outer quotes are cut off. For example, a"b becomes a\"b, and null
        /// becomes an empty string.
        /// </summary>
        private static string JsonText(string value)
        {
            string quoted = JsonConvert.ToString(value ?? "");
            // The quoted literal is always at least two characters ("" for empty input), so
            // Substring(1, Length - 2) cannot go out of range.
            return quoted.Substring(1, quoted.Length - 2);
        }
        #endregion

    }
}
