/*
 * Holds one configured object's settings: source table, schema, filter and order clauses,
 * permission and web-API flags, update strategies and hook names. It also holds collections loaded
 * on first use, from a configuration database through stored procedures and from table schema
 * through DataManager. Each lazy getter locks its own object, checks a loaded flag or emptiness,
 * and calls a private loader that clears and refills the backing field. Properties are built from
 * Fields, then overlaid with stored definitions. SQL and FieldsString build column lists from
 * Fields, cached per table. Custom serialization writes scalars and only non-empty collections, so
 * loaded data and flags survive a round trip.
 */
using static OBRIVIA.Backend.Models.ui.ListControllerModel;
using OBRIVIA.Data;
using OBRIVIA.Caching;
using OBRIVIA.Exceptions;
using OBRIVIA.priveNix;
using OBRIVIA.Localization;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Runtime.Serialization;
using System.Reflection;
using System.Text.RegularExpressions;

namespace OBRIVIA.Objects.Settings
{
    /// <summary>
    /// [Serializable] together with ISerializable makes the formatter call GetObjectData and the
    /// protected (SerializationInfo, StreamingContext) constructor instead of copying fields
    /// itself. Any field that has to survive serialization therefore needs an AddValue in
    /// GetObjectData and a matching read in that constructor under the same entry name.
    /// </summary>
    [Serializable]
    public class ObjectSettings : ISerializable, IObjectSettings
    {
        internal string _ObjectName;
        internal bool _IsCollection;
        internal string _DefaultChild;
        internal string _TableName;
        internal string _Schema;
        internal string _Where;
        internal bool _Configuration;
        internal string _Order;
        internal string _Description;
        internal string _IconName;
        internal string _IconCssClass;
        internal string _ImagePath;
        internal string _UniqueIdentifier;
        internal bool _showDefaultMenu;
        internal int _DefaultPageSize;
        internal string _ParsedDescription;
        /// <summary>
        /// _CanInsert, _CanUpdate, _CanDelete, _CanView and _CanPrint start as true, so an instance
        /// made with the public constructor permits every action until code in the assembly clears
        /// a flag. The deserializing constructor replaces all five with the stored values.
        /// </summary>
        internal bool _CanInsert = true;
        internal bool _CanUpdate = true;
        internal bool _CanDelete = true;
        internal bool _CanView = true;
        internal bool _CanPrint = true;
        internal int _Auditable;
        internal int _AuditableErrors;
        internal bool _Active;
        internal bool _DefaultTransactionOn;
        internal bool _WebAPICanView;
        internal bool _WebAPICanViewCollection;
        internal bool _WebAPICanInsert;
        internal bool _WebAPICanEdit;
        internal bool _WebAPICanDelete;
        internal bool _WebAPICanPrint;
        /// <summary>
        /// Update strategy per operation, held as eUpdateType instances that compare by key through
        /// ==. They stay null on an instance from the public constructor and are restored through
        /// eUpdateType's own serialization constructor.
        /// </summary>
        internal eUpdateType _InsertType;
        internal eUpdateType _UpdateType;
        internal eUpdateType _DeleteType;
        internal string _InsertProcessName;
        internal string _UpdateProcessName;
        internal string _DeleteProcessName;
        internal string _BeforeInsert;
        internal string _AfterInsert;
        internal string _BeforeUpdate;
        internal string _AfterUpdate;
        internal string _BeforeDelete;
        internal string _AfterDelete;
        internal string _LoadProcessName;
        internal string _InsertFlowText;
        internal string _UpdateFlowText;
        internal string _DeleteFlowText;
        internal string _HelpId;
        internal string _OverrideObjectName;
        internal string _OverrideObjectWhere;
        internal string _NavigateNodeId;
        internal bool _Clonable;
        internal bool _Offline;
        /// <summary>
        /// Cache of column lists keyed by table name, each value the comma-separated quoted column
        /// string built by _BuildColumnString. FieldsString reads and fills it under
        /// FieldStringLock, and ReloadFields clears it together with _Fields so stale column lists
        /// are rebuilt.
        /// </summary>
        internal OBRIVIA.Utilities.General.BaseCollection _FieldString = new OBRIVIA.Utilities.General.BaseCollection();
        /// <summary>
        /// Pipe-separated column names, for example "OrderId|Line". When it is not blank it
        /// replaces the schema's key flags in _LoadFields and _LoadAdditionalFields, and Keys
        /// returns ViewKeys built from it instead of the key fields found in the schema.
        /// </summary>
        internal string _ViewKeys;
        internal bool _IgnoreDBRequired;
        internal bool _ConfirmOkText;
        internal string _ParentName;
        internal string _ConnStringId;
        /// <summary>
        /// Field collection whose emptiness doubles as its loaded marker: the Fields getter calls
        /// _LoadFields whenever it holds zero entries. ReloadFields empties it and fills it again,
        /// and a deserialized instance without a "Fields" entry keeps this empty value and loads on
        /// first access.
        /// </summary>
        private FieldSettingsCollection _Fields = new FieldSettingsCollection();
        internal bool _AdditionalOn;
        /// <summary>
        /// Extra tables whose entries supply the table name, schema and connection id that
        /// _LoadAdditionalFields uses to merge their columns into _Fields after the main table's
        /// columns.
        /// </summary>
        internal ObjectAdditionalTablesCollection _AdditionalTables = new ObjectAdditionalTablesCollection();
        internal ObjectWebAPIRelationsSettingsCollection _WebAPI_Relations = new ObjectWebAPIRelationsSettingsCollection();
        /// <summary>
        /// Each *Loaded flag marks its paired collection as filled. For properties, search
        /// settings, related objects and related-by, the getter sets the flag after the loader
        /// returns. Data views, processes and reports set it inside the loader after a successful
        /// query. In both cases an exception leaves the flag false, so the next access tries again.
        /// </summary>
        internal bool _DataViewsLoaded;
        internal ObjectDataViewCollection _DataViewList = new ObjectDataViewCollection();
        internal bool _RelatedObjectsLoaded;
        internal ObjectRelationsSettingsCollection _RelatedObjects = new ObjectRelationsSettingsCollection();
        internal bool _RelatedByLoaded;
        /// <summary>
        /// Filled with AddParent rather than Add, and holds the relations in which this object is
        /// named as the child, as queried by _loadRelatedBy.
        /// </summary>
        internal ObjectRelationsSettingsCollection _RelatedBy = new ObjectRelationsSettingsCollection();
        internal bool _PropertiesLoaded;
        internal bool _SearchSettingsLoaded;
        internal bool _ProcessesLoaded;
        internal bool _ReportsLoaded;
        internal bool _FriendlyURL;
        internal string _DeleteConfirm;

        internal string _AIDescription;

        private ObjectPropertyCollection _Properties = new ObjectPropertyCollection();
        private SearchSettingsCollection _SearchSettings = new SearchSettingsCollection();
        internal ObjectProcessCollection _Processes = new ObjectProcessCollection();
        internal ObjectReportCollection _Reports = new ObjectReportCollection();
        /// <summary>
        /// Templates cached per language code; each value is a TemplatesCollection stored as
        /// object, so the Templates getter casts it back when reading.
        /// </summary>
        internal Dictionary<string, object> _LoadedTemplates = new Dictionary<string, object>();

        /// <summary>
        /// One lock per lazily loaded collection, so loading one collection does not wait on
        /// another. Some loaders nest them: the search-settings load reads Properties while holding
        /// SearchSettingsLock, and the property load reads Fields under PropertiesLock. Keep that
        /// order, search settings then properties then fields, when adding code that takes more
        /// than one.
        /// </summary>
        private object PropertiesLock = new object();
        private object SearchSettingsLock = new object();
        private object DataViewsLock = new object();
        private object TemplatesLock = new object();
        private object RelatedObjectsLock = new object();
        private object RelatedByLock = new object();
        private object FieldsLock = new object();
        private object ProcessCollectionLock = new object();
        private object ReportCollectionLock = new object();
        private object FieldStringLock = new object();

        /// <summary>
        /// Copies, by reflection, each public property of a new ObjBasicConfig from the property
        /// with the same name on this instance. Every ObjBasicConfig property needs a readable,
        /// type-compatible property of the same name here; otherwise GetProperty returns null or
        /// SetValue rejects the value, and the error is rewrapped as a fatal LocalizedException. A
        /// lazy getter matched this way, such as Schema, runs its load when read.
        /// </summary>
        public ObjBasicConfig getObjBasicConfig()
        {
            try
            {
                ObjBasicConfig objConfigBasic = new ObjBasicConfig();
                foreach (PropertyInfo p in objConfigBasic.GetType().GetProperties())
                {
                    p.SetValue(objConfigBasic ,this.GetType().GetProperty(p.Name).GetValue(this));
                    
                }
                return objConfigBasic;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error in Basic property Settings", LocalizedException.SeverityTypes.Fatal);
            }
        }
        /// <summary>
        /// Class-based string enumeration: each value is just a lower-cased key, with static
        /// instances for the known strategies. Equality and conversions go through the key, so an
        /// instance built from configuration text matches the static instance with the same key.
        /// Serialization writes and reads only that key.
        /// </summary>
        [Serializable]
        public class eUpdateType : ISerializable
        {
            public eUpdateType() { }
            /// <summary>
            /// Lower-cases the key, so a cast from "Stored", "STORED" or "stored" all produce the
            /// key "stored". A null string throws at ToLower, so casting a null string fails.
            /// </summary>
            private eUpdateType(string key)
            {
                pKey = key.ToLower();
            }

            /// <summary>
            /// The static instances carry the keys "nothing", "standard", "stored", "dll",
            /// "csembedded", "erpstored" and "jsonstored". Configuration text must use these keys,
            /// in any case, to match one of them with ==.
            /// </summary>
            public static readonly eUpdateType DoNothing = new eUpdateType("nothing");
            public static readonly eUpdateType Standard = new eUpdateType("standard");
            public static readonly eUpdateType StoredProcedure = new eUpdateType("stored");
            public static readonly eUpdateType DllProcess = new eUpdateType("dll");
            public static readonly eUpdateType CSEmbedded = new eUpdateType("csembedded");
            public static readonly eUpdateType ERPStoredProcedure = new eUpdateType("erpstored");
            public static readonly eUpdateType JSONStoredProcedure = new eUpdateType("jsonstored");

            private string pKey;
            public override string ToString() => pKey;
            /// <summary>
            /// Equality compares the lower-cased keys, so a value cast from a string matches the
            /// static instance with the same key. A null reference equals only another null.
            /// </summary>
            public static bool operator ==(eUpdateType a, eUpdateType b) => ReferenceEquals(a, null) || ReferenceEquals(b, null) ? ReferenceEquals(a, b) : string.Equals(a.ToString(), b.ToString());
            public static bool operator !=(eUpdateType a, eUpdateType b) => !(a == b);
            /// <summary>
            /// Gives the key itself, so an eUpdateType can be written wherever a string is
            /// expected, for example when storing it back into configuration text.
            /// </summary>
            public static implicit operator string(eUpdateType u) => u.ToString();
            /// <summary>
            /// Casting a string builds a fresh instance rather than returning a static one. It
            /// still matches through ==, because only keys are compared: (eUpdateType)"DLL" ==
            /// DllProcess is true, since both keys are "dll".
            /// </summary>
            public static explicit operator eUpdateType(string s) => new eUpdateType(s);

            /// <summary>
            /// Restores the key exactly as written. Keys that came from the private constructor
            /// were lower-cased already, so a deserialized value still compares equal to the
            /// matching static instance.
            /// </summary>
            protected eUpdateType(SerializationInfo info, StreamingContext context)
            {
                pKey = info.GetString("key");
            }

            void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("key", pKey);
            }
        }

        private enum eObjectType
        {
            Entity = 0,
            Collection = 1
        }

        public enum eReloadType
        {
            ObjectComplete = 0,
            Properties = 1,
            Processes = 2,
            Views = 3,
            Reports = 4,
            RelatedObjects = 5,
            Filters_deprecated = 6,
            Templates = 7,
            Filters = 8
        }

