/*
 * Exposes configured entities, views and processes to a web API. Most public methods look up the
 * object's settings in GlobalVars.ConfToken, switch a collection to its default child, check the
 * matching WebAPI permission flag, and then hand the work to EntityCollection, Entity or Process.
 * Single-record results are reshaped into WebApiHelper by EntityToWebapi. Inserts run inside one
 * DataManager transaction and recurse through nested "RELATED" blocks, copying parent values into
 * child fields. A separate group of methods, with no permission checks, screens calls against
 * black and grey lists and writes rows to sysWebAPILog.
 */
using OBRIVIA;
using OBRIVIA.Data;
using OBRIVIA.Environment;
using OBRIVIA.Exceptions;
using OBRIVIA.Localization;
using OBRIVIA.Objects;
using OBRIVIA.Objects.Settings;
using static OBRIVIA.Processing.ProcessManager;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Web;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;

namespace OBRIVIA.UI
{
    /// <summary>
    /// Holds no state of its own. Configuration, user identity and connections all come from
    /// GlobalVars.ConfToken on each call.
    /// </summary>
    public class WA_Entity
    {
        /// <summary>
        /// Page size used by GetCollection and GetView when the caller omits one. It is also the
        /// default PageSize for InsertWebApiLog, although LogWebApi passes 0 when the request has
        /// no pagesize.
        /// </summary>
        public const int defaultPagesize = 5000;

        /// <summary>
        /// The permission is checked on the settings of one object, while the query runs on the
        /// collection name. Example: "Orders" is a collection with DefaultChild "Order", so Order's
        /// WebAPICanViewCollection is checked and EntityCollection("Orders") is queried. Passing
        /// "Order" keeps Order's settings for the check and switches ObjectName to its ParentName.
        /// </summary>
        public static List<BaseCollection> GetCollection(string ObjectName, string filter = "", int page = 0, int pagesize = defaultPagesize, string orderBy = "", bool withDescrips = true, bool IsDefined = false)
        {
            ObjectSettings cnf = GlobalVars.ConfToken.ObjectsConfiguration.AllObjects()[ObjectName];

            if (cnf.IsCollection)
            {
                cnf = GlobalVars.ConfToken.ObjectsConfiguration.AllObjects()[cnf.DefaultChild];
            }
            else
            {
                // Only the name moves to the parent; cnf still holds the named object's settings,
                // so its flag is the one tested below.
                ObjectName = GlobalVars.ConfToken.ObjectsConfiguration.AllObjects()[ObjectName].ParentName;
            }
            if (!cnf.WebAPICanViewCollection)
            {
                throw new UnauthorizedAccessException("Unauthorized collection " + ObjectName);
            }

            // The fixed false and the other flags go straight to GetPageData. The returned
            // DataTable is turned into one BaseCollection per row.
            return SQLUtilities.DataTableToList(new EntityCollection(ObjectName, filter, GlobalVars.ConfToken).GetPageData(page, pagesize, withDescrips, orderBy, false, IsDefined), GlobalVars.ConfToken);
        }

