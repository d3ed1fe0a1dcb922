/*
 * Builds the data behind edit forms, report-parameter forms and process-parameter forms, and
 * answers the calls those forms make afterwards: combo lookups, field dependency rules,
 * validation, and designer-only layout and configuration changes. The three Get...Template
 * builders resolve a module's object name and filter, load an entity or collection, pick a
 * template, and may run a configured load process through ExecLoadProcess. They then apply the
 * returned FormAction list to the properties before loading list values. Dependency methods turn
 * ObjectDependantProperty rules into FormAction or FilterAction results by substituting submitted
 * values into SQL. Every method reads configuration and user security from GlobalVars.ConfToken,
 * and most public ones log through Sentinel.logControllerErrors before rethrowing as
 * LocalizedException.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.Json;
using System.Reflection;
using static OBRIVIA.Backend.Models.ui.EditControllerModel;
using OBRIVIA.Web;
using OBRIVIA.Exceptions;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Environment;
using OBRIVIA.Objects;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Processing;
using static OBRIVIA.Processing.ProcessManager;
using OBRIVIA.Data;
using OBRIVIA.Localization;

namespace OBRIVIA.UI
{
	public class Edit
	{
		/// <summary>
		/// Result of GetEditTemplate and GetEditConfig, carrying everything an edit form needs: the
		/// template, the property configuration, the toolbar, the record's identity and the
		/// module's current viewers. GetEditTemplate fills every field except Offline, while
		/// GetEditConfig fills only Template, Properties and Offline.
		/// </summary>
		[Serializable]
		public class EditHelper
        {
			/// <summary>
			/// Template whose Data entries hold the per-property Value and Text pairs; defaults,
			/// clone resets and load-process value changes are all written here.
			/// </summary>
			public Template Template;
			/// <summary>
			/// Property configuration returned by the entity; load-process actions change CssClass,
			/// IsRequired, Locked, Hide, SQLSentence and DropDownValues on these entries.
			/// </summary>
			public ObjectPropertyCollection Properties;
			public ModuleToolbar Buttons;
			/// <summary>
			/// Object name after module placeholders are resolved, which can differ from the name
			/// the caller passed in.
			/// </summary>
			public string ObjectName;
			/// <summary>
			/// Filter identifying the record after placeholder resolution; set to empty when
			/// cloning.
			/// </summary>
			public string ObjectWhere;
			public string Title;
			/// <summary>
			/// Only filled when the module has ModuleViewers enabled; otherwise it stays null.
			/// </summary>
			public BaseCollection CurrentViewers;
			public bool Offline;
			/// <summary>
			/// Starts as an empty collection so it is never null, though GetEditTemplate replaces
			/// it with the entity's edit template list plus a "defedit" entry.
			/// </summary>
			public BaseCollection TemplateList = new BaseCollection();
        }

		/// <summary>
		/// Result of GetReportParamsTemplate and GetReportParamsConfig; the config variant only
		/// fills Template and Properties.
		/// </summary>
		[Serializable]
		public class ReportParamsHelper
		{
			public string ReportName;
			public Template Template;
			/// <summary>
			/// Report parameters after ParseParamsDefaults has resolved their defaults and security
			/// flags; this is the same collection instance held by the ReportSettings that loaded
			/// it.
			/// </summary>
			public ObjectReportsParamCollection Properties;
			public ModuleToolbar Buttons;
			public string ObjectName;
			public string ObjectWhere;
			public string Title;
		}

		/// <summary>
		/// Result of GetProcessParamsTemplate and GetProcessParamsConfig; the config variant only
		/// fills Template and Properties.
		/// </summary>
		[Serializable]
		public class ProcessParamsHelper
		{
			public string ProcessName;
			public Template Template;
			public ProcessParamCollection Properties;
			public ModuleToolbar Buttons;
			public string ObjectName;
			public string ObjectWhere;
			public string Title;
			/// <summary>
			/// Run button caption after translation in the Toolbar area.
			/// </summary>
			public string RunButtonText;
			public string RunButtonIconName;
			/// <summary>
			/// Copied unchanged from the process configuration's JSforParams.
			/// </summary>
			public string JSforParams;
		}

		/// <summary>
		/// Integer codes accepted by AddNewFields, each mapped to one FieldSettings shape. The
		/// varchar members pass lengths 50, 100, 250 and 1000, VarcharMAX passes -1, and the two
		/// decimal members pass 18 and 2 or 18 and 4 after DbType.Decimal.
		/// </summary>
		public enum EFieldTypeTemplate
		{
			Varchar50 = 1,
			Varchar100 = 2,
			Varchar250 = 3,
			Varchar1000 = 4,
			VarcharMAX = 5,
			Integer32 = 6,
			Decimal182 = 7,
			Decimal184 = 8,
			Bit = 9,
			DateOnly = 10,
			DateWithTime = 11
		}

		/// <summary>
		/// Builds an EditHelper for one record. Without a module, ObjectName and ObjectWhere are
		/// used as given. With a module, the module's ObjectName and ObjectFilter win, and their
		/// {{...}} placeholders are filled from the caller's object. Defaults are written only into
		/// a new entity. Clone clears key fields and the record filter. A configured load process
		/// can change values, styling, requirement, locking, visibility and list SQL before list
		/// values are loaded. Any failure is logged with module and template details and rethrown
		/// as LocalizedException.
		/// </summary>
		public static EditHelper GetEditTemplate(string ObjectName, string ObjectWhere, string ModuleName, KeyValuePairs[] Defaults, string TemplateId, bool Clone)
        {
			try
			{
				// Both names start empty, so a blank ObjectName with no module goes on to build an
				// EntityObject from empty strings.
				string ObjName = "";
				string Objwhere = "";
				ModuleDefinition m = null;
				if (Util.IsBlank(ModuleName))
				{
					ObjName = ObjectName;
					if (!Util.IsBlank(ObjectWhere))
					{
						Objwhere = ObjectWhere;
					}
				}
				else
				{
					// The caller's ObjectName is only used from here on to fill the module's
					// placeholders and to locate the source entity.
					m = GlobalVars.ConfToken.EnvironmentSettings.GetModule(ModuleName, Defaults);
					string ColCurrent = ObjectName;
					// For a collection, placeholders are resolved against its DefaultChild entity,
					// because ColCurrent is what the source EntityObject is built from.
					if (!Util.IsBlank(ObjectName) && GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
					{
						ColCurrent = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].DefaultChild;
					}
					// Null becomes empty so the {{objectwhere}} substitution below never leaves
					// Objwhere null before Contains is called on it.
					if (ObjectWhere == null)
					{
						ObjectWhere = "";
					}
					ObjName = m.ObjectName;
					Objwhere = m.ObjectFilter;
					// Only a blank module object name is fatal here; a null module filter is
					// turned into an empty string just below.
					if (Util.IsBlank(ObjName))
					{
						throw new LocalizedException("Module object name and module object where can't be blank", LocalizedException.SeverityTypes.Critical);
					}
					if (Objwhere == null)
					{
						Objwhere = "";
					}
					// A whole-value placeholder, compared case-insensitively, is swapped directly.
					// For example, a module ObjectName of "{{ObjectName}}" with caller object
					// "orders", a collection whose DefaultChild is "order", gives ObjName "order".
					if (ObjName.ToLower() == "{{objectname}}")
					{
						ObjName = ColCurrent;
					}
					if (Objwhere.ToLower() == "{{objectwhere}}")
					{
						Objwhere = ObjectWhere;
					}
					// Any other placeholder, such as one embedded in a filter expression, is
					// filled by loading the caller's record and letting its ParseString substitute
					// field values.
					if (ObjName.Contains("{{") || Objwhere.Contains("{{"))
					{
						EntityObject SourceObj = new EntityObject(ColCurrent, ObjectWhere, GlobalVars.ConfToken);
						if (ObjName.Contains("{{"))
						{
							ObjName = SourceObj.ParseString(ObjName, false);
						}
						if (Objwhere.Contains("{{"))
						{
							Objwhere = SourceObj.ParseString(Objwhere, false);
						}
					}
				}

				// The entity is loaded only after all placeholder resolution, so its name and
				// filter are the final resolved values.
				EntityObject obj = new EntityObject(ObjName, Objwhere, GlobalVars.ConfToken);
				// Defaults are applied only to a new record, so an existing record's stored values
				// are never overwritten by them. Keys that are not properties of the object are
				// skipped, and null values become DBNull.Value.
				if (!Util.IsBlank(Defaults) && obj.IsNew)
				{
					foreach (KeyValuePairs thisPair in Defaults)
					{
						if (obj.Properties().Contains(thisPair.Key))
						{
							if (thisPair.Value == null)
                            {
								obj[thisPair.Key] = DBNull.Value;
							}
							else
                            {
								obj[thisPair.Key] = thisPair.Value;
							}
						}
					}
				}
				EditHelper et = new EditHelper();
				// Template choices come from the entity's edit templates plus a synthetic
				// "defedit" entry that maps to the default edit template.
				et.TemplateList = obj.GetBasicTemplateList("edit");
				et.TemplateList.Add("defedit", "Default edit");
				// The template is chosen in three ways: a blank TemplateId lets the entity pick
				// its edit template using the defaults, "defedit" in any case gives the default
				// template, and any other id is looked up directly.
				if (Util.IsBlank(TemplateId))
				{
					et.Template = obj.GetTemplateType("edit", Defaults);
				}
				else
				{
					if (TemplateId.ToLower() == "defedit")
					{
						et.Template = obj.GetDefaultTemplate("edit");
					}
					else
					{
						et.Template = obj.GetTemplate(TemplateId, Defaults);
					}
				}

				// The same defaults are also written into the template's Data entries. For a
				// non-null default the Text is reset to DBNull.Value, while a null default leaves
				// Text as it was.
				if (!Util.IsBlank(Defaults) && obj.IsNew)
				{
					foreach (KeyValuePairs thisPair in Defaults)
					{
						if (et.Template.Data.ContainsKey(thisPair.Key))
						{
							if (thisPair.Value == null)
                            {
								et.Template.Data[thisPair.Key].Value = DBNull.Value;
							}
							else
                            {
								et.Template.Data[thisPair.Key].Value = thisPair.Value;
								et.Template.Data[thisPair.Key].Text = DBNull.Value;
							}
						}
					}
				}

				et.Properties = obj.Properties();
				et.ObjectName = ObjName;
				et.ObjectWhere = Objwhere;
				et.Title = obj.Description;
				// Cloning keeps the source record's values but empties the returned filter. Every
				// key field present in the template is reset to its configured DefaultValue,
				// passed through the entity's default parsing and then the user's default
				// variables, or set to null when no default exists. Key texts are cleared as well.
				if (Clone)
				{
					et.ObjectWhere = "";
					foreach (KeyValuePair<string, object> d in obj.KeyCollection)
					{
						if (et.Template.Data.ContainsKey(d.Key))
                        {
							ObjectPropertyCollection Properties = obj.Properties();
							if (!Util.IsBlank(Properties[d.Key].DefaultValue))
							{
								et.Template.Data[d.Key].Value = obj.ParseDefaultValues(Properties[d.Key].DefaultValue);
								et.Template.Data[d.Key].Value = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(et.Template.Data[d.Key].Value.ToString());
							}
							else
							{
								et.Template.Data[d.Key].Value = null;
							}
							et.Template.Data[d.Key].Text = null;
						}
					}

					// OriginId is cleared on a clone whenever the template carries it, whether or
					// not it is a key field.
					if (et.Template.Data.Keys.Contains("OriginId"))
                    {
						et.Template.Data["OriginId"].Value = null;
						et.Template.Data["OriginId"].Text = null;
					}

					// The clone's toolbar comes from a fresh EntityObject built from the name
					// alone, so it reflects a new record rather than the source one. Without a
					// module, Buttons stays null in both branches.
					if(m != null) 
					et.Buttons = new EntityObject(obj.Name, obj.ConfToken).GetToolBar(m.Toolbar);
				}
				else
				{
					if (m != null) 
					et.Buttons = obj.GetToolBar(m.Toolbar);
				}

				List<FormAction> actions = null;

				// A load process, when configured for the resolved object, receives a snapshot of
				// the template's current values. That snapshot already includes defaults and clone
				// resets.
				if ((!Util.IsBlank(GlobalVars.ConfToken.ObjectsConfiguration[et.ObjectName].LoadProcessName)))
				{
					BaseCollection Fields = new BaseCollection();
					foreach (var prop in et.Template.Data.Values)
					{
						Fields.Add(prop.Name, prop.Value);
					}

					EntityObject entObj = obj;
					// When cloning, the process receives an empty entity of the same object
					// instead of the loaded source record.
					if (Clone)
					{
						entObj = new EntityObject(obj.Name, obj.ConfToken);
					}

					actions = ExecLoadProcess(GlobalVars.ConfToken.ObjectsConfiguration[et.ObjectName].LoadProcessName, new FormSender()
					{
						Entity = entObj,
						FormValues = Fields,
						Defaults = Defaults
					});

					// Each action is applied to the property it names, and actions with a blank
					// PropertyName are ignored. Enabled and visibility flags are inverted into
					// Locked and Hide: newEnabled false gives Locked true, and newVisibility true
					// gives Hide false.
					foreach (FormAction a in actions)
					{
						if (!Util.IsBlank(a.PropertyName))
						{
							if (a.changeValue)
							{
								et.Template.Data[a.PropertyName].Value = a.newValue;
							}
							if (a.changeClass)
							{
								et.Properties[a.PropertyName].CssClass = a.newClass;
							}
							if (a.changeRequired)
							{
								et.Properties[a.PropertyName].IsRequired = a.newRequired;
							}
							if (a.changeEnabled)
							{
								et.Properties[a.PropertyName].Locked = !a.newEnabled;
							}
							if (a.changeVisibility)
							{
								et.Properties[a.PropertyName].Hide = !a.newVisibility;
							}
							// A SQL change replaces the property's sentence and reloads its list
							// only when the new SQL is non-blank. DropDownValues is then
							// overwritten with the action's newSqlItems, which stay null unless
							// the process supplied them.
							if (a.changeSQL)
							{
								et.Properties[a.PropertyName].SQLSentence = a.newSQL;
								if (!Util.IsBlank(a.newSQL))
								{
									et.Properties[a.PropertyName].LoadListvalues(GlobalVars.ConfToken);
								}
								et.Properties[a.PropertyName].DropDownValues = a.newSqlItems;
							}
							// A custom property replaces the property's settings through
							// SetNewvalues, and its list items also come from newSqlItems.
							if (a.changeCustomProperty)
							{
								et.Properties[a.PropertyName].SetNewvalues(a.newCustomProperty);
								et.Properties[a.PropertyName].DropDownValues= a.newSqlItems;
							}
						}
					}
				}

				// Every property loads its list values except one whose first matching action
				// changed SQL to a blank sentence. That case keeps the newSqlItems assigned above.
				// A property whose action gave non-blank SQL is loaded here a second time with
				// that SQL.
				foreach (ObjectProperty prop in et.Properties.Values) 
				{
					if (actions == null || actions.Find(action => action.PropertyName == prop.Name) == null || 
							!actions.Find(action => action.PropertyName == prop.Name).changeSQL || 
							!Util.IsBlank(actions.Find(action => action.PropertyName == prop.Name).newSQL))
					{
						prop.LoadListvalues(GlobalVars.ConfToken);
					}
				}

				// Viewers are looked up with the caller's original ObjectName and ObjectWhere, not
				// the resolved ones.
				if (!Util.IsBlank(m) && m.ModuleViewers)
				{
					BaseCollection oldviewers = Page.GetSetModuleViewers(GlobalVars.ConfToken.UserSecurity.UserId, ModuleName, ObjectName, ObjectWhere, false);
					et.CurrentViewers = new BaseCollection();
					et.CurrentViewers = oldviewers;
				}

				return et;
			}
			catch (Exception e)
			{
				Sentinel.logControllerErrors(e, Sentinel.eErrorSeverity.Critical, "EditController", ObjectName, ObjectWhere, "ConfConnectionString", "getEditTemplate", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, String.Format("ModuleName {0} TemplateId {1}" , ModuleName, TemplateId));
				throw new LocalizedException(e);
			}
		}

		/// <summary>
		/// Runs a load or on-change process and returns the FormAction list it produces. A
		/// Dllprocess invokes a static method from an assembly. A StoredProcedure receives the form
		/// values as XML and returns one row per action. Any other process type throws.
		/// </summary>
		internal static List<FormAction> ExecLoadProcess(string ProcessName, FormSender ActionSender)
		{
			Translator tr = new Translator();
			// Shared with the invoked DLL method, which reports its outcome through Success and
			// LastException on this object.
			ProcessHelper actions = new ProcessHelper();
			actions.ConfToken = GlobalVars.ConfToken;
			ProcessManager Proc = new ProcessManager(ProcessName, GlobalVars.ConfToken);

			ObjectPropertyCollection Properties = null;
			// Chooses the property configuration in this order: the sender's process, then its
			// report, then its object name, then its entity. It is only consulted in the
			// stored-procedure branch, to copy CascadeDependencies onto each action.
			if (!Util.IsBlank(ActionSender.ProcessName))
			{
				try
				{
					ProcessConfig pc = new ProcessConfig(ActionSender.ProcessName);
					Properties = pc.Params;
				}
				catch (Exception e)
				{
					throw new LocalizedException(e, "Process {0} could not be loaded", ProcessName);
				}
			}
			else if (!Util.IsBlank(ActionSender.ReportName))
			{
				try
				{
					ReportSettings obr = new ReportSettings(ActionSender.ReportName);
					Properties = obr.Params;
				}
				catch (Exception e)
				{
					throw new LocalizedException(e, "Report Id {0} could not be loaded", ActionSender.ReportName);
				}
			}
			else if (!Util.IsBlank(ActionSender.ObjectName))
			{
				Properties = GlobalVars.ConfToken.ObjectsConfiguration[ActionSender.ObjectName].Properties;
			}
			else if (ActionSender.Entity != null)
            {
				Properties = GlobalVars.ConfToken.ObjectsConfiguration[ActionSender.Entity.Name].Properties;
			}
			

			if (Proc.Config.TypeId == eProcessType.Dllprocess)
			{
				// The configured file is mapped to a path, and ".dll" is appended unless the name
				// already ends with it or is "app_code". For example, "Custom/Rules" maps to its
				// path plus ".dll".
				string f = GlobalVars.ConfToken.MapBackPath(Proc.Config.File);

				if (!Proc.Config.File.EndsWith(".dll") && Proc.Config.File.ToLower() != "app_code")
				{
					f = f + ".dll";
				}
				
				// When the file is missing at the mapped path but exists with "/bin" removed, the
				// path without "/bin" is used.
				if (Proc.Config.File.ToLower() == "app_code")
				{
					Assembly.Load(f);
				}
				else if (!System.IO.File.Exists(f) & System.IO.File.Exists(f.Replace("/bin", "")))
				{
					f = f.Replace("/bin", "");
				}
				
				Type FnClass = Assembly.LoadFrom(f).GetType(Proc.Config.ClassName);				

				if (FnClass == null)
				{
					throw new LocalizedException("Load Process: Class Name {0} Not found ", Proc.Config.ClassName);
				}

				// Type.GetMethod(string) finds only public methods, and Invoke with a null target
				// requires the method to be static. It must accept (FormSender, ProcessHelper) and
				// return List<FormAction>, or the cast fails.
				MethodInfo FnMethod = FnClass.GetMethod(Proc.Config.MethodName);
				if (FnMethod == null)
				{
					throw new LocalizedException("Load Process: Method {0} not found or declared as private ", Proc.Config.MethodName);
				}

				object[] ParamsToPass = new object[2];
				ParamsToPass[0] = ActionSender;
				ParamsToPass[1] = actions;
				
				List<FormAction> d = (List<FormAction>)FnMethod.Invoke(null, ParamsToPass);
				// A failure reported on the helper wins over the returned list. The inner
				// exception's message is preferred, then LastException itself, then a generic
				// error.
				if (!actions.Success)
				{
					if (actions.LastException != null)
					{
						if (actions.LastException.InnerException != null)
						{
							throw new LocalizedException(actions.LastException.InnerException.Message, LocalizedException.SeverityTypes.Critical);
						}
						else
						{
							throw actions.LastException;
						}
					}
					else
					{
						throw new LocalizedException("Load Process: Unknown error", LocalizedException.SeverityTypes.Critical);
					}
				}
				return d;
			}
			else if (Proc.Config.TypeId == eProcessType.StoredProcedure)
			{
				string senderObjectName;
				// The XML names the entity's object when the sender has an entity, and falls back
				// to the sender's ObjectName otherwise.
				if (ActionSender.Entity != null)
				{
					senderObjectName = ActionSender.Entity.Name;
				}
				else
				{
					senderObjectName = ActionSender.ObjectName;
				}

				// Form values are serialized as one Row element with a Property child per field.
				// For example, Status "A" on object "order" gives Row ObjectName="order"
				// containing Property Name="Status" Value="A". Convert.ToString turns null and
				// DBNull into empty strings.
				System.Text.StringBuilder SB = new System.Text.StringBuilder();
				System.Xml.XmlWriter W = System.Xml.XmlWriter.Create(SB);
				W.WriteStartElement("Row");
				W.WriteAttributeString("ObjectName", senderObjectName);
				foreach (System.Collections.Generic.KeyValuePair<string, object> s in ActionSender.FormValues)
				{
					W.WriteStartElement("Property");
					W.WriteAttributeString("Name", s.Key);
					W.WriteAttributeString("Value", Convert.ToString(s.Value));
					W.WriteEndElement();
				}
				W.WriteEndElement();
				W.Flush();
				W.Close();

				// The stored procedure's name and connection come from the process configuration.
				// It receives the XML as Values and the user's context variables as ContextVars.
				ProcessConfig pc = new ProcessConfig(ProcessName);
				DataManager DataM = new DataManager(pc.ConnStringId);
				DataSet ResultSet = new System.Data.DataSet();
				BaseCollection Parameters = new BaseCollection();
				
				string storedName = pc.StoredName;
				Parameters.Add("Values", SB.ToString());
				Parameters.Add("ContextVars", GlobalVars.ConfToken.UserSecurity.ContextVarsToXML());
				// Each result row becomes one FormAction. Every column is optional, and an absent
				// column leaves that member at its default. Flag columns go through
				// Convert.ToBoolean, which accepts bool values, numbers where nonzero is true, and
				// the texts "True" or "False".
				if (DataM.ExecuteStoredResult(storedName, Parameters, ref ResultSet, "StoredRes"))
				{
					System.Collections.Generic.List<BaseCollection> rows = Utilities.SQL.SQLUtilities.DataTableToList(ResultSet.Tables[0]);
					System.Collections.Generic.List<FormAction> r_action = new System.Collections.Generic.List<FormAction>();
					foreach (BaseCollection thisRow in rows)
					{
						FormAction actionResult = new FormAction();
						if (thisRow.ContainsKey("PropertyName"))
						{
							actionResult.PropertyName = thisRow["PropertyName"].ToString();
						}
						if (thisRow.ContainsKey("changeSQL"))
						{
							actionResult.changeSQL = Convert.ToBoolean(thisRow["changeSQL"]);
						}
						if (thisRow.ContainsKey("newSQL"))
						{
							actionResult.newSQL = thisRow["newSQL"].ToString();
						}
						if (thisRow.ContainsKey("changeValue"))
						{
							actionResult.changeValue = Convert.ToBoolean(thisRow["changeValue"]);
						}
						if (thisRow.ContainsKey("newValue"))
						{
							actionResult.newValue = thisRow["newValue"];
						}
						if (thisRow.ContainsKey("changeEnabled"))
						{
							actionResult.changeEnabled = Convert.ToBoolean(thisRow["changeEnabled"]);
						}
						if (thisRow.ContainsKey("newEnabled"))
						{
							actionResult.newEnabled = Convert.ToBoolean(thisRow["newEnabled"]);
						}
						if (thisRow.ContainsKey("changeVisibility"))
						{
							actionResult.changeVisibility = Convert.ToBoolean(thisRow["changeVisibility"]);
						}
						if (thisRow.ContainsKey("newVisibility"))
						{
							actionResult.newVisibility = Convert.ToBoolean(thisRow["newVisibility"]);
						}
						if (thisRow.ContainsKey("changeClass"))
						{
							actionResult.changeClass = Convert.ToBoolean(thisRow["changeClass"]);
						}
						if (thisRow.ContainsKey("newClass"))
						{
							actionResult.newClass = thisRow["newClass"].ToString();
						}
						if (thisRow.ContainsKey("changeRequired"))
						{
							actionResult.changeRequired = Convert.ToBoolean(thisRow["changeRequired"]);
						}
						if (thisRow.ContainsKey("newRequired"))
						{
							actionResult.newRequired = Convert.ToBoolean(thisRow["newRequired"]);
						}
						// Labels coming back from the procedure are translated in the Template
						// area before being returned.
						if (thisRow.ContainsKey("newLabel"))
						{
							actionResult.newLabel = tr.Translate(thisRow["newLabel"].ToString(), Localization.eTranslation_Areas.Template);
						}
						if (thisRow.ContainsKey("changeCustomProperty"))
						{
							actionResult.changeCustomProperty = Convert.ToBoolean(thisRow["changeCustomProperty"]);
						}
						if (thisRow.ContainsKey("newCustomProperty"))
						{
							// The column text is handed to ObjectProperty's string constructor to
							// build the replacement property.
							actionResult.newCustomProperty = new ObjectProperty(thisRow["newCustomProperty"].ToString());
						}
						if (thisRow.ContainsKey("JSCode"))
						{
							actionResult.JSCode = thisRow["JSCode"].ToString();
						}
						// Cascade settings come from the chosen property configuration, so they
						// are set only when that configuration exists and contains the action's
						// property.
						if (Properties!=null && Properties.ContainsKey(actionResult.PropertyName))
						{ 
							actionResult.cascadeDependencies = Properties[actionResult.PropertyName].CascadeDependencies;
						}
						// newSqlItems is a JSON array of objects with "key" and "value" members,
						// and each becomes a one-entry collection. For example,
						// [{"key":"1","value":"Open"}] gives one collection mapping "1" to "Open".
						if (thisRow.ContainsKey("newSqlItems"))
						{
							var items = JsonSerializer.Deserialize<List<Dictionary<string,string>>>(thisRow["newSqlItems"].ToString());
							List<BaseCollection> ColItems = new List<BaseCollection>();
							foreach (var t in items)
							{
								BaseCollection b = new BaseCollection();
								b.Add(t["key"],t["value"]);
								ColItems.Add(b);
							}
							actionResult.newSqlItems = ColItems;
						}
						r_action.Add(actionResult);
					}
					return r_action;
				}
				else
				{
					throw new LocalizedException("Load Process: Unknown error", LocalizedException.SeverityTypes.Critical);
				}
			}
			else
			{
				throw new LocalizedException("Load Process: Only Dll and Stored Processes are accepted", LocalizedException.SeverityTypes.Critical);
			}
		}

		/// <summary>
		/// Builds the parameter form for a report. When ObjectName is given, the caller's record is
		/// loaded as a single entity or as a collection. The report's parameter defaults are
		/// resolved against that entity and the supplied Defaults. A configured load process may
		/// then adjust the parameters before their list values load. Failures are logged with the
		/// module and report names and rethrown.
		/// </summary>
		public static ReportParamsHelper GetReportParamsTemplate(string ObjectName, string ObjectWhere, string ModuleName, string ReportName, KeyValuePairs[] Defaults)
		{
			EntityObject EObj = null;
			EntityCollection COllDb = null;
			Translator TL = new Translator();
			try
			{
				if (Util.IsBlank(ReportName))
				{
					throw new LocalizedException("Report must have a Report Id", LocalizedException.SeverityTypes.Critical);
				}

				ReportSettings OBr;
				try
				{
					OBr = new ReportSettings(ReportName);
				}
				catch (Exception e)
				{
					throw new LocalizedException(e, "Report Id {0} could not be loaded", ReportName);
				}

				// The module is always looked up, because its toolbar is used even when no object
				// is given.
				ModuleDefinition m = GlobalVars.ConfToken.EnvironmentSettings.GetModule(ModuleName, null);

				if (!Util.IsBlank(ObjectName))
				{
					string ColCurrent = ObjectName;
					if (ObjectWhere == null)
					{
						ObjectWhere = "";
					}
					string ObjName = m.ObjectName;
					string Objwhere = m.ObjectFilter;
					// Unlike GetEditTemplate, both the module object name and the module filter
					// must be non-blank here.
					if (Util.IsBlank(ObjName) || Util.IsBlank(Objwhere))
					{
						throw new LocalizedException("Module object name and module object where can't be blank", LocalizedException.SeverityTypes.Critical);
					}
					if (ObjName.ToLower() == "{{objectname}}")
					{
						ObjName = ColCurrent;
					}
					if (Objwhere.ToLower() == "{{objectwhere}}")
					{
						Objwhere = ObjectWhere;
					}

					if (ObjName.Contains("{{") || Objwhere.Contains("{{"))
					{
						// For a collection, name placeholders are filled from the user's default
						// variables; for a single object they come from the caller's record.
						if (GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
						{
							if (ObjName.Contains("{{"))
							{
								ObjName = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(ObjName);
							}
						}
						else
						{
							EntityObject SourceObj = new EntityObject(ColCurrent, ObjectWhere, GlobalVars.ConfToken);
							if (ObjName.Contains("{{"))
							{
								ObjName = SourceObj.ParseString(ObjName);
							}
						}
					}
					// Whether an entity or a collection is loaded depends on the caller's object
					// configuration. When ObjectName is blank, both stay null and the parameters
					// resolve without a record.
					if (!GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
					{
						EObj = new EntityObject(ObjectName, ObjectWhere, GlobalVars.ConfToken);
					}
					else
					{
						COllDb = new EntityCollection(ObjectName, ObjectWhere, GlobalVars.ConfToken);
					}
				}
				ReportParamsHelper rph = new ReportParamsHelper();
				rph.ReportName = ReportName;
				rph.Template = GetReportTemplate(EObj);
				// ReportParamsDefaults changes OBr.Params in place, so the helper and the settings
				// object share the same parameter instances.
				rph.Properties = ReportParamsDefaults(OBr.Params, EObj, Defaults);
				rph.ObjectName = ObjectName;
				rph.ObjectWhere = ObjectWhere;
				// With a single entity the toolbar is resolved through it; otherwise the module's
				// toolbar is returned as configured.
				rph.Buttons = !Util.IsBlank(EObj) ? EObj.GetToolBar(m.Toolbar) : m.Toolbar;
				rph.Title = TL.Translate(OBr.ReportDescrip, Localization.eTranslation_Areas.Toolbar);

				List<FormAction> actions = null;

				// Load Dependencies
				if ((!Util.IsBlank(OBr.LoadProcessName)))
				{
					// The load process sees each parameter's resolved default value as the current
					// form value.
					BaseCollection Fields = new BaseCollection();
					foreach (ObjectReportsParam p in rph.Properties.Values)
					{
						Fields.Add(p.Name, p.DefaultValue);
					}
					actions = ExecLoadProcess(OBr.LoadProcessName, new FormSender()
					{
						Entity = EObj,
						Collection = COllDb,
						Defaults = Defaults,
						FormValues = Fields,
						ReportName = OBr.ReportName,
						ObjectName = ObjectName
					});
					// Actions are applied only to parameters the report defines. A value change is
					// stored as the text form of newValue, since parameter defaults are strings.
					foreach (FormAction a in actions)
					{
						if (!Util.IsBlank(a.PropertyName))
						{
							if (rph.Properties.Contains(a.PropertyName))
							{
								if (a.changeValue)
								{
									rph.Properties[a.PropertyName].DefaultValue = a.newValue.ToString();
								}
								if (a.changeClass)
								{
									rph.Properties[a.PropertyName].CssClass = a.newClass;
								}
								if (a.changeRequired)
								{
									rph.Properties[a.PropertyName].IsRequired = a.newRequired;
								}
								if (a.changeEnabled)
								{
									rph.Properties[a.PropertyName].Locked = !a.newEnabled;
								}
								if (a.changeVisibility)
								{
									rph.Properties[a.PropertyName].Hide = !a.newVisibility;
								}
								if (a.changeSQL)
								{
									rph.Properties[a.PropertyName].SQLSentence = a.newSQL;
									if (!Util.IsBlank(a.newSQL))
									{
										rph.Properties[a.PropertyName].LoadListvalues(GlobalVars.ConfToken);
									}
									rph.Properties[a.PropertyName].DropDownValues = a.newSqlItems;
								}
								if (a.changeCustomProperty)
								{
									rph.Properties[a.PropertyName].SetNewvalues(a.newCustomProperty);
									rph.Properties[a.PropertyName].DropDownValues = a.newSqlItems;
								}
							}
						}
					}
				}

				// The same rule as in GetEditTemplate: skip loading only where the first matching
				// action cleared the SQL.
				foreach (ObjectProperty prop in rph.Properties.Values)
				{
					if (actions == null || actions.Find(action => action.PropertyName == prop.Name) == null ||
							!actions.Find(action => action.PropertyName == prop.Name).changeSQL ||
							!Util.IsBlank(actions.Find(action => action.PropertyName == prop.Name).newSQL))
					{
						prop.LoadListvalues(GlobalVars.ConfToken);
					}
				}
				return rph;
			}
			catch (Exception e)
			{
				Sentinel.logControllerErrors(e, Sentinel.eErrorSeverity.Critical, "EditController", ObjectName, ObjectWhere, "ConfConnectionString", "getReportParamsTemplate", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, string.Format("ModuleName {0} ReportName {1}", ModuleName, ReportName));
				throw new LocalizedException(e);
			}
		}

		/// <summary>
		/// Builds a "generic" template from the environment's "report_params" default template.
		/// Data is filled from the entity's basic properties only when an entity is given.
		/// Otherwise ObjectName stays empty and Data is left as Template initializes it.
		/// </summary>
		private static Template GetReportTemplate(EntityObject ObjectEntity)
		{
			string ObjectName = "";
			try
			{
				if (!Util.IsBlank(ObjectEntity))
				{
					ObjectName = ObjectEntity.Name;
				}
				DefaultTemplate template = GlobalVars.ConfToken.EnvironmentSettings.DefaultTemplates["report_params"];

				Template t = new Template();
				t.Id = "generic";
				t.ObjectName = ObjectName; 
				t.TemplateType = template.TemplateType; ;
				t.Body = template.Body;
				t.Footer = template.Footer;
				t.Header = template.Header;
				t.Description = template.Description;
				if (!Util.IsBlank(ObjectEntity))
				{
					t.Data = ObjectEntity.BasicProperties();
				}
				return t;
			}
			catch (Exception e)
			{
				throw new LocalizedException(e, "Error getting template type report_params for object {0}", ObjectName);
			}
		}

		/// <summary>
		/// Process counterpart of GetReportParamsTemplate, with the same module resolution and
		/// load-process handling. It also returns the translated run button text, the run button
		/// icon and the process's parameter script.
		/// </summary>
		public static ProcessParamsHelper GetProcessParamsTemplate(string ObjectName, string ObjectWhere, string ModuleName, string ProcessName, KeyValuePairs[] Defaults)
		{
			EntityObject EObj = null;
			EntityCollection COllDb = null;
			Translator TL = new Translator();
			try
			{
				if (Util.IsBlank(ProcessName))
				{
					throw new LocalizedException("Process must have a Process Id", LocalizedException.SeverityTypes.Critical);
				}

				ProcessConfig PC;
				try
				{
					PC = new ProcessConfig(ProcessName);
				}
				catch (Exception e)
				{
					throw new LocalizedException(e, "Process {0} could not be loaded", ProcessName);
				}

				ModuleDefinition m = GlobalVars.ConfToken.EnvironmentSettings.GetModule(ModuleName, null);

				if (!Util.IsBlank(ObjectName))
				{
					string ColCurrent = ObjectName;
					if (ObjectWhere == null)
					{
						ObjectWhere = "";
					}
					string ObjName = m.ObjectName;
					string Objwhere = m.ObjectFilter;
					if (Util.IsBlank(ObjName) || Util.IsBlank(Objwhere))
					{
						throw new LocalizedException("Module object name and module object where can't be blank", LocalizedException.SeverityTypes.Critical);
					}
					if (ObjName.ToLower() == "{{objectname}}")
					{
						ObjName = ColCurrent;
					}
					if (Objwhere.ToLower() == "{{objectwhere}}")
					{
						Objwhere = ObjectWhere;
					}
					
					if (ObjName.Contains("{{") || Objwhere.Contains("{{"))
					{
						if (GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
						{
							if (ObjName.Contains("{{"))
							{
								ObjName = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(ObjName);
							}
						}
						else
						{
							EntityObject SourceObj = new EntityObject(ColCurrent, ObjectWhere, GlobalVars.ConfToken);
							if (ObjName.Contains("{{"))
							{
								ObjName = SourceObj.ParseString(ObjName);
							}
						}
					}
					// The record the parameters resolve against is built from the caller's
					// ObjectName and ObjectWhere.
					if (!GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
					{
						EObj = new EntityObject(ObjectName, ObjectWhere, GlobalVars.ConfToken);
					}
					else
					{
						COllDb = new EntityCollection(ObjectName, ObjectWhere, GlobalVars.ConfToken);
					}
				}
				ProcessParamsHelper php = new ProcessParamsHelper();
				php.ProcessName = ProcessName;
				php.RunButtonText = TL.Translate(PC.RunButtonText, Localization.eTranslation_Areas.Toolbar);
				php.RunButtonIconName = PC.RunButtonIconName;
				php.Template = GetProcessTemplate(EObj);
				// ProcessParamsDefaults changes the process configuration's parameter objects in
				// place and returns the same collection.
				php.Properties = ProcessParamsDefaults(PC.Params, EObj, Defaults);
				php.ObjectName = ObjectName;
				php.ObjectWhere = ObjectWhere;
				php.Buttons = !Util.IsBlank(EObj) ? EObj.GetToolBar(m.Toolbar) : m.Toolbar;
				php.Title = TL.Translate(PC.ProcessDescrip, Localization.eTranslation_Areas.Toolbar);
				php.JSforParams = PC.JSforParams;

				List<FormAction> actions = null;

				// Load Dependencies
				if ((!Util.IsBlank(PC.LoadProcessName)))
				{
					BaseCollection Fields = new BaseCollection();
					// The process's load process receives each parameter's resolved default as its
					// current value.
					foreach (ProcessParam p in php.Properties.Values)
					{
						Fields.Add(p.Name, p.DefaultValue);
					}
					actions = ExecLoadProcess(PC.LoadProcessName, new FormSender()
					{
						Entity = EObj,
						Collection = COllDb,
						Defaults = Defaults,
						FormValues = Fields,
						ProcessName = PC.ProcessName,
						ObjectName = ObjectName
					});
					foreach (FormAction a in actions)
					{
						if (!Util.IsBlank(a.PropertyName))
						{
							if (php.Properties.Contains(a.PropertyName))
							{
								// Parameter defaults are strings, so a changed value is stored as
								// the text form of newValue.
								if (a.changeValue)
								{
									php.Properties[a.PropertyName].DefaultValue = a.newValue.ToString();
								}
								if (a.changeClass)
								{
									php.Properties[a.PropertyName].CssClass = a.newClass;
								}
								if (a.changeRequired)
								{
									php.Properties[a.PropertyName].IsRequired = a.newRequired;
								}
								if (a.changeEnabled)
								{
									php.Properties[a.PropertyName].Locked = !a.newEnabled;
								}
								if (a.changeVisibility)
								{
									php.Properties[a.PropertyName].Hide = !a.newVisibility;
								}
								if (a.changeSQL)
								{
									php.Properties[a.PropertyName].SQLSentence = a.newSQL;
									if (!Util.IsBlank(a.newSQL))
									{
										php.Properties[a.PropertyName].LoadListvalues(GlobalVars.ConfToken);
									}
									php.Properties[a.PropertyName].DropDownValues = a.newSqlItems;
								}
								if (a.changeCustomProperty)
								{
									php.Properties[a.PropertyName].SetNewvalues(a.newCustomProperty);
									php.Properties[a.PropertyName].DropDownValues = a.newSqlItems;
								}
							}
						}
					}
				}

				// A parameter keeps the items set by its action only when that action cleared the
				// SQL; every other parameter loads its list here.
				foreach (ObjectProperty prop in php.Properties.Values)
				{
					if (actions == null || actions.Find(action => action.PropertyName == prop.Name) == null ||
							!actions.Find(action => action.PropertyName == prop.Name).changeSQL ||
							!Util.IsBlank(actions.Find(action => action.PropertyName == prop.Name).newSQL))
					{
						prop.LoadListvalues(GlobalVars.ConfToken);
					}
				}
				return php;
			}
			catch (Exception e)
			{
				Sentinel.logControllerErrors(e, Sentinel.eErrorSeverity.Critical, "EditController", ObjectName, ObjectWhere, "ConfConnectionString", "getProcessParamsTemplate", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, string.Format("ModuleName {0} ProcessName {1}", ModuleName, ProcessName));
				throw new LocalizedException(e);
			}
		}

		/// <summary>
		/// Typed wrapper over ParseParamsDefaults; the cast holds because that method returns the
		/// same collection it was given.
		/// </summary>
		public static ObjectReportsParamCollection ReportParamsDefaults(ObjectReportsParamCollection Params, EntityObject Entity, KeyValuePairs[] Defaults)
		{
			return (ObjectReportsParamCollection)ParseParamsDefaults(Params, Entity, Defaults);
		}

		/// <summary>
		/// Typed wrapper for process parameters, relying on ParseParamsDefaults returning its input
		/// collection.
		/// </summary>
		private static ProcessParamCollection ProcessParamsDefaults(ProcessParamCollection Params, EntityObject Entity, KeyValuePairs[] Defaults)
		{
			return (ProcessParamCollection)ParseParamsDefaults(Params, Entity, Defaults);
		}

		/// <summary>
		/// Resolves each parameter's default value and copies the user's object permissions onto
		/// it, changing the parameter objects in place. Supplied Defaults act as a lookup for
		/// {{key}} placeholders, an entity fills its own field placeholders, and without an entity
		/// the user's default variables are used. Combo parameters tied to a SecurityObject get
		/// that object's visibility filter added to their SQL.
		/// </summary>
		private static ObjectPropertyCollection ParseParamsDefaults(ObjectPropertyCollection Params, EntityObject Entity, KeyValuePairs[] Defaults)
		{
			BaseCollection ValuesCol = new BaseCollection();
			Translator TL = new Translator();
			// Defaults become the lookup that Util.ParseString uses for {{key}} placeholders; a
			// null Defaults leaves it empty.
			if (Defaults != null)
			{
				foreach (KeyValuePairs p in Defaults)
				{
					ValuesCol.Add(p.Key, p.Value);
				}
			}
			foreach (ObjectProperty p in Params.Values)
			{
				if (!Util.IsBlank(p.DefaultValue))
				{
					if (p.DefaultValue.Contains("{{"))
					{
						if (Entity != null)
						{
							// The entity is tried first. If its ParseString leaves the value blank
							// or still holding placeholders, the Defaults are substituted first
							// and the entity parses the rest; otherwise Parsevalue gives the
							// result. For example, "{{FromDate}}", found in Defaults but not on
							// the entity, takes the Defaults path.
							if (Util.IsBlank(Entity.ParseString(p.DefaultValue)) || (Entity.ParseString(p.DefaultValue)).Contains("{{"))
							{
								p.DefaultValue = Entity.ParseString(Util.ParseString(p.DefaultValue, ValuesCol, false));
							}
							else
							{
								p.DefaultValue = Entity.Parsevalue(p.DefaultValue);
							}
						}
						else
						{
							// Without an entity, the user's default variables are replaced first
							// and the Defaults fill what remains.
							p.DefaultValue = Util.ParseString(GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(p.DefaultValue), ValuesCol, false);
						}
					}
					else
					{
						// The literal default "date", in any case, becomes today's date in
						// yyyy-MM-dd form.
						if (p.DefaultValue.ToLower() == "date")
						{
							p.DefaultValue = DateTime.Now.ToString("yyyy-MM-dd");
						}
					}
					// Translation markers are resolved last, after all placeholder substitution.
					if (p.DefaultValue.Contains("{{translate"))
					{
						p.DefaultValue = TL.TranslateMarker(p.DefaultValue);
					}
				}
				// Permission flags are copied only when the user's object security has an entry
				// for the linked object; otherwise the flags keep their configured values.
				if (!Util.IsBlank(p.ObjNameLink) && GlobalVars.ConfToken.UserSecurity.ObjectSecurity.Contains(p.ObjNameLink))
				{
					Objects.Security.UserObjectSecurity uOS = GlobalVars.ConfToken.UserSecurity.ObjectSecurity[p.ObjNameLink];
					p.CanView_ComboObject = uOS._Visible;
					p.CanEdit_ComboObject = uOS._CanUpdate;
				}
				if (!Util.IsBlank(p.AllowNewObject) && GlobalVars.ConfToken.UserSecurity.ObjectSecurity.Contains(p.AllowNewObject))
				{
					Objects.Security.UserObjectSecurity uOS = GlobalVars.ConfToken.UserSecurity.ObjectSecurity[p.AllowNewObject];
					p.CanInsert_ComboObject = uOS._CanInsert;
				}
				// An object with no security entry allows inserting from the combo, while an
				// object with an entry uses that entry's _CanInsert.
				if (!Util.IsBlank(p.ComboAllowSave_Object))
				{
					if (!GlobalVars.ConfToken.UserSecurity.ObjectSecurity.Contains(p.ComboAllowSave_Object))
					{
						p.ComboAllowSave_CanInsert = true;
					}
					else
					{
						p.ComboAllowSave_CanInsert = GlobalVars.ConfToken.UserSecurity.ObjectSecurity[p.ComboAllowSave_Object]._CanInsert;
					}
				}
				// Combo-type parameters tied to a SecurityObject get its visible filter added to
				// their SQL. For a collection, the filter of its DefaultChild is used.
				if ((p.ControlType == "combo" || p.ControlType == "dbcombo" || p.ControlType == "multicombo"))
				{
					if (!Util.IsBlank(p.SecurityObject))
					{
						string ObjName = p.SecurityObject;
						if (GlobalVars.ConfToken.ObjectsConfiguration.Objects(ObjName).IsCollection)
						{
							ObjName = GlobalVars.ConfToken.ObjectsConfiguration.Objects(ObjName).DefaultChild;
						}
						if (!Util.IsBlank(p._SQlSentence))
						{
							p._SQlSentence = Utilities.SQL.SQLUtilities.AddWhere(p._SQlSentence, GlobalVars.ConfToken.UserSecurity.GetCollectionVisibleFilter(ObjName), true);
						}

						// The edit sentence is emptied. Elsewhere a non-blank _SQLEditSentence
						// takes precedence over _SQlSentence, so clearing it leaves the filtered
						// sentence in use.
						p._SQLEditSentence = "";
					}
				}
			}
			return Params;
		}

		/// <summary>
		/// Same as GetReportTemplate but based on the "process_params" default template.
		/// </summary>
		private static Template GetProcessTemplate(EntityObject ObjectEntity)
		{
			string ObjectName = "";
			try
			{
				DefaultTemplate template = GlobalVars.ConfToken.EnvironmentSettings.DefaultTemplates["process_params"];

				if (!Util.IsBlank(ObjectEntity))
				{
					ObjectName = ObjectEntity.Name;
				}

				Template t = new Template();
				t.Id = "generic";
				t.ObjectName = ObjectName;
				t.TemplateType = template.TemplateType;
				t.Body = template.Body;
				t.Footer = template.Footer;
				t.Header = template.Header;
				t.Description = template.Description;
				
				if (!Util.IsBlank(ObjectEntity))
				{
					t.Data = ObjectEntity.BasicProperties();
				}
				return t;
			}
			catch (Exception e)
			{
				throw new LocalizedException(e, "Error getting template type process_params for object {0}", ObjectName);
			}
		}
		
		/// <summary>
		/// Returns one property's configuration from a process (Mode "process"), a report (Mode
		/// "report") or an object (any other Mode), matching Mode case-insensitively. A null Name
		/// throws before anything is loaded.
		/// </summary>
		public static ObjectProperty GetPropConfig(string Mode, string Name, string PropertyName)
		{
			if (Name == null)
			{
				throw new LocalizedException(Mode+"Name not specified", LocalizedException.SeverityTypes.Critical);
			}

			ObjectPropertyCollection OPC;
			switch (Mode.ToLower())
			{
				case "process":
					try
					{
						ProcessConfig pc = new ProcessConfig(Name);
						OPC = pc.Params;
					}
					catch (Exception e)
					{
						throw new LocalizedException(e, "Process {0} could not be loaded", Name);
					}
					break;
				case "report":
					try
					{
						ReportSettings obr = new ReportSettings(Name);
						OPC = obr.Params;
					}
					catch (Exception e)
					{
						throw new LocalizedException(e, "Report Id {0} could not be loaded", Name);
					}
					break;
				default:
					OPC = GlobalVars.ConfToken.ObjectsConfiguration[Name].Properties;
					break;
			}
			return OPC[PropertyName];
		}

		/// <summary>
		/// Returns one page of combo rows. The client sends the SQL and search filter encrypted;
		/// they are decrypted and the user's default variables are filled in. When Value is
		/// non-blank, the filter is applied and any named find-string parameters it mentions are
		/// bound. The data manager is closed in finally whether or not the query succeeds.
		/// </summary>
		public static List<BaseCollection> GetComboData(string Mode, string ObjectName, string PropertyName, string CryptedSql, string CryptedFilter, string Value, int Page, string AdditionalWhere)
		{
			DataManager Dm = null;
			string SQL = "";
			try
			{
				ObjectProperty PropConfig = GetPropConfig(Mode, ObjectName, PropertyName);
				UserConnection cnn = GlobalVars.ConfToken.UserSecurity.ConnectionStrings[PropConfig.ConnStringId];
				Utilities.Cryptography.Encryption CD = new Utilities.Cryptography.Encryption();
				// Page size defaults to the active interface's DefaultDropDownRows, and the
				// property's DropDownRows wins only when it is above 1. For example, a default of
				// 20 with DropDownRows 50 gives 50, while DropDownRows 1 keeps 20.
				int PageSize = GlobalVars.ConfToken.UserSecurity.Profile.ActiveInterface().DefaultDropDownRows;
				System.Collections.Generic.List<System.Data.Common.DbParameter> Params = new System.Collections.Generic.List<System.Data.Common.DbParameter>();
				if (!Utilities.General.Util.IsBlank(PropConfig.DropDownRows) && PropConfig.DropDownRows > 1)
                {
					PageSize = PropConfig.DropDownRows;
                }

				Dm = new DataManager(cnn);
				SQL = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(CD.DeCrypt(CryptedSql));
				if (!Util.IsBlank(Value))
				{
					string filter = CD.DeCrypt(CryptedFilter);
					// An inline {{FindString}} placeholder receives the value as text with single
					// quotes doubled, so "O'Neil" is inserted as "O''Neil".
					if (filter.ToLower().Contains("{{findstring}}"))
					{
						filter = Util.ReplaceStr(filter, "{{FindString}}", Value.Replace("'", "''"));
					}
					string PreFix = Dm.ParameterNamePrefix;
					SQL = Utilities.SQL.SQLUtilities.AddWhere(SQL, filter, true);
					// Each find-string parameter the filter names is bound with its own wildcards.
					// For example, with prefix "@" and Value "ab", @FindString gets "%ab%" with
					// size 4, @FindStringStarts gets "ab%", @FindStringEnds gets "%ab", and
					// @FindStringExact gets "ab".
					if (filter.ToLower().Contains(PreFix + "findstring"))
					{
						DbParameter p = Dm._connector.GetDbParameter(PreFix + "FindString", DbType.String, Value.Length + 2);
						p.Value = '%' + Value + '%';
						Params.Add(p);
					}

					if (filter.ToLower().Contains(PreFix + "findstringstarts"))
					{
						DbParameter p = Dm._connector.GetDbParameter(PreFix + "FindStringStarts", DbType.String, Value.Length + 1);
						p.Value = Value + '%';
						Params.Add(p);
					}

					if (filter.ToLower().Contains(PreFix + "findstringends"))
					{
						DbParameter p = Dm._connector.GetDbParameter(PreFix + "FindStringEnds", DbType.String, Value.Length + 1);
						p.Value = '%' + Value;
						Params.Add(p);
					}

					if (filter.ToLower().Contains(PreFix + "findstringexact"))
					{
						DbParameter p = Dm._connector.GetDbParameter(PreFix + "FindStringExact", DbType.String, Value.Length);
						p.Value = Value;
						Params.Add(p);
					}
				}
				// AdditionalWhere is appended after the search filter; both go through AddWhere.
				if (!Util.IsBlank(AdditionalWhere))
				{
					SQL = Utilities.SQL.SQLUtilities.AddWhere(SQL, AdditionalWhere, true);
				}
				return Utilities.SQL.SQLUtilities.DataTableToList(Dm.DataTable(SQL, Page, PageSize, Params), GlobalVars.ConfToken);
			}
			catch (Exception e)
			{
				Sentinel.logControllerErrors(e, Sentinel.eErrorSeverity.Critical, "EditController", ObjectName, "", "", "getComboData", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "PropertyName" + PropertyName + System.Environment.NewLine + SQL);
				throw new LocalizedException(e, string.Format("Error in Edit GetComboData for Object {0} and Property {1}", ObjectName, PropertyName), LocalizedException.SeverityTypes.Critical);
			}
			finally
			{
				if (Dm != null) Dm.Close();
			}
		}

		public static object GetComboText(string Mode, string ObjectName, string PropertyName, string CryptedSql, string CryptedFilter, string Value, int Page, string AdditionalWhere, string SQLValueField)
		{
			string ConnStringId = "";
			DataManager Dm = null;
			string SQL = "";
			try
			{
				ObjectProperty propConfig = GetPropConfig(Mode, ObjectName, PropertyName);

				UserConnection cnn = GlobalVars.ConfToken.UserSecurity.ConnectionStrings[propConfig.ConnStringId];
				Utilities.Cryptography.Encryption CD = new Utilities.Cryptography.Encryption();

				int PageSize = GlobalVars.ConfToken.UserSecurity.Profile.ActiveInterface().DefaultDropDownRows;
				System.Collections.Generic.List<System.Data.Common.DbParameter> Params = new System.Collections.Generic.List<System.Data.Common.DbParameter>();
				if (!Utilities.General.Util.IsBlank(propConfig.DropDownRows) && propConfig.DropDownRows > 1)
				{
					PageSize = propConfig.DropDownRows;
				}

				Dm = new DataManager(cnn);
				ConnStringId = propConfig.ConnStringId;
				if (!Util.IsBlank(Value))
				{
					SQL = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(CD.DeCrypt(CryptedSql));
					string ValueField = propConfig.SQLValueField;
					if (Util.IsBlank(propConfig.SQLValueField))
					{
						ValueField = SQLValueField;
					}
					string PreFix = Dm.ParameterNamePrefix;
					string ValueFilter = ValueField + " = "+ PreFix + "Value";
					DbParameter p = Dm._connector.GetDbParameter(PreFix + "Value", DbType.String, Value.Length);
					p.Value = Value;
					Params.Add(p);
					SQL = Utilities.SQL.SQLUtilities.AddWhere(SQL, ValueFilter, true);
					if (!Util.IsBlank(AdditionalWhere))
					{
						SQL = Utilities.SQL.SQLUtilities.AddWhere(SQL, AdditionalWhere, true);
					}
					var data = Dm.DataTable(SQL, Page, PageSize, Params);
					if (data != null && data.Rows.Count > 0)
                    {
						return Utilities.SQL.SQLUtilities.DataTableToList(data, GlobalVars.ConfToken);
                    }
				}
				// Also reached when Value is blank, in which case no query runs.
				return DBNull.Value;
			}
			catch (Exception e)
			{
				Sentinel.logControllerErrors(e, Sentinel.eErrorSeverity.Critical, "EditController", ObjectName, "", ConnStringId, "getComboText", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "PropertyName" + PropertyName + System.Environment.NewLine + SQL);
				throw new LocalizedException(e, "Error in Edit GetComboText for Object {0} and Property {1}", ObjectName, PropertyName);
			}
			finally
			{
				if (Dm != null) Dm.Close();
			}
		}

		/// <summary>
		/// View-based counterpart of GetComboText. The field name is checked by CheckFieldName and
		/// the value is inlined with single quotes doubled. For example, field Name and value
		/// "O'Neil" give Name = 'O''Neil'. Up to 5000 rows of the first page are read, and
		/// DBNull.Value is returned when none match.
		/// </summary>
		public static object GetComboTextByView(string ObjectName, string ViewName, string ValueField, string Value)
		{
			try
			{
				EntityObject Entity = new EntityObject(ObjectName, GlobalVars.ConfToken);
				string viewFilter = CheckFieldName(ValueField)+" = '"+(Value ?? "").Replace("'", "''")+"'";
				var data = Entity.GetDataView(ViewName, 0, 5000, viewFilter);
				if (data != null && data.Rows.Count > 0)
				{
					return Utilities.SQL.SQLUtilities.DataTableToList(data, GlobalVars.ConfToken);
				}
				return DBNull.Value;
			}
			catch (Exception e)
			{
				throw new LocalizedException(e);
			}
		}

		/// <summary>
		/// Returns a page of combo rows from an entity view. With SQLFilter and a non-blank Value,
		/// the filter's placeholders are replaced by the quoted search text. Without SQLFilter,
		/// DisplayField is matched with LIKE. AdditionalWhere is then ANDed on. HasSecurityObject
		/// switches the query to the parent collection's view.
		/// </summary>
		public static List<BaseCollection> GetComboDataView(string ObjectName, string ViewName, string DisplayField, string Value, int Page, string PageSize, string AdditionalWhere, string SQLFilter, string CnnString, bool HasSecurityObject=false)
		{
			DataManager Dm = null;
			string ConnStringId = "";
			string viewFilter = "";
			try
			{
				// PageSize arrives as text; a blank one takes the interface default and is
				// converted with Convert.ToInt32 when the view is queried.
				if (Util.IsBlank(PageSize))
				{
					PageSize = GlobalVars.ConfToken.UserSecurity.Profile.ActiveInterface().DefaultDropDownRows.ToString();
				}
				EntityObject Entity = new EntityObject(ObjectName, GlobalVars.ConfToken);
				ConnStringId = Entity.Configuration.ConnStringId;
				if (!Util.IsBlank(SQLFilter))
				{
					if (!Util.IsBlank(Value))
					{
						// A data manager is opened only here, to read the parameter prefix for
						// this object's connection.
						Dm = new DataManager(GlobalVars.ConfToken.UserSecurity.ConnectionStrings[ConnStringId]);
						string filter = SQLFilter;
						string value = Value.Replace("'", "''");
						if (filter.Contains("{{FindString}}"))
						{
							filter = Util.ReplaceStr(filter, "{{FindString}}", value);
						}

						string PreFix = Dm.ParameterNamePrefix;
						// The lower-cased copy is taken once, so every check below tests the
						// filter as it was before these replacements.
						string lowerFilter = filter.ToLower();
						// A quoted placeholder receives only the wildcard text, while an unquoted
						// one gets quotes added. For example, with prefix "@" and value "ab", both
						// "Name like @findstring" and "Name like '@findstring'" become "Name like
						// '%ab%'".
						if (lowerFilter.Contains(PreFix + "findstring"))
						{
							if (lowerFilter.Contains("'"+ PreFix + "findstring'"))
							{
								// ReplacePlaceholder ignores matches followed by a word character,
								// so @findstring here leaves @findstringstarts, @findstringends
								// and @findstringexact for the branches below.
								filter = ReplacePlaceholder(filter, PreFix + "findstring", "%" + value + "%");
							}
							else
							{
								filter = ReplacePlaceholder(filter, PreFix + "findstring", "'%" + value + "%'");
							}
						}

						if (lowerFilter.Contains(PreFix + "findstringstarts"))
						{
							if (lowerFilter.Contains("'" + PreFix + "findstringstarts'"))
							{
								filter = Util.ReplaceStr(filter, PreFix + "findstringstarts", value + '%');
							}
							else
							{
								filter = Util.ReplaceStr(filter, PreFix + "findstringstarts", "'" + value + "%'");
							}
						}

						if (lowerFilter.Contains(PreFix + "findstringends"))
						{
							if (lowerFilter.Contains("'" + PreFix + "findstringends'"))
							{
								filter = Util.ReplaceStr(filter, PreFix + "findstringends", '%' + value);
							}
							else
							{
								filter = Util.ReplaceStr(filter, PreFix + "findstringends", "'%" + value + "'");
							}
						}

						if (lowerFilter.Contains(PreFix + "findstringexact"))
						{
							if (lowerFilter.Contains("'" + PreFix + "findstringexact'"))
							{
								filter = Util.ReplaceStr(filter, PreFix + "findstringexact", value);
							}
							else
							{
								filter = Util.ReplaceStr(filter, PreFix + "findstringexact", "'" + value + "'");
							}
						}
						viewFilter = Utilities.SQL.SQLUtilities.AddWhere(viewFilter, filter, true);
					}
				}
				else if (!Util.IsBlank(Value) && !Util.IsBlank(DisplayField))
				{
					// Without a configured filter, the display field is matched anywhere in its
					// text, for example "(Name like '%ab%')" for Value "ab".
					viewFilter = "("+CheckFieldName(DisplayField)+" like '%" + Value.Replace("'", "''") + "%')";
				}
				// For example, a filter "(Name like '%ab%')" with AdditionalWhere "Active=1"
				// becomes "(Name like '%ab%') AND (Active=1)"; on its own it becomes "
				// (Active=1)".
				if (!Util.IsBlank(AdditionalWhere))
				{
					if (!Util.IsBlank(viewFilter))
					{
						viewFilter = viewFilter + " AND (" + AdditionalWhere + ")";
					}
					else
					{
						viewFilter = " (" + AdditionalWhere + ")";
					}
				}
				if (!HasSecurityObject)
				{
					return Utilities.SQL.SQLUtilities.DataTableToList(Entity.GetDataView(ViewName, Page, Convert.ToInt32(PageSize), viewFilter, "", CnnString, Value), GlobalVars.ConfToken);
				}
				else
				{
					return Utilities.SQL.SQLUtilities.DataTableToList(new EntityCollection(Entity.ParentName, GlobalVars.ConfToken).GetDataView(ViewName, Page, Convert.ToInt32(PageSize), viewFilter, "", Value), GlobalVars.ConfToken);
				}
			}
			catch (Exception e)
			{
				Sentinel.logControllerErrors(e, Sentinel.eErrorSeverity.Critical, "EditController", ObjectName, "", ConnStringId, "getComboDataView", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, string.Format("ViewName {0} viewFilter={1}", ViewName, viewFilter));
				throw new LocalizedException(e, "Error in Edit GetComboDataView for Object {0} and View {1}", ObjectName, ViewName);
			}
			finally
			{
				if (Dm != null) Dm.Close();
			}
		}

		/// <summary>
		/// Accepts names built only from word characters and dots, bracketed names or
		/// backtick-quoted names, and throws otherwise. For example, "t.Name", "[Order Date]" and
		/// "`code`" pass, while "Name Desc" with its space and null both throw.
		/// </summary>
		private static string CheckFieldName(string FieldName)
		{
			if (FieldName == null || !System.Text.RegularExpressions.Regex.IsMatch(FieldName, @"^([\w\.]|\[[^\]]+\]|`[^`]+`)+$"))
			{
				throw new LocalizedException("Invalid field name", LocalizedException.SeverityTypes.Critical);
			}
			return FieldName;
		}

		/// <summary>
		/// Case-insensitive replacement of Name wherever it is not followed by a word character.
		/// The name is escaped, and the match evaluator inserts NewValue literally, so "$" in the
		/// value is not read as a substitution pattern.
		/// </summary>
		private static string ReplacePlaceholder(string Text, string Name, string NewValue)
		{
			return System.Text.RegularExpressions.Regex.Replace(Text, System.Text.RegularExpressions.Regex.Escape(Name) + @"(?!\w)", m => NewValue, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
		}

		/// <summary>
		/// Designer-only: sends new sizes and positions for form properties to a stored procedure
		/// chosen by Mode ("process", "report", or any other value for objects; the match is
		/// case-sensitive). The first array element's Name identifies the owner for logging. For
		/// objects, the property configuration is reloaded after success. A failed call rethrows
		/// the data manager's LastException.
		/// </summary>
		public static bool ResizeProperties(string Mode, PropertyResize[] Properties)
		{
			try
			{
				if (GlobalVars.ConfToken.UserSecurity.IsDesigner)
				{
					DateTime Start = DateTime.Now;
					DataManager Dm = new DataManager(GlobalVars.ConfToken.UserSecurity.ConnectionStrings["ConfConnectionString"]);
					BaseCollection Params = new BaseCollection();
					Params.Add("Properties", SQLUtilities.ArrayToDatatable(Properties));
					// The owner name is read from the first element only, so every element is
					// expected to belong to the same process, report or object.
					string Name = Properties[0].Name;
					string StoreName = "";
					switch (Mode)
					{
						case "process":
							StoreName = "pNet_ResizeProcessProperties";
							break;
						case "report":
							StoreName = "pNet_ResizeReportProperties";
							break;
						default:
							StoreName = "pNet_ResizeProperties";
							break;
					}
					if (Dm.ExecuteStored(StoreName, Params))
					{
						DateTime End = DateTime.Now;
						switch (Mode)
						{
							case "process":
								ProcessManager.LogExternalAction(GlobalVars.ConfToken, Start, End, "Properties size and position Updated", "ResizeProperties", "sysProcessParams", string.Format("Processes_Params.ProcessName='{0}'", Name));
								break;
							case "report":
								ProcessManager.LogExternalAction(GlobalVars.ConfToken, Start, End, "Properties size and position Updated", "ResizeProperties", "sysReportParams", string.Format("Reports_Params.ReportName='{0}'", Name));
								break;
							default:
								GlobalVars.ConfToken.ObjectsConfiguration.Reload(Name, ObjectSettings.eReloadType.Properties);
								ProcessManager.LogExternalAction(GlobalVars.ConfToken, Start, End, "Properties size and position Updated", "ResizeProperties", "sysObjectProperties", string.Format("Objects_Properties.ObjectName='{0}'", Name));
								break;
						}
						return true;
					}
					else
					{
						throw Dm.LastException;
					}
				}
				else
				{
					throw new LocalizedException("Must be designer to resize properties", LocalizedException.SeverityTypes.Warning, "Security Warning");
				}
			}
			catch (Exception e)
			{
				Sentinel.logControllerErrors(e, Sentinel.eErrorSeverity.Warning, "EditController", "", "", "ConfConnectionString", "ResizeProperties", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, Mode);
				throw new LocalizedException(e, LocalizedException.SeverityTypes.Critical);
			}
		}

		/// <summary>
		/// Designer-only: inserts a separator row above or relative to PropertyName through a
		/// stored procedure picked by Mode, passing Above as given. Only the object case reloads
		/// configuration. Failures rethrow the data manager's LastException and are logged at
		/// Information level.
		/// </summary>
		public static bool InsertSeparator(string Mode, string Name, string PropertyName, int Above)
		{
			BaseCollection Params = new BaseCollection();
			DataManager Dm = null;
			try
			{
				if (GlobalVars.ConfToken.UserSecurity.IsDesigner)
				{
					Dm = new DataManager(GlobalVars.ConfToken.UserSecurity.ConnectionStrings["ConfConnectionString"]);
					switch (Mode)
                    {
						case "process":
							Params.Add("ProcessName", Name);
							Params.Add("ParamName", PropertyName);
							Params.Add("Above", Above);
							if (Dm.ExecuteStored("pNet_CreateProcessPropSeparator", Params))
							{
								return true;
							}
							else
							{
								throw Dm.LastException;
							}
						case "report":
							Params.Add("ReportName", Name);
							Params.Add("ParamName", PropertyName);
							Params.Add("Above", Above);
							if (Dm.ExecuteStored("pNet_CreateReportPropSeparator", Params))
							{
								return true;
							}
							else
							{
								throw Dm.LastException;
							}
						default:
							Params.Add("ObjectName", Name);
							Params.Add("PropertyName", PropertyName);
							Params.Add("Above", Above);
							if (Dm.ExecuteStored("pNet_CreatePropertySeparator", Params))
							{
								GlobalVars.ConfToken.ObjectsConfiguration.Reload(Name, ObjectSettings.eReloadType.Properties);
								return true;
							}
							else
							{
								throw Dm.LastException;
							}
					}
				}
				else
				{
					throw new LocalizedException("User must be designer", LocalizedException.SeverityTypes.Warning, "Security Warning");
				}
			}
			catch (Exception e)
			{
				Sentinel.logControllerErrors(e, Sentinel.eErrorSeverity.Information, "EditController", "", "", "ConfConnectionString", "InsertSeparator", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, Mode);
				throw new LocalizedException(e, LocalizedException.SeverityTypes.Critical);
			}
			finally
			{
				if (Dm != null) Dm.Close();
			}
		}

		/// <summary>
		/// Same flow as InsertSeparator, but the stored procedures create a placeholder entry
		/// instead of a separator.
		/// </summary>
		public static bool InsertPlaceHolder(string Mode, string Name, string PropertyName, int Above)
		{
			BaseCollection Params = new BaseCollection();
			DataManager Dm = null;
			try
			{
				if (GlobalVars.ConfToken.UserSecurity.IsDesigner)
				{
					Dm = new DataManager(GlobalVars.ConfToken.UserSecurity.ConnectionStrings["ConfConnectionString"]);
					switch (Mode)
                    {
						case "process":
							Params.Add("ProcessName", Name);
							Params.Add("ParamName", PropertyName);
							Params.Add("Above", Above);
							if (Dm.ExecuteStored("pNet_CreateProcessPropPlaceHolder", Params))
							{
								return true;
							}
							else
							{
								throw Dm.LastException;
							}
						case "report":
							Params.Add("ReportName", Name);
							Params.Add("ParamName", PropertyName);
							Params.Add("Above", Above);
							if (Dm.ExecuteStored("pNet_CreateReportPropPlaceHolder", Params))
							{
								return true;
							}
							else
							{
								throw Dm.LastException;
							}
						default:
							Params.Add("ObjectName", Name);
							Params.Add("PropertyName", PropertyName);
							Params.Add("Above", Above);
							if (Dm.ExecuteStored("pNet_CreatePropertyPlaceHolder", Params))
							{
								GlobalVars.ConfToken.ObjectsConfiguration.Reload(Name, ObjectSettings.eReloadType.Properties);
								return true;
							}
							else
							{
								throw Dm.LastException;
							}
					}
				}
				else
				{
					throw new LocalizedException("User must be designer", LocalizedException.SeverityTypes.Warning, "Security Warning");
				}
			}
			catch (Exception e)
			{
				Sentinel.logControllerErrors(e, Sentinel.eErrorSeverity.Information, "EditController", "", "", "ConfConnectionString", "InsertPlaceHolder", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, Mode);
				throw new LocalizedException(e, LocalizedException.SeverityTypes.Critical);
			}
			finally
			{
				if (Dm != null) Dm.Close();
			}
		}

		/// <summary>
		/// Designer-only: lists the object's properties that exist in configuration but have no
		/// layout definition yet, which are the names AddNewProperties can register.
		/// </summary>
		public static System.Collections.Generic.List<string> GetNewProperties(string ObjectName)
		{
			try
			{
				if (GlobalVars.ConfToken.UserSecurity.IsDesigner)
				{
					System.Collections.Generic.List<string> RetNames = new System.Collections.Generic.List<string>();
					foreach (ObjectProperty prop in GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].Properties.Values)
					{
						if (!prop.HasDefinition)
						{
							RetNames.Add(prop.Name);
						}
					}
					return RetNames;
				}
				else
				{
					throw new LocalizedException("User must be designer", LocalizedException.SeverityTypes.Warning, "Security Warning");
				}
			}
			catch (Exception e)
			{
				Sentinel.logControllerErrors(e, Sentinel.eErrorSeverity.Warning, "EditController", ObjectName, "", "", "getNewProperties", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "");
				throw new LocalizedException(e, LocalizedException.SeverityTypes.Critical);
			}
		}

		/// <summary>
		/// Designer-only: adds a column of a template type to the object's table, reloads the
		/// object's configuration and registers the new field through AddNewProperties. A blank
		/// TableName uses the object's configured table.
		/// </summary>
		public static bool AddNewFields(string ObjectName, string FieldName, int FieldType, string TableName = "")
		{
			string Cnn = "";
			try
			{
				if (GlobalVars.ConfToken.UserSecurity.IsDesigner)
				{
					EFieldTypeTemplate templateType;
					// Enum.TryParse accepts any numeric text, so an undefined code such as 99
					// parses successfully and is rejected by the switch's default case.
					if (!Enum.TryParse(FieldType.ToString(), out templateType))
					{
						throw new LocalizedException("Invalid field type", LocalizedException.SeverityTypes.Critical);
					}
					
					ObjectSettings ObjConf = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName];
					DataManager Dm = new DataManager(ObjConf.ConnStringId);
					Cnn = ObjConf.ConnStringId;
					if (Util.IsBlank(TableName))
					{
						TableName = ObjConf.TableName;
					}

					FieldSettings FieldConfig = null;
					switch (templateType)
					{
						case EFieldTypeTemplate.Varchar50:
							FieldConfig = new FieldSettings(Dm, FieldName, ObjConf.Schema, false, false, true, typeof(string), false, TableName, 50, false);
							break;
						case EFieldTypeTemplate.Varchar100:
							FieldConfig = new FieldSettings(Dm, FieldName, ObjConf.Schema, false, false, true, typeof(string), false, TableName, 100, false);
							break;
						case EFieldTypeTemplate.Varchar250:
							FieldConfig = new FieldSettings(Dm, FieldName, ObjConf.Schema, false, false, true, typeof(string), false, TableName, 250, false);
							break;
						case EFieldTypeTemplate.Varchar1000:
							FieldConfig = new FieldSettings(Dm, FieldName, ObjConf.Schema, false, false, true, typeof(string), false, TableName, 1000, false);
							break;
						case EFieldTypeTemplate.VarcharMAX:
							FieldConfig = new FieldSettings(Dm, FieldName, ObjConf.Schema, false, false, true, typeof(string), false, TableName, -1, false);
							break;
						case EFieldTypeTemplate.Integer32:
							FieldConfig = new FieldSettings(Dm, FieldName, ObjConf.Schema, false, false, true, typeof(int), false, TableName, -1, false, DbType.Int32);
							break;
						case EFieldTypeTemplate.Decimal182:
							FieldConfig = new FieldSettings(Dm, FieldName, ObjConf.Schema, false, false, true, typeof(decimal), false, TableName, -1, false, DbType.Decimal, 18, 2);
							break;
						case EFieldTypeTemplate.Decimal184:
							FieldConfig = new FieldSettings(Dm, FieldName, ObjConf.Schema, false, false, true, typeof(decimal), false, TableName, -1, false, DbType.Decimal, 18, 4);
							break;
						case EFieldTypeTemplate.Bit:
							FieldConfig = new FieldSettings(Dm, FieldName, ObjConf.Schema, false, false, true, typeof(bool), false, TableName, -1, false, DbType.Boolean);
							break;
						case EFieldTypeTemplate.DateOnly:
							FieldConfig = new FieldSettings(Dm, FieldName, ObjConf.Schema, false, false, true, typeof(DateTime), false, TableName, -1, false, DbType.Date);
							break; 
						case EFieldTypeTemplate.DateWithTime:
							FieldConfig = new FieldSettings(Dm, FieldName, ObjConf.Schema, false, false, true, typeof(DateTime), false, TableName, -1, false, DbType.DateTime);
							break;
						default:
							throw new LocalizedException("Unkwnown databse type", LocalizedException.SeverityTypes.Critical);
					}
					// Failure is read from LastException rather than a return value, so a set
					// LastException aborts before configuration is reloaded.
					Dm.AddColumnToTable(FieldConfig);
					if (Dm.LastException != null)
					{
						throw Dm.LastException;
					}

					// The reload must come before AddNewProperties, which reads the new column's
					// configuration to fill the property row.
					GlobalVars.ConfToken.ObjectsConfiguration.Reload(ObjectName);

					string[] Props = new string[1];
					Props[0] = FieldName;
					return AddNewProperties(ObjectName, Props);
				}
				else
				{
					throw new LocalizedException("User must be designer", LocalizedException.SeverityTypes.Warning, "Security Warning");
				}
			}
			catch (Exception e)
			{
				Sentinel.logControllerErrors(e, Sentinel.eErrorSeverity.Warning, "EditController", ObjectName, "", Cnn, "addNewFields", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "Fieldanme:" + FieldName);
				throw new LocalizedException(e, LocalizedException.SeverityTypes.Critical);
			}
		}

		/// <summary>
		/// Designer-only: inserts a text property with no database column (DetachedFromDB true),
		/// sized 4 by 1, placed after the existing layout. Collections place it on the next
		/// PositionX; single objects place it below the lowest PositionY plus Height. For example,
		/// existing Y=0,H=1 and Y=1,H=3 give PositionY 4.
		/// </summary>
		public static bool AddNewDetachedProperty(string ObjectName, string PropertyName, string PropertyLabel)
		{
			string Cnn = "";
			try
			{
				if (GlobalVars.ConfToken.UserSecurity.IsDesigner)
				{
					int moveRow = 0;
					int moveCol = 0;
					if (GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
					{
						foreach (ObjectProperty prop in GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].Properties.Values)
						{
							// For example, defined properties with PositionX 0, 1 and 4, visited
							// in that order, give moveRow 0, then 2, then 5.
							if (prop.HasDefinition && prop.PositionX > moveRow)
							{
								moveRow = prop.PositionX + 1;
							}
						}
					}
					else
					{
						foreach (ObjectProperty prop in GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].Properties.Values)
						{
							if (prop.HasDefinition && prop.PositionY + prop.Height > moveCol)
							{
								moveCol = prop.PositionY + prop.Height;
							}
						}
					}

					Cnn = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].ConnStringId;
					EntityObject entity = new EntityObject("sysobjectproperty", GlobalVars.ConfToken);
					entity["ObjectName"] = ObjectName;
					entity["PropertyName"] = PropertyName;
					entity["Label"] = PropertyLabel;
					entity["DetachedFromDB"] = true;
					entity["TypeId"]= "text";
					entity["Width"] = 4;
					entity["Height"] = 1;
					entity["Offline"] = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].Offline;

					if (GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
					{
						entity["PositionX"] = moveRow;
						entity["PositionY"] = 0;
						moveRow = moveRow + 1;
					}
					else
					{
						entity["PositionX"] = 0;
						entity["PositionY"] = moveCol;
						moveCol = moveCol + Convert.ToInt32(entity["Height"]);
					}

					if (!entity.Insert())
					{
						throw new LocalizedException(entity.LastException, "Error in insert detached property {0}", PropertyName.ToUpper());
					}

					return true;
				}
				else
				{
					throw new LocalizedException("User must be designer", LocalizedException.SeverityTypes.Warning, "Security Warning");
				}
			}
			catch (Exception e)
			{
				Sentinel.logControllerErrors(e, Sentinel.eErrorSeverity.Warning, "EditController", ObjectName, "", Cnn, "addNewDetachedProperty", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "Property Name:" + PropertyName);
				throw new LocalizedException(e, LocalizedException.SeverityTypes.Critical);
			}
		}

		/// <summary>
		/// Designer-only: registers layout rows for existing fields, placing each new one after the
		/// current layout and after the ones added before it in this call. Four reserved names are
		/// skipped. Collections copy the child's existing definition, while single objects stack
		/// properties vertically. Insert receives true only for the element equal to the array's
		/// last name.
		/// </summary>
		public static bool AddNewProperties(string ObjectName, string[] Properties)
		{
			try
			{
				if (GlobalVars.ConfToken.UserSecurity.IsDesigner)
				{
					int moveRow = 0;
					int moveCol = 0;
					if (GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
					{
						foreach (ObjectProperty prop in GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].Properties.Values)
						{
							if (prop.HasDefinition && prop.PositionX > moveRow)
							{
								moveRow = prop.PositionX + 1;
							}
						}
					}
					else
					{
						foreach (ObjectProperty prop in GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].Properties.Values)
						{
							if (prop.HasDefinition && prop.PositionY + prop.Height > moveCol)
							{
								moveCol = prop.PositionY + prop.Height;
							}
						}
					}

					// Opened on the configuration connection and used only to read the child's
					// definition in CopyPropertyFromObj.
					DataManager Dm = new DataManager(GlobalVars.ConfToken.UserSecurity.ConnectionStrings["ConfConnectionString"]);
					foreach (string sProp in Properties)
					{
						if (sProp.ToLower() != "iddoc" && sProp.ToLower() != "insertupdate" && sProp.ToLower() != "fechainsertupdate" && sProp.ToLower() != "usuario")
						{
							bool lastIteration = false;
							if (sProp == Properties[Properties.Length - 1]) { lastIteration = true; }
							EntityObject entity = new EntityObject("sysObjectProperty", GlobalVars.ConfToken);
							ObjectProperty prop = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].Properties[sProp];
							entity["ObjectName"] = ObjectName;
							entity["PropertyName"] = sProp;
							entity["Width"] = 4;
							entity["Height"] = 1;
							entity["Label"] = sProp;
							entity["TypeId"] = prop.ControlType;
							entity["Locked"] = prop.Locked;
							entity["IsRequired"] = prop.IsRequired;
							entity["Offline"] = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].Offline;

							if (GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
							{
								// The child's stored definition is copied first, and the layout
								// fields below then override whatever position it had.
								CopyPropertyFromObj(Dm, entity, ObjectName, sProp);
								entity["PositionX"] = moveRow;
								entity["PositionY"] = 0;
								moveRow = moveRow + 1;
							}
							else
							{
								entity["PositionX"] = 0;
								entity["PositionY"] = moveCol;
								moveCol = moveCol + Convert.ToInt32(entity["Height"]);
								// Multiline controls are widened to 12 and heightened to 3 after
								// the next PositionY has been computed from a height of 1.
								if (prop.ControlType == "multiline")
								{
									entity["Width"] = 12;
									entity["Height"] = 3;
								}
							}

							if (!entity.Insert(lastIteration))
							{
								throw new LocalizedException(entity.LastException, "Error in insert property {0}", sProp.ToUpper());
							}
						}
					}
				}
				else
				{
					throw new LocalizedException("User must be designer", LocalizedException.SeverityTypes.Warning, "Security Warning");
				}
				return true;
			}
			catch (Exception e)
			{
				Sentinel.logControllerErrors(e, Sentinel.eErrorSeverity.Warning, "EditController", ObjectName, "", "ConfConnectionString", "addNewProperties", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "");
				throw new LocalizedException(e, LocalizedException.SeverityTypes.Critical);
			}
		}

		/// <summary>
		/// Copies a property's stored configuration from the collection's DefaultChild object onto
		/// the row being built. Only columns outside the identity and layout set (objectname,
		/// propertyname, width, height, positionx, positiony, originid) are copied. Nothing happens
		/// when the child property has no definition or no row is found.
		/// </summary>
		private static void CopyPropertyFromObj(DataManager Dm, EntityObject Ent, string ObjectName, string PropName)
		{
			string Obj = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].DefaultChild;
			if (GlobalVars.ConfToken.ObjectsConfiguration[Obj].Properties[PropName].HasDefinition)
			{
				List<DbParameter> Params = new List<DbParameter>() {
					new System.Data.SqlClient.SqlParameter("@ObjectName", System.Data.SqlDbType.NVarChar, 100){Value = Obj}
					, new System.Data.SqlClient.SqlParameter("@PropertyName", System.Data.SqlDbType.NVarChar, 100){Value = PropName}};
				DataTable table = Dm.DataTable("select * from Objects_Properties where ObjectName=@ObjectName and PropertyName=@PropertyName", Params);
				if (table.Rows.Count>0) {
					DataRow obj = table.Rows[0];
					foreach (DataColumn col in table.Columns) 
					{
						switch (col.ColumnName.ToLower())
						{
							case "objectname":
								break;
							case "propertyname":
								break;
							case "width":
								break;
							case "height":
								break;
							case "positionx":
								break;
							case "positiony":
								break;
							case "originid":
								break;
							default:
								Ent[col.ColumnName] = obj[col.ColumnName];
								break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Evaluates the dependency rules of every property flagged CauseRefresh against the
		/// submitted values, producing one FormAction per depending property. The configuration
		/// comes from the process, the report or the object, in that order, and an empty list is
		/// returned when none is given. Triggers missing from the submitted values are skipped.
		/// </summary>
		private static List<FormAction> ProcessLoadDependencies(string ObjectName, string ProcessName, string ReportName, bool IsNew, bool IsView, KeyValuePairs[] Properties)
		{
			List<FormAction> result = new List<FormAction>();
			ObjectPropertyCollection OPC = null;
			if (!Util.IsBlank(ProcessName))
			{
				try
				{
					ProcessConfig pc = new ProcessConfig(ProcessName);
					OPC = pc.Params;
				}
				catch (Exception e)
				{
					throw new LocalizedException(e, "Process {0} could not be loaded", ProcessName);
				}
			}
			else if (!Util.IsBlank(ReportName))
			{
				try
				{
					ReportSettings obr = new ReportSettings(ReportName);
					OPC = obr.Params;
				}
				catch (Exception e)
				{
					throw new LocalizedException(e, "Report Id {0} could not be loaded", ReportName);
				}
			}
			else if (!Util.IsBlank(ObjectName))
			{
				OPC = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].Properties;
			}
			if (OPC == null) { return result; }

			BaseCollection Col = Util.KeyValuePairsToCollection(Properties);
			// Values are first converted to SQL-ready form by data type, so rule SQL substitutes
			// typed literals rather than raw form text.
			BaseCollection Row = ValuesToSql(OPC, ref Col);
			foreach (ObjectProperty prop in OPC.Values)
			{
				if (prop.CauseRefresh)
				{
					foreach (ObjectDependantProperty dep in prop.DependingProperties)
					{
						if (Row.ContainsKey(prop.Name))
						{
							FormAction a = GetDependencyActions(dep, OPC[dep.DependantPropertyName], Row, Row[prop.Name].ToString(), IsView, IsNew);
							result.Add(a);
						}
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Logging wrapper around ProcessLoadDependencies, used when a whole form loads.
		/// </summary>
		public static List<FormAction> ProcessAllDependencies(string ObjectName, string ProcessName, string ReportName, bool IsNew, bool IsView, KeyValuePairs[] Properties)
		{
			try
			{
				return ProcessLoadDependencies(ObjectName, ProcessName, ReportName, IsNew, IsView, Properties);
			}
			catch (Exception e)
			{
				Sentinel.logControllerErrors(e, Sentinel.eErrorSeverity.Warning, "EditController", ObjectName, "", "ConfConnectionString", "processAllDependencies", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "");
				throw new LocalizedException(e, LocalizedException.SeverityTypes.Critical);
			}
		}
		/// <summary>
		/// Runs the load-time dependency rules for each grid row, with view mode off, and returns
		/// the action lists keyed by RowId. Rows with null Properties get no entry.
		/// </summary>
		public static BaseCollection ProcessAllListDependencies(List<ObjectRowDependencyHelper> ObjectRowDependency)
		{
			BaseCollection Result = new BaseCollection();
			foreach (ObjectRowDependencyHelper r in ObjectRowDependency)
			{
				if (!Util.IsNull(r.Properties))
				{
					Result.Add(r.RowId, ProcessLoadDependencies(r.ObjectName, "", "", r.IsNew, false, r.Properties));
				}
			}
			return Result;
		}

		/// <summary>
		/// Handles a change to one property. Any OnChangeProcessName runs first, fed with typed
		/// values of the editable fields. The property's configured dependency rules then run, and
		/// each rule's result is merged into the process's action for the same property. A rule
		/// only overrides the flags it sets, so process actions the rule leaves untouched are kept.
		/// </summary>
		public static List<FormAction> ProcessDependencies(string ObjectName, string ProcessName, string ReportName, string PropertyName, KeyValuePairs[] Properties)
		{
			try
			{
				Translator tr = new Translator();
				List<FormAction> result = new List<FormAction>();
				ObjectPropertyCollection OPC = null;

				if (!Util.IsBlank(ProcessName))
				{
					try
					{
						ProcessConfig pc = new ProcessConfig(ProcessName);
						OPC = pc.Params;
					}
					catch (Exception e)
					{
						throw new LocalizedException(e, "Process {0} could not be loaded", ProcessName);
					}
				}
				else if (!Util.IsBlank(ReportName))
				{
					try
					{
						ReportSettings obr = new ReportSettings(ReportName);
						OPC = obr.Params;
					}
					catch (Exception e)
					{
						throw new LocalizedException(e, "Report Id {0} could not be loaded", ReportName);
					}
				}
				else if (!Util.IsBlank(ObjectName))
				{
					OPC = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].Properties;
				}

				if ((!Util.IsBlank(OPC[PropertyName].OnChangeProcessName)))
				{
					BaseCollection Fields = new BaseCollection();
					foreach (KeyValuePairs p in Properties)
					{
						// Only fields the client can edit and see are sent to the process, each
						// converted to its configured type. A blank value becomes DBNull.Value. A
						// Guid is parsed from text. A TimeSpan such as "01:30:00" is validated
						// then parsed invariantly. Date types have "Z" stripped before conversion.
						if (!OPC[p.Key].ClientReadOnly && OPC[p.Key].CanEdit && OPC[p.Key].CanView)
						{
							if (Util.IsBlank(p.Value))
							{
								Fields.Add(p.Key, DBNull.Value);
							}
							else if (OPC[p.Key].DataType.ToString().ToLower() == "system.guid")
                            {
								Fields.Add(p.Key, new Guid(p.Value.ToString()));
							}
							else if (OPC[p.Key].DataType.ToString().ToLower() == "system.timespan")
							{
								TimeSpan timeSpan;
								if (!TimeSpan.TryParse(p.Value.ToString(), out timeSpan))
								{
									throw new LocalizedException("Invalid Time Value", LocalizedException.SeverityTypes.Critical);
								}
								Fields.Add(p.Key, TimeSpan.Parse(p.Value.ToString(), System.Globalization.CultureInfo.InvariantCulture));
							}
							else if (OPC[p.Key].DataType.ToString().ToLower().Contains("date"))
							{
								DateTime localizedDateTime = Convert.ToDateTime(p.Value.ToString().Replace("Z", ""));
								Fields.Add(p.Key, Convert.ChangeType(localizedDateTime, Type.GetType(OPC[p.Key].DataType), System.Globalization.CultureInfo.InvariantCulture));
							}
							else
							{
								Fields.Add(p.Key, Convert.ChangeType(p.Value, Type.GetType(OPC[p.Key].DataType), System.Globalization.CultureInfo.InvariantCulture));
							}
						}
					}
					result = ExecLoadProcess(OPC[PropertyName].OnChangeProcessName, new FormSender()
					{ObjectName = ObjectName,ProcessName = ProcessName,ReportName = ReportName,PropertyName = PropertyName,FormValues = Fields}
					);
					Utilities.Cryptography.Encryption encryption = new Utilities.Cryptography.Encryption();
					foreach (FormAction f in result)
					{
						// SQL returned by the process is encrypted, the same form in which
						// dependency rules hand combo SQL to the client.
						if (f.changeSQL && !Util.IsBlank(f.newSQL))
						{
							f.newSQL = encryption.Encrypt(f.newSQL);
						}
					}
				}

				ArrayList Deps = OPC[PropertyName].DependingProperties;
				BaseCollection Col = Util.KeyValuePairsToCollection(Properties);
				BaseCollection Row = ValuesToSql(OPC, ref Col);
				foreach (ObjectDependantProperty dep in Deps)
				{
					// Rules evaluated here use the default IsNew value of true, so SQLValue rules
					// always apply on change.
					FormAction act = GetDependencyActions(dep, OPC[dep.DependantPropertyName], Row, Row[PropertyName].ToString(), false);
					FormAction actOldValue = result.Find(p => p.PropertyName == act.PropertyName);
					if (actOldValue == null)
					{
						result.Add(act);
					}
					else
					{
						if (act.changeClass)
						{
							actOldValue.changeClass = true;
							actOldValue.newClass = act.newClass;
						}
						if (act.changeEnabled)
						{
							actOldValue.changeEnabled = true;
							actOldValue.newEnabled = act.newEnabled;
						}
						if (act.changeValue)
						{
							actOldValue.changeValue = true;
							actOldValue.newValue = act.newValue;
						}
						if (act.changeVisibility)
						{
							actOldValue.changeVisibility = true;
							actOldValue.newVisibility = act.newVisibility;
						}
						if (act.changeLabel)
						{
							actOldValue.changeLabel = true;
							// A merged label is passed through Translate again before being stored
							// on the existing action.
							actOldValue.newLabel = tr.Translate(act.newLabel,Localization.eTranslation_Areas.Template);
						}
						if (act.changeSQL)
						{
							actOldValue.changeSQL = true;
							actOldValue.newSQL = act.newSQL;
							actOldValue.newSqlItems = act.newSqlItems;
						}
						if (act.changeCustomProperty)
						{
							actOldValue.changeCustomProperty = true;
							actOldValue.newCustomProperty = act.newCustomProperty;
							actOldValue.newSqlItems = act.newSqlItems;
						}
					}
				}
				return result;
			}
			catch (Exception e)
			{
				Sentinel.logControllerErrors(e, Sentinel.eErrorSeverity.Warning, "EditController", ObjectName, "", "ConfConnectionString", "processDependencies", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, string.Format("PropertyName:{0}", PropertyName));
				throw new LocalizedException(e, LocalizedException.SeverityTypes.Critical);
			}
		}

		/// <summary>
		/// Evaluates filter-dependency rules of a search panel after one filter field changes. The
		/// search definition is found by SearchId among the object's filters, using the
		/// DefaultChild for collections. The rules attached to the changed field, matched on both
		/// object and property names, are evaluated against the submitted values. Results are
		/// merged per (PropertyName, ObjectName), and only SQL changes override earlier ones.
		/// </summary>
		public static List<FilterAction> ProcessFilterDependencies(string SearchId, string ObjectName, string PropertyObjectName, string PropertyName, KeyValuePairs[] Properties)
		{
			try
			{
				List<FilterAction> result = new List<FilterAction>();
				string objNameForSearch = ObjectName;
				if (GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
				{
					objNameForSearch = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].DefaultChild;
				}
				Utilities.General.BaseCollection Col = Utilities.General.Util.KeyValuePairsToUniqueKeyCollection(Properties);
				ObjectPropertyCollection OPC = new ObjectPropertyCollection();
				SearchSettingsCollection ssettings = !Util.IsBlank(objNameForSearch) ? List.LoadFilters(objNameForSearch) : new SearchSettingsCollection();
				SearchPropertyCollection searchprops = new SearchPropertyCollection();
				foreach (SearchSettings ss in ssettings.Values)
				{
					if (ss.SearchId == SearchId)
					{
						searchprops = ss.Properties;
						break;
					}
				}

				List<ObjectDependantFilterProperty> Deps = new List<ObjectDependantFilterProperty>();
				foreach (SearchProperty sp in searchprops.Values)
				{
					// Every search property's configuration is gathered here, because the
					// placeholder parser needs data types for any field a rule mentions.
					OPC.Add(sp.Config);
					if (sp.ObjectName == PropertyObjectName && sp.PropertyName == PropertyName)
					{
						Deps = sp.DependingFilterProperties;
					}
				}

				foreach (ObjectDependantFilterProperty dep in Deps)
				{
					FilterAction act = GetDependencyFilterActions(dep, searchprops, OPC, Col);
					FilterAction actOldValue = result.Find(p => p.PropertyName == act.PropertyName && p.ObjectName == act.ObjectName);
					if (actOldValue == null)
					{
						result.Add(act);
					}
					else if (act.changeSQL)
					{
						actOldValue.changeSQL = true;
						actOldValue.newSQL = act.newSQL;
						actOldValue.newSqlItems = act.newSqlItems;
					}
				}
				return result;
			}
			catch (Exception e)
			{
				Sentinel.logControllerErrors(e, Sentinel.eErrorSeverity.Warning, "EditController", ObjectName, "", "ConfConnectionString", "processFilterDependencies", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, string.Format("PropertyName:{0}", PropertyName));
				LocalizedException.ThrowLocalizedException(e, LocalizedException.SeverityTypes.Critical);
				return null;
			}
		}

		/// <summary>
		/// Runs the property's encrypted SQLValidator with the submitted values substituted. The
		/// property is invalid only when the result is an int 0 or a bool false; any other result,
		/// including a blank one, counts as valid. For example, 0 gives false and 1 gives true.
		/// </summary>
		public static bool ValidateProperty(string ObjectName, string ProcessName, string ReportName, string PropertyName, KeyValuePairs[] Properties)
		{
			try
			{
				ObjectProperty propConfig = null;
				Utilities.Cryptography.Encryption CD = new Utilities.Cryptography.Encryption();
				ObjectPropertyCollection OPC = null;
				if (!Util.IsBlank(ProcessName))
				{
					try
					{
						ProcessConfig pc = new ProcessConfig(ProcessName);
						OPC = pc.Params;
					}
					catch (Exception e)
					{
						throw new LocalizedException(e, "Process {0} could not be loaded", ProcessName);
					}
				}
				else if (!Util.IsBlank(ReportName))
				{
					try
					{
						ReportSettings obr = new ReportSettings(ReportName);
						OPC = obr.Params;
					}
					catch (Exception e)
					{
						throw new LocalizedException(e, "Report Id {0} could not be loaded", ReportName);
					}
				}
				else if (!Util.IsBlank(ObjectName))
				{
					OPC = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].Properties;
				}

				propConfig = OPC[PropertyName];
				DataManager Dm = new DataManager(propConfig.ConnStringId);
				string SQL = CD.DeCrypt(propConfig.SQLValidator);

				BaseCollection Col = Util.KeyValuePairsToCollection(Properties);
				BaseCollection Row = ValuesToSql(OPC, ref Col);
				// GetSQLDependencyValue may itself return a bool for tag fields, which the bool
				// check below then handles.
				object Res = GetSQLDependencyValue(SQL, Row, Dm, OPC);
				if (!Util.IsBlank(Res))
				{
					if (Res.GetType().ToString().ToLower().Contains("int") && (int)Res == 0)
					{
						return false;
					}
					if (Res.GetType().ToString().ToLower().Contains("bool") && (bool)Res == false)
					{
						return false;
					}
				}

				return true;
			}
			catch (Exception e)
			{
				Sentinel.logControllerErrors(e, Sentinel.eErrorSeverity.Warning, "EditController", ObjectName, "", "ConfConnectionString", "ValidateProperty", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, string.Format("PropertyName:{0}", PropertyName));
				throw new LocalizedException(e, LocalizedException.SeverityTypes.Critical);
			}
		}

		/// <summary>
		/// Converts each submitted value whose key is a configured property into its SQL form by
		/// data type, changing Col in place and returning it. Keys without configuration keep their
		/// raw value. A conversion error is rethrown naming the key.
		/// </summary>
		private static BaseCollection ValuesToSql(ObjectPropertyCollection PropConfig, ref BaseCollection Col)
		{
			for (int i = 0; i <= Col.Count - 1; i++)
			{
				try
				{
					if (PropConfig.Contains(Col.Keys.ElementAt(i)))
						Col[Col.Keys.ElementAt(i)] = Utilities.SQL.SQLUtilities.ParseSQLValue(Col[Col.Keys.ElementAt(i)], PropConfig[Col.Keys.ElementAt(i)].DataType.ToString().ToLower());
				}
				catch (Exception)
				{
					throw new LocalizedException("Seems to be a Problem with property {0}", Col.Keys.ElementAt(i));
				}
			}
			return Col;
		}

		/// <summary>
		/// Evaluates one dependency rule for its target property and returns the resulting
		/// FormAction. The rule can change the custom property, enabled state, visibility,
		/// requirement, combo SQL and items, value, CSS class and label. Each aspect is set either
		/// from a SQL query with the form values substituted or by matching the trigger value
		/// against a '|' separated list. When IsView is true, enabled, required and SQL changes are
		/// skipped.
		/// </summary>
		private static FormAction GetDependencyActions(ObjectDependantProperty dep, ObjectProperty RepProp, BaseCollection Properties, string PropValue, bool IsView = false, bool IsNew = true)
		{
			FormAction result = new FormAction();
			result.PropertyName = dep.DependantPropertyName;
			result.TriggerPropertyName = dep.PropertyName;
			string ConnStringId = dep.ConnStringId;

			// The rule's connection id can itself contain placeholders filled from the form
			// values.
			if (ConnStringId.Contains("{{"))
			{
				ConnStringId = ParseSQLdependency(ConnStringId, Properties);
			}
			DataManager Dm = new DataManager(GlobalVars.ConfToken.UserSecurity.ConnectionStrings[ConnStringId]);
			Translator tr = new Translator();

			// A custom property comes either from SQL returning its definition text, or from
			// matching the trigger value against PropertyValue. For example, PropertyValue "A|B"
			// with trigger "b" selects CusPropName, since matching ignores case. With no match, or
			// an empty SQL result, the target's own configuration is used.
			if (!Util.IsBlank(dep.SQLCustomProperty) || (!Util.IsBlank(dep.PropertyValue) && !Util.IsBlank(dep.CusPropName)))
			{
				result.changeCustomProperty = true;
				string SQL = "";
				if (!Util.IsBlank(dep.SQLCustomProperty))
				{
					SQL = ParseSQLdependency(dep.SQLCustomProperty, Properties);
					string valor = Dm.GetValue(SQL).ToString();
					if (!Util.IsBlank(Dm.LastException))
					{
						SetDependencyError(SQL, Dm.LastException.Message, DependencyType.CustomProperty, ref result);
					}
					if (!string.IsNullOrEmpty(valor))
					{
						result.newCustomProperty = new ObjectProperty(valor);
					}
					else
					{
						result.newCustomProperty = RepProp;
					}

				}
				else
				{
					if (!Util.IsBlank(dep.PropertyValue) && !Util.IsBlank(dep.CusPropName))
					{
						string[] PropValues = dep.PropertyValue.Split('|');
						bool Find = false;
						foreach (string value in PropValues)
						{
							if (value.ToLower() == PropValue.ToLower())
							{
								Find = true;
								result.newCustomProperty = new ObjectProperty(dep.CusPropName);
								break;
							}
						}
						if (!Find)
						{
							result.newCustomProperty = RepProp;
						}
					}
				}
				// Combo and radio custom properties come with their list preloaded, preferring the
				// edit sentence when it is set.
				if (result.newCustomProperty.ControlType == "combo" || result.newCustomProperty.ControlType == "radio")
				{
					DataManager Dm2 = new DataManager(result.newCustomProperty.ConnStringId);
					SQL = result.newCustomProperty._SQlSentence;
					if (!Util.IsBlank(result.newCustomProperty._SQLEditSentence))
						SQL = result.newCustomProperty._SQLEditSentence;
					var data = Dm2.DataTable(SQL);
					if (data != null && data.Rows.Count > 0)
					{
						result.newSqlItems = Utilities.SQL.SQLUtilities.DataTableToList(data, GlobalVars.ConfToken);
					}
				}
			}
			if (!IsView)
			{
				// SQLEnabled takes precedence over EnabledValues, which takes precedence over
				// DisabledValues. A SQL result of "1" or "true" enables, and anything else or
				// blank disables. EnabledValues "A|B" enables for "a" and disables for "C";
				// DisabledValues "X" disables only for "x".
				if (!Util.IsBlank(dep.SQLEnabled) || !Util.IsBlank(dep.EnabledValues) || !Util.IsBlank(dep.DisabledValues))
				{
					result.changeEnabled = true;
					if (!Util.IsBlank(dep.SQLEnabled))
					{
						string SQL = ParseSQLdependency(dep.SQLEnabled, Properties);
						object valor = Dm.GetValue(SQL);
						if (!Util.IsBlank(Dm.LastException))
						{
							SetDependencyError(SQL, Dm.LastException.Message, DependencyType.SQLEnabled, ref result);
						}
						if (!Util.IsBlank(valor))
						{
							if (valor.ToString() == "1" || valor.ToString().ToLower() == "true")
							{
								result.newEnabled = true;
							}
							else
							{
								result.newEnabled = false;
							}
						}
						else
						{
							result.newEnabled = false;
						}
					}
					else
					{
						if (!Util.IsBlank(dep.EnabledValues))
						{
							string[] PropValues = dep.EnabledValues.Split('|');
							result.newEnabled = false;
							foreach (string value in PropValues)
							{
								if (value.ToLower() == PropValue.ToLower())
								{
									result.newEnabled = true;
									break;
								}
							}
						}
						else
						{
							string[] PropValues = dep.DisabledValues.Split('|');
							result.newEnabled = true;
							foreach (string value in PropValues)
							{
								if (value.ToLower() == PropValue.ToLower())
								{
									result.newEnabled = false;
									break;
								}
							}
						}
					}
				}
			}
			// Visibility follows the same precedence and matching as enabled state, and is
			// evaluated even in view mode.
			if (!Util.IsBlank(dep.SQLVisible) || !Util.IsBlank(dep.VisibleValues) || !Util.IsBlank(dep.HiddenValues))
			{
				result.changeVisibility = true;
				if (!Util.IsBlank(dep.SQLVisible))
				{
					string SQL = ParseSQLdependency(dep.SQLVisible, Properties);
					object valor = Dm.GetValue(SQL);
					if (!Util.IsBlank(Dm.LastException))
					{
						SetDependencyError(SQL, Dm.LastException.Message, DependencyType.Visible, ref result);
					}
					if (!Util.IsBlank(valor))
					{
						if (valor.ToString() == "1" || valor.ToString().ToLower() == "true")
						{
							result.newVisibility = true;
						}
						else
						{
							result.newVisibility = false;
						}
					}
					else
					{
						result.newVisibility = false;
					}
				}
				else
				{
					if (!Util.IsBlank(dep.VisibleValues))
					{
						string[] PropValues = dep.VisibleValues.Split('|');
						result.newVisibility = false;
						foreach (string value in PropValues)
						{
							if (value.ToLower() == PropValue.ToLower())
							{
								result.newVisibility = true;
								break;
							}
						}
					}
					else
					{
						string[] PropValues = dep.HiddenValues.Split('|');
						result.newVisibility = true;
						foreach (string value in PropValues)
						{
							if (value.ToLower() == PropValue.ToLower())
							{
								result.newVisibility = false;
								break;
							}
						}
					}
				}
			}
			if (!IsView)
			{
				// Requirement follows the same precedence and matching as enabled state:
				// SQLRequired, then RequiredValues, then NotRequiredValues.
				if (!Util.IsBlank(dep.SQLRequired) || !Util.IsBlank(dep.RequiredValues) || !Util.IsBlank(dep.NotRequiredValues))
				{
					result.changeRequired = true;
					if (!Util.IsBlank(dep.SQLRequired))
					{
						string SQL = ParseSQLdependency(dep.SQLRequired, Properties);
						object valor = Dm.GetValue(SQL);
						if (!Util.IsBlank(Dm.LastException))
						{
							SetDependencyError(SQL, Dm.LastException.Message, DependencyType.Required, ref result);
						}
						if (!Util.IsBlank(valor))
						{
							if (valor.ToString() == "1" || valor.ToString().ToLower() == "true")
							{
								result.newRequired = true;
							}
							else
							{
								result.newRequired = false;
							}
						}
						else
						{
							result.newRequired = false;
						}
					}
					else
					{
						if (!Util.IsBlank(dep.RequiredValues))
						{
							string[] PropValues = dep.RequiredValues.Split('|');
							result.newRequired = false;
							foreach (string value in PropValues)
							{
								if (value.ToLower() == PropValue.ToLower())
								{
									result.newRequired = true;
									break;
								}
							}
						}
						else
						{
							string[] PropValues = dep.NotRequiredValues.Split('|');
							result.newRequired = true;
							foreach (string value in PropValues)
							{
								if (value.ToLower() == PropValue.ToLower())
								{
									result.newRequired = false;
									break;
								}
							}
						}
					}
				}
			}
			if (!IsView)
			{
				if (!Util.IsBlank(dep.SQLComboSentence) || !Util.IsBlank(dep.SQLComboFilter))
				{
					result.changeSQL = true;
					Utilities.Cryptography.Encryption encryption = new Utilities.Cryptography.Encryption();
					// When this rule also replaced the custom property, the new SQL is built from
					// the replacement's sentences and the replacement's CascadeDependencies are
					// returned.
					if (result.changeCustomProperty)
					{
						RepProp = result.newCustomProperty;
					}
					string newSQL;
					// A SQLComboSentence replaces the list SQL outright. Otherwise SQLComboFilter
					// is added to the target's sentence, with the edit sentence preferred when it
					// is set.
					if (!Util.IsBlank(dep.SQLComboSentence))
					{
						newSQL = dep.SQLComboSentence;
					}
					else
					{
						newSQL = RepProp._SQlSentence;
						if (!Util.IsBlank(RepProp._SQLEditSentence))
						{
							newSQL = RepProp._SQLEditSentence;
						}
						newSQL = Utilities.SQL.SQLUtilities.AddWhere(newSQL, dep.SQLComboFilter, true);
					}
					if (!Util.IsBlank(RepProp.SecurityObject))
					{
						newSQL = Utilities.SQL.SQLUtilities.AddWhere(newSQL, GlobalVars.ConfToken.UserSecurity.GetCollectionVisibleFilter(GlobalVars.ConfToken.ObjectsConfiguration[RepProp.SecurityObject].DefaultChild), true);
					}

					// The client receives the SQL encrypted, while the items for combo, radio and
					// check-multi controls are read here with the plain SQL.
					newSQL = ParseSQLdependency(newSQL, Properties);
					result.newSQL = encryption.Encrypt(newSQL);
					if (RepProp.ControlType == "combo" || RepProp.ControlType == "radio" || RepProp.ControlType == "check-multi")
					{
						var data = Dm.DataTable(newSQL);
						if (!Util.IsBlank(Dm.LastException))
						{
							SetDependencyError(newSQL, Dm.LastException.Message, DependencyType.SQLComboSentence, ref result);
						}
						if (data != null && data.Rows.Count > 0)
						{
							result.newSqlItems = Utilities.SQL.SQLUtilities.DataTableToList(data, GlobalVars.ConfToken);
						}
					}
				}
			}
			// Values are only pushed for new records or for properties with no database column, so
			// saved data in existing records is not replaced.
			if (IsNew || RepProp.DetachedFromDB)
			{
				try
				{
					if (!Util.IsBlank(dep.SQLValue))
					{
						result.changeValue = true;
						string SQL = ParseSQLdependency(dep.SQLValue, Properties);
						object Resultado = Dm.GetValue(SQL);
						if (!Util.IsBlank(Dm.LastException))
						{
							SetDependencyError(SQL, Dm.LastException.Message, DependencyType.SQLValue, ref result);
						}
						// The computed value is written back into the shared values so the class
						// and label rules evaluated next in this call see it.
						Properties[result.PropertyName] = Utilities.SQL.SQLUtilities.ParseSQLValue(Resultado, RepProp.DataType.ToString().ToLower());
						if (Resultado != null && Resultado.GetType().ToString().ToLower().Contains("date"))
						{
							// Date results are round-tripped through the
							// "yyyy-MM-ddTHH:mm:ss.fffffffZ" text form before being returned.
							Resultado = DateTime.Parse(((DateTime)Resultado).ToString("yyyy-MM-ddTHH:mm:ss.fffffffZ"));
						}
						result.newValue = Resultado;
					}
				}
				catch (Exception)
				{

				}
			}
			// The class is set only when the query succeeded; on failure changeClass stays true
			// with newClass unset.
			if (!Util.IsBlank(dep.SQLClass))
			{
				result.changeClass = true;
				string SQL = ParseSQLdependency(dep.SQLClass, Properties);
				object Resultado = Dm.GetValue(SQL);
				if (!Util.IsBlank(Dm.LastException))
				{
					SetDependencyError(SQL, Dm.LastException.Message, DependencyType.SQLClass, ref result);
				}
				else
				{
					result.newClass = Resultado.ToString();
				}
			}
			if (!Util.IsBlank(dep.SQLLabel))
			{
				result.changeLabel = true;
				string SQL = ParseSQLdependency(dep.SQLLabel, Properties);
				object Resultado = Dm.GetValue(SQL);
				if (!Util.IsBlank(Dm.LastException))
				{
					SetDependencyError(SQL, Dm.LastException.Message, DependencyType.SQLLabel, ref result);
				}
				else
				{
					result.newLabel = tr.Translate(Resultado.ToString(),Localization.eTranslation_Areas.Template);
				}
			}
			result.cascadeDependencies = RepProp.CascadeDependencies;
			return result;
		}

		/// <summary>
		/// Attaches SQL failure details to the action only for administrators, so other users get
		/// the action without error details. It returns true in every case.
		/// </summary>
		static private bool SetDependencyError(string SqlSentence, string LastExceptionMessage, DependencyType DependencyType, ref FormAction depAction)
		{
			if (GlobalVars.ConfToken.UserSecurity.IsAdministrator)
			{
				depAction.dependencyErrors.Add(new DependencyError()
				{
					Type = DependencyType,
					LastExceptionMessage = LastExceptionMessage,
					SqlSentence = SqlSentence
				}) ;
			}
			return true;
		}

		/// <summary>
		/// Filter-panel version of the combo SQL part of GetDependencyActions. The connection comes
		/// from the target property, or from its owning object when the property has none.
		/// Placeholders are filled by ParseSQLFilterdependency using the search properties' types.
		/// </summary>
		private static FilterAction GetDependencyFilterActions(ObjectDependantFilterProperty dep, SearchPropertyCollection searchProperties, ObjectPropertyCollection PropConfig, BaseCollection Properties)
		{
			var RepProp = PropConfig[dep.DependantPropertyName];
			FilterAction result = new FilterAction();
			result.PropertyName = dep.DependantPropertyName;
			result.ObjectName = dep.DependantObjectName;
			string ConnStringId;
			if (!Util.IsBlank(RepProp.ConnStringId))
			{
				ConnStringId = RepProp.ConnStringId;
			}
			else
			{
				ConnStringId = GlobalVars.ConfToken.ObjectsConfiguration[RepProp.ObjectName].ConnStringId;
			}

			DataManager Dm = new DataManager(GlobalVars.ConfToken.UserSecurity.ConnectionStrings[ConnStringId]);

			if (!Util.IsBlank(dep.SQLComboSentence) || !Util.IsBlank(dep.SQLComboFilter))
			{
				result.changeSQL = true;
				Utilities.Cryptography.Encryption encryption = new Utilities.Cryptography.Encryption();
				string newSQL;
				if (!Util.IsBlank(dep.SQLComboSentence))
				{
					newSQL = dep.SQLComboSentence;
				}
				else
				{
					// Unlike form dependencies, only the base sentence is used here; the edit
					// sentence is not consulted.
					newSQL = RepProp._SQlSentence;
					newSQL = Utilities.SQL.SQLUtilities.AddWhere(newSQL, dep.SQLComboFilter, true);
				}
				if (!Util.IsBlank(RepProp.SecurityObject))
				{
					newSQL = Utilities.SQL.SQLUtilities.AddWhere(newSQL, GlobalVars.ConfToken.UserSecurity.GetCollectionVisibleFilter(GlobalVars.ConfToken.ObjectsConfiguration[RepProp.SecurityObject].DefaultChild), true);
				}
				
				newSQL = ParseSQLFilterdependency(newSQL, Properties, PropConfig, searchProperties);
				result.newSQL = encryption.Encrypt(newSQL);
				if (RepProp.ControlType == "combo" || RepProp.ControlType == "radio" || RepProp.ControlType == "check-multi")
				{
					var data = Dm.DataTable(newSQL);
					if (data != null && data.Rows.Count > 0)
					{
						result.newSqlItems = Utilities.SQL.SQLUtilities.DataTableToList(data, GlobalVars.ConfToken);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Fills the user's default variables first, then replaces each {{name}} whose name is a
		/// key in Properties with that value's text. Unknown placeholders are left in place.
		/// Finally a quoted 'null' becomes bare null, so "Id = '{{CustomerId}}'" with a value of
		/// null text becomes "Id = null".
		/// </summary>
		private static string ParseSQLdependency(string SqlSentence, BaseCollection Properties, ObjectPropertyCollection PropConfig = null)
		{
			System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"{{([^{}]+)}}");

			if (SqlSentence.Contains("{{"))
			{
				SqlSentence = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(SqlSentence);
				if (SqlSentence.Contains("{{"))
				{
					var matches = regex.Matches(SqlSentence);
					foreach (System.Text.RegularExpressions.Match matc in matches)
					{
						if (Properties.ContainsKey(matc.Value.TrimStart('{').TrimEnd('}')))
						{
							SqlSentence = SqlSentence.Replace(matc.Value, Properties[matc.Value.TrimStart('{').TrimEnd('}')].ToString());
						}
					}
				}
			}
			return SqlSentence.Replace("'null'","null");
		}

		/// <summary>
		/// Fills {{Prop}}, {{Prop|min}} and {{Prop|max}} placeholders from filter values, whose
		/// parts are separated by '|'. Each part goes through ParseSQLValue and the results are
		/// joined with commas, so "1|2|3" becomes a list usable in IN. A blank filter value becomes
		/// null.
		/// </summary>
		private static string ParseSQLFilterdependency(string SqlSentence, BaseCollection Properties, ObjectPropertyCollection PropsConfig, SearchPropertyCollection searchProperties)
		{
			System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"{{([^{}]+)}}");

			if (SqlSentence.Contains("{{"))
			{
				SqlSentence = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(SqlSentence);
				if (SqlSentence.Contains("{{"))
				{
					var matches = regex.Matches(SqlSentence);
					foreach (System.Text.RegularExpressions.Match matc in matches)
					{
						string[] sqlSplit = matc.Value.TrimStart('{').TrimEnd('}').Split('|');
						var Prop = sqlSplit[0];
						if (Properties.ContainsKey(Prop))
						{
							string Type = PropsConfig[Prop].DataType.ToString().ToLower();
							string[] values = new string[] { };
							List<string> valuesResult = new List<string>();
							foreach (SearchProperty sprop in searchProperties.Values)
							{
								if (sprop.PropertyName == Prop)
								{
									values = !Util.IsBlank(Properties[Prop]) ? Properties[Prop].ToString().Split('|') : new string[] { "null" };
									string ValueSql;
									string t = sprop.Type.ToString().ToLower();
									// For range types a suffix picks one side: "min" gives index 0
									// and any other suffix gives 1. For example, "10|20" gives 10
									// for {{Price|min}} and 20 for {{Price|max}}. Without a
									// suffix, both parts are converted as strings.
									if (t == "number-range" || t == "date-range" || t == "datetime-local"  || t == "datetime-range")
									{
										int IndexValue = -1;
										if (sqlSplit.Length > 1) 
										{
											IndexValue = (sqlSplit[1].ToLower() == "min") ? 0 : 1;
										}
										Type = IndexValue == -1 ? "string" : Type;
										values = IndexValue != -1 && !Util.IsBlank(Properties[Prop]) ? new string[] { values[IndexValue] } : values;
									}
									foreach (var value in values)
									{
										valuesResult.Add(Utilities.SQL.SQLUtilities.ParseSQLValue(value, Type, true).ToString());
									}
									ValueSql = String.Join(",", valuesResult);
									SqlSentence = SqlSentence.Replace(matc.Value, ValueSql);
									break;
								}
							}
						}
					}
				}
			}
			return SqlSentence.Replace("'null'", "null");
		}

		/// <summary>
		/// Like ParseSQLdependency but executes the SQL and returns its value. For a flx-tag field,
		/// the value is split on the first character of its Separator and the query runs once per
		/// tag. It returns false as soon as any run yields "0" or "false", and true otherwise. For
		/// example, tags "a,b" with separator "," run two queries.
		/// </summary>
		private static object GetSQLDependencyValue(string SqlSentence, BaseCollection Properties, DataManager dm, ObjectPropertyCollection PropConfig = null)
		{
			System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"{{([^{}]+)}}");

			if (SqlSentence.Contains("{{"))
			{
				SqlSentence = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(SqlSentence);
				if (SqlSentence.Contains("{{"))
				{
					var matches = regex.Matches(SqlSentence);
					foreach (System.Text.RegularExpressions.Match matc in matches)
					{
						if (Properties.ContainsKey(matc.Value.TrimStart('{').TrimEnd('}')))
						{
							string propName = matc.Value.TrimStart('{').TrimEnd('}');
							if(!Util.IsBlank(PropConfig) & PropConfig[propName].WebComponent == "flx-tag")
                            {
								string[] values = Properties[propName].ToString().Split(PropConfig[propName].Separator.ToCharArray()[0]);
								foreach (string s in values)
								{
									string sqlToVal = SqlSentence.Replace(matc.Value, s);
									object valor = dm.GetValue(sqlToVal.Replace("'null'", "null"));
									if (!Util.IsBlank(valor))
									{
										if (valor.ToString() == "0" || valor.ToString().ToLower() == "false")
										{
											return false;
										}
									}
								}
								return true;
							}
							SqlSentence = SqlSentence.Replace(matc.Value, Properties[propName].ToString());
						}
					}
				}
			}
			return dm.GetValue(SqlSentence.Replace("'null'", "null"));
		}

		/// <summary>
		/// Designer-only: saves or deletes the dependency rules of one property, choosing the
		/// stored procedure by process, report or object, in that order. A null Dependencies array
		/// selects the delete procedure. On success the change is logged, and object properties are
		/// reloaded.
		/// </summary>
		public static bool SaveDependenciesConfig(string ObjectName, string ProcessName, string ReportName, string PropertyName, DependencyHelper[] Dependencies)
		{
			try
			{
				if (GlobalVars.ConfToken.UserSecurity.IsDesigner)
				{
					DateTime Starttime = DateTime.Now;
					DataManager Dm = new DataManager(GlobalVars.ConfToken.UserSecurity.ConnectionStrings["ConfConnectionString"]);
					string storeName = "";
					BaseCollection Params;
					if (Dependencies != null)
					{
						Params = new BaseCollection();
						Params.Add("PropertyName", PropertyName);
						Params.Add("Dependencies", SQLUtilities.ArrayToDatatable(Dependencies));
					}
					else
					{
						Params = new BaseCollection();
						Params.Add("PropertyName", PropertyName);
					}

					if (!Util.IsBlank(ProcessName))
					{
						Params.Add("ProcessName", ProcessName);
						if (Dependencies != null)
						{
							storeName = "pNet_ConfigureProcessDependencies";
						}
						else
						{
							storeName = "pNet_DeleteProcessDependencies";
						}
					}
					else if(!Util.IsBlank(ReportName))
					{
						Params.Add("ReportName", ReportName);
						if (Dependencies != null)
						{
							storeName = "pNet_ConfigureReportDependencies";
						}
						else
						{
							storeName = "pNet_DeleteReportDependencies";
						}
					}
					else
                    {
						Params.Add("ObjectName", ObjectName);
						if (Dependencies != null)
						{
							storeName = "pNet_ConfigureDependencies";
						}
						else
						{
							storeName = "pNet_DeleteDependencies";
						}
					}
					
					if (Dm.ExecuteStored(storeName, Params))
					{
						DateTime Endtime = DateTime.Now;
						if (!Util.IsBlank(ProcessName))
						{
							ProcessManager.LogExternalAction(GlobalVars.ConfToken, Starttime, Endtime, "Process Dependencies configuration Updated", "saveDependenciesConfig", "sysProcessParam", "Processes_Params.ProcessName ='" + ObjectName + "' and Processes_Params.ParamName='" + PropertyName + "'");
						}
						else if (!Util.IsBlank(ReportName))
						{
							ProcessManager.LogExternalAction(GlobalVars.ConfToken, Starttime, Endtime, "Report Dependencies configuration Updated", "saveDependenciesConfig", "sysReportParam", "Reports_Params.ReportName ='" + ObjectName + "' and Reports_Params.ParamName='" + PropertyName + "'");
						}
						else
                        {
							GlobalVars.ConfToken.ObjectsConfiguration.Reload(ObjectName, ObjectSettings.eReloadType.Properties);
							ProcessManager.LogExternalAction(GlobalVars.ConfToken, Starttime, Endtime, "Dependencies configuration Updated", "saveDependenciesConfig", "sysObjectProperty", "Objects_Properties.ObjectName='" + ObjectName + "' and Objects_Properties.PropertyName='" + PropertyName + "'");
						}
						return true;
					}
					else
					{
						throw Dm.LastException;
					}
				}
				else
				{
					throw new LocalizedException("Must be designer to save dependencies", LocalizedException.SeverityTypes.Warning, "Security Warning");
				}
			}
			catch (Exception e)
			{
				Sentinel.logControllerErrors(e, Sentinel.eErrorSeverity.Warning, "EditController", ObjectName, "", "ConfConnectionString", "saveDependenciesConfig", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, string.Format("PropertyName:{0}", PropertyName));
				throw new LocalizedException(e, LocalizedException.SeverityTypes.Critical);
			}
		}

		/// <summary>
		/// Designer-only: saves or deletes filter dependency rules for one search property.
		/// SearchId must be a Guid string, and a null array selects delete. On success the object's
		/// filter configuration is reloaded and the change logged.
		/// </summary>
		public static bool SaveFilterDependenciesConfig(string SearchId, string ObjectName, string PropertyName, DependencyFilterHelper[] Dependencies)
		{
			try
			{
				if (GlobalVars.ConfToken.UserSecurity.IsDesigner)
				{
					DateTime Starttime = DateTime.Now;
					DataManager Dm = new DataManager(GlobalVars.ConfToken.UserSecurity.ConnectionStrings["ConfConnectionString"]);
					string storeName="";
					BaseCollection Params;
					if (Dependencies != null)
					{
						Params = new BaseCollection();
						Params.Add("PropertyName", PropertyName);
						Params.Add("Dependencies", SQLUtilities.ArrayToDatatable(Dependencies));
					}
					else
					{
						Params = new BaseCollection();
						Params.Add("PropertyName", PropertyName);
					}

					if (!Util.IsBlank(SearchId))
					{
						Guid id = new Guid(SearchId);
						Params.Add("ObjectName", ObjectName);
						Params.Add("SearchId", id);
						if (Dependencies != null)
						{
							storeName = "pNet_ConfigureFilterDependencies";
						}
						else
						{
							storeName = "pNet_DeleteFilterDependencies";
						}
					}
					if (Dm.ExecuteStored(storeName, Params))
					{
						DateTime Endtime = DateTime.Now;
						GlobalVars.ConfToken.ObjectsConfiguration.Reload(ObjectName, ObjectSettings.eReloadType.Filters);
						ProcessManager.LogExternalAction(GlobalVars.ConfToken, Starttime, Endtime, "Dependencies filter configuration Updated", "SaveFilterDependenciesConfig", "sysGenericSearchProperty", "Objects_Search_Properties.ObjectName='" + ObjectName + "' and Objects_Search_Properties.PropertyName='" + PropertyName + "' and Objects_Search_Properties.SearchId='" + SearchId + "'");
						return true;
					}
					else
					{
						throw Dm.LastException;
					}
				}
				else
				{
					throw new LocalizedException("Must be designer to save filter dependencies", LocalizedException.SeverityTypes.Warning, "Security Warning");
				}
			}
			catch (Exception e)
			{
				Sentinel.logControllerErrors(e, Sentinel.eErrorSeverity.Warning, "EditController", ObjectName, "", "ConfConnectionString", "saveDependenciesConfig", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, string.Format("PropertyName:{0}", PropertyName));
				LocalizedException.ThrowLocalizedException(e, LocalizedException.SeverityTypes.Critical);
				return false;
			}
		}

		/// <summary>
		/// Builds a "generic" template from the "list" default for collections or the "edit"
		/// default otherwise. It returns that template with the object's configured properties and
		/// its Offline flag, without loading any record.
		/// </summary>
		public static EditHelper GetEditConfig(string ObjectName)
		{
			try
			{
				Environment.DefaultTemplate template;
				if (GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
				{
					template = GlobalVars.ConfToken.EnvironmentSettings.DefaultTemplates["list"];
				}
				else
				{
					template = GlobalVars.ConfToken.EnvironmentSettings.DefaultTemplates["edit"];
				}
				EditHelper eh = new EditHelper
				{
					Template = new Template()
					{
						Id = "generic",
						ObjectName = ObjectName,
						TemplateType = template.TemplateType,
						Body = template.Body,
						Footer = template.Footer,
						Header = template.Header,
						Description = template.Description
					},
					Properties = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].Properties,
					Offline = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].Offline
				};
				return eh;
			}
			catch (Exception e)
			{
				Sentinel.logControllerErrors(e, Sentinel.eErrorSeverity.Warning, "EditController", ObjectName, "", "ConfConnectionString", "getEditConfig", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "");
				throw new LocalizedException(e, LocalizedException.SeverityTypes.Critical);
			}
		}

		/// <summary>
		/// Configuration-only form of GetProcessParamsTemplate. Defaults are resolved with no
		/// entity and no supplied values, so placeholders are filled only from the user's default
		/// variables.
		/// </summary>
		public static ProcessParamsHelper GetProcessParamsConfig(string ProcessName)
		{
			Translator TL = new Translator();
			try
			{
				if (Util.IsBlank(ProcessName))
				{
					throw new LocalizedException("Process must have a Process Id", LocalizedException.SeverityTypes.Critical);
				}

				ProcessConfig PC;
				try
				{
					PC = new ProcessConfig(ProcessName);
				}
				catch (Exception e)
				{
					throw new LocalizedException(e, "Process {0} could not be loaded", ProcessName);
				}

				ProcessParamsHelper php = new ProcessParamsHelper();
				php.Template = GetProcessTemplate(null);
				php.Properties = ProcessParamsDefaults(PC.Params, null, null);

				return php;
			}
			catch (Exception e)
			{
				Sentinel.logControllerErrors(e, Sentinel.eErrorSeverity.Critical, "EditController", null, null, "ConfConnectionString", "GetProcessParamsConfig", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, string.Format("ProcessName {0}", ProcessName));
				throw new LocalizedException(e);
			}
		}

		/// <summary>
		/// Configuration-only form of GetReportParamsTemplate. Defaults are resolved from the
		/// user's default variables alone.
		/// </summary>
		public static ReportParamsHelper GetReportParamsConfig(string ReportName)
		{
			Translator TL = new Translator();
			try
			{
				if (Util.IsBlank(ReportName))
				{
					throw new LocalizedException("Report must have a Report Id", LocalizedException.SeverityTypes.Critical);
				}

				ReportSettings OBr;
				try
				{
					OBr = new ReportSettings(ReportName);
				}
				catch (Exception e)
				{
					throw new LocalizedException(e, "Report Id {0} could not be loaded", ReportName);
				}

				ReportParamsHelper rph = new ReportParamsHelper();
				rph.Template = GetReportTemplate(null);
				rph.Properties = ReportParamsDefaults(OBr.Params, null, null);
				return rph;
			}
			catch (Exception e)
			{
				Sentinel.logControllerErrors(e, Sentinel.eErrorSeverity.Critical, "EditController", null, null, "ConfConnectionString", "getReportParamsTemplate", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, string.Format("ReportName {0}", ReportName));
				throw new LocalizedException(e);
			}
		}

		/// <summary>
		/// Returns null whatever the arguments are.
		/// </summary>
		public static EditHelper GetPropertyBasicConfig(string ObjectName, string PropertyName)
		{
			return null;
		}
	}
}
