/*
 * Builds a user's navigation menu as a tree of NavigationNode objects from the rows that the
 * pNet_LoadNodes stored procedure returns, and keeps only the nodes the UserSecurityConfig lets
 * through. The loaders share one DataView over those rows and walk it recursively. Each call sets
 * the view's RowFilter to the rows it needs, maps each row to a node, checks security, and
 * descends into that node's ChildNodes until MaxNodeLevel is reached. A node of type
 * AutoGenerateObjects acts as a template: its SQL is filled from a data row and run on its own
 * connection, and each result row becomes a node in the template's place. The public methods open
 * a configuration DataManager, call the loaders and close it, and deleteNode and relocateNode
 * rebuild both stored trees through refreshNodes after changing the database.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using OBRIVIA.Data;
using OBRIVIA.priveNix;
using OBRIVIA.Localization;
using OBRIVIA.Security;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Exceptions;
using OBRIVIA.galriTia;
using static OBRIVIA.priveNix.ReportMode;

namespace OBRIVIA.User.Interface
{
    /// <summary>
    /// Groups the enums and nested types of the navigation model and holds no state of its own.
    /// </summary>
    [Serializable]
    public class UserNavigateNodes
    {
        #region "Enums"

        /// <summary>
        /// Each member is tied by StringValue to the text stored in a node row's TypeId column, so
        /// StringEnum.Parse turns for example "report" into ReportLink, and NavigationNode.StrType
        /// maps back to the text.
        /// </summary>
        public enum eNodeType
        {
            [StringValue("action")] ActionNode,
            [StringValue("group")] GroupNode,
            [StringValue("text")] TextNode,
            [StringValue("object")] ObjectLink,
            [StringValue("process")] ProcessLink,
            [StringValue("report")] ReportLink,
            [StringValue("page")] PageLink,
            [StringValue("external_page")] ExternalPage,
            [StringValue("auto")] AutoGenerateObjects,
            [StringValue("master_table")] MasterTable,
            [StringValue("wc")] WebComponent,
            [StringValue("help")] HelpLink,
            [StringValue("separator")] Separator,
            [StringValue("activities")] ActivitesScreen,
            [StringValue("reportviewer")] ReportViewerScreen,
            [StringValue("relations")] RelationsScreen,
            [StringValue("entity")] EntityScreen
        }

        /// <summary>
        /// Kind of file a plugin entry points to, script or stylesheet.
        /// </summary>
        public enum ePluginType
        {
            Js,
            Css,
        }
        #endregion

        /// <summary>
        /// Holds one interface's settings and its two navigation trees, which
        /// _loadMainNavigationNodes and _loadNavigationNodes fill and refreshNodes clears and
        /// rebuilds.
        /// </summary>
        [Serializable]
        public class UserInterface
        {

            /// <summary>
            /// Tree rooted at MainNavigateId; it stays empty when that id is blank.
            /// </summary>
            public NavigationNodes MainNavigationNodes = new NavigationNodes();

            /// <summary>
            /// Tree rooted at NavigateId, loaded the same way as MainNavigationNodes.
            /// </summary>
            public NavigationNodes NavigationNodes = new NavigationNodes();

            public ArrayList JSCollection = new ArrayList();

            public ArrayList Plugins = new ArrayList();

            /// <summary>
            /// Depth limit compared with NodeLevel, where the roots of a load are level 0. In
            /// _loadNodes and _loadSQLNodes a node at level 9 still loads children at level 10, but
            /// a node at level 10 is added without children. In _loadNode the same test also
            /// decides whether the node itself is added.
            /// </summary>
            private const int MaxNodeLevel = 10;

            public string InterfaceName;

            public string Logo;

            public string Skin;

            public string Script;

            public string Style;

            public string MainNavigateId;

            public string NavigateId;

            public string StartUpPageName;

            public int DefaultPageSize;

            public int DefaultDropDownRows;


            /// <summary>
            /// Running number behind the "auto_N" ids given to SQL-generated nodes that have no
            /// NodeId column. Nothing here resets it, so ids keep growing across refreshes of one
            /// instance and stay distinct within a collection keyed by NodeId.
            /// </summary>
            private int Count;

            #region " Private Methods "

            /// <summary>
            /// Fills MainNavigationNodes using the caller's DataManager and does not clear the
            /// collection first; refreshNodes clears it before calling.
            /// </summary>
            internal void _loadMainNavigationNodes(UserSecurityConfig aUserSecurityConfig, DataManager aDataManager)
            {
                if (Util.IsBlank(MainNavigateId)) return;

                DataView tbNodes;
                DataTable dtNodes = new DataTable();
                BaseCollection htParameters = new BaseCollection();
                // The procedure receives the root id, and _loadNode then filters the returned rows
                // by NodeId, so the result must contain the root's own row for anything to load.
                htParameters.Add("NodeId", MainNavigateId);

                aDataManager.ExecuteStoredResult("pNet_LoadNodes", htParameters, ref dtNodes);
                tbNodes = new DataView(dtNodes);
               // HideAutoSQLNodes is false, so template nodes in this tree are always expanded
               // into generated nodes.
               _loadNode(MainNavigationNodes, MainNavigateId, aUserSecurityConfig, aDataManager, tbNodes, false);
            }

            /// <summary>
            /// Same flow as _loadMainNavigationNodes, but for NavigateId and the NavigationNodes
            /// tree.
            /// </summary>
            internal void _loadNavigationNodes(UserSecurityConfig aUserSecurityConfig, DataManager aDataManager)
            {
                if (Util.IsBlank(NavigateId)) return;

                DataView tbNodes;
                DataTable dtNodes = new DataTable();
                BaseCollection htParameters = new BaseCollection();

                htParameters.Add("NodeId", NavigateId);
                aDataManager.ExecuteStoredResult("pNet_LoadNodes", htParameters, ref dtNodes);
                tbNodes = new DataView(dtNodes);

                _loadNode(NavigationNodes, NavigateId, aUserSecurityConfig, aDataManager, tbNodes, false);
            }


            /// <summary>
            /// Retorna un nodo que informa el error ocurrido al cargar el nodo parenId
            /// </summary>
            private NavigationNode _getErrorNode(Exception ex, string ParentId, int NodeLevel)
            {
                // Builds a plain TextNode that reuses the failing parent's NodeId. Its Descrip
                // takes the inner exception's message when there is one, otherwise the exception's
                // own, followed by the parent id, for example "Timeout ParentId=n5".
                return new NavigationNode()
                {
                    NodeLevel = NodeLevel,
                    Title = "Node Error",
                    Type = eNodeType.TextNode,
                    IconClass = "flx-icon icon-warning",
                    NodeId = ParentId,
                    IconPath = "",
                    Descrip = (ex.InnerException ?? ex).Message + " ParentId=" + ParentId

                };
            }

            /// <summary>
            /// Loads one node and its subtree into Nodes. With a NodeId the view is filtered to
            /// that id; with a blank NodeId no filter is set, so every row the view currently
            /// exposes is treated as a root. Unlike _loadNodes it reads neither Order nor Descrip
            /// and does not evaluate SQLEnabled, and any failure is rethrown as a
            /// LocalizedException naming NodeId.
            /// </summary>
            private void _loadNode(NavigationNodes Nodes, string NodeId, UserSecurityConfig aUserSecurityConfig, DataManager aDataManager, DataView tbNodes, bool HideAutoSQLNodes, int NodeLevel = 0)
            {
                try
                {
                    NavigationNode node;
                    if (!Util.IsBlank(NodeId))
                        tbNodes.RowFilter = "nodeId=" + SQLUtilities.FormatField(typeof(string), NodeId, eDBType.Unknown, true);

                    foreach (DataRowView row in tbNodes)
                    {
                        node = new NavigationNode();
                        node.NodeLevel = NodeLevel;

                        // A fresh Translator is created for each row, and titles are translated in
                        // the Node_Text area.
                        var _tr = new Translator();
                        node.NodeId = row["NodeId"].ToString();
                        node.ParentNodeId = row["ParentNodeId"].ToString();
                        node.Title = _tr.Translate(row["Title"].ToString(), eTranslation_Areas.Node_Text);
                        node.IconClass = row["IconClass"].ToString();
                        node.IconPath = row["ImagePath"].ToString();
                        node.Params = row["Params"].ToString();
                        node.Type = (eNodeType)StringEnum.Parse(typeof(eNodeType), row["TypeId"].ToString(), true);
                        node.TargetId = row["TargetId"].ToString();
                        node.ProcessName = row["ProcessName"].ToString();
                        node.PageTypeId = row["PageTypeId"].ToString();

                        // PresetName is optional in the row set; when the column is absent the
                        // field stays null.
                        if (row.Row.Table.Columns.Contains("PresetName"))
                            node.PresetName = row["PresetName"].ToString();
                        node.PageName = row["PageName"].ToString();
                        node.ReportName = row["ReportName"].ToString();
                        node.ReportWhere = row["ReportWhere"].ToString();
                        node.HelpId = row["HelpId"].ToString();
                        node.ObjectName = row["ObjectName"].ToString();
                        // ObjectWhere and Defaults go through ParseDefaultVars while loading here,
                        // whereas _loadSQLNodes copies the same columns unchanged.
                        node.ObjectWhere = aUserSecurityConfig.ParseDefaultVars(row["ObjectWhere"].ToString());
                        node.Defaults = aUserSecurityConfig.ParseDefaultVars(row["Defaults"].ToString());
                        node.SQLConStringId = row["SQLConStringId"].ToString();
                        node.TableName = row["TableName"].ToString();
                        node.WebComponent = row["WebComponent"].ToString();
                        node.BadgeClass = row["BadgeClass"].ToString();
                        node.BadgeSQL = row["BadgeSQL"].ToString();
                        node.BadgeConStringId = row["BadgeConStringId"].ToString();
                        // Convert.ToInt32 on a DBNull value throws InvalidCastException, so a null
                        // BadgeRefresh ends the whole load through the catch below.
                        node.BadgeRefresh = Convert.ToInt32(row["BadgeRefresh"]);
                        node.cssClass = row["cssClass"].ToString();
                        node.SQLSentence = row["SQLSentence"].ToString();
                        node.Url = row["Url"].ToString();

                        if (tbNodes.Table.Columns.Contains("Enabled"))
                        {
                            node.Enabled = Util.ConvertToBoolean(row["Enabled"].ToString());
                        }


                        // ProcessHasParams is set only for a process link that has a name and a
                        // non-blank ProcessNumParameters; 2 gives true and 0 gives false.
                        // "Targetid" resolves to the TargetId column because DataTable name lookup
                        // falls back to a case-insensitive match.
                        if (node.Type == eNodeType.ProcessLink && !Util.IsBlank(node.ProcessName) && !Util.IsBlank(row["ProcessNumParameters"]))
                        {
                            node.ProcessHasParams = Convert.ToInt32(row["ProcessNumParameters"]) > 0;
                            node.TargetId = row["Targetid"].ToString();
                        }

                        // A report link with parameters takes its TargetId from
                        // ReportParamTargetid instead of TargetId, and ReportNumParameters above 0
                        // sets ReportHasParams.
                        if (node.Type == eNodeType.ReportLink && !Util.IsBlank(node.ReportName) && !Util.IsBlank(row["ReportNumParameters"]))
                        {
                            node.ReportHasParams = Convert.ToInt32(row["ReportNumParameters"]) > 0;
                            node.TargetId = row["ReportParamTargetid"].ToString();
                        }

                        // AdminOnly is read only for process links, so rows of other types never
                        // need a usable value in that column.
                        bool AdminOnly = false;
                        if (node.Type == eNodeType.ProcessLink)
                        {
                            AdminOnly = Util.ConvertToBoolean(row["AdminOnly"]);
                        }

                        // A denied node also loses its whole subtree, because children are loaded
                        // only beneath a node that has been added.
                        if (_checkNodeSecurity(node, aUserSecurityConfig, AdminOnly) && NodeLevel < MaxNodeLevel)
                        {
                            // The template itself is not added. _loadSQLNodes puts its generated
                            // nodes into this same Nodes collection, and the placeholders are
                            // filled from the template's own row.
                            if (node.Type == eNodeType.AutoGenerateObjects && !HideAutoSQLNodes)
                            {
                                node.SQLSentence = _ParseNodeSQL(node.SQLSentence, row, aUserSecurityConfig);
                                _loadSQLNodes(Nodes, node, aUserSecurityConfig, aDataManager, tbNodes, NodeLevel + 1);
                            }
                            else
                            {
                                Nodes.Add(node);
                                // Children are loaded with this row as parentRow and
                                // IncludeParentNode false, so the node's own row, which the
                                // _loadNodes filter also matches, is not repeated inside its
                                // ChildNodes.
                                _loadNodes(node.ChildNodes, node.NodeId, aUserSecurityConfig, aDataManager, row, tbNodes, false, HideAutoSQLNodes, NodeLevel + 1);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                    // Failures from nested calls are wrapped here as well, so the final message
                    // names the id this call was loading.
                    throw new LocalizedException(ex, "Error Obtaining  Navigation node NodeId {0}.", NodeId);
                }
            }

            /// <summary>
            /// Fills Nodes with the children of ParentNodeId that pass security, recursing into
            /// each one. parentRow supplies the values for {{Column}} placeholders in template SQL;
            /// when it is null the template's own row is used. IncludeParentNode decides whether
            /// the parent's own row is added at this level.
            /// </summary>
            private void _loadNodes(NavigationNodes Nodes, string ParentNodeId, UserSecurityConfig aUserSecurityConfig, DataManager aDataManager, DataRowView parentRow, DataView tbNodes, bool IncludeParentNode, bool HideAutoSQLNodes, int NodeLevel = 0)
            {
                try
                {
                    // For ParentNodeId "n1" the view shows the rows whose parentNodeId is n1 plus
                    // the n1 row itself. Recursive calls set this same shared view's filter again
                    // for their own parent.
                    tbNodes.RowFilter = "parentNodeId=" + SQLUtilities.FormatField(typeof(string), ParentNodeId, eDBType.Unknown, true) +" or NodeId=" + SQLUtilities.FormatField(typeof(string), ParentNodeId, eDBType.Unknown, true);
                    NavigationNode node;
                    var _tr = new Translator();
           
                    foreach (DataRowView row in tbNodes)
                    {
                        node = new NavigationNode();
                        node.NodeLevel = NodeLevel;

                        node.NodeId = row["NodeId"].ToString();
                        // Order is required: a DBNull converts to an empty string, and
                        // Convert.ToInt32 of an empty string throws FormatException, which reaches
                        // the catch below.
                        node.Order = Convert.ToInt32(row["Order"].ToString());
                        node.ParentNodeId = row["ParentNodeId"].ToString();
                        node.Title = _tr.Translate(row["Title"].ToString(), eTranslation_Areas.Node_Text);
                        node.IconClass = row["IconClass"].ToString();
                        node.IconPath = row["ImagePath"].ToString();
                        node.Params = row["Params"].ToString();
                        node.Type = (eNodeType)StringEnum.Parse(typeof(eNodeType), row["TypeId"].ToString(), true);
                        node.TargetId = row["TargetId"].ToString();
                        node.ProcessName = row["ProcessName"].ToString();
                        node.PageTypeId = row["PageTypeId"].ToString();

                        if (row.Row.Table.Columns.Contains("PresetName"))
                            node.PresetName = row["PresetName"].ToString();

                        node.PageName = row["PageName"].ToString();
                        node.ReportName = row["ReportName"].ToString();
                        node.ReportWhere = row["ReportWhere"].ToString();
                        node.HelpId = row["HelpId"].ToString();
                        node.ObjectName = row["ObjectName"].ToString();
                        node.ObjectWhere = aUserSecurityConfig.ParseDefaultVars(row["ObjectWhere"].ToString());
                        node.Defaults = aUserSecurityConfig.ParseDefaultVars(row["Defaults"].ToString());
                        node.SQLConStringId = row["SQLConStringId"].ToString();
                        node.TableName = row["TableName"].ToString();
                        node.WebComponent = row["WebComponent"].ToString();
                        node.BadgeClass = row["BadgeClass"].ToString();
                        node.BadgeSQL = row["BadgeSQL"].ToString();
                        node.BadgeConStringId = row["BadgeConStringId"].ToString();
                        node.BadgeRefresh = Convert.ToInt32(row["BadgeRefresh"]);
                        node.cssClass = row["cssClass"].ToString();
                        node.SQLSentence = row["SQLSentence"].ToString();
                        node.Url = row["Url"].ToString();
                        node.Descrip = row["Descrip"].ToString();

                        // These three columns are optional. Without them SQLEnabled and
                        // ConnStringId stay null and the SQL enabling step below is skipped.
                        if (row.Row.Table.Columns.Contains("SQLEnabledDescrip"))
                        { node.SQLEnabledDescrip = row["SQLEnabledDescrip"].ToString(); }

                        if (row.Row.Table.Columns.Contains("SQLEnabled"))
                        { node.SQLEnabled = row["SQLEnabled"].ToString(); }

                        if (row.Row.Table.Columns.Contains("ConnStringId"))
                        { node.ConnStringId = row["ConnStringId"].ToString(); }

                        if (row.Row.Table.Columns.Contains("Enabled"))
                        {
                            // Convert.ToBoolean on text accepts only the words true and false, so
                            // a value such as 1 raises FormatException, which reaches the catch
                            // below. _loadNode reads this column through Util.ConvertToBoolean
                            // instead.
                            node.Enabled = Convert.ToBoolean(row["Enabled"].ToString());
                        }

                        if (node.Type == eNodeType.ProcessLink && !Util.IsBlank(node.ProcessName) && !Util.IsBlank(row["ProcessNumParameters"]))
                        {
                            node.ProcessHasParams = Convert.ToInt32(row["ProcessNumParameters"]) > 0;
                            node.TargetId = row["Targetid"].ToString();
                        }

                        if (node.Type == eNodeType.ReportLink && !Util.IsBlank(node.ReportName) && !Util.IsBlank(row["ReportNumParameters"]))
                        {
                            node.ReportHasParams = Convert.ToInt32(row["ReportNumParameters"]) > 0;
                            node.TargetId = row["ReportParamTargetid"].ToString();
                        }

                        bool AdminOnly = false;
                        if (node.Type == eNodeType.ProcessLink)
                        {
                            AdminOnly = Util.ConvertToBoolean(row["AdminOnly"]);
                        }

                        // Security is decided before SQL enabling, so a granted node whose
                        // enabling query turns it off is still shown, just with Enabled false.
                        bool IsGranted = _checkNodeSecurity(node, aUserSecurityConfig, AdminOnly);

                        // The query runs only when both the query text and its connection id are
                        // present, and its result replaces any value taken from the Enabled
                        // column.
                        if (!Util.IsBlank(node.SQLEnabled) && !Util.IsBlank(node.ConnStringId))
                        {
                            node.Enabled = _checkNodeSqlEnable(node, aUserSecurityConfig);
                        }

                        if (IsGranted)
                        {
                            // The parent's own row is matched case-insensitively, so "Menu"
                            // matches "menu". It is added only when IncludeParentNode is true and
                            // is never recursed into, which keeps it from nesting inside itself.
                            if (node.NodeId.ToLower() == ParentNodeId.ToLower())
                            {
                                if (IncludeParentNode)
                                {
                                    Nodes.Add(node);
                                }
                            }
                            else if (node.Type == eNodeType.AutoGenerateObjects && !HideAutoSQLNodes)
                            {
                                // A template with blank SQL produces nothing: neither the template
                                // nor any generated node appears.
                                if (!Util.IsBlank(node.SQLSentence))
                                {
                                    // Below another node, placeholders take that node's row; at
                                    // the top of GetNodes parentRow is null, so the template's own
                                    // row supplies the values.
                                    node.SQLSentence = _ParseNodeSQL(node.SQLSentence, parentRow ?? row, aUserSecurityConfig);
                                    _loadSQLNodes(Nodes, node, aUserSecurityConfig, aDataManager, tbNodes, NodeLevel + 1);
                                }
                            }
                            else
                            {
                                Nodes.Add(node);
                                // Depth guard: children are loaded only while the current level is
                                // below MaxNodeLevel, and the added node keeps an empty ChildNodes
                                // otherwise.
                                if (NodeLevel < MaxNodeLevel)
                                    _loadNodes(node.ChildNodes, node.NodeId, aUserSecurityConfig, aDataManager, row, tbNodes, false, HideAutoSQLNodes, NodeLevel + 1);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                    throw new LocalizedException(ex, "Error _loadNodes Obtaining  Navigation nodes for parentId {0}.", ParentNodeId);
                }
            }

            /// <summary>
            /// Runs ParentNode.SQLSentence on its SQLConStringId and adds one node per result row
            /// to Nodes. If the result has NodeId and ParentNodeId columns it is treated as a whole
            /// tree, and recursion reuses the same view through childNodes. Otherwise each row gets
            /// an auto id and the template's configured children from tbNodes are loaded beneath
            /// it. Any failure becomes an error node in Nodes instead of an exception, so one
            /// failing query does not stop the rest of the menu.
            /// </summary>
            private void _loadSQLNodes(NavigationNodes Nodes, NavigationNode ParentNode, UserSecurityConfig aUserSecurityConfig, DataManager aDataManager, DataView tbNodes, int NodeLevel = 0, DataView childNodes = null)
            {
                DataManager dm = null;
                NavigationNode node;
                DataView result = new DataView();

                try
                {
                    dm = new DataManager(ParentNode.SQLConStringId);

                    bool IsChildSource = false;

                    // A disabled template runs no query, and the empty view left in result adds
                    // nothing.
                    if (ParentNode.Enabled)
                    {
                        if (childNodes == null)
                        {
                            result = new DataView(dm.DataTable(ParentNode.SQLSentence, null));
                            // Top-level rows are those whose ParentNodeId equals the template's
                            // own parent, with quotes doubled for the filter literal. For a
                            // template under "sales" with query rows (a, sales) and (b, a), a is
                            // added here and b is loaded under a by the recursive call.
                            if (result != null && result.Table.Columns.Contains("NodeId") && result.Table.Columns.Contains("ParentNodeId"))
                            {
                                IsChildSource = true;
                                result.RowFilter = string.Format("ParentNodeId='{0}'", (ParentNode.ParentNodeId ?? "").Replace("'", "''"));
                            }
                        }
                        else
                        {
                            IsChildSource = true;
                            result = childNodes;
                            // Clearing and then refiltering the caller's view selects only this
                            // node's direct children from the same query result.
                            result.RowFilter = "";
                            result.RowFilter = string.Format("ParentNodeId='{0}'", (ParentNode.NodeId ?? "").Replace("'", "''"));
                        }
                    }




                    var _tr = new Translator();
  
                    foreach (DataRowView row in result)
                    {
                        node = new NavigationNode();
                        node.NodeLevel = NodeLevel;

                        // Without id columns the ids come from Count, such as auto_0 and auto_1,
                        // and each generated node takes the template's parent so it sits beside
                        // the template's siblings.
                        if (IsChildSource)
                        {
                            node.NodeId = row["NodeId"].ToString();
                            node.ParentNodeId = row["ParentNodeId"].ToString();
                        }
                        else
                        {
                            node.NodeId = "auto_" + Count;
                            node.ParentNodeId = ParentNode.ParentNodeId;
                        }
                        node.Order = 0;

                        // Only TypeId and Title are required in the query result. Every other
                        // column is copied only when present; otherwise the field keeps its
                        // default, which is null, 0, or true for Enabled.
                        if (result.Table.Columns.Contains("Order"))
                        {
                            node.Order = Convert.ToInt32(row["Order"].ToString());
                        }

                        node.Title = _tr.Translate(row["Title"].ToString(), eTranslation_Areas.Node_Text);

                        if (result.Table.Columns.Contains("IconClass"))
                        {
                            node.IconClass = row["IconClass"].ToString();
                        }

                        if (result.Table.Columns.Contains("ImagePath"))
                        {
                            node.IconPath = row["ImagePath"].ToString();
                        }

                        if (result.Table.Columns.Contains("Params"))
                        {
                            node.Params = row["Params"].ToString();
                        }

                        node.Type = (eNodeType)StringEnum.Parse(typeof(eNodeType), row["TypeId"].ToString(), true);

                        if (result.Table.Columns.Contains("TargetId"))
                        {
                            node.TargetId = row["TargetId"].ToString();
                        }

                        if (result.Table.Columns.Contains("ProcessName"))
                        {
                            node.ProcessName = row["ProcessName"].ToString();
                        }

                        if (result.Table.Columns.Contains("PageTypeId"))
                        {
                            node.PageTypeId = row["PageTypeId"].ToString();
                        }

                        if (row.Row.Table.Columns.Contains("PresetName"))
                            node.PresetName = row["PresetName"].ToString();

                        if (result.Table.Columns.Contains("PageName"))
                        {
                            node.PageName = row["PageName"].ToString();
                        }

                        if (result.Table.Columns.Contains("ReportName"))
                        {
                            node.ReportName = row["ReportName"].ToString();
                        }

                        if (result.Table.Columns.Contains("ReportWhere"))
                        {
                            node.ReportWhere = row["ReportWhere"].ToString();
                        }

                        if (result.Table.Columns.Contains("HelpId"))
                        {
                            node.HelpId = row["HelpId"].ToString();
                        }

                        if (result.Table.Columns.Contains("ObjectName"))
                        {
                            node.ObjectName = row["ObjectName"].ToString();
                        }

                        // Unlike _loadNodes, ObjectWhere and Defaults are copied without
                        // ParseDefaultVars.
                        if (result.Table.Columns.Contains("ObjectWhere"))
                        {
                            node.ObjectWhere = row["ObjectWhere"].ToString();
                        }

                        if (result.Table.Columns.Contains("Defaults"))
                        {
                            node.Defaults = row["Defaults"].ToString();
                        }

                        if (result.Table.Columns.Contains("SQLSentence"))
                        {
                            node.SQLSentence = row["SQLSentence"].ToString();
                        }

                        if (result.Table.Columns.Contains("SQLConStringId"))
                        {
                            node.SQLConStringId = row["SQLConStringId"].ToString();
                        }

                        if (result.Table.Columns.Contains("TableName"))
                        {
                            node.TableName = row["TableName"].ToString();
                        }

                        if (result.Table.Columns.Contains("WebComponent"))
                        {
                            node.WebComponent = row["WebComponent"].ToString();
                        }

                        if (result.Table.Columns.Contains("BadgeClass"))
                        {
                            node.BadgeClass = row["BadgeClass"].ToString();
                        }

                        if (result.Table.Columns.Contains("BadgeSQL"))
                        {
                            node.BadgeSQL = row["BadgeSQL"].ToString();
                        }

                        if (result.Table.Columns.Contains("BadgeConStringId"))
                        {
                            node.BadgeConStringId = row["BadgeConStringId"].ToString();
                        }

                        if (result.Table.Columns.Contains("BadgeRefresh"))
                        {
                            node.BadgeRefresh = Convert.ToInt32(row["BadgeRefresh"]);
                        }

                        if (result.Table.Columns.Contains("cssClass"))
                        {
                            node.cssClass = row["cssClass"].ToString();
                        }

                        if (result.Table.Columns.Contains("SQLSentence"))
                        {
                            node.SQLSentence = row["SQLSentence"].ToString();
                        }

                        if (result.Table.Columns.Contains("Url"))
                        {
                            node.Url = row["Url"].ToString();
                        }

                        if (result.Table.Columns.Contains("Enabled"))
                        {
                            node.Enabled = Util.ConvertToBoolean(row["Enabled"].ToString());
                        }

                        if (result.Table.Columns.Contains("Descrip"))
                        {
                            node.Descrip = row["Descrip"].ToString();
                        }

                        // For generated process links the target comes from ProcessParamTargetid,
                        // and the two fields are set only when their columns exist.
                        if (node.Type == eNodeType.ProcessLink && !Util.IsBlank(row["ProcessName"]))
                        {
                            if (result.Table.Columns.Contains("ProcessNumParameters"))
                            {
                                node.ProcessHasParams = Convert.ToInt32(row["ProcessNumParameters"]) > 0;
                            }

                            if (result.Table.Columns.Contains("ProcessParamTargetid"))
                            {
                                node.TargetId = row["ProcessParamTargetid"].ToString();
                            }
                        }

                        if (node.Type == eNodeType.ReportLink && !Util.IsBlank(node.ReportName) && !Util.IsBlank(row["ReportNumParameters"]))
                        {
                            if (result.Table.Columns.Contains("ReportNumParameters"))
                            {
                                node.ReportHasParams = Convert.ToInt32(row["ReportNumParameters"]) > 0;
                            }

                            if (result.Table.Columns.Contains("ReportParamTargetid"))
                            {
                                node.TargetId = row["ReportParamTargetid"].ToString();
                            }
                        }


                        // Count advances for every row, granted or not, so a denied row still uses
                        // up its number and the auto ids of visible nodes can skip values.
                        Count++;

                        bool AdminOnly = false;
                        // AdminOnly is honoured only when the query returns that column; otherwise
                        // the process link is checked as if it were not admin-only.
                        if (node.Type == eNodeType.ProcessLink && result.Table.Columns.Contains("AdminOnly"))
                        {
                            AdminOnly = Convert.ToBoolean(row["AdminOnly"]);
                        }

                        if (_checkNodeSecurity(node, aUserSecurityConfig, AdminOnly))
                        {
                            Nodes.Add(node);
                            if (NodeLevel < MaxNodeLevel)
                            {
                                // The query is not run again: the same result view is passed down
                                // and refiltered by the new node's id.
                                if (IsChildSource)
                                {
                                    _loadSQLNodes(node.ChildNodes, node, aUserSecurityConfig, aDataManager, tbNodes, NodeLevel + 1, result);
                                }
                                else
                                {
                                    // Each generated node receives the template's configured child
                                    // nodes, with this result row as parentRow. A child template
                                    // whose SQL contains {{Id}} therefore gets each generated
                                    // row's Id.
                                    _loadNodes(node.ChildNodes, ParentNode.NodeId, aUserSecurityConfig, aDataManager, row, tbNodes, false, false, NodeLevel + 1);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Nodes added before the failure stay in the collection, and the error node is
                    // added after them at this level.
                    Nodes.Add(_getErrorNode(ex, ParentNode.NodeId, NodeLevel));
                }
                finally
                {
                    if (dm != null)
                        dm.Close();
                    // A view passed in as childNodes belongs to the caller and is left open.
                    if (childNodes == null)
                        result.Dispose();
                }
            }

            /// <summary>
            /// Replaces each {{Column}} with the row's value for every column of the row's table,
            /// then passes the text to ParseDefaultVars. Both steps happen only when the SQL
            /// contained "{{". With NodeId O'Hara, "where Id='{{NodeId}}'" becomes "where
            /// Id='O''Hara'".
            /// </summary>
            private string _ParseNodeSQL(string SQl, DataRowView Row, UserSecurityConfig aUserSecurityConfig)
            {
                try
                {
                    if (SQl.Contains("{{"))
                    {
                        foreach (DataColumn dc in Row.DataView.Table.Columns)
                        {
                            // Column values are inserted with single quotes doubled, so they stay
                            // valid inside the quoted literal that holds the placeholder.
                            SQl = Util.ReplaceStr(SQl, "{{" + dc.ColumnName + "}}", Row[dc.ColumnName].ToString().Replace("'", "''"));
                        }
                        SQl = aUserSecurityConfig.ParseDefaultVars(SQl);
                    }
                    return SQl;
                }
                catch (Exception Ex)
                {
                    // The message carries the SQL text as far as substitution had got when the
                    // failure happened.
                    throw new LocalizedException(Ex, "Error Parsing SQL Node against parent row. SQL :{0}", SQl);
                }
            }

            /// <summary>
            /// Checks in two stages: first the general NodesSecurity rule for the NodeId, then a
            /// rule for the node's type. A missing rule grants access, so a node with no general
            /// rule that is a PageLink absent from PagesSecurity is visible.
            /// </summary>
            private bool _checkNodeSecurity(NavigationNode Node, UserSecurityConfig securityConfig, bool AdminOnly)
            {
                // The user id is read before the try block so the error message can still name the
                // user.
                var _userId = securityConfig.UserId;
                try
                {
                   
                    bool IsGranted;
                    //General Node Security
                    if (securityConfig.NodesSecurity.Contains(Node.NodeId))
                    {
                        IsGranted = securityConfig.NodesSecurity[Node.NodeId]._CanView;
                    }
                    else
                    { //If not specified grant access.
                        IsGranted = true;
                    }
                    if (!IsGranted)
                        return false;

                    // Each case looks in its own rule set: objects by ObjectName, pages by
                    // PageName, reports by ReportName, master tables by TableName.
                    switch (Node.Type)
                    {
                        case eNodeType.ObjectLink:
                            if (securityConfig.ObjectSecurity.Contains(Node.ObjectName))
                            {
                                return securityConfig.ObjectSecurity[Node.ObjectName]._Visible;
                            }
                            else
                            {
                                return true; //If not specified grant access.
                            }

                        case eNodeType.PageLink:
                            if (securityConfig.PagesSecurity.Contains(Node.PageName))
                            {
                                return securityConfig.PagesSecurity[Node.PageName]._CanView;
                            }
                            else
                            {
                                return true; //If not specified grant access.
                            }

                        case eNodeType.ProcessLink:
                            // Non-administrators are refused admin-only processes before any
                            // process rule is consulted, and process rules are keyed by the
                            // ObjectName and ProcessName pair.
                            if (AdminOnly && !securityConfig.IsAdministrator)
                                return false;
                            if (securityConfig.ProcessSecurity.Contains(Node.ObjectName, Node.ProcessName))
                            {
                                return securityConfig.ProcessSecurity.GetProcess(Node.ObjectName, Node.ProcessName)._CanRun;
                            }
                            else
                            {
                                return true; //If not specified grant access.
                            }

                        case eNodeType.ReportLink:
                            if (securityConfig.ReportSecurity.Contains(Node.ReportName))
                            {
                                return securityConfig.ReportSecurity.GetReport(Node.ReportName)._CanPrint;
                            }
                            else
                            {
                                return true; //If not specified grant access.
                            }

                        case eNodeType.MasterTable:
                            if (securityConfig.MasterTablesSecurity.Contains(Node.TableName))
                            {
                                return securityConfig.MasterTablesSecurity[Node.TableName]._CanView;
                            }
                            else
                            {
                                return true; //If not specified grant access.
                            }
                       
                        case eNodeType.HelpLink:
                            return true; //Not checked yet
                        // The remaining types, such as text, group, separator and auto nodes, need
                        // only the general node rule.
                        default:
                            return true;

                    }
                }

                catch (Exception ex)
                {
                    throw new LocalizedException(ex, "Error in CheckNodeSecurity NodeId={0} UserId={1} Node Type={2}",Node.NodeId, _userId, Node.Type.ToString());
                }

            }

            #endregion

            #region " Public Methods "

            /// <summary> 
            ///  Returns all child nodes that belongs to parentNodeId to which the User has access rights.
            /// </summary>
            /// <param name="parentNodeId" type="string">
            ///   <para>
            ///         Parent Node Id.
            ///    </para>
            /// </param>
            /// <param name="securityConfig" type="UserSecurityConfig">
            ///   <para>
            ///         User Security Config.
            ///    </para>
            /// </param>
            /// <param name="IncludeParentNode" type="bool">
            ///   <para>
            ///         Include or not parent Node.
            ///    </para>
            /// </param>
            public NavigationNodes GetNodes(string parentNodeId, UserSecurityConfig securityConfig, bool IncludeParentNode, bool HideAutoSQLNodes)
            {
                // Uses its own configuration connection and returns a new collection, leaving the
                // instance's two trees untouched.
                DataManager dm = new DataManager("ConfConnectionString");
                DataView tbNodes = new DataView();
                NavigationNodes Nodes = new NavigationNodes();
                DataTable dtNodes = new DataTable();
                BaseCollection htParameters = new BaseCollection();

                try
                {
                    htParameters.Add("NodeId", parentNodeId);

                    dm.ExecuteStoredResult("pNet_LoadNodes", htParameters, ref dtNodes);
                    tbNodes = new DataView(dtNodes);

                    // A null parentRow means top-level templates fill their placeholders from
                    // their own rows, and the parent row itself is added only when
                    // IncludeParentNode is true.
                    _loadNodes(Nodes, parentNodeId, securityConfig, dm, null, tbNodes, IncludeParentNode, HideAutoSQLNodes, 0);
                    return Nodes;
                }
                catch (Exception ex)
                {
                    throw new LocalizedException(ex, "Error reading nodes for parent Id {0}", parentNodeId);
                }
                finally
                {
                    // The view, the table and the connection are released even on success; the
                    // returned nodes hold copied strings, not rows.
                    tbNodes.Dispose();
                    dtNodes.Dispose();
                    dm.Close();
                }
            }

            /// <summary>
            /// Deletes the node through pNet_deleteNode and then rebuilds both stored trees,
            /// returning refreshNodes' result.
            /// </summary>
            public bool deleteNode(UserSecurityConfig aUserSecurityConfig, string nodeId)
            {
                DataManager dm = new DataManager("ConfConnectionString");
                BaseCollection htParameters = new BaseCollection();
                try
                {
                    htParameters.Add("NodeId", nodeId);

                    if (dm.ExecuteStored("pNet_deleteNode", htParameters))
                    {
                        return refreshNodes(aUserSecurityConfig);
                    }
                    else
                    {
                        // A false result from ExecuteStored becomes an exception carrying the
                        // DataManager's last error, which the catch below wraps again with the
                        // node id and that message.
                        throw new InvalidOperationException(dm.LastException.Message);
                    }
                }
                catch (Exception ex)
                {
                    throw new LocalizedException(ex, "Error deleting node Id {0}.{1}", nodeId, ex.Message);
                }
                finally
                {
                    dm.Close();
                }
            }

            /// <summary>
            /// Clears and reloads both trees over one configuration connection. If the main load
            /// throws, MainNavigationNodes is left partly filled and NavigationNodes has not yet
            /// been cleared.
            /// </summary>
            public bool refreshNodes(UserSecurityConfig aUserSecurityConfig)
            {
                DataManager dm = new DataManager("ConfConnectionString");
                try
                {
                    MainNavigationNodes.Clear();
                    _loadMainNavigationNodes(aUserSecurityConfig, dm);
                    NavigationNodes.Clear();
                    _loadNavigationNodes(aUserSecurityConfig, dm);
                    return true;
                }
                catch (Exception ex)
                {
                    throw new LocalizedException(ex, "Error refreshing nodes.{0}", ex.Message);
                }
                finally
                {
                    dm.Close();
                }
            }

            /// <summary>
            /// Passes the node id, the new parent and the order to pNet_relocateNode; how order is
            /// applied is up to that procedure. A successful call triggers a full refresh.
            /// </summary>
            public bool relocateNode(UserSecurityConfig aUserSecurityConfig, string nodeId, string parentNodeId, int order)
            {
                DataManager dm = new DataManager("ConfConnectionString");
                BaseCollection htParameters = new BaseCollection();
                try
                {

                    htParameters.Add("NodeId", nodeId);
                    htParameters.Add("parentNodeId", parentNodeId);
                    htParameters.Add("order", order);

                    if (dm.ExecuteStored("pNet_relocateNode", htParameters))
                    {
                        return refreshNodes(aUserSecurityConfig);
                    }
                    else
                    {
                        throw new InvalidOperationException(dm.LastException.Message);
                    }
                }
                catch (Exception ex)
                {
                    throw new LocalizedException(ex, "Error relocating node Id {0}.{1}", nodeId, ex.Message);
                }
                finally
                {
                    dm.Close();
                }
            }

            //CargaWorkflowAreas
            public NavigationNodes GetAreaNodes(string parentAreaId)
            {
                // Returns the areas under parentAreaId as a flat list of text nodes. It does no
                // recursion, no security check and no depth tracking.
                DataManager dm = new DataManager("ConfConnectionString");
                NavigationNodes Nodes = new NavigationNodes();
                DataTable dtAreas = new DataTable();
                BaseCollection htParameters = new BaseCollection();

                try
                {

                    // The text "null", in any case, is sent to the procedure as a database null
                    // rather than as a literal id.
                    if (parentAreaId.ToLower() == "null")
                    {
                        htParameters.Add("AreaId", DBNull.Value);
                    }
                    else
                    {
                        htParameters.Add("AreaId", parentAreaId);
                    }
                    dm.ExecuteStoredResult("pNet_LoadAreaNodes", htParameters, ref dtAreas);

                    NavigationNode node;

                    var _tr = new Translator();
                    foreach (DataRow row in dtAreas.Rows)
                    {
                        node = new NavigationNode();
                        node.NodeLevel = 0;
                        node.NodeId = row["WorkflowAreaId"].ToString();
                        node.Order = 0;
                        node.ParentNodeId = row["ParentAreaId"].ToString();
                        node.Title = _tr.Translate(row["Descrip"].ToString(), eTranslation_Areas.Node_Text);
                        node.IconClass = row["IconClass"].ToString();
                        node.IconPath = row["ImagePath"].ToString();
                        // The area's ChildNodes column travels in Params, and every area node
                        // targets "current".
                        node.Params = row["ChildNodes"].ToString();
                        node.Type = (eNodeType)StringEnum.Parse(typeof(eNodeType), "text", true);
                        node.TargetId = "current";
                        // WebComponent is set from NetworkNodes only when that value is not blank;
                        // otherwise it stays null.
                        if (!Util.IsBlank(row["NetworkNodes"]))
                            node.WebComponent = row["NetworkNodes"].ToString() ;
                        Nodes.Add(node);
                    }
                    return Nodes;
                }
                catch (Exception ex)
                {
                    throw new LocalizedException(ex, "Error reading area nodes for parent Id {0}", parentAreaId);
                }
                finally
                {
                    dtAreas.Dispose();
                    dm.Close();
                }
            }

            #endregion


            /// <summary>
            /// Runs the node's SQLEnabled query as a single value on ConnStringId. Only a result
            /// whose text is exactly "0" disables the node; null, blank, "1" or "false" leave it
            /// enabled.
            /// </summary>
            public static bool _checkNodeSqlEnable(NavigationNode Node, UserSecurityConfig aUserSecurityConfig)
            {
                /*General Nodes Security: Node SQL Enabled*/
                DataManager dm = null;
                try
                {
                    // The DataManager created here is closed in finally.
                    dm = new DataManager(Node.ConnStringId);
                    // When the query holds placeholders, the parsed text overwrites
                    // Node.SQLEnabled, so the node keeps the substituted query afterwards.
                    if (Node.SQLEnabled.Contains("{{"))
                    {
                        Node.SQLEnabled = aUserSecurityConfig.ParseDefaultVars(Node.SQLEnabled);
                    }
                    var v = dm.GetValue(Node.SQLEnabled, null);
                    if (!Util.IsBlank(v) && v.ToString() == "0")
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    throw new LocalizedException(ex, "Error in CheckSQLEnable NodeId={0}", Node.NodeId);
                }
                finally
                {
                    if (dm != null)
                        dm.Close();
                }

            }
        }

        /// <summary>
        /// Describes one plugin file by its Path and its ePluginType.
        /// </summary>
        [Serializable]
        public class plugin
        {
            public string Path;
            public bool Bundle;
            public ePluginType type;
            public string Id;
            public string OriginId;
        }

        /// <summary>
        /// Keyed by NodeId, so ids must be unique within one collection, though the same id may
        /// appear in different ChildNodes. Add turns any failure into a LocalizedException, while
        /// Remove and Contains return false instead of throwing.
        /// </summary>
        [Serializable]
        public class NavigationNodes : ClassCollection<NavigationNode>
        {
            public bool Add(NavigationNode NavigationNode)
            {
                try
                {
                    // The string-keyed overload called here is the base collection's add, not this
                    // method.
                    this.Add(NavigationNode.NodeId.ToString(), NavigationNode);
                    return true;
                }
                catch (Exception)
                {
                    throw new LocalizedException("Error in Navigation Node Add, node all ready exists {0}", NavigationNode.NodeId);
                }
            }

            public bool Remove(NavigationNode NavigationNode)
            {
                try
                {
                    this.Remove(NavigationNode.NodeId.ToString());
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            public bool Contains(string NodeId)
            {
                try
                {
                    return Keys.Contains(NodeId);
                }
                catch (Exception)
                {
                    return false;
                }
            }

        }

        /// <summary>
        /// One menu entry. Which fields are filled depends on the loader and, for SQL-generated
        /// nodes, on which columns the query returned.
        /// </summary>
        [Serializable]
        public class NavigationNode
        {
            // Public Variables

            public string NodeId;

            public int Order = 0;

            public string ParentNodeId;

            public string Title;

            public string IconMenuClass;

            public string TextMenuClass;

            public string IconClass;

            public string IconPath;

            public string Descrip;

            public bool Refresh;

            public eNodeType Type;

            public string Params;

            public string Url;

            public string TargetId;

            public string ProcessName;

            public bool ProcessHasParams;

            public string PageTypeId;

            public string PresetName;

            public string PageName;

            public string ReportName;

            public bool ReportHasParams;

            public string ReportWhere;

            public string HelpId;


            // Public Object Variables

            public string ObjectName;

            public string ObjectWhere;

            public string Defaults;

            public BaseCollection ObjectDefaults;


            // Public SQL Object Variables

            public string SQLSentence;

            public string SQLConStringId;

            public string TableName;


            // Public Web Components Variables

            public string WebComponent;


            // Public Node Badge Variables

            public string BadgeClass;

            public string BadgeSQL;

            public string BadgeConStringId;

            public int BadgeRefresh;

            public string cssClass;

            // Extra Properties

            public bool ShowInMenu;

            public bool ShowInAnalysis;

            /// <summary>
            /// Depth counted from the roots of the load, which are 0; it is compared with
            /// MaxNodeLevel, and only the loaders in this assembly set it.
            /// </summary>
            internal int NodeLevel;

            public string ActionType;

            public bool BagOnly;

            public string BagObject;


            /// <summary>
            /// Each node owns its children; the loaders fill this collection when recursing.
            /// </summary>
            public NavigationNodes ChildNodes = new NavigationNodes();

            /// <summary>
            /// Defaults to true; the loaders may lower it from an Enabled column or from the
            /// SQLEnabled query.
            /// </summary>
            public bool Enabled = true;

            public string SQLEnabledDescrip;

            public string SQLEnabled;

            public string ConnStringId;

            public eReportModes ReportMode;

            public string StrType
            {
                get
                {
                    return StringEnum.GetStringValue(this.Type);
                }
            }

            /// <summary>
            /// Fills this node from the first row of pNet_LoadNoticeNode and ignores any further
            /// rows. NodeId becomes the notice id and ParentNodeId is empty. No security check is
            /// made and ChildNodes is not touched. With zero rows the LocalizedException thrown
            /// here is wrapped again by the catch below.
            /// </summary>
            public void BuildNodeFromNotice(string NoticeId, UserSecurityConfig aUserSecurityConfig)
            {

                DataManager dm = new DataManager("ConfConnectionString");
                DataTable dtNodes = new DataTable();
                BaseCollection htParameters = new BaseCollection();

                try
                {
                    
                    htParameters.Add("NoticeId", NoticeId);

                    dm.ExecuteStoredResult("pNet_LoadNoticeNode", htParameters, ref dtNodes);
                    if (dtNodes.Rows.Count == 0)
                    {
                        throw new LocalizedException("No results for notice Id {0}", NoticeId);
                    }
                    else
                    {
                        DataRow row = dtNodes.Rows[0];
                        var _tr = new Translator();
                        this.NodeId = NoticeId;
                        this.ParentNodeId = "";
                        this.Title = _tr.Translate(row["Title"].ToString(), eTranslation_Areas.Node_Text);
                        this.IconClass = row["IconClass"].ToString();
                        // IconPath is set empty rather than read from the row; Defaults, badge
                        // fields and PresetName are likewise not read here.
                        this.IconPath ="";
                        this.Params = row["Params"].ToString();
                        this.Type = (eNodeType)StringEnum.Parse(typeof(eNodeType), row["TypeId"].ToString(), true);
                        this.TargetId = row["TargetId"].ToString();
                        this.ProcessName = row["ProcessName"].ToString();
                        this.PageTypeId = row["PageTypeId"].ToString();
                        this.PageName = row["PageName"].ToString();
                        this.ReportName = row["ReportName"].ToString();
                        this.ReportWhere = row["ReportWhere"].ToString();
                        this.HelpId = row["HelpId"].ToString();
                        this.ObjectName = row["ObjectName"].ToString();
                        this.ObjectWhere = aUserSecurityConfig.ParseDefaultVars(row["ObjectWhere"].ToString());
                        this.SQLSentence = row["SQLSentence"].ToString();
                        this.SQLConStringId = row["SQLConStringId"].ToString();
                        this.TableName = row["TableName"].ToString();
                        this.WebComponent = row["WebComponent"].ToString();
                        this.cssClass = row["cssClass"].ToString();                      
                        this.Url = row["Url"].ToString();

                        // The process and report parameter rules match _loadNodes: a non-zero
                        // parameter count sets the flag and replaces TargetId.
                        if (this.Type == eNodeType.ProcessLink && !Util.IsBlank(this.ProcessName) && !Util.IsBlank(row["ProcessNumParameters"]))
                        {
                            this.ProcessHasParams = Convert.ToInt32(row["ProcessNumParameters"]) > 0;
                            this.TargetId = row["Targetid"].ToString();
                        }

                        if (this.Type == eNodeType.ReportLink && !Util.IsBlank(this.ReportName) && !Util.IsBlank(row["ReportNumParameters"]))
                        {
                            this.ReportHasParams = Convert.ToInt32(row["ReportNumParameters"]) > 0;
                            this.TargetId = row["ReportParamTargetid"].ToString();
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new LocalizedException(ex, "Error building nodes for notice Id {0}", NoticeId);
                }

                finally
                {
                    dtNodes.Dispose();
                    dm.Close();
                }


            }
        }
    }

}
