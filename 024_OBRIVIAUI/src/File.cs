/*
 * Checks and stores one uploaded file for a configured object property. SaveFile loads the
 * property's allowed extensions from the configuration database and checks the file name against
 * them and against IsServerExecutable before anything is written. The write runs inside an
 * impersonation scope through Utils.RoothPath, and its returned path goes into a FileResult. A
 * property with no root path yields fileError instead. Every failure leaves as a
 * LocalizedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.Common;

namespace OBRIVIA.UI
{
    public class File
    {
        public static FileResult SaveFile(String Mode, String ObjectName, String PropertyName, String Base64, String Name, Utilities.General.KeyValuePairs[] FormValues)
        {
            Objects.Settings.ObjectProperty op;
            OBRIVIA.Security.Impersonate ip = new OBRIVIA.Security.Impersonate();
            Data.DataManager dm = null;
            FileResult results;

            try
            {
                op = Edit.GetPropConfig(Mode, ObjectName, PropertyName);
                dm = new Data.DataManager("ConfConnectionString");
                //get the allowed extensions for this property
                String ext = Convert.ToString(dm.GetValue("Select Extensions.Extensions From Extensions WHERE ExtensionId = @ExtensionId ;", new List<DbParameter> { new System.Data.SqlClient.SqlParameter("@ExtensionId", (object)op.ExtensionId ?? DBNull.Value) }));
                // The stored list is pipe-separated and compared in lower case: '.pdf|.docx'
                // becomes ['.pdf', '.docx'], and a name 'Report.PDF' gives '.pdf', which matches.
                // A stored value of exactly '.*' accepts any extension.
                String[] arrayExt = ext.ToLower().Split('|');
                // The extension runs from the last dot on, dot included. A name with no dot makes
                // Substring throw, and the catch below rewraps that exception.
                String actualExt = Name.Substring(Name.LastIndexOf(".")).ToLower();
                if (arrayExt.Contains(actualExt) | ext == ".*")
                {
                    // This check runs even when '.*' or the configured list accepts the extension,
                    // so these names are refused whatever the configuration says.
                    if(IsServerExecutable(Name))
                    {
                        throw new Exceptions.LocalizedException("You cannot upload a file with a server executable extension", Exceptions.LocalizedException.SeverityTypes.Error, null);
                    }
                    //ext allowed
                    results = new FileResult();
                    return (FileResult)ip.startImpersonation(() =>
                    {
                        String rootPath = op.RootPath;
                        if (rootPath is not null && rootPath.Length > 0)
                        {
                            results.path = Utils.RoothPath(rootPath, op.RootPathType, Base64, Name, FormValues);

                            return results;
                        }
                        else
                        {
                            results.fileError = true;
                            return results;
                        }
                    });
                }
                else
                {
                    //ext not allowed
                    throw new Exceptions.LocalizedException("File extension not accepted.", Exceptions.LocalizedException.SeverityTypes.Error, null);
                }
            }
			catch (Exception ex)
			{
                // Every exception is wrapped again here, including the two LocalizedExceptions
                // raised above.
                throw new Exceptions.LocalizedException(ex, Exceptions.LocalizedException.SeverityTypes.Error, null);
            }
			finally
            {
                if (dm != null)
                {
                    dm.Close();
                }
            }
        }

        /// <summary>
        /// True when the name ends in an extension that the web server runs or serves as code
        /// (trailing dots and spaces aside); such files are never uploaded.
        /// </summary>
        internal static bool IsServerExecutable(string name)
        {
            // For example 'Page.ASPX. ' becomes 'page.aspx' before matching.
            string lowerName = name.ToLower().TrimEnd('.', ' ');
            return new[] { ".aspx", ".asmx", ".ashx", ".asax", ".ascx", ".axd", ".svc", ".config", ".cshtml", ".vbhtml", ".asp", ".asa", ".cdx", ".master", ".rem", ".soap", ".shtml", ".shtm", ".stm" }.Any(x => lowerName.EndsWith(x));
        }

        /// <summary>
        /// path is set only when the property has a root path; otherwise fileError is true and path
        /// stays null.
        /// </summary>
        public class FileResult
        {
            public string path;
            public bool fileError;
        }
    }
}
