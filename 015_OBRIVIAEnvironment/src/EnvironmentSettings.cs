using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;

using OBRIVIA.Exceptions;
using OBRIVIA.galriTia;
using OBRIVIA.Security;
using OBRIVIA.Utilities.General;

namespace OBRIVIA.Environment
{
    /// <summary>
    /// Environment Settings (that are global for a ObriviaIO Installation)
    /// </summary>
    [Serializable]
    public class EnvironmentSettings : MarshalByRefObject
    {
        private string _ConfConnstr;
        private eDBType _ConfDBType;
        private UserSecurityConfig _UserSecurity;
        private DefaultTemplates _Templates;


        /// <summary>
        /// Environment Settings Constructor
        /// </summary>
        /// <param name="ConfConnString">Starting Connection String to get configuration information from (from configuration file normally)</param>
        /// <param name="ConfDBType">Type of configuration database</param>
        /// <param name="UserSecurity">Current User Security Configutation</param>
        public EnvironmentSettings(string ConfConnString, eDBType ConfDBType, UserSecurityConfig UserSecurity)
        {
            try
            {
                _ConfConnstr = ConfConnString;
                _ConfDBType = ConfDBType;
                _UserSecurity = UserSecurity;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error creating new Environment Settings", LocalizedException.SeverityTypes.Error);
            }

        }

        /// <summary>
        /// Custom serialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // These keys must match the names read back in the deserializing constructor. Adding a
            // field means adding it in both places.
            info.AddValue("ConfConnstr", _ConfConnstr);
            info.AddValue("ConfDBType", _ConfDBType);
            info.AddValue("UserSecurity", _UserSecurity);
            // Templates may still be null here if DefaultTemplates was never read; it is then
            // restored as null and loaded again on first use.
            info.AddValue("Templates", _Templates);
        }

        /// <summary>
        /// Custom de-serialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected EnvironmentSettings(SerializationInfo info, StreamingContext context)
        {
            _ConfConnstr = info.GetString("ConfConnstr");
            // This must agree with GetObjectData, which stores the enum. The read here assumes the
            // stored value converts to Int32.
            _ConfDBType = (eDBType)(info.GetInt32("ConfDBType"));
            _UserSecurity = (UserSecurityConfig)(info.GetValue("UserSecurity", typeof(UserSecurityConfig)));
            _Templates = (DefaultTemplates)(info.GetValue("Templates", typeof(DefaultTemplates)));
        }


        /// <summary>
        /// Generate the Json representation of these settings
        /// </summary>
        /// <returns>A JSon text</returns>
        public string ToJson()
        {
            return JsonSerializer.Serialize(this, new JsonSerializerOptions { IncludeFields = true });
        }

        /// <summary>
        /// Get a Module Definition from the configuration DB
        /// </summary>
        /// <param name="ModuleName">Requested Module Name</param>
        /// <param name="Defaults">List of default values for the Module</param>
        /// <returns>Module definition from config databasse</returns>
        /// <exception cref="LocalizedException"></exception>
        public ModuleDefinition GetModule(string ModuleName, KeyValuePairs[] Defaults = null)
        {
            try
            {
                // User Security Can view form?
                if (_UserSecurity.CanViewModule(ModuleName))
                {
                    Modules L = new(_ConfConnstr, _ConfDBType, _UserSecurity, ModuleName, Defaults);
                    // Modules is built for this one name, so its first value is taken as the
                    // requested module. If nothing comes back, indexing an empty array throws and
                    // the caller gets the LocalizedException, not null.
                    return L.Values.ToArray()[0];
                }
                // Null means the user may not view the module; a module that exists but is hidden
                // is reported the same way as a refused request.
                return null;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Could not load module {0}", [ModuleName]);
            }
        }

        /// <summary>
        /// Gets a Help Page defintion
        /// </summary>
        /// <param name="HelpId"></param>
        /// <param name="UserLang"></param>
        /// <returns>A Help Page definition</returns>
        public HelpPage GetHelpPage(string HelpId, string UserLang)
        {
            try
            {
                // Unlike GetModule and GetPage, no view permission is checked here. A missing help
                // id leaves the collection empty, and the index throws, so callers see a
                // LocalizedException rather than null.
                return new HelpPageCollection(_ConfConnstr, _ConfDBType, HelpId, UserLang).Values.ToArray()[0];
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Could not load Help Page {0}", [HelpId]);
            }
        }

