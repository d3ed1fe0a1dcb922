/*
 * Holds the fixed protocol settings read by ResponseHandler and the sign-in code, together with a
 * lazily built table of AuthType entries. It also checks that the needed application settings
 * exist, and that check can produce a signed sign-in post form through
 * ResponseHandler.PreparePost.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using OBRIVIA.Models.Identity;

namespace OBRIVIA.briroRa
{
    public static class Settings
    {
        /// <summary>
        /// Cannot change after construction, and Node returns the value stored from the node
        /// argument.
        /// </summary>
        public class AuthType
        {
            public string Node {
              get {
                    return _uri;
                } 
            }
            public string FriendlyName {
                get{
                    return _friendlyName;
                }
            }
            public string Name {
                get{
                    return _name;
                }
            }

            private readonly string _uri;
            private readonly string _friendlyName;
            private readonly string _name;

            public AuthType(string node, string friendlyName, string name)
            {
                _uri = node;
                _friendlyName = friendlyName;
                _name = name;
            }
        }

        /// <summary>
        /// issueInstant and currentDate are computed from the current UTC time with the same format
        /// on each read, so two reads can differ.
        /// </summary>
        public static string issueInstant
        {
            get
            {
                return DateTime.UtcNow.ToString(StringTable.Text50());
            }
        }

        public static string currentDate
        {
            get{
               return DateTime.UtcNow.ToString(StringTable.Text50());
            }
        }

        /// <summary>
        /// ResponseHandler.ProcessInfo parses this as a whole number of hours and widens both
        /// bounds of a response's validity window by it.
        /// </summary>
        public static string clockSkew = StringTable.Text67();
        public static string LoA = StringTable.Text68();
        public static string signMethod = StringTable.Text69();
        public static string digestMethod = StringTable.Text70();
        public static string canonicalizationMethod = StringTable.Text71();
        public static bool forceAuth = true;
        /// <summary>
        /// PreparePost formats this flag into the post text on each call, so changing it affects
        /// later forms.
        /// </summary>
        public static bool relayState = false;

        private static Dictionary<string, AuthType> _authTypes = new Dictionary<string, AuthType>();

        public static Dictionary<string, AuthType> authTypes{
            get {
                // The table is filled only while empty, so later reads return the same instance.
                // Four of the five entries share the node Text52, which is also the key of the
                // fourth.
                if(_authTypes.Count == 0) {
                    _authTypes.Add(StringTable.Text51(), new AuthType(StringTable.Text52(), StringTable.Text53(), StringTable.Text54()));
                    _authTypes.Add(StringTable.Text55(), new AuthType(StringTable.Text52(), StringTable.Text56(), StringTable.Text57()));
                    _authTypes.Add(StringTable.Text58(), new AuthType(StringTable.Text52(), StringTable.Text59(), StringTable.Text60()));
                    _authTypes.Add(StringTable.Text52(), new AuthType(StringTable.Text52(), StringTable.Text61(), StringTable.Text62()));
                    _authTypes.Add(StringTable.Text63(), new AuthType(StringTable.Text64(), StringTable.Text65(), StringTable.Text66()));
                }
                return _authTypes;
            }
        }

        /// <summary>
        /// Whether the Cl@ve sign-in is configured: setting names the first of its settings that is
        /// missing. When generateCert, the sign-in request is signed with the certificate of the
        /// settings, as ClaveAuth.Logout signs its request, and postform is its post form.
        /// </summary>
        public static bool CheckAppSettings(string requestId, bool generateCert, out string setting, out string postform, Microsoft.AspNetCore.Http.HttpContext httpContext)
        {
            postform = null;
            // Stops at the first of the seven names absent from Config.AppSettings and leaves that
            // name in setting; when all seven are present, setting ends null.
            foreach (string name in new[] { StringTable.Text5(), StringTable.Text6(), StringTable.Text40(), StringTable.Text72(), StringTable.Text73(), StringTable.Text97(), StringTable.Text117() })
            {
                setting = name;
                if (!Config.AppSettings.ContainsKey(name))
                    return false;
            }
            setting = null;
            if (generateCert)
            {
                XmlDocument document = Xml.RequestDefault();
                // The key from Certificate.CreateKey is cast to RSACryptoServiceProvider, so a key
                // of any other type throws InvalidCastException here.
                object key = Certificate.CreateKey();
                // A new default request from Xml.RequestDefault is signed with this key and a
                // certificate from Certificate.CreateCert(), then serialized to UTF-8 and base64
                // for PreparePost.
                document = Certificate.SignXmlFile((RSACryptoServiceProvider)key, Certificate.CreateCert(), document, null);
                // Cl@ve is Spain's: its node takes the country ES.
                postform = ResponseHandler.PreparePost(Convert.ToBase64String(Encoding.UTF8.GetBytes(document.OuterXml)), ClaveOperationType.Login.ToStringValue(), "ES");
            }
            return true;
        }

    }
}
