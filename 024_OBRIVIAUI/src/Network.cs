/*
 * Builds the node and edge lists for a network graph, either with one query or by expanding one
 * parent node into its related objects. Without Details, the stored procedure
 * pNet_LoadNetworkGraphic returns two tables that are converted straight into the lists. With
 * Details, an EntityObject is built for the parent, and each of its objects related under
 * ObjectName becomes a new node joined to ParentId by an edge. Both paths fill a serializable
 * NetworkHelper, and any failure is rethrown as a LocalizedException.
 */
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.Objects;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Web;
using System;
using System.Collections.Generic;
using System.Data;
using static OBRIVIA.Exceptions.LocalizedException;

namespace OBRIVIA.UI
{
    public class Network
    {
        #region Get Data

        public static NetworkHelper GetData(string ObjectName, string ObjectWhere, string ModuleName, bool Details, int ParentId, int MaxId, string ParentObjectName, string ParentObjectWhere)
        {
            // Declared as null outside the try so that the finally block can tell whether the
            // constructor got far enough to assign it.
            DataManager m_DataMgr = null;
            try
            {
                NetworkHelper result = new NetworkHelper();

                DataSet m_ds = new DataSet();

                m_DataMgr = new DataManager("ConfConnectionString");

                if (Details == false)
                {
                    OBRIVIA.Utilities.General.BaseCollection col = new Utilities.General.BaseCollection()
                    {
                        {"ObjectName",ObjectName},
                        {"ObjectWhere",ObjectWhere},
                        {"Maxid",MaxId}
                    };

                    // The last argument names the result tables, and the next two lines read them
                    // back by those names, "Nodes" and "Edges".
                    m_DataMgr.ExecuteStoredResult("pNet_LoadNetworkGraphic", col, ref m_ds, "Nodes,Edges");

                    result.Nodes = OBRIVIA.Utilities.SQL.SQLUtilities.DataTableToList(m_ds.Tables["Nodes"], GlobalVars.ConfToken);
                    result.Edges = OBRIVIA.Utilities.SQL.SQLUtilities.DataTableToList(m_ds.Tables["Edges"], GlobalVars.ConfToken);

                }
                else
                {
                    List<OBRIVIA.Utilities.General.BaseCollection> Nodes = new List<OBRIVIA.Utilities.General.BaseCollection>();
                    List<OBRIVIA.Utilities.General.BaseCollection> Edges = new List<OBRIVIA.Utilities.General.BaseCollection>();
                    // New ids start just past MaxId and rise by one for each related object.
                    // Example: MaxId 10, ParentId 3 and three related objects give nodes 11, 12
                    // and 13, with edges from 3 to 11, 3 to 12 and 3 to 13.
                    int i = (MaxId + 1);
                    // The parent entity is loaded from ParentObjectName and ParentObjectWhere, and
                    // only its relations under ObjectName are walked. Each node's label is the
                    // related object's Description, and its name and where clause let the client
                    // expand it further.
                    EntityObject oTmp = new EntityObject(ParentObjectName, ParentObjectWhere, GlobalVars.ConfToken);
                    foreach (EntityObject node in oTmp.RelatedObjects(ObjectName))
                    {
                        string NodeText = node.Description;
                        OBRIVIA.Utilities.General.BaseCollection col = new Utilities.General.BaseCollection()
                        {
                            {"id",i},
                            {"label", NodeText},
                            {"objectname", node.Name},
                            {"objectwhere", node.Where},
                        };
                        Nodes.Add(col);

                        col = new Utilities.General.BaseCollection()
                        {
                            {"from",ParentId},
                            {"to",i},
                        };

                        Edges.Add(col);
                        i = (i + 1);
                    }
                    result.Nodes = Nodes;
                    result.Edges = Edges;
                    
                }
                return result;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex);
            }
            finally
            {
                if (m_DataMgr != null) m_DataMgr.Close();
            }
        }

        #endregion

        #region Helper Objects

        [Serializable]
        public class NetworkHelper
        {
            /// <summary>
            /// In the Details path each node entry has the keys id, label, objectname and
            /// objectwhere, and each edge entry has from and to. In the other path the keys are the
            /// columns of the procedure's result tables.
            /// </summary>
            public List<OBRIVIA.Utilities.General.BaseCollection> Nodes;
            public List<OBRIVIA.Utilities.General.BaseCollection> Edges;
        }

       
        #endregion
    }
}
