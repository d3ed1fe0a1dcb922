/*
 * Builds the HTML, header, footer, CSS, script and toolbar of a content module. GetHTML fills
 * placeholders from the current record when both object name and filter are known, and from user
 * default variables otherwise. Any '{{' still left is then filled from the caller's Defaults.
 * Finally every opening flx-code tag in the three HTML parts is marked template="true". HtmlHelper
 * translates markers whenever its HtmlText, HtmlHeader or HtmlFooter property is set.
 */
using System;
using System.Text.RegularExpressions;
using OBRIVIA.Web;
using OBRIVIA.Utilities.General;
using OBRIVIA.Environment;
using OBRIVIA.Objects;
using OBRIVIA.Exceptions;
using OBRIVIA.Localization;

namespace OBRIVIA.UI
{
    public class Html
    {
        /// <summary>
        /// The underscore fields are public and skip translation when assigned directly, and
        /// CssText and ScriptText are never translated. Each property set translates again, so
        /// GetHTML's later reassignments run TranslateMarker on text that was already translated.
        /// </summary>
        [Serializable()]
        public class HtmlHelper
        {

            public String _HtmlText;
            public String _HtmlHeader;
            public String _HtmlFooter;
            public String CssText;
            public String ScriptText;
            public ModuleToolbar Buttons;

            public String HtmlText
            {
                get { return _HtmlText; }
                set
                {
                    Translator tr = new Translator();
                    _HtmlText = tr.TranslateMarker(value);
                }
            }

            public String HtmlHeader
            {
                get { return _HtmlHeader; }
                set
                {
                    Translator tr = new Translator();
                    _HtmlHeader = tr.TranslateMarker(value);
                }
            }

            public String HtmlFooter
            {
                get { return _HtmlFooter; }
                set
                {
                    Translator tr = new Translator();
                    _HtmlFooter = tr.TranslateMarker(value);
                }
            }
        }

        /// <summary>
        /// Defaults is used only when it is not blank, and only for parts that still contain '{{'
        /// after the record or user-variable step.
        /// </summary>
        public static HtmlHelper GetHTML(String ObjectName, String ObjectWhere, String ModuleName, String PageName, KeyValuePairs[] Defaults = null)
        {
            try
            {
                String cObjectName = ObjectName;
                if (!Util.IsBlank(ObjectName) && GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
                {
                    cObjectName = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].DefaultChild;
                }

                Environment.ModuleDefinition modDef = Utils.GetModuleInfo(ref cObjectName, ref ObjectWhere, ModuleName, PageName);

                string cEoObjectName = cObjectName;
                string cEoObjectWhere = ObjectWhere;

                EntityObject eo;

                HtmlHelper ret = new HtmlHelper();

                // A record is loaded only when both name and filter are present, so a name without
                // a filter takes the static branch.
                if (!Util.IsBlank(cEoObjectName) && !Util.IsBlank(cEoObjectWhere))
                {
                    eo = new EntityObject(cEoObjectName, cEoObjectWhere, GlobalVars.ConfToken);

                    ret.HtmlText = eo.ParseString(modDef.HTMLText);
                    ret.HtmlHeader = eo.ParseString(modDef.Header);
                    ret.HtmlFooter = eo.ParseString(modDef.Footer);
                    ret.CssText = eo.ParseString(modDef.CssText);
                    ret.ScriptText = eo.ParseString(modDef.ScriptText);
                    if (!Util.IsBlank(modDef.Toolbar))
                    {
                        // With a record, the toolbar definition is expanded through the
                        // EntityObject. The static branch uses the module's toolbar as stored.
                        ret.Buttons = eo.GetToolBar(modDef.Toolbar);
                    }
                }
                else
                {
                    //static item
                    ret.HtmlText = modDef.HTMLText;
                    // Each part goes through ParseDefaultVars only if it contains '{{', so plain
                    // text is copied as it is.
                    if (ret.HtmlText.Contains("{{"))
                    {
                        ret.HtmlText = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(ret.HtmlText);
                    }
                    ret.HtmlHeader = modDef.Header;
                    if (ret.HtmlHeader.Contains("{{"))
                    {
                        ret.HtmlHeader = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(ret.HtmlHeader);
                    }
                    ret.HtmlFooter = modDef.Footer;
                    if (ret.HtmlFooter.Contains("{{"))
                    {
                        ret.HtmlFooter = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(ret.HtmlFooter);
                    }
                    ret.CssText = modDef.CssText;
                    if (ret.CssText.Contains("{{"))
                    {
                        ret.CssText = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(ret.CssText);
                    }
                    ret.ScriptText = modDef.ScriptText;
                    if (ret.ScriptText.Contains("{{"))
                    {
                        ret.ScriptText = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(ret.ScriptText);
                    }
                    if (!Util.IsBlank(modDef.Toolbar))
                    {
                        ret.Buttons = modDef.Toolbar;
                    }
                }

                
                if(!Util.IsBlank(Defaults))
                {
                    if (ret.HtmlText.Contains("{{"))
                    {
                        ret.HtmlText = Utils.ParseTextWithDefaults(ret.HtmlText, Defaults);
                    }

                    if (ret.HtmlHeader.Contains("{{"))
                    {
                        ret.HtmlHeader = Utils.ParseTextWithDefaults(ret.HtmlHeader, Defaults);
                    }

                    if (ret.HtmlFooter.Contains("{{"))
                    {
                        ret.HtmlFooter = Utils.ParseTextWithDefaults(ret.HtmlFooter, Defaults);
                    }

                    if (ret.CssText.Contains("{{"))
                    {
                        ret.CssText = Utils.ParseTextWithDefaults(ret.CssText, Defaults);
                    }

                    if (ret.ScriptText.Contains("{{"))
                    {
                        ret.ScriptText = Utils.ParseTextWithDefaults(ret.ScriptText, Defaults);
                    }
                }

                // The lazy match stops at the first '>'. So '<flx-code lang="js">' becomes
                // '<flx-code lang="js" template="true">', and a bare '<flx-code>' becomes
                // '<flx-code template="true">'. Closing '</flx-code>' tags do not match, and
                // CssText and ScriptText are not rewritten.
                ret.HtmlText = Regex.Replace(ret.HtmlText, @"<flx-code(.*?)>", @"<flx-code$1 template=""true"">");
                ret.HtmlHeader = Regex.Replace(ret.HtmlHeader, @"<flx-code(.*?)>", @"<flx-code$1 template=""true"">");
                ret.HtmlFooter = Regex.Replace(ret.HtmlFooter, @"<flx-code(.*?)>", @"<flx-code$1 template=""true"">");

                return ret;
            } catch (Exception ex)
            {
                // Any failure in the steps above is rethrown wrapped in a LocalizedException.
                throw new Exceptions.LocalizedException(ex, Exceptions.LocalizedException.SeverityTypes.Error, null);
            }
        }
    }
}
