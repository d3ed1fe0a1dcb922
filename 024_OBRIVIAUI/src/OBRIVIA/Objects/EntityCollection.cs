using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using OBRIVIA.Configuration.Tokens;
using OBRIVIA.Data;
using OBRIVIA.Environment;
using OBRIVIA.Exceptions;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using static OBRIVIA.Backend.Models.ui.ListControllerModel;
using static OBRIVIA.User.Interface.UserNavigateNodes;

namespace OBRIVIA.Objects
{
    /// <summary>
    /// The rows of a collection object: the rows of its default child's table that the
    /// collection's where (and the user's collection filter) selects. Each row can be had as an
    /// EntityObject of the child.
    /// </summary>
    [Serializable]
    public class EntityCollection : IEntity, IEnumerable<EntityObject>
    {
        internal string _Name;
        internal string _Where;
        internal ConfToken _ConfToken;
        internal ObjectSettings _Configuration;
        internal ObjectSettings _ChildConfiguration;
        internal DataManager _DataManager;
        internal BaseCollection _ParentDefaults = new BaseCollection();

        #region Constructors
        public EntityCollection()
        {
        }

        public EntityCollection(string CollectionName, ConfToken ConfToken) : this(CollectionName, "", ConfToken)
        {
        }

        /// <summary>
        /// The collection for the current user's token.
        /// </summary>
        public EntityCollection(string CollectionName, string Where) : this(CollectionName, Where, OBRIVIA.Web.GlobalVars.ConfToken)
        {
        }

        public EntityCollection(string CollectionName, string Where, ConfToken ConfToken)
        {
            try
            {
                _Name = CollectionName;
                _Where = Where ?? "";
                _ConfToken = ConfToken;
                _Configuration = ConfToken.ObjectsConfiguration[CollectionName];
                if (_Configuration == null)
                {
                    throw new LocalizedException("Collection {0} is not defined", CollectionName);
                }
                _ChildConfiguration = Util.IsBlank(_Configuration.DefaultChild) ? _Configuration : ConfToken.ObjectsConfiguration[_Configuration.DefaultChild];
                _DataManager = new DataManager(UserConnectionString);
            }
            catch (LocalizedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error loading collection {0} where {1}", CollectionName, Where);
            }
        }
        #endregion

        #region Properties
        public string Name => _Name;
        public string Where => _Where;
        public bool IsCollection => true;
        public ObjectSettings Configuration => _Configuration;
        public ObjectSettings ChildConfiguration => _ChildConfiguration;
        public ConfToken ConfToken => _ConfToken;
        public DataManager DataManager => _DataManager;
        public string TableName => _Source.TableName;
        public string Description => ParseString(_Configuration.Description ?? "");
        public string DeleteConfirm => ParseString(_Configuration.DeleteConfirm ?? "");

        /// <summary>
        /// Values a new child takes from the parent, when the collection is a parent's related
        /// collection.
        /// </summary>
        public BaseCollection ParentDefaults => _ParentDefaults;

        /// <summary>
        /// The user's connection the collection reads through, with its SQL context.
        /// </summary>
        public UserConnection UserConnectionString => _ConfToken.UserSecurity.ConnectionStrings[_Source.ConnStringId];

        /// <summary>
        /// The settings whose table holds the rows: the collection's own, or its child's when
        /// the collection names no table.
        /// </summary>
        private ObjectSettings _Source => Util.IsBlank(_Configuration.TableName) ? _ChildConfiguration : _Configuration;

        public int Count => _DataManager.RecordCount(SQLUtilities.RemoveOrderBy(SQLDataSentence("")));

        private bool CanView => _ConfToken.UserSecurity.CanViewCollection(_ChildConfiguration.ObjectName);
        public bool CanInsert => _ChildConfiguration.CanInsert && _ConfToken.UserSecurity.CanInsertObject(_ChildConfiguration, _Where, _DataManager);
        public bool CanUpdate => _ChildConfiguration.CanUpdate && _ConfToken.UserSecurity.CanUpdateObject(_ChildConfiguration, _Where, _DataManager);
        public bool CanDelete => _ChildConfiguration.CanDelete && _ConfToken.UserSecurity.CanDeleteObject(_ChildConfiguration, _Where, _DataManager);

