/*
 * Builds the data for a module that shows a remote feed. GetHTML resolves the module definition
 * and fetches the XML at its Path, then renders it through XSLT when a transform file is set,
 * passing parameters parsed from the module's Params string. It returns that output together with
 * a toolbar. GetVersionInfo reads a JSON version index under the module Path for the configured
 * auto-update package and for "Obrivia", keeping up to five of the newest versions of each.
 * Failures are rethrown as warning-level LocalizedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Net.Http;
using System.Text.Json;
using System.IO;
using System.Linq;
using System.Xml.Xsl;
using OBRIVIA.Data;
using OBRIVIA.Environment;
using OBRIVIA.Exceptions;
using OBRIVIA.Localization;
using OBRIVIA.Objects;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace OBRIVIA.UI;

public class Rss
{
	/// <summary>
	/// Result of GetHTML: either transformed HTML or raw XML text, plus the toolbar to show with
	/// it.
	/// </summary>
	[Serializable]
	public class RssHelper
	{
		public string Html;
		public ModuleToolbar Buttons = null;
	}

	[Serializable]
	public class RssVersionInfoHelper
	{
		public List<ProductVersionInfo> Products = null;
	}

	/// <summary>
	/// Versions holds a JSON string of up to five catalog entries, or null when the index could not
	/// be fetched.
	/// </summary>
	public class ProductVersionInfo
	{
		public string Id;
		public string IconUrl;
		public object Versions;
	}

	/// <summary>
	/// Get html from Object
	/// </summary>
	/// <param name="ObjectName">Object Name </param>
	/// <param name="ObjectWhere">Additional where</param>
	/// <param name="ModuleName">Module Name</param>
	/// <param name="PageName">Page Name</param>
	/// <returns>RssHelper</returns>
	public static RssHelper GetHTML(string ObjectName, string ObjectWhere, string ModuleName, string PageName)
	{
		try
		{
			string _entityName = ObjectName;
			// A collection object is swapped for its configured DefaultChild before the module
			// lookup; a blank ObjectName skips the configuration lookup entirely.
			if (!Util.IsBlank(ObjectName) && GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
			{
				_entityName = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].DefaultChild;
			}

			// Both the entity name and the where clause are passed by ref, so the code below uses
			// whatever values GetModuleInfo leaves in them.
			ModuleDefinition _md = Utils.GetModuleInfo(ref _entityName, ref ObjectWhere, ModuleName, PageName);

			string tempObjectName = _entityName;
			string tempObjectWhere = ObjectWhere;

			EntityObject eo = null;
			var rssHelper = new RssHelper();
			// An entity is built only when both the name and the where clause are non-blank. It
			// fills placeholders in Params and adjusts the toolbar; otherwise the module toolbar
			// is returned unchanged.
			if (!Util.IsBlank(tempObjectName) && !Util.IsBlank(tempObjectWhere))
			{
				eo = new EntityObject(tempObjectName, tempObjectWhere, GlobalVars.ConfToken);
				rssHelper.Html = CreateHtmlFromRss(eo, _md);
				rssHelper.Buttons = eo.GetToolBar(_md.Toolbar);
			}
			else
			{
				rssHelper.Html = CreateHtmlFromRss(null, _md);
				rssHelper.Buttons = _md.Toolbar;
			}
			return rssHelper;
		}
		catch (Exception ex)
		{
			throw new LocalizedException(ex, LocalizedException.SeverityTypes.Warning);
		}
	}

	public static RssVersionInfoHelper GetVersionInfo(string ObjectName, string ObjectWhere, string ModuleName, string PageName)
	{
		try
		{
			string _entityName = ObjectName;
			if (!Util.IsBlank(ObjectName) && GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
			{
				_entityName = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].DefaultChild;
			}
			ModuleDefinition _md = Utils.GetModuleInfo(ref _entityName, ref ObjectWhere, ModuleName, PageName);
			RssVersionInfoHelper rssVersionInfoHelper = new RssVersionInfoHelper();

			string sourceProductId = Config.AppSettings["AutoUpdatePackageId"].Value;
			List<ProductVersionInfo> Products = new List<ProductVersionInfo>();
			Products.Add(GetProductVersionInfo(_md, sourceProductId));

			// The case-insensitive test avoids fetching Obrivia twice. The sort that follows then
			// puts the entry whose Id is exactly "Obrivia" first, where that Id comes from the
			// feed.
			if (sourceProductId.ToLower() != "obrivia")
			{
				Products.Add(GetProductVersionInfo(_md, "Obrivia"));
			}

			// Sort Products
			Products = Products.OrderBy(product => product.Id == "Obrivia" ? 0 : 1).ToList();

			rssVersionInfoHelper.Products = Products;
			return rssVersionInfoHelper;
		}
		catch (Exception ex)
		{
			throw new LocalizedException(ex, LocalizedException.SeverityTypes.Warning);
		}
	}


	private static string CreateHtmlFromRss(EntityObject eo, ModuleDefinition modDef)
	{
		if (Util.IsBlank(modDef.Path))
		{
			throw new LocalizedException("No XML path in RSS Feed", LocalizedException.SeverityTypes.Warning);
		}

		// Data XML file
		string XmlFile = modDef.Path;

		try
		{
			// XSL file
			string XslFile = "";
			if (!Util.IsBlank(modDef.TransformFilePath))
			{
				XslFile = modDef.TransformFilePath;
			}

			string AppPath = GlobalVars.ConfToken.AppFullPath;

			XsltArgumentList arguments = new XsltArgumentList();

			Utils.XSLHelper xh = new Utils.XSLHelper();

			arguments.AddParam("AppPath", "", AppPath);
			// Stylesheets reach the helper only through this exact namespace string, including its
			// space.
			arguments.AddExtensionObject("urn: Translator", xh);

			// Params
			arguments.AddParam("ModuleName", "", modDef.ModuleName);
			if (!Util.IsBlank(modDef.Params))
			{
				string _params = modDef.Params;
				if (!Util.IsNull(eo))
				{
					_params = eo.ParseString(_params);
				}
				// Tokens without '=' are glued back onto the previous one. For example, a=1
				// title="My Feed" splits into a=1, title="My and Feed"; these rejoin as title="My
				// Feed", which gives the key title and the value My Feed once the quotes are
				// stripped.
				string[] sparams = _params.Split(' ');

				for (int i = 0; i <= sparams.Count() - 1; i++)
				{
					string current = sparams[i];
					while (i + 1 <= sparams.Count() - 1 && sparams[i + 1].IndexOf('=') < 0)
					{
						i++;
						current += " " + sparams[i];
					}
					string[] keyVal = current.Split('=');
					arguments.AddParam(keyVal[0].Trim(), "", keyVal[1].Replace("\"", "").Trim());
				}
			}

			// When no transform file is configured, the feed's XML text is returned as is.
			string _xml = Util.GetXMLFromUrl(XmlFile).OuterXml;

			if (Util.IsBlank(XslFile))
			{
				return _xml;
			}
			else
			{
				return Util.GetHtmlFromXML(GlobalVars.ConfToken.MapFrontPath(XslFile), arguments, _xml);
			}
		}
		catch (Exception ex)
		{
			throw new LocalizedException(ex, LocalizedException.SeverityTypes.Warning);
		}
	}

	public static ProductVersionInfo GetProductVersionInfo(ModuleDefinition modDef, string productName)
	{
		if (Util.IsBlank(modDef.Path))
		{
			throw new LocalizedException("No JSON path in RSS Feed", LocalizedException.SeverityTypes.Warning);
		}

		// Data JSON file
		string JsonFile = modDef.Path;

		try
		{
			// The index is looked up at Path/productName/index.json.
			JsonFile = Path.Combine(JsonFile, productName, "index.json");
			using (var httpClient = new HttpClient())
			{
				// The request blocks on Result rather than awaiting.
				var response = httpClient.GetAsync(JsonFile).Result;

				if (response.IsSuccessStatusCode)
				{
					var rootObject = JObject.Parse(response.Content.ReadAsStringAsync().Result);

					// Entries from every nested page are ordered by NuGet version, so 1.10.0 ranks
					// above 1.9.2, unlike a string sort. Id and IconUrl are taken from the first
					// of the five entries kept.
					var topVersionInfo = rootObject["items"]
																 .SelectMany(item => item["items"])
																 .Select(entry => entry["catalogEntry"])
																 .OrderByDescending(entry => NuGet.Versioning.NuGetVersion.Parse(entry["version"].ToString()))
																 .Take(5);

					return new ProductVersionInfo
					{
						Id = topVersionInfo.First()["id"].ToString(),
						IconUrl = topVersionInfo.First()["iconUrl"].ToString(),
						Versions = JsonConvert.SerializeObject(topVersionInfo)
					};
				}
				else
				{
					// A non-success response yields a placeholder carrying the requested name
					// instead of an error.
					return new ProductVersionInfo
					{
						Id = productName,
						IconUrl = "",
						Versions = null
					};
				}
			};
		}
		catch (Exception ex)
		{
			throw new LocalizedException(ex, LocalizedException.SeverityTypes.Warning);
		}
	}
}
