/*
 * Builds an OpenAPI 3 JSON description of the web API and returns it as an HTTP response.
 * GetApiGenericDefinition reads URLs and flags from configuration and creates the document. Only
 * when the web API setting is "true" does it add the generic route templates, then one set of
 * routes per configured object taken from cached object settings. Every route goes through
 * CreatePath, which adds the operation to the document and returns it so the caller can attach
 * parameters and a request body. Body schemas come from object or process properties, with value
 * lists read through decrypted SQL and cached; insert bodies also nest related child objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using OBRIVIA.Caching;
using OBRIVIA.Data;
using OBRIVIA.Localization;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Utilities.Cryptography;
using OBRIVIA.Utilities.General;
using OBRIVIA.Web;
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Extensions;
using Microsoft.OpenApi.Models;
using Microsoft.OpenApi.Writers;

namespace OBRIVIA.UI
{
    /// <summary>
    /// Stateless holder of static builders; all shared state lives in the document passed by ref
    /// and in the application cache.
    /// </summary>
    public class WA_ApiDefinition
    {
        /// <summary>
        /// Entry point. It always returns a document, even when the web API is disabled; in that
        /// case the document has no paths and only its tags carry the disabled notice.
        /// </summary>
        public static HttpResponseMessage GetApiGenericDefinition()
        {
            // Only used for its AbsoluteUri, which roots the logo URL further down.
            ICurrent oCurrent = (ICurrent)ServiceProvider.GetService(typeof(ICurrent));
            // The base URL starts as the "FrontendEndpoint" configuration value and is replaced
            // only by a non-blank "WebApiURL" app setting.
            string sURLAPI = ((Microsoft.Extensions.Configuration.IConfiguration)ServiceProvider.GetService(typeof(Microsoft.Extensions.Configuration.IConfiguration)))["FrontendEndpoint"];
            if (Config.AppSettings.Contains("WebApiURL") &&
                !Util.IsBlank(Config.AppSettings["WebApiURL"].Value))
            {
                sURLAPI = Config.AppSettings["WebApiURL"].Value.ToString();
            }
            // Forcing a trailing slash means each later LastIndexOf('/') cut removes exactly that
            // slash. For example "base" becomes "base/", and the token and server URLs can then be
            // built from "base".
            if(!sURLAPI.EndsWith("/"))
            {
                sURLAPI += "/";
            }
            // The token URL starts from the slash-terminated base and is trimmed and extended
            // below, after the enabled check.
            string sURLRefreshToken = sURLAPI;
            bool canView = false;
            string title = "Generic Definition";
            string desc = "Obrivia Generic Api Definition";
            // The comparison ignores case, so "True" or "TRUE" enables the routes, while any other
            // text such as "1" or "yes" leaves canView false.
            if (Config.AppSettings["WebAPI_Enabled"].Value.ToString().ToLower() == "true")
            {
                canView = true;
            }
            else
            {
                // These replace the first document-level tag, so a client reading that tag sees
                // the disabled notice instead of the generic title.
                title = "WebAPI is disabled";
                desc = "Please enable WebAPI using control panel at Security > Web Api";
            }
            // Cuts the trailing slash added above, then appends "/token". A base of "base/" gives
            // "base/token", which serves as both the token and refresh URL of the OAuth2 password
            // flow.
            sURLRefreshToken = sURLRefreshToken.Substring(0, sURLRefreshToken.LastIndexOf('/'));
            sURLRefreshToken += "/token";
            // A single scheme named "bearerAuth" is registered in components. The security
            // requirement that applies it to the whole document is spliced into the JSON text
            // after serialization.
            var scheme = new OpenApiSecurityScheme
            {
                Name = "bearerAuth",
                Type = SecuritySchemeType.OAuth2,
                Scheme = "bearer",
                Flows = new OpenApiOAuthFlows
                {
                    Password = new OpenApiOAuthFlow
                    {
                        RefreshUrl = new Uri(sURLRefreshToken),
                        TokenUrl = new Uri(sURLRefreshToken)
                    }
                }
            };
            string serverapiurl = sURLAPI;
            // Same trimming as the token URL: "base/" becomes "base/webapi", and every path added
            // later is relative to this single server entry.
            serverapiurl = serverapiurl.Substring(0, serverapiurl.LastIndexOf('/'));
            serverapiurl += "/webapi";
            string imgsrc = "";
            // The logo tag is filled only when the key exists and its value is not empty;
            // otherwise its description stays empty.
            if (Config.AppSettings.ContainsKey("OfflineApp_Logo"))
            {
                string draAbsoluteUrl = oCurrent.AbsoluteUri;
                // Drops the last segment of the current absolute URI, keeping everything before
                // its final slash.
                draAbsoluteUrl = draAbsoluteUrl.Substring(0, draAbsoluteUrl.LastIndexOf('/'));
                imgsrc = Config.AppSettings["OfflineApp_Logo"].Value;
                if (!string.IsNullOrEmpty(imgsrc))
                {
                    // Each "~" in the configured logo path is replaced by that trimmed URI, so
                    // "~/img/logo.png" becomes the trimmed URI followed by "/img/logo.png".
                    imgsrc = imgsrc.Replace("~", draAbsoluteUrl);
                }
            }            
            string aadURL = "";
            if (Config.AppSettings.ContainsKey("aadLoginEnabled"))
            {
                string enabled = Config.AppSettings["aadLoginEnabled"].Value;
                // bool.Parse accepts only "true" or "false" (case-insensitive, surrounding spaces
                // allowed) and throws on anything else, which aborts the whole response.
                if (!string.IsNullOrEmpty(enabled) && bool.Parse(enabled))
                {
                    string tenant = Config.AppSettings["aadTenant"].Value;
                    string clientId = Config.AppSettings["aadClientId"].Value;
                    string redirectUrl = "mobileapp://app.example";
                    // The authorize endpoint is a template whose {tenant}, {clientId} and
                    // {redirectUrl} placeholders are replaced with the two app settings and the
                    // fixed redirect value.
                    aadURL = Config.AppSettings["aadAuthorizeEndPoint"].Value.Replace("{tenant}", tenant).Replace("{clientId}", clientId).Replace("{redirectUrl}", redirectUrl);
                }
            }
            // The three document-level tags carry values in their descriptions: the status title
            // and text, the logo URL, and the sign-in URL. Each of the last two may be empty.
            var openapi = new OpenApiDocument
            {
                Info = new OpenApiInfo
                {
                    Version = GlobalVars.VersionStr,
                    Title = Config.AppSettings["ProjectName"].Value + " Web API",
                },
                Servers = new List<OpenApiServer> { new OpenApiServer { Url = serverapiurl } },
                Components = new OpenApiComponents
                {
                    SecuritySchemes = new Dictionary<string, OpenApiSecurityScheme>
                    {
                        { "bearerAuth", scheme }
                    }
                },
                Paths = new OpenApiPaths(),
                Tags = new List<OpenApiTag> {
                new OpenApiTag {Name=title, Description=desc},
                new OpenApiTag {Name="Logo", Description=imgsrc},
                new OpenApiTag {Name="aadURL", Description=aadURL}
                }
            };
            // Routes are added only when enabled. The generic templates come first and the
            // per-object routes after; the object routes use literal object names, so their path
            // keys differ from the templated ones.
            if (canView)
            {
                // Several of these methods add different HTTP methods to one shared path key.
                // CreatePath merges them into a single path item, so calling any one of them twice
                // would fail on the duplicate operation.
                AddListMethod(ref openapi);
                AddListViewMethod(ref openapi);
                AddViewSchemaMethod(ref openapi);
                AddGetObjectByFilter(ref openapi);
                AddGetObjectById(ref openapi);
                AddPostObject(ref openapi);
                AddPutObjectByFilter(ref openapi);
                AddPutObjectById(ref openapi);
                AddDeleteObjectByFilter(ref openapi);
                AddDeleteObjectById(ref openapi);
                AddExecProcess(ref openapi);
                AddExecProcessByFilter(ref openapi);
                AddExecProcessById(ref openapi);
                AddGetContext(ref openapi);
                // This configuration connection is used only by AddDataObjInsert, to read the
                // child-object relations that shape each insert body.
                DataManager dm = new DataManager("ConfConnectionString", false);
                // An exception here propagates with the object name prepended and ends the request
                // without a document.
                AddObjectMethods(ref openapi, dm);
                if (dm != null) dm.Close();
            }            
            //Prepare Result
            var sw = new StringWriter();
            // SerializeAsV3 writes the whole document as OpenAPI 3 JSON into the StringWriter.
            var writer = new OpenApiJsonWriter(sw);
            openapi.SerializeAsV3(writer);
            // The security array is inserted two characters before the end of the serialized text.
            // The code depends on that position falling just inside the closing brace of the root
            // object, so the requirement becomes a top-level property that applies "bearerAuth" to
            // every operation.
            return new HttpResponseMessage()
            {
                Content = new StringContent(sw.ToString().Insert(sw.ToString().Length - 2, ",\"security\": [{\"bearerAuth\": []}]"), Encoding.UTF8, "application/json")
            };

        }

        #region GetList
        /// <summary>
        /// Generic GET on "/object/{objectname}", which selects rows of any named object by a
        /// required where-clause filter in the query string.
        /// </summary>
        private static void AddGetObjectByFilter(ref OpenApiDocument doc)
        {
            //Create path
            OpenApiOperation path = CreatePath(ref doc, "/object/{objectname}", "Get object data using filter param", OperationType.Get);
            path.Parameters.Add(new OpenApiParameter
            {
                Name = "objectname",
                Required = true,
                Description = "Entity object name to get data.",
                AllowEmptyValue = false,
                In = ParameterLocation.Path,
                Schema = new OpenApiSchema
                {
                    Nullable = false,
                    Type = "string"
                }
            });
            // Here filter is required and may not be empty, unlike the optional filter on the list
            // routes.
            path.Parameters.Add(new OpenApiParameter
            {
                Name = "filter",
                Required = true,
                Description = "Where Sentence to filter the object",
                AllowEmptyValue = false,
                In = ParameterLocation.Query,
                Schema = new OpenApiSchema
                {
                    Nullable = false,
                    Type = "string"
                }
            });
        }
        /// <summary>
        /// Generic GET on "/object/{objectname}/{id}". Both segments are required path strings, so
        /// an id of any key type is documented as text.
        /// </summary>
        private static void AddGetObjectById(ref OpenApiDocument doc)
        {
            //Create path
            OpenApiOperation path = CreatePath(ref doc, "/object/{objectname}/{id}", "Get object data using ID", OperationType.Get);
            path.Parameters.Add(new OpenApiParameter
            {
                Name = "objectname",
                Required = true,
                Description = "Entity object name to get data.",
                AllowEmptyValue = false,
                In = ParameterLocation.Path,
                Schema = new OpenApiSchema
                {
                    Nullable = false,
                    Type = "string"
                }
            });
            path.Parameters.Add(new OpenApiParameter
            {
                Name = "id",
                Required = true,
                Description = "Object ID",
                AllowEmptyValue = false,
                In = ParameterLocation.Path,
                Schema = new OpenApiSchema
                {
                    Nullable = false,
                    Type = "string"
                }
            });
        }
        #endregion
        #region Data Handling
        /// <summary>
        /// Generic insert: POST on "/object/{objectname}" with the free-form JSON body from
        /// AddDataObj. It joins the GET, PUT and DELETE operations on the same path item.
        /// </summary>
        private static void AddPostObject(ref OpenApiDocument doc)
        {
            //Create path
            OpenApiOperation path = CreatePath(ref doc, "/object/{objectname}", "Insert new object in database", OperationType.Post);
            path.Parameters.Add(new OpenApiParameter
            {
                Name = "objectname",
                Required = true,
                Description = "Entity object name to insert data.",
                AllowEmptyValue = false,
                In = ParameterLocation.Path,
                Schema = new OpenApiSchema
                {
                    Nullable = false,
                    Type = "string"
                }
            });
            // The generic body has no per-property schema because the object is not known until
            // the request names it.
            AddDataObj(ref path);
        }
        /// <summary>
        /// Generic update by filter: PUT on the same path as the generic GET, with a required
        /// filter and a free-form body.
        /// </summary>
        private static void AddPutObjectByFilter(ref OpenApiDocument doc)
        {
            //Create path
            OpenApiOperation path = CreatePath(ref doc, "/object/{objectname}", "Update object data using filter param", OperationType.Put);
            path.Parameters.Add(new OpenApiParameter
            {
                Name = "objectname",
                Required = true,
                Description = "Entity object name to get data.",
                AllowEmptyValue = false,
                In = ParameterLocation.Path,
                Schema = new OpenApiSchema
                {
                    Nullable = false,
                    Type = "string"
                }
            });
            path.Parameters.Add(new OpenApiParameter
            {
                Name = "filter",
                Required = true,
                Description = "Where Sentence to filter the object",
                AllowEmptyValue = false,
                In = ParameterLocation.Query,
                Schema = new OpenApiSchema
                {
                    Nullable = false,
                    Type = "string"
                }
            });
            AddDataObj(ref path);
        }
        /// <summary>
        /// Generic update by id: PUT on "/object/{objectname}/{id}", with both segments required
        /// and a free-form body.
        /// </summary>
        private static void AddPutObjectById(ref OpenApiDocument doc)
        {
            //Create path
            OpenApiOperation path = CreatePath(ref doc, "/object/{objectname}/{id}", "Update object data using ID", OperationType.Put);
            path.Parameters.Add(new OpenApiParameter
            {
                Name = "objectname",
                Required = true,
                Description = "Entity object name to update data.",
                AllowEmptyValue = false,
                In = ParameterLocation.Path,
                Schema = new OpenApiSchema
                {
                    Nullable = false,
                    Type = "string"
                }
            });
            path.Parameters.Add(new OpenApiParameter
            {
                Name = "id",
                Required = true,
                Description = "Object ID",
                AllowEmptyValue = false,
                In = ParameterLocation.Path,
                Schema = new OpenApiSchema
                {
                    Nullable = false,
                    Type = "string"
                }
            });
            AddDataObj(ref path);
        }
        /// <summary>
        /// Generic delete by filter: DELETE on "/object/{objectname}" with a required filter and no
        /// request body.
        /// </summary>
        private static void AddDeleteObjectByFilter(ref OpenApiDocument doc)
        {
            //Create path
            OpenApiOperation path = CreatePath(ref doc, "/object/{objectname}", "Delete object data using filter param", OperationType.Delete);
            path.Parameters.Add(new OpenApiParameter
            {
                Name = "objectname",
                Required = true,
                Description = "Entity object name to delete data.",
                AllowEmptyValue = false,
                In = ParameterLocation.Path,
                Schema = new OpenApiSchema
                {
                    Nullable = false,
                    Type = "string"
                }
            });
            path.Parameters.Add(new OpenApiParameter
            {
                Name = "filter",
                Required = true,
                Description = "Where Sentence to filter the object",
                AllowEmptyValue = false,
                In = ParameterLocation.Query,
                Schema = new OpenApiSchema
                {
                    Nullable = false,
                    Type = "string"
                }
            });

        }
        /// <summary>
        /// Generic delete by id: DELETE on "/object/{objectname}/{id}" with no request body.
        /// </summary>
        private static void AddDeleteObjectById(ref OpenApiDocument doc)
        {
            //Create path
            OpenApiOperation path = CreatePath(ref doc, "/object/{objectname}/{id}", "Delete object data using ID", OperationType.Delete);
            path.Parameters.Add(new OpenApiParameter
            {
                Name = "objectname",
                Required = true,
                Description = "Entity object name to delete data.",
                AllowEmptyValue = false,
                In = ParameterLocation.Path,
                Schema = new OpenApiSchema
                {
                    Nullable = false,
                    Type = "string"
                }
            });
            path.Parameters.Add(new OpenApiParameter
            {
                Name = "id",
                Required = true,
                Description = "Object ID",
                AllowEmptyValue = false,
                In = ParameterLocation.Path,
                Schema = new OpenApiSchema
                {
                    Nullable = false,
                    Type = "string"
                }
            });
        }
        #endregion
        #region Exec Process
        /// <summary>
        /// POST that runs a named process against the rows of an object chosen by a required
        /// filter; the process input travels as a free-form JSON body.
        /// </summary>
        private static void AddExecProcessByFilter(ref OpenApiDocument doc)
        {
            //Create path
            OpenApiOperation path = CreatePath(ref doc, "/exec/{processname}/{objectname}", "Execute obrivia process with object using filter param", OperationType.Post);
            path.Parameters.Add(new OpenApiParameter
            {
                Name = "processname",
                Required = true,
                Description = "Process Name in obrivia processes repository.",
                AllowEmptyValue = false,
                In = ParameterLocation.Path,
                Schema = new OpenApiSchema
                {
                    Nullable = false,
                    Type = "string"
                }
            });
            path.Parameters.Add(new OpenApiParameter
            {
                Name = "objectname",
                Required = true,
                Description = "Entity object name to delete data.",
                AllowEmptyValue = false,
                In = ParameterLocation.Path,
                Schema = new OpenApiSchema
                {
                    Nullable = false,
                    Type = "string"
                }
            });
            path.Parameters.Add(new OpenApiParameter
            {
                Name = "filter",
                Required = true,
                Description = "Where Sentence to filter the object",
                AllowEmptyValue = false,
                In = ParameterLocation.Query,
                Schema = new OpenApiSchema
                {
                    Nullable = false,
                    Type = "string"
                }
            });
            AddDataObj(ref path);
        }
        /// <summary>
        /// Same as the filter variant, except that the target row is named by an {id} path segment
        /// instead of a filter.
        /// </summary>
        private static void AddExecProcessById(ref OpenApiDocument doc)
        {
            //Create path
            OpenApiOperation path = CreatePath(ref doc, "/exec/{processname}/{objectname}/{id}", "Execute obrivia process with object using ID", OperationType.Post);
            path.Parameters.Add(new OpenApiParameter
            {
                Name = "processname",
                Required = true,
                Description = "Process Name in obrivia processes repository.",
                AllowEmptyValue = false,
                In = ParameterLocation.Path,
                Schema = new OpenApiSchema
                {
                    Nullable = false,
                    Type = "string"
                }
            });
            path.Parameters.Add(new OpenApiParameter
            {
                Name = "objectname",
                Required = true,
                Description = "Entity object name to delete data.",
                AllowEmptyValue = false,
                In = ParameterLocation.Path,
                Schema = new OpenApiSchema
                {
                    Nullable = false,
                    Type = "string"
                }
            });
            path.Parameters.Add(new OpenApiParameter
            {
                Name = "id",
                Required = true,
                Description = "Object ID",
                AllowEmptyValue = false,
                In = ParameterLocation.Path,
                Schema = new OpenApiSchema
                {
                    Nullable = false,
                    Type = "string"
                }
            });
            AddDataObj(ref path);
        }
        /// <summary>
        /// Registers GET "/context" with no parameters and no body; nothing else is attached to the
        /// returned operation.
        /// </summary>
        private static void AddGetContext(ref OpenApiDocument doc)
        {
            //Create path
            OpenApiOperation path = CreatePath(ref doc, "/context", "Get context vars of current user", OperationType.Get);
        }
        /// <summary>
        /// POST "/exec/{processname}" for processes that take no object; only the process name and
        /// a free-form body are documented.
        /// </summary>
        private static void AddExecProcess(ref OpenApiDocument doc)
        {
            //Create path
            OpenApiOperation path = CreatePath(ref doc, "/exec/{processname}", "Execute obrivia process without object", OperationType.Post);
            path.Parameters.Add(new OpenApiParameter
            {
                Name = "processname",
                Required = true,
                Description = "Process Name in obrivia processes repository.",
                AllowEmptyValue = false,
                In = ParameterLocation.Path,
                Schema = new OpenApiSchema
                {
                    Nullable = false,
                    Type = "string"
                }
            });
            AddDataObj(ref path);
        }
        #endregion
        #region Views Methods
        /// <summary>
        /// Generic list route. Apart from objectname, every parameter is optional: page defaults to
        /// 0 and pageSize to WA_Entity.defaultPagesize.
        /// </summary>
        private static void AddListMethod(ref OpenApiDocument doc)
        {
            //Create path
            OpenApiOperation path = CreatePath(ref doc, "/list/{objectname}", "Get object data", OperationType.Get);
            path.Parameters.Add(new OpenApiParameter
            {
                Name = "objectname",
                Required = true,
                Description = "Entity object name to get data.",
                AllowEmptyValue = false,
                In = ParameterLocation.Path,
                Schema = new OpenApiSchema
                {
                    Nullable = false,
                    Type = "string"
                }
            });
            // Optional where-clause. An empty value is allowed here, whereas the object routes
            // reject an empty filter.
            path.Parameters.Add(new OpenApiParameter
            {
                Name = "filter",
                Description = "Where Sentence to filter the list",
                AllowEmptyValue = true,
                In = ParameterLocation.Query,
                Schema = new OpenApiSchema
                {
                    Nullable = true,
                    Type = "string"
                }
            });
            path.Parameters.Add(new OpenApiParameter
            {
                Name = "page",
                Description = "Page Position",
                AllowEmptyValue = true,
                In = ParameterLocation.Query,
                Schema = new OpenApiSchema
                {
                    Default = new OpenApiInteger(0),
                    Nullable = true,
                    Type = "integer"
                }
            });
            path.Parameters.Add(new OpenApiParameter
            {
                Name = "pageSize",
                Description = "Number of rows per page",
                AllowEmptyValue = true,
                In = ParameterLocation.Query,
                Schema = new OpenApiSchema
                {
                    Default = new OpenApiInteger(WA_Entity.defaultPagesize),
                    Nullable = true,
                    Type = "integer"
                }
            });
            path.Parameters.Add(new OpenApiParameter
            {
                Name = "orderBy",
                Description = "Order By sentence to get rows sorted",
                AllowEmptyValue = true,
                In = ParameterLocation.Query,
                Schema = new OpenApiSchema
                {
                    Nullable = true,
                    Type = "string"
                }
            });
        }
        /// <summary>
        /// Like the list route, but the rows come from a named view of the object, given as a
        /// second required path segment.
        /// </summary>
        private static void AddListViewMethod(ref OpenApiDocument doc)
        {
            //Create path
            OpenApiOperation path = CreatePath(ref doc, "/list/{objectname}/{viewname}", "Get data using obrivia view.", OperationType.Get);
            path.Parameters.Add(new OpenApiParameter
            {
                Name = "objectname",
                Required = true,
                Description = "Entity object name to get data.",
                AllowEmptyValue = false,
                In = ParameterLocation.Path,
                Schema = new OpenApiSchema
                {
                    Nullable = false,
                    Type = "string"
                }
            });
            path.Parameters.Add(new OpenApiParameter
            {
                Name = "viewname",
                Required = true,
                Description = "Obrivia view name to get data.",
                AllowEmptyValue = false,
                In = ParameterLocation.Path,
                Schema = new OpenApiSchema
                {
                    Nullable = false,
                    Type = "string"
                }
            });
            path.Parameters.Add(new OpenApiParameter
            {
                Name = "filter",
                Description = "Where Sentence to filter the list",
                AllowEmptyValue = true,
                In = ParameterLocation.Query,
                Schema = new OpenApiSchema
                {
                    Nullable = true,
                    Type = "string"
                }
            });
            path.Parameters.Add(new OpenApiParameter
            {
                Name = "page",
                Description = "Page Position",
                AllowEmptyValue = true,
                In = ParameterLocation.Query,
                Schema = new OpenApiSchema
                {
                    Default = new OpenApiInteger(0),
                    Nullable = true,
                    Type = "integer"
                }
            });
            path.Parameters.Add(new OpenApiParameter
            {
                Name = "pageSize",
                Description = "Number of rows per page",
                AllowEmptyValue = true,
                In = ParameterLocation.Query,
                Schema = new OpenApiSchema
                {
                    Default = new OpenApiInteger(WA_Entity.defaultPagesize),
                    Nullable = true,
                    Type = "integer"
                }
            });
            path.Parameters.Add(new OpenApiParameter
            {
                Name = "orderBy",
                Description = "Order By sentence to get rows sorted",
                AllowEmptyValue = true,
                In = ParameterLocation.Query,
                Schema = new OpenApiSchema
                {
                    Nullable = true,
                    Type = "string"
                }
            });
        }
        /// <summary>
        /// Registers two schema routes on separate paths, one for an object and one for a view of
        /// it. Neither route gets a query parameter or a body.
        /// </summary>
        private static void AddViewSchemaMethod(ref OpenApiDocument doc)
        {
            //Create path
            OpenApiOperation path = CreatePath(ref doc, "/schema/{objectname}", "Get data schema from obrivia entity.", OperationType.Get);
            path.Parameters.Add(new OpenApiParameter
            {
                Name = "objectname",
                Required = true,
                Description = "Entity object name to get data schema.",
                AllowEmptyValue = false,
                In = ParameterLocation.Path,
                Schema = new OpenApiSchema
                {
                    Nullable = false,
                    Type = "string"
                }
            });
            //Create path
            OpenApiOperation path2 = CreatePath(ref doc, "/schema/{objectname}/{viewname}", "Get data schema from obrivia view.", OperationType.Get);
            // path2 is a different operation on a different path, so it needs its own copy of the
            // objectname parameter.
            path2.Parameters.Add(new OpenApiParameter
            {
                Name = "objectname",
                Required = true,
                Description = "Entity object name to get data schema.",
                AllowEmptyValue = false,
                In = ParameterLocation.Path,
                Schema = new OpenApiSchema
                {
                    Nullable = false,
                    Type = "string"
                }
            });
            path2.Parameters.Add(new OpenApiParameter
            {
                Name = "viewname",
                Required = true,
                Description = "Obrivia view name to get data schema.",
                AllowEmptyValue = false,
                In = ParameterLocation.Path,
                Schema = new OpenApiSchema
                {
                    Nullable = false,
                    Type = "string"
                }
            });
        }
        #endregion
        #region Api Methods Helper
        //Build Standard Schema
        private static OpenApiOperation CreatePath(ref OpenApiDocument Doc, string Path, string Description, OperationType OperationType, string Tag = "")
        {
            // A new error schema is built on each call. It has no Reference, so it is written
            // inline under each 401 response as an object with string Error, Message and Details
            // properties.
            var errorSchema = new OpenApiSchema()
            {
                Type = "object",
                Properties =
                {
                    ["Error"] = new OpenApiSchema()
                    {
                        Type = "string"
                    },
                    ["Message"] = new OpenApiSchema()
                    {
                        Type = "string"
                    },
                    ["Details"] = new OpenApiSchema()
                    {
                        Type = "string"
                    }
                }
            };
            // Paths is keyed by path text, and several operation types share one path (for example
            // GET, POST, PUT and DELETE on "/object/{objectname}"). The first call creates the
            // path item and later calls add to it.
            if (!Doc.Paths.ContainsKey(Path))
            {
                Doc.Paths.Add(Path, new OpenApiPathItem
                {
                    Operations =
                        {
                            [OperationType] = new OpenApiOperation
                            {
                                Summary = Description,
                                Responses =
                                {
                                    ["200"] = new OpenApiResponse
                                    {
                                        Description = "Ok"
                                    },
                                    ["401"] = new OpenApiResponse
                                    {
                                        Description = "Unauthorized error",
                                        Content =
                                        {
                                            ["application/json"] =  new OpenApiMediaType
                                            {
                                                Schema = errorSchema
                                            }
                                        }
                                    }
                                },
                                Parameters = new List<OpenApiParameter>()
                            }
                        }
                });
            }
            else
            {
                // Operations.Add throws if this operation type already exists on the path. Inside
                // AddObjectMethods that surfaces as an exception naming the object being
                // processed.
                Doc.Paths[Path].Operations.Add(OperationType, new OpenApiOperation
                {
                    Summary = Description,
                    Responses =
                    {
                        ["200"] = new OpenApiResponse
                        {
                            Description = "Ok"
                        },
                        ["401"] = new OpenApiResponse
                        {
                            Description = "Unauthorized error",
                            Content =
                            {
                                ["application/json"] =  new OpenApiMediaType
                                {
                                    Schema = errorSchema
                                }
                            }
                        }
                    },
                    Parameters = new List<OpenApiParameter>()
                });
            }
            // With no tag given the operation joins the generic group. Operations exist only when
            // the web API is enabled, so this name matches the first document-level tag.
            if (string.IsNullOrEmpty(Tag))
            {
                Doc.Paths[Path].Operations[OperationType].Tags.Add(new OpenApiTag { Name = "Generic Definition", Description = "Obrivia Generic Api Definition" });
            }
            else
            {
                // Per-object routes pass the object name, so tools that group operations by tag
                // list each object's routes together.
                Doc.Paths[Path].Operations[OperationType].Tags.Add(new OpenApiTag { Name = Tag });
            }
            // Returns the instance stored in the document, so parameters and bodies the caller
            // adds afterwards are serialized with it.
            return Doc.Paths[Path].Operations[OperationType];
        }
        /// <summary>
        /// Free-form body for generic routes. It replaces any existing request body with a JSON
        /// object schema whose example is the sample JSON held as a string value.
        /// </summary>
        private static void AddDataObj(ref OpenApiOperation op)
        {
            op.RequestBody = new OpenApiRequestBody();
            op.RequestBody.Content.Add(
                        "application/json",
                        new OpenApiMediaType
                        {
                            Encoding = new Dictionary<string, OpenApiEncoding>()
                            {
                                {
                                    "application/json",
                                    new OpenApiEncoding
                                    {
                                        ContentType = "application/json"
                                    }
                                }
                            },
                            Schema =  new OpenApiSchema { Type = "object", Example = new OpenApiString("{\"FieldOne\":1,\"FieldTwo\":\"ValueString\"}") }
                        });
        }
        /// <summary>
        /// Insert bodies differ from update bodies because they may carry child rows. The relations
        /// for the object are read once here, and BuildDataObjInsert walks them recursively.
        /// </summary>
        private static void AddDataObjInsert(string ObjectName, ObjectPropertyCollection props, ref OpenApiOperation op, DataManager dm)
        {
            // Only relations flagged CanInsert are read, and the inner join to Objects supplies
            // each child's collection name. All depths come from this single query keyed on the
            // root object name, so grandchild relations must be stored under the root too.
            DataTable objRelated = dm.DataTable("SELECT WebAPI_Objects_Relations.ObjectName, WebAPI_Objects_Relations.ChildObject, WebAPI_Objects_Relations.ObjectPath, Objects.ObjectName as CollectionName FROM WebAPI_Objects_Relations INNER JOIN Objects ON WebAPI_Objects_Relations.ChildObject = Objects.ObjectChildName WHERE WebAPI_Objects_Relations.CanInsert = 1 AND WebAPI_Objects_Relations.ObjectName = @ObjectName", new List<DbParameter> { new SqlParameter("@ObjectName", ObjectName) });
            // The object name serves both as the schema name and as the root of the pipe-separated
            // relation path.
            OpenApiSchema s = BuildDataObjInsert(ObjectName, ObjectName, props, objRelated);
            op.RequestBody = new OpenApiRequestBody();
            op.RequestBody.Content.Add(
                        "application/json",
                        new OpenApiMediaType
                        {
                            Encoding = new Dictionary<string, OpenApiEncoding>()
                            {
                                {
                                    "application/json",
                                    new OpenApiEncoding
                                    {
                                        ContentType = "application/json"
                                    }
                                }
                            },
                            Schema = s
                        });
        }
        /// <summary>
        /// Builds one object schema from the properties, then recurses into direct children whose
        /// stored paths extend ObjectPath by exactly one "|" segment.
        /// </summary>
        private static OpenApiSchema BuildDataObjInsert(string Name, string ObjectPath, ObjectPropertyCollection props, DataTable objRelated)
        {
            // Required names go into a SortedSet, so they come out sorted and a repeated name is
            // kept once.
            OpenApiSchema s = new OpenApiSchema()
            {
                Type = "object",
                Required = new SortedSet<string>()
            };
            foreach (ObjectProperty prop in props.Values)
            {
                try
                {
                    // Properties that fail IsValuableType are left out of the body schema
                    // entirely.
                    if (prop.IsValuableType())
                    {
                        string t = DataTypeToOpenType(prop.DataType);
                        // Nullable is the inverse of IsRequired, and the description ends with a
                        // newline. A value list appended below therefore reads, for example,
                        // "Status\n\nValues:\nA - Active".
                        OpenApiSchema ss = new OpenApiSchema
                        {
                            Type = t,
                            Title = prop.Label,
                            Nullable = !prop.IsRequired,
                            Default = GetDefaultApiValue(prop.DefaultValue, t),
                            Description = prop.DescriptionInApi + "\n",
                        };
                        if (prop.ShowValuesInApi)
                        {
                            Translator tr = new Translator();
                            // Value lists are cached under the schema name, which for nested
                            // children is the child object name and not the root's.
                            DataTable dt = GetPropValues(Name, prop);
                            string values = "\n" + tr.Translate("Values") + ":";
                            foreach (DataRow dr in dt.Rows)
                            {
                                values += "\n" + dr[prop.SQLValueField].ToString() + " - " + dr[prop.SQLDisplayField].ToString();
                                // Each value-field text becomes a string enum entry, while the
                                // matching display text appears only in the description line
                                // "value - display".
                                ss.Enum.Add(new OpenApiString(dr[prop.SQLValueField].ToString()));
                            }
                            ss.Description += values;
                        }
                        s.Properties.Add(prop.Name, ss);
                        if (prop.IsRequired)
                        {
                            s.Required.Add(prop.Name);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Adds the property name to the message. AddObjectMethods then prepends the
                    // object name, giving for example "AddObjectMethods - Object name: X. Error:
                    // AddDataObj - Property name: Y. Error: ...".
                    throw new Exception("AddDataObj - Property name: " + prop.Name + ". Error: " + ex.Message);
                }
            }
            // Keeps only direct children. With ObjectPath "Order", the row "Order|Line" (one pipe,
            // which is zero plus one) is kept, while "Order|Line|Tax" (two pipes) is skipped here
            // and picked up when the recursion reaches "Order|Line".
            List<DataRow> childrenObjects = objRelated.AsEnumerable().Where(row => row.Field<string>("ObjectPath").StartsWith(ObjectPath + "|") &&
            row.Field<string>("ObjectPath").Count(c => c == '|') == ObjectPath.Count(c => c == '|') + 1).ToList();
            if (childrenObjects.Count() > 0)
            {
                // Object settings are loaded, from cache when possible, only when there are
                // children to resolve.
                SystemObjectSettings objSettings = GetObjSettings();
                OpenApiSchema schemaRel = new OpenApiSchema() { Type = "object" };
                foreach (DataRow rw in childrenObjects)
                {
                    // The recursive path is built from ChildObject. Grandchildren are found only
                    // if their stored ObjectPath uses the same child names in the same order.
                    OpenApiSchema ss = BuildDataObjInsert(rw["ChildObject"].ToString(), ObjectPath + "|" + rw["ChildObject"].ToString(), objSettings.Objects()[rw["ChildObject"].ToString()].Properties, objRelated);
                    // Each child collection becomes an array of child schemas keyed by its
                    // collection name; a second row with the same collection name makes Add throw.
                    schemaRel.Properties.Add(rw["CollectionName"].ToString(), new OpenApiSchema { Type = "array", Items = ss} );
                }
                // If the object already has a property named "RELATED", the child schemas are
                // built but left unattached, and the existing property is kept.
                if(!s.Properties.ContainsKey("RELATED"))
                {
                    s.Properties.Add("RELATED", schemaRel);
                }
            }
            return s;
        }
        /// <summary>
        /// Same property-to-schema loop as the insert builder, but without relations. It serves
        /// update and process bodies and replaces any body already on the operation.
        /// </summary>
        private static void AddDataObj(string Name, ObjectPropertyCollection props, ref OpenApiOperation op)
        {
            OpenApiSchema schema = new OpenApiSchema()
            {
                Type = "object",
                Required = new SortedSet<string>()
            };
            foreach (ObjectProperty prop in props.Values)
            {
                try
                {
                    if (prop.IsValuableType())
                    {
                        string t = DataTypeToOpenType(prop.DataType);
                        OpenApiSchema s = new OpenApiSchema
                        {
                            Type = t,
                            Title = prop.Label,
                            Nullable = !prop.IsRequired,
                            Default = GetDefaultApiValue(prop.DefaultValue, t),
                            Description = prop.DescriptionInApi + "\n",
                        };
                        if (prop.ShowValuesInApi)
                        {
                            Translator tr = new Translator();
                            DataTable dt = GetPropValues(Name, prop);
                            string values = "\n" + tr.Translate("Values") + ":";
                            foreach (DataRow dr in dt.Rows)
                            {
                                values += "\n" + dr[prop.SQLValueField].ToString() + " - " + dr[prop.SQLDisplayField].ToString();
                                s.Enum.Add(new OpenApiString(dr[prop.SQLValueField].ToString()));
                            }
                            s.Description += values;
                        }
                        schema.Properties.Add(prop.Name, s);
                        if (prop.IsRequired)
                        {
                            schema.Required.Add(prop.Name);
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("AddDataObj - Property name: " + prop.Name + ". Error: " + ex.Message);
                }
            }
            op.RequestBody = new OpenApiRequestBody();
            op.RequestBody.Content.Add(
                        "application/json",
                        new OpenApiMediaType
                        {
                            Encoding = new Dictionary<string, OpenApiEncoding>()
                            {
                                {
                                    "application/json",
                                    new OpenApiEncoding
                                    {
                                        ContentType = "application/json"
                                    }
                                }
                            },
                            Schema = schema
                        });
        }
        /// <summary>
        /// Returns the rows listing a property's allowed values. The cache key joins the schema
        /// name and property name, so the same property name on two objects is cached separately.
        /// </summary>
        private static DataTable GetPropValues(string Name, ObjectProperty prop)
        {
            DataTable dt = (DataTable)MyCache.GetItem("ValuesInApi-" + Name + "-" + prop.Name);
            if (dt == null)
            {
                // The values query runs on the property's own connection, not on the configuration
                // connection that GetApiGenericDefinition opened.
                DataManager dm = new DataManager(prop.ConnStringId, false);
                try
                {
                    Encryption encr = new Encryption();
                    // The stored SQL is decrypted before it runs; the rows must contain the
                    // property's SQLValueField and SQLDisplayField columns, which the callers
                    // index.
                    dt = dm.DataTable(encr.DeCrypt(prop.SQLSentence));
                    // The table is stored with -1 as the cache argument, so later documents reuse
                    // these rows instead of querying again.
                    MyCache.AddItem("ValuesInApi-" + Name + "-" + prop.Name, dt, -1);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    // The connection is closed whether the query succeeds or throws.
                    if (dm != null) dm.Close();
                }

            }
            return dt;
        }
        /// <summary>
        /// Maps a property data type name onto the four OpenAPI scalar types by case-insensitive
        /// substring tests, checked in order.
        /// </summary>
        private static string DataTypeToOpenType(string type)
        {
            type = type.ToLower();
            // "System.Int32" is lowered to "system.int32" and matches here. Text that matches no
            // test, for example "System.Guid", falls through to "string".
            if (type.Contains("integer") || type.Contains("system.int32") || type.Contains("system.int16"))
            {
                return "integer";
            }
            else if (type.Contains("bool") || type.Contains("system.boolean"))
            {
                return "boolean";
            }
            else if (type.Contains("float") || type.Contains("decimal") || type.Contains("double") || type.Contains("system.decimal"))
            {
                return "number";
            }
            else
            {
                return "string";
            }
        }
        /// <summary>
        /// Turns a property default into a typed OpenAPI value chosen by substring tests on the
        /// type text. When parsing fails, the raw text is kept as a string rather than dropped.
        /// </summary>
        private static IOpenApiAny GetDefaultApiValue(string value, string openType)
        {
            // A blank default returns null, which leaves the schema's Default unset.
            if (Util.IsBlank(value))
            {
                return null;
            }
            IOpenApiAny r;
            if (openType.Contains("integer") || openType.Contains("system.int32") || openType.Contains("system.int16"))
            {
                try
                {
                    // "5" becomes the integer 5. "abc" makes int.Parse throw, and the value is
                    // written as the string "abc".
                    r = new OpenApiInteger(int.Parse(value));
                }
                catch (Exception)
                {
                    r = new OpenApiString(value);
                }
            }
            else if (openType.Contains("boolean") || openType.Contains("system.boolean"))
            {
                try
                {
                    // If Util.ConvertToBoolean throws, the catch below keeps the original text as
                    // a string default.
                    r = new OpenApiBoolean(Util.ConvertToBoolean(value));
                }
                catch (Exception)
                {
                    r = new OpenApiString(value);
                }
            }
            else if (openType.Contains("float") || openType.Contains("decimal") || openType.Contains("double") || openType.Contains("system.decimal"))
            {
                try
                {
                    // double.Parse uses the current culture, so whether "1.5" parses depends on
                    // the server's decimal separator; a failed parse keeps the text.
                    r = new OpenApiDouble(double.Parse(value));
                }
                catch (Exception)
                {
                    r = new OpenApiString(value);
                }
            }
            else
            {
                // Every other type keeps the default as plain text.
                return new OpenApiString(value);
            }
            return r;
        }
        /// <summary>
        /// Returns the object settings for the whole system. They are built from the configuration
        /// connection on a cache miss and otherwise taken from the cache.
        /// </summary>
        private static SystemObjectSettings GetObjSettings()
        {
            // The connection collection is created on every call, though it is only used when the
            // cache is empty.
            UserConnectionCollection userConnections = new UserConnectionCollection("ConfConnectionString", "DataConnectionString");
            SystemObjectSettings objSettings;
            if (MyCache.GetItem("SystemObjectSettings") == null)
            {
                objSettings = new SystemObjectSettings(userConnections.ConfConnString, userConnections.ConfConnDbType);
                // The entry lasts two hours, so changes to object settings appear in the document
                // only after it expires or the cache is cleared.
                MyCache.AddItem("SystemObjectSettings", objSettings, new TimeSpan(2, 0, 0), true);
            }
            else
            {
                objSettings = (SystemObjectSettings)MyCache.GetItem("SystemObjectSettings");
            }
            return objSettings;
        }
        /// <summary>
        /// Adds the routes for each configured object, according to its web API flags, its key
        /// count, its data views and its processes. The first object that throws ends the whole
        /// build.
        /// </summary>
        private static void AddObjectMethods(ref OpenApiDocument doc, DataManager dm)
        {
            SystemObjectSettings objSettings = GetObjSettings();

            foreach (ObjectSettings objSett in objSettings.Objects().Values)
            {
                try
                {
                    // Exactly one key field gives "{id}" routes; zero or several give filter
                    // routes. For example, a single key field yields "/object/Customer/{id}",
                    // while two keys yield "/object/Customer" with a required filter.
                    bool keyFields = objSett.KeyFields.Count == 1;
                    #region Insert method
                    // Insert does not depend on the key count: it is always a POST on the bare
                    // object path, with a body that may nest related child rows.
                    if (objSett.WebAPICanInsert)
                    {
                        //Create path Insert 
                        OpenApiOperation path4 = CreatePath(ref doc, "/object/" + objSett.ObjectName, "Insert new " + objSett.Description + " object in database", OperationType.Post, objSett.ObjectName);
                        // The configuration connection is passed along for the relations query.
                        AddDataObjInsert(objSett.ObjectName, objSett.Properties, ref path4, dm);
                    }
                    #endregion
                    #region CRUD methods
                    if (keyFields)
                    {
                        if (objSett.WebAPICanView)
                        {
                            //Create GetObjectByID path  
                            OpenApiOperation path5 = CreatePath(ref doc, "/object/" + objSett.ObjectName + "/{id}", "Get " + objSett.Description + " object data using ID", OperationType.Get, objSett.ObjectName);
                            // The id parameter's description is the text of the single key field,
                            // which tells callers which field the id matches.
                            path5.Parameters.Add(new OpenApiParameter
                            {
                                Name = "id",
                                Required = true,
                                Description = objSett.KeyFields[0].ToString(),
                                AllowEmptyValue = false,
                                In = ParameterLocation.Path,
                                Schema = new OpenApiSchema
                                {
                                    Nullable = false,
                                    Type = "string"
                                }
                            });
                        }
                        if (objSett.WebAPICanEdit)
                        {
                            //Create PutObjectByID path
                            OpenApiOperation path6 = CreatePath(ref doc, "/object/" + objSett.ObjectName + "/{id}", "Update " + objSett.Description + " object data using ID", OperationType.Put, objSett.ObjectName);
                            path6.Parameters.Add(new OpenApiParameter
                            {
                                Name = "id",
                                Required = true,
                                Description = objSett.KeyFields[0].ToString(),
                                AllowEmptyValue = false,
                                In = ParameterLocation.Path,
                                Schema = new OpenApiSchema
                                {
                                    Nullable = false,
                                    Type = "string"
                                }
                            });
                            // Update gets a typed body from the object's properties; the get and
                            // delete routes have none.
                            AddDataObj(objSett.ObjectName, objSett.Properties, ref path6);
                        }
                        if (objSett.WebAPICanDelete)
                        {
                            //Create DeleteObjectByID path
                            OpenApiOperation path8 = CreatePath(ref doc, "/object/" + objSett.ObjectName + "/{id}", "Delete " + objSett.Description + " object data using ID", OperationType.Delete, objSett.ObjectName);
                            path8.Parameters.Add(new OpenApiParameter
                            {
                                Name = "id",
                                Required = true,
                                Description = objSett.KeyFields[0].ToString(),
                                AllowEmptyValue = false,
                                In = ParameterLocation.Path,
                                Schema = new OpenApiSchema
                                {
                                    Nullable = false,
                                    Type = "string"
                                }
                            });
                        }
                    }
                    else
                    {
                        // Without a single key, the get, update and delete routes share the bare
                        // object path with the insert POST, each as a different operation type.
                        if (objSett.WebAPICanView)
                        {
                            //Create GetObjectByFilter path
                            OpenApiOperation path5 = CreatePath(ref doc, "/object/" + objSett.ObjectName, "Get " + objSett.Description + " object data using filter param", OperationType.Get, objSett.ObjectName);
                            path5.Parameters.Add(new OpenApiParameter
                            {
                                Name = "filter",
                                Required = true,
                                Description = "Where Sentence to filter the object",
                                AllowEmptyValue = false,
                                In = ParameterLocation.Query,
                                Schema = new OpenApiSchema
                                {
                                    Nullable = false,
                                    Type = "string"
                                }
                            });
                        }
                        if (objSett.WebAPICanEdit)
                        {
                            //Create PutObjectByFilter path
                            OpenApiOperation path6 = CreatePath(ref doc, "/object/" + objSett.ObjectName, "Update " + objSett.Description + " object data using filter param", OperationType.Put, objSett.ObjectName);
                            path6.Parameters.Add(new OpenApiParameter
                            {
                                Name = "filter",
                                Required = true,
                                Description = "Where Sentence to filter the object",
                                AllowEmptyValue = false,
                                In = ParameterLocation.Query,
                                Schema = new OpenApiSchema
                                {
                                    Nullable = false,
                                    Type = "string"
                                }
                            });
                            AddDataObj(objSett.ObjectName, objSett.Properties, ref path6);
                        }
                        if (objSett.WebAPICanDelete)
                        {
                            //Create DeleteObjectByFilter path
                            OpenApiOperation path8 = CreatePath(ref doc, "/object/" + objSett.ObjectName, "Delete " + objSett.Description + " object data using filter param", OperationType.Delete, objSett.ObjectName);
                            path8.Parameters.Add(new OpenApiParameter
                            {
                                Name = "filter",
                                Required = true,
                                Description = "Where Sentence to filter the object",
                                AllowEmptyValue = false,
                                In = ParameterLocation.Query,
                                Schema = new OpenApiSchema
                                {
                                    Nullable = false,
                                    Type = "string"
                                }
                            });
                        }
                    }
                    #endregion

                    #region Schema Methods
                    // The object's schema route has no parameters because the object name is
                    // already part of the path.
                    if (objSett.WebAPICanView)
                    {
                        //Create schema path
                        OpenApiOperation path2 = CreatePath(ref doc, "/schema/" + objSett.ObjectName, "Get " + objSett.ObjectName + " schema", OperationType.Get, objSett.ObjectName);
                    }
                    // The collection list is gated by its own flag, separate from WebAPICanView,
                    // and takes the same four optional query parameters as the generic list.
                    if (objSett.WebAPICanViewCollection)
                    {
                        //Create List path
                        OpenApiOperation path3 = CreatePath(ref doc, "/list/" + objSett.ObjectName, "Get " + objSett.ObjectName + " data", OperationType.Get, objSett.ObjectName);
                        path3.Parameters.Add(new OpenApiParameter
                        {
                            Name = "filter",
                            Description = "Where Sentence to filter the list",
                            AllowEmptyValue = true,
                            In = ParameterLocation.Query,
                            Schema = new OpenApiSchema
                            {
                                Nullable = true,
                                Type = "string"
                            }
                        });
                        path3.Parameters.Add(new OpenApiParameter
                        {
                            Name = "page",
                            Description = "Page Position",
                            AllowEmptyValue = true,
                            In = ParameterLocation.Query,
                            Schema = new OpenApiSchema
                            {
                                Default = new OpenApiInteger(0),
                                Nullable = true,
                                Type = "integer"
                            }
                        });
                        path3.Parameters.Add(new OpenApiParameter
                        {
                            Name = "pageSize",
                            Description = "Number of rows per page",
                            AllowEmptyValue = true,
                            In = ParameterLocation.Query,
                            Schema = new OpenApiSchema
                            {
                                Default = new OpenApiInteger(WA_Entity.defaultPagesize),
                                Nullable = true,
                                Type = "integer"
                            }
                        });
                        path3.Parameters.Add(new OpenApiParameter
                        {
                            Name = "orderBy",
                            Description = "Order By sentence to get rows sorted",
                            AllowEmptyValue = true,
                            In = ParameterLocation.Query,
                            Schema = new OpenApiSchema
                            {
                                Nullable = true,
                                Type = "string"
                            }
                        });
                    }
                    #endregion

                    #region ObjectViews
                    // Each data view that allows the web API gets a list route and a schema route,
                    // both with the view name as a literal path segment.
                    foreach (ObjectDataViewSettings objDSett in objSett.DataViews.Values)
                    {
                        if (objDSett.WebApiCanView)
                        {
                            //Create GetList path
                            OpenApiOperation path10 = CreatePath(ref doc, "/list/" + objSett.ObjectName + "/" + objDSett.Name, "Get " + objSett.ObjectName + " using " + objDSett.Name + " data view", OperationType.Get, objSett.ObjectName);
                            path10.Parameters.Add(new OpenApiParameter
                            {
                                Name = "filter",
                                Description = "Where Sentence to filter the list",
                                AllowEmptyValue = true,
                                In = ParameterLocation.Query,
                                Schema = new OpenApiSchema
                                {
                                    Nullable = true,
                                    Type = "string"
                                }
                            });
                            path10.Parameters.Add(new OpenApiParameter
                            {
                                Name = "page",
                                Description = "Page Position",
                                AllowEmptyValue = true,
                                In = ParameterLocation.Query,
                                Schema = new OpenApiSchema
                                {
                                    Default = new OpenApiInteger(0),
                                    Nullable = true,
                                    Type = "integer"
                                }
                            });
                            path10.Parameters.Add(new OpenApiParameter
                            {
                                Name = "pageSize",
                                Description = "Number of rows per page",
                                AllowEmptyValue = true,
                                In = ParameterLocation.Query,
                                Schema = new OpenApiSchema
                                {
                                    Default = new OpenApiInteger(WA_Entity.defaultPagesize),
                                    Nullable = true,
                                    Type = "integer"
                                }
                            });
                            path10.Parameters.Add(new OpenApiParameter
                            {
                                Name = "orderBy",
                                Description = "Order By sentence to get rows sorted",
                                AllowEmptyValue = true,
                                In = ParameterLocation.Query,
                                Schema = new OpenApiSchema
                                {
                                    Nullable = true,
                                    Type = "string"
                                }
                            });
                            //Create path
                            OpenApiOperation path11 = CreatePath(ref doc, "/schema/" + objSett.ObjectName + "/" + objDSett.Name, "Get " + objSett.ObjectName + " schema from " + objDSett.Name + " data view", OperationType.Get, objSett.ObjectName);
                        }
                    }
                    #endregion

                    #region Process
                    // A ProcessConfig is built for every process of every object, and only
                    // processes whose config allows the web API are exposed.
                    foreach (ObjectProcess objProc in objSett.ProcessCollection.Values)
                    {
                        ProcessConfig procConf = new ProcessConfig(objProc.ProcessName);
                        if (procConf.WebApiCanView)
                        {
                            
                            // Chooses between id and filter with the same single-key rule as the
                            // CRUD routes.
                            if(keyFields)
                            {
                                //Create Exec path
                                OpenApiOperation path7 = CreatePath(ref doc, "/exec/" + objProc.ProcessName + "/" + objProc.ObjectName + "/{id}", "Execute obrivia process with object using ID", OperationType.Post, objSett.ObjectName);
                                path7.Parameters.Add(new OpenApiParameter
                                {
                                    Name = "id",
                                    Required = true,
                                    Description = objSett.KeyFields[0].ToString(),
                                    AllowEmptyValue = false,
                                    In = ParameterLocation.Path,
                                    Schema = new OpenApiSchema
                                    {
                                        Nullable = false,
                                        Type = "string"
                                    }
                                });
                                // The process parameters, not the object's properties, define the
                                // body. The process name is used as the cache prefix for their
                                // value lists.
                                AddDataObj(objProc.ProcessName, procConf.Params, ref path7);
                            }
                            else
                            {
                                //Create Exec path
                                OpenApiOperation path7 = CreatePath(ref doc, "/exec/" + objProc.ProcessName + "/" + objProc.ObjectName, "Execute obrivia process with object using filter param", OperationType.Post, objSett.ObjectName);
                                path7.Parameters.Add(new OpenApiParameter
                                {
                                    Name = "filter",
                                    Required = true,
                                    Description = "Where Sentence to filter the object",
                                    AllowEmptyValue = false,
                                    In = ParameterLocation.Query,
                                    Schema = new OpenApiSchema
                                    {
                                        Nullable = false,
                                        Type = "string"
                                    }
                                });
                                AddDataObj(objProc.ProcessName, procConf.Params, ref path7);
                            }
                        }
                    }
                    // Processes of the parent collection are exposed under the collection name
                    // with a filter; an object with no parent collection has none.
                    if (!Util.IsBlank(objSett.ParentName))
                    foreach (ObjectProcess refObjProc in objSettings.Collections()[objSett.ParentName].ProcessCollection.Values)
                    {
                        // Same web API check as for the object's own processes, applied to each
                        // process of the parent collection.
                        ProcessConfig refProcConf = new ProcessConfig(refObjProc.ProcessName);
                        if (refProcConf.WebApiCanView)
                        {

                            //Create Exec path
                            OpenApiOperation path18 = CreatePath(ref doc, "/exec/" + refObjProc.ProcessName + "/" + refObjProc.ObjectName, "Execute obrivia process with collection using filter param", OperationType.Post, objSett.ObjectName);
                            // Collection processes always take a filter, whatever the child
                            // object's key count.
                            path18.Parameters.Add(new OpenApiParameter
                            {
                                Name = "filter",
                                Required = true,
                                Description = "Where Sentence to filter the object",
                                AllowEmptyValue = false,
                                In = ParameterLocation.Query,
                                Schema = new OpenApiSchema
                                {
                                    Nullable = false,
                                    Type = "string"
                                }
                            });
                            // The operation carries the child object's tag, so it appears in that
                            // object's group even though its path names the parent collection.
                            AddDataObj(refObjProc.ProcessName, refProcConf.Params, ref path18);
                        }
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    // Only the message text is kept. It gains the object name in front, and the
                    // exception stops the loop over the remaining objects.
                    throw new Exception("AddObjectMethods - Object name: "+objSett.ObjectName+". Error: " + ex.Message.ToString());
                }
            }
        }
        #endregion
    }
}
