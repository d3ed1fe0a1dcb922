/*
 * Helpers shared by the upload and view code: resolving a module definition into a final SQL
 * sentence and object filter, writing an uploaded file under a configured root folder, and filling
 * {{name}} placeholders. GetModuleInfo fills placeholders in stages: first from the user's default
 * variables, then from a loaded entity, then from caller defaults through ParseTextWithDefaults.
 * After that it appends the filters to the SQL. RoothPath validates the file name and folder,
 * expands placeholders in the folder, picks a free file name and writes the decoded bytes.
 */
using System;
using System.IO;
using OBRIVIA.Environment;
using OBRIVIA.Web;
using OBRIVIA.Objects;
using OBRIVIA.Utilities.General;
using OBRIVIA.Security;
using OBRIVIA.Localization;
using OBRIVIA.Exceptions;
using OBRIVIA.Data;
using OBRIVIA.Processing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Objects.Settings;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Text.RegularExpressions;

namespace OBRIVIA.UI
{
	public class Utils
	{
		/// <summary>
		/// Returns the module from GetModule with SQLSentence rewritten, and writes the resolved
		/// object name and filter back through the ref parameters, so a module without its own
		/// ObjectName hands back an empty name.
		/// </summary>
		public static ModuleDefinition GetModuleInfo(ref string ObjectName, ref string ObjectWhere, string ModuleName, string PageName, KeyValuePairs[] Defaults = null)
		{

			try
			{

            string objectname_aux = "";
            string objectwhere_aux = "";
				ModuleDefinition module = GlobalVars.ConfToken.EnvironmentSettings.GetModule(ModuleName, Defaults);


				string SQLSentence = module.SQLSentence;
				string pagefilter_aux = "";

				if (ObjectName == null) ObjectName = "";
				if (ObjectWhere == null) ObjectWhere = "";

				if (!Util.IsBlank(module.ObjectName))
				{
					objectname_aux = module.ObjectName;
				}

				if (!Util.IsBlank(PageName))
				{
					pagefilter_aux = module.GetPageFilter(PageName);
				}

				if (!Util.IsBlank(module.ObjectFilter))
				{
					objectwhere_aux = module.ObjectFilter;
				}
				// Only a value that is exactly the placeholder, in any case, takes the caller's
				// value; e.g. an ObjectFilter of "{{ObjectWhere}}" with ObjectWhere "Id=5" becomes
				// "Id=5".
				if (objectname_aux.ToLower() == "{{objectname}}")
					objectname_aux = ObjectName;
				if (objectwhere_aux.ToLower() == "{{objectwhere}}")
					objectwhere_aux = ObjectWhere;

				if (!Util.IsBlank(SQLSentence) && SQLSentence.Contains("{{") )
				{
					SQLSentence = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(SQLSentence);
				}
				if (!Util.IsBlank(objectname_aux) && objectname_aux.Contains("{{"))
				{
					objectname_aux = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(objectname_aux);	
				}
				if (!Util.IsBlank(objectwhere_aux) && objectwhere_aux.Contains("{{"))
				{ 
					objectwhere_aux = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(objectwhere_aux);
				}
				if (!Util.IsBlank(pagefilter_aux) && pagefilter_aux.Contains("{{"))
				{
					pagefilter_aux = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(pagefilter_aux);
				}

				// Tokens left after the user's default variables are filled from the entity named
				// by the caller's object name and filter, which is loaded only when both are
				// given, and then, for the SQL and the filter only, from Defaults.
				if (objectname_aux.Contains("{{") || objectwhere_aux.Contains("{{") || pagefilter_aux.Contains("{{") || SQLSentence.Contains("{{"))
				{
					if (!Util.IsBlank(ObjectName) && !Util.IsBlank(ObjectWhere))
					{
						EntityObject entity = new EntityObject(ObjectName, ObjectWhere, GlobalVars.ConfToken);
						if (objectname_aux.Contains("{{"))
						{
							objectname_aux = entity.ParseString(objectname_aux);
						}
						if (objectwhere_aux.Contains("{{"))
						{
							objectwhere_aux = entity.ParseString(objectwhere_aux);
						}
						if (pagefilter_aux.Contains("{{"))
						{
							pagefilter_aux = entity.ParseString(pagefilter_aux);
						}
						if (SQLSentence.Contains("{{"))
						{
							SQLSentence = entity.ParseString(SQLSentence);
						}
					}
					if (!Util.IsBlank(Defaults) && SQLSentence.Contains("{{"))
					{
						SQLSentence = ParseTextWithDefaults(SQLSentence, Defaults);
					}
					if (!Util.IsBlank(Defaults) && objectwhere_aux.Contains("{{"))
					{
						objectwhere_aux = ParseTextWithDefaults(objectwhere_aux, Defaults);
					}
				}

				// Remaining literal {{objectname}} and {{objectwhere}} tokens in the SQL take the
				// resolved values.
				if (!Util.IsBlank(SQLSentence) && SQLSentence.Contains("{{"))
				{
					SQLSentence = SQLSentence.ReplaceStr("{{objectname}}", objectname_aux);
					SQLSentence = SQLSentence.ReplaceStr("{{objectwhere}}", objectwhere_aux);

				}


				if (!Util.IsBlank(SQLSentence) && !Util.IsBlank(objectwhere_aux))
				{
					SQLSentence = SQLSentence.AddWhere(objectwhere_aux);
				}
				// The page filter is appended after the object filter and replaces the filter
				// handed back to the caller.
				if (!Util.IsBlank(SQLSentence) && !Util.IsBlank(pagefilter_aux))
				{
					SQLSentence = SQLSentence.AddWhere(pagefilter_aux);
					objectwhere_aux = pagefilter_aux;
				}

				module.SQLSentence = SQLSentence;

				ObjectWhere = objectwhere_aux;
				ObjectName = objectname_aux;

				return module;

			}
			catch (Exception ex)
			{
				throw (new OBRIVIA.Exceptions.LocalizedException(ex, "Error in getModuleInfo", LocalizedException.SeverityTypes.Exception));
			}


		}

