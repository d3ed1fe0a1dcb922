/*
 * Builds what a view page needs for one record: the module, the entity, the chosen template, its
 * toolbars, the properties with their list values and the current viewers. GetViewTemplate
 * resolves the module through Utils.GetModuleInfo, checks view rights, picks the template, runs
 * the object's load process to adjust properties and fills a ViewHelper. ParseToolbars resolves
 * each {{toolbar|id}} token in a template. GenerateViewParameters creates a parameter record for
 * each placeholder in a view's SQL sentence.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Text.RegularExpressions;
using System.Collections.Concurrent;
using OBRIVIA.Web;
using OBRIVIA.Utilities.General;
using OBRIVIA.Processing;
using OBRIVIA.Security;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Objects;
using OBRIVIA.Environment;
using OBRIVIA.Exceptions;

using OBRIVIA.Localization;
using OBRIVIA.Data;
using OBRIVIA.Utilities.Cryptography;
using OBRIVIA.Utilities.SQL;

namespace OBRIVIA.UI
{
	public class View
	{
		
		
		/// <summary>
		/// Carries the view result; Properties stays null unless the default view is used.
		/// </summary>
		[Serializable]
		public class ViewHelper
		{
			public Template Template;
			public OBRIVIA.Environment.ModuleToolbar Buttons;
			public BaseCollection TemplateList = new BaseCollection();
			public string ObjectName;
			public Boolean IsNew;
			public string ObjectWhere;
			public string Title;
			public BaseCollection CurrentViewers;
			public ObjectPropertyCollection Properties;
			public TemplateToolbarCollection TemplateToolbarCollection;
		}
		
		public static ViewHelper GetViewTemplate(string ObjectName, string ObjectWhere, string ModuleName, string PageName, string TemplateId, KeyValuePairs[] Defaults = null)
		{
			string conn = "";
			
			try
			{
				string objectname_aux = ObjectName;

				if (!Util.IsBlank(ObjectName))
				{
					// For a collection object, the view is built on its default child object
					// instead.
					if (GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection == true)
					{
						objectname_aux = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].DefaultChild;
					}
				}

				Encryption encryption = new Encryption();

				if (!Util.IsBlank(ObjectWhere))
				{
					// An encrypted filter is decrypted before module resolution, so placeholder
					// filling and the entity lookup see plain text.
					if (encryption.IsEncrypted(ObjectWhere))
					{
						ObjectWhere = encryption.DeCrypt(ObjectWhere);
					}
				}

				OBRIVIA.Environment.ModuleDefinition module = Utils.GetModuleInfo(ref objectname_aux, ref ObjectWhere, ModuleName, PageName, Defaults);

				string objectwhere_aux = ObjectWhere;

				Objects.EntityObject ent = new EntityObject(objectname_aux, objectwhere_aux, GlobalVars.ConfToken);

				// Rights are checked against the resolved filter; a refusal throws a Warning-level
				// exception, which the catch below wraps again.
				if (GlobalVars.ConfToken.UserSecurity.CanViewObject(ent.Configuration, objectwhere_aux, ent.DataManager) == false)
					throw (new OBRIVIA.Exceptions.LocalizedException("Not enough credentials to view object", LocalizedException.SeverityTypes.Warning, "Security Warning"));

				conn = ent.Configuration.ConnStringId;

				ViewHelper helper = new ViewHelper();

				helper.TemplateList = ent.GetBasicTemplateList("view");

				helper.TemplateList.Add("defview", "Default view");

				// Template choice is the caller's TemplateId, else the module's. With neither, the
				// entity's view template is used, and its body, header, footer, empty text, script
				// and CSS are replaced by the module's when the module has HTMLText; "defview" in
				// any case picks the generated default template.
				if ((Util.IsBlank(TemplateId)) && (!Util.IsBlank(module.TemplateId)))
				{
					TemplateId = module.TemplateId;
				}

				if (Util.IsBlank(TemplateId))
				{
					if (Util.IsBlank(module.HTMLText))
					{
						helper.Template = ent.GetTemplateType("view", Defaults);
					}
					else
					{
						Template template = ent.GetTemplateType("view", Defaults);
						template.Body = module.HTMLText;
						template.Header = module.Header;
						template.Footer = module.Footer;
						template.Empty = module.Empty;
						template.ScriptText = module.ScriptText;
                        template.CSSText = module.CssText;
                        helper.Template = template;
					}
				}
				else if (TemplateId.ToLower() == "defview")
				{
					helper.Template = ent.GetDefaultTemplate("view");
				}
				else
				{
					helper.Template = ent.GetTemplate(TemplateId,Defaults);
				}

				helper.ObjectName = objectname_aux;

				// Properties load only when TemplateId is null or exactly "defview"; an empty
				// string or a module template leaves them null, which also skips the load-process
				// property changes and the list loading below.
				if (TemplateId == null || TemplateId == "defview")
				{
					helper.Properties = ent.Properties();
				}
				
				helper.IsNew = ent.IsNew;
				helper.ObjectWhere = objectwhere_aux;
				helper.Buttons = (!Util.IsBlank(ent)) ? ent.GetToolBar(module.Toolbar) : module.Toolbar;
				helper.Title = ent.Description;

				if (helper.Template != null && ent != null )
				{
					helper.TemplateToolbarCollection = ParseToolbars(helper.Template, ent);
				}

				List<ProcessManager.FormAction> form = null;

				// The load process receives the template's data values as form values, and each
				// returned action can change a property's CSS class or hide it.
				if (!Util.IsBlank(GlobalVars.ConfToken.ObjectsConfiguration[helper.ObjectName].LoadProcessName ))
				{
					BaseCollection FormValues = new BaseCollection();

					foreach (BasicProperty property in helper.Template.Data.Values)
					{
						FormValues.Add(property.Name, property.Value);
					}

					ProcessManager.FormSender sender = new ProcessManager.FormSender()
					{
						Entity = ent,
						FormValues = FormValues,
						Defaults = Defaults
					};

					form = Edit.ExecLoadProcess(GlobalVars.ConfToken.ObjectsConfiguration[helper.ObjectName].LoadProcessName, sender);

					foreach (ProcessManager.FormAction action in form)
					{
						if (!Util.IsBlank(action.PropertyName) && helper.Properties != null)
						{
							if (action.changeClass)
							{
								helper.Properties[action.PropertyName].CssClass = action.newClass;
							}
							if (action.changeVisibility)
							{
								helper.Properties[action.PropertyName].Hide = !action.newVisibility;
							}
							
						}
					}
				}

				if (helper.Properties != null)
				{
					foreach (ObjectProperty prop in helper.Properties.Values)
					{
						// List values are loaded for every property except one whose load-process
						// action set changeSQL with an empty newSQL.
						if (!(form != null && form.Find(action => action.PropertyName == prop.Name) != null && form.Find(action => action.PropertyName == prop.Name).changeSQL && Util.IsBlank(form.Find(action => action.PropertyName == prop.Name).newSQL)))
						{
							prop.LoadListvalues(GlobalVars.ConfToken);
						}
					}
				}


				if (!Util.IsBlank(module) && module.ModuleViewers)
				{
					// Only modules with ModuleViewers set fetch the current viewers, using the
					// caller's module and object name and the resolved filter.
					BaseCollection viewers = Page.GetSetModuleViewers(GlobalVars.ConfToken.UserSecurity.UserId, ModuleName, ObjectName, ObjectWhere, false);
					helper.CurrentViewers = new BaseCollection();
					helper.CurrentViewers = viewers;
				}

				return helper;
			}
			catch (Exception ex)
			{

				// conn is still empty if the failure came before the entity's connection id was
				// read.
				Environment.Sentinel.logControllerErrors(ex, Environment.Sentinel.eErrorSeverity.Exception, "ViewController", ObjectName, ObjectWhere,conn,  "getEditTemplate", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "ModuleName " + ModuleName + " PageName " + PageName + " TemplateId " + TemplateId);
				throw (new OBRIVIA.Exceptions.LocalizedException(ex, LocalizedException.SeverityTypes.Exception));
			}
		}

		/// <summary>
		/// Scans body, header and footer for tokens such as "{{toolbar|main}}", takes the text
		/// after the first pipe as the id and builds each id's toolbar once; later copies of the
		/// same id are skipped.
		/// </summary>
		public static TemplateToolbarCollection ParseToolbars(Template template, EntityObject modEntity)
		{
			Regex re = new Regex("{{([^{}]+)}}");
			TemplateToolbarCollection item = new TemplateToolbarCollection();


			BaseCollection collection = new BaseCollection();
			
			// Regex.Matches throws on a null section, so all three parts must be set.
			collection.Add("Body", re.Matches(template.Body));
			collection.Add("Header", re.Matches(template.Header));
			collection.Add("Footer", re.Matches(template.Footer));

			
			foreach (KeyValuePair<string,dynamic> pair in collection)
			{
				
				foreach (var match in pair.Value)
				{
				
					string value = match.Value.TrimStart('{').TrimEnd('}');
					
					if (value.Contains("toolbar|"))
					{
						string ToolbarId = (value.Split('|'))[1];
						if (!item.Contains(ToolbarId))
						{
							OBRIVIA.Environment.ModuleToolbar Toolbar =
								modEntity.GetToolBar(new OBRIVIA.Environment.ModuleToolbar(ToolbarId, GlobalVars.ConfToken.ConfConnString, GlobalVars.ConfToken.ConfDBType, GlobalVars.ConfToken.UserSecurity));
							
							TemplateToolbar _aux = new TemplateToolbar()
							{
								ToolbarId = ToolbarId,
								Toolbar = Toolbar
							};
							item.Add(ToolbarId,_aux);
						}
					}
				}
			}
			
			return item;
		}

		/// <summary>
		/// Returns true and sets Ret.Success when no error occurs. Any error, including a failed
		/// insert, is caught into Ret and returns false, and rows inserted before it remain.
		/// </summary>
		public static Boolean GenerateViewParameters(EntityObject Entity,ref ProcessManager.ProcessHelper Ret)
		{
			try
			{
				string _sentence = Entity["SQLSentence"].ToString();
				string _objectName = Entity["ObjectName"].ToString();
				string _viewName = Entity["ViewName"].ToString();

				// The lazy pattern takes each token separately, e.g. "Id={{Id}} AND Type={{Type}}"
				// yields Id and Type; Substring strips the two braces on each side.
				foreach (Match _item in Regex.Matches(_sentence, @"\{\{(.*?)\}\}"))
				{
					string _this = _item.Value.Substring(2, _item.Value.Length - 4);
					EntityObject Param = new EntityObject("sysObjectViewParam", "ObjectName='" + _objectName.Replace("'", "''") + "' AND ViewName='" + _viewName.Replace("'", "''") + "' AND ParamName='" + _this.Replace("'", "''") + "'",OBRIVIA.Web.GlobalVars.ConfToken);

					// Only missing parameters are created, with a 500-length nvarchar type and the
					// name as description; existing rows are left unchanged.
					if (Param.IsNew)
					{
						Param["ObjectName"] = _objectName;
						Param["ViewName"] = _viewName;
						Param["ParamName"] = _this;
						Param["Descrip"] = _this;
						Param["ParamTypeId"] = "nvarchar";
						Param["ParamLength"] = "500";

						if (Param.Insert() == false)
							throw new Exception("Error on the creation of the parameter " + _this);
					}
				}
				Ret.Success = true;
				return true;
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
