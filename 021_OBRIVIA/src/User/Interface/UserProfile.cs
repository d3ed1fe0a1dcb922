using System;
using System.Data;
using Newtonsoft.Json;
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.Security;
using OBRIVIA.Utilities.General;

namespace OBRIVIA.User.Interface
{
    /// <summary>
    /// The interfaces a profile shows, one for the web and one for mobile, with their navigation
    /// trees, plugins and script files, read through pNet_LoadProfile.
    /// </summary>
    [Serializable]
    public class UserProfile
    {
        /// <summary>
        /// Both interfaces are created up front, so they exist even when the profile has no rows
        /// for one of them.
        /// </summary>
        public UserNavigateNodes.UserInterface WebInterface = new UserNavigateNodes.UserInterface();

        public UserNavigateNodes.UserInterface MobileInterface = new UserNavigateNodes.UserInterface();

        /// <summary>
        /// pNet_LoadProfile returns three tables, named in this order: Interfaces, Plugins and Js.
        /// Each row carries an InterfaceTypeId (eInterfaceTypes); a row for All goes to both
        /// interfaces. The navigation trees are loaded after the interfaces, with the user's
        /// security.
        /// </summary>
        public UserProfile(string ProfileName, UserSecurityConfig aUserSecurityConfig)
        {
            // Null until the manager is built, so finally can skip Close when the constructor
            // throws.
            DataManager lDm = null;
            BaseCollection Params = new BaseCollection();
            DataSet ds = new DataSet();
            try
            {
                lDm = new DataManager(aUserSecurityConfig.ConnectionStrings["ConfConnectionString"]);
                Params.Add("ProfileName", ProfileName);
                // This exception is caught below and wrapped again, so the load failure ends up
                // nested inside a second LocalizedException.
                if (!lDm.ExecuteStoredResult("pNet_LoadProfile", Params, ref ds, "Interfaces,Plugins,Js"))
                    throw new LocalizedException("Error loading profile {0}: {1}", ProfileName, lDm.LastException.Message);

                foreach (DataRow Row in ds.Tables["Interfaces"].Rows)
                {
                    // A later row for the same interface overwrites the values of an earlier one,
                    // and a row for All overwrites both.
                    foreach (UserNavigateNodes.UserInterface lInterface in _interfacesOf(Row))
                    {
                        lInterface.InterfaceName = Row["InterfaceName"].ToString();
                        lInterface.Logo = Row["Logo"].ToString();
                        lInterface.Skin = Row["Skin"].ToString();
                        lInterface.Script = Row["Script"].ToString();
                        lInterface.Style = Row["Style"].ToString();
                        lInterface.MainNavigateId = Row["MainNavigateId"].ToString();
                        lInterface.NavigateId = Row["NavigateId"].ToString();
                        lInterface.StartUpPageName = Row["StartUpPageName"].ToString();
                        lInterface.DefaultPageSize = Convert.ToInt32(Row["DefaultPageSize"]);
                        lInterface.DefaultDropDownRows = Convert.ToInt32(Row["DefaultDropDownRows"]);
                    }
                }

                foreach (DataRow Row in ds.Tables["Plugins"].Rows)
                {
                    foreach (UserNavigateNodes.UserInterface lInterface in _interfacesOf(Row))
                    {
                        // A new plugin is built for each interface, so web and mobile never share
                        // one instance.
                        lInterface.Plugins.Add(new UserNavigateNodes.plugin()
                        {
                            Id = Row["Id"].ToString(),
                            OriginId = Row["OriginId"].ToString(),
                            Path = Row["Path"].ToString(),
                            Bundle = Util.ConvertToBoolean(Row["Bundle"]),
                            type = (UserNavigateNodes.ePluginType)Enum.Parse(typeof(UserNavigateNodes.ePluginType), Row["Type"].ToString(), true)
                        });
                    }
                }

                foreach (DataRow Row in ds.Tables["Js"].Rows)
                {
                    foreach (UserNavigateNodes.UserInterface lInterface in _interfacesOf(Row))
                    {
                        lInterface.JSCollection.Add(Row["Path"].ToString());
                    }
                }

                // Runs after the three tables are read, while lDm is still open; it is closed only
                // in finally.
                WebInterface._loadMainNavigationNodes(aUserSecurityConfig, lDm);
                WebInterface._loadNavigationNodes(aUserSecurityConfig, lDm);
                MobileInterface._loadMainNavigationNodes(aUserSecurityConfig, lDm);
                MobileInterface._loadNavigationNodes(aUserSecurityConfig, lDm);
            }
            catch (Exception exc) { throw new LocalizedException(exc, "Error loading profile {0}", ProfileName); }
            finally { if (lDm != null) { lDm.Close(); } }
        }

        /// <summary>
        /// The backend serves the web interface.
        /// </summary>
        public UserNavigateNodes.UserInterface ActiveInterface()
        {
            return WebInterface;
        }

        public string ToJson()
        {
            // Both interfaces, as public fields, are part of the JSON.
            return JsonConvert.SerializeObject(this);
        }

        private UserNavigateNodes.UserInterface[] _interfacesOf(DataRow Row)
        {
            // Any id other than Web or Mobile, not only All, sends the row to both interfaces.
            switch ((eInterfaceTypes)Convert.ToInt32(Row["InterfaceTypeId"]))
            {
                case eInterfaceTypes.Web:
                    return new[] { WebInterface };
                case eInterfaceTypes.Mobile:
                    return new[] { MobileInterface };
                default:
                    return new[] { WebInterface, MobileInterface };
            }
        }
    }
}
