/*
 * Builds the page assets and header fragments for the current user's active interface, which it
 * reads from global configuration. LoadBundle collects plugins, skin stylesheets, interface
 * scripts and localization files into an InterfaceControllerModel, skipping repeated paths.
 * GetUserPreferences puts together HTML snippets and account flags from the private helpers below.
 * Both methods read GlobalVars.ConfToken.UserSecurity, so that shared state must be filled for the
 * current user before either is called.
 */
using System.Text;
using cyriMex.Identity;
using OBRIVIA.Backend.Models;
using OBRIVIA.Environment;
using OBRIVIA.Models.Identity;
using OBRIVIA.User.Interface;
using Microsoft.AspNetCore.Identity;
using OBRIVIA.Utilities.General;
using OBRIVIA.Web;

namespace OBRIVIA.UI
{

    public static class Interface
    {
        public static InterfaceControllerModel LoadBundle(ICurrent current)
        {
            UserNavigateNodes.UserInterface interfaceObject = GlobalVars.ConfToken.UserSecurity.Profile.ActiveInterface();

            InterfaceControllerModel result = new InterfaceControllerModel();

            var skinVar = interfaceObject.Skin;
            // The skin named by the active interface supplies the stylesheets, variables and
            // override blocks used later in this method.
            var skin = GlobalVars.Skins[skinVar];
            StringBuilder initScript = new();

            //add plugins
            foreach (UserNavigateNodes.plugin plugin in interfaceObject.Plugins)
            {
                // Plugins whose OriginId is "0" go to the base lists, and plugins with any other
                // OriginId go to the custom lists. Within a list, a plugin whose Path is already
                // present is skipped, so the first entry for a path decides its InBundle flag. A
                // plugin that is neither Css nor Js is not added anywhere.
                if (plugin.OriginId == "0")
                {
                    if (plugin.type == UserNavigateNodes.ePluginType.Css && !result.CssPlugins.Any(existing => existing.Path == plugin.Path))
                    {
                        result.CssPlugins.Add(new JsPlugin() { Path = plugin.Path, InBundle = plugin.Bundle });
                    }
                    if (plugin.type == UserNavigateNodes.ePluginType.Js && !result.JsPlugins.Any(existing => existing.Path == plugin.Path))
                    {
                        result.JsPlugins.Add(new JsPlugin() { Path = plugin.Path, InBundle = plugin.Bundle });
                    }
                }
                else
                {
                    if (plugin.type == UserNavigateNodes.ePluginType.Css && !result.CssPluginsCustom.Any(existing => existing.Path == plugin.Path))
                    {
                        result.CssPluginsCustom.Add(new JsPlugin() { Path = plugin.Path, InBundle = plugin.Bundle });
                    }
                    if (plugin.type == UserNavigateNodes.ePluginType.Js && !result.JsPluginsCustom.Any(existing => existing.Path == plugin.Path))
                    {
                        result.JsPluginsCustom.Add(new JsPlugin() { Path = plugin.Path, InBundle = plugin.Bundle });
                    }
                }
            }

            //add css from skin
            foreach (LessFile cssFile in skin.CssFiles)
            {
                // Only the file names are kept, so two LessFile entries with the same name count
                // as one stylesheet.
                if (!result.Css.Contains(cssFile.FileName))
                {
                    result.Css.Add(cssFile.FileName);
                }
            }

            //add js from interface
            foreach (var file in interfaceObject.JSCollection)
            {
                // Duplicates are checked before the designer filter, so a repeated develop.js
                // entry is also dropped for non-designers.
                string jsFile = (string)file;
                if (!result.Js.Contains(jsFile))
                {
                    //Debugger
                    if (jsFile == "~/js/obrivia/debug/develop.js" && !GlobalVars.ConfToken.UserSecurity.IsDesigner)
                    {
                        continue;
                    }
                    result.Js.Add(jsFile);
                }
            }
            // The English (GB) language file is always included, even when the interface lists no
            // localization script.
            if (!result.Js.Contains("~/js/obrivia/localization/language-engb.js"))
            {
                result.Js.Add("~/js/obrivia/localization/language-engb.js");
            }

            // The culture name is normalised to match the file naming, for example "pt-BR" becomes
            // "ptbr" and gives language-ptbr.js. The value "en-GB" becomes "engb" and adds
            // nothing, because that file was added just above.
            var language = current.Language.Replace("-", "").ToLower();
            if (!Util.IsBlank(language) && language != "engb" && !result.Js.Contains($"~/js/obrivia/localization/language-{language}.js"))
            {
                result.Js.Add($"~/js/obrivia/localization/language-{language}.js");
            }
            if (initScript.Length > 0)
            {
                initScript.ToString();
            }
            //add skin Attributes
            result.skinVars = skin.Variables;
            result.skinCss = GetSkinCss(skin);
            result.skinJS = GetSkinScripts(skin);
            result.VersionNumber = GlobalVars.VersionStr;
            // The configured BundleOptimization value is read here, but the assignment that
            // follows sets bundling to false whatever the setting says.
            result.ActiveBundle = Convert.ToBoolean(Config.AppSettings["BundleOptimization"].Value);

            // Me obligo a dejarlo a false
            result.ActiveBundle  = false;
            return result;
        }