        /// <summary>
        /// The i-th object of the collection, in the collection's order.
        /// </summary>
        public EntityObject this[int Index]
        {
            get
            {
                DataTable dt = _DataManager.DataTable(SQLDataSentence(""));
                return _Object(dt.Rows[Index]);
            }
        }

        public IEnumerator<EntityObject> GetEnumerator()
        {
            DataTable dt = _DataManager.DataTable(SQLDataSentence(""));
            foreach (DataRow row in dt.Rows)
            {
                yield return _Object(row);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private EntityObject _Object(DataRow row)
        {
            List<string> conds = new List<string>();
            foreach (string key in _ChildConfiguration.KeyFields)
            {
                FieldSettings fs = _ChildConfiguration.Fields[key];
                conds.Add(_ChildConfiguration.TableName + "." + key + "=" + SQLUtilities.FormatField(fs.FieldType, row[key], _DataManager.Type));
            }
            return new EntityObject(_ChildConfiguration.ObjectName, string.Join(" AND ", conds), _ConfToken, _DataManager);
        }
        #endregion

        #region SQL
        /// <summary>
        /// The where that selects the collection's rows: the collection's where and the user's
        /// collection filter for the child.
        /// </summary>
        public string GetWhere(eWhereType WhereType)
        {
            string where = _Where;
            string security = _ConfToken.UserSecurity.GetCollectionVisibleFilter(_ChildConfiguration.ObjectName);
            if (!Util.IsBlank(security))
                where = Util.IsBlank(where) ? security : "(" + where + ") AND (" + security + ")";
            if (WhereType == eWhereType.ForNavigation)
                where = where.Replace(_Source.TableName + ".", "[" + _Source.TableName + "].");
            return where;
        }

        /// <summary>
        /// Select of the collection's rows, ordered by OrderBy or else by the object's order.
        /// </summary>
        public string SQLDataSentence(string OrderBy)
        {
            string sql = _Source.SQL;
            string where = GetWhere(eWhereType.Table);
            if (!Util.IsBlank(where))
                sql = SQLUtilities.AddWhere(sql, where, true);
            string order = !Util.IsBlank(OrderBy) ? OrderBy : _Source.OrderBy;
            if (!Util.IsBlank(order))
                sql = SQLUtilities.addOrderBy(sql, order);
            return sql;
        }

        /// <summary>
        /// Select of the keys (and unique identifier) of the collection's rows.
        /// </summary>
        public string GetIdentifierSQL()
        {
            List<string> cols = new List<string>();
            foreach (string key in _ChildConfiguration.KeyFields)
                cols.Add(_DataManager.QuoteName(key));
            if (!Util.IsBlank(_ChildConfiguration.UniqueIdentifier) && !_ChildConfiguration.KeyFields.Contains(_ChildConfiguration.UniqueIdentifier))
                cols.Add(_DataManager.QuoteName(_ChildConfiguration.UniqueIdentifier));
            string sql = "Select " + string.Join(",", cols) + " From " + _Source.TableName;
            string where = GetWhere(eWhereType.Table);
            return Util.IsBlank(where) ? sql : SQLUtilities.AddWhere(sql, where, true);
        }

        /// <summary>
        /// Replaces the user's context variables ({{var}}) and the parent defaults ({Key}).
        /// </summary>
        public string ParseString(string str, bool onlyIfNotBlank = false)
        {
            if (str == null)
                return null;
            return Util.ParseString(_ConfToken.UserSecurity.ParseDefaultVars(str), _ParentDefaults, onlyIfNotBlank);
        }
        #endregion

        #region Data
        /// <summary>
        /// One page of the collection's rows (Page from 0; PageSize 0 for all), with Filter
        /// added to the collection's where. ignoreSecurity leaves out the user's collection
        /// filter.
        /// </summary>
        public DataTable GetPageData(int Page, int PageSize, string Filter, bool WithDescrips, string OrderBy, bool ignoreSecurity, bool IsDefined = false)
        {
            if (!ignoreSecurity && !CanView)
            {
                throw new UnauthorizedAccessException("Access denied to collection " + _Name);
            }
            string sql = ignoreSecurity ? _Source.SQL : null;
            if (sql == null)
            {
                sql = SQLDataSentence(OrderBy);
            }
            else
            {
                if (!Util.IsBlank(_Where)) sql = SQLUtilities.AddWhere(sql, _Where, true);
                string order = !Util.IsBlank(OrderBy) ? OrderBy : _Source.OrderBy;
                if (!Util.IsBlank(order)) sql = SQLUtilities.addOrderBy(sql, order);
            }
            if (!Util.IsBlank(Filter))
                sql = SQLUtilities.AddWhere(sql, Filter, true);
            return _DataManager.DataTable(sql, Page, PageSize);
        }

        public DataTable GetPageData(int Page, int PageSize, bool WithDescrips, string OrderBy, bool ignoreSecurity, bool IsDefined)
        {
            return GetPageData(Page, PageSize, "", WithDescrips, OrderBy, ignoreSecurity, IsDefined);
        }

        public ObjectPropertyCollection Properties()
        {
            return _ChildConfiguration.Properties;
        }

        /// <summary>
        /// Deletes every object of the collection; stops at the first that fails.
        /// </summary>
        public bool Delete(bool doAudits = true)
        {
            foreach (EntityObject o in this.ToList())
            {
                if (!o.Delete(doAudits))
                    return false;
            }
            return true;
        }
        #endregion

        #region Views
        private ObjectDataViewSettings _View(string ViewName)
        {
            if (!_Configuration.DataViews.ContainsKey(ViewName))
            {
                throw new LocalizedException("View {0} not found in collection {1}", ViewName, _Name);
            }
            return _Configuration.DataViews[ViewName];
        }

        private DataManager _ViewDataManager(string ViewName)
        {
            string cnn = _View(ViewName).ConnStringId;
            if (Util.IsBlank(cnn) || cnn == _Source.ConnStringId)
                return _DataManager;
            return new DataManager(_ConfToken.UserSecurity.ConnectionStrings[cnn]);
        }

        /// <summary>
        /// The SQL of one of the collection's data views, with the collection's where (unless
        /// the view or the call says NoFilter), where and order.
        /// </summary>
        public string buildSQLViewSentence(string ViewName, string where, string order = "", bool NoFilter = false)
        {
            return _BuildView(ViewName, where, order, null, null, NoFilter);
        }

        private string _BuildView(string ViewName, string where, string order, string manualFilter, KeyValuePairs[] Defaults, bool NoFilter)
        {
            ObjectDataViewSettings view = _View(ViewName);
            string sql = ParseString(view.SQL);
            if (Defaults != null)
                sql = _ConfToken.UserSecurity.ParseKeyPairsValues(sql, Defaults);
            if (!NoFilter && !view.NoFilter)
            {
                string cwhere = GetWhere(eWhereType.Table);
                if (!Util.IsBlank(cwhere))
                    sql = SQLUtilities.AddWhere(sql, cwhere, true);
            }
            if (!Util.IsBlank(where))
                sql = SQLUtilities.AddWhere(sql, where, true);
            if (!Util.IsBlank(manualFilter))
                sql = SQLUtilities.AddWhere(sql, manualFilter, true);
            string orderBy = !Util.IsBlank(order) ? order : view.OrderBy;
            if (!Util.IsBlank(orderBy))
                sql = SQLUtilities.addOrderBy(sql, orderBy);
            return sql;
        }

        public DataTable GetDataView(string ViewName, int off = 0, int lim = 0, string where = "", string order = "", string manualFilter = null, KeyValuePairs[] Defaults = null)
        {
            return _ViewDataManager(ViewName).DataTable(_BuildView(ViewName, where, order, manualFilter, Defaults, false), off, lim);
        }

        public DataTable GetDataView(string ViewName, int off, int lim, string where, string order, KeyValuePairs[] Defaults)
        {
            return GetDataView(ViewName, off, lim, where, order, null, Defaults);
        }

        public int GetDataViewCount(string ViewName, string where = "")
        {
            return _ViewDataManager(ViewName).RecordCount(SQLUtilities.RemoveOrderBy(_BuildView(ViewName, where, "", null, null, false)));
        }

        /// <summary>
        /// Columns of a data view, as read from a query that returns no rows.
        /// </summary>
        public List<SQLUtilities.FieldData> GetDataViewSchema(string ViewName)
        {
            DataTable dt = _ViewDataManager(ViewName).DataTable(_BuildView(ViewName, "1=0", "", null, null, true));
            return dt == null ? null : SQLUtilities.GetTableSchema(dt);
        }

        /// <summary>
        /// Name and description of the collection's data views.
        /// </summary>
        public BaseCollection GetBasicViewList()
        {
            BaseCollection ret = new BaseCollection();
            foreach (ObjectDataViewSettings v in _Configuration.DataViews.Values)
            {
                if (!v.Inactive)
                    ret[v.Name] = v.Description;
            }
            return ret;
        }
        #endregion

        #region Templates and toolbars
        public TemplatesCollection GetTemplateList(string TemplateType)
        {
            return EntityObject.TemplateList(_Configuration, _ConfToken, TemplateType);
        }

        public BaseCollection GetBasicTemplateList(string TemplateType)
        {
            return EntityObject.BasicTemplateList(GetTemplateList(TemplateType));
        }

        public Template GetTemplate(string TemplateId)
        {
            if (!_Configuration.Templates.ContainsKey(TemplateId))
            {
                throw new LocalizedException("Template {0} not found in collection {1}", TemplateId, _Name);
            }
            return _Configuration.Templates[TemplateId].Clone();
        }

        /// <summary>
        /// A list template with one page of the collection's rows (from its data view, if it
        /// names one) in TableData; WithoutData leaves TableData for the caller to fill.
        /// </summary>
        public Template GetTemplate(string TemplateId, bool WithoutData, ref List<galtaVex.PropertyOrder> OrderInfo, int Page, int PageSize, string AdditionalWhere, Dictionary<string, TemplateGroup> GroupsInfo = null, KeyValuePairs[] Defaults = null)
        {
            Template t = GetTemplate(TemplateId);
            return _Fill(t, WithoutData, ref OrderInfo, Page, PageSize, AdditionalWhere, null, GroupsInfo, Defaults);
        }

        public Template GetTemplateType(string TemplateType, int Page, int PageSize, string AdditionalWhere, List<galtaVex.PropertyOrder> OrderInfo, string ViewId = null, bool WithoutData = false, Dictionary<string, TemplateGroup> GroupsInfo = null, KeyValuePairs[] Defaults = null)
        {
            Template source = EntityObject._DefaultOfType(GetTemplateList(TemplateType), TemplateType);
            Template t = source == null ? _GenericTemplate(TemplateType) : source.Clone();
            return _Fill(t, WithoutData, ref OrderInfo, Page, PageSize, AdditionalWhere, ViewId, GroupsInfo, Defaults);
        }

        /// <summary>
        /// With none of the type, the generic template: the type's default template
        /// (EnvironmentSettings.DefaultTemplates), as List builds it for a module with no collection.
        /// </summary>
        private Template _GenericTemplate(string TemplateType)
        {
            Template t = new Template { Id = "generic", ObjectName = _Name, TemplateType = TemplateType };
            if (_ConfToken.EnvironmentSettings.DefaultTemplates.TryGetValue(TemplateType, out DefaultTemplate d))
            {
                t.Body = d.Body;
                t.Header = d.Header;
                t.Footer = d.Footer;
                t.Description = d.Description;
            }
            return t;
        }

        /// <summary>
        /// The generic editable list: every property of the child as a column and one page of
        /// the rows.
        /// </summary>
        public Template GetDefaultEditListTemplate(int Page = 0, int PageSize = 0, string AdditionalWhere = "", List<galtaVex.PropertyOrder> OrderInfo = null, string ViewId = "")
        {
            Template t = new Template { Id = "editlist", ObjectName = _Name, TemplateType = "editlist", Description = Description };
            foreach (ObjectProperty p in Properties().Values)
            {
                if (_ConfToken.UserSecurity.CanViewProperty(_ChildConfiguration.ObjectName, p.Name))
                    t.TableColumns[p.Name] = p.Label;
            }
            return _Fill(t, false, ref OrderInfo, Page, PageSize, AdditionalWhere, ViewId, null, null);
        }

        private Template _Fill(Template t, bool WithoutData, ref List<galtaVex.PropertyOrder> OrderInfo, int Page, int PageSize, string AdditionalWhere, string ViewId, Dictionary<string, TemplateGroup> GroupsInfo, KeyValuePairs[] Defaults)
        {
            if (GroupsInfo != null)
            {
                t.Groups = GroupsInfo.ToDictionary(g => g.Key, g => (ITemplateGroup)g.Value);
            }
            t.PageSize = PageSize;
            if (WithoutData)
                return t;
            List<galtaVex.PropertyOrder> orders = t.GetOrderBy(ref OrderInfo);
            string order = string.Join(",", orders.Select(o => _DataManager.QuoteName(o.PropertyName) + (o.Asc ? " asc" : " desc")));
            string viewName = !Util.IsBlank(ViewId) ? ViewId : t.DataViewName;
            string where = AdditionalWhere;
            if (!Util.IsBlank(t.WhereSentence))
                where = Util.IsBlank(where) ? ParseString(t.WhereSentence) : "(" + where + ") AND (" + ParseString(t.WhereSentence) + ")";
            DataTable dt;
            string sql;
            if (!Util.IsBlank(viewName))
            {
                sql = _BuildView(viewName, where, order, null, Defaults, false);
                dt = _ViewDataManager(viewName).DataTable(sql, Page, PageSize);
            }
            else
            {
                sql = SQLDataSentence(order);
                if (!Util.IsBlank(where))
                    sql = SQLUtilities.AddWhere(sql, where, true);
                dt = _DataManager.DataTable(sql, Page, PageSize);
            }
            t.TableData = SQLUtilities.DataTableToList(dt, _ConfToken);
            t.TableSQL = new OBRIVIA.Utilities.Cryptography.Encryption().Encrypt(sql);
            return t;
        }

        /// <summary>
        /// A copy of a toolbar for this collection, each button aimed at the collection and
        /// disabled where its SQLEnabled does not hold.
        /// </summary>
        public ModuleToolbar GetToolBar(ModuleToolbar Toolbar, KeyValuePairs[] Defaults = null)
        {
            return EntityObject.ToolBar(this, () => _Where, _Source.ConnStringId, Toolbar, Defaults);
        }
        #endregion

        #region Navigation and reports
        public NavigationNode NavigationNode(eNodeType NodeType, KeyValuePairs[] Defaults = null)
        {
            return new NavigationNode
            {
                NodeId = _Name + "-" + NodeType.ToString(),
                Title = Description,
                Descrip = Description,
                IconClass = _Configuration.IconClass,
                Type = NodeType,
                ObjectName = _Name,
                ObjectWhere = _Where,
                Defaults = Defaults == null ? "" : JsonConvert.SerializeObject(Defaults),
                ObjectDefaults = _ParentDefaults,
                HelpId = _Configuration.HelpId
            };
        }

        public OBRIVIA.priveNix.JSONCrystalReportDocument GetCrystalReportDocument(string ReportName, string Filter, OBRIVIA.priveNix.ReportMode.eReportModes ReportMode, List<KeyValuePairs> Params = null)
        {
            return EntityObject._ReportDocument(this, ReportName, Util.IsBlank(Filter) ? GetWhere(eWhereType.Table) : Filter, ReportMode, Params);
        }
        #endregion

        /// <summary>
        /// The collection's processes that the user may run; with a process name, only that one.
        /// </summary>
        public ObjectProcessCollection ProcessCollection(string ProcessName = null)
        {
            return EntityObject.ProcessCollection(_Configuration, _ConfToken, ProcessName);
        }

        /// <summary>
        /// The collection's reports that the user may print; with a report name, only that one.
        /// </summary>
        public ObjectReportCollection Reports(string ReportName = null)
        {
            return EntityObject.Reports(_Configuration, _ConfToken, ReportName);
        }
    }
}
