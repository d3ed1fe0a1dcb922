/*
 * Turns scripted SQL Server objects into .sql files, builds merge scripts for tables changed since
 * a date, writes or zips per-table merge text, sends HTML mail, and computes form actions for two
 * forms. The table writer folds constraints, defaults and foreign keys into one CREATE TABLE and
 * puts the other statements after it, each followed by GO. GetTableChanges runs a stored procedure
 * once per table and returns the trimmed scripts in Ret.Data. GenerateFiles writes one file per
 * DataTable into a folder it finds on disk, and calls GenerateZIP when no folder is found. Every
 * public method reports its outcome through the shared ProcessHelper (Success, LastException,
 * Data, JSCode).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.IO;
using System.IO.Compression;

using System.Text.RegularExpressions;
using System.Collections.Specialized;

using static OBRIVIA.Processing.ProcessManager;
using OBRIVIA.Web;

namespace OBRIVIA
{
    public partial class SysProcess
    {
        /// <summary>
        /// Writes folder\file.sql, overwriting any existing file. Exactly one script must start
        /// with "CREATE TABLE", because Single throws when there are none or several. That
        /// statement gets its constraints reflowed, DEFAULT constraints merged into their column
        /// lines and foreign keys inserted before its closing parenthesis. Every other kept
        /// statement follows it with its own GO.
        /// </summary>
        static void WriteEstructureTableScripts(List<string> scripts, string file, string folder)
        {
            // Removes a "WITH (...) ON ..." tail from a single line, because '.' does not cross
            // newlines here. For example ") WITH (PAD_INDEX = OFF) ON [PRIMARY]" becomes ")".
            string regex1 = @"\s*WITH\s*\(.*?\)\s*ON\s*.*";
            // Handles the shorter form ") ON [PRIMARY]" and keeps the ")". It needs a space after
            // the ")" and after ON.
            string regex2 = @"\) \s*ON \s*.*";

            string combined = scripts.Single(s => s.StartsWith("CREATE TABLE"));

            // Must run before regex2. Otherwise regex2 would match the ") ON" at the end of the
            // WITH options and leave a stray "WITH (...)" behind.
            combined = Regex.Replace(combined, regex1, "");
            combined = Regex.Replace(combined, regex2, ")");

            // Each match runs lazily from one CONSTRAINT keyword to the next one. The last match
            // runs to the end of the whole script, because '$' without Multiline means end of
            // input.
            MatchCollection constraintsMatchCollection = Regex.Matches(combined, @"CONSTRAINT [\s\S]*?(?=CONSTRAINT|\r?\n?$)");

            // 1-based position among the matches. The first constraint gets no leading space, and
            // every constraint but the last gets a trailing ",\r\n".
            int cc = 1;

            foreach (Match mm in constraintsMatchCollection)
            {
                if (cc == 1)
                {
                    if (cc == constraintsMatchCollection.Count)
                    {
                        // A single constraint is flattened by removing CRLFs and tabs, and no
                        // comma is added after it.
                        combined = combined.Replace(mm.Value, mm.Value.Replace("\r\n", "").Replace("\t", "").Trim());
                    }
                    else
                    {
                        // For example, with two constraints the first becomes "CONSTRAINT [PK]
                        // PRIMARY KEY ([Id] ASC),\r\n", so the next one starts on its own line.
                        // Bare LFs are removed here as well.
                        combined = combined.Replace(mm.Value, mm.Value.Replace("\r\n", "").Replace("\t", "").Replace("\n", "").Trim() + ",\r\n");
                    }
                }
                else
                {
                    if (cc == constraintsMatchCollection.Count)
                    {
                        // The last of several constraints gets a leading space and no trailing
                        // comma.
                        combined = combined.Replace(mm.Value, " " + mm.Value.Replace("\r\n", "").Replace("\t", "").Trim());
                    }
                    else
                    {
                        // A middle constraint gets both a leading space and a trailing ",\r\n".
                        combined = combined.Replace(mm.Value, " " + mm.Value.Replace("\r\n", "").Replace("\t", "").Replace("\n", "").Trim() + ",\r\n");
                    }
                }

                cc++;
            }

            // Collects every statement that is not merged into the CREATE TABLE, each one followed
            // by newline, GO and newline.
            StringBuilder withoutCreate = new StringBuilder();

            foreach (string s in scripts)
            {
                // Session SET options, trigger enabling and CHECK CONSTRAINT statements are
                // dropped. The CREATE TABLE itself is skipped because it was already handled
                // through combined.
                if (s.StartsWith("SET ANSI_PADDING") ||
                    s.StartsWith("SET ANSI_NULLS") ||
                    s.StartsWith("SET QUOTED_IDENTIFIER") ||
                    s.Contains("ENABLE TRIGGER") ||
                    s.Contains("CHECK CONSTRAINT") ||
                    s.StartsWith("CREATE TABLE"))
                {
                    continue;
                }
                else
                {
                    if (s.StartsWith("ALTER TABLE"))
                    {
                        // Only ALTER TABLE statements that mention DEFAULT are tried as default
                        // constraints. The rest of the ALTER TABLE statements go on to the
                        // foreign-key check.
                        if (s.Contains("DEFAULT"))
                        {
                            // The pattern must match the whole statement "ALTER TABLE ... ADD
                            // CONSTRAINT [name]  DEFAULT expr FOR [column]", with exactly two
                            // spaces before DEFAULT. Singleline lets the expression span lines.
                            var regexDefault = new System.Text.RegularExpressions.Regex(@"^ALTER TABLE .+ ADD\s+CONSTRAINT \[(?<constraint_name>[^\]]+)]  DEFAULT (?<constraint_def>.+) FOR \[(?<column>.+)]$", System.Text.RegularExpressions.RegexOptions.Singleline);

                            System.Text.RegularExpressions.Match defaultMatch = regexDefault.Match(s);

                            if (defaultMatch.Success)
                            {
                                // Multiline anchors find the column's line inside combined. def1
                                // is the line up to an optional comma, and def2 is that comma plus
                                // the '\r'. Lines that end in a bare LF therefore never match.
                                var regexColumnDefinition = new System.Text.RegularExpressions.Regex(@"^(?<def1>\s*\[" + System.Text.RegularExpressions.Regex.Escape(defaultMatch.Groups["column"].Value) + @"].+?)(?<def2>,?\r)$", System.Text.RegularExpressions.RegexOptions.Multiline);

                                // Only the first matching line is rewritten, because the count is
                                // 1. For example "\t[Active] [bit] NOT NULL,\r" with DF_T_Active
                                // and ((1)) becomes "\t[Active] [bit] NOT NULL CONSTRAINT
                                // [DF_T_Active]  DEFAULT ((1)),\r".
                                combined = regexColumnDefinition.Replace(combined, columnMatch =>
                                {
                                    return string.Format("{0} CONSTRAINT [{1}]  DEFAULT {2}{3}",
                                        columnMatch.Groups["def1"].Value,
                                        defaultMatch.Groups["constraint_name"].Value,
                                        defaultMatch.Groups["constraint_def"].Value,
                                        columnMatch.Groups["def2"].Value);
                                }, 1);
                            }
                            else
                            {
                                // A DEFAULT statement that does not fit the pattern is kept
                                // unchanged as its own statement.
                                withoutCreate.Append(s);
                                withoutCreate.Append(System.Environment.NewLine);
                                withoutCreate.Append("GO");
                                withoutCreate.Append(System.Environment.NewLine);
                            }
                        }
                        else if (s.Contains("FOREIGN KEY"))
                        {
                            // Takes the text from the first CONSTRAINT to the end of the
                            // statement, which drops the "ALTER TABLE ... ADD" prefix.
                            var regexForeignKey = new System.Text.RegularExpressions.Regex(@"CONSTRAINT\s+.*", System.Text.RegularExpressions.RegexOptions.Singleline);
                            System.Text.RegularExpressions.Match foreignKeyMatch = regexForeignKey.Match(s);

                            if (foreignKeyMatch.Success)
                            {
                                // The foreign key goes next to the last ')' in combined, which is
                                // taken to be the end of the table definition. CRLFs inside the
                                // constraint are replaced with spaces so it stays on one line.
                                int idx = combined.LastIndexOf(')');
                                if (idx != -1)
                                {
                                    // A separating comma is always added, since the foreign key
                                    // follows a column definition or an earlier constraint.
                                    combined = combined.Insert(idx - 1, "," + System.Environment.NewLine + " " + foreignKeyMatch.Value.Replace("\r\n", " "));
                                }
                                else
                                {
                                    // With no ')' in combined there is nowhere to insert the
                                    // foreign key, so it is written as a separate statement.
                                    withoutCreate.Append(s);
                                    withoutCreate.Append(System.Environment.NewLine);
                                    withoutCreate.Append("GO");
                                    withoutCreate.Append(System.Environment.NewLine);
                                }
                            }
                            else
                            {
                                // When no CONSTRAINT text is found, the statement is kept
                                // unchanged.
                                withoutCreate.Append(s);
                                withoutCreate.Append(System.Environment.NewLine);
                                withoutCreate.Append("GO");
                                withoutCreate.Append(System.Environment.NewLine);
                            }
                        }
                        else
                        {
                            withoutCreate.Append(s);
                            withoutCreate.Append(System.Environment.NewLine);
                            withoutCreate.Append("GO");
                            withoutCreate.Append(System.Environment.NewLine);
                        }
                    }
                    else if (s.StartsWith("CREATE") && s.Contains("INDEX"))
                    {
                        // CREATE ... INDEX statements lose their WITH/ON options in the same way
                        // as the table.
                        withoutCreate.Append(Regex.Replace(s, regex1, ""));

                        withoutCreate.Append(System.Environment.NewLine);
                        withoutCreate.Append("GO");
                        withoutCreate.Append(System.Environment.NewLine);
                    }
                    else
                    {
                        withoutCreate.Append(s);
                        withoutCreate.Append(System.Environment.NewLine);
                        withoutCreate.Append("GO");
                        withoutCreate.Append(System.Environment.NewLine);
                    }
                }
            }

            // The merged CREATE TABLE comes first, then GO, then the remaining statements in their
            // original order.
            File.WriteAllText(Path.Combine(folder, file + ".sql"), combined + "GO" + System.Environment.NewLine + withoutCreate.ToString());
        }

        /// <summary>
        /// Writes folder\file.sql, overwriting any existing file. It only drops the three SET
        /// session statements and follows every other script with newline, GO and newline.
        /// </summary>
        static void WriteEstructureGenericScripts(StringCollection scripts, string file, string folder)
        {
            StringBuilder Script = new StringBuilder();
            foreach (string s in scripts)
            {
                if (s.StartsWith("SET ANSI_PADDING") ||
                    s.StartsWith("SET ANSI_NULLS") ||
                    s.StartsWith("SET QUOTED_IDENTIFIER"))
                {
                    continue;
                }
                else
                {
                    Script.Append(s);
                    Script.Append(System.Environment.NewLine);
                    Script.Append("GO");
                    Script.Append(System.Environment.NewLine);
                }
            }
            File.WriteAllText(Path.Combine(folder, file + ".sql"), Script.ToString());
        }

        /// <summary>
        /// Builds one merge script per table listed in tables_string for rows whose flxUpdatedDate
        /// is on or after date. The scripts are returned as a list under "scripts" in Ret.Data. On
        /// any error it records the failure in Ret and rethrows, so it either returns true or
        /// throws.
        /// </summary>
        public static bool GetTableChanges(OBRIVIA.Objects.IEntity Entity, string date, string tables_string, ref ProcessHelper Ret)
        {
            try
            {
                Data.DataManager DataManager = new Data.DataManager("ConfConnectionString", false);
                Utilities.General.BaseCollection jsonCollection = new Utilities.General.BaseCollection();

                string selectStatment;
                DataSet ds;
                Dictionary<string, object> JsonModel;
                List<string> mergeScripts = new List<string>();

                // Splitting on '|' turns "A|B||" into "A", "B", "", "". The empty entries are
                // skipped by the IsBlank check.
                string[] tables = tables_string.Split('|');

                foreach (string tt in tables)
                {
                    if (!Utilities.General.Util.IsBlank(tt))
                    {
                        // A table name may contain only word characters, dots and brackets. The
                        // date may contain word characters, whitespace, ':', '-', '/', '.' and
                        // ','. A null date is checked as empty. One bad name aborts the whole
                        // batch, and no scripts are returned.
                        if (!Regex.IsMatch(tt, @"^[\w\.\[\]]+$") || !Regex.IsMatch(date ?? "", @"^[\w\s:\-/\.,]*$"))
                        {
                            throw new ArgumentException("Invalid table name or date");
                        }

                        // The quotes are doubled because this clause is passed inside the quoted
                        // @from argument. For dbo.Items the procedure receives "From dbo.Items
                        // where flxUpdatedDate >= convert(datetime,'<date>')".
                        selectStatment = "From " + tt + " where flxUpdatedDate >= convert(datetime,''" + date + "'')";

                        ds = DataManager.DataSet("exec sp_generate_merge_json @table_name='" + tt + "', @from='" + selectStatment + "', @delete_if_not_matched=0.");
                        // Only the first row of the first result table is read, and it is turned
                        // into a name-to-value dictionary.
                        JsonModel = Utilities.SQL.SQLUtilities.DataRowToList(ds.Tables[0].Rows[0], GlobalVars.ConfToken, false);

                        string script = JsonModel["Column1"] as string;
                        // Drops the first 3 and last 2 characters: a 10-character value keeps
                        // characters 3 to 7. A value shorter than 5 characters makes Substring
                        // throw, and a missing Column1 gives a null script that throws here.
                        mergeScripts.Add(script.Substring(3, script.Length - 5));
                    }
                }

                jsonCollection.Add("scripts", mergeScripts);
                Ret.Data = jsonCollection;

                Ret.Success = true;
                return true;
            }
            catch (Exception Ex)
            {
                // Ret is filled in before the rethrow, so a caller that catches the
                // LocalizedException still sees the failure and its cause.
                Ret.Success = false;
                Ret.LastException = Ex;

                throw new Exceptions.LocalizedException(Ex, Exceptions.LocalizedException.SeverityTypes.Error);
            }
        }

        /// <summary>
        /// Packs the MergeText of each result table into a zip, with one entry per DataTable whose
        /// first row has both TableName and MergeText. It saves the zip under ~\Custom\Scripting\
        /// and appends a window.open call for a download link to Ret.JSCode. Only the first row of
        /// each table is used.
        /// </summary>
        static void GenerateZIP(OBRIVIA.Objects.IEntity Entity, DataSet ds, ProcessHelper Ret)
        {
            ICurrent current = (ICurrent)ServiceProvider.GetService(typeof(ICurrent));

            using (MemoryStream zipOutput = new MemoryStream())
            {
                // leaveOpen is true so zipOutput stays usable once the archive is disposed. The
                // archive has to be closed before the stream is copied, because the zip's central
                // directory is written when it is disposed.
                using (ZipArchive archive = new ZipArchive(zipOutput, ZipArchiveMode.Create, true))
                {
                    foreach (DataTable dt in ds.Tables)
                    {
                        if (dt.Rows.Count > 0 && !Utilities.General.Util.IsBlank(dt.Rows[0]["TableName"]) && !Utilities.General.Util.IsBlank(dt.Rows[0]["MergeText"]))
                        {
                            // Entries are named after the lower-cased table name, so two tables
                            // whose names differ only in case produce entries with the same name.
                            using (Stream entryStream = archive.CreateEntry(dt.Rows[0]["TableName"].ToString().ToLower() + ".sql").Open())
                            {
                                // UTF8Encoding(true) writes a byte-order mark at the start of each
                                // entry.
                                using (StreamWriter sw = new StreamWriter(entryStream, new UTF8Encoding(true)))
                                {
                                    sw.Write(dt.Rows[0]["MergeText"]);
                                }
                            }
                        }
                    }
                }

                // The mapped folder is joined directly with fileName below, so it must end with a
                // separator.
                string path = current.MapFrontPath(@"~\Custom\Scripting\");

                // The 24-hour time and a GUID keep each run's file apart in the shared folder.
                string fileName = string.Format(@"ObriviaScript_{0}_{1}_{2}.zip", DateTime.Now.ToString("yyyyMMdd"), DateTime.Now.ToString("HHmmss"), Guid.NewGuid().ToString("N"));

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                // FileMode.Create would truncate an existing file anyway, so this delete is only
                // for a leftover file of the same name.
                if (File.Exists(path + fileName))
                {
                    File.Delete(path + fileName);
                }
                using (FileStream fs = new FileStream(path + fileName, FileMode.Create))
                {
                    // Writing left the position at the end of the stream, so it is rewound or
                    // nothing would be copied.
                    zipOutput.Seek(0, SeekOrigin.Begin);
                    zipOutput.CopyTo(fs);
                }

                // DeleteAfterDownload marks the zip for removal once it has been fetched through
                // the link.
                Utilities.Download dw = new Utilities.Download();
                dw.Path = path + fileName;
                dw.DeleteAfterDownload = true;

                // JSCode is appended to rather than replaced, so the caller's script runs together
                // with this open call.
                Ret.JSCode += string.Format(@"window.open('{0}');", Entity.ConfToken.ResolveUrl(dw.GetLink(false, null)));
            }
        }

        /// <summary>
        /// Looks for a data folder, writes one lower-cased &lt;table&gt;.sql file per DataTable
        /// there, and reports the folder in Message. When no folder is found it reports that
        /// instead and falls back to GenerateZIP.
        /// </summary>
        static void GenerateFiles(OBRIVIA.Objects.IEntity Entity, DataSet ds, ProcessHelper Ret, ref string Message)
        {
            Localization.Translator Translator = new Localization.Translator();

            string path;
            bool folderfound = true;
            // A non-blank AppDataPath setting is mapped and used as given, and folderfound stays
            // true without checking that the folder exists.
            if (Config.AppSettings.Contains("AppDataPath") && !Utilities.General.Util.IsBlank(Config.AppSettings["AppDataPath"].Value))
            {
                path = Ret.ConfToken.MapFrontPath(Config.AppSettings["AppDataPath"].Value);
            }
            else
            {
                path = Ret.ConfToken.MapFrontPath("~");
                // The trailing backslash is removed so GetFileName returns the site folder's name
                // instead of an empty string. For example "X:\web\app\" becomes "X:\web\app", with
                // folder "app" and parent "X:\web".
                if (path.EndsWith(@"\"))
                {
                    path = path.Remove(path.Length - 1);
                }

                string folder = Path.GetFileName(path);

                var parent = Directory.GetParent(path);

                if (!Utilities.General.Util.IsBlank(parent))
                {
                    // First candidate is a sibling folder named after the site with "BD" appended,
                    // for example "X:\web\appBD\scripts\data".
                    path = parent.FullName + @"\" + folder + @"BD\scripts\data";

                    if (!Directory.Exists(path))
                    {
                        // Second candidate is three levels above the site folder. For
                        // "X:\a\b\web\app" the parent "X:\a\b\web" climbs to "X:\a", giving
                        // "X:\a\BBDD\FLEXIGOBD\FLEXIGOBD\scripts\staticdata".
                        parent = parent.Parent;
                        if (!Utilities.General.Util.IsBlank(parent))
                        {
                            parent = parent.Parent;
                            if (!Utilities.General.Util.IsBlank(parent))
                            {
                                path = parent.FullName + @"\BBDD\FLEXIGOBD\FLEXIGOBD\scripts\staticdata";

                                if (!Directory.Exists(path))
                                {
                                    folderfound = false;
                                }
                            }
                            else
                            {
                                folderfound = false;
                            }
                        }
                        else
                        {
                            folderfound = false;
                        }
                    }
                }
                else
                {
                    folderfound = false;
                }
            }

            if (folderfound)
            {
                // File names are appended directly to path, so it is given a trailing backslash
                // first.
                if (!path.EndsWith(@"\"))
                {
                    path += @"\";
                }

                foreach (DataTable dt in ds.Tables)
                {
                    if (dt.Rows.Count > 0 && !Utilities.General.Util.IsBlank(dt.Rows[0]["TableName"]) && !Utilities.General.Util.IsBlank(dt.Rows[0]["MergeText"]))
                    {
                        // Any existing file for the table is deleted and written again, with the
                        // same BOM encoding used for the zip entries.
                        string fileName = path + dt.Rows[0]["TableName"].ToString().ToLower() + ".sql";
                        if (File.Exists(fileName))
                            File.Delete(fileName);
                        using (Stream entryStream = File.Create(fileName))
                        {
                            using (StreamWriter sw = new StreamWriter(entryStream, new UTF8Encoding(true)))
                            {
                                sw.Write(dt.Rows[0]["MergeText"]);
                            }
                        }
                    }
                }

                // The translated text contains HTML markup, and the folder path is appended after
                // translation.
                Message += Translator.Translate("<b>Data:</b> Files were properly generated into: ", Localization.eTranslation_Areas.Process) + path + "\r\n";
            }
            else
            {
                Message += Translator.Translate("<b>Data:</b> Data folder was not found so instead files were sent as a zip file", Localization.eTranslation_Areas.Process) + "\r\n";

                // The zip fallback reports through Ret.JSCode rather than Message.
                GenerateZIP(Entity, ds, Ret);
            }
        }
        #region Mail
        /// <summary>
        /// Sends Body as HTML to one or more ';'-separated recipients and returns false instead of
        /// throwing on any error. When Entity is given, subject and body are parsed through it
        /// first. SMTP settings come from the logged-in user's token, otherwise from the entity's
        /// token, otherwise from the SmtpClient defaults with no From set.
        /// </summary>
        public static bool SendMail(Objects.EntityObject Entity, string EMail, string subject, string Body, ref ProcessHelper Ret)
        {
            System.Net.Mail.MailMessage email = new System.Net.Mail.MailMessage();

            try
            {
                if (Entity != null)
                {
                    subject = Entity.ParseString(subject, false);
                    Body = Entity.ParseString(Body, false);
                }

                email.Subject = subject;

                if (EMail.Contains(";"))
                {
                    foreach (string s in EMail.Split(';'))
                    {
                        // Blank or whitespace-only parts are skipped, so "one;;two" adds two
                        // recipients. The parts that are kept are added untrimmed.
                        if ((s.Trim() != null) && (s.Trim().Length > 0))
                        {
                            email.To.Add(s);
                        }
                    }
                }
                else
                {
                    // Without a ';' the whole string is added as a single recipient.
                    email.To.Add(EMail);
                }

                System.Net.Mail.SmtpClient MailClient = new System.Net.Mail.SmtpClient();

                Security.EmailAccount EmailSettings = null;

                // The logged-in user's account settings take priority over those of the entity's
                // token.
                if (GlobalVars.IsLoggedIn && !Utilities.General.Util.IsBlank(GlobalVars.ConfToken))
                {
                    EmailSettings = GlobalVars.ConfToken.UserSecurity.EmailAccountSettings;
                }
                else if (!Utilities.General.Util.IsBlank(Entity) && !Utilities.General.Util.IsBlank(Entity.ConfToken))
                {
                    EmailSettings = Entity.ConfToken.UserSecurity.EmailAccountSettings;
                }

                if (EmailSettings != null)
                {
                    MailClient.Host = EmailSettings.SMTPHost;
                    MailClient.Credentials = new System.Net.NetworkCredential(EmailSettings.UserName, EmailSettings.MailPassword);
                    MailClient.Port = EmailSettings.SMTPPort;
                    MailClient.EnableSsl = EmailSettings.UseSSL;

                    email.From = new System.Net.Mail.MailAddress(EmailSettings.Account, EmailSettings.VisibleName);
                }
                // The HTML goes in an alternate view with a null content encoding, so the plain
                // Body property stays empty. That is why IsBodyHtml is false.
                System.Net.Mail.AlternateView html = System.Net.Mail.AlternateView.CreateAlternateViewFromString(Body, null, "text/html");

                email.AlternateViews.Add(html);
                email.IsBodyHtml = false;

                MailClient.Send(email);

                Ret.Success = true;
                Ret.SuccessMessage = String.Format("Email sent succesfully");
                return true;
            }
            catch (Exception Ex)
            {
                Ret.Success = false;
                Ret.LastException = Ex;
                return false;
            }
            finally
            {
                // Runs whether the send succeeds or fails, so the message and its alternate views
                // are always disposed.
                email.Dispose();
            }

        }
        #endregion

        /// <summary>
        /// For a new entity, returns an action that enables each key field whose form value is
        /// blank. Existing entities get an empty list, and the method returns null if anything
        /// throws.
        /// </summary>
        public static List<FormAction> UnlockKeyFieldsLoadProcess(FormSender aSender, ref ProcessHelper Ret)
        {
            try
            {
                OBRIVIA.Objects.EntityObject Entity = aSender.Entity;
                List<FormAction> CustomActions = new List<FormAction>();

                if (Entity.IsNew)
                {
                    foreach (string s in Entity.KeyCollection.Keys)
                    {
                        if (Utilities.General.Util.IsBlank(aSender.FormValues[s]))
                        {
                            CustomActions.Add(new FormAction() { PropertyName = s, changeEnabled = true, newEnabled = true });
                        }
                    }
                }

                Ret.Success = true;
                return CustomActions;
            }
            catch (Exception Ex)
            {
                Ret.Success = false;
                Ret.LastException = Ex;
                return null;
            }
        }

        /// <summary>
        /// Called with a blank PropertyName to apply every rule, for example on load, or with the
        /// name of the changed field to apply only the blocks that depend on it. Lookup SQL and
        /// view column lists follow ObjectName and the two view names. Visibility and required
        /// flags follow the Advanced, Editable, WithGroups and ShowItemsWithoutGroup values. The
        /// method returns null if anything throws.
        /// </summary>
        public static List<FormAction> ProcessDependeciesTimeline(FormSender aSender, ref ProcessHelper Ret)
        {
            try
            {

                List<FormAction> CustomActions = new List<FormAction>();
                List<string> lProperties = new List<string>();
                // The lookup SQL is filtered by the chosen object name with single quotes doubled.
                // A null ObjectName concatenates as empty, giving "ObjectName = ''".
                if (Utilities.General.Util.IsBlank(aSender.PropertyName) || aSender.PropertyName == "ObjectName")
                {
                    lProperties.AddRange(new List<string> { "GroupViewName", "ItemViewName", "PropertyDescrip", "PropertyStartDate", "PropertyEndDate", "PropertyGroup" });
                    foreach (string s in lProperties)
                    {

                        CustomActions.Add(new FormAction() { PropertyName = s, changeSQL = true, newSQL = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(
                                                                    Utilities.SQL.SQLUtilities.AddWhere(GlobalVars.ConfToken.ObjectsConfiguration["SysTimeline_Setting"].Properties[s]._SQlSentence, 
                                                                                    "ObjectName = '" + aSender.FormValues["ObjectName"]?.ToString()?.Replace("'", "''") + "'", true))});

                    }

                }

                if (Utilities.General.Util.IsBlank(aSender.PropertyName) || aSender.PropertyName == "ObjectName" || aSender.PropertyName == "GroupViewName" || aSender.PropertyName == "ItemViewName")
                {
                    // Column lists need an object to read views from. Without ObjectName none of
                    // the group or item column actions are produced.
                    if (!Utilities.General.Util.IsBlank(aSender.FormValues["ObjectName"]))
                    {
                        OBRIVIA.Objects.EntityObject ObjectEntity = new OBRIVIA.Objects.EntityObject(aSender.FormValues["ObjectName"].ToString(), GlobalVars.ConfToken);
                        if (Utilities.General.Util.IsBlank(aSender.PropertyName) || aSender.PropertyName == "ObjectName" || aSender.PropertyName == "GroupViewName")
                        {
                            lProperties.Clear();
                            lProperties.AddRange(new List<string> { "GroupIdField", "GroupDescripField", "GroupClassNameField", "GroupStyleField" });
                            foreach (string prop in lProperties)
                            {
                                CustomActions.Add(new FormAction()
                                {
                                    PropertyName = prop,
                                    changeSQL = true,
                                    newSqlItems = ObjectEntity.GetViewColumnsNames((Utilities.General.Util.IsBlank(aSender.FormValues["GroupViewName"]) || aSender.PropertyName == "ObjectName") ? 
                                                                                                   null : aSender.FormValues["GroupViewName"].ToString(), 
                                                                                                   GlobalVars.ConfToken.ObjectsConfiguration["sysTimeline_Setting"].Properties[prop].SQLValueField)
                                });
                            }
                        }

                        if (Utilities.General.Util.IsBlank(aSender.PropertyName) || aSender.PropertyName == "ObjectName" || aSender.PropertyName == "ItemViewName")
                        {
                            lProperties.Clear();
                            lProperties.AddRange(new List<string> { "ItemDescripField", "ItemGroupField", "ItemStartDateField", "ItemEndDateField", "ItemEditableField", "ItemClassNameField", "ItemStyleField", "ItemTypeField" });
                            foreach (string prop in lProperties)
                            {
                                CustomActions.Add(new FormAction()
                                {
                                    PropertyName = prop,
                                    changeSQL = true,
                                    newSqlItems = ObjectEntity.GetViewColumnsNames((Utilities.General.Util.IsBlank(aSender.FormValues["ItemViewName"]) || aSender.PropertyName == "ObjectName") ? 
                                                                                                    null : aSender.FormValues["ItemViewName"].ToString(),
                                                                                                    GlobalVars.ConfToken.ObjectsConfiguration["sysTimeline_Setting"].Properties[prop].SQLValueField)
                                });
                            }
                        }
                    }
                }

                // The condition !Advanced || (Editable && Advanced) reduces to !Advanced ||
                // Editable. With Advanced false the fields are shown, and with Advanced true and
                // Editable false they are hidden. Convert.ToBoolean(null) gives false.
                if (Utilities.General.Util.IsBlank(aSender.PropertyName) || aSender.PropertyName == "Advanced" || aSender.PropertyName == "Editable")
                {
                    lProperties.Clear();
                    lProperties.AddRange(new List<string> { "PropertyDescrip", "PropertyStartDate", "PropertyEndDate" });
                    foreach (string s in lProperties)
                    {
                        CustomActions.Add(new FormAction()
                        {
                            PropertyName = s,
                            changeVisibility = true,
                            newVisibility = (!Convert.ToBoolean(aSender.FormValues["Advanced"]) || (Convert.ToBoolean(aSender.FormValues["Editable"]) && Convert.ToBoolean(aSender.FormValues["Advanced"]))),
                            changeRequired = (s != "PropertyEndDate"),
                            newRequired = (!Convert.ToBoolean(aSender.FormValues["Advanced"]) || (Convert.ToBoolean(aSender.FormValues["Editable"]) && Convert.ToBoolean(aSender.FormValues["Advanced"])))
                        });

                    }
                    lProperties.Clear();
                    // These two fields are shown only when Editable and Advanced are both true.
                    lProperties.AddRange(new List<string> { "separator5", "ItemEditableField" });
                    foreach (string s in lProperties)
                    {
                        CustomActions.Add(new FormAction()
                        {
                            PropertyName = s,
                            changeVisibility = true,
                            newVisibility = (Convert.ToBoolean(aSender.FormValues["Editable"]) && Convert.ToBoolean(aSender.FormValues["Advanced"]))
                        });

                    }
                }


                // The group fields are shown when Advanced and WithGroups are both true. All but
                // GroupClassNameField, GroupStyleField and GroupContentTemplate become required
                // under the same condition.
                if (Utilities.General.Util.IsBlank(aSender.PropertyName) || aSender.PropertyName == "Advanced" || aSender.PropertyName == "WithGroups")
                {
                    lProperties.Clear();
                    lProperties.AddRange(new List<string> { "separator2", "GroupViewName", "GroupIdField", "GroupDescripField",
                                                           "GroupClassNameField", "GroupStyleField", "GroupContentTemplate", "ItemGroupField"});
                    foreach (string s in lProperties)
                    {
                        CustomActions.Add(new FormAction()
                        {
                            PropertyName = s,
                            changeVisibility = true,
                            newVisibility = (Convert.ToBoolean(aSender.FormValues["Advanced"]) && Convert.ToBoolean(aSender.FormValues["WithGroups"])),
                            changeRequired = (s != "GroupClassNameField" && s != "GroupStyleField" && s != "GroupContentTemplate"),
                            newRequired = (Convert.ToBoolean(aSender.FormValues["Advanced"]) && Convert.ToBoolean(aSender.FormValues["WithGroups"])),
                        });

                    }
                }

                // Uses the reduced condition (!Advanced || Editable) && WithGroups for both
                // visibility and required.
                if (Utilities.General.Util.IsBlank(aSender.PropertyName) || aSender.PropertyName == "Advanced" || aSender.PropertyName == "Editable" || aSender.PropertyName == "WithGroups")
                {
                    CustomActions.Add(new FormAction()
                    {
                        PropertyName = "PropertyGroup",
                        changeVisibility = true,
                        newVisibility = ((!Convert.ToBoolean(aSender.FormValues["Advanced"]) || (Convert.ToBoolean(aSender.FormValues["Editable"]) && Convert.ToBoolean(aSender.FormValues["Advanced"]))) && Convert.ToBoolean(aSender.FormValues["WithGroups"])),
                        changeRequired = true,
                        newRequired = ((!Convert.ToBoolean(aSender.FormValues["Advanced"]) || (Convert.ToBoolean(aSender.FormValues["Editable"]) && Convert.ToBoolean(aSender.FormValues["Advanced"]))) && Convert.ToBoolean(aSender.FormValues["WithGroups"]))
                    });
                }

                
                // Depends only on Editable and WithGroups, so Advanced is not in its trigger list.
                if (Utilities.General.Util.IsBlank(aSender.PropertyName) || aSender.PropertyName == "Editable" || aSender.PropertyName == "WithGroups")
                {
                    CustomActions.Add(new FormAction()
                    {
                        PropertyName = "ShowItemsWithoutGroup",
                        changeVisibility = true,
                        newVisibility = (Convert.ToBoolean(aSender.FormValues["Editable"]) && Convert.ToBoolean(aSender.FormValues["WithGroups"])),
                    });
                }

                // Both fields are shown and required only when Editable, WithGroups and
                // ShowItemsWithoutGroup are all true.
                if (Utilities.General.Util.IsBlank(aSender.PropertyName) || aSender.PropertyName == "Editable" || aSender.PropertyName == "WithGroups" || aSender.PropertyName == "ShowItemsWithoutGroup")
                {
                    lProperties.Clear();
                    lProperties.AddRange(new List<string> { "TitleItemsWithoutGroup", "LayoutName" });
                    foreach (string s in lProperties)
                    {
                        CustomActions.Add(new FormAction()
                        {
                            PropertyName = s,
                            changeVisibility = true,
                            newVisibility = (Convert.ToBoolean(aSender.FormValues["Editable"]) ) &&
                                            Convert.ToBoolean(aSender.FormValues["WithGroups"]) && Convert.ToBoolean(aSender.FormValues["ShowItemsWithoutGroup"]),
                            changeRequired = true,
                            newRequired = (Convert.ToBoolean(aSender.FormValues["Editable"])) &&
                                            Convert.ToBoolean(aSender.FormValues["WithGroups"]) && Convert.ToBoolean(aSender.FormValues["ShowItemsWithoutGroup"])
                        });
                    }
                }

                Ret.Success = true;
                return CustomActions;
            }
            catch (Exception Ex)
            {
                // Callers receive null rather than a partial list when any rule throws, for
                // example on a missing configuration property.
                Ret.Success = false;
                Ret.LastException = Ex;
                return null;
            }
        }

    }
}
