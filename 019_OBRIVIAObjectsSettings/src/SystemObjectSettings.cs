/*
 * Keeps an in-memory catalogue of object definitions keyed by object name, filled from a settings
 * database and refreshed in whole or in part. SystemObjectSettings owns one
 * ObjectSettingsCollection. Its constructor and full Reload fill it through _loadObjectDefinition,
 * which reads three result tables (objects, additional tables, web API relations) and then links
 * each collection to its default child by setting that child's parent name. The targeted Reload
 * overloads either re-read a collection/child pair from the database or only reset loaded flags on
 * the cached entry. Query methods return the cache or filtered copies of it, and the remaining
 * classes are data holders and name-keyed collections for views.
 */
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.galriTia;
using OBRIVIA.Utilities.General;
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Text.Json;

namespace OBRIVIA.Objects.Settings
{
    /// <summary>
    /// Entries are keyed by their ObjectName, and every wrapper turns any exception from the base
    /// collection into a false or empty answer instead of letting it propagate.
    /// </summary>
    [Serializable]
    public class ObjectSettingsCollection : OBRIVIA.Utilities.General.ClassCollection<ObjectSettings>
    {
        /// <summary>
        /// The key comes from ObjectName, so a null argument fails inside the try and returns
        /// false. Callers such as _loadObjectDefinition ignore the result, so a rejected add goes
        /// unnoticed there.
        /// </summary>
        public bool Add(ObjectSettings aObjectSettings)
        {
            try
            {
                this.Add(aObjectSettings.ObjectName, aObjectSettings);
                return true;
            }
            catch (System.Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Only the name is used, so whichever entry is stored under that name is removed, even if
        /// it is a different instance from the one passed in.
        /// </summary>
        public bool Remove(ObjectSettings aObjectSettings)
        {
            try
            {
                base.Remove(aObjectSettings.ObjectName);
                return true;
            }
            catch (System.Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Reload(string) calls this with a partner name that may be blank. Any exception the base
        /// raises for an absent key comes back as false, so the reload carries on.
        /// </summary>
        public bool Remove(string ObjectName)
        {
            try
            {
                base.Remove(ObjectName);
                return true;
            }
            catch (System.Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// A failing key lookup reports false rather than throwing, which lets Objects(string) and
        /// Reload(string) use this as a plain guard.
        /// </summary>
        public bool Contains(string ObjectName)
        {
            try
            {
                return Keys.Contains(ObjectName);
            }
            catch (System.Exception ex)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Holds the connection settings and the object cache together. Serialization writes the three
    /// settings and, when there is one, the cache, and the protected constructor restores them.
    /// </summary>
    [Serializable]
    public class SystemObjectSettings : MarshalByRefObject, System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        /// The collection entry is written only when it holds at least one item. The
        /// deserialization constructor therefore has to tolerate its absence.
        /// </summary>
        void System.Runtime.Serialization.ISerializable.GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue("_ConfConnstr", _ConfConnstr);
            info.AddValue("_ConfDBType", _ConfDBType);
            info.AddValue("_InactiveObjOn", _InactiveObjOn);
            if (_Collection.Count() > 0)
            {
                info.AddValue("_Collection", _Collection);
            }
        }

        /// <summary>
        /// This is the only store. AllObjects and the indexer hand out this live instance, while
        /// Collections(), Objects() and RootObjects() build new filtered collections from it.
        /// </summary>
        private ObjectSettingsCollection _Collection = new ObjectSettingsCollection();
        private string _ConfConnstr;
        private eDBType _ConfDBType;
        private bool _InactiveObjOn;
        
        /// <summary>
        /// The names read here must match those written in GetObjectData. When "_Collection" was
        /// not written, the empty catch leaves the empty collection created by the field
        /// initializer, which runs before this body.
        /// </summary>
        protected SystemObjectSettings(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base()
        {
            _ConfConnstr = info.GetString("_ConfConnstr");
            _ConfDBType  = (eDBType)info.GetInt32("_ConfDBType");
            _InactiveObjOn = info.GetBoolean("_InactiveObjOn");
            try
            {
                _Collection  = (ObjectSettingsCollection)info.GetValue("_Collection", typeof(ObjectSettingsCollection));
            }
            catch { }
        }

        /// <summary>
        /// By default System.Text.Json writes only public readable properties, so the output holds
        /// ConfConnString, ConfDbType (as a number) and InactiveObjOn. The private cache and method
        /// results such as AllObjects() are not included.
        /// </summary>
        public string ToJson()
        {
            return JsonSerializer.Serialize(this);
        }

        public string ConfConnString
        {
            get
            {
                return _ConfConnstr;
            }
        }

        public eDBType ConfDbType
        {
            get
            {
                return _ConfDBType;
            }
        }

        /// <summary>
        /// This value is sent as the InactiveObjOn parameter on every database load, so it changes
        /// which rows the stored procedure returns for the whole life of the instance.
        /// </summary>
        public bool InactiveObjOn
        {
            get
            {
                return _InactiveObjOn;
            }
        }

        /// <summary>
        /// Loads nothing and leaves the connection settings unset. No setter exists for them, so
        /// only the deserialization path can supply them afterwards.
        /// </summary>
        public SystemObjectSettings()
        {
        }

        /// <summary>
        /// The fields are assigned before loading because _loadObjectDefinition reads the
        /// connection string, database type and inactive flag from them. Any load failure,
        /// including an empty catalogue, surfaces here wrapped once more.
        /// </summary>
        public SystemObjectSettings(string ConfConnString, eDBType ConfDBType, bool aInactiveObjOn = false)
        {
            try
            {
                _ConfConnstr = ConfConnString;
                _ConfDBType = ConfDBType;
                _InactiveObjOn = aInactiveObjOn;
                _loadObjectDefinition();
            }
            catch (System.Exception ex)
            {
                throw new LocalizedException(ex, "Error creating new SystemObjectSetting", LocalizedException.SeverityTypes.Error);
            }
        }

        /// <summary>
        /// Reload System Object from Database
        /// </summary>
        public void Reload()
        {
            try
            {
                // _loadObjectDefinition only adds entries. Clearing first means objects that have
                // disappeared from the database also leave the cache.
                _Collection.Clear();
                _loadObjectDefinition();
            }
            catch (System.Exception ex)
            {
                throw new LocalizedException(ex, "Error Reloading new SystemObjectSetting", LocalizedException.SeverityTypes.Error);
            }
        }
        
        /// <summary>
        /// Reload specific Object from Database
        /// </summary>
        /// <param name="ObjectName">If defined it will reload just the ObjectSettings, if not it will reload all the Objects</param>
        public void Reload(string ObjectName)
        {
            try
            {
                // A cached name is reloaded together with its partner, because the parent link is
                // set by the post-load pass and filter flags span the pair. Example: a collection
                // "Orders" with default child "Order" removes both, then loads "Order" and then
                // "Orders". A name not in the cache is simply loaded; a blank name reaches
                // _loadObjectDefinition as a full load without clearing.
                if (_Collection.Contains(ObjectName))
                {
                    string vchildName = "";
                    string vParentname = "";
                    // For a collection, the partner is its default child. For a plain object, the
                    // partner is its ParentName, which stays blank when no collection names it as
                    // a child; in that case only the object itself is reloaded.
                    if (_Collection[ObjectName].IsCollection)
                    {
                        vchildName = _Collection[ObjectName].DefaultChild;
                        vParentname = ObjectName;
                    }
                    else
                    {
                        vchildName = ObjectName;
                        vParentname = _Collection[ObjectName].ParentName;
                    }
                    // Both keys are removed before loading so the fresh rows can be added under
                    // the same names.
                    _Collection.Remove(vchildName);
                    _Collection.Remove(vParentname);
                    if (!Util.IsBlank(vchildName))
                    {
                        // The child must load before the parent. Every load ends by resolving the
                        // default child of every cached collection through Objects(name), which
                        // throws if the parent were back in the cache while its child was still
                        // removed.
                        _loadObjectDefinition(vchildName);
                    }
                    if (!Util.IsBlank(vParentname))
                    { 
                        _loadObjectDefinition(vParentname);
                    }            
                }
                else
                {
                    _loadObjectDefinition(ObjectName);
                }
            }
            catch (System.Exception ex)
            {
                throw new LocalizedException(ex,"Error Reloading new SystemObjectSetting", LocalizedException.SeverityTypes.Error);
            }
        }
        
        /// <summary>
        /// Reloads specific objectsetting from table.
        /// </summary>
        /// <param name="UpdatedObject">Table Name. TableName defines what needs to be reloaded.</param>
        /// <param name="ObjectName">Name of the Object that needs to be reloaded. </param>
        public void Reload(string UpdatedObject, string ObjectName)
        {
            // A blank ObjectName does nothing, and a table name not listed below is ignored.
            // ToLower makes the match case-insensitive: "SysObjectProperty" becomes
            // "sysobjectproperty" and selects Properties. A null UpdatedObject throws here,
            // outside any wrapping.
            if (!Util.IsBlank(ObjectName))
            {
                switch (UpdatedObject.ToLower())
                {
                    case "sysobject":
                    case "sysobjectadditionaltable":
                        // Changes to the main or additional table rows need a database re-read of
                        // the pair, not just a flag reset.
                        Reload(ObjectName, ObjectSettings.eReloadType.ObjectComplete);
                        break;
                    case "sysobjectproperty":
                    case "sysdependigproperty":
                        Reload(ObjectName, ObjectSettings.eReloadType.Properties);
                        break;
                    case "sysobjectfilters":
                        Reload(ObjectName, ObjectSettings.eReloadType.Filters);
                        break;
                    case "sysobjectprocess":
                    case "sysprocess":
                    case "sysprocessparam":
                    case "sysprocessparamdependency":
                        Reload(ObjectName, ObjectSettings.eReloadType.Processes);
                        break;
                    case "sysreport":
                    case "sysreportparamdependency":
                    case "sysreportparam":
                        // Report tables map to the Reports reload type.
                        Reload(ObjectName, ObjectSettings.eReloadType.Reports);
                        break;
                    case "sysobjectrelation":
                        Reload(ObjectName, ObjectSettings.eReloadType.RelatedObjects);
                        break;
                    case "sysobjectview":
                        Reload(ObjectName, ObjectSettings.eReloadType.Views);
                        break;
                    case "sysobjecttemplate":
                        Reload(ObjectName, ObjectSettings.eReloadType.Templates);
                        break;
                }
            }
        }


        /// <summary>
        /// Only ObjectComplete and the default case go back to the database. The other cases reset
        /// state on the cached ObjectSettings by indexing _Collection directly, so any exception
        /// from a name that is not cached is rewrapped as a LocalizedException.
        /// </summary>
        public void Reload(string ObjectName, ObjectSettings.eReloadType ReloadType)
        {
            try
            {
                switch (ReloadType)
                {
                    case ObjectSettings.eReloadType.ObjectComplete:
                        Reload(ObjectName);
                        break;
                    case ObjectSettings.eReloadType.Properties:
                        // Resetting the flag only marks the properties as not loaded on the cached
                        // entry; nothing is read from the database here.
                        _Collection[ObjectName]._PropertiesLoaded = false;
                        break;
                    case ObjectSettings.eReloadType.Filters:
                        // A filter change touches both halves of the pair. For a collection it
                        // marks its default child, and for a plain object it marks its parent if it
                        // has one. It throws if that partner name is not in the collection.
                        if (_Collection[ObjectName]._IsCollection)
                        {
                            _Collection[_Collection[ObjectName]._DefaultChild]._SearchSettingsLoaded = false;
                        }
                        else if (!Util.IsBlank(_Collection[ObjectName]._ParentName))
                        {
                            _Collection[_Collection[ObjectName]._ParentName]._SearchSettingsLoaded = false;
                        }
                        _Collection[ObjectName]._SearchSettingsLoaded = false;
                        break;
                    case ObjectSettings.eReloadType.Reports:
                        _Collection[ObjectName]._ReportsLoaded = false;
                        break;
                    case ObjectSettings.eReloadType.Processes:
                        _Collection[ObjectName]._ProcessesLoaded = false;
                        break;
                    case ObjectSettings.eReloadType.Views:
                        _Collection[ObjectName]._DataViewsLoaded = false;
                        break;
                    case ObjectSettings.eReloadType.Templates:
                        // Templates are cached as a collection rather than behind a flag, so
                        // emptying it is the reset.
                        _Collection[ObjectName]._LoadedTemplates.Clear();
                        break;
                    case ObjectSettings.eReloadType.RelatedObjects:
                        // Relations are tracked in both directions, so both the related-objects
                        // flag and the related-by flag are reset.
                        _Collection[ObjectName]._RelatedObjectsLoaded = false;
                        _Collection[ObjectName]._RelatedByLoaded = false;
                        break;
                    default:
                        // Any other enum value falls back to a full clear and reload.
                        Reload();
                        break;
                }
            }
            catch (System.Exception ex)
            {
                throw new LocalizedException(ex, "Error Reloading new SystemObjectSetting", LocalizedException.SeverityTypes.Error);
            }
        }
        
        /// <summary>
        /// A blank name is sent to the stored procedure as DBNull, and any other name is sent as
        /// given. The procedure decides which rows come back, and rows are only ever added here,
        /// never replaced.
        /// </summary>
        private void _loadObjectDefinition(string ObjectName = "")
        {
            DataManager _datamanager = null;
            ObjectSettings vObjectSettings = new ObjectSettings();
            BaseCollection paramList = new BaseCollection();
            System.Data.DataSet dsResult = new System.Data.DataSet();
            try
            {
                // A new DataManager is opened for each load and closed in the finally block,
                // including when the load fails.
                _datamanager = new DataManager(this._ConfConnstr,_ConfDBType);
                
                paramList.Add("InactiveObjOn", _InactiveObjOn);
                if (Util.IsBlank(ObjectName))
                {
                    paramList.Add("ObjectName", DBNull.Value);
                }
                else
                {
                    paramList.Add("ObjectName", ObjectName);
                }

                // The last argument names the result tables in order, and the loops below read
                // them by those names. A false result becomes a DataException that carries the
                // manager's last exception and is then wrapped again by the outer catch.
                bool retDB = _datamanager.ExecuteStoredResult("pNet_LoadObjectDefinition", paramList, ref dsResult, "Objects,Additional,WebAPI_Relations");
                if (retDB)
                {
                    foreach (DataRow dr in dsResult.Tables["Objects"].Rows)
                    {
                        vObjectSettings = new ObjectSettings();
                        vObjectSettings._ObjectName = dr["ObjectName"].ToString();
                        vObjectSettings._IsCollection = Util.ConvertToBoolean(dr["Iscollection"]);
                        vObjectSettings._DefaultChild = dr["ObjectChildName"].ToString().Trim();
                        vObjectSettings._TableName = dr["TableName"].ToString().Trim();
                        // Optional columns are checked with Columns.Contains. A result set without
                        // them still loads and leaves those fields at their defaults, while a
                        // missing required column throws and stops the whole load.
                        if (dsResult.Tables["Objects"].Columns.Contains("Schema")) {
                            vObjectSettings._Schema = dr["Schema"].ToString();
                        }
                        vObjectSettings._Where = dr["WhereSentence"].ToString();
                        vObjectSettings._Configuration = Util.ConvertToBoolean(dr["ConfigDB"]);
                        vObjectSettings._Order = dr["OrderBy"].ToString().Trim();
                        vObjectSettings._Description = dr["Descrip"].ToString();
                        vObjectSettings._AIDescription = dr["AIDescrip"].ToString();
                        vObjectSettings._IconName = dr["IconName"].ToString();
                        vObjectSettings._IconCssClass = dr["IconCssClass"].ToString().Trim();
                        vObjectSettings._ImagePath = dr["ImagePath"].ToString().Trim();
                        vObjectSettings._UniqueIdentifier = dr["UniqueIdentifierField"].ToString().Trim();
                        vObjectSettings._showDefaultMenu = Util.ConvertToBoolean(dr["ShowDefaultMenu"]);
                        // Convert.ToInt32 throws on a DBNull value, so an empty DefaultPageSize or
                        // Auditable value aborts the load.
                        vObjectSettings._DefaultPageSize = Convert.ToInt32(dr["DefaultPageSize"]);
                        vObjectSettings._ParsedDescription = dr["ParsedDescrip"].ToString();
                        vObjectSettings._Auditable = Convert.ToInt32(dr["Auditable"]);
                        if (dsResult.Tables["Objects"].Columns.Contains("AuditableErrors"))
                        {
                            vObjectSettings._AuditableErrors = Convert.ToInt32(dr["AuditableErrors"]);
                        }
                        vObjectSettings._Active = Util.ConvertToBoolean(dr["Active"]);
                        vObjectSettings._DefaultTransactionOn = Util.ConvertToBoolean(dr["TransactionOn"]);
                        vObjectSettings._CanInsert = Util.ConvertToBoolean(dr["CanInsert"]);
                        vObjectSettings._CanUpdate = Util.ConvertToBoolean(dr["CanUpdate"]);
                        vObjectSettings._CanDelete = Util.ConvertToBoolean(dr["CanDelete"]);
                        vObjectSettings._CanView = Util.ConvertToBoolean(dr["CanView"]);
                        // These casts rely on an explicit conversion from string that is defined
                        // on ObjectSettings.eUpdateType.
                        vObjectSettings._InsertType = (ObjectSettings.eUpdateType)dr["InsertType"].ToString();
                        vObjectSettings._UpdateType = (ObjectSettings.eUpdateType)dr["UpdateType"].ToString();
                        vObjectSettings._DeleteType = (ObjectSettings.eUpdateType)dr["DeleteType"].ToString();
                        vObjectSettings._InsertProcessName = dr["InsertProcessName"].ToString();
                        vObjectSettings._UpdateProcessName = dr["UpdateProcessName"].ToString();
                        vObjectSettings._DeleteProcessName = dr["DeleteProcessName"].ToString();
                        if (dsResult.Tables["Objects"].Columns.Contains("BeforeInsert"))
                        {
                            vObjectSettings._BeforeInsert = dr["BeforeInsert"].ToString();
                        }
                        if (dsResult.Tables["Objects"].Columns.Contains("AfterInsert"))
                        {
                            vObjectSettings._AfterInsert = dr["AfterInsert"].ToString();
                        }
                        if (dsResult.Tables["Objects"].Columns.Contains("BeforeUpdate"))
                        {
                            vObjectSettings._BeforeUpdate = dr["BeforeUpdate"].ToString();
                        }
                        if (dsResult.Tables["Objects"].Columns.Contains("AfterUpdate"))
                        {
                            vObjectSettings._AfterUpdate = dr["AfterUpdate"].ToString();
                        }
                        if (dsResult.Tables["Objects"].Columns.Contains("BeforeDelete"))
                        {
                            vObjectSettings._BeforeDelete = dr["BeforeDelete"].ToString();
                        }
                        if (dsResult.Tables["Objects"].Columns.Contains("AfterDelete"))
                        {
                            vObjectSettings._AfterDelete = dr["AfterDelete"].ToString();
                        }
                        
                        vObjectSettings._LoadProcessName = dr["LoadProcessName"].ToString();
                        vObjectSettings._HelpId = dr["HelpId"].ToString();
                        vObjectSettings._OverrideObjectName = dr["OverrideObjectName"].ToString();
                        vObjectSettings._OverrideObjectWhere = dr["OverrideObjectWhere"].ToString();
                        // A blank NavigateNodeId leaves the field at its default instead of
                        // storing an empty string.
                        if (!Util.IsBlank(dr["NavigateNodeId"]))
                        {
                            vObjectSettings._NavigateNodeId = dr["NavigateNodeId"].ToString();
                        }
                        vObjectSettings._Clonable = Util.ConvertToBoolean(dr["Clonable"]);
                        vObjectSettings._ViewKeys = dr["ViewKeys"].ToString();
                        vObjectSettings._IgnoreDBRequired = Util.ConvertToBoolean(dr["IgnoreDBRequired"]);
                        if (dsResult.Tables["Objects"].Columns.Contains("FriendlyURL"))
                        {
                            vObjectSettings._FriendlyURL = Util.ConvertToBoolean(dr["FriendlyURL"]);
                        }
                        if (dsResult.Tables["Objects"].Columns.Contains("DeleteConfirm"))
                        {
                            vObjectSettings._DeleteConfirm = dr["DeleteConfirm"].ToString();
                        }
                        if (dsResult.Tables["Objects"].Columns.Contains("ConfirmOkText"))
                        {
                            // A blank value counts as false; otherwise the column is converted
                            // like the other boolean flags.
                            vObjectSettings._ConfirmOkText = !Util.IsBlank(dr["ConfirmOkText"]) && Util.ConvertToBoolean(dr["ConfirmOkText"]);
                        }
                        if (dsResult.Tables["Objects"].Columns.Contains("WebAPI_CanView"))
                        {
                            vObjectSettings._WebAPICanView = Util.ConvertToBoolean(dr["WebAPI_CanView"]);
                        }
                        if (dsResult.Tables["Objects"].Columns.Contains("WebAPI_CanViewCollection"))
                        {
                            vObjectSettings._WebAPICanViewCollection = Util.ConvertToBoolean(dr["WebAPI_CanViewCollection"]);
                        }
                        if (dsResult.Tables["Objects"].Columns.Contains("WebAPI_CanInsert"))
                        {
                            vObjectSettings._WebAPICanInsert = Util.ConvertToBoolean(dr["WebAPI_CanInsert"]);
                        }
                        if (dsResult.Tables["Objects"].Columns.Contains("WebAPI_CanEdit"))
                        {
                            vObjectSettings._WebAPICanEdit = Util.ConvertToBoolean(dr["WebAPI_CanEdit"]);
                        }
                        if (dsResult.Tables["Objects"].Columns.Contains("WebAPI_CanDelete"))
                        {
                            vObjectSettings._WebAPICanDelete = Util.ConvertToBoolean(dr["WebAPI_CanDelete"]);
                        }
                        if (dsResult.Tables["Objects"].Columns.Contains("WebAPI_CanPrint"))
                        {
                            vObjectSettings._WebAPICanPrint = Util.ConvertToBoolean(dr["WebAPI_CanPrint"]);
                        }
                        if (dsResult.Tables["Objects"].Columns.Contains("Offline"))
                        {
                            vObjectSettings._Offline = Util.ConvertToBoolean(dr["Offline"]);
                        }
                        // A collection row always ends up with CanDelete false, whatever the row
                        // says. A collection without a default child aborts the entire load,
                        // because the parent-linking pass below needs that child.
                        if (vObjectSettings._IsCollection) {
                            vObjectSettings._CanDelete = false;
                            if (Util.IsBlank(vObjectSettings._DefaultChild))
                            {
                                throw new Exceptions.LocalizedException("Collection {0} should have a default child.", new[] {vObjectSettings._ObjectName });
                            }
                        }
                        
                        // When no connection id is given, the ConfigDB flag chooses the default.
                        // For example, ConfigDB true gives "ConfConnectionString" and false gives
                        // "DataConnectionString".
                        if (Util.IsBlank(dr["ConnStringID"]))
                        {
                            if (vObjectSettings._Configuration)
                            {
                                vObjectSettings._ConnStringId = "ConfConnectionString";
                            }
                            else
                            {
                                vObjectSettings._ConnStringId = "DataConnectionString";
                            }
                            
                        }
                        else
                        {
                            vObjectSettings._ConnStringId = dr["ConnStringID"].ToString();
                        }
                        
                        // The return value is ignored, so a name the collection rejects keeps
                        // whatever entry was already stored under it.
                        this._Collection.Add(vObjectSettings);
                    }
                    // Each additional-table row is attached to its owning object by ObjectName,
                    // untrimmed. The owner must already be cached, either from this result set or
                    // from an earlier load, or the lookup fails and the load aborts.
                    foreach (DataRow drMap in dsResult.Tables["Additional"].Rows)
                    {
                        ObjectAditionalTableSettings vAdditionalTable = new ObjectAditionalTableSettings();
                        vAdditionalTable._Parent = drMap["ObjectName"].ToString().Trim();
                        if (drMap.Table.Columns.Contains("Schema")) { 
                            vAdditionalTable._Schema = drMap["Schema"].ToString().Trim();
                        }
                        vAdditionalTable._TableName = drMap["TableName"].ToString().Trim();
                        vAdditionalTable._KeyMap = drMap["KeyMap"].ToString().Trim();
                        vAdditionalTable._Description = drMap["Descrip"].ToString();
                        vAdditionalTable._InsertType = (ObjectSettings.eUpdateType)drMap["InsertType"].ToString();
                        vAdditionalTable._UpdateType= (ObjectSettings.eUpdateType)drMap["UpdateType"].ToString();
                        vAdditionalTable._DeleteType= (ObjectSettings.eUpdateType)drMap["DeleteType"].ToString();
                        vAdditionalTable._InsertProcessName = drMap["InsertProcessName"].ToString();
                        vAdditionalTable._UpdateProcessName = drMap["UpdateProcessName"].ToString();
                        vAdditionalTable._DeleteProcessName = drMap["DeleteProcessName"].ToString();
                        // Unlike object rows, a blank id gets no fallback here and the field keeps
                        // its default.
                        if (!Util.IsBlank(drMap["ConnStringId"]))
                        {
                            vAdditionalTable._ConnStringId = drMap["ConnStringId"].ToString();
                        }
                        this._Collection[drMap["ObjectName"].ToString()]._AdditionalTables.Add(vAdditionalTable);
                    }

                    // Relation rows are attached the same way, so the owning object must already
                    // be in the cache.
                    foreach (DataRow drMap in dsResult.Tables["WebAPI_Relations"].Rows)
                    {
                        ObjectWebAPIRelationsSettings vWebAPIRelation = new ObjectWebAPIRelationsSettings();
                        vWebAPIRelation._ObjectName = drMap["ObjectName"].ToString();
                        vWebAPIRelation._ChildObject = drMap["ChildObject"].ToString();
                        vWebAPIRelation._CanInsert = Util.ConvertToBoolean(drMap["CanInsert"]);
                        this._Collection[drMap["ObjectName"].ToString()]._WebAPI_Relations.Add(vWebAPIRelation);
                    }
                }
                else
                {
                    throw new System.Data.DataException("Check For user permissions or Connection settings.", _datamanager.LastException);
                }

                //Add parent name.
                ObjectSettings vCurrent = null;
                // This pass walks every cached collection, not only the ones just loaded, and sets
                // _ParentName on each collection's default child. Objects(name) throws when that
                // child is not cached, for example when it was excluded as inactive, and vCurrent
                // names the failing collection in the error.
                try
                {
                    foreach (ObjectSettings vOS in Collections().Values)
                    {
                        vCurrent = vOS;
                        this.Objects(vOS.DefaultChild)._ParentName = vOS.ObjectName;
                    }
                }
                catch (System.Exception ex)
                {
                    throw new LocalizedException(ex,"Error getting parent name for {0}. Child might not be active",new[] {vCurrent?.DefaultChild });
                }


                // The count covers plain objects across the whole cache. A single-name load passes
                // if other objects are cached, but a full load that returns only collections
                // fails.
                if (this.Objects().Count() <= 0)
                {
                    throw new LocalizedException("No objects have been defined in settings DB.", LocalizedException.SeverityTypes.Error);
                }
                 
            }
            catch (System.Exception ex)
            {
                // Every failure above, including the specific LocalizedExceptions, is wrapped once
                // more under this generic message, with the original kept as the inner exception.
                throw new LocalizedException(ex, "Error in _loadObjectDefinition Check that your Settings Database Is the latest version", LocalizedException.SeverityTypes.Error);
            }
            finally
            {
                dsResult.Dispose();
                _datamanager.Close();
                
                
            }
        }
        
        /// <summary>
        /// Splits a comma-separated list, trims each item and appends it to aProperty. For example,
        /// " a, all ,b" adds "a", "all" and "b", and "a,,b" also adds an empty string. A blank
        /// string adds nothing.
        /// </summary>
        private void _ExcludeStatusValues(ArrayList aProperty, string ValuesString)
        {
            try
            {
                if (!Util.IsBlank(ValuesString))
                {
                    var vValues = ValuesString.Split(',');
                    for (int i = 0; i <= vValues.GetUpperBound(0); i++)
                    {
                        if (vValues[i].Trim() == "all")
                        {
                            aProperty.Add(vValues[i].Trim());
                        }
                        else
                        {
                            aProperty.Add(vValues[i].Trim());
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                throw new LocalizedException(ex, "Error processing exclude values.", LocalizedException.SeverityTypes.Error);
            }
        }

        /// <summary>
        /// Builds a new collection on each call, so adding or removing entries in the result does
        /// not change _Collection.
        /// </summary>
        private ObjectSettingsCollection _filterObjectList(bool IsCollection)
        {
            ObjectSettingsCollection vCollections = new ObjectSettingsCollection();
            try
            {
                foreach (ObjectSettings vOs in _Collection.Values)
                {
                    if (vOs.IsCollection == IsCollection)
                    {
                        vCollections.Add(vOs);
                    }
                }
                
            }
            catch (System.Exception ex)
            {
                throw new LocalizedException(ex, "Error filtering list.", LocalizedException.SeverityTypes.Error);
            }
            
            return vCollections;
        }

        /// <summary>
        /// Root entries are collections that both show in the default menu and can be viewed. Plain
        /// objects are never included.
        /// </summary>
        public virtual ObjectSettingsCollection RootObjects()
        {
            ObjectSettingsCollection vAllCollections;
            ObjectSettingsCollection vRootObjects = new ObjectSettingsCollection();
            try
            {
                vAllCollections = this._filterObjectList(true);
                foreach (ObjectSettings vOs in vAllCollections.Values)
                {
                    if ((vOs.ShowInDefaultMenu) && (vOs.CanView))
                    {
                        vRootObjects.Add(vOs);
                    }
                }
            }
            catch (System.Exception ex)
            {

                throw new LocalizedException(ex, "Error Obtaining Root Objects.", LocalizedException.SeverityTypes.Error);
            }

            return vRootObjects;
        }

        /// <summary>
        /// This is the live cache itself, so changes made through it affect every later lookup.
        /// </summary>
        public virtual ObjectSettingsCollection AllObjects()
        { 
            return this._Collection;
        }

        public virtual ObjectSettingsCollection Collections()
        {
            return this._filterObjectList(true);
        }

        /// <summary>
        /// There is no IsCollection check, so any cached entry, plain or collection, is returned by
        /// name.
        /// </summary>
        public virtual ObjectSettings Collections(string Name)
        {
            return this._Collection[Name];
        }

        public ObjectSettingsCollection Objects()
        {
            return this._filterObjectList(false);
        }

        /// <summary>
        /// Unlike the indexer and Collections(name), this checks for the name first and throws a
        /// plain Exception naming the missing object. The parent-linking pass in
        /// _loadObjectDefinition depends on that failure.
        /// </summary>
        public ObjectSettings Objects(string Name)
        {
            if (!_Collection.Contains(Name)) {
                throw new System.Exception("Can't find object with name " + Name);
            }
            return this._Collection[Name];
        }

        public ObjectSettings this[string Name]
        {
            get
            {
                return this._Collection[Name];
            }
        }

        /// <summary>
        /// Maps a .NET type to one of four labels. For example, typeof(long) gives "Integer" and
        /// typeof(float) gives "Decimal". Guid, Char and a null type, whose type code is Empty,
        /// fall to "String".
        /// </summary>
        private string _TypeToStr(System.Type aType)
        {
            try
            {
                switch (System.Type.GetTypeCode(aType))
                {
                    case System.TypeCode.Boolean:
                        return "Boolean";
                    case System.TypeCode.SByte:
                    case System.TypeCode.Byte:
                    case System.TypeCode.Int16:
                    case System.TypeCode.UInt16:
                    case System.TypeCode.Int32:
                    case System.TypeCode.UInt32:
                    case System.TypeCode.Int64:
                    case System.TypeCode.UInt64:
                        return "Integer";
                    case System.TypeCode.DateTime:
                        return "DateTime";
                    case System.TypeCode.Single:
                    case System.TypeCode.Double:
                    case System.TypeCode.Decimal:
                        return "Decimal";
                    default:
                        return "String";
                }
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Looks up the OneToOne flag for a parent and a child name, where the child is matched
        /// through the objects that use it as DefaultChild.
        /// </summary>
        private bool _OneToOneRelation(OBRIVIA.Data.DataManager DM, string ParentName, string ObjectName)
        {
            try
            {
                string sql = "Select OneToOne From Object_Relations Where ParentName='{0}' And ObjectName In (Select ObjectName From Objects Where DefaultChild='{1}')";
                // Single quotes in both names are doubled before they are formatted into the SQL
                // text.
                using (System.Data.Common.DbDataReader vDataReader = DM.DataReader(string.Format(sql, ParentName?.Replace("'", "''"), ObjectName?.Replace("'", "''")), null))
                {
                    if (vDataReader.Read())
                    {
                        // Only the first column of the first row is used. When no row is read,
                        // control leaves the using block and reaches the throw after the try.
                        bool Result = Util.ConvertToBoolean(vDataReader[0]);
                        vDataReader.Close();
                        return Result;

                    }
                }
            }
            catch (System.Exception ex)
            {
                throw new LocalizedException(ex, "Error in _OneToOneRelation.", LocalizedException.SeverityTypes.Error);
            }
            // Reached only when the query returns no rows, so a missing relation is an error
            // rather than a false result.
            throw new LocalizedException("Error in _OneToOneRelation. Could not find relation between {0} and {1}",new[] {ParentName,ObjectName}); 
        }
    }


 
    /// <summary>
    /// A flat property bag of object configuration. The nullable annotations mark which strings may
    /// be null, while DefaultChild and ObjectName are declared non-nullable.
    /// </summary>
    [Serializable]
    public class ObjBasicConfig
    {
        public bool Active {get;set;}
        public bool AdditionalOn {get; set;}
        public string? AfterDelete { get; set; }
        public string? AfterInsert { get; set; }
        public string? AfterUpdate { get; set; }
        public int Auditable {get; set; }
        public int AuditableErrors { get; set; }
        public string? BeforeDelete { get; set; }
        public string? BeforeInsert { get; set; }
        public string? BeforeUpdate { get; set; }
        public bool CanClone {get; set;}
        public bool CanDelete {get; set;}
        public bool CanInsert {get; set;}
        public bool CanPrint {get; set;}
        public bool CanUpdate {get; set;}
        public bool CanView {get; set;}
        public bool Configuration { get; set; }
        public string? ConnStringId { get; set; }
        public string DefaultChild {get; set;}
        public int DefaultPageSize { get; set; }
        public bool DefaultTransactionOn { get; set; }
        public string? DeleteFlowText {get; set;}
        public string? DeleteProcessName { get; set; }
        public ObjectSettings.eUpdateType DeleteType { get; set; }
        public string? Description {get; set;}
        public string? HelpId {get; set;}
        public string? IconClass {get; set;}
        public string? IconName {get; set;}
        public bool IgnoreDBRequired { get; set; }
        public bool ConfirmOkText { get; set; }
        public string? ImagePath { get; set; }
        public string? InsertFlowText { get; set; }
        public string? InsertProcessName { get; set; }
        public ObjectSettings.eUpdateType InsertType { get; set; }
        public bool IsCollection {get; set;}
        public string? LoadProcessName { get; set; }
        public string? NavigateNodeId {get; set;}
        public string ObjectName {get; set;}
        public string? OrderBy {get; set;}
        public string? OverrideObjectName { get; set; }
        public string? OverrideObjectWhere { get; set; }
        public string? ParentName { get; set; }
        public string? ParsedDescription { get; set; }
        public string? SQL { get; set; }
        public bool ShowInDefaultMenu { get; set; }
        public string? TableName { get; set; }
        public string? Schema { get; set; }
        public string? UniqueIdentifier { get; set; }
        public bool FriendlyURL { get; set; }
        public string? DeleteConfirm { get; set; }
        public string? UpdateFlowText {get; set;}
        public ObjectSettings.eUpdateType UpdateType { get; set; }
        public string? UpdateProcessName { get; set; }
        public System.Collections.ArrayList? KeyFields { get; set; }
        public bool WebAPICanView {get; set;}
        public bool WebAPICanViewCollection {get; set;}
        public bool WebAPICanInsert {get; set;}
        public bool WebAPICanEdit {get; set;}
        public bool WebAPICanDelete {get; set;}
        public bool WebAPICanPrint {get; set;}
    }


    /// <summary>
    /// Describes one data view of an object through public fields. Properties holds the view's
    /// columns as ViewProperty entries.
    /// </summary>
    [Serializable]
    public class ObjectDataViewSettings : System.MarshalByRefObject
    {
        #region Public Fields
        public string Name;
        public int Order;
        public string Description;
        public string ConnStringId;
        public int DbSource;
        public bool NoFilter;
        public bool ShowAsGrid;
        public string[] PrimaryKeys;
        public bool Inactive;
        public bool IsDefault;
        public string? SQL;
        public string? OrderBy;
        public bool WebApiCanView;
        public ViewPropertyCollection Properties;
        
        #endregion

    }

    /// <summary>
    /// Views are keyed by Name, and exceptions become false in the same way as in
    /// ObjectSettingsCollection.
    /// </summary>
    [Serializable]
    public class ObjectDataViewCollection : OBRIVIA.Utilities.General.ClassCollection<ObjectDataViewSettings>
    {
       
        public bool Add(ObjectDataViewSettings ObjectDataview)
        {
            try
            {
                this.Add(ObjectDataview.Name, ObjectDataview);
                return true;
            }
            catch (System.Exception ex)
            {
                return false;
            }
        }

        public bool Remove(ObjectDataViewSettings ObjectDataview)
        {
            try
            {
                // The string argument binds to the base Remove by key, not back to this overload.
                this.Remove(ObjectDataview.Name);
                return true;
            }
            catch (System.Exception ex)
            {
                return false;
            }
        }

        public bool Contains(string ViewName)
        {
            try
            {
                return Keys.Contains(ViewName);
            }
            catch (System.Exception ex)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// One column of a data view, linking an object property name to the name and label the view
    /// uses, with Order for its position.
    /// </summary>
    [Serializable]
    public class ViewProperty{
    
        #region Public Fields
        public string ObjectPropertyName;
        public string PropertyName;
        public string Label;
        public string ObjectPath;
        public int Order;
        
        #endregion

    }

    /// <summary>
    /// Adds nothing to the base collection; its keys depend entirely on how callers add entries.
    /// </summary>
    [Serializable]
    public class ViewPropertyCollection : OBRIVIA.Utilities.General.ClassCollection<ViewProperty>
    {
     
    }

}