        /// <summary>
        /// Builds a schema description (table name, properties with definitions and keys, key
        /// fields) for the resolved object, with property labels translated for display.
        /// </summary>
        public static ObjectSchemaHelper GetEntitySchema(string ObjectName)
        {
            try
            {
                Translator tr = new Translator();

                ObjectSettings cnf = GlobalVars.ConfToken.ObjectsConfiguration.AllObjects()[ObjectName];

                if (cnf.IsCollection)
                {
                    cnf = GlobalVars.ConfToken.ObjectsConfiguration.AllObjects()[cnf.DefaultChild];
                    // The name follows the default child here, so error messages name the object
                    // whose flag was checked.
                    ObjectName = cnf.ObjectName;
                }

                if (!cnf.WebAPICanView)
                {
                    throw new UnauthorizedAccessException("Unauthorized object" + ObjectName);
                }

                ObjectSchemaHelper hp = new ObjectSchemaHelper();

                hp.TableName = cnf.TableName;
                hp.Properties = cnf.PropertiesWithDefinitionAndKeys;

                hp.KeyFields = cnf.KeyFields;

                foreach (var item in hp.Properties)
                {
                    // Labels go through the Translator with no translation area, and each
                    // property's Label is replaced by the translated text.
                    item.Value.Label = tr.Translate(item.Value.Label, eTranslation_Areas.None);
                }


                return hp;
            }
            catch (Exception ex)
            {
                // The type is compared by full name. An access error is rethrown with its message
                // only, so callers still see an authorization failure. Any other error is wrapped
                // with the object name and keeps the original as inner exception.
                if (ex.GetType().ToString() == "System.UnauthorizedAccessException")
                {
                    throw new UnauthorizedAccessException(ex.Message);
                }
                else
                {
                    throw new Exception("Error on " + ObjectName + " schema: " + ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Resolves the object as GetCollection does, then checks the named data view's own
        /// WebApiCanView flag before returning that view's field list.
        /// </summary>
        public static List<SQLUtilities.FieldData> GetViewSchema(string ObjectName, string ViewName)
        {
            try
            {
                ObjectSettings cnf = GlobalVars.ConfToken.ObjectsConfiguration.AllObjects()[ObjectName];

                if (cnf.IsCollection)
                {
                    cnf = GlobalVars.ConfToken.ObjectsConfiguration.AllObjects()[cnf.DefaultChild];                    
                }
                else
                {
                    ObjectName = GlobalVars.ConfToken.ObjectsConfiguration.AllObjects()[ObjectName].ParentName;
                }

                if (!cnf.DataViews[ViewName].WebApiCanView)
                {
                    throw new UnauthorizedAccessException("Unauthorized view" + ViewName);
                }

                return new EntityCollection(ObjectName, GlobalVars.ConfToken).GetDataViewSchema(ViewName);
            }
            catch (Exception ex)
            {
                if (ex.GetType().ToString() == "System.UnauthorizedAccessException")
                {
                    throw new UnauthorizedAccessException(ex.Message);
                }
                else
                {
                    // Unlike GetEntitySchema, the wrapped message names the view rather than the
                    // object.
                    throw new Exception("Error on " + ViewName + " schema: " + ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Same resolution and view permission as GetViewSchema, but returns the view's rows. Note
        /// that GetDataView takes filter after the paging values, in a different order from this
        /// method's parameters. Errors are not wrapped here.
        /// </summary>
        public static List<BaseCollection> GetView(string ObjectName, string ViewName, string filter = "", int page = 0, int pagesize = defaultPagesize, string orderBy = "")
        {
            ObjectSettings cnf = GlobalVars.ConfToken.ObjectsConfiguration.AllObjects()[ObjectName];

            if (cnf.IsCollection)
            {
                cnf = GlobalVars.ConfToken.ObjectsConfiguration.AllObjects()[cnf.DefaultChild];
            }
            else
            {
                ObjectName = GlobalVars.ConfToken.ObjectsConfiguration.AllObjects()[ObjectName].ParentName;
            }

            if (!cnf.DataViews[ViewName].WebApiCanView)
            {
                throw new UnauthorizedAccessException("Unauthorized view" + ViewName);
            }

            return SQLUtilities.DataTableToList(new EntityCollection(ObjectName, GlobalVars.ConfToken).GetDataView(ViewName, page, pagesize, filter, orderBy), GlobalVars.ConfToken);
        }

        /// <summary>
        /// Returns an entity with webapiHelper format
        /// </summary>
        /// <param name="ObjectName"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        /// <exception cref="UnauthorizedAccessException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public static WebApiHelper GetEntity(string ObjectName, string Id = "", string filter = "")
        {
            // A collection name is replaced by its default child's name. The read and the where
            // clause then both target the child object.
            ObjectSettings cnf = GlobalVars.ConfToken.ObjectsConfiguration.AllObjects()[ObjectName];
            if (cnf.IsCollection)
            {
                cnf = GlobalVars.ConfToken.ObjectsConfiguration.AllObjects()[cnf.DefaultChild];
                ObjectName = cnf.ObjectName;
            }

            if (!cnf.WebAPICanView)
            {
                throw new UnauthorizedAccessException("Unauthorized object" + ObjectName);
            }

            // GetObjectWhere uses filter when given, otherwise builds the clause from Id, so a
            // filter overrides any Id sent alongside it.
            return EntityToWebapi(Entity.ReadEntity(ObjectName, GetObjectWhere(ObjectName, Id, filter)));
        }

        /// <summary>
        ///  Insert Original to original table
        /// </summary>
        /// <param name="ObjectName"></param>
        /// <param name="DataArray"></param>
        /// <returns></returns>
        /// <exception cref="UnauthorizedAccessException"></exception>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="ArgumentNullException"></exception>
        public static List<WebApiHelper> InsertEntityCollection(string ObjectName, JArray DataArray)
        {
            // Every element of the array, with all of its related children, is inserted in one
            // transaction. A failure on any row rolls back the whole batch, including rows
            // inserted before it.
            ObjectSettings cnf = GlobalVars.ConfToken.ObjectsConfiguration.AllObjects()[ObjectName];

            if (cnf.IsCollection)
            {
                cnf = GlobalVars.ConfToken.ObjectsConfiguration.AllObjects()[cnf.DefaultChild];
                ObjectName = cnf.ObjectName;
            }

            if (!cnf.WebAPICanInsert)
            {
                throw new UnauthorizedAccessException("Unauthorized object" + ObjectName);
            }

            // Opened on the top object's connection and passed to every nested insert. For that
            // reason InsertEntityRelated refuses children on another connection.
            DataManager dm = new DataManager(cnf.ConnStringId);

            try
            {
                dm.BeginTrans();

                List<WebApiHelper> hp = new List<WebApiHelper>();
                foreach (var item in DataArray)
                {
                    // Each array element must be a JSON object; any other token makes the cast
                    // throw, which rolls back the batch.
                    JObject jsonData = (JObject)item;
                    // The RELATED block must be removed first. Otherwise CheckRequiredFields and
                    // DataToProperties would see it as an ordinary field.
                    JObject jsonDataRelated = ExtractRelated(ref jsonData);
                    CheckRequiredFields(cnf, jsonData);

                    // The parent is inserted before its children so that the values saved for it
                    // are in parent.Properties when child defaults are copied.
                    WebApiHelper parent = EntityToWebapi(Entity.InsertEntity(ObjectName, DataToProperties(jsonData), null, null, dm));

                    if (jsonDataRelated != null)
                    {
                        foreach (var jItem in jsonDataRelated)
                        {
                            List<WebApiHelper> childrenList = new List<WebApiHelper>();

                            foreach (var itemRelated in jItem.Value)
                            {
                                JObject jsonDataRelatedItem = (JObject)itemRelated;

                                // Defaults holds "parentProperty=childField" pairs separated by
                                // '|'. Example: "Id=OrderId|Company=CompanyId" sets the child's
                                // OrderId to the parent's Id value and CompanyId to the parent's
                                // Company value. The relation key from RELATED must exist in
                                // cnf.RelatedObjects.
                                foreach (var def in cnf.RelatedObjects[jItem.Key].Defaults.Split('|'))
                                {
                                    // This overwrites any value the client sent for that child
                                    // field, so the link to the parent always comes from the
                                    // inserted parent.
                                    jsonDataRelatedItem[def.Split('=')[1].Trim()] = JToken.FromObject(parent.Properties[def.Split('=')[0].Trim()].Value);
                                }

                                var retData = InsertEntityRelated(cnf, jItem.Key, jsonDataRelatedItem, dm);

                                childrenList.Add(retData);
                            }

                            // Children are grouped in the response under the same relation key
                            // used in the request.
                            parent.RelatedObjects.Add(jItem.Key, childrenList);
                        }
                    }


                    hp.Add(parent);
                }

                // Commit happens only after every row and child is inserted, and only while a
                // transaction is still open.
                if (dm != null && dm.InTrans)
                {
                    dm.CommitTrans();
                }

                return hp;
            }
            catch (Exception e)
            {
                // Rollback runs only if a transaction is open. The exception is then passed on to
                // the caller unchanged in type.
                if (dm != null && dm.InTrans)
                {
                    dm.RollbackTrans();
                }

                throw e;
            }
            finally
            {
                // The connection is closed on both the success and the failure paths.
                if (dm != null)
                {
                    dm.Close();
                }
            }

        }

        /// <summary>
        ///  Insert data to original table
        /// </summary>
        /// <param name="ObjectName"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        /// <exception cref="UnauthorizedAccessException"></exception>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="ArgumentNullException"></exception>
        public static WebApiHelper InsertEntity(string ObjectName, JObject data)
        {
            // Single-object form of InsertEntityCollection, with the same resolution, permission,
            // related-object and transaction handling.
            ObjectSettings cnf = GlobalVars.ConfToken.ObjectsConfiguration.AllObjects()[ObjectName];

            if (cnf.IsCollection)
            {
                cnf = GlobalVars.ConfToken.ObjectsConfiguration.AllObjects()[cnf.DefaultChild];
                ObjectName = cnf.ObjectName;
            }

            if (!cnf.WebAPICanInsert)
            {
                throw new UnauthorizedAccessException("Unauthorized object" + ObjectName);
            }

            DataManager dm = new DataManager(cnf.ConnStringId);
            try
            {
                dm.BeginTrans();

                // ExtractRelated removes the RELATED property from the caller's JObject in place,
                // so data no longer has it afterwards.
                JObject jsonDataRelated = ExtractRelated(ref data);
                CheckRequiredFields(cnf, data);

                WebApiHelper parent = EntityToWebapi(Entity.InsertEntity(ObjectName, DataToProperties(data), null, null, dm));

                if (jsonDataRelated != null)
                {
                    foreach (var jItem in jsonDataRelated)
                    {
                        List<WebApiHelper> childrenList = new List<WebApiHelper>();

                        foreach (var itemRelated in jItem.Value)
                        {
                            JObject jsonDataRelatedItem = (JObject)itemRelated;

                            foreach (var def in cnf.RelatedObjects[jItem.Key].Defaults.Split('|'))
                            {
                                jsonDataRelatedItem[def.Split('=')[1].Trim()] = JToken.FromObject(parent.Properties[def.Split('=')[0].Trim()].Value);
                            }

                            var retData = InsertEntityRelated(cnf, jItem.Key, jsonDataRelatedItem, dm);

                            childrenList.Add(retData);
                        }

                        parent.RelatedObjects.Add(jItem.Key, childrenList);
                    }
                }

                if (dm != null && dm.InTrans)
                {
                    dm.CommitTrans();
                }

                return parent;
            }
            catch (Exception e)
            {
                if (dm != null && dm.InTrans)
                {
                    dm.RollbackTrans();
                }

                throw e;
            }
            finally
            {
                if (dm != null)
                {
                    dm.Close();
                }
            }

        }

        /// <summary>
        /// Inserts one related child and, recursively, its own RELATED children, using the caller's
        /// DataManager. The rows stay inside the caller's transaction, and this method neither
        /// commits nor closes it. Recursion depth follows the nesting of RELATED blocks in the
        /// JSON.
        /// </summary>
        private static WebApiHelper InsertEntityRelated(ObjectSettings CnfObject, string ChildObject, JObject data, DataManager dm)
        {
            ObjectSettings childCnf = GlobalVars.ConfToken.ObjectsConfiguration.AllObjects()[ChildObject];
            if (childCnf.IsCollection)
            {
                childCnf = GlobalVars.ConfToken.ObjectsConfiguration.AllObjects()[childCnf.DefaultChild];
                ChildObject = childCnf.ObjectName;
            }

            // Required because every row goes through one DataManager opened on the top object's
            // connection.
            if (CnfObject.ConnStringId != childCnf.ConnStringId)
            {
                throw new LocalizedException("Only related objects from the same connection string can be inserted: " + CnfObject.ObjectName + " - " + ChildObject);
            }


            // The permission comes from the parent's WebAPI_Relations under the resolved child
            // name, not from the child's own WebAPICanInsert flag.
            if (!CnfObject.WebAPI_Relations.ContainsKey(ChildObject)
                || !CnfObject.WebAPI_Relations[ChildObject].CanInsert)
            {
                throw new UnauthorizedAccessException("Unauthorized " + CnfObject.ObjectName + " relation object: " + ChildObject);
            }

            JObject jsonDataRelated = ExtractRelated(ref data);

            CheckRequiredFields(childCnf, data);

            // Inserted before its own children, so its saved values can feed their defaults.
            WebApiHelper parent = EntityToWebapi(Entity.InsertEntity(ChildObject, DataToProperties(data), null, null, dm));

            if (jsonDataRelated != null)
            {
                foreach (var jItem in jsonDataRelated)
                {
                    List<WebApiHelper> childrenList = new List<WebApiHelper>();

                    foreach (var itemRelated in jItem.Value)
                    {
                        JObject jsonDataRelatedItem = (JObject)itemRelated;

                        // Grandchildren take their link defaults from this child's RelatedObjects,
                        // not from the top object's.
                        foreach (var def in childCnf.RelatedObjects[jItem.Key].Defaults.Split('|'))
                        {
                            jsonDataRelatedItem[def.Split('=')[1].Trim()] = JToken.FromObject(parent.Properties[def.Split('=')[0].Trim()].Value);
                        }

                        var retData = InsertEntityRelated(childCnf, jItem.Key, jsonDataRelatedItem, dm);

                        childrenList.Add(retData);
                    }

                    parent.RelatedObjects.Add(jItem.Key, childrenList);
                }
            }

            return parent;
        }

        /// <summary>
        /// A property counts as missing only when all of these hold: it is required, it has no
        /// default on the property, it has no default in Fields (or is not in Fields), and its key
        /// is absent from data. Presence is a key check, so a key with a null value passes, and
        /// JObject key lookup is case sensitive.
        /// </summary>
        private static void CheckRequiredFields(ObjectSettings cnf, JObject data)
        {
            List<string> noReqFields = new List<string>();
            foreach (var item in cnf.Properties)
            {
                if (item.Value.IsRequired && Util.IsBlank(item.Value.DefaultValue) && (!cnf.Fields.Contains(item.Key) || Util.IsBlank(cnf.Fields[item.Key].DefaultValue)) && !data.ContainsKey(item.Key))
                {
                    // All missing names are collected first, so one exception reports them
                    // together, for example "Order missing required fields: Name,Date".
                    noReqFields.Add(item.Key);
                }
            }

            if (noReqFields.Count() > 0)
            {
                throw new MissingFieldException(cnf.ObjectName + " missing required fields: " + String.Join(",", noReqFields));
            }

        }

        /// <summary>
        /// Detaches the first-level property named RELATED, in any letter case, when its value is a
        /// JSON object, and returns that object. It returns null when there is none. A RELATED
        /// property with a non-object value stays in data.
        /// </summary>
        private static JObject ExtractRelated(ref JObject data)
        {
            // ToList materializes the matches so that removing properties inside the loop does not
            // change the sequence being enumerated.
            var relatedProperties = data.Properties().Where(p => string.Equals(p.Name, "RELATED", StringComparison.OrdinalIgnoreCase)).ToList();

            JObject relatedData = null;

            foreach (var property in relatedProperties)
            {
                if (property.Value is JObject json)
                {
                    // If several differently cased RELATED objects exist, each is removed and the
                    // last one in property order is returned.
                    relatedData = json;
                    data.Remove(property.Name);
                }
            }

            return relatedData;
        }

        /// <summary>
        /// Updates the entity
        /// </summary>
        /// <param name="ObjectName"></param>
        /// <param name="data"></param>
        /// <param name="Id">If Id is set then is used to identify object. If filter is set, is used instead Id</param>
        /// <param name="filter">If Id is set then is used to identify object. If filter is set, is used instead Id</param>
        /// <returns></returns>
        /// <exception cref="UnauthorizedAccessException"></exception>
        public static WebApiHelper UpdateEntity(string ObjectName, JObject data, string Id = "", string filter = "")
        {
            // No transaction, related-object extraction or required-field check happens here.
            // Every property of data is passed to Entity.UpdateEntity as a field.
            ObjectSettings cnf = GlobalVars.ConfToken.ObjectsConfiguration.AllObjects()[ObjectName];
            if (cnf.IsCollection)
            {
                cnf = GlobalVars.ConfToken.ObjectsConfiguration.AllObjects()[cnf.DefaultChild];
                ObjectName = cnf.ObjectName;
            }

            if (!cnf.WebAPICanEdit)
            {
                throw new UnauthorizedAccessException("Unauthorized object" + ObjectName);
            }

            return EntityToWebapi(Entity.UpdateEntity(ObjectName, GetObjectWhere(ObjectName, Id, filter), DataToProperties(data), null, null));
        }

        /// <summary>
        /// Deletes the entity
        /// </summary>
        /// <param name="ObjectName"></param>
        /// <param name="Id">If Id is set then is used to identify object. If filter is set, is used instead Id</param>
        /// <param name="filter">If Id is set then is used to identify object. If filter is set, is used instead Id</param>
        /// <returns></returns>
        /// <exception cref="UnauthorizedAccessException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public static WebApiHelper DeleteEntity(string ObjectName, string Id = "", string filter = "")
        {
            // GetObjectWhere throws when neither Id nor filter is given, unless the resolved
            // object is configured as a collection.
            ObjectSettings cnf = GlobalVars.ConfToken.ObjectsConfiguration.AllObjects()[ObjectName];
            if (cnf.IsCollection)
            {
                cnf = GlobalVars.ConfToken.ObjectsConfiguration.AllObjects()[cnf.DefaultChild];
                ObjectName = cnf.ObjectName;
            }

            if (!cnf.WebAPICanDelete)
            {
                throw new UnauthorizedAccessException("Unauthorized object" + ObjectName);
            }

            return EntityToWebapi(Entity.DeleteEntity(ObjectName, GetObjectWhere(ObjectName, Id, filter)));
        }

        /// <summary>
        /// Access is checked on the process configuration, not on an object. ObjectName is
        /// optional: when it is blank, GetObjectWhere returns an empty where without needing Id or
        /// filter. Null data becomes null properties.
        /// </summary>
        public static ProcessHelper ExecProcess(string ProcessName, JObject data, string ObjectName = "", string Id = "", string filter = "")
        {
            ProcessConfig processConf = new ProcessConfig(ProcessName);
            if (!processConf.WebApiCanView)
            {
                throw new UnauthorizedAccessException("Unauthorized process" + ProcessName);
            }

            return Process.ExecProcessChain(ProcessName, ObjectName, GetObjectWhere(ObjectName, Id, filter), DataToProperties(data));
        }

        /// <summary>
        /// Copies the current user's DefaultVars into a new BaseCollection. Each key is paired with
        /// the value at the same position in the Values sequence.
        /// </summary>
        public static BaseCollection GetCurrentContext()
        {
            BaseCollection vars = new BaseCollection();

            var dc = GlobalVars.ConfToken.UserSecurity.DefaultVars;
            for (int i = 0; i < dc.Count; i++)
            {
                vars.Add(dc.Keys.ToList()[i], dc.Values.ToList()[i]);
            }

            return vars;
        }

        #region PRIVATE FUNCTION

        /// <summary>
        /// Transforms EntityHelper in WebApi
        /// </summary>
        /// <returns></returns>
        private static WebApiHelper EntityToWebapi(Entity.EntityHelper data)
        {
            // Copies name, where clause, warning message and script code. If the entity has
            // properties, they are re-keyed by each property's Name. Otherwise the empty
            // dictionary from the WebApiHelper constructor remains.
            WebApiHelper response = new WebApiHelper();

            response.ObjectName = data.ObjectName;
            response.ObjectWhere = data.ObjectWhere;
            response.Message = data.WarningMessage;
            response.JavaScript = data.JSCode;

            if (data.Properties != null)
            {
                response.Properties = new Dictionary<string, WebApiPropertyHelper>();
                foreach (var item in data.Properties.Values)
                {
                    response.Properties.Add(item.Name, new WebApiPropertyHelper { Label = item.Label, Value = item.Value, Text = item.Text });
                }
            }

            return response;
        }

        #region Where

        /// <summary>
        /// Creates the ObjectWhere from the filter or, when no filter is given, from the id
        /// </summary>
        /// <param name="ObjectName"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        private static string GetObjectWhere(string ObjectName, string Id, string Filter)
        {
            // Priority is filter, then Id, then an empty where for collections; otherwise it
            // throws. A blank ObjectName returns an empty string without any of these checks.
            string objectWhere = "";

            if (!Util.IsBlank(ObjectName))
            {
                if (!Util.IsBlank(Filter))
                {
                    objectWhere = Filter;
                }
                else if (!Util.IsBlank(Id))
                {
                    objectWhere = GetWhereFromId(ObjectName, Id);
                }
                else if (GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
                {
                    objectWhere = "";
                }
                else
                {
                    throw new ArgumentException("Please send ID or filter to identify object");
                }
            }

            return objectWhere;
        }

        /// <summary>
        /// Creates the ObjectWhere using only de column id and value given. Object must have only one Field in Keys
        /// </summary>
        /// <param name="ObjectName"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        private static string GetWhereFromId(string ObjectName, string ID)
        {
            // Builds "table.field=value" from the object's only key, using the connection's quote
            // characters. Example with [ and ]: a string key Orders.Code and ID "O'1" give
            // [Orders].[Code]='O''1'. A numeric key Orders.Id and ID "42" give [Orders].[Id]=42.
            string ObjectWhere = "";

            if (GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].Keys.Count == 1)
            {
                FieldSettings key = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].Keys.Values.ToList()[0];

                // The DataManager is used here only to read OpenQuote and CloseQuote for this
                // object's connection.
                DataManager dm = new DataManager(GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].ConnStringId);
                // Text is chosen when the field type name contains "string" or "guid" in any case.
                // Single quotes are doubled so the value stays inside one SQL string literal.
                if (key.FieldType.ToString().ToLower().Contains("string") || key.FieldType.ToString().ToLower().Contains("guid"))
                {
                    ObjectWhere = dm.OpenQuote + key.TableName + dm.CloseQuote + "." + dm.OpenQuote + key.FieldName + dm.CloseQuote + "='" + ID.Replace("'", "''") + "'";
                }
                else
                {
                    // Other key types must parse as a decimal in invariant culture. The ID text is
                    // then appended as given, without quotes.
                    if (!decimal.TryParse(ID, NumberStyles.Number, CultureInfo.InvariantCulture, out _))
                    {
                        throw new ArgumentException("Invalid ID value");
                    }
                    ObjectWhere = dm.OpenQuote + key.TableName + dm.CloseQuote + "." + dm.OpenQuote + key.FieldName + dm.CloseQuote + "=" + ID;
                }

                return ObjectWhere;
            }
            else
            {
                // Objects with zero keys or a composite key cannot be addressed by Id and must use
                // a filter.
                throw new ArgumentException("Key access is only valid to objects with single field primary key.");
            }
        }

        #endregion

        /// <summary>
        /// Converts JObject Data to KeyValuePairs array
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static KeyValuePairs[] DataToProperties(JObject data)
        {
            // Keeps the JSON property order. Each value stays a JToken, and null input gives null
            // rather than an empty array.
            if (data != null)
            {
                KeyValuePairs[] properties = new KeyValuePairs[data.Properties().Count()];
                int z = 0;
                foreach (var item in data.Properties())
                {
                    properties[z] = new KeyValuePairs();
                    properties[z].Value = item.Value;
                    properties[z].Key = item.Name;
                    z += 1;

                }

                return properties;
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region INTERNAL USAGE IN WEBAPI. NO PERMISSIONS INVOLVED

        /// <summary>
        /// The black list is checked first; a failure is logged with BlackList severity and then
        /// stops the call with an ArgumentException. The grey list is checked only when the black
        /// list passes, and a failure there is only logged.
        /// </summary>
        public static void LogBlackListErrors(String Method, IDictionary<String, Object> Params)
        {
            BlackList bl = new BlackList("BlackList");
            if (!bl.Check(Method, Params))
            {
                Sentinel.logBlackListErrors(Method, Params, Sentinel.eErrorSeverity.BlackList, GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, bl.LastError);
                throw new ArgumentException("Security Check. Operation not allowed");
            }
            // Check GreyList
            BlackList grl = new BlackList("GreyList");
            if (!grl.Check(Method, Params))
            {
                Sentinel.logBlackListErrors(Method, Params, Sentinel.eErrorSeverity.GreyList, GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, grl.LastError);
            }
        }

        /// <summary>
        /// Picks the known request keys out of Params, skipping blank ones. "Id" is stored as
        /// ObjectId and "data" as Body. The row is written with StatusCode 0, and the returned
        /// object can later be saved again through UpdateWebApiLog.
        /// </summary>
        public static EntityObject LogWebApi(IDictionary<String, Object> Params, string FunctionName, string PetitionType)
        {
            int StatusCode = 0;
            string ObjectName = null;
            string Body = null;
            string ProcessName = null;
            string ViewName = null;
            string ObjectWhere = null;
            string ObjectId = null;
            string Filter = null;
            int Page = 0;
            int PageSize = 0;
            string OrderBy = null;

            if (Params.ContainsKey("ObjectName") && !Util.IsBlank(Params["ObjectName"])) ObjectName = Params["ObjectName"].ToString();
            if (Params.ContainsKey("data") && !Util.IsBlank(Params["data"])) Body = Params["data"].ToString();
            if (Params.ContainsKey("ProcessName") && !Util.IsBlank(Params["ProcessName"])) ProcessName = Params["ProcessName"].ToString();
            if (Params.ContainsKey("ViewName") && !Util.IsBlank(Params["ViewName"])) ViewName = Params["ViewName"].ToString();
            if (Params.ContainsKey("ObjectWhere") && !Util.IsBlank(Params["ObjectWhere"])) ObjectWhere = Params["ObjectWhere"].ToString();
            if (Params.ContainsKey("Id") && !Util.IsBlank(Params["Id"])) ObjectId = Params["Id"].ToString();
            if (Params.ContainsKey("filter") && !Util.IsBlank(Params["filter"])) Filter = Params["filter"].ToString();
            // Page and pagesize are converted with Convert.ToInt32, which throws on non-numeric
            // text. That exception is not caught here, unlike errors inside InsertWebApiLog.
            if (Params.ContainsKey("page") && !Util.IsBlank(Params["page"])) Page = System.Convert.ToInt32(Params["page"]);
            if (Params.ContainsKey("pagesize") && !Util.IsBlank(Params["pagesize"])) PageSize = System.Convert.ToInt32(Params["pagesize"]);
            if (Params.ContainsKey("orderBy") && !Util.IsBlank(Params["orderBy"])) OrderBy = Params["orderBy"].ToString();

            return InsertWebApiLog(StatusCode, ObjectName, FunctionName, PetitionType, Body, ProcessName, ViewName, ObjectWhere, ObjectId, Filter, Page, PageSize, OrderBy);
        }

        /// <summary>
        /// Writes one sysWebAPILog row from the arguments, the request's IP and browser from the
        /// ICurrent service, and the current user and role. Any exception while building or
        /// inserting it gives null instead of propagating to the API call.
        /// </summary>
        public static EntityObject InsertWebApiLog(int StatusCode, String ObjectName = null, string FunctionName = "", string PetitionType = "", string Body = "", string ProcessName = "", string ViewName = "", string ObjectWhere = "", String ObjectId = "", string Filter = "", Int32 Page = 0, Int32 PageSize = defaultPagesize, string OrderBy = "")
        {
            try
            {
                ICurrent current = (ICurrent)ServiceProvider.GetService(typeof(ICurrent));
                EntityObject objLog = new EntityObject("sysWebAPILog", "", GlobalVars.ConfToken);
                objLog["FunctionName"] = FunctionName;
                objLog["ObjectName"] = ObjectName;
                objLog["ProcessName"] = ProcessName;
                objLog["ViewName"] = ViewName;
                objLog["ObjectWhere"] = ObjectWhere;
                objLog["ObjectId"] = ObjectId;
                objLog["Filter"] = Filter;
                objLog["Page"] = Page;
                objLog["PageSize"] = PageSize;
                objLog["OrderBy"] = OrderBy;
                objLog["Body"] = Body;
                objLog["IpAddress"] = current.UserIp;
                objLog["Browser"] = current.UserBrowser;
                objLog["PetitionType"] = PetitionType;
                objLog["UserName"] = GlobalVars.ConfToken.UserSecurity.UserName;
                objLog["RolUser"] = GlobalVars.ConfToken.UserSecurity.RoleName;
                objLog["StatusCode"] = StatusCode;

                // A failed insert also gives null, so callers only need a null check.
                if (!objLog.InsertProcess(objLog.TableName))
                {
                    return null;
                }
                return objLog;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Saves changes made to a log object returned by InsertWebApiLog. A false result or any
        /// exception, including a null objLog, gives null.
        /// </summary>
        public static EntityObject UpdateWebApiLog(EntityObject objLog)
        {
            try
            {
                if (!objLog.UpdateProcess())
                {
                    return null;
                }
                return objLog;
            }
            catch (Exception)
            {
                return null;
            }

        }
        #endregion

        #region Helpers
        /// <summary>
        /// Result of GetEntitySchema: the object's table, its property definitions with translated
        /// labels, and its key fields.
        /// </summary>
        public class ObjectSchemaHelper
        {
            public String TableName { get; set; }

            public ObjectPropertyCollection Properties { get; set; }

            public System.Collections.ArrayList KeyFields { get; set; }
        }

        /// <summary>
        /// Response shape for single-entity calls. The constructor creates both dictionaries, so
        /// code can add properties and related children without null checks.
        /// </summary>
        public class WebApiHelper
        {
            public WebApiHelper()
            {
                Properties = new Dictionary<string,  WebApiPropertyHelper>();
                RelatedObjects = new Dictionary<string,  List<WebApiHelper> >();
            }

            public Dictionary<string, WebApiPropertyHelper> Properties { get; set; }

            public String ObjectName { get; set; }

            public String ObjectWhere { get; set; }

            /// <summary>
            /// Filled only by the insert methods, keyed by the relation names from the request's
            /// RELATED block.
            /// </summary>
            public Dictionary<String, List<WebApiHelper>> RelatedObjects { get; set; }

            public String JavaScript { get; set; }

            public String Message { get; set; }


        }

        /// <summary>
        /// One property in a response: the stored Value, its display Text, and the Label copied
        /// from the entity property.
        /// </summary>
        public class WebApiPropertyHelper
        {
            public Object Text { get; set; }
            public Object Value { get; set; }
            public String Label { get; set; }

        }

        #endregion
    }
}