        /// <summary>
        /// The reader has to match GetObjectData. Collections are only written when they are not
        /// empty, and a missing one keeps its empty initial value.
        /// AIDescription is written but not read back.
        /// </summary>
        protected ObjectSettings(SerializationInfo info, StreamingContext context)
        {
            // Each GetString, GetBoolean and GetInt32 here throws a SerializationException when
            // its entry name is missing. A scalar added to GetObjectData must therefore also be
            // read here under the same name, and data written before it existed can no longer be
            // read. Only the collections go through _GetOptionalValue.
            _ObjectName = info.GetString("ObjectName");
            _IsCollection = info.GetBoolean("IsCollection");
            _DefaultChild = info.GetString("DefaultChild");
            _TableName = info.GetString("TableName");
            _Schema = info.GetString("Schema");
            _Where = info.GetString("Where");
            _Configuration = info.GetBoolean("Configuration");
            _Order = info.GetString("Order");
            _Description = info.GetString("Description");
            _IconName = info.GetString("IconName");
            _IconCssClass = info.GetString("IconCssClass");
            _ImagePath = info.GetString("ImagePath");
            _UniqueIdentifier = info.GetString("UniqueIdentifier");
            _showDefaultMenu = info.GetBoolean("ShowDefaultMenu");
            _DefaultPageSize = info.GetInt32("DefaultPageSize");
            _ParsedDescription = info.GetString("ParsedDescription");
            _Auditable = info.GetInt32("Auditable");
            _AuditableErrors = info.GetInt32("AuditableErrors");
            _Active = info.GetBoolean("Active");
            _DefaultTransactionOn = info.GetBoolean("DefaultTransactionOn");
            _CanInsert = info.GetBoolean("CanInsert");
            _CanUpdate = info.GetBoolean("CanUpdate");
            _CanDelete = info.GetBoolean("CanDelete");
            _CanView = info.GetBoolean("CanView");
            _WebAPICanView = info.GetBoolean("WebAPICanView");
            _WebAPICanViewCollection = info.GetBoolean("WebAPICanViewCollection");
            _WebAPICanInsert = info.GetBoolean("WebAPICanInsert");
            _WebAPICanEdit = info.GetBoolean("WebAPICanEdit");
            _WebAPICanDelete = info.GetBoolean("WebAPICanDelete");
            _WebAPICanPrint = info.GetBoolean("WebAPICanPrint");
            _CanPrint = info.GetBoolean("CanPrint");
            // Each eUpdateType entry is rebuilt through eUpdateType's own serialization
            // constructor, which restores only its key; a field that was null when written comes
            // back null.
            _InsertType = (eUpdateType)info.GetValue("InsertType", typeof(eUpdateType));
            _UpdateType = (eUpdateType)info.GetValue("UpdateType", typeof(eUpdateType));
            _DeleteType = (eUpdateType)info.GetValue("DeleteType", typeof(eUpdateType));
            _InsertProcessName = info.GetString("InsertProcessName");
            _UpdateProcessName = info.GetString("UpdateProcessName");
            _DeleteProcessName = info.GetString("DeleteProcessName");
            _BeforeInsert = info.GetString("BeforeInsert");
            _AfterInsert = info.GetString("AfterInsert");
            _BeforeUpdate = info.GetString("BeforeUpdate");
            _AfterUpdate = info.GetString("AfterUpdate");
            _BeforeDelete = info.GetString("BeforeDelete");
            _AfterDelete = info.GetString("AfterDelete");
            _LoadProcessName = info.GetString("LoadProcessName");
            _InsertFlowText = info.GetString("InsertFlowText");
            _UpdateFlowText = info.GetString("UpdateFlowText");
            _DeleteFlowText = info.GetString("DeleteFlowText");
            _HelpId = info.GetString("HelpId");
            _OverrideObjectName = info.GetString("OverrideObjectName");
            _OverrideObjectWhere = info.GetString("OverrideObjectWhere");
            _NavigateNodeId = info.GetString("NavigateNodeId");
            _Clonable = info.GetBoolean("Clonable");
            _ViewKeys = info.GetString("ViewKeys");
            _IgnoreDBRequired = info.GetBoolean("IgnoreDBRequired");
            _ConfirmOkText = info.GetBoolean("ConfirmOkText");
            _ParentName = info.GetString("ParentName");
            // FieldString is always written, even when empty, so it is read directly. The cached
            // column strings built before serialization are restored, and FieldsString will not
            // rebuild them.
            _FieldString = (OBRIVIA.Utilities.General.BaseCollection)info.GetValue("FieldString", typeof(OBRIVIA.Utilities.General.BaseCollection));
            // Collection entries are optional because GetObjectData skips empty ones. When an
            // entry is absent, the field keeps the empty collection created by its initializer,
            // which is passed in as the fallback.
            _Fields = (FieldSettingsCollection)_GetOptionalValue(info, "Fields", typeof(FieldSettingsCollection), _Fields);
            _ConnStringId = info.GetString("ConnStringId");
            _AdditionalOn = info.GetBoolean("AdditionalOn");
            _AdditionalTables = (ObjectAdditionalTablesCollection)_GetOptionalValue(info, "AdditionalTables", typeof(ObjectAdditionalTablesCollection), _AdditionalTables);
            _WebAPI_Relations = (ObjectWebAPIRelationsSettingsCollection)_GetOptionalValue(info, "WebAPI_Relations", typeof(ObjectWebAPIRelationsSettingsCollection), _WebAPI_Relations);
            // Each loaded flag is restored next to its collection, so a deserialized instance
            // whose flag is true serves the restored data without querying again. When a loaded
            // collection was empty, it was not written, and the fallback reproduces that same
            // empty state.
            _DataViewsLoaded = info.GetBoolean("DataViewsLoaded");
            _DataViewList = (ObjectDataViewCollection)_GetOptionalValue(info, "DataViewList", typeof(ObjectDataViewCollection), _DataViewList);
            _RelatedObjectsLoaded = info.GetBoolean("RelatedObjectsLoaded");
            _RelatedObjects = (ObjectRelationsSettingsCollection)_GetOptionalValue(info, "RelatedObjects", typeof(ObjectRelationsSettingsCollection), _RelatedObjects);
            _RelatedByLoaded = info.GetBoolean("RelatedByLoaded");
            _RelatedBy = (ObjectRelationsSettingsCollection)_GetOptionalValue(info, "RelatedBy", typeof(ObjectRelationsSettingsCollection), _RelatedBy);
            _PropertiesLoaded = info.GetBoolean("PropertiesLoaded");
            _SearchSettingsLoaded = info.GetBoolean("SearchSettingsLoaded");
            _Properties = (ObjectPropertyCollection)_GetOptionalValue(info, "Properties", typeof(ObjectPropertyCollection), _Properties);
            _SearchSettings = (SearchSettingsCollection)_GetOptionalValue(info, "SearchSettings", typeof(SearchSettingsCollection), _SearchSettings);
            _ProcessesLoaded = info.GetBoolean("ProcessesLoaded");
            _Processes = (ObjectProcessCollection)_GetOptionalValue(info, "Processes", typeof(ObjectProcessCollection), _Processes);
            _ReportsLoaded = info.GetBoolean("ReportsLoaded");
            _Reports = (ObjectReportCollection)_GetOptionalValue(info, "Reports", typeof(ObjectReportCollection), _Reports);
            _LoadedTemplates = (Dictionary<string, object>)_GetOptionalValue(info, "LoadedTemplates", typeof(Dictionary<string, object>), _LoadedTemplates);
            _FriendlyURL = info.GetBoolean("FriendlyURL");
            _DeleteConfirm = info.GetString("DeleteConfirm");
        }

        /// <summary>
        /// Writes every scalar setting under a fixed name, then each lazily filled collection only
        /// when it has entries. Entries are looked up by name, so the order of AddValue calls does
        /// not matter, but each name must match the deserializing constructor. Reading the private
        /// fields rather than the lazy getters keeps serialization from starting database loads.
        /// </summary>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ObjectName", _ObjectName);
            info.AddValue("IsCollection", _IsCollection);
            info.AddValue("DefaultChild", _DefaultChild);
            info.AddValue("TableName", _TableName);
            info.AddValue("Schema", _Schema);
            info.AddValue("Where", _Where);
            info.AddValue("Configuration", _Configuration);
            info.AddValue("Order", _Order);
            info.AddValue("Description", _Description);
            info.AddValue("AIDescription", _AIDescription);
            info.AddValue("IconName", _IconName);
            info.AddValue("IconCssClass", _IconCssClass);
            info.AddValue("ImagePath", _ImagePath);
            info.AddValue("UniqueIdentifier", _UniqueIdentifier);
            info.AddValue("ShowDefaultMenu", _showDefaultMenu);
            info.AddValue("DefaultPageSize", _DefaultPageSize);
            info.AddValue("ParsedDescription", _ParsedDescription);
            info.AddValue("Auditable", _Auditable);
            info.AddValue("AuditableErrors", _AuditableErrors);
            info.AddValue("Active", _Active);
            info.AddValue("DefaultTransactionOn", _DefaultTransactionOn);
            info.AddValue("CanInsert", _CanInsert);
            info.AddValue("CanUpdate", _CanUpdate);
            info.AddValue("CanDelete", _CanDelete);
            info.AddValue("CanView", _CanView);
            info.AddValue("WebAPICanView", _WebAPICanView);
            info.AddValue("WebAPICanViewCollection", _WebAPICanViewCollection);
            info.AddValue("WebAPICanInsert", _WebAPICanInsert);
            info.AddValue("WebAPICanEdit", _WebAPICanEdit);
            info.AddValue("WebAPICanDelete", _WebAPICanDelete);
            info.AddValue("WebAPICanPrint", _WebAPICanPrint);
            info.AddValue("CanPrint", _CanPrint);
            info.AddValue("InsertType", _InsertType);
            info.AddValue("UpdateType", _UpdateType);
            info.AddValue("DeleteType", _DeleteType);
            info.AddValue("InsertProcessName", _InsertProcessName);
            info.AddValue("UpdateProcessName", _UpdateProcessName);
            info.AddValue("DeleteProcessName", _DeleteProcessName);
            info.AddValue("BeforeInsert", _BeforeInsert);
            info.AddValue("AfterInsert", _AfterInsert);
            info.AddValue("BeforeUpdate", _BeforeUpdate);
            info.AddValue("AfterUpdate", _AfterUpdate);
            info.AddValue("BeforeDelete", _BeforeDelete);
            info.AddValue("AfterDelete", _AfterDelete);
            info.AddValue("LoadProcessName", _LoadProcessName);
            info.AddValue("InsertFlowText", _InsertFlowText);
            info.AddValue("UpdateFlowText", _UpdateFlowText);
            info.AddValue("DeleteFlowText", _DeleteFlowText);
            info.AddValue("HelpId", _HelpId);
            info.AddValue("OverrideObjectName", _OverrideObjectName);
            info.AddValue("OverrideObjectWhere", _OverrideObjectWhere);
            info.AddValue("NavigateNodeId", _NavigateNodeId);
            info.AddValue("Clonable", _Clonable);
            info.AddValue("ViewKeys", _ViewKeys);
            info.AddValue("IgnoreDBRequired", _IgnoreDBRequired);
            info.AddValue("ConfirmOkText", _ConfirmOkText);
            info.AddValue("FriendlyURL", _FriendlyURL);
            info.AddValue("DeleteConfirm", _DeleteConfirm);
            info.AddValue("ParentName", _ParentName);
            info.AddValue("FieldString", _FieldString);
            // Empty collections are not written, and the constructor above keeps them empty.
            if (_Fields.Count() > 0) info.AddValue("Fields", _Fields);
            info.AddValue("ConnStringId", _ConnStringId);
            info.AddValue("AdditionalOn", _AdditionalOn);
            if (_AdditionalTables.Count() > 0) info.AddValue("AdditionalTables", _AdditionalTables);

            if (_WebAPI_Relations.Count() > 0) info.AddValue("WebAPI_Relations", _WebAPI_Relations);

