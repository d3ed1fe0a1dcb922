/*
 * Renders the HTML tree of an object's related objects, processes or reports, chosen by Mode,
 * together with its CSS, script and toolbar. The module definition from Utils.GetModuleInfo
 * supplies either custom header, item and footer templates or none; with none, built-in tree
 * markup is used. One item template with {{...}} placeholders is filled for each related object,
 * process or report of the EntityObject and appended. The items are then wrapped between header
 * and footer. When the resolved object name or where clause is blank, no items are rendered.
 */
using OBRIVIA.Exceptions;
using OBRIVIA.Utilities.General;
using System;
using static OBRIVIA.Exceptions.LocalizedException;
using OBRIVIA.Objects;
using System.Text;
using OBRIVIA.Web;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Environment;
using OBRIVIA.Localization;
using OBRIVIA.Objects.Settings;

namespace OBRIVIA.UI
{
    public class ObjectsRelations
    {
        /// <summary>
        /// Create the html code of the related objects, processes or reports of an object
        /// </summary>
        /// <param name="ObjectName">Object name</param>
        /// <param name="ObjectWhere">Where clausause</param>
        /// <param name="ModuleName">Module Name</param>
        /// <param name="PageName">Page name</param>
        /// <returns></returns>
        public static  Html.HtmlHelper GetHTML(string ObjectName, string ObjectWhere, string ModuleName, string PageName, string Mode)
        {
            try
            {
                string m_obj = ObjectName;
                Translator oTranslator = new Translator();

                if (!Util.IsBlank(ObjectName))
                {
                    // A collection object is swapped for its default child before the module
                    // lookup, so the rest of the method works on the child object.
                    if (GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
                        m_obj = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].DefaultChild;

                }
                // Both m_obj and ObjectWhere are passed by ref and may be replaced by the lookup.
                // The copies taken on the next two lines hold whatever it returned.
                ModuleDefinition modDef = Utils.GetModuleInfo(ref m_obj , ref ObjectWhere ,ModuleName, PageName, null);
                string objectName = m_obj;
                string objectWhere = ObjectWhere;
                string HtmlHeader = "";
                EntityObject ent;
                StringBuilder m_sb = new StringBuilder();
                string htmlFooter = "";
                string m_cssText = "";
                string m_TmpHTML = "";
                //Define the default itemtemplate when html text was not defined

                string Mode_Objects = "<div class=\"tree\"><ul><li class=\"parent_li\"><span class=\"item-closed\"><i class=\"flx-icon " + modDef.IconClass + "\"></i><span>" + oTranslator.Translate(modDef.Title.ToString(), eTranslation_Areas.Modules) + "</span></span><ul>";

                // Each {{Name}} token is later filled by plain String.Replace. Values land inside
                // single-quoted JavaScript arguments of onclick, which is why single quotes are
                // escaped as \' before they are inserted.
                string __tmpitemTemplate = "<li class=\"parent_li\"><span onclick=\"obrivia.nav.openPage('list','{{ObjectName}}','{{ObjectWhere}}','{{Defaults}}','popup',false,$(this))\" class=\"item-closed\"><i class=\"{{Icon}} icon-margin-right\"></i><span>{{Descrip}}</span></span></li>";

                string Mode_process =  "<li class=\"parent_li\"><span onclick=\"obrivia.nav.execProcess('{{ProcessName}}','{{ObjectName}}','{{ObjectWhere}}','{{Defaults}}',null,'{{TargetId}}',false,$(this))\" class=\"item-closed\"><i class=\"{{Icon}} icon-margin-right\"></i><span>{{Descrip}}</span></span></li>"	;

                string Mode_reports = "<li class=\"parent_li\"><span onclick=\"obrivia.nav.openReportsParams('{{ReportName}}','{{ObjectName}}','{{ObjectWhere}}',null, '{{TargetId}}',true, $(this))\" class=\"item-closed\"><i class=\"{{Icon}} icon-margin-right\"></i><span>{{Descrip}}</span></span></li>";

                string htmlFooter1 = "</ul></li></ul></div>";

                Html.HtmlHelper result = new Html.HtmlHelper();
                // With a blank name or where clause this block is skipped. The result then holds
                // only two newlines as HtmlText and an empty CssText, and Buttons and ScriptText
                // are left unset.
                if (!Util.IsBlank(objectName) && !Util.IsBlank(objectWhere))
                {
                    ent = new EntityObject(objectName, objectWhere, GlobalVars.ConfToken);

                    //Set the default templates when not has been defined a html text in controlpanel

                    if (Util.IsBlank(modDef.HTMLText))
                    {
                        // Mode is lowercased before comparison, so "Process" and "PROCESS" both
                        // match. A null Mode throws a NullReferenceException here or in the switch
                        // below, and that exception is wrapped by the catch. Any other mode gets
                        // the object template.
                        if (Mode.ToLower() == "process")
                            m_TmpHTML = Mode_process;
                        else if(Mode.ToLower() == "reports")
                            m_TmpHTML = Mode_reports;
                        else
                            m_TmpHTML = __tmpitemTemplate;

                        // The built-in header is the tree root with the module icon and the
                        // translated module title. It is used for all three modes.
                        HtmlHeader = Mode_Objects;
                        htmlFooter = htmlFooter1;
                    }
                    else
                    {
                        m_TmpHTML = modDef.HTMLText;
                        // A custom header, footer and CSS go through ent.ParseString, so they can
                        // draw on the entity's values. The custom item template is filled only
                        // through the placeholders.
                        HtmlHeader = ent.ParseString(modDef.Header);
                        htmlFooter = ent.ParseString(modDef.Footer);
                    }

                    m_cssText = ent.ParseString(modDef.CssText);
                    

                    // A mode other than the three cases appends no items, so only the header and
                    // footer are rendered.
                    switch (Mode.ToLower())
                    {
                        case "objects":
                            // {{Id}} also takes the related object's name, and the where clause is
                            // built for navigation. The Defaults JSON has its double quotes turned
                            // into \' so that it can sit inside the double-quoted onclick
                            // attribute; for example {"A":"1"} becomes {\'A\':\'1\'}.
                            foreach (EntityCollection item in ent.RelatedMenuVisibleObjects().Values)
                            {
                                m_sb.Append(m_TmpHTML.Replace("{{Descrip}}", oTranslator.Translate(item.Description, eTranslation_Areas.Objects)).
                                    Replace("{{ObjectName}}", item.Name).
                                    Replace("{{Icon}}", item.Configuration.IconClass).
                                    Replace("{{Id}}", item.Name).
                                    Replace("{{ObjectWhere}}", item.GetWhere(eWhereType.ForNavigation).Replace("'", "\\'")).
                                    Replace("{{Defaults}}", item.ParentDefaults.ToJson().Replace("\"", "\\'")));
                            }
                            break;
                        case "process":
                            // Process items point to the current object and where clause, not to a
                            // related object. The process's own Defaults string has only its
                            // single quotes escaped.
                            foreach (ObjectProcess process in ent.ProcessCollection().Values)
                            {
                                m_sb.Append(m_TmpHTML.Replace("{{Descrip}}", process.MenuText).
                                    Replace("{{ProcessName}}", process.ProcessName).
                                    Replace("{{Icon}}", process.IconClass).
                                    Replace("{{ObjectName}}", objectName).
                                    Replace("{{ObjectWhere}}", objectWhere.Replace(@"\", @"\").Replace("'", "\\'")).
                                    Replace("{{TargetId}}", process.TargetId).
                                    Replace("{{Defaults}}", process.Defaults.Replace("'", "\\'"))
                                    );
                            }
                            break;
                        case "reports":
                            // Report items have no {{Defaults}} replacement, and their
                            // descriptions are translated in the Reports area.
                            foreach (ObjectReport reportc in ent.Reports().Values)
                            {
                                m_sb.Append(m_TmpHTML.Replace("{{Descrip}}", oTranslator.Translate(reportc.ReportDescrip, eTranslation_Areas.Reports)).
                                    Replace("{{ReportName}}", reportc.ReportName).
                                    Replace("{{Icon}}", reportc.IconClass).
                                    Replace("{{ObjectName}}", objectName).
                                    Replace("{{ObjectWhere}}", objectWhere.Replace(@"\", @"\").Replace("'", "\\'")).
                                    Replace("{{TargetId}}", reportc.ParamsTargetId)
                                    );
                            }
                            break;
                    }

                    // Buttons stays unset when the module defines no toolbar.
                    if (!Util.IsBlank(modDef.Toolbar)){                         
                         result.Buttons = ent.GetToolBar(modDef.Toolbar);
                    }

                    result.ScriptText = modDef.ScriptText;

                }

                // Example: header H, items A and B, and footer F give H, a newline, AB, a newline
                // and F.
                result.HtmlText = HtmlHeader + System.Environment.NewLine + m_sb.ToString() + System.Environment.NewLine + htmlFooter;
                result.CssText = m_cssText;

                return result;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex);
            }
        }
    }
}
