/*
 * Saves an uploaded Base64 image to disk under a storage location configured per object and
 * property. It returns the stored path and a display text, which is either that path or a download
 * link. The file's extension is checked against the property's allowed list before anything else
 * happens. Ordinary objects get a sanitized, non-colliding ".png" name built from a templated root
 * path. "sysObjectImage" overwrites the caller-supplied CurrentValue after it passes path checks.
 * All file work runs inside the impersonation delegate.
 */
using System;
using System.Text.RegularExpressions;
using norbeDor.Models.ui;
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Security;
using OBRIVIA.Utilities;
using OBRIVIA.Utilities.General;
using OBRIVIA.Web;
using System.Linq;

namespace OBRIVIA.UI
{
    public class Image
	{
		#region SaveFile
        /// <summary>
        /// Name supplies the extension checked against the allowed list, while FileName supplies
        /// the stored name. Any failure, including those of validation, comes back as a
        /// LocalizedException raised by the catch below.
        /// </summary>
        public static ImageControllerModel.ImageRetHelper SaveFile(string Mode, string ObjectName, string PropertyName, string FileName, string Base64, string CurrentValue, Utilities.General.KeyValuePairs[] FormValues, string Name)
		{
            // The file writes run in the delegate passed to startImpersonation; its object result
            // is cast back to ImageRetHelper.
            Impersonate impersonate = new Impersonate();
            ImageControllerModel.ImageRetHelper ret = new ImageControllerModel.ImageRetHelper();
			DataManager dm = new DataManager();
			try
            {
				ObjectProperty op = Edit.GetPropConfig(Mode, ObjectName, PropertyName);
                dm = new DataManager("ConfConnectionString", false, null, null, null);
				// Reads the pipe-separated extension list for the property, such as ".jpg|.png".
				string sExtension = dm.GetValue($@"Select Extensions.Extensions From Extensions WHERE ExtensionId = '{op.ExtensionId}' ;").ToString();
 				string[] extensions = sExtension.ToLower().Split('|');
				// The list is lowercased and compared with Name's lowercased suffix from the last
				// dot, so "Photo.JPG" matches ".jpg". The exact value ".*" accepts any name; a
				// Name without a dot makes Substring throw, which the catch wraps.
				if(extensions.Contains(Name.Substring(Name.LastIndexOf(".")).ToLower())|| sExtension ==".*")
                {
					// Removes any run of characters outside the pattern's allowed set from
					// FileName.
					Regex rgx = new Regex("[^\\w- .]+");
					string rootpath = op.RootPath; 
					return (ImageControllerModel.ImageRetHelper) impersonate.startImpersonation(() =>
					{
						byte[] stream = Convert.FromBase64String(Base64);
						if(ObjectName != "sysObjectImage")
						{
							// ".png" is always appended whatever the upload was, so "a b!" becomes
							// "a b.png".
							FileName = rgx.Replace(FileName, "") + ".png";
							// Collision counter shared by the three path cases: if "x.png" exists,
							// "x_1.png", then "x_2.png" and so on are tried.
							int contador = 0;
							if (rootpath.Length!=0)
							{
								// Adds a trailing separator in the style the path already uses, so
								// the file name can be concatenated directly.
								if (!rootpath.EndsWith("/") && !rootpath.EndsWith(@"\"))
								{
									if (rootpath.Contains(@"\"))
										rootpath = rootpath + @"\";
									else
										rootpath = rootpath + @"/";
								}
								// Types other than AbsolutePath and FullPath get a "~/" or "~\"
								// prefix so they map from the application root.
								if(op.RootPathType != "AbsolutePath" & op.RootPathType != "FullPath" && !rootpath.StartsWith("~/")  && !rootpath.StartsWith(@"~\") )
								{
									if (rootpath.Contains(@"\"))
										rootpath = @"~\" + rootpath ;
									else
										rootpath = "~/" + rootpath ;
								}

								string auxrootpath = rootpath;
								if (FormValues!=null)
								{
									foreach (var item in FormValues)
									{
										if (item.Value!=null)
										{
											string itemValue = item.Value.ToString();
											// A form value containing a ".." segment is rejected
											// only when its "{{Key}}" placeholder actually occurs
											// in the root path.
											if (auxrootpath.Contains("{{" + item.Key + "}}") && HasParentSegment(itemValue))
												throw new LocalizedException("Invalid path value.", LocalizedException.SeverityTypes.Error);
											auxrootpath = Util.ReplaceStr(auxrootpath, "{{" + item.Key + "}}", itemValue   );
										}
									}
								}
								// The path with placeholders filled is then passed through
								// ParseDefaultVars before any directory is mapped or created.
								rootpath = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(auxrootpath);
								switch (op.RootPathType)
								{
									case "RelativePath":
										// Each case maps the root its own way, creates the
										// directory if needed, and probes for the first free file
										// name.
										if (!System.IO.Directory.Exists(GlobalVars.ConfToken.MapFrontPath(rootpath)))
											System.IO.Directory.CreateDirectory(GlobalVars.ConfToken.MapFrontPath(rootpath));
										string newFileName = FileName;
										while(System.IO.File.Exists(GlobalVars.ConfToken.MapFrontPath(rootpath + newFileName)))
										{
											contador++; 
											newFileName = FileName.Substring(0, FileName.LastIndexOf(".")) + "_" + contador.ToString() + FileName.Substring(FileName.LastIndexOf(".")).ToLower();
										}
										ret.Value = rootpath + newFileName;	
										break;
									case "SettingsPath":
										if (!System.IO.Directory.Exists(GlobalVars.ConfToken.MapImagePath(rootpath)))
											System.IO.Directory.CreateDirectory(GlobalVars.ConfToken.MapImagePath(rootpath));
										newFileName = FileName;
										while(System.IO.File.Exists(GlobalVars.ConfToken.MapImagePath(rootpath + newFileName)))
										{
											contador++; 
											newFileName = FileName.Substring(0, FileName.LastIndexOf(".")) + "_" + contador.ToString() + FileName.Substring(FileName.LastIndexOf(".")).ToLower();
										}
										ret.Value = rootpath + newFileName;
										break;
									case "AbsolutePath":
									case "FullPath":
										if (!System.IO.Directory.Exists(GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(rootpath)))
											System.IO.Directory.CreateDirectory(GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(rootpath));
										newFileName = FileName;
										while(System.IO.File.Exists(GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(rootpath) + newFileName))
										{
											contador++; 
											newFileName = FileName.Substring(0, FileName.LastIndexOf(".")) + "_" + contador.ToString() + FileName.Substring(FileName.LastIndexOf(".")).ToLower();
										}
										// AbsolutePath stores only the file name, and the write
										// step rejoins it with the root; FullPath stores the
										// complete path.
										ret.Value = op.RootPathType == "AbsolutePath" ? newFileName :  GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(rootpath) + newFileName; 
										break;
									default:
										throw new  LocalizedException("Error Root Path Type", LocalizedException.SeverityTypes.Error);
								}
							}
							else
							{
                                // An empty configured root returns this marker value and writes
                                // nothing.
                                ret.Value = "errorrootpath";
                                return ret;
							}
						}
						else
						{
							// CurrentValue must be non-null, must have no ".." segment, and must
							// not be rooted unless the type is FullPath. For FullPath it must
							// start, ignoring case, with the expanded root text before its first
							// "{{" placeholder.
							if (CurrentValue == null || HasParentSegment(CurrentValue)
								|| (op.RootPathType != "FullPath" && System.IO.Path.IsPathRooted(CurrentValue))
								|| (op.RootPathType == "FullPath" && !CurrentValue.StartsWith(GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(rootpath.Split(new[] { "{{" }, StringSplitOptions.None)[0]), StringComparison.OrdinalIgnoreCase)))
								throw new LocalizedException("Invalid path value.", LocalizedException.SeverityTypes.Error);
							ret.Value = CurrentValue;
						}
						// RelativePath returns the stored path as Text; the other types return a
						// download link that keeps the file and expires after one hour.
						switch (op.RootPathType)
						{
							case "RelativePath":
								System.IO.File.WriteAllBytes(GlobalVars.ConfToken.MapFrontPath(ret.Value), stream);
								ret.Text = ret.Value;
								break;
							case "SettingsPath":
                                System.IO.File.WriteAllBytes(GlobalVars.ConfToken.MapImagePath(ret.Value), stream);
                                Download dt = new Download { DeleteAfterDownload = false, ExpiredDate = DateTime.Now.AddHours(1), Path = GlobalVars.ConfToken.MapImagePath(ret.Value) };
                                ret.Text = dt.GetLink(false);
                                break;
							case "AbsolutePath":
								System.IO.File.WriteAllBytes(GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(rootpath) + ret.Value, stream);
                                Download dt1 = new Download { DeleteAfterDownload = false, ExpiredDate = DateTime.Now.AddHours(1), Path = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(rootpath) + ret.Value };
                                ret.Text = dt1.GetLink(false);
                                break;
							case "FullPath":
								System.IO.File.WriteAllBytes(ret.Value, stream);
                                Download dt2 = new Download { DeleteAfterDownload = false, ExpiredDate = DateTime.Now.AddHours(1), Path =  ret.Value};
                                ret.Text = dt2.GetLink(false);
                                break;
							default:
                                throw new LocalizedException("Error Root Path Type", LocalizedException.SeverityTypes.Error);
						}
                        return ret;
					});
				}
				else
				{
					throw new  LocalizedException("File extension not accepted.", LocalizedException.SeverityTypes.Error);
				}
                
            }
			catch (Exception ex)
			{
				// Every exception, including the LocalizedExceptions thrown above, is wrapped
				// again here.
				throw new  LocalizedException(ex, LocalizedException.SeverityTypes.Error);
			}
			finally
			{
				if (dm != null)
				{
					dm.Close();
				}
			}
		}
		#endregion

		/// <summary>
		/// True when a '/'- or '\'-separated segment is only dots and spaces with at least two
		/// dots: "a/../b" and "..." are true, "a..b" is false.
		/// </summary>
		private static bool HasParentSegment(string value)
		{
			return value.Split('/', '\\').Any(s => s.Contains("..") && s.Trim(' ', '.').Length == 0);
		}
    }
}