        /// <summary>
        /// Get a Page Definitcion from the configuration DB
        /// </summary>
        /// <param name="PageName">Requested Page Name</param>
        /// <returns>Page definition from config databasse</returns>
        /// <exception cref="LocalizedException"></exception>
        public Page GetPage(string PageName)
        {
            try
            {
                // User Security Can view form?
                if (_UserSecurity.CanViewPage(PageName))
                {
                    Pages L = new(_ConfConnstr, _ConfDBType, _UserSecurity, PageName);
                    // Same rule as GetModule: the first value is the page asked for, and an empty
                    // result throws rather than returning null.
                    return L.Values.ToArray()[0];
                }
                return null;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Could not load page {0}", [PageName]);
            }
        }

        /// <summary>
        /// Will search the configured pages for a page that matches the requested definfition
        /// </summary>
        /// <param name="Type">Page Type, such as "Data Interface", or " Dialog" </param>
        /// <param name="ObjectName">(Optional) Object Name, such as CUSTOMER</param>
        /// <param name="CollectionName">(Optional) CollectionName</param>
        /// <param name="InterfaceName">(Optional) Data Entry Interface, such as New, View/Edit etc.</param>
        /// <param name="UserSecurity">The user's security config.</param>
        /// <returns>The most appropriate form for the given criteria</returns>
        public Page FindPage(ePageType Type, string ObjectName, string CollectionName, string InterfaceName, UserSecurityConfig UserSecurity)
        {
            try
            {
                System.Collections.ArrayList Matches = [];
                // The candidates are loaded once, filtered by type and object, and then narrowed
                // in passes from most to least specific. Each later pass runs only while no match
                // has been found yet.
                Pages P = new(_ConfConnstr, _ConfDBType, UserSecurity, Type, ObjectName);

                if ((!Util.IsBlank(Type)) && (!Util.IsBlank(ObjectName)) && (!Util.IsBlank(InterfaceName)))
                {
                    // Trying to find a specific one
                    foreach (Page E in P.Values)
                    {
                        // The object name is compared without regard to case, but the interface
                        // name must match exactly. Permission is checked again for each page,
                        // against the UserSecurity argument rather than the stored settings.
                        if (((E.ObjectName.ToLower() == ObjectName.ToLower()) && (E.Type == Type) && (E.InterfaceName == InterfaceName)) && UserSecurity.CanViewPage(E.PageName))
                            Matches.Add(E);
                    }
                }


                // This pass only runs when no interface was given. When an interface was given and
                // nothing matched, the general pass below still finds any interface for the
                // object.
                if ((!Util.IsBlank(Type)) && (!Util.IsBlank(ObjectName)) && (Util.IsBlank(InterfaceName)) && (Matches.Count == 0))
                {
                    // Perhaps a different interface
                    foreach (Page E in P.Values)
                    {
                        if (((E.ObjectName.ToLower() == ObjectName.ToLower()) && (E.Type == Type)) && UserSecurity.CanViewPage(E.PageName))
                            Matches.Add(E);
                    }
                }

                // This is a search for a form, but not a specific definition
                if (!Util.IsBlank(Type) && !Util.IsBlank(ObjectName) && Matches.Count == 0)
                {
                    // Not a definiton defined do a general match
                    foreach (Page E in P.Values)
                    {
                        if ((Type == E.Type) && (ObjectName.ToLower() == E.ObjectName.ToLower())
                            && UserSecurity.CanViewPage(E.PageName))
                            Matches.Add(E);
                    }
                }

                // Not too fussy
                if (!Util.IsBlank(Type) && Matches.Count == 0)
                {
                    // Form type is important, object name is not, get first of form type
                    foreach (Page E in P.Values)
                    {
                        if (Type == E.Type && UserSecurity.CanViewPage(E.PageName))
                            Matches.Add(E);
                    }
                }

                // Found stuff
                if (Matches.Count > 0)
                {

                    // With several matches, the first page marked Generic wins; otherwise the
                    // first match in load order is returned.
                    if (Matches.Count > 1)
                    {
                        // More than one type of form selected, prefer the generic one
                        foreach (Page E in Matches)
                        {
                            if (E.Generic)
                                return E;
                        }
                        return (Page)Matches[0];
                    }
                    else
                    {
                        // Only 1 match, return it
                        return (Page)Matches[0];
                    }
                }
                // Null means no page the user may view matched even the type alone, or the type
                // itself was blank.
                return null;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, string.Format("Error searching for {0} with form type{1} And InterfaceName={2}", ObjectName, Type, InterfaceName), LocalizedException.SeverityTypes.Error);
            }
        }

        /// <summary>
        /// Returns a collection of templates (to help developers create new EDIs or DIP FORMs
        /// </summary>
        public DefaultTemplates DefaultTemplates
        {
            get
            {
                // Templates are loaded on first use and kept afterwards, so later database changes
                // are not seen by this instance.
                _Templates ??= new DefaultTemplates(_ConfConnstr, _ConfDBType);
                return _Templates;
            }
        }

    }
}
