/*
 * Holds one skin's settings: its id, description, CSS file lists, variables, and CSS and script
 * overrides. updateCachedVars writes the current value of every entry in Variables back to the
 * skins_variables table for this SkinId, as one batch of UPDATE statements.
 */
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.galriTia;
using OBRIVIA.elvavelEnvironment;
using System;
using System.Collections.Generic;
using System.Text;

namespace OBRIVIA.Environment
{
    [Serializable]
    public class Skin
    {
        public string SkinId { get { return _SkinId; } } internal string _SkinId;
        public string Descrip { get { return _Descrip; } }
        internal string _Descrip; 
        public List<LessFile> CssFiles = new List<LessFile>();
        internal List<LessFile> CustomCssFiles { get { return _CustomCssFiles; } }
        internal List<LessFile> _CustomCssFiles = new List<LessFile>();
        public SkinVariables Variables { get { return _Variables; } }
        internal string _ConfConnstr;
        internal eDBType _ConfDBType;
        internal SkinVariables _Variables = new SkinVariables();
        public string CssOverrides { get { return _CssOverrides; } }
        internal string _CssOverrides;
        public string ScriptOverrides { get { return _ScriptOverrides; } }
        internal string _ScriptOverrides;
        public bool updateCachedVars(string ConfConnstr,eDBType ConfDBType)
        {
            DataManager db=new DataManager(ConfConnstr,ConfDBType, 0);
            try
            {
                StringBuilder builder = new StringBuilder();
                // Each variable becomes one UPDATE matched on its name and this SkinId. Values are
                // inlined as quoted literals, so every part goes through EscapeSqlLiteral first.
                string template = "update skins_variables set varValue = '{0}' where varName='{1}' and SkinId='{2}';";
                foreach (var item in Variables.Values)
                {
                    builder.AppendLine(String.Format(template, EscapeSqlLiteral(item.VarValue), EscapeSqlLiteral(item.VarName), EscapeSqlLiteral(SkinId)));
                }
                // Returns true when ExecuteSql returns a positive count. With no variables, the
                // batch is an empty string.
                if (db.ExecuteSql(builder.ToString()) > 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                throw new LocalizedException(e, "Error in saveVars");
            }
            finally
            {
                if (db != null)
                {
                    db.Close();
                }
            }
        }

        /// <summary>
        /// Doubles each single quote so that a value stays inside its literal; for example, it's
        /// becomes it''s. A null value becomes an empty string.
        /// </summary>
        private static string EscapeSqlLiteral(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }
    }
}
