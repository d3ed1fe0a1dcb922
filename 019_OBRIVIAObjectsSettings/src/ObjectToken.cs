/*
 * Builds and reads object tokens. A token is an object type, optionally joined to a where text by
 * "||", encrypted with EncryptHTML. Reading a token decrypts it with DeCryptHTML and splits it on
 * "||" to get the parts back. IsCollection uses the decoded type to look up configuration. Every
 * token method returns "" or false on failure instead of throwing. The file also holds plain data
 * classes for default property values and UI form properties.
 */
namespace OBRIVIA.Objects.Settings
{
    public class ObjectToken
    {
        /// <summary>
        /// The "||" separator placed between type and where is the one GetObjectType and GetWhere
        /// split on, so the two sides must stay in step.
        /// </summary>
        public static string Generate(string ObjectType, string where)
        {
            try
            {
                return (new OBRIVIA.Utilities.Cryptography.Encryption()).EncryptHTML(ObjectType + "||" + where);
            }
            catch (System.Exception)
            {

                return "";
            }



        }
        /// <summary>
        /// Decodes the token's type and reads IsCollection from that type's entry in
        /// confToken.ObjectsConfiguration; any exception during the lookup gives false.
        /// </summary>
        public static bool IsCollection(string ObjectTokenString, OBRIVIA.Configuration.Tokens.ConfToken confToken)
        {
            try
            {
                return (confToken.ObjectsConfiguration[GetObjectType(ObjectTokenString)].IsCollection);
            }
            catch (System.Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// The token holds only the type, so the split in GetWhere yields one segment and GetWhere
        /// returns "".
        /// </summary>
        public static string Generate(string ObjectType)
        {
            try
            {
                return (new OBRIVIA.Utilities.Cryptography.Encryption()).EncryptHTML(ObjectType);
            }
            catch (System.Exception)
            {
                return "";
            }

        }
        /// <summary>
        /// Null or empty input returns "" before any decryption is tried.
        /// </summary>
        public static string GetObjectType(string ObjectTokenString)
        {
            try
            {
                if (ObjectTokenString == null || System.Convert.IsDBNull(ObjectTokenString) || ObjectTokenString == "")
                {
                    return "";
                }
                // Takes the first "||" segment, e.g. "Customer||Id=5" gives "Customer". If the
                // decrypted text is empty, RemoveEmptyEntries leaves no element, so indexing
                // throws and the catch returns "".
                return (new OBRIVIA.Utilities.Cryptography.Encryption()).DeCryptHTML(ObjectTokenString).Split(new string[] { "||" }, System.StringSplitOptions.RemoveEmptyEntries)[0];
            }
            catch
            {

                try
                {

                    return "";
                }
                catch
                {
                    return "";
                }
            }
        }
        public static string GetWhere(string ObjectTokenString)
        {

            try
            {
                if (ObjectTokenString == null)
                {
                    return "";
                }
                string[] wTempWhere = (new OBRIVIA.Utilities.Cryptography.Encryption()).DeCryptHTML(ObjectTokenString).Split(new string[] { "||" }, System.StringSplitOptions.RemoveEmptyEntries);
                // An upper bound above 0 means at least two segments, e.g. ["Customer","Id=5"] has
                // upper bound 1 and returns "Id=5". Any further segments are ignored.
                if (wTempWhere.GetUpperBound(0) > 0)
                {
                    return wTempWhere[1];
                }
                else
                {
                    return "";
                }


            }
            catch
            {

                try
                {
                    string[] wTempWhere = ObjectTokenString.Split(new string[] { "||" }, System.StringSplitOptions.RemoveEmptyEntries);
                    if (wTempWhere.GetUpperBound(0) > 0)
                    {
                        return "";
                    }
                    else
                    {
                        return "";
                    }
                }
                catch
                {

                    return "";
                }



            }
        }
    }

    /// <summary>
    /// Holds a property name and its value as text. With the parameterless constructor both fields
    /// stay null until set.
    /// </summary>
    public class DefaultPair
    {
        public string PropertyName;
        public string Value;

        public DefaultPair() { }
        public DefaultPair(string aPropertyName, string aValue)
        {
            this.PropertyName = aPropertyName;
            this.Value = aValue;
        }
    };
    /// <summary>
    /// Describe properties to be shown on UI form before connecting with properties class and saving data
    /// </summary>
    [System.Serializable]
    public class BasicProperty
    {
        public string Name;
        public object Value;
        public object Text;
        public string Label;

        public int PositionX;
        public int PositionY;
        public int Width;
        public int Height;
        public string WebComponent;
        public string OfflineWebComponent;
        public string IconClass;


        public BasicProperty() { }
    }
    /// <summary>
    /// collection containing a list of basic properties -- <see cref="BasicProperty"/>
    /// </summary>
    [System.Serializable]
    public class BasicPropertyCollection : OBRIVIA.Utilities.General.ClassCollection<BasicProperty> { public BasicPropertyCollection() { } }
}