      /// <summary>
      /// The returned path depends on RootPathType: the virtual root plus the name for RelativePath
      /// and SettingsPath, only the file name for AbsolutePath, and the full physical path for
      /// FullPath.
      /// </summary>
      public static string RoothPath(string RootPath, string RootPathType, string Base64, string Name, KeyValuePairs[] FormValues)
      {
         int n = 0;
         // Rejects names that carry any folder part, as well as "." and "..", so the name cannot
         // point into another folder.
         if (Util.IsBlank(Name) || Name.IndexOfAny(new[] { '/', '\\' }) >= 0 || Name != Path.GetFileName(Name) || Name.Trim() == "." || Name.Trim() == "..")
         {
            throw (new OBRIVIA.Exceptions.LocalizedException("Invalid file name", LocalizedException.SeverityTypes.Exception));
         }
         // Adds a trailing separator in the style the path already uses, so the file name can be
         // appended directly, e.g. "docs" becomes "docs/".
         if (!RootPath.EndsWith("/") && !RootPath.EndsWith(@"\"))
         {
            if (RootPath.Contains(@"\"))
            {
               RootPath = RootPath + @"\";
            }
            else
            {
               RootPath = RootPath + @"/";
            }
         }

         // Relative and settings roots are made app-relative with "~/" or "~\", e.g. "docs/"
         // becomes "~/docs/"; absolute and full paths are left as given.
         if (RootPathType != "AbsolutePath" && RootPathType != "FullPath")
         {
            if (!RootPath.StartsWith("~/") && !RootPath.StartsWith(@"~\"))
            {
               if (RootPath.Contains(@"\"))
               {
                  RootPath = @"~\" + RootPath;
               }
               else
               {
                  RootPath = "~/" + RootPath;
               }
            }
         }


			// Form values fill {{Key}} tokens before the user's default variables do, e.g.
			// "~/files/{{Id}}/" with Id 7 becomes "~/files/7/"; pairs with a null value are
			// skipped, and their tokens stay.
			string newPairs = RootPath;
			if (FormValues != null)
			{
			    foreach (KeyValuePairs _pair in FormValues)
			    {
					 
					 if (_pair.Value != null)
					 {
						 newPairs = newPairs.ReplaceStr("{{" + _pair.Key + "}}", _pair.Value.ToString());
					 }
			    }
				 
			}

		   RootPath = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(newPairs);

		   // The check runs after placeholder expansion, so a value that brings in a ".." segment
		   // is also refused.
		   if (HasParentSegment(RootPath))
		   {
			   throw (new OBRIVIA.Exceptions.LocalizedException("Invalid folder path", LocalizedException.SeverityTypes.Exception));
		   }

		   switch (RootPathType)
         {
            case "RelativePath":
               if (!Directory.Exists(GlobalVars.ConfToken.MapFrontPath(RootPath)))
               {
                  Directory.CreateDirectory(GlobalVars.ConfToken.MapFrontPath(RootPath));
               }
               string n2 = Name;
               // Appends _1, _2 and so on before the extension until the name is free, e.g.
               // "report.PDF" becomes "report_1.pdf" if the original exists; only renamed names
               // get a lowercased extension, and a colliding name with no dot makes Substring
               // throw.
               while (System.IO.File.Exists(GlobalVars.ConfToken.MapFrontPath(RootPath + n2)))
               {
                  n = n + 1;
                  n2 = Name.Substring(0, Name.LastIndexOf(".")) + "_" + n.ToString() + Name.Substring(Name.LastIndexOf(".")).ToLower();
               }
               // Save file
               byte[] data = Convert.FromBase64String(Base64);
               // Invalid Base64 makes FromBase64String throw a FormatException, after the folder
               // has already been created.
               System.IO.File.WriteAllBytes(GlobalVars.ConfToken.MapFrontPath(RootPath + n2), data);
               return RootPath + n2;
            case "SettingsPath":
               // Same steps as RelativePath, but mapped through MapDocumentPath instead of
               // MapFrontPath.
               if (!Directory.Exists(GlobalVars.ConfToken.MapDocumentPath(RootPath)))
               {
                  Directory.CreateDirectory(GlobalVars.ConfToken.MapDocumentPath(RootPath));
               }
               n2 = Name;
               while (System.IO.File.Exists(GlobalVars.ConfToken.MapDocumentPath(RootPath + n2)))
               {
                  n = n + 1;
                  n2 = Name.Substring(0, Name.LastIndexOf(".")) + "_" + n.ToString() + Name.Substring(Name.LastIndexOf(".")).ToLower();
               }
               // Save file
               data = Convert.FromBase64String(Base64);
               System.IO.File.WriteAllBytes(GlobalVars.ConfToken.MapDocumentPath(RootPath + n2), data);
               return RootPath + n2;
            case "AbsolutePath":
               // Absolute and full roots are used as physical paths after another ParseDefaultVars
               // pass; the two cases differ only in what they return.
               if (!Directory.Exists(GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(RootPath)))
               {
                  Directory.CreateDirectory(GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(RootPath));
               }
               n2 = Name;
               while (System.IO.File.Exists(GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(RootPath) + n2))
               {
                  n = n + 1;
                  n2 = Name.Substring(0, Name.LastIndexOf(".")) + "_" + n.ToString() + Name.Substring(Name.LastIndexOf(".")).ToLower();
               }
               // Save file
               data = Convert.FromBase64String(Base64);
               System.IO.File.WriteAllBytes(GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(RootPath) + n2, data);
               return (RootPathType == "AbsolutePath") ? n2 : GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(RootPath) + n2;
            case "FullPath":
               if (!Directory.Exists(GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(RootPath)))
               {
                  Directory.CreateDirectory(GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(RootPath));
               }
               n2 = Name;
               while (System.IO.File.Exists(GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(RootPath) + n2))
               {
                  n = n + 1;
                  n2 = Name.Substring(0, Name.LastIndexOf(".")) + "_" + n.ToString() + Name.Substring(Name.LastIndexOf(".")).ToLower();
               }
               // Save file
               data = Convert.FromBase64String(Base64);
               System.IO.File.WriteAllBytes(GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(RootPath) + n2, data);
               return  GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(RootPath) + n2;
            default:
               throw (new OBRIVIA.Exceptions.LocalizedException("Error Root Path Type", LocalizedException.SeverityTypes.Exception));
         }
      }

		private static bool HasParentSegment(string value)
		{
			// Splits on both separator styles and trims each segment, so "a/../b" and "a\ ..\b"
			// match while "a/..b" does not.
			return value != null && Array.Exists(value.Split('/', '\\'), s => s.Trim() == "..");
		}

		/// <summary>
		/// Fills {{name}} tokens first with the user's default variables and then with matching
		/// Defaults keys; tokens with no matching key stay as they are.
		/// </summary>
		public static string ParseTextWithDefaults(string Text,KeyValuePairs[] Defaults)
		{
	
			BaseCollection collectionDefaults = new BaseCollection();
			if(Defaults != null)
			{
				foreach (KeyValuePairs pair in Defaults)
				{
					collectionDefaults.Add(pair.Key,pair.Value);
				}
			}
			
			Regex re = new Regex("{{([^{}]+)}}");
	
			if(Text.Contains("{{"))
			{
				Text = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(Text);
				
				if(Text.Contains("{{"))
				{
					foreach (Match match in re.Matches(Text))
					{
						if (collectionDefaults.ContainsKey(match.Value.TrimStart('{').TrimEnd('}')))
						{
							// Replace swaps every copy of the token, and a key whose value is null
							// removes the token.
							Text = Text.Replace(match.Value, collectionDefaults[match.Value.TrimStart('{').TrimEnd('}')]?.ToString());
						}
					}
				}
			}
			// Turns a quoted null into a SQL null, e.g. "Status='{{S}}'" with S set to "null" ends
			// as "Status=null"; this also runs when the text had no tokens.
			return Text.Replace("'null'", "null");
		}

		public class XSLHelper
		{
			public string Translate(object str)
			{

				// Translates the object's text in the shared area; a null argument makes ToString
				// throw.
				return new Translator().Translate(str.ToString(), eTranslation_Areas.shared);

			}

		}
	}
}
