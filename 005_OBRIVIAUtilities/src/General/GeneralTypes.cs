using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;


using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using PostSharp.Aspects;
using PostSharp.Serialization;

namespace OBRIVIA.Utilities.General
{
    [Serializable]
    public class BaseCollection : Dictionary<string, object>
    {
        public BaseCollection() : base(StringComparer.CurrentCultureIgnoreCase) { }

        /// <summary>
        /// Copies entries but always uses the case-insensitive comparer, whatever comparer the
        /// source had.
        /// </summary>
        public BaseCollection(BaseCollection d) : base(d, StringComparer.CurrentCultureIgnoreCase) { }
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
    [Serializable]
    public class ClassCollection<T> : Dictionary<string, T>
    {
        public ClassCollection() : base(StringComparer.CurrentCultureIgnoreCase) { }
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    [XmlRoot("dictionary")]
    public class SerializableDictionary<TValue> : Dictionary<string, TValue>, IXmlSerializable
    {
        public SerializableDictionary(StringComparer comparer) : base(comparer)
        {
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(String));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // obtengo si es un elemento vacio para el siguiente control de salida
            bool wasEmpty = reader.IsEmptyElement;

            reader.Read();

            // si es vacio hago return directo
            if (wasEmpty)
                return;

            // Each pass consumes one whole item element, so the loop stops at the dictionary's own
            // end tag.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                string key = Convert.ToString(keySerializer.Deserialize(reader));
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();
                // Add throws on a duplicate key, including keys that differ only by case under a
                // case-insensitive comparer.
                this.Add(key, value);

                reader.ReadEndElement();
                // Skips whitespace between items so the NodeType check sees the next element or
                // the end tag.
                reader.MoveToContent();
            }

            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(String));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            foreach (String key in this.Keys)
            {
                writer.WriteStartElement("item");

                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();

                writer.WriteStartElement("value");
                var v = this[key];
                // Null and DBNull values leave an empty value element instead of serialized
                // content.
                if (v != null && !v.Equals(DBNull.Value))
                {
                    valueSerializer.Serialize(writer, v);
                }
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }

    }

    public class KeyValuePairs : IKeyValuePairs
    {
        private string _Key;
        private Object _Value;
        public string Key
        {
            get { return _Key; }
            set { _Key = value; }
        }
        public Object Value
        {
            get { return _Value; }
            set { _Value = value; }
        }


        /// <summary>
        /// Throws when Value is null. Decimal and Single values get any comma turned into a dot, so
        /// a culture output of 3,5 becomes 3.5.
        /// </summary>
        public string StringValue()
        {
            if (_Value.GetType().ToString().Contains("Decimal") || _Value.GetType().ToString().Contains("Single"))
            {
                return _Value.ToString().Replace(",", ".");
            }
            else
            {
                return _Value.ToString();
            }
        }

        public KeyValuePairs()
        {
        }

        public KeyValuePairs(string aKey, object aValue)
        {
            _Key = aKey;
            _Value = aValue;
        }
    }

    public class LDAP
    {
        private string _DomainPath;
        private string _email;
        private readonly string _RootPath;

        public LDAP(string aPath)
        {
            _DomainPath = aPath;
            _RootPath = aPath;
        }
        public bool IsAuthenticated(string aUser, string aPwd)
        {
            DirectoryEntry oDE = new DirectoryEntry(_RootPath, aUser, aPwd);
            try
            {
                // Reading NativeObject makes the bind happen with the given credentials; a bad
                // user or password throws and falls into the catch.
                object adsVar = oDE.NativeObject;   // Bind to the native AdsObject to force authentication...
                DirectorySearcher search = new DirectorySearcher(oDE);
                // The user name must hold a backslash; the part after the first one is searched,
                // e.g. "DOM\jdoe" gives jdoe. Without a backslash the index throws and the result
                // is false.
                search.Filter = String.Format("(SAMAccountName={0})", EscapeFilterValue(aUser.Split('\\')[1]));
                search.PropertiesToLoad.Add("mail");
                SearchResult result = search.FindOne();
                if (Util.IsBlank(result)) return false;
                // Records this user entry path; later calls still bind to the domain path from the
                // constructor.
                _DomainPath = result.Path; //overwrite original path with user DN, anybody can read it

                // A user with no mail value leaves the email null.
                _email = result.Properties["mail"].Count > 0 ? Convert.ToString(result.Properties["mail"][0]) : null;

                return true;
            }
            catch (Exception) //error, user name or password is incorrect
            {
                return false;
            }
        }

