/*
 * Receives a file as Base64 text, checks its extension against a list of allowed extensions read
 * from the configuration database, and passes accepted files to Utils.RoothPath, which writes them
 * and returns the stored path. When an object name is given, the list comes from the property's
 * ExtensionId; otherwise it is a fixed admin or general list, chosen by the current user's role.
 * GetConfig resolves a module through Utils.GetModuleInfo and returns only its CSS, script and
 * path. Every failure reaches the caller as a LocalizedException.
 */
using System;
using System.IO;
using System.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.Utilities.General;
using OBRIVIA.Security;
using OBRIVIA.Localization;
using OBRIVIA.Data;
using OBRIVIA.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OBRIVIA.Utilities.SQL;
using System.Web;
using System.Linq;

namespace OBRIVIA.UI
{
	public class Upload
	{
		
		public static UploadResult UploadFile(string Base64, string Name, string Path, string Mode, string ObjectName, string PropertyName,  KeyValuePairs[] FormValues)
		{
				
			Impersonate i = new Impersonate();
			DataManager dm = null;
			Boolean allow = true;
			try
			{
				if (ObjectName != null)
				{
					OBRIVIA.Objects.Settings.ObjectProperty prop = Edit.GetPropConfig(Mode,ObjectName,PropertyName);
					dm = new DataManager("ConfConnectionString");
					String WhiteList = Convert.ToString(dm.GetValue("Select Extensions.Extensions From Extensions WHERE ExtensionId = '" + Convert.ToString((object)prop.ExtensionId).Replace("'", "''") + "' ;"));
					String[] WhiteListPos = WhiteList.ToLower().Split('|');
					// Takes the text from the last dot, dot included, so "Photo.JPG" yields ".jpg"
					// to match the lowercased list entries; a name with no dot makes Substring
					// throw, and the catch below rewraps that.
					String FileExtension = Name.Substring(Name.LastIndexOf(".")).ToLower();
					// A stored list of exactly ".*" accepts every extension; otherwise the list is
					// split on '|', e.g. ".pdf|.docx".
					if (WhiteListPos.Contains(FileExtension) | WhiteList == ".*")
					{
						allow = true;
					}
					else
					{
						allow = false;
					}
					if (allow)
					{
						// This check runs even after the list accepted the extension, so it also
						// overrides a ".*" list.
						if (File.IsServerExecutable(Name))
							throw (new OBRIVIA.Exceptions.LocalizedException("You cannot upload a file with a server executable extension", LocalizedException.SeverityTypes.Exception));
						UploadResult _aux = new UploadResult();
						return (UploadResult)i.startImpersonation(() =>
						{
							// An empty Path writes nothing: the result comes back with uploadError
							// set and a null path instead of an exception.
							if (Path.Length > 0)
							{
								_aux.path = Utils.RoothPath(Path,prop.RootPathType, Base64, Name, FormValues);
							}
							else
							{
								_aux.uploadError = true;
							}
							return _aux;
						});
					}
					else
					{
						throw (new OBRIVIA.Exceptions.LocalizedException("File extension not accepted.", LocalizedException.SeverityTypes.Exception));
					}
				}
				else
				{
					dm = new DataManager("ConfConnectionString");
					String WhiteList = "";
					// Administrators get the 'sysWhiteListAdmin' list and everyone else
					// 'sysWhiteList'; without a property config the file always goes to a
					// RelativePath root.
					if (GlobalVars.ConfToken.UserSecurity.IsAdministrator == true)
					{
						WhiteList = Convert.ToString(dm.GetValue("Select Extensions.Extensions From Extensions WHERE ExtensionId = 'sysWhiteListAdmin' ;"));
					}
					else
					{
						WhiteList = Convert.ToString(dm.GetValue("Select Extensions.Extensions From Extensions WHERE ExtensionId = 'sysWhiteList' ;"));
					}
					String[] WhiteListPos = WhiteList.ToLower().Split('|');
					String FileExtension = Name.Substring(Name.LastIndexOf(".")).ToLower();
					if (WhiteListPos.Contains(FileExtension) | WhiteList == ".*")
					{
						allow = true;
					}
					else
					{
						allow = false;
					}
					if (allow)
					{
						if (File.IsServerExecutable(Name))
							throw (new OBRIVIA.Exceptions.LocalizedException("You cannot upload a file with a server executable extension", LocalizedException.SeverityTypes.Exception));
						UploadResult _aux = new UploadResult();
						return (UploadResult)i.startImpersonation(() =>
						{
							if (Path.Length > 0)
							{
								_aux.path = Utils.RoothPath(Path,"RelativePath", Base64, Name, FormValues);
							}
							else
							{
								_aux.uploadError = true;
							}
							return _aux;
						});
					}
					else
					{
						throw (new OBRIVIA.Exceptions.LocalizedException("File extension not accepted.", LocalizedException.SeverityTypes.Exception));
					}
				}
			}
			catch (Exception ex)
			{
				// Wraps every failure, including the localized rejections thrown above, in a new
				// LocalizedException.
				throw (new OBRIVIA.Exceptions.LocalizedException(ex, LocalizedException.SeverityTypes.Exception));
			}
			finally
			{
				// dm is still null if GetPropConfig failed before the connection was opened.
				if (dm != null)
				{
					dm.Close();
				}
			}
		}

		public static UploadConfig GetConfig(string ObjectName, string ObjectWhere, string ModuleName, string PageName)
		{
		       
			try
			{
				// ObjectName and ObjectWhere are rewritten through ref by GetModuleInfo, but only
				// the module's CSS, script and path are returned.
				OBRIVIA.Environment.ModuleDefinition def = Utils.GetModuleInfo(ref ObjectName, ref ObjectWhere, ModuleName, PageName);
				return new UploadConfig()
				{
					cssText = def.CssText,
					scriptText = def.ScriptText,
					path = def.Path
				};
			}
			catch (Exception ex)
			{
				throw (new OBRIVIA.Exceptions.LocalizedException(ex, LocalizedException.SeverityTypes.Exception));
			}
		}

		public class UploadConfig
		{
			public string cssText;
			public string scriptText;
			public string path;
		}

		public class UploadResult
		{
			public string path;
			public Boolean uploadError;

		}
	}
}