        /// <summary>
        /// When the user id from the security token matches no account, both MustChangePassword and
        /// CanLogin come back false. Otherwise CanLogin is the first item of the tuple returned by
        /// the sign-in policy.
        /// </summary>
        public static async Task<UserPreferencesModel> GetUserPreferences(SignInManager<ApplicationUser> signInManager, ISignInPolicy policy, ICurrent current)
        {
            var user = signInManager.UserManager.FindByIdAsync(GlobalVars.ConfToken.UserSecurity.UserId).Result;
            bool mustChangePassword = user is null ? false : user.MustChangePassword;
            bool canLogin = user is not null ? (await policy.CanUserSignInAsync(user)).Item1 : false;
            return new UserPreferencesModel()
            {
                UserMode = GlobalVars.ConfToken.UserSecurity.Mode,
                MainNavPanel = GetMainNavPanel(),
                MainMenu = GetMainMenu(),
                ProjectName = GetProjectName(),
                MustChangePassword = mustChangePassword,
                CanLogin = canLogin,
                FavIcon = GetFavIcon(current),
                InterfaceCSS = GetInterfaceCSS(),
                InterfaceJS = GetInterfaceJS(),
                IsDesigner = IsDesigner()
            };
        }

        private static string GetMainNavPanel()
        {
            // When the active interface has no main navigation id, no navigation element is
            // rendered.
            if (Util.IsBlank(GlobalVars.ConfToken.UserSecurity.Profile.ActiveInterface().MainNavigateId))
            {
                return "";
            }
            else
            {
                return "<elvavel-nav id=\"mainNav\" mode=\"nav\" initnode=\"mainBar\"></elvavel-nav>";
            }
        }
        private static string GetMainMenu()
        {
            // The logo div is always emitted, and the menu element is appended on a new line only
            // when the interface has a navigation id.
            if (Util.IsBlank(GlobalVars.ConfToken.UserSecurity.Profile.ActiveInterface().NavigateId))
            {
                return "<div id=\"mainLogo\"" + GetLogo() + "></div>";
            }
            else
            {
                return "<div id=\"mainLogo\"" + GetLogo() + "></div>" + System.Environment.NewLine + "<elvavel-nav id=\"mainMenu\" mode=\"menu\" initnode=\"navBar\"></elvavel-nav>";
            }
        }
        private static string GetProjectName()
        {
            return Config.AppSettings["ProjectName"].Value;
        }
        private static string GetFavIcon(ICurrent current)
        {
            StringBuilder _sHTML = new StringBuilder();
            // Favicon sources are tried in a fixed order: custom/favicon.ico under AppBackPath,
            // then css/account/favicon.ico, then the site root. Any exception is swallowed, and
            // whatever was appended so far is returned, which may be an empty string.
            try
            {
                var path = current.AppBackPath;
                // The check joins AppBackPath and a relative path with no separator, so
                // AppBackPath must already end with a backslash.
                if (System.IO.File.Exists(path + "custom\\favicon.ico"))
                {
                    _sHTML.Append("<link rel=\"shortcut icon\" type=\"image/x-icon\" href=\"./custom/favicon.ico\" />" + System.Environment.NewLine);
                    _sHTML.Append("<link rel=\" icon\" href=\" ./custom/favicon.ico\" type=\"image/x-icon\">");
                }
                else
                {
                    if (System.IO.File.Exists(path + "css\\account\\favicon.ico"))
                    {
                        _sHTML.Append("<link rel=\" shortcut icon\" type=\" image/x-icon\" href=\"./css/account/favicon.ico\" />" + System.Environment.NewLine);
                        _sHTML.Append("<link rel=\" icon\" href=\" ./css/account/favicon.ico\" type=\"image/x-icon\">");
                    }
                    else
                    {
                        _sHTML.Append("<link rel=\" shortcut icon\" type=\" image/x-icon\" href=\"./favicon.ico\" />" + System.Environment.NewLine);
                        _sHTML.Append("<link rel=\" icon\" href=\" ./favicon.ico\" type=\"image/x-icon\">");
                    }
                }
            }
            catch (Exception) {}
            return _sHTML.ToString();
        }
        private static string GetInterfaceCSS()
        {
            // The interface Style is placed inside a style tag without escaping, so its text must
            // already be valid CSS.
            return "<style>" + GlobalVars.ConfToken.UserSecurity.Profile.ActiveInterface().Style.ToString() + "</style>";
        }
        private static string GetInterfaceJS()
        {
            return "<script>" + GlobalVars.ConfToken.UserSecurity.Profile.ActiveInterface().Script.ToString() + "</script>";
        }
        private static string GetLogo()
        {
            string logoStyle = "";
            // A blank Logo falls back to ./img/logo.png. Otherwise "~" is replaced with ".", so
            // "~/img/brand.png" becomes "./img/brand.png". Clicking the logo in either case calls
            // obrivia.nav.goHome().
            if (Util.IsBlank(GlobalVars.ConfToken.UserSecurity.Profile.ActiveInterface().Logo))
            {
                logoStyle = "onclick=\"obrivia.nav.goHome()\" style=\"cursor:pointer;background-image: url('./img/logo.png');\"";
            }
            else
            {
                logoStyle = "onclick=\"obrivia.nav.goHome()\" style=\"cursor:pointer;background-image: url('" + GlobalVars.ConfToken.UserSecurity.Profile.ActiveInterface().Logo.Replace("~",".") + "');\"";
            }
            return logoStyle;
        }
        private static bool IsDesigner()
        {
            return GlobalVars.ConfToken.UserSecurity.IsDesigner;
        }

        private static string GetSkinScripts(Skin skin)
        {
            // A null skin or null ScriptOverrides gives an empty script block, because the
            // null-conditional yields null and concatenating null adds nothing.
            return "<script>" + skin?.ScriptOverrides + "</script>";
        }

        private static string GetSkinCss(Skin skin)
        {
            // Works like GetSkinScripts: a null skin or null CssOverrides gives an empty style
            // block.
            return "<style>" + skin?.CssOverrides + "</style>";
        }
    }
}
