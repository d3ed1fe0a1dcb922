/*
 * Groups property-only classes used as the inputs and status outputs of system operations: object
 * create and update, search, filters, views, skin cache variables, version change merges and
 * application health. None of them has behavior. Callers fill them and read them back by property,
 * so renaming a property changes how incoming data binds to it. Most of them sit inside
 * SysControllerModel, so code refers to them as SysControllerModel.saveView and similar.
 */
using System;
using System.Collections.Generic;
using OBRIVIA.Utilities.General;

namespace OBRIVIA.Backend.Models.Entities
{
	public class SysControllerModel
	{
			/// <summary>
			/// Sends the object's values as an array of KeyValuePairs instead of typed properties,
			/// so one shape serves any object; updateObject uses the same shape.
			/// </summary>
			public class createObject
			{
				 public KeyValuePairs[] StoredParams { get; set; }
			}
			/// <summary>
			/// Pairs a subqueries string with the id of the connection string it runs against.
			/// </summary>
			public class getSubqueriesColumns
			{
				 public string subqueries { get; set; }
				public string connStringId { get; set; }
			}

			public class updateObject
			{
				 public KeyValuePairs[] StoredParams { get; set; }
			}

			/// <summary>
			/// Holds the variable values to put in a skin's cache, keyed by SkinId;
			/// saveSkinCacheVars carries only the id.
			/// </summary>
			public class setSkinCacheVars
			{
				 public KeyValuePairs[] VarValues { get; set; }
				public string SkinId { get; set; }
			}

			public class saveSkinCacheVars
			{
				 public string SkinId { get; set; }
			}

			/// <summary>
			/// EnableCount is a separate flag, so a search can skip counting results.
			/// </summary>
			public class SearchObjects
			{
				public string FindString { get; set;}
				public bool EnableCount { get; set; }
				public string ObjectName { get; set; }
			}

			public class saveUserSearchSettingsOrder
			{
				public KeyValuePairs[] OrderedObjects { get; set; }
			}
			public class saveUserSearchSettingsCheck
			{
				public string SearchId { get; set; }
				public bool Checked { get; set; }
			}

			public class AreParents
			{
				public string ObjectName1 { get; set; }
				public string ObjectName2 { get; set; }
			}

			public class getRelatedObjetsAndProps
			{
				public string ObjectName { get; set; }
			}

			public class getView
			{
				public string ObjectName { get; set; }
				public string ViewName { get; set; }
			}
			
			public class getFilters
			{
				public string ObjectName { get; set; }
			}
			/// <summary>
			/// Names a filter on an object and lists its property columns. Generic is a plain flag
			/// kept next to SearchId and Type.
			/// </summary>
			public class saveFilter
			{
				public string SearchId { get; set; }
				public string FilterName { get; set; }
				public string ObjectName { get; set; }
				public string Type { get; set; }
				public bool Generic { get; set; }
				public FilterSaveHelper[] Properties { get; set; }
			}
			
			/// <summary>
			/// Mode and SQL travel with the column list, so a view can be sent as columns, as raw
			/// SQL, or as both.
			/// </summary>
			public class saveView
			{
				public string ObjectName { get; set; }
				public string ViewName { get; set; }
				public string Mode { get; set; }
				public FilterSaveHelper[] Properties { get; set; }
				public string SQL { get; set; }
			}
			
			/// <summary>
			/// Marked Serializable because filter and view requests carry arrays of it.
			/// </summary>
			[Serializable]
			public class FilterSaveHelper
				{
					public string ObjectName { get; set; }
					public string PropertyName { get; set; }
					public string ObjectPath { get; set; }
					public int Order { get; set; }
					public string Label { get; set; }
					public string PropertySearchType { get; set; }
					/// <summary>
					/// Defaults to 0 when the input leaves Size out; an explicit null still stores
					/// null.
					/// </summary>
					public int? Size { get; set; } = 0;
				}
			
			public class validateView
			{
				public string ObjectName { get; set; }
				public string SQL { get; set; }
				
			}
			public class testView
			{
				public string ObjectName { get; set; }
				public string SQL { get; set; }
				
			}
			/// <summary>
			/// Carries a target version together with the pending changes to resolve for it.
			/// </summary>
			public class updateChanges
			{
				public string version { get; set; }
				public System.Collections.Generic.List<VersionPendingChangeHelper> changes { get; set; }
			}
			[Serializable]
			public class VersionPendingChangeHelper
			{
				public string DifId { get; set; }
				public string TableName { get; set; }
				public string FieldName { get; set; }
				public string RowKey { get; set; }
				public string OldValue { get; set; }
				public string UserValue { get; set; }
				public string NewValue { get; set; }
				public string ManualValue { get; set; }
				/// <summary>
				/// Left unset, this is ApplyVersionValue, because that member is first in the enum
				/// and has the value 0.
				/// </summary>
				public eDifferenceActionType ActionId { get; set; }
				public bool Revised { get; set; }
			}
			public enum eDifferenceActionType
			{
				ApplyVersionValue, ApplyUserValue, ApplyManualValue
			}

			public class IsObserverModule
			{
				 public string UserId { get; set; }
				 public string ModuleName { get; set; }
				 public string ObjectName { get; set; }
				 public string ObjectWhere { get; set; }
			}

			public class FrontConnectionInfo
			{
				public bool IsAlive { get; set; }
				public string Path { get; set; } = string.Empty;
			}

			public class ApplicationInfo
			{
				public bool IsReachable { get; set; }
				public string Version { get; set; } = string.Empty;
				public string UpdaterVersion { get; set; } = string.Empty;
				public List<string> ErrorMessages { get; set; } = new List<string>();
			}

			/// <summary>
			/// Each of the three sections starts as a new ApplicationInfo, so they are not null
			/// unless someone assigns null. Each ErrorMessages list also starts empty.
			/// </summary>
			public class ApplicationStatusInfo
			{
				public ApplicationInfo Frontend { get; set; } = new ();
				public ApplicationInfo Backend { get; set; } = new ();
				public ApplicationInfo Database { get; set; } = new ();
			}

			/// <summary>
			/// Identifier and TableName start empty rather than null, even when FriendlyURL is
			/// false.
			/// </summary>
			public class FriendlyObjectInfo
			{
				 public bool FriendlyURL { get; set; }
				 public string Identifier { get; set; } = string.Empty;
				 public string TableName { get; set; } = string.Empty;
			}

	}
}