        /// <summary>
        /// Escapes the characters that carry meaning in an LDAP search filter, each as a backslash
        /// and two hex digits, so user input cannot alter the filter.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            StringBuilder escaped = new StringBuilder();
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\': escaped.Append("\\5c"); break;
                    case '*': escaped.Append("\\2a"); break;
                    case '(': escaped.Append("\\28"); break;
                    case ')': escaped.Append("\\29"); break;
                    case '\0': escaped.Append("\\00"); break;
                    default: escaped.Append(ch); break;
                }
            }
            return escaped.ToString();
        }
    }


    [PSerializable]
    public class Debug : OnMethodBoundaryAspect
    {
        private string _DebugCategory;

        public Debug(string debugCategory)
        {
            _DebugCategory = debugCategory;
        }
        public override void OnEntry(MethodExecutionArgs args)
        {
            if (ServiceProvider.Provider != null)
            {
                ICurrent pCurrent = (ICurrent)ServiceProvider.Provider.GetService(typeof(ICurrent));
                ISettings pSettings = pCurrent.getCurrentSettings();
                // Only Debug on demand
                if (pSettings.Contains("TracerEnabled") && pSettings["TracerEnabled"].Value.ToString().ToLower() == "true" && pSettings.Contains("TracerCode") && !Util.IsBlank(pSettings["TracerCode"].Value) && pSettings.Contains("TracerCategories") && pSettings["TracerCategories"].Value.ToString().ToLower().Contains(_DebugCategory.ToLower()))
                {
                    object[] objects = args.Arguments.ToArray();
                    Activity activity = Tracer.AddActivityFunctionDebug(pCurrent.LGetCurrentProduct().ToLower().Replace(".", String.Empty) + ".debug", args.Method.Name.ToString(), _DebugCategory, args.Method.GetParameters(), objects);
                    // The activity is kept in the execution tag so OnExit disposes the same one.
                    args.MethodExecutionTag = activity;
                }
            }
        }
        public override void OnExit(MethodExecutionArgs args)
        {
            if (ServiceProvider.Provider != null)
            {
                ICurrent pCurrent = (ICurrent)ServiceProvider.Provider.GetService(typeof(ICurrent));
                ISettings pSettings = pCurrent.getCurrentSettings();
                // Only Debug on demand
                if (pSettings.Contains("TracerEnabled") && pSettings["TracerEnabled"].Value.ToString().ToLower() == "true" && pSettings.Contains("TracerCode") && !Util.IsBlank(pSettings["TracerCode"].Value) && pSettings.Contains("TracerCategories") && pSettings["TracerCategories"].Value.ToString().ToLower().Contains(_DebugCategory.ToLower()) && args.MethodExecutionTag != null)
                {
                    Activity activity = (Activity)args.MethodExecutionTag;
                    activity.Dispose();
                    // The activity source is disposed along with the activity, so each traced call
                    // has its own source.
                    activity.Source.Dispose();
                }
            }
        }
    }

    [PSerializable]
    public class Telemetry : OnMethodBoundaryAspect
    {
        private string _TelemetryCategory;

        public Telemetry(string telemetryCategory)
        {
            _TelemetryCategory = telemetryCategory;
        }
        public override void OnEntry(MethodExecutionArgs args)
        {
            if (ServiceProvider.Provider != null)
            {
                ICurrent pCurrent = (ICurrent)ServiceProvider.Provider.GetService(typeof(ICurrent));
                ISettings pSettings = pCurrent.getCurrentSettings();
                // Only Trace on demand
                if (pSettings.Contains("TelemetryEnabled") && pSettings["TelemetryEnabled"].Value.ToString().ToLower() == "true")
                {
                    object[] objects = args.Arguments.ToArray();
                    Activity activity = Tracer.AddActivityFunctionTelemetry(pCurrent.LGetCurrentProduct().ToLower().Replace(".", String.Empty) + ".telemetry", _TelemetryCategory, args.Method.GetParameters(), objects);
                    args.MethodExecutionTag = activity;
                }
            }

        }
        public override void OnExit(MethodExecutionArgs args)
        {
            if (ServiceProvider.Provider != null)
            {
                ICurrent pCurrent = (ICurrent)ServiceProvider.Provider.GetService(typeof(ICurrent));
                ISettings pSettings = pCurrent.getCurrentSettings();
                // Only Trace on demand
                if (pSettings.Contains("TelemetryEnabled") && pSettings["TelemetryEnabled"].Value.ToString().ToLower() == "true"  && args.MethodExecutionTag != null)
                {
                    Activity activity = (Activity)args.MethodExecutionTag;
                    activity.Dispose();
                    activity.Source.Dispose();
                }
            }
        }
    }



    public class URL
    {
        public enum PageType
        {
            edit = 1,
            list = 2,
            view = 3,
        }

        /// <summary>
        /// "item" maps to the same id as "edit"; any unknown name gives -1. Throws on null.
        /// </summary>
        public static int getPageTypeId(string pageType)
        {
            switch (pageType.ToLower())
            {
                case "edit":
                case "item":
                    return (int)PageType.edit;
                case "list":
                    return (int)PageType.list;
                case "view":
                    return (int)PageType.view;
            }
            return -1;
        }

        public static string GeObjecttUrlByType(URL.PageType PageType, string ObjectName, string ObjectWhere = "", string Defaults = "", string SuccessMessage = "", string ErrorMessage = "")
        {
            // The three PageType values each set share; a value outside the enum leaves
            // contentType empty.
            string share = "";
            switch (PageType)
            {
                case URL.PageType.edit: share = "Item"; break;
                case URL.PageType.view: share = "View"; break;
                case URL.PageType.list: share = "List"; break;
            }

            JObject o = new JObject();
            o.Add("divFrame", "ObriviaShareObject");
            o.Add("contentType", share);
            o.Add("objectName", ObjectName);
            // Stored as the string "false", not a JSON boolean.
            o.Add("useCache", "false");
            if (!Util.IsBlank(ObjectWhere))
                o.Add("objectWhere", ObjectWhere);
            if (!Util.IsBlank(Defaults))
                o.Add("defaults", Defaults);
            if (!Util.IsBlank(SuccessMessage))
                o.Add("successMessage", SuccessMessage);
            if (!Util.IsBlank(ErrorMessage))
                o.Add("errorMessage", ErrorMessage);

            byte[] jsonBytes = System.Text.Encoding.UTF8.GetBytes(o.ToString());
            // The link is the prefix "#DALObject;" followed by the Base64 of the UTF-8 JSON.
            return "#DALObject;" + Convert.ToBase64String(jsonBytes);
        }



        public static string GeObjecttUrlByName(string PageName, string ObjectName = "", string ObjectWhere = "", string Defaults = "")
        {
            JObject o = new JObject();
            o.Add("divFrame", "ObriviaShareObject");
            o.Add("divName", PageName);
            o.Add("useCache", "false");
            if (!Util.IsBlank(ObjectName))
                o.Add("objectName", ObjectName);

            if (!Util.IsBlank(ObjectWhere))
                o.Add("objectWhere", ObjectWhere);

            if (!Util.IsBlank(Defaults))
                o.Add("defaults", Defaults);

            byte[] jsonBytes = System.Text.Encoding.UTF8.GetBytes(o.ToString());
            return "#DALObject;" + Convert.ToBase64String(jsonBytes);
        }

    }

}
