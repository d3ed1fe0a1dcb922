/*
 * Three property-only classes with no logic: one carries script and style lists, plugin entries,
 * skin values and a version string, one carries per-user display settings and login flags, and
 * JsPlugin pairs a Path with an InBundle flag.
 */
using OBRIVIA.elvavelEnvironment;
using System.Collections.Generic;

namespace OBRIVIA.Backend.Models
{

    /// <summary>
    /// Every list starts empty, every string starts as string.Empty and skinVars starts as a new
    /// SkinVariables, so readers can enumerate or concatenate without null checks unless a caller
    /// assigns null; ActiveBundle defaults to false.
    /// </summary>
    public class InterfaceControllerModel
    {

        public bool ActiveBundle { get; set; }

        public List<string> Js { get; set; } = new List<string>();

        public List<string> Css { get; set; } = new List<string>();

        public List<JsPlugin> JsPlugins { get; set; } = new List<JsPlugin>();

        public List<JsPlugin> CssPlugins { get; set; } = new List<JsPlugin>();

        public SkinVariables skinVars { get; set; } = new SkinVariables();
        public string skinCss { get; set; } = string.Empty;

        public string skinJS { get; set; } = string.Empty;

        public string VersionNumber { get; set; } = string.Empty;

        public List<JsPlugin> JsPluginsCustom { get; set; } = new List<JsPlugin>();

        public List<JsPlugin> CssPluginsCustom { get; set; } = new List<JsPlugin>();
    }


    public class UserPreferencesModel
    {

        public string UserMode { get; set; }

        public string MainNavPanel { get; set; }

        public string MainMenu { get; set; }

        public string ProjectName { get; set; }

        public bool MustChangePassword { get; set; }

        public bool CanLogin { get; set; }

        public string FavIcon { get; set; }

        public string InterfaceCSS { get; set; }
        public string InterfaceJS { get; set; }

        public bool IsDesigner { get; set; }

    }

    public class JsPlugin
    {
        public string Path { get; set; }
        public bool InBundle { get; set; }
    }
}