            info.AddValue("DataViewsLoaded", _DataViewsLoaded);
            if (_DataViewList.Count() > 0) info.AddValue("DataViewList", _DataViewList);
            info.AddValue("RelatedObjectsLoaded", _RelatedObjectsLoaded);
            if (_RelatedObjects.Count() > 0) info.AddValue("RelatedObjects", _RelatedObjects);
            info.AddValue("RelatedByLoaded", _RelatedByLoaded);
            if (_RelatedBy.Count() > 0) info.AddValue("RelatedBy", _RelatedBy);
            info.AddValue("PropertiesLoaded", _PropertiesLoaded);
            info.AddValue("SearchSettingsLoaded", _SearchSettingsLoaded);
            if (_Properties.Count() > 0) info.AddValue("Properties", _Properties);
            if (_SearchSettings.Count() > 0) info.AddValue("SearchSettings", _SearchSettings);
            info.AddValue("ProcessesLoaded", _ProcessesLoaded);
            if (_Processes.Count() > 0) info.AddValue("Processes", _Processes);
            info.AddValue("ReportsLoaded", _ReportsLoaded);
            if (_Reports.Count() > 0) info.AddValue("Reports", _Reports);
            if (_LoadedTemplates.Count > 0) info.AddValue("LoadedTemplates", _LoadedTemplates);
        }

        /// <summary>
        /// Looks for an entry by scanning all of them, since SerializationInfo offers no contains
        /// check, and returns the stored value converted to the given type. When no entry has that
        /// name it returns the fallback unchanged. For example, an object written with no fields
        /// has no "Fields" entry, so the caller keeps its empty collection.
        /// </summary>
        private static object _GetOptionalValue(SerializationInfo info, string name, Type type, object fallback)
        {
            foreach (SerializationEntry entry in info)
            {
                if (entry.Name == name) return info.GetValue(name, type);
            }
            return fallback;
        }

        /// <summary>
        /// Leaves every string null, every loaded flag false and every collection empty, with only
        /// the permission flags true; the fields are internal and are set by code in the same
        /// assembly.
        /// </summary>
        public ObjectSettings()
        {
        }

        /// <summary>
        /// Object internal name
        /// </summary>
        public string ObjectName => _ObjectName;
        public string OverrideObjectWhere => _OverrideObjectWhere;
        public bool FriendlyURL => _FriendlyURL;
        public string DeleteConfirm => _DeleteConfirm;
        public string OverrideObjectName => _OverrideObjectName;

        /// <summary>
        /// Source table for the object
        /// </summary>
        public string TableName => _TableName;

        /// <summary>
        /// Schema of the source table 
        /// </summary>
        public string Schema
        {
            // Fills a blank schema lazily from the object's connection: a DataManager for
            // _ConnStringId supplies InnerSchema, which is stored back into _Schema. Later calls,
            // and serialization, keep that value instead of asking again.
            get
            {
                if (Util.IsBlank(_Schema))
                {
                    DataManager Connection = new DataManager(_ConnStringId);
                    _Schema = Connection.InnerSchema;
                }
                return _Schema;
            }
        }

        /// <summary>
        /// Retrieves Select SQL for the object
        /// </summary>
        public string SQL
        {
            // Builds "Select <columns> From <table>", taking the columns from FieldsString, which
            // may load Fields and quotes each name with the connection's QuoteName. Any failure,
            // including errors already wrapped by FieldsString, is rewrapped with a message naming
            // the table.
            get
            {
                try
                {
                    string sql = string.Format("Select {0} From {1}", FieldsString(), _TableName);
                    // Only an exactly empty _Where returns the bare select. Any other value, null
                    // included, goes through SQLUtilities.AddWhere, which merges the filter into
                    // the statement.
                    return _Where == "" ? sql : SQLUtilities.AddWhere(sql, _Where, true);
                }
                catch (Exception ex)
                {
                    throw new LocalizedException(ex, "Invalid Table name or field name {0}", new string[] { _TableName });
                }
            }
        }

        public bool AdditionalOn => _AdditionalOn;
        /// <summary>
        /// Determines if the object Name is a collection or an unique instance (entity)
        /// </summary>
        public bool IsCollection => _IsCollection;

        /// <summary>
        /// Orden in which we want to load the object
        /// </summary>
        public string OrderBy => _Order;

        /// <summary>
        /// Icon name for this object
        /// </summary>
        public string IconName => _IconName;

        /// <summary>
        /// Icon Css class for this object
        /// </summary>
        public string IconClass => _IconCssClass;

        /// <summary>
        /// Image path for this object
        /// </summary>
        public string ImagePath => _ImagePath;

        /// <summary>
        /// Description for object, this description is used as the
        /// label for menus and titles
        /// </summary>
        public string Description => _Description;
        public string AIDescription => _AIDescription;

        /// <summary>
        /// Where clause sentence that filters the query
        /// </summary>
        public string Where => _Where;

        /// <summary>
        /// Parsed description. This is used to display properties of the object
        /// to the description label
        /// </summary>
        public string ParsedDescription => _ParsedDescription;

        /// <summary>
        /// Unique identifier of the object
        /// </summary>
        public string UniqueIdentifier => _UniqueIdentifier;

        /// <summary>
        /// returns true if the showconfig property has been set to true
        /// THis object will not be visible to users without configure
        /// privileges
        /// </summary>
        public bool Configuration => _Configuration;

        /// <summary>
        /// returns true if the active property has been set to true
        /// This will be false for every Bag collection
        /// </summary>
        public bool Active => _Active;

        /// <summary>
        /// returns true if typical transactions on form must be saved by default
        /// </summary>
        public bool DefaultTransactionOn => _DefaultTransactionOn;

        /// <summary>
        /// Default child to be used if the collection is empty and is used to create a new entity
        /// </summary>
        public string DefaultChild => _DefaultChild;

        /// <summary>
        /// should this object be shown in the default menu
        /// </summary>
        public bool ShowInDefaultMenu => _showDefaultMenu;

        /// <summary>
        /// Should required fields be ignored?
        /// </summary>
        public bool IgnoreDBRequired => _IgnoreDBRequired;

        /// <summary>
        /// Should selected rows be confirmed to process
        /// </summary>
        public bool ConfirmOkText => _ConfirmOkText;

        /// <summary>
        /// Default Node Id to visit when this object is visited
        /// This is used to visit related content
        /// </summary>
        public string NavigateNodeId => _NavigateNodeId;

        /// <summary>
        /// Type of Auditing for this Object
        /// 0 = No Auditing
        /// 1 = When inserted
        /// 2 = When updated
        /// 3 = When deleted
        /// 4 = 1 OR 2
        /// 5 = 1 OR 3
        /// 6 = 2 OR 3
        /// 7 = ALL
        /// </summary>
        public int Auditable => _Auditable;

        /// <summary>
        /// Type of Auditing for this Object
        /// 0 = No Auditing
        /// 1 = When inserted
        /// 2 = When updated
        /// 3 = When deleted
        /// 4 = 1 OR 2
        /// 5 = 1 OR 3
        /// 6 = 2 OR 3
        /// 7 = ALL
        /// </summary>
        public int AuditableErrors => _AuditableErrors;

        /// <summary>
        /// URL for the help button
        /// </summary>
        public string HelpId => _HelpId;

        public int DefaultPageSize => _DefaultPageSize;

        /// <summary>
        /// InsertType, DeleteType and UpdateType expose the eUpdateType strategies with setters, so
        /// code outside this class can change an operation's strategy after loading. Compare them
        /// with == against the static instances.
        /// </summary>
        public eUpdateType InsertType
        {
            get { return _InsertType; }
            set { _InsertType = value; }
        }

        public eUpdateType DeleteType
        {
            get { return _DeleteType; }
            set { _DeleteType = value; }
        }

        public eUpdateType UpdateType
        {
            get { return _UpdateType; }
            set { _UpdateType = value; }
        }

        public string InsertProcessName
        {
            get { return _InsertProcessName; }
            set { _InsertProcessName = value; }
        }

        public string DeleteProcessName
        {
            get { return _DeleteProcessName; }
            set { _DeleteProcessName = value; }
        }

        public string UpdateProcessName
        {
            get { return _UpdateProcessName; }
            set { _UpdateProcessName = value; }
        }

        /// <summary>
        /// The Before/After hook names are plain strings with public setters. This class only
        /// stores and serializes them.
        /// </summary>
        public string BeforeInsert
        {
            get { return _BeforeInsert; }
            set { _BeforeInsert = value; }
        }

        public string AfterInsert
        {
            get { return _AfterInsert; }
            set { _AfterInsert = value; }
        }

        public string BeforeUpdate
        {
            get { return _BeforeUpdate; }
            set { _BeforeUpdate = value; }
        }

        public string AfterUpdate
        {
            get { return _AfterUpdate; }
            set { _AfterUpdate = value; }
        }

        public string BeforeDelete
        {
            get { return _BeforeDelete; }
            set { _BeforeDelete = value; }
        }

        public string AfterDelete
        {
            get { return _AfterDelete; }
            set { _AfterDelete = value; }
        }

        public string LoadProcessName => _LoadProcessName;
        public string InsertFlowText => _InsertFlowText;
        public string UpdateFlowText => _UpdateFlowText;
        public string DeleteFlowText => _DeleteFlowText;

        public bool CanDelete => _CanDelete;

        public bool CanInsert => _CanInsert;

        public bool CanUpdate => _CanUpdate;

        public bool CanView => _CanView;

        public bool CanPrint => _CanPrint;

        /// <summary>
        /// Returns true if object was marked as Clonable in settings form
        /// </summary>
        public bool CanClone => _Clonable;

        public bool Offline => _Offline;

        public bool WebAPICanView => _WebAPICanView;

        public bool WebAPICanViewCollection => _WebAPICanViewCollection;

        public bool WebAPICanInsert => _WebAPICanInsert;

        public bool WebAPICanEdit => _WebAPICanEdit;

        public bool WebAPICanDelete => _WebAPICanDelete;

        public bool WebAPICanPrint => _WebAPICanPrint;

        /// <summary>
        /// Builds a fresh collection on each read. It splits _ViewKeys on '|' and looks up each
        /// name in Fields, which loads fields if none are held, adding the result under its
        /// FieldName. For "OrderId|Line" it returns two entries in that order. A blank _ViewKeys
        /// gives an empty collection.
        /// </summary>
        public FieldSettingsCollection ViewKeys
        {
            get
            {
                FieldSettingsCollection keysCollection = new FieldSettingsCollection();
                if (!Util.IsBlank(_ViewKeys))
                {
                    string[] arKeys = _ViewKeys.Split('|');
                    // Declared outside the try so that, when a lookup fails, the catch can report
                    // the exact entry of _ViewKeys that Fields could not resolve.
                    int i = 0;
                    try
                    {
                        for (i = 0; i <= arKeys.GetUpperBound(0); i++)
                        {
                            keysCollection.Add(Fields[arKeys[i]].FieldName, Fields[arKeys[i]]);
                        }
                    }
                    catch (Exception)
                    {
                        throw new LocalizedException("Incorrect View key definition: {0}", new string[] { arKeys[i] });
                    }
                }
                return keysCollection;
            }
        }

        public string ParentName => _ParentName;
        public string ConnStringId => _ConnStringId;

        /// <summary>
        /// loads the collection of properties for the object
        /// First we obtain the database fields
        /// </summary>
        public ObjectPropertyCollection Properties
        {
            // Loads the property collection once under PropertiesLock. The flag is set only after
            // _LoadProperties returns, so a failed load leaves it false and the next read starts
            // again from a cleared collection. The loader reads Fields, which takes FieldsLock
            // while PropertiesLock is still held.
            get
            {
                try
                {
                    lock (PropertiesLock)
                    {
                        if (!_PropertiesLoaded)
                        {
                            _LoadProperties();
                            _PropertiesLoaded = true;
                        }
                    }

                    // Returns the shared cached instance rather than a copy, so changes made by a
                    // caller are seen by every later reader of Properties.
                    return _Properties;
                }
                catch (Exception ex)
                {
                    throw new LocalizedException(ex, "Error Loading Property Collection", LocalizedException.SeverityTypes.Fatal);
                }
            }
        }

        /// <summary>
        /// Loads the collection of filters for the object
        /// </summary>
        public SearchSettingsCollection SearchSettings()
        {
            // Loads filters once under SearchSettingsLock, then returns a translated clone
            // whenever filters exist, so translation runs on every call and is applied to a clone
            // rather than to _SearchSettings. When no filters exist, the shared empty cached
            // collection is returned as it is.
            try
            {
                lock (SearchSettingsLock)
                {
                    if (!_SearchSettingsLoaded)
                    {
                        _LoadSearchSettings();
                        _SearchSettingsLoaded = true;
                    }
                }
                // The count test keeps an object with no filters from creating a Translator and
                // cloning an empty collection on every call.
                if (_SearchSettings.Count > 0)
                {
                    return TranslateSearchsettings(_SearchSettings);
                }
                else return _SearchSettings;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error Loading Search Collection", LocalizedException.SeverityTypes.Fatal);
            }
        }

        /// <summary>
        /// Clones the collection and translates each filter's Name in the Objects area and each
        /// property's Label in the Config area. SearchProperty.OriginalLabel is set at load time
        /// and is not translated here, so the loaded text stays available next to the translated
        /// label.
        /// </summary>
        private SearchSettingsCollection TranslateSearchsettings(SearchSettingsCollection settings)
        {
            Translator projecttrans = new Localization.Translator();
            SearchSettingsCollection newSetts = settings.Clone();
            foreach (KeyValuePair<String, SearchSettings> sspair in newSetts)
            {
                sspair.Value.Name = projecttrans.Translate(sspair.Value.Name, Localization.eTranslation_Areas.Objects);
                foreach (KeyValuePair<string, SearchProperty> keyValuePair in sspair.Value.Properties)
                {
                    keyValuePair.Value.Label = projecttrans.Translate(keyValuePair.Value.Label, Localization.eTranslation_Areas.Config);
                }
            }
            return newSetts;
        }

        /// <summary>
        /// Loads the collection of properties for the object
        /// Only properties wit HasDefinitionShould be considered
        /// First we obtain the databse fields
        /// </summary>
        public ObjectPropertyCollection PropertiesWithDefinition
        {
            // Uses the same once-only load as Properties, then returns a new collection holding
            // only properties with HasDefinition set. _LoadProperties sets that flag for each
            // property that has a row in the stored definitions. Properties built only from table
            // columns, with no definition row, are left out.
            get
            {
                try
                {
                    lock (PropertiesLock)
                    {
                        if (!_PropertiesLoaded)
                        {
                            _LoadProperties();
                            _PropertiesLoaded = true;
                        }
                    }

                    ObjectPropertyCollection retCollection = new ObjectPropertyCollection();
                    foreach (ObjectProperty prop in _Properties.Values)
                    {
                        if (prop.HasDefinition)
                        {
                            retCollection.Add(prop);
                        }
                    }
                    return retCollection;
                }
                catch (Exception ex)
                {
                    throw new LocalizedException(ex, "Error Loading Property Collection", LocalizedException.SeverityTypes.Fatal);
                }
            }
        }

        /// <summary>
        /// Loads the collection of properties for the object
        /// Only properties wit HasDefinitionShould be considered
        /// First we obtain the databse fields
        /// </summary>
        public ObjectPropertyCollection PropertiesWithDefinitionAndKeys
        {
            get
            {
                try
                {
                    lock (PropertiesLock)
                    {
                        if (!_PropertiesLoaded)
                        {
                            _LoadProperties();
                            _PropertiesLoaded = true;
                        }
                    }

                    ObjectPropertyCollection retCollection = new ObjectPropertyCollection();
                    foreach (ObjectProperty prop in _Properties.Values)
                    {
                        // Also keeps key properties that have no stored definition. KeyFields is
                        // evaluated for each property, rebuilding the key name list from Keys each
                        // time, and ArrayList.Contains matches the property name against those
                        // FieldName strings exactly.
                        if (prop.HasDefinition || KeyFields.Contains(prop.Name))
                        {
                            retCollection.Add(prop);
                        }
                    }
                    return retCollection;
                }
                catch (Exception ex)
                {
                    throw new LocalizedException(ex, "Error Loading Property Collection", LocalizedException.SeverityTypes.Fatal);
                }
            }
        }

        /// <summary>
        /// determines if the comparation object is parent of this object
        /// </summary>
        /// <param name="ObjectNameCompare">
        /// Object name to be used for comparing parenthood
        /// </param>
        /// <returns>
        /// True if the object is parent of this object, false otherwise
        /// </returns>
        public bool AreParents(string ObjectNameCompare)
        {
            // Compares names case-insensitively after rejecting a blank argument. A collection
            // matches its own name or its DefaultChild; an entity matches its own name or its
            // ParentName. For a collection "Orders" whose DefaultChild is "Order",
            // AreParents("order") and AreParents("ORDERS") both return true, while
            // AreParents("Customer") returns false.
            if (Util.IsBlank(ObjectNameCompare))
            {
                return false;
            }
            if (IsCollection)
            {
                if (ObjectName.ToLower() == ObjectNameCompare.ToLower() || DefaultChild.ToLower() == ObjectNameCompare.ToLower())
                {
                    return true;
                }
            }
            else
            {
                if (ObjectName.ToLower() == ObjectNameCompare.ToLower() || ParentName.ToLower() == ObjectNameCompare.ToLower())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Loads the collection a dataviews for a given object
        /// </summary>
        public ObjectDataViewCollection DataViews
        {
            // Loads data views once under DataViewsLock. The loader sets _DataViewsLoaded itself
            // and only after a successful query, so a failure is retried on the next read. Errors
            // are rewrapped as fatal.
            get
            {
                try
                {
                    lock (DataViewsLock)
                    {
                        if (!_DataViewsLoaded)
                        {
                            _loadDataviewsCollection();
                        }
                    }
                    return _DataViewList;
                }
                catch (Exception ex)
                {
                    throw new LocalizedException(ex, "Error Loading DataViews", LocalizedException.SeverityTypes.Fatal);
                }
            }
        }

        /// <summary>
        /// Builds a new collection on each read with the data views whose ShowAsGrid is set, going
        /// through DataViews so the list is loaded first if needed.
        /// </summary>
        public ObjectDataViewCollection GridViews
        {
            get
            {
                try
                {
                    ObjectDataViewCollection retVal = new ObjectDataViewCollection();
                    foreach (ObjectDataViewSettings v in DataViews.Values)
                    {
                        if (v.ShowAsGrid) retVal.Add(v);
                    }
                    return retVal;
                }
                catch (Exception ex)
                {
                    throw new LocalizedException(ex, "Error Loading GridViews", LocalizedException.SeverityTypes.Fatal);
                }
            }
        }

        /// <summary>
        /// Loads the collection of templates for a given object in the current language
        /// </summary>
        public TemplatesCollection Templates
        {
            // Keeps one templates collection per current language and loads a language the first
            // time it is requested. The stored procedure receives only ObjectName, so here the
            // language serves as the cache key. The final read happens outside the lock, after the
            // loader has added the entry.
            get
            {
                try
                {
                    // The language comes from the ICurrent service resolved through
                    // ServiceProvider for each read, so two requests in different languages fill
                    // separate cache entries.
                    string lang = ((ICurrent)ServiceProvider.GetService(typeof(ICurrent))).Language;

                    lock (TemplatesLock)
                    {
                        if (!_LoadedTemplates.ContainsKey(lang))
                        {
                            _loadTemplatesCollection(lang);
                        }
                    }
                    return (TemplatesCollection)_LoadedTemplates[lang];
                }
                catch (Exception ex)
                {
                    throw new LocalizedException(ex, "Error Loading Object Templates", LocalizedException.SeverityTypes.Fatal);
                }
            }
        }

        /// <summary>
        /// loads the collection of related objects for a given object
        /// </summary>
        public ObjectRelationsSettingsCollection RelatedObjects
        {
            // Loads the relations in which this object is the parent, once, under
            // RelatedObjectsLock. The flag is set by this getter after the loader returns, even
            // when the stored procedure reported no result and the collection stayed empty.
            get
            {
                try
                {
                    lock (RelatedObjectsLock)
                    {
                        if (!_RelatedObjectsLoaded)
                        {
                            _loadRelatedObjects();
                            _RelatedObjectsLoaded = true;
                        }
                    }
                    return _RelatedObjects;
                }
                catch (Exception ex)
                {
                    throw new LocalizedException(ex, "Error Loading Related Objects", LocalizedException.SeverityTypes.Fatal);
                }
            }
        }

        /// <summary>
        /// Loads the collection of relations for a given object
        /// </summary>
        public ObjectRelationsSettingsCollection RelatedBy
        {
            // Loads the relations in which this object is the child, once, under RelatedByLock. As
            // with RelatedObjects, the flag is set here after the loader returns, whatever the
            // query produced.
            get
            {
                try
                {
                    lock (RelatedByLock)
                    {
                        if (!_RelatedByLoaded)
                        {
                            _loadRelatedBy();
                            _RelatedByLoaded = true;
                        }
                    }
                    return _RelatedBy;
                }
                catch (Exception ex)
                {
                    throw new LocalizedException(ex, "Error Loading Relations Collection", LocalizedException.SeverityTypes.Fatal);
                }
            }
        }

        /// <summary>
        /// Loads the collection of fields for the object
        /// </summary>
        public FieldSettingsCollection Fields
        {
            // Has no loaded flag: _LoadFields runs whenever the collection is empty. So a table
            // whose schema yields no visible columns is queried again on each read, and
            // ReloadFields or deserialization without a "Fields" entry simply lead to a fresh load
            // here.
            get
            {
                try
                {
                    lock (FieldsLock)
                    {
                        if (_Fields.Count() <= 0)
                        {
                            _LoadFields();
                        }
                    }
                    return _Fields;
                }
                catch (Exception ex)
                {
                    throw new LocalizedException(ex, "Error Loading Field Collection", LocalizedException.SeverityTypes.Fatal);
                }
            }
        }

        /// <summary>
        /// Loads the collection of processes for the object
        /// </summary>
        public ObjectProcessCollection ProcessCollection
        {
            // Loads processes once under ProcessCollectionLock. _LoadProcessCollection clears the
            // collection first and sets the flag only on success, so a failed load is retried on
            // the next read.
            get
            {
                try
                {
                    lock (ProcessCollectionLock)
                    {
                        if (!_ProcessesLoaded)
                        {
                            _LoadProcessCollection();
                        }
                    }
                    return _Processes;
                }
                catch (Exception ex)
                {
                    throw new LocalizedException(ex, "Error Loading Process Collection", LocalizedException.SeverityTypes.Fatal);
                }
            }
        }

        /// <summary>
        /// Loads the collection of reports for the object
        /// </summary>
        public ObjectReportCollection ReportCollection
        {
            // Same pattern as ProcessCollection: _LoadReportCollection clears first, sets
            // _ReportsLoaded only on success, and errors are rewrapped as fatal.
            get
            {
                try
                {
                    lock (ReportCollectionLock)
                    {
                        if (!_ReportsLoaded)
                        {
                            _LoadReportCollection();
                        }
                    }
                    return _Reports;
                }
                catch (Exception ex)
                {
                    throw new LocalizedException(ex, "Error Loading Object Report Collection", LocalizedException.SeverityTypes.Fatal);
                }
            }
        }

        /// <summary>
        /// Keys of the object. If no View Keys are defined
        /// then the keys will be loaded from Database settings
        /// </summary>
        public FieldSettingsCollection Keys
        {
            // With no view keys, collects the fields flagged as Key whose TableName equals the
            // object's own TableName, so keys of additional tables are left out. For a table with
            // key column Id and an additional table keyed on ExtraId, only Id is returned. With
            // view keys defined, the ViewKeys list is returned instead.
            get
            {
                if (Util.IsBlank(_ViewKeys))
                {
                    FieldSettingsCollection keysCollection = new FieldSettingsCollection();
                    foreach (FieldSettings fld in Fields.Values)
                    {
                        if (fld.Key & fld.TableName == TableName)
                        {
                            keysCollection.Add(fld.FieldName, fld);
                        }
                    }
                    return keysCollection;
                }
                else
                {
                    return ViewKeys;
                }
            }
        }

        /// <summary>
        /// returns an array containing the fields defined as keys for the object
        /// </summary>
        public ArrayList KeyFields
        {
            // Gives just the FieldName strings of Keys, in the same order, as a new ArrayList on
            // each read; PropertiesWithDefinitionAndKeys uses it for name checks.
            get
            {
                ArrayList lstKeyFields = new ArrayList();
                foreach (FieldSettings fld in Keys.Values)
                {
                    lstKeyFields.Add(fld.FieldName);
                }
                return lstKeyFields;
            }
        }

        public ObjectAdditionalTablesCollection AdditionalTables => _AdditionalTables;
        public ObjectWebAPIRelationsSettingsCollection WebAPI_Relations => _WebAPI_Relations;

        /// <summary>
        /// Builds asting containing the columns that should be selected to
        /// load the object data
        /// </summary>
        /// <returns>
        /// String containing the list of columns to be used in the FilterList 
        /// of a select sql sentence
        /// </returns>
        public string FieldsString()
        {
            return FieldsString(_TableName);
        }

        /// <summary>
        /// Returns the cached column list for aTable when present. Otherwise it builds the list
        /// under FieldStringLock through _BuildColumnString, which stores it in _FieldString.
        /// Building reads Fields, so FieldsLock is taken while FieldStringLock is held.
        /// </summary>
        public string FieldsString(string aTable)
        {
            try
            {
                lock (FieldStringLock)
                {
                    if (_FieldString.Keys.Contains(aTable))
                    {
                        return _FieldString[aTable].ToString();
                    }
                    else
                    {
                        _BuildColumnString(aTable);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error building Field string on Table {0}", new string[] { aTable.ToUpper() });
            }
            // After a build, the value is read back from the cache that _BuildColumnString just
            // filled; no separate return value is passed between them.
            return _FieldString[aTable].ToString();
        }

        /// <summary>
        /// Builds properties in two passes. First it creates a default property for every field, in
        /// field order. Then it overlays the rows from pNet_LoadObjectPropertyDefinition, adding
        /// detached properties for names with no field, and finally links dependencies between
        /// properties. The collection is cleared first, so a reload after a failure does not add
        /// duplicates.
        /// </summary>
        private void _LoadProperties()
        {
            _Properties.Clear();
            DataManager conf;
            BaseCollection parameters;
            DataTable dtbl;
            string curProp = "";
            try
            {
                // i places the defaults one per row in field order: field 0 at PositionY 0, field
                // 1 at PositionY 1, and so on, each at PositionX 0 with width 12 and height 1. A
                // definition row for the property replaces all four values.
                int i = 0;
                foreach (FieldSettings fs in Fields.Values)
                    {
                    curProp = fs.FieldName;
                    ObjectProperty prop = new ObjectProperty();
                    prop._ObjectName = _ObjectName;
                    prop._PositionY = i;
                    prop._PositionX = 0;
                    prop._Width = 12;
                    prop._Height = 1;
                    prop._PropertyName = fs.FieldName;
                    prop._Key = fs.Key;
                    prop._DataType = fs.FieldType;
                    prop._DataTypeSQL = (SqlDbType)fs.DataTypeSQL;
                    prop._ControlType = _SetDefaultControlType(fs);
                    prop._Label = fs.FieldName;
                    // Only fields whose type is named "String" get a character limit from the
                    // column length; numeric, date and other fields get 0.
                    prop._MaxNumOfChars = fs.FieldType.Name == "String" ? fs.Length : 0;
                    // IgnoreDBRequired turns off required checks for every field. Otherwise a
                    // non-identity column is required exactly when it does not allow nulls.
                    // Identity columns skip both assignments and keep whatever defaults
                    // ObjectProperty starts with.
                    if (IgnoreDBRequired)
                    {
                        prop._IsRequired = false;
                        prop._IsRequiredMessage = "";
                    }
                    else
                    {
                        if (!fs.Identity)
                        {
                            prop._IsRequired = !fs.AllowsNulls;
                            prop._IsRequiredMessage = "Field is Required";
                        }
                    }
                    prop._TableName = fs.TableName;
                    prop._DetachedFromDB = false;
                    _Properties.Add(prop);
                    i = i + 1;
                }
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, string.Format("Error Building property {0} for Object {1} ", curProp, _ObjectName), LocalizedException.SeverityTypes.Fatal);
            }

            //Load Property definitions
            //This should not be a call rather than a join since we need to
            //follow all our data structures, however we are using this as
            //workaround
            conf = new DataManager("ConfConnectionString");
            parameters = new BaseCollection();
            dtbl = new DataTable();
            curProp = "";
            try
            {
                parameters.Add("ObjectName", _ObjectName);
                // When the stored procedure reports no result, the definition overlay and the
                // dependency load are both skipped without an error, and the properties built from
                // fields are kept.
                if (conf.ExecuteStoredResult("pNet_LoadObjectPropertyDefinition", parameters, ref dtbl))
                {

                    foreach (DataRow dr in dtbl.Rows)
                    {

                        string propName= Convert.ToString(dr["PropertyName"]);

                        // A definition row can name a property with no table column. Such a
                        // property is marked detached, and its data type is inferred from the
                        // row's control type: for example TypeId "switch" gives bool, and an
                        // unknown type gives string.
                        if (!_Properties.Contains(propName))
                        {
                            ObjectProperty prop = new ObjectProperty();
                            prop.ObjectName = ObjectName;
                            prop.Name = propName;
                            prop._DetachedFromDB = true;
                            prop._DataType = _getTypeFromControl(dr["TypeId"].ToString());
                            _Properties.Add(propName, prop);
                        }
                        // From here on, properties from fields and detached ones are treated
                        // alike: every value read from the row replaces the default set in the
                        // first pass, including position, size, label and control type.
                        ObjectProperty p = _Properties[propName];
                        curProp = dr["PropertyName"].ToString();

                        p._PropertyName = curProp;
                        p._PositionX = Convert.ToInt32(dr["PositionX"]);
                        p._PositionY = Convert.ToInt32(dr["PositionY"]);
                        p._Width = Convert.ToInt32(dr["Width"]);
                        p._Height = Convert.ToInt32(dr["Height"]);
                        p._Hide = Util.ConvertToBoolean(dr["Hide"]);
                        p._ClientReadOnly = Util.ConvertToBoolean(dr["ClientReadOnly"]);
                        p._FormDisplay = Util.ConvertToBoolean(dr["FormDisplay"]);
                        p._ControlType = dr["TypeId"].ToString();
                        p._SearchTypes = dr["SearchTypes"].ToString();
                        p._DefaultSearchType = dr["DefaultSearchType"].ToString();
                        p._Mask = dr["Mask"].ToString();
                        p._SQlSentence = dr["SQlSentence"].ToString();
                        p._SQLEditSentence = dr["SQLEditSentence"].ToString();
                        p._SQLFilter = dr["SQLFilter"].ToString();
                        // Columns tested with Columns.Contains are optional in the result set.
                        // When such a column is absent, or its value is blank where that is also
                        // tested, the property keeps its previous value.
                        if (dr.Table.Columns.Contains("Autoselect") && !Util.IsBlank(dr["Autoselect"]))
                            p._Autoselect = Util.ConvertToBoolean(dr["Autoselect"]);
                        p._SQLDisplayField = dr["SQLDisplayField"].ToString();
                        p._SQLValueField = dr["SQLValueField"].ToString();
                        if (dr.Table.Columns.Contains("SQLObjectName"))
                            p._SQLObjectName = dr["SQLObjectName"].ToString();
                        if (dr.Table.Columns.Contains("SQLViewName"))
                            p._SQLViewName = dr["SQLViewName"].ToString();
                        if (dr.Table.Columns.Contains("SQLOfflineSentence"))
                            p._SQLOfflineSentence = dr["SQLOfflineSentence"].ToString();
                        if (dr.Table.Columns.Contains("SQLOfflineOrderBy"))
                            p._SQLOfflineOrderBy = dr["SQLOfflineOrderBy"].ToString();
                        p._DirectTemplate = dr["DirectTemplate"].ToString();
                        p._WhereSentence = dr["WhereSentence"].ToString();
                        p._Label = dr["Label"].ToString();
                        p._locked = Util.ConvertToBoolean(dr["Locked"]);
                        p._DefaultValue = dr["DefaultValue"].ToString();
                        p._PersistDefaultValue = Util.ConvertToBoolean(dr["PersistDefaultValue"]);
                        p._IgnoreDBDefaultValue = Util.ConvertToBoolean(dr["IgnoreDBDefaultValue"]);
                        // The row's DetachedFromDB replaces both the false set in the first pass
                        // and the true set for new properties, so the stored definition decides
                        // this flag in the end.
                        p._DetachedFromDB = Util.ConvertToBoolean(dr["DetachedFromDB"]);
                        p._SearchFunction = dr["SearchFunction"].ToString();
                        p._SearchCollection = dr["SearchCollection"].ToString();
                        p._SearchWhere = dr["SearchWhere"].ToString();
                        p._SearchReturnFields = dr["SearchReturnFields"].ToString();
                        p._SecurityObject = dr["SecurityObject"].ToString();
                        p._AllowNew = dr["AllowNew"].ToString();
                        p._AllowNewFunction = dr["AllowNewFunction"].ToString();
                        p._AllowNewReturnFields = dr["AllowNewReturnFields"].ToString();
                        if (dr.Table.Columns.Contains("AllowNewDefaults")) p._AllowNewDefaults = dr["AllowNewDefaults"].ToString();
                        p._ObjNameLink = dr["ObjNameLink"].ToString();
                        p._ObjWhereLink = dr["ObjWhereLink"].ToString();
                        if (dr.Table.Columns.Contains("ObjModeLink"))
                            p._ObjModeLink = dr["ObjModeLink"].ToString();
                        if (dr.Table.Columns.Contains("PageNameLink"))
                            p._PageNameLink = dr["PageNameLink"].ToString();
                        p._TargetIdLink = dr["TargetIdLink"].ToString();
                        if (dr.Table.Columns.Contains("TargetIdAllowNew"))
                            p._TargetIdAllowNew = dr["TargetIdAllowNew"].ToString();
                        if (dr.Table.Columns.Contains("ChatGPTSettingId"))
                            p._ChatGPTSettingId = dr["ChatGPTSettingId"].ToString();
                        p._Style = dr["Style"].ToString();
                        p._CSSClass = dr["CSSClass"].ToString();
                        p._LabelStyle = dr["LabelStyle"].ToString();
                        p._LabelCSSClass = dr["LabelCSSClass"].ToString();
                        if (!Util.IsBlank(dr["DecimalPlaces"]))
                            p._DecimalPlaces = Convert.ToInt32(dr["DecimalPlaces"]);
                        p._RootPath = dr["RootPath"].ToString();
                        p._FormatString = dr["FormatString"].ToString();
                        p._Tag = dr["Tag"].ToString();
                        p._HelpId = dr["HelpId"].ToString();
                        p._ConnStringId = dr["ConnStringId"].ToString();
                        // A locked key property is never required. Otherwise the row's IsRequired
                        // is OR-ed with the value derived from column nullability, so a stored
                        // definition can add a requirement but not remove one coming from the
                        // database.
                        if (p.Locked && Keys.Contains(p.Name))
                        {
                            p._IsRequired = false;
                        }
                        else
                        {
                            p._IsRequired = Convert.ToBoolean(dr["IsRequired"]) || p._IsRequired;
                        }
                        p._IsRequiredMessage = dr["IsRequiredMessage"].ToString();
                        if (!Util.IsBlank(dr["minValue"]))
                            p._minValue = dr["minValue"].ToString();
                        p._minValueMessage = dr["minValueMessage"].ToString();
                        if (!Util.IsBlank(dr["maxValue"]))
                            p._maxValue = dr["maxValue"].ToString();
                        p._maxValueMessage = dr["maxValueMessage"].ToString();
                        p._RegExp = dr["RegExp"].ToString();
                        p._RegExpText = dr["RegExpText"].ToString();
                        p._SQLValidator = dr["SQLValidator"].ToString();
                        p._ValidatorMessage = dr["ValidatorMessage"].ToString();
                        p._OnChangeJsFunction = dr["OnChangeJsFunction"].ToString();
                        p._OnChangeProcessName = dr["OnChangeProcessName"].ToString();
                        p._ConnStringId = dr["ConnStringId"].ToString();
                        p._PlaceHolder = dr["PlaceHolder"].ToString();
                        p._WebComponent = dr["WebComponent"].ToString();
                        if (dr.Table.Columns.Contains("OfflineWebComponent"))
                            p._OfflineWebComponent = dr["OfflineWebComponent"].ToString();
                        p._IconClass = dr["IconClass"].ToString();
                        p._IconName = dr["IconName"].ToString();
                        p._Separator = dr["Separator"].ToString();
                        p._AutoIncrementFunction = dr["AutoIncrementFunction"].ToString();
                        p._AutoIncrement = Util.ConvertToBoolean(dr["AutoIncrement"].ToString());
                        // Auto-increment is applied after IsRequired and PlaceHolder were read, so
                        // it overrides both: the property becomes locked, not required, and shows
                        // "Auto" as its placeholder.
                        if (p._AutoIncrement)
                        {
                            p._locked = true;
                            p._IsRequired = false;
                            p._PlaceHolder = "Auto";
                        }

                        p._ObjectName = _ObjectName;
                        // HasDefinition marks properties that had a definition row;
                        // PropertiesWithDefinition and PropertiesWithDefinitionAndKeys filter on
                        // it.
                        p._HasDefinition = true;

                        // Fallbacks for values a row may leave blank: string as data type and
                        // "Invisible" as control type. The table name and connection id fall back
                        // to the object's own.
                        if (p._DataType == null || Util.IsBlank(p._DataType))
                        {
                            p._DataType = typeof(string);
                        }

                        if (Util.IsBlank(p._ControlType))
                        {
                            p._ControlType = "Invisible";
                        }

                        if (Util.IsBlank(p._TableName))
                        {
                            p._TableName = TableName;
                        }
                        if (Util.IsBlank(p._ConnStringId))
                        {
                            p._ConnStringId = ConnStringId;
                        }
                        if (dr.Table.Columns.Contains("CascadeDependencies"))
                        {
                            p._CascadeDependencies = Util.ConvertToBoolean(dr["CascadeDependencies"]);
                        }
                        if (dr.Table.Columns.Contains("RootPathType"))
                        {
                            p._RootPathType = dr["RootPathType"].ToString(); 
                        }
                        // PageSize is set through the public DropDownRows property rather than a
                        // backing field, and only when the column exists and holds a non-blank
                        // value.
                        if( dr.Table.Columns.Contains("PageSize") && !Util.IsBlank(dr["PageSize"].ToString()))
                        {
                            p.DropDownRows = System.Convert.ToInt32(dr["PageSize"].ToString()); 
                        }
                        if (dr.Table.Columns.Contains("ImageCompressionType") && !Util.IsBlank(dr["ImageCompressionType"]))
                            p._ImageCompressionType = System.Convert.ToInt32(dr["ImageCompressionType"]);
                        if (dr.Table.Columns.Contains("ImageMaxWidth") && !Util.IsBlank(dr["ImageMaxWidth"]))
                            p._ImageMaxWidth = System.Convert.ToInt32(dr["ImageMaxWidth"]);
                        if (dr.Table.Columns.Contains("ImageMaxHeight") && !Util.IsBlank(dr["ImageMaxHeight"]))
                            p._ImageMaxHeight = System.Convert.ToInt32(dr["ImageMaxHeight"]);
                        if (dr.Table.Columns.Contains("Offline"))
                            p._Offline = Util.ConvertToBoolean(dr["Offline"]);
                        if (dr.Table.Columns.Contains("ExtensionId") && !Util.IsBlank(dr["ExtensionId"]))
                            p._ExtensionId = dr["ExtensionId"].ToString();
                        if (dr.Table.Columns.Contains("Extensions") && !Util.IsBlank(dr["Extensions"]))
                            p._Extensions = dr["Extensions"].ToString();
                        if (dr.Table.Columns.Contains("HasDependencies") && !Util.IsBlank(dr["HasDependencies"]))
                            p._HasDependencies = Util.ConvertToBoolean(dr["HasDependencies"]);
                        if (dr.Table.Columns.Contains("HasDependingProperties") && !Util.IsBlank(dr["HasDependingProperties"]))
                            p._HasDependingProperties = Util.ConvertToBoolean(dr["HasDependingProperties"]);
                        if (dr.Table.Columns.Contains("ThrowDependenciesOnInvalid") && !Util.IsBlank(dr["ThrowDependenciesOnInvalid"]))
                            p._ThrowDependenciesOnInvalid = Convert.ToBoolean(dr["ThrowDependenciesOnInvalid"]);
                        if (dr.Table.Columns.Contains("BarcodeReaders") && !Util.IsBlank(dr["BarcodeReaders"]))
                            p._BarcodeReaders = dr["BarcodeReaders"].ToString();

                        if (dr.Table.Columns.Contains("ToolbarName") && !Util.IsBlank(dr["ToolbarName"]))
                            p._ToolbarName = dr["ToolbarName"].ToString();

                        if (dr.Table.Columns.Contains("ComboAllowSave") && !Util.IsBlank(dr["ComboAllowSave"]))
                            p._ComboAllowSave = Util.ConvertToBoolean(dr["ComboAllowSave"]);
                        if (dr.Table.Columns.Contains("ComboAllowSave_Object") && !Util.IsBlank(dr["ComboAllowSave_Object"]))
                            p._ComboAllowSave_Object = dr["ComboAllowSave_Object"].ToString();
                        if (dr.Table.Columns.Contains("ComboAllowSave_DisplayField") && !Util.IsBlank(dr["ComboAllowSave_DisplayField"]))
                            p._ComboAllowSave_DisplayField = dr["ComboAllowSave_DisplayField"].ToString();
                        if (dr.Table.Columns.Contains("ComboAllowSave_ValueField") && !Util.IsBlank(dr["ComboAllowSave_ValueField"]))
                            p._ComboAllowSave_ValueField = dr["ComboAllowSave_ValueField"].ToString();
                        if (dr.Table.Columns.Contains("ComboAllowSave_Defaults") && !Util.IsBlank(dr["ComboAllowSave_Defaults"]))
                            p._ComboAllowSave_Defaults = dr["ComboAllowSave_Defaults"].ToString();
                        if (dr.Table.Columns.Contains("ComboAllowSave_WarningMessage") && !Util.IsBlank(dr["ComboAllowSave_WarningMessage"]))
                            p._ComboAllowSave_WarningMessage = Util.ConvertToBoolean(dr["ComboAllowSave_WarningMessage"]);
                        if (dr.Table.Columns.Contains("CustomPropName") && !Util.IsBlank(dr["CustomPropName"]))
                            p._CustomPropName = dr["CustomPropName"].ToString();
                        if (dr.Table.Columns.Contains("IsCustomControl") && !Util.IsBlank(dr["IsCustomControl"]))
                            p._IsCustomControl = Util.ConvertToBoolean(dr["IsCustomControl"]);
                        if (dr.Table.Columns.Contains("ShowValuesInApi") && !Util.IsBlank(dr["ShowValuesInApi"]))
                            p._ShowValuesInApi = Util.ConvertToBoolean(dr["ShowValuesInApi"]);
                        if (dr.Table.Columns.Contains("DescriptionInApi") && !Util.IsBlank(dr["DescriptionInApi"]))
                            p._DescriptionInApi = dr["DescriptionInApi"].ToString();
                  }

                    //Now load dependending properties
                    //This takes place when any of the properties of the object depends on another
                    //property
                    _LoadDependigProperties(conf ,ObjectName);
                }
            }
            catch (Exception ex)
            {
                // curProp names the last property read from a definition row, so the message
                // points to the row that failed. Errors raised while loading dependencies are
                // wrapped here a second time.
                throw new LocalizedException(ex, "Error Reading Object {0} property {1} ", new string[] { ObjectName, curProp });
            }
            finally
            {
                // The configuration connection is closed whether the overlay succeeds or throws.
                dtbl = null;
                if (conf != null)
                {
                    conf.Close();
                }
            }
        }

        /// <summary>
        /// Reads filters, their properties and the dependencies between filter properties from
        /// three result sets. It builds one SearchSettings per filter, with properties keyed "0",
        /// "1" and so on in view order, and links each property's dependencies in both directions.
        /// The finished collection replaces _SearchSettings only when at least one filter row
        /// exists.
        /// </summary>
        private void _LoadSearchSettings()
        {
            //Load DataViewProperties
            DataTable dt = new DataTable();
            try
            {
                SearchSettingsCollection filCol = new SearchSettingsCollection();
                DataManager Connection = new DataManager("ConfConnectionString");
                DataSet ds = new DataSet();
                // A collection queries filters under its own name, and an entity under its
                // ParentName. objectstring is the entity name, DefaultChild for a collection or
                // the object's own name, and only filter properties on that entity get a property
                // configuration attached.
                var parameters = _IsCollection ? new BaseCollection { { "CollectionName", _ObjectName } } : new BaseCollection { { "CollectionName", _ParentName } };
                var objectstring = _IsCollection ? _DefaultChild : _ObjectName;
                // The comma-separated list names the three result sets in order, so they can be
                // read as ds.Tables["Filter"], ["FilterProperties"] and
                // ["FilterDependenciesProperties"].
                if (Connection.ExecuteStoredResult("pNet_LoadFilters", parameters, ref ds, "Filter,FilterProperties,FilterDependenciesProperties"))
                {
                    // With no filter rows, _SearchSettings keeps its previous content, normally
                    // the empty initial collection, and SearchSettings returns it without
                    // translation.
                    if (ds.Tables["Filter"].Rows.Count > 0)
                    {
                        Translator projecttrans = new Localization.Translator();
                        DataView vewFilterProperties;

                        DataView vewFilterDependencyProperties;
                        vewFilterProperties = new DataView(ds.Tables["FilterProperties"]);
                        vewFilterDependencyProperties = new DataView(ds.Tables["FilterDependenciesProperties"]);

                        foreach (DataRow dr in ds.Tables["Filter"].Rows)
                        {
                            SearchSettings filtr = new SearchSettings
                            {
                                SearchId = dr["SearchId"].ToString(),
                                Name = dr["Name"].ToString(),
                                IsDefault = Convert.ToBoolean(dr["IsDefault"]),
                                Type = dr["Type"].ToString(),
                                ObjectName = dr["ObjectName"].ToString(),
                                Generic = Convert.ToBoolean(dr["Generic"]),
                                Properties = new SearchPropertyCollection()
                            };
                            // The same DataView is reused for each filter, with its RowFilter
                            // reset to the current SearchId before its properties are enumerated.
                            vewFilterProperties.RowFilter = $"SearchId='{filtr.SearchId}'";

                            int i = 0;
                            foreach (DataRowView drProp in vewFilterProperties)
                            {
                                // OriginalLabel keeps the loaded text, because
                                // TranslateSearchsettings later replaces Label on the copies it
                                // returns.
                                SearchProperty prop = new SearchProperty
                                {
                                    ObjectName = drProp["ObjectName"].ToString(),
                                    Label = drProp["Label"].ToString(),
                                    OriginalLabel = drProp["Label"].ToString(),
                                    ObjectPath = drProp["ObjectPath"].ToString(),
                                    Order = Convert.ToInt32(drProp["Order"]),
                                    PropertyName = drProp["PropertyName"].ToString(),
                                    Type = drProp["PropertySearchType"].ToString(),
                                    WebComponent = drProp["WebComponent"].ToString(),
                                    Size = Convert.ToInt32(drProp["DefaultSize"]),
                                    DependingFilterProperties = new List<ObjectDependantFilterProperty>(),
                                    DependingFilterFrom = new List<ObjectDependantFilterProperty>()
                                };
                                // Property config is attached from Properties, which loads them
                                // on first use.
                                if (Properties.Contains(prop.PropertyName) && prop.ObjectName.Equals(objectstring))
                                {
                                    // Reading Properties takes PropertiesLock, and loads the
                                    // properties if they are not loaded yet, while
                                    // SearchSettingsLock is still held. The match on ObjectName
                                    // uses case-sensitive Equals against objectstring.
                                    prop.Config = _Properties[prop.PropertyName];
                                }
                                else
                                {
                                    prop.Config = null;
                                }

                                // Selects the dependency rows of this filter in which the current
                                // property is either the source (PropertyName and ObjectName) or
                                // the dependant (DependingPropertyName and DependingObjectName).
                                vewFilterDependencyProperties.RowFilter = $"SearchId='{filtr.SearchId}'"
                                                                          + $" and ((PropertyName='{prop.PropertyName}' and ObjectName='{prop.ObjectName}')"
                                                                          + $" or (DependingPropertyName='{prop.PropertyName}' and DependingObjectName='{prop.ObjectName}'))";
                                foreach (DataRowView drDep in vewFilterDependencyProperties)
                                {
                                    // The direction is decided by PropertyName alone. When the
                                    // row's PropertyName is this property, this property drives
                                    // another one and the entry goes to DependingFilterProperties.
                                    // Otherwise this property depends on the row's property and
                                    // the entry goes to DependingFilterFrom. A blank connection id
                                    // falls back to the object's.
                                    if (drDep["PropertyName"].ToString().Equals(prop.PropertyName))
                                    {
                                        var depProp = new ObjectDependantFilterProperty
                                        {
                                            ObjectName = prop.ObjectName,
                                            PropertyName = prop.PropertyName,
                                            DependantPropertyName = drDep["DependingPropertyName"].ToString(),
                                            DependantObjectName = drDep["DependingObjectName"].ToString(),
                                            SQLComboSentence = drDep["SQLComboSentence"].ToString(),
                                            SQLComboFilter = drDep["SQLComboFilter"].ToString(),
                                            ConnStringId = !Util.IsBlank(drDep["ConnStringId"].ToString())
                                                ? drDep["ConnStringId"].ToString()
                                                : ConnStringId

                                        };
                                        prop.DependingFilterProperties.Add(depProp);
                                    }
                                    else
                                    {
                                        var depProp = new ObjectDependantFilterProperty
                                        {
                                            ObjectName = drDep["ObjectName"].ToString(),
                                            PropertyName = drDep["PropertyName"].ToString(),
                                            DependantPropertyName = prop.PropertyName,
                                            DependantObjectName = prop.ObjectName,
                                            SQLComboSentence = drDep["SQLComboSentence"].ToString(),
                                            SQLComboFilter = drDep["SQLComboFilter"].ToString(),
                                            ConnStringId = !Util.IsBlank(drDep["ConnStringId"].ToString())
                                                ? drDep["ConnStringId"].ToString()
                                                : ConnStringId
                                        };
                                        prop.DependingFilterFrom.Add(depProp);
                                    }
                                }

                                // Properties are keyed by their position as a string, "0", "1" and
                                // so on, in the order the filtered view returns them, not by
                                // property name.
                                filtr.Properties.Add(i.ToString(), prop);
                                i++;
                            }
                            filCol.Add(filtr.SearchId, filtr);
                        }
                        // Replaces the whole collection at once, so the getter never exposes a
                        // half-filled filter list.
                        _SearchSettings = filCol;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error loading SearchSettings. Object Name={0}", new string[] { _ObjectName });
            }
            finally
            {
                dt.Dispose();
            }
        }

        /// <summary>
        /// Links property dependencies from pNet_LoadObjectPropertyDependency. Each row is stored
        /// twice: once on the source property's _DependingProperties, and once, as a copy with the
        /// roles swapped, on the dependant property's _DependingFrom. The query uses _ObjectName;
        /// the ObjectName parameter only appears in error messages.
        /// </summary>
        private void _LoadDependigProperties(DataManager DataMang, string ObjectName)
        {
            BaseCollection parameters = new BaseCollection();
            DataTable dtbl = new DataTable();
            //Load Dependency Properties
            try
            {
                parameters.Add("ObjectName", _ObjectName);
                if (DataMang.ExecuteStoredResult("pNet_LoadObjectPropertyDependency", parameters, ref dtbl))
                {
                    foreach (DataRow dr in dtbl.Rows)
                    {
                        string propName = dr["PropertyName"].ToString();
                        // A row whose source property was not loaded throws. The exception is then
                        // wrapped by the catch below, so the whole property load fails rather than
                        // skipping the row.
                        if (_Properties.Contains(propName))
                        {
                            var dep = new ObjectDependantProperty
                            {
                                ConnStringId = dr["ConnStringId"].ToString(),
                                ObjectName = dr["ObjectName"].ToString(),
                                PropertyName = propName,
                                SQLValue = dr["SQLValue"].ToString(),
                                SQLComboSentence = dr["SQLComboSentence"].ToString(),
                                SQLComboFilter = dr["SQLComboFilter"].ToString(),
                                SQLEnabled = dr["SQLEnabled"].ToString(),
                                EnabledValues = dr["EnabledValues"].ToString(),
                                DisabledValues = dr["DisabledValues"].ToString(),
                                SQLVisible = dr["SQLVisible"].ToString(),
                                VisibleValues = dr["VisibleValues"].ToString(),
                                HiddenValues = dr["HiddenValues"].ToString(),
                                SQLClass = dr["SQLClass"].ToString(),
                                SQLRequired = dr["SQLRequired"].ToString(),
                                RequiredValues = dr["RequiredValues"].ToString(),
                                NotRequiredValues = dr["NotRequiredValues"].ToString(),
                                PropertyValue = dr["PropertyValue"].ToString(),
                                CusPropName = dr["CusPropName"].ToString(),
                                SQLCustomProperty = dr["SQLCustomProperty"].ToString(),
                                SQLLabel = dr["SQLLabel"].ToString()
                            };
                            // Dependencies with a blank connection id run on the object's own
                            // connection.
                            if (Util.IsBlank(dep.ConnStringId))
                            {
                                dep.ConnStringId = ConnStringId;
                            }
                            dep.PropertyName = propName;
                            dep.DependantPropertyName = dr["DependingPropertyName"].ToString();
                            _Properties[dep.PropertyName]._DependingProperties.Add(dep);

                            // For a row with PropertyName "Country" and DependingPropertyName
                            // "City", Country._DependingProperties gets an entry whose dependant
                            // is City. City._DependingFrom gets a copy with PropertyName "City"
                            // and DependantPropertyName "Country".
                            ObjectDependantProperty dep2 = new ObjectDependantProperty();
                            dep2.CloneFrom(dep);
                            dep2.PropertyName = dr["DependingPropertyName"].ToString();
                            dep2.DependantPropertyName = propName;
                            _Properties[dep2.PropertyName]._DependingFrom.Add(dep2);
                        }
                        else
                        {
                            throw new LocalizedException("Can not add Non existing depending property {1} for Object {0}", new string[] { ObjectName, propName });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error loading DependingProperties. Object Name={0}", new string[] { ObjectName });
            }
            finally
            {
                dtbl.Dispose();
            }
        }

        /// <summary>
        /// Chooses a default control from CustomFieldType.Name. Int16, Int32, Int64 and "Integer"
        /// give "number"; "Float" and Decimal give "decimal"; DateTime gives "date" when the DbType
        /// is Date and "datetime" otherwise; Boolean gives "switch". Any other type gives "text". A
        /// definition row's TypeId overrides the choice in _LoadProperties.
        /// </summary>
        private string _SetDefaultControlType(FieldSettings FieldSett)
        {
            // Because the limit is int.MaxValue, a string field becomes "multiline" only when its
            // Length equals int.MaxValue; a 50-character column, for example, gets "text".
            int limitforlongtext = int.MaxValue;
            DataManager DataMang = new DataManager(ConnStringId);
            if (FieldSett.CustomFieldType.Name == "Integer" || FieldSett.CustomFieldType.Name == "Int32" || FieldSett.CustomFieldType.Name == "Int64" || FieldSett.CustomFieldType.Name == "Int16")
            {
                return "number";
            }
            else
            {
                if (FieldSett.CustomFieldType.Name == "Float" || FieldSett.CustomFieldType.Name == "Decimal")
                {
                    return "decimal";
                }
                else
                {
                    if (FieldSett.CustomFieldType.Name == "DateTime")
                    {
                        if (FieldSett.DataTypeSQL == DbType.Date)
                        {
                            return "date";
                        }
                        else
                        {
                            return "datetime";
                        }
                    }
                    else
                    {
                        if (FieldSett.CustomFieldType.Name == "String" & FieldSett.Length >= limitforlongtext)
                        {
                            return "multiline";
                        }
                        else
                        {
                            if (FieldSett.CustomFieldType.Name == "Boolean")
                            {
                                return "switch";
                            }
                            else
                            {
                                return "text";
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a control type name to a .NET type, ignoring case: "check", "nulcheck" and "switch"
        /// give bool; "date" and "datetime" give DateTime; "decimal" gives Decimal; "number" gives
        /// Int32. Any other name, including custom controls, gives String.
        /// </summary>
        private Type _getTypeFromControl(string ControlType)
        {
            Type tipo = typeof(String) ;
            switch (ControlType.ToLower())
            {
                case "check" : 
                    tipo = typeof(bool) ;
                    break ;
                case "date" : 
                    tipo = typeof(DateTime) ;
                    break ;
                case "datetime" : 
                    tipo = typeof(DateTime) ;
                    break ;
                case "decimal" : 
                    tipo = typeof(Decimal) ;
                    break ;
                case "nulcheck" : 
                    tipo = typeof(bool) ;
                    break ;
                case "number" : 
                    tipo = typeof(Int32) ;
                    break ;
                case "switch" : 
                    tipo = typeof(bool) ;
                    break ;
            }
            return tipo ;
        }


        /// <summary>
        /// Loads the relations in which this object is the parent. It clears the collection first,
        /// so a reload does not duplicate entries. A false result from the stored procedure leaves
        /// the collection empty without an error.
        /// </summary>
        private void _loadRelatedObjects()
        {
            DataManager Conn = new DataManager("ConfConnectionString");
            BaseCollection parameters = new BaseCollection();
            DataTable dt = new DataTable();
            try
            {
                _RelatedObjects.Clear();
                // A null ChildName with ObjectName set selects the relations where this object is
                // the parent; _loadRelatedBy swaps the two parameters to select the relations
                // where it is the child.
                parameters.Add("ChildName", System.DBNull.Value);
                parameters.Add("ObjectName", _ObjectName);

                if (Conn.ExecuteStoredResult("pNet_LoadObjectRelations", parameters, ref dt))
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        ObjectRelationsSettings ors = new ObjectRelationsSettings();
                        ors._ObjectName = dr["ObjectName"].ToString();
                        ors._ChildCollection = dr["ChildCollection"].ToString();
                        ors._ShowInMenu = Util.ConvertToBoolean(dr["ShowInMenu"]);
                        ors._ShowInAnalysis = Util.ConvertToBoolean(dr["ShowInAnalysis"]);
                        ors._Defaults = dr["ObjectDefaults"].ToString();
                        ors._Relation = dr["ObjectRelation"].ToString();
                        ors._OneToOne = Util.ConvertToBoolean(dr["OneToOneRelation"].ToString());
                        ors._RemoveOnDelete = Util.ConvertToBoolean(dr["RemoveOnDelete"].ToString());
                        if (dr.Table.Columns.Contains("SQLEnabled"))
                        {
                            ors._SQLEnabled = dr["SQLEnabled"].ToString();
                        }
                        if (dr.Table.Columns.Contains("SQLEnabledDescrip"))
                        {
                            ors._SQLEnabledDescrip = dr["SQLEnabledDescrip"].ToString();
                        }

                        _RelatedObjects.Add(ors);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error obtaining objects related to {0}", new string[] { ObjectName });
            }
            finally
            {
                dt.Dispose();
                Conn.Close();
            }
        }

        /// <summary>
        /// Mirror of _loadRelatedObjects, with the parameters swapped so the query returns the
        /// relations where this object is the child. The rows are added with AddParent instead of
        /// Add.
        /// </summary>
        private void _loadRelatedBy()
        {
            DataManager Conn = new DataManager("ConfConnectionString");
            BaseCollection parameters = new BaseCollection();
            DataTable dt = new DataTable();

            try
            {
                _RelatedBy.Clear();
                parameters.Add("ChildName", _ObjectName);
                parameters.Add("ObjectName", System.DBNull.Value);

                if (Conn.ExecuteStoredResult("pNet_LoadObjectRelations", parameters, ref dt))
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        ObjectRelationsSettings ors = new ObjectRelationsSettings();
                        ors._ObjectName = dr["ObjectName"].ToString();
                        ors._ChildCollection = dr["ChildCollection"].ToString();
                        ors._ShowInMenu = Util.ConvertToBoolean(dr["ShowInMenu"]);
                        ors._ShowInAnalysis = Util.ConvertToBoolean(dr["ShowInAnalysis"]);
                        ors._Defaults = dr["ObjectDefaults"].ToString();
                        ors._Relation = dr["ObjectRelation"].ToString();
                        ors._OneToOne = Util.ConvertToBoolean(dr["OneToOneRelation"].ToString());
                        ors._RemoveOnDelete = Util.ConvertToBoolean(dr["RemoveOnDelete"].ToString());
                        if (dr.Table.Columns.Contains("SQLEnabled"))
                        {
                            ors._SQLEnabled = dr["SQLEnabled"].ToString();
                        }
                        if (dr.Table.Columns.Contains("SQLEnabledDescrip"))
                        {
                            ors._SQLEnabledDescrip = dr["SQLEnabledDescrip"].ToString();
                        }
                        _RelatedBy.AddParent(ors);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error obtaining objects related by {0}", new string[] { ObjectName });
            }
            finally
            {
                dt.Dispose();
                Conn.Close();
            }
        }

        /// <summary>
        /// loads the collection of DataViews for the object (and Configuration tables)
        /// </summary>
        private void _loadDataviewsCollection()
        {
            DataManager Connection = null;
            ObjectDataViewSettings dvs;
            BaseCollection parameters = new BaseCollection();
            DataSet ds = new DataSet();
            try
            {
                _DataViewList.Clear();
                string aObjName = ObjectName;
                // A collection reads the data views defined on its DefaultChild, while an entity
                // reads its own. The property rows below, however, are filtered by this object's
                // ObjectName.
                if (IsCollection)
                {
                    aObjName = DefaultChild;
                }
                Connection = new DataManager("ConfConnectionString");
                parameters.Add("ObjectName", aObjName);

                if (Connection.ExecuteStoredResult("pNet_LoadObjectDataViewsCollection", parameters, ref ds, "Objects_Views,Objects_Views_Properties"))
                {
                    DataView vw = new DataView(ds.Tables["Objects_Views_Properties"]);
                    foreach (DataRow dr in ds.Tables["Objects_Views"].Rows)
                    {
                        dvs = new ObjectDataViewSettings();
                        dvs.Name = dr["ViewName"].ToString();
                        dvs.Description = dr["Descrip"].ToString();
                        dvs.ConnStringId = dr["ConnStringId"].ToString();
                        dvs.SQL = dr["SqlSentence"].ToString();
                        dvs.OrderBy = dr["OrderBy"].ToString();
                        dvs.NoFilter = Util.ConvertToBoolean(dr["NoFilter"].ToString());
                        // Views are stored with an Inactive flag that is the negation of the row's
                        // Active column, and are still added to the list.
                        dvs.Inactive = !Util.ConvertToBoolean(dr["Active"]);
                        dvs.ShowAsGrid = Util.ConvertToBoolean(dr["ShowAsGrid"]);
                        dvs.IsDefault = Util.ConvertToBoolean(dr["IsDefault"]);
                        dvs.Properties = new ViewPropertyCollection();
                        if (ds.Tables["Objects_Views"].Columns.Contains("WebApi_CanView"))
                        {
                            dvs.WebApiCanView = Util.ConvertToBoolean(dr["WebApi_CanView"]);
                        }
                        if (ds.Tables["Objects_Views"].Columns.Contains("PrimaryKeys"))
                        {
                            // PrimaryKeys arrives as pipe-separated text, such as "Id|Line", and
                            // is split into an array; it is left unset when the column is absent.
                            dvs.PrimaryKeys = dr["PrimaryKeys"].ToString().Split('|');
                        }

                        // Selects the property rows for the current view and numbers them "0", "1"
                        // and so on in view order as dictionary keys.
                        vw.RowFilter = $"ObjectName='{ObjectName}' and ViewName='{dr["ViewName"]}'";
                        int i = 0;
                        foreach (DataRowView drv in vw)
                        {
                            ViewProperty prop = new ViewProperty();
                            prop.ObjectPropertyName = drv["ObjectPropertyName"].ToString();
                            prop.PropertyName = drv["PropertyName"].ToString();
                            prop.ObjectPath = drv["ObjectPath"].ToString();
                            prop.Order = Convert.ToInt32(drv["Order"]);
                            prop.Label = drv["Label"].ToString();
                            dvs.Properties.Add(i.ToString(), prop);
                            i++;
                        }
                        _DataViewList.Add(dvs);
                    }
                }
                else
                {
                    throw Connection.LastException;
                }
                // The flag is set only after every view was added. A false result throws the
                // connection's LastException, which is rewrapped as fatal, and the flag stays
                // false.
                _DataViewsLoaded = true;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error Obtaining DataViews.", LocalizedException.SeverityTypes.Fatal);
            }
            finally
            {
                ds.Dispose();
                Connection.Close();
            }
        }

        /// <summary>
        /// Loads object templates collection
        /// </summary>
        private void _loadTemplatesCollection(string lang)
        {
            DataManager Connection = null;
            Template template;
            BaseCollection parameters = new BaseCollection();
            DataSet ds = new DataSet();
            TemplatesCollection templatesCollection = new TemplatesCollection();
            // Drops any cached entry for this language before loading, so a direct reload replaces
            // it; the new collection is added only after both result sets were read.
            if (_LoadedTemplates.ContainsKey(lang))
            {
                _LoadedTemplates.Remove(lang);
            }

            try
            {
                Connection = new DataManager("ConfConnectionString");
                parameters.Add("ObjectName", ObjectName);

                if (Connection.ExecuteStoredResult("pNet_LoadObjectTemplatesCollection", parameters, ref ds, "Templates,Groups"))
                {
                    foreach (DataRow dr in ds.Tables["Templates"].Rows)
                    {
                        template = new Template();
                        template.Id = dr["TemplateId"].ToString();
                        template.ObjectName = dr["ObjectName"].ToString();
                        template.TemplateType = dr["TypeId"].ToString();
                        template.Description = dr["Descrip"].ToString();
                        template.Body = dr["Body"].ToString();
                        template.DataViewName = dr["ViewName"].ToString();
                        template.WhereSentence = dr["WhereSentence"].ToString();
                        template.Header = dr["Header"].ToString();
                        template.Footer = dr["Footer"].ToString();
                        template.Empty = dr["Empty"].ToString();
                        template.ModuleClass = dr["ModuleClass"].ToString();
                        template.IsDefault = Util.ConvertToBoolean(dr["IsDefault"].ToString());
                        if (dr.Table.Columns.Contains("UserDefinedGroups"))
                            template.UserDefinedGroups = Util.ConvertToBoolean(dr["UserDefinedGroups"].ToString());
                        templatesCollection.Add(template);
                    }
                      
                    // Group rows attach to their template by TemplateId, under their GroupField,
                    // in both Groups and GroupList, so each group is reachable from both
                    // collections.
                    foreach (DataRow dr in ds.Tables["Groups"].Rows)
                    {
                        TemplateGroup tmplGrp = new TemplateGroup {GroupField = dr["GroupField"].ToString(),
                            Header = dr["Header"].ToString(),
                            Footer = dr["Footer"].ToString(),
                            Order = Convert.ToInt32(dr["Order"]),
                            OrderMode = dr["OrderType"].ToString()
                        };
                        if (dr.Table.Columns.Contains("Label"))
                            tmplGrp.Label = dr["Label"].ToString();
                        if (dr.Table.Columns.Contains("UserDefault"))
                            tmplGrp.UserDefault = Util.ConvertToBoolean(dr["UserDefault"].ToString());
                        templatesCollection[dr["TemplateId"].ToString()].Groups.Add(
                            tmplGrp.GroupField,
                            tmplGrp);
                        templatesCollection[dr["TemplateId"].ToString()]
                            .GroupList.Add(tmplGrp.GroupField, tmplGrp);
                    }
                }
                else
                {
                    throw Connection.LastException;
                }
                // The cache gets its entry only on success; a false result throws the connection's
                // LastException and leaves the language uncached, so the next Templates read tries
                // again.
                _LoadedTemplates.Add(lang, templatesCollection);
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error Obtaining {0} Form Templates.", new string[] { _ObjectName });
            }
            finally
            {
                ds.Dispose();
                Connection.Close();
            }
        }

        /// <summary>
        /// Empties the field collection and every cached column list, then loads fields again. It
        /// does not take FieldsLock and does not touch _Properties, so properties built earlier
        /// still reflect the old fields until they are reloaded.
        /// </summary>
        public void ReloadFields()
        {
            _Fields.Clear();
            _FieldString.Clear();
            _LoadFields();
        }

        /// <summary>
        /// Loads field collection for an object
        /// </summary>
        private void _LoadFields()
        {
            // Loads the main table's visible columns, then the main table's column defaults, then
            // the columns and defaults of each additional table. Because the main table's columns
            // are added first, a name that also exists in an additional table keeps the main
            // table's field.
            DataManager Connection = new DataManager(ConnStringId);
            DataManager conn = new DataManager("ConfConnectionString");
            try
            {
                //Load table fields
                DataTable dtSchema = Connection.GetObjectSchema(TableName, Schema);

                foreach (DataRow aRow in dtSchema.Rows)
                {
                    // A column is included when its IsHidden value is DBNull or false.
                    if (aRow["IsHidden"].Equals(System.DBNull.Value) || !Util.ConvertToBoolean(aRow["IsHidden"]))
                    {
                        bool IsKey;
                        // With no view keys the schema's IsKey flag decides. Otherwise a column is
                        // a key only if its name equals one of the pipe-separated names, ignoring
                        // case: for "orderid|Line", the column "OrderId" is a key.
                        if (Util.IsBlank(_ViewKeys))
                        {
                            IsKey = Util.ConvertToBoolean(aRow["IsKey"]);
                        }
                        else
                        {
                            string[] arKeys = _ViewKeys.Split('|');
                            IsKey = false;
                            for (int i = 0; i <= arKeys.GetUpperBound(0); i++)
                            {
                                if (arKeys[i].ToLower() == aRow["ColumnName"].ToString().ToLower())
                                {
                                    IsKey = true;
                                    break;
                                }
                            }
                        }
                        // Each FieldSettings is built from the schema row with the main Schema and
                        // _TableName. The provider type code is mapped through GetStandardDbType
                        // to a DbType, and _loadType resolves the DataType text to a .NET type.
                        FieldSettings aField = new FieldSettings(
                            Connection,
                            aRow["ColumnName"].ToString(),
                            Schema,
                            IsKey,
                            Util.ConvertToBoolean(aRow["IsAutoIncrement"]),
                            Util.ConvertToBoolean(aRow["AllowDBNull"].ToString()),
                            _loadType(aRow["DataType"]),
                            Util.ConvertToBoolean(aRow["IsUnique"].ToString()),
                            _TableName,
                            Convert.ToInt32(aRow["ColumnSize"]),
                            Util.ConvertToBoolean(aRow["IsComputed"]),
                            (DbType)Connection.GetStandardDbType(Convert.ToInt32(aRow["ProviderType"])),
                            0, 0);
                        // When the schema result carries CustomDataType, that type replaces
                        // CustomFieldType, which _SetDefaultControlType reads to pick the default
                        // control.
                        if (dtSchema.Columns.Contains("CustomDataType"))
                        {
                            aField.CustomFieldType = _loadType(aRow["CustomDataType"]);
                        }
                        try
                        {
                            // The name check skips a column name that is already present, so the
                            // first occurrence wins.
                            if (!_Fields.Contains(aField.FieldName))
                                _Fields.Add(aField);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                //Load table fields defaults
                _LoadDefaults(_TableName,_ConnStringId);

                //Load here fields from Additional tables
                _LoadAdditionalFields();
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error loading Object {0} fields ", new string[] { _ObjectName.ToUpper() });
            }
            finally
            {
                if (conn != null)
                    conn.Close();

                if (Connection != null)
                {
                    Connection.Close();
                }
            }
        }

        /// <summary>
        /// For each additional table, reads its visible columns on that table's own connection and
        /// merges them into _Fields. A column whose name is already present is skipped, so the main
        /// table and earlier additional tables win. Then it loads that table's defaults.
        /// </summary>
        private void _LoadAdditionalFields()
        {
            DataManager Connection = null;
            try
            {
                // A new DataManager is created for each additional table's connection id,
                // replacing the previous one in Connection.
                foreach (ObjectAditionalTableSettings s in _AdditionalTables.Values)
                {
                    Connection = new DataManager(s.ConnStringId);

                    //Load table fields
                    DataTable dtSchema = Connection.GetObjectSchema(s.TableName, s.Schema);

                    foreach (DataRow aRow in dtSchema.Rows)
                    {
                        if (aRow["IsHidden"].Equals(System.DBNull.Value) || !Util.ConvertToBoolean(aRow["IsHidden"]))
                        {
                            bool IsKey;
                            if (Util.IsBlank(_ViewKeys))
                            {
                                IsKey = Util.ConvertToBoolean(aRow["IsKey"].ToString());
                            }
                            else
                            {
                                string[] arKeys = _ViewKeys.Split('|');
                                IsKey = false;
                                for (int i = 0; i <= arKeys.GetUpperBound(0); i++)
                                {
                                    if (arKeys[i].ToLower() == aRow["ColumnName"].ToString().ToLower())
                                    {
                                        IsKey = true;
                                        break;
                                    }
                                }
                            }
                            FieldSettings aField = new FieldSettings(
                                Connection,
                                aRow["ColumnName"].ToString(),
                                Schema,
                                IsKey,
                                Util.ConvertToBoolean(aRow["IsAutoIncrement"].ToString()),
                                Util.ConvertToBoolean(aRow["AllowDBNull"].ToString()),
                                _loadType(aRow["DataType"]),
                                Util.ConvertToBoolean(aRow["IsUnique"].ToString()),
                                s.TableName,
                                Convert.ToInt32(aRow["ColumnSize"]),
                                Util.ConvertToBoolean(aRow["IsComputed"]),
                                (DbType)Connection.GetStandardDbType(Convert.ToInt32(aRow["ProviderType"])),
                                0, 0);
                            if (dtSchema.Columns.Contains("CustomDataType"))
                            {
                                aField.CustomFieldType = _loadType(aRow["CustomDataType"]);
                            }
                            //Esto es necesario por efectividad
                            //Si es un colección de más de una tabla, entonces puede ser
                            //que alguna de las tablas ya tenga el mismo campo, y al anexarlo nuevamente
                            //da una exceción (duplicated), entonces, solo se agrega si no existe
                            if (!_Fields.Keys.Contains(aField.FieldName))
                                _Fields.Add(aField);
                        }
                    }

                    //Load additional table fields defaults
                    _LoadDefaults(s.TableName,s.ConnStringId);
                }

            }
            catch (Exception ex)
            {
                if (Connection != null)
                    Connection.Close();
                throw new LocalizedException(ex, "Error loading Object {0} fields ", new string[] { _ObjectName });
            }
        }

        /// <summary>
        /// Loads the object's processes from the "Process" result set, clearing the collection
        /// first. Optional columns fall back to empty text or false when absent, and MenuDisabled
        /// falls back to the text "False". The loaded flag is set only on success.
        /// </summary>
        private void _LoadProcessCollection()
        {
            DataManager Connection = null;
            ObjectProcess opr;
            BaseCollection parameters = new BaseCollection();
            DataSet ds = new DataSet();
            try
            {
                _Processes.Clear();
                Connection = new DataManager("ConfConnectionString");
                parameters.Add("ObjectName", ObjectName);
                if (Connection.ExecuteStoredResult("pNet_LoadObjectProcessCollection", parameters, ref ds, "Process,Params,Dependencies"))
                {
                    foreach (DataRow dr in ds.Tables["Process"].Rows)
                    {
                        opr = new ObjectProcess();
                        opr.ObjectName = dr["ObjectName"].ToString();
                        opr.ProcessName = dr["ProcessName"].ToString();
                        opr.MenuId = dr["MenuId"].ToString();
                        opr.Order = Convert.ToInt32(dr["Order"]);
                        opr.SQLEnabled = dr["SQLEnabled"].ToString();
                        opr.SQLEnabledDescrip = dr["SQLEnabledDescrip"].ToString();
                        // Columns.Contains guards each optional column, so result sets without
                        // them still load, with empty values.
                        opr.EnabledProperty = ds.Tables["Process"].Columns.Contains("EnabledProperty") ? dr["EnabledProperty"].ToString() : "" ;
                        opr._EnabledValues = ds.Tables["Process"].Columns.Contains("EnabledValues") ? dr["EnabledValues"].ToString() : "";
                        opr._DisabledValues = ds.Tables["Process"].Columns.Contains("DisabledValues") ? dr["DisabledValues"].ToString() : "";
                        opr.AdminOnly = Util.ConvertToBoolean(dr["AdminOnly"]);
                        // This is an unboxing cast, so TypeId must arrive as a boxed value of
                        // eProcessType's underlying type; any other value type throws
                        // InvalidCastException and the whole load fails.
                        opr.TypeId = (eProcessType)(dr["TypeId"]);
                        opr.ConfirmText = dr["ConfirmText"].ToString();
                        opr.ParamCount = Convert.ToInt32(dr["ParamCount"]);
                        opr.TargetId = dr["TargetId"].ToString();
                        opr.IconClass = dr["IconCSSClass"].ToString();
                        opr.IconPath = dr["IconImagePath"].ToString();
                        opr.MenuText = dr["MenuText"].ToString();
                        opr.MenuDisabled = (ds.Tables["Process"].Columns.Contains("MenuDisabled") ? dr["MenuDisabled"].ToString() : "False");
                        opr.ParentMenuId = Util.IsBlank(dr["ParentMenuId"]) ? "" : dr["ParentMenuId"].ToString();
                        opr.ParentIconClass = Util.IsBlank(dr["ParentIconCSSClass"]) ? "" : dr["ParentIconCSSClass"].ToString();
                        opr.ParentIconPath = Util.IsBlank(dr["ParentIconImagePath"]) ? "" : dr["ParentIconImagePath"].ToString();
                        opr.ParentMenuText = Util.IsBlank(dr["ParentMenuText"]) ? "" : dr["ParentMenuText"].ToString();
                        opr.BagOnly = ds.Tables["Process"].Columns.Contains("BagOnly") ? Util.ConvertToBoolean(dr["BagOnly"]) : false;
                        opr.Defaults = (ds.Tables["Process"].Columns.Contains("Defaults") ? dr["Defaults"].ToString() : "");
                        opr.ClearSelectionBag = (ds.Tables["Process"].Columns.Contains("ClearSelectionBag") ? Util.ConvertToBoolean(dr["ClearSelectionBag"]) : false);
                        opr.IconMenuClass = (ds.Tables["Process"].Columns.Contains("IconMenuClass") ? dr["IconMenuClass"].ToString() : "");
                        opr.TextMenuClass = (ds.Tables["Process"].Columns.Contains("TextMenuClass") ? dr["TextMenuClass"].ToString() : "");
                        _Processes.Add(opr);
                    }
                }
                else
                {
                    throw Connection.LastException;
                }
                // Reached only when every row was read; a false result throws the connection's
                // LastException, which is rewrapped naming the object.
                _ProcessesLoaded = true;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error Obtaining {0} processes.", new string[] { _ObjectName });
            }
            finally
            {
                ds.Dispose();
                Connection.Close();
            }
        }

        /// <summary>
        /// Loads the object's reports from one result set, clearing the collection first. Optional
        /// columns such as MaxRows and EnabledProperty fall back to 0 or empty text when absent.
        /// _ReportsLoaded is set only after all rows were added.
        /// </summary>
        private void _LoadReportCollection()
        {
            DataManager Connection = null;
            ObjectReport repr;
            BaseCollection parameters = new BaseCollection();
            DataTable dtb = new DataTable();
            try
            {
                Connection = new DataManager("ConfConnectionString");
                parameters.Add("ObjectName", ObjectName);
                _Reports.Clear();
                if (Connection.ExecuteStoredResult("pNet_LoadObjectReportsCollection", parameters, ref dtb))
                {
                    foreach (DataRow dr in dtb.Rows)
                    {
                        repr = new ObjectReport();
                        repr.ReportName = dr["ReportName"].ToString();
                        repr.ReportDescrip = dr["ReportDescrip"].ToString();
                        repr.ReportTypeId = dr["TypeId"].ToString();
                        repr.SqlEnabled = dr["SqlEnabled"].ToString();
                        repr.SQLEnabledDescrip = dtb.Columns.Contains("SqlEnabledDescrip") ? dr["SqlEnabledDescrip"].ToString() : "";
                        // MaxRows is 0 when the result set has no MaxRows column.
                        repr.MaxRows = (dtb.Columns.Contains("MaxRows") ? Convert.ToInt32(dr["MaxRows"]) : 0);
                        repr.EnabledProperty = dtb.Columns.Contains("EnabledProperty") ? dr["EnabledProperty"].ToString() : "";
                        repr._EnabledValues = dtb.Columns.Contains("EnabledValues") ? dr["EnabledValues"].ToString() : "";
                        repr._DisabledValues = dtb.Columns.Contains("DisabledValues") ? dr["DisabledValues"].ToString() : "";
                        repr.ParamCount = Convert.ToInt32(dr["ParamCount"]);
                        repr.Order = Convert.ToInt32(dr["Order"]);
                        repr.IconClass = dr["CSSClass"].ToString();
                        repr.ReportMode = OBRIVIA.priveNix.ReportMode.getReportMode(dr["ReportMode"].ToString());

                        repr.ParamsTargetId= dr["ParamsTargetId"].ToString();

                        _Reports.Add(repr);
                    }
                }
                else
                {
                    throw Connection.LastException;
                }
                _ReportsLoaded = true;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error Obtaining {0} Reports.", new string[] { _ObjectName });
            }
            finally
            {
                dtb.Dispose();
                Connection.Close();
            }
        }

        /// <summary>
        /// Resolves the DataType value from a schema row to a .NET type. When the value is not a
        /// Type instance, its text is passed to Type.GetType, which expects a name such as
        /// "System.Int32" and returns null for a name it cannot resolve. Errors are rewrapped as
        /// fatal.
        /// </summary>
        private Type _loadType(object aObj)
        {
            try
            {
                if (aObj.GetType() == typeof(Type))
                {
                    return aObj.GetType();
                }
                else
                {
                    return Type.GetType(aObj.ToString());
                }
            }
            catch(Exception ex)
            {
                throw new LocalizedException(ex, "Error in _loadType", LocalizedException.SeverityTypes.Fatal);
            }
        }

        /// <summary>
        /// Applies a table's column defaults. Each row gives a column name in position 0 and a raw
        /// default expression in position 1, which _ProcessDefault turns into a plain value. The
        /// lookup is by name only, so a column that an additional table shares with the main table
        /// gets the additional table's default, which is applied later.
        /// </summary>
        private void _LoadDefaults(string TableName ,string ConnStringId)
        {
            DataManager Connection = new DataManager(ConnStringId);
            DataTable dtDefaults = Connection.GetTableDefaults(TableName);
            try
            {
                foreach (DataRow aRow in dtDefaults.Rows)
                {
                    // Rows for columns not in _Fields, such as hidden columns that were skipped,
                    // are ignored.
                    if (_Fields.Contains(aRow[0].ToString()))
                    {
                        _Fields[aRow[0].ToString()].SetDefault(_ProcessDefault(aRow[1].ToString()));
                    }
                }
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Unable to load default values for Table  {0}", new string[] { TableName });
            }
            finally
            {
                dtDefaults.Dispose();
                if (Connection != null)
                {
                    Connection.Close();
                }
            }
        }

        /// <summary>
        /// Reduces a default expression to its plain value: ((0)) gives 0, (N'abc') gives abc, and
        /// NULL in any case gives an empty string. Any failure is rewrapped as fatal.
        /// </summary>
        public static string _ProcessDefault(string aDefault)
        {
            int position;
            string aValue = "";
            try
            {
                // The lookbehind requires that no quote appears before "as", so an "as" inside a
                // quoted literal is not taken as a prefix. RegexOptions.IgnoreCase matches "AS" as
                // well.
                Match asMatch = Regex.Match(aDefault, @"(?<=^[^']*)\bas\b", RegexOptions.IgnoreCase);
                position = asMatch.Success ? asMatch.Index : -1;
                // position must be greater than 0, so an "as" at the very start is not treated as
                // a prefix and the whole text goes through the plain branch.
                if (position > 0)
                {
                    // Strips everything up to and including the first "as", then the "(N'" prefix
                    // and any wrapping brackets, quotes, hashes and line breaks. For example
                    // "DEFAULT AS (N'abc')" gives "abc". The search is case-insensitive and only
                    // matches "as" as a whole word before any quote; "(('x'))" has no "as" and becomes x.
                    aValue = aDefault.Remove(0, position + 2).Replace("(N'", "").Trim(new char[] { '(', ')', '"', '#', '\n', '\r', '\'' }).Trim();
                }
                else
                {
                    aValue = aDefault.Replace("(N'", "").Trim(new char[] { '(', ')', '"', '#', '\n', '\r', '\'' }).Trim();
                }
                // A trailing semicolon left after trimming, as in "5;", is removed, giving 5.
                if (aValue.EndsWith(";"))
                {
                    aValue = aValue.TrimEnd(';');
                }
                // The literal null becomes an empty string, so a column whose default is NULL gets
                // no default value.
                if (aValue.ToLower() == "null")
                {
                    aValue = "";
                }
                return aValue;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Exception processing ObjectDefaults in ObjectSettings", LocalizedException.SeverityTypes.Fatal);
            }
        }

        /// <summary>
        /// Builds a string containing the columns that should be queried when
        /// the object is loaded for the given table
        /// </summary>
        private void _BuildColumnString(string aTable)
        {
            DataManager Connection = null;
            try
            {
                System.Text.StringBuilder fieldString = new System.Text.StringBuilder();
                System.Text.StringBuilder keyfieldString = new System.Text.StringBuilder();
                Connection = new DataManager(ConnStringId);
                // For the main table, the list is simply its own fields in Fields order. For
                // another table, key fields of the main table that also exist in that table come
                // first, followed by the table's own fields and then any of the columns IdDoc,
                // InsertUpdate, Usuario and FechaInsertUpdate that it has and the list lacks.
                bool ismultitable = aTable != _TableName;

                var ConnMain = new OBRIVIA.Data.DataManager(ConnStringId);
                // dtmCols holds the column names of aTable read from the database, so main-table
                // keys and the extra columns are added only when aTable really contains them.
                var dtmCols = ConnMain.DataTable(SqlResources.getColumnsTable(ConnMain.Type, aTable, Schema));

                foreach (FieldSettings aField in Fields.Values)
                {
                    // Only main-table keys are considered here; the main table's other fields are
                    // not part of another table's list. Fields of aTable that are keys themselves
                    // go to fieldString in the branch below.
                    if (aField.TableName == TableName && aField.Key && ismultitable)
                    {
                            if (dtmCols.Select("column_name='" + aField.FieldName + "'").Count() > 0)
                            {
                                if (keyfieldString.ToString() == "")
                                {
                                    keyfieldString.Append(Connection.QuoteName(aField.FieldName));
                                }
                                else
                                {
                                    keyfieldString.Append("," + Connection.QuoteName(aField.FieldName));
                                }
                            }
                    }
                    else if (aField.TableName == aTable)
                    {
                            // Columns are quoted with QuoteName and comma-separated with no
                            // spaces, so a table with fields Id and Notes gives QuoteName("Id") +
                            // "," + QuoteName("Notes").
                            if (fieldString.ToString() == "")
                            {
                                fieldString.Append(Connection.QuoteName(aField.FieldName));
                            }
                            else
                            {
                                fieldString.Append("," + Connection.QuoteName(aField.FieldName));
                            }
                        }
                    }

                // Key columns are placed in front. For a main table keyed on Id and an additional
                // table with Id and Notes, the list for that table is the quoted Id followed by
                // the quoted Notes.
                if (ismultitable)
                {
                    if (keyfieldString.ToString() != "")
                    {
                        if (fieldString.ToString() == "")
                        {
                            fieldString.Append(keyfieldString);
                        }
                        else
                        {
                            string theString = keyfieldString.ToString() + "," + fieldString.ToString();
                            fieldString.Clear();
                            fieldString.Append(theString);
                        }
                    }

                    // The presence test lower-cases the list and looks for the quoted lowercase
                    // name, so a column already listed in any case is not appended again.
                    if (!fieldString.ToString().ToLower().Contains(Connection.QuoteName("iddoc")) && dtmCols.Select("column_name='IdDoc'").Count() > 0)
                    {
                        fieldString.Append("," + Connection.QuoteName("IdDoc"));
                    }
                    if (!fieldString.ToString().ToLower().Contains(Connection.QuoteName("insertupdate")) && dtmCols.Select("column_name='InsertUpdate'").Count() > 0)
                    {
                        fieldString.Append("," + Connection.QuoteName("InsertUpdate"));
                    }
                    if (!fieldString.ToString().ToLower().Contains(Connection.QuoteName("usuario")) && dtmCols.Select("column_name='Usuario'").Count() > 0)
                    {
                        fieldString.Append("," + Connection.QuoteName("Usuario"));
                    }
                    if (!fieldString.ToString().ToLower().Contains(Connection.QuoteName("fechainsertupdate")) && dtmCols.Select("column_name='FechaInsertUpdate'").Count() > 0)
                    {
                        fieldString.Append("," + Connection.QuoteName("FechaInsertUpdate"));
                    }
                }
                // Any existing entry for the table is removed before the new one is added, so a
                // rebuild replaces the old list.
                if (_FieldString.Keys.Contains(aTable))
                {
                    _FieldString.Remove(aTable);
                }
                _FieldString.Add(aTable, fieldString.ToString());
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error building column string on Table {0}", new string[] { aTable });
            }
            finally
            {
                if (Connection != null)
                {
                    Connection.Close();
                }
            }
        }

    }
}
