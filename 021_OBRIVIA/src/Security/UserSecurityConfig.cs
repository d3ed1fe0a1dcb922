/*
 * Holds one user's identity and permissions from the configuration database, and answers
 * permission checks against them. The public constructor reads the user's row through a stored
 * procedure, then builds the context variables that filters and templates substitute as {{name}}
 * tokens. Each permission category loads on first read of its property. A per-instance loaded flag
 * and a static lock per category guard the load, which merges role, faculty and user rows so later
 * sources replace earlier ones. Most Can methods allow an item with no entry, and row-level
 * filters are decided by a count query. State and loaded flags travel through ISerializable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Xml;
using System.Globalization;

using OBRIVIA.Data;
using OBRIVIA.galriTia;
using OBRIVIA.Exceptions;
using OBRIVIA.Objects.Security;
using OBRIVIA.Objects.Settings;
using OBRIVIA.User.Interface;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Utilities.Cryptography;
using OBRIVIA.Utilities.General;

namespace OBRIVIA.Security
{
  /// <summary>
  /// Custom ISerializable: GetObjectData and the protected constructor below must use identical key
  /// strings, so a key changed on one side only breaks deserialization.
  /// </summary>
  [Serializable()]
  public class UserSecurityConfig : System.Runtime.Serialization.ISerializable
  {

    #region Serialization


    /// <summary>
    /// Writes every state field, and each category's loaded flag next to its collection, so a
    /// deserialized instance does not reload categories it already holds. Template security and its
    /// flag are not written. The public fields WebAPIAuthorized and EmailAccountSettings are stored
    /// alongside the private ones.
    /// </summary>
    virtual public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
      info.AddValue("UserId", _UserId);
      info.AddValue("UserName", _UserName);
      info.AddValue("RoleId", _RoleId);
      info.AddValue("RoleName", _RoleName);
      info.AddValue("CultureId", _CultureId);
      info.AddValue("Email", _Email);
      info.AddValue("ProfileName", _ProfileName);
      info.AddValue("ProfileLoaded", this._ProfileLoaded);
      info.AddValue("Profile", _Profile);
      info.AddValue("FullName", _FullName);
      info.AddValue("UserContextVars", _UserContextVars);
      info.AddValue("ConnectionStrings", _ConnectionStrings);
      info.AddValue("IsAdministrator", _IsAdministrator);
      info.AddValue("IsLocked", _IsLocked);
      info.AddValue("IsDesigner", _IsDesigner);
      info.AddValue("Reference", _Reference);
      info.AddValue("SubReference", _SubReference);
      info.AddValue("Mode", _Mode);
      info.AddValue("ExclusiveWebAPI", _ExclusiveWebAPI);
      info.AddValue("WebAPIAuthorized", WebAPIAuthorized);

      info.AddValue("ObjSecurityLoaded", _ObjSecurityLoaded);
      info.AddValue("ObjectSecurity", _ObjectSecurity);

      info.AddValue("ObjectPropertySecurityLoaded", _ObjectPropertySecurityLoaded);
      info.AddValue("ObjectPropertySecurity", _ObjectPropertySecurity);

      info.AddValue("ObjectProcessSecurityLoaded", _ObjectProcessSecurityLoaded);
      info.AddValue("ObjectProcessSecurity", _ObjectProcessSecurity);

      info.AddValue("ReportSecurityLoaded", _ReportSecurityLoaded);
      info.AddValue("ReportSecurity", _ReportSecurity);

      info.AddValue("NodesSecurityLoaded", _NodesSecurityLoaded);
      info.AddValue("NodesSecurity", _NodesSecurity);

      info.AddValue("MasterTableSecurityLoaded", _MasterTableSecurityLoaded);
      info.AddValue("MasterTablesSecurity", _MasterTablesSecurity);

      // The key ModulesSecurityLoaded pairs with the field _ModuleSecurityLoaded; the reading
      // constructor uses the same key, so both sides must change together.
      info.AddValue("ModulesSecurityLoaded", _ModuleSecurityLoaded);
      info.AddValue("FilterPropertiesSecurityLoaded", _FilterPropertiesSecurityLoaded);
      info.AddValue("FilterPropertiesSecurity", _FilterPropertiesSecurity);
      info.AddValue("ModulesSecurity", this._ModulesSecurity);

      info.AddValue("PagesSecurityLoaded", _PagesSecurityLoaded);
      info.AddValue("PagesSecurity", this._PagesSecurity);

      info.AddValue("ConfConnStr", _ConfConnStr);
      info.AddValue("ConfDbtype", _ConfDbtype);
      info.AddValue("EmailAccountSettings", this.EmailAccountSettings);
    }


    /// <summary>
    /// Restores state under the keys GetObjectData wrote. Field initializers still run before this
    /// body, so template security starts as an empty, unloaded collection and is read from the
    /// database on first use. Several booleans were written as bool but are read with GetString,
    /// which yields text such as True that Util.ConvertToBoolean or Convert.ToBoolean turns back
    /// into a bool.
    /// </summary>
    protected UserSecurityConfig(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
      _UserId = info.GetString("UserId");
      _UserName = info.GetString("UserName");
      _RoleId = info.GetString("RoleId");
      _RoleName = info.GetString("RoleName");
      _CultureId = info.GetString("CultureId");
      _Email = info.GetString("Email");
      _ProfileName = info.GetString("ProfileName");
      _ProfileLoaded = info.GetBoolean("ProfileLoaded");
      _Profile = (UserProfile)info.GetValue("Profile", typeof(UserProfile));
      _FullName = info.GetString("FullName");
      _UserContextVars = (BaseCollection)info.GetValue("UserContextVars", typeof(BaseCollection));
      _ConnectionStrings = (UserConnectionCollection)info.GetValue("ConnectionStrings", typeof(UserConnectionCollection));
      _IsAdministrator = Util.ConvertToBoolean(info.GetString("IsAdministrator"));
      // Convert.ToBoolean on a string accepts only True or False in any case, which is the text
      // GetString produces for a stored bool.
      _IsLocked = Convert.ToBoolean(info.GetString("IsLocked"));
      _IsDesigner = Util.ConvertToBoolean(info.GetString("IsDesigner"));
      _Reference = info.GetString("Reference");
      _SubReference = info.GetString("SubReference");
      _Mode = info.GetString("Mode");
      _ExclusiveWebAPI = info.GetBoolean("ExclusiveWebAPI");
      WebAPIAuthorized = info.GetBoolean("WebAPIAuthorized");

      _ObjSecurityLoaded = Util.ConvertToBoolean(info.GetString("ObjSecurityLoaded"));
      _ObjectSecurity = (UserObjectSecurityCollection)info.GetValue("ObjectSecurity", typeof(UserObjectSecurityCollection));

      _ObjectPropertySecurityLoaded = Util.ConvertToBoolean(info.GetString("ObjectPropertySecurityLoaded"));
      _ObjectPropertySecurity = (UserObjectPropertySecurityCollection)info.GetValue("ObjectPropertySecurity", typeof(UserObjectPropertySecurityCollection));

      _ObjectProcessSecurityLoaded = Util.ConvertToBoolean(info.GetString("ObjectProcessSecurityLoaded"));
      _ObjectProcessSecurity = (UserProcessSecurityCollection)info.GetValue("ObjectProcessSecurity", typeof(UserProcessSecurityCollection));

      _ReportSecurityLoaded = Util.ConvertToBoolean(info.GetString("ReportSecurityLoaded"));
      _ReportSecurity = (UserReportSecurityCollection)info.GetValue("ReportSecurity", typeof(UserReportSecurityCollection));

      _NodesSecurityLoaded = Util.ConvertToBoolean(info.GetString("NodesSecurityLoaded"));
      _NodesSecurity = (UserNodeSecurityCollection)info.GetValue("NodesSecurity", typeof(UserNodeSecurityCollection));

      _MasterTableSecurityLoaded = Util.ConvertToBoolean(info.GetString("MasterTableSecurityLoaded"));
      _MasterTablesSecurity = (UserMasterTableSecurityCollection)info.GetValue("MasterTablesSecurity", typeof(UserMasterTableSecurityCollection));

      _ModuleSecurityLoaded = Util.ConvertToBoolean(info.GetString("ModulesSecurityLoaded"));
      _ModulesSecurity = (UserModuleSecurityCollection)info.GetValue("ModulesSecurity", typeof(UserModuleSecurityCollection));

      _FilterPropertiesSecurityLoaded = Util.ConvertToBoolean(info.GetString("FilterPropertiesSecurityLoaded"));
      _FilterPropertiesSecurity = (global::Security.UserFilterPropertySecurityCollection)info.GetValue("FilterPropertiesSecurity", typeof(global::Security.UserFilterPropertySecurityCollection));

      _PagesSecurityLoaded = Util.ConvertToBoolean(info.GetString("PagesSecurityLoaded"));
      _PagesSecurity = (UserPageSecurityCollection)info.GetValue("PagesSecurity", typeof(UserPageSecurityCollection));

      _ConfConnStr = info.GetString("ConfConnStr");
      // The database type is an enum, so it is read with GetValue and cast instead of a typed
      // getter.
      _ConfDbtype = (eDBType)info.GetValue("ConfDbtype", typeof(eDBType));

      this.EmailAccountSettings = (EmailAccount)info.GetValue("EmailAccountSettings", typeof(EmailAccount));
    }

    #endregion Serialization


    #region Private members

    /// <summary>
    /// Identity fields, filled by _GetUserInfo from the pNet_LoadUserInfo row or by
    /// deserialization; UserId and RoleId are the parameters of every permission loader.
    /// </summary>
    private string _UserId;
    private string _UserName;
    private string _RoleId;
    private string _RoleName;
    private string _CultureId;
    private string _Email;
    private string _ProfileName;
    private bool _ProfileLoaded;
    private UserProfile _Profile;
    private string _FullName;
    private bool _IsAdministrator;
    private bool _IsDesigner;
    private bool _IsLocked;
    private string _Reference;
    private string _SubReference;
    /// <summary>
    /// Starts empty so Mode reads as an empty string when the user row has no Mode column.
    /// </summary>
    private string _Mode = "";
    private bool _ExclusiveWebAPI;

    /// <summary>
    /// Context variables used by ReplaceVars, ParseDefaultVars, the indexer and the XML and JSON
    /// exports; built once by the constructor through _getDefaults.
    /// </summary>
    private BaseCollection _UserContextVars;
    private UserConnectionCollection _ConnectionStrings;

    /// <summary>
    /// Every permission collection starts empty and is filled by its _load method on first read;
    /// most Can methods treat a name absent from its collection as allowed.
    /// </summary>
    private UserObjectSecurityCollection _ObjectSecurity = new UserObjectSecurityCollection();
    private UserObjectPropertySecurityCollection _ObjectPropertySecurity = new UserObjectPropertySecurityCollection();
    private UserProcessSecurityCollection _ObjectProcessSecurity = new UserProcessSecurityCollection();
    private UserReportSecurityCollection _ReportSecurity = new UserReportSecurityCollection();
    private UserNodeSecurityCollection _NodesSecurity = new UserNodeSecurityCollection();
    private UserMasterTableSecurityCollection _MasterTablesSecurity = new UserMasterTableSecurityCollection();
    private UserModuleSecurityCollection _ModulesSecurity = new UserModuleSecurityCollection();
    private global::Security.UserFilterPropertySecurityCollection _FilterPropertiesSecurity = new global::Security.UserFilterPropertySecurityCollection();
    private BaseCollection _TemplatesSecurity = new OBRIVIA.Utilities.General.BaseCollection();
    private UserPageSecurityCollection _PagesSecurity = new UserPageSecurityCollection();

    /// <summary>
    /// One flag per category, set only after its load completes. A failed load leaves the flag
    /// false, so the next read retries.
    /// </summary>
    private bool _ObjSecurityLoaded;
    private bool _ObjectPropertySecurityLoaded;
    private bool _ObjectProcessSecurityLoaded;
    private bool _ReportSecurityLoaded;
    private bool _NodesSecurityLoaded;
    private bool _MasterTableSecurityLoaded;
    private bool _ModuleSecurityLoaded;
    private bool _FilterPropertiesSecurityLoaded;
    private bool _TemplateSecurityLoaded;
    private bool _PagesSecurityLoaded;

    /// <summary>
    /// Connection string and database type of the configuration database, taken from the
    /// ConfConnectionString entry; _GetUserInfo, _GetDBTokens and every permission loader connect
    /// through them.
    /// </summary>
    private string _ConfConnStr;
    private eDBType _ConfDbtype;
    #endregion Private members


    #region New
    /// <summary>
    /// Leaves identity fields unset with only field initializers applied; reachable only from
    /// derived types.
    /// </summary>
    protected UserSecurityConfig()
    {
    }
    /// <summary>
    /// Order matters: the configuration connection is captured before _GetUserInfo connects with
    /// it, and the user fields are filled before _getDefaults copies them into context variables.
    /// ConnectionStrings must hold a ConfConnectionString entry. Any failure, including an unknown
    /// user, surfaces as a critical LocalizedException.
    /// </summary>
    public UserSecurityConfig(UserConnectionCollection ConnectionStrings, string UserName)
    {
      DataManager Dm = null;
      try
      {
        _ConnectionStrings = ConnectionStrings;
        _ConfConnStr = ConnectionStrings["ConfConnectionString"].ConnString;
        _ConfDbtype = ConnectionStrings["ConfConnectionString"].DBType;

        _UserName = UserName;
        _GetUserInfo(_UserName);
        // The full connection collection is passed so database-defined variables can run on the
        // connection their definition names.
        _UserContextVars = _getDefaults(ConnectionStrings);
      }
      catch (Exception exc)
      {
        if (Dm != null) { Dm.Close(); }
        throw new LocalizedException(exc, "Error, Could Not create user configuration ", LocalizedException.SeverityTypes.Critical, null);
      }
    }
    #endregion New

    #region Methods

    //Creates a JSon with the object's properties
    public string ToJson()
    {
      
        // System.Text.Json serializes public properties by default, so the public fields
        // WebAPIAuthorized and EmailAccountSettings, the internal permission properties and the
        // indexer are left out. Reading Profile, ObjectSecurity and MasterTablesSecurity during
        // serialization triggers their lazy loads, so this call can query the database.
        return JsonSerializer.Serialize(this);
    }


    #endregion Methods




    #region Properties
    public string UserId
    {
      get
      {
        try {  return _UserId;  } catch { return ""; }
      }
    }
    public string UserName
    {
      get
      {
        try { return _UserName; } catch { return ""; }
      }
    }

    public string UserFullName
    {
      get
      {
        try { return _FullName; } catch { return ""; }
      }
    }

    /// <summary>
    /// Built on first read from _ProfileName and cached; ChangeProfile replaces it. The profile
    /// receives this instance along with its name.
    /// </summary>
    public UserProfile Profile
    {
      get
      {
        if (_ProfileLoaded == false)
        {
          _Profile = new UserProfile(_ProfileName, this);
          _ProfileLoaded = true;
        }
        return _Profile;
      }
    }

    /// <summary>
    /// Only an administrator whose account is not locked can switch profiles; for anyone else the
    /// call returns with no change and no error. The profile is built at once rather than lazily,
    /// so any exception from building it surfaces here, wrapped as critical.
    /// </summary>
    public void ChangeProfile(String NewProfile)
    {
      try
      {
        if (IsAdministrator && !IsLocked)
        {
          _ProfileName = NewProfile;
          _Profile = new UserProfile(_ProfileName, this);
          _ProfileLoaded = true;
        }
      }
      catch (Exception exc) { throw new LocalizedException(exc, "Error Changing Profile", LocalizedException.SeverityTypes.Critical); }
    }

    public bool IsAdministrator
    {
      get
      {
        try { return _IsAdministrator; } catch { return false; }
      }
    }

    public bool IsLocked
    {
      get
      {
        try { return _IsLocked; } catch { return false; }
      }
    }

    public bool IsDesigner
    {
      get
      {
        try { return _IsDesigner; } catch { return false; }
      }
    }

    public string RoleName
    {
      get { try { return _RoleName; } catch { return ""; } }
    }

    /// <summary>
    /// _getDefaults derives currentUserLang from the first two characters of this value.
    /// </summary>
    public string CultureId
    {
      get
      {
        try { return _CultureId; } catch { return "en-gb"; }
      }
    }
    public string Email
    {
      get
      {
        try { return _Email; } catch { return ""; }
      }
    }
    public string RoleId
    {
      get
      {
        try { return _RoleId; } catch { return ""; }
      }
    }

    /// <summary>
    /// Returns the string form of one context variable, e.g. this["currentRole"] gives the role
    /// name loaded for the user.
    /// </summary>
    public string this[string aVariable]
    {
      get { return _UserContextVars[aVariable].ToString(); }
    }

    /// <summary>
    /// Returns the live collection, not a copy, so changes made through it are seen by ReplaceVars
    /// and the parse methods.
    /// </summary>
    public BaseCollection DefaultVars
    {
      get
      {
        return _UserContextVars;
      }
    }

    public UserConnectionCollection ConnectionStrings
    {
      get { return _ConnectionStrings; }
    }
    public string Reference
    {
      get { return _Reference; }
    }

    public string SubReference
    {
      get { return _SubReference; }
    }

    public string Mode
    {
      get { return _Mode; }
    }

    public bool ExclusiveWebAPI
    {
      get { return _ExclusiveWebAPI; }
    }

    /// <summary>
    /// First read runs _loadObjectSecurity. The flag is tested outside the static lock and not
    /// again inside it, so two callers arriving together can each run the load, one after the
    /// other.
    /// </summary>
    public UserObjectSecurityCollection ObjectSecurity
    {
      get
      {
        if (!_ObjSecurityLoaded)
          _loadObjectSecurity();

        return _ObjectSecurity;
      }
    }
    /// <summary>
    /// Clears and reloads object permissions only; the other categories keep their cached entries.
    /// Clearing first drops objects that no longer have any row, which the replace-by-name in
    /// AddObjectSecurity alone would keep.
    /// </summary>
    public void Reload()
    {
      try
      {
        _ObjectSecurity.Clear();
        _loadObjectSecurity();
      }
      catch (Exception exc)
      { throw new LocalizedException(exc, "Error Reloading new User Security settings", LocalizedException.SeverityTypes.Critical); }
    }


    #region internal properties
    /// <summary>
    /// The internal accessors below follow the same load-on-first-read pattern and are read by the
    /// Can methods of their category.
    /// </summary>
    internal UserObjectPropertySecurityCollection PropertySecurity
    {
      get
      {
        if (!_ObjectPropertySecurityLoaded)
          _loadObjectPropertySecurity();

        return _ObjectPropertySecurity;
      }
    }

    internal UserProcessSecurityCollection ProcessSecurity
    {
      get
      {
        if (!_ObjectProcessSecurityLoaded)
          _loadObjectProcessSecurity();
        return _ObjectProcessSecurity;
      }
    }

    internal UserReportSecurityCollection ReportSecurity
    {
      get
      {
        if (!_ReportSecurityLoaded)
          _loadReportSecurity();

        return _ReportSecurity;
      }
    }

    internal UserNodeSecurityCollection NodesSecurity
    {
      get
      {
        if (!_NodesSecurityLoaded)
          _loadNodesSecurity();

        return _NodesSecurity;
      }
    }

    /// <summary>
    /// Public, unlike the neighbouring permission accessors, so ToJson output includes master table
    /// permissions.
    /// </summary>
    public UserMasterTableSecurityCollection MasterTablesSecurity
    {
      get
      {
        if (!_MasterTableSecurityLoaded)
          _loadMasterTablesSecurity();

        return _MasterTablesSecurity;
      }
    }

    internal UserModuleSecurityCollection ModulesSecurity
    {
      get
      {
        if (!_ModuleSecurityLoaded)
          _loadModulesSecurity();
        return _ModulesSecurity;
      }
    }
    internal global::Security.UserFilterPropertySecurityCollection FilterPropertiesSecurity
    {
      get
      {
        if (!_FilterPropertiesSecurityLoaded)
          _loadFilterPropertiesSecurity();
        return _FilterPropertiesSecurity;
      }
    }

    /// <summary>
    /// Template permissions live in a plain BaseCollection keyed by template id, holding
    /// UserTemplateSecurity values that CanViewTemplate casts back.
    /// </summary>
    internal BaseCollection TemplatesSecurity
    {
      get
      {
        if (!_TemplateSecurityLoaded)
          _loadTemplatesSecurity();

        return _TemplatesSecurity;
      }
    }

    internal UserPageSecurityCollection PagesSecurity
    {
      get
      {
        if (!_PagesSecurityLoaded)
          _loadPagesSecurity();

        return _PagesSecurity;
      }
    }
    #endregion



    #endregion Properties

    #region Methods
    /// <summary>
    /// Replaces the {{name}} token of every context variable, then the fixed date and time tokens
    /// from the local clock. Context variables go first, so one named currentDate would take
    /// precedence over the built-in token. If any step throws, including on a null variable value,
    /// the original input comes back with nothing replaced.
    /// </summary>
    public string ParseDefaultVars(string str)
    {
      string retVal = str;
      try
      {
        foreach (KeyValuePair<string, Object> par in _UserContextVars)
        {
          retVal = Util.ReplaceStr(retVal, "{{" + par.Key + "}}", par.Value.ToString());
        }
        // Formats are fixed and 24-hour: {{currentDateTimeSec}} becomes a four-digit year,
        // two-digit month and day joined by hyphens, a space, then hours, minutes and seconds
        // joined by colons.
        retVal = Util.ReplaceStr(retVal, "{{currentDate}}", DateTime.Now.ToString("yyyy-MM-dd"));
        retVal = Util.ReplaceStr(retVal, "{{currentTime}}", DateTime.Now.ToString("HH:mm"));
        retVal = Util.ReplaceStr(retVal, "{{currentTimeSec}}", DateTime.Now.ToString("HH:mm:ss"));
        retVal = Util.ReplaceStr(retVal, "{{currentDateTime}}", DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
        retVal = Util.ReplaceStr(retVal, "{{currentDateTimeSec}}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

        return retVal;

      }
      catch (Exception) { return str; }
    }


    /// <summary>
    /// Substitutes {{key}} tokens from the supplied pairs only, not from context variables. With
    /// pairs id=7 and x holding the text null, Id={{id}} AND X='{{x}}' becomes Id=7 AND X='null',
    /// and the last step turns the quoted 'null' into a bare null. A null KValues means no
    /// substitution; str itself must not be null.
    /// </summary>
    public string ParseKeyPairsValues(string str, KeyValuePairs[] KValues)
    {
      BaseCollection KeyValList = new BaseCollection();
      if (KValues != null)
      {
        foreach (KeyValuePairs param in KValues)
        {
          KeyValList.Add(param.Key, param.Value);
        }
      }
      // Matches tokens with no brace inside; a token whose key is absent from the pairs is left as
      // written.
      System.Text.RegularExpressions.Regex regexp = new System.Text.RegularExpressions.Regex(@"{{([^{}]+)}}");
      if (str.Contains("{{"))
      {
        foreach (System.Text.RegularExpressions.Match mValue in regexp.Matches(str))
        {
          // Trimming every leading { and trailing } turns the match {{key}} into key for the
          // lookup.
          if (KeyValList.ContainsKey(mValue.Value.TrimStart('{').TrimEnd('}')))
          {
            // Replace swaps every occurrence of the token, so later matches of the same token find
            // nothing left to replace.
            str = str.Replace(mValue.Value, KeyValList[mValue.Value.TrimStart('{').TrimEnd('}')].ToString());
          }
        }

      }
      return str.Replace("'null'", "null");
    }
    #region Private Function for user context vars
    /// <summary>
    /// Writes a Row element holding one Property element per context variable, with Name and Value
    /// attributes. On any exception the exception message is returned instead of XML, so callers
    /// get a string either way.
    /// </summary>
    public string ContextVarsToXML()
    {
      StringBuilder strBuilder = new StringBuilder();
      XmlWriter xw = XmlWriter.Create(strBuilder);
      try
      {
        xw.WriteStartElement("Row");
        foreach (KeyValuePair<string, Object> par in _UserContextVars)
        {
          xw.WriteStartElement("Property");
          xw.WriteAttributeString("Name", par.Key);
          // DateTime values use the invariant sortable format, year-month-day, a T, then hours,
          // minutes and seconds, so they read back the same under any culture; other values use
          // ToString.
          if (par.Value is DateTime)
          {
            xw.WriteAttributeString("Value", Convert.ToDateTime(par.Value).ToString("s", CultureInfo.InvariantCulture));
          }
          else
          {
            xw.WriteAttributeString("Value", par.Value.ToString());
          }
          xw.WriteEndElement();
        }
        xw.WriteEndElement();
        // XmlWriter buffers its output, so the builder holds the full document only after Flush
        // and Close.
        xw.Flush();
        xw.Close();
        return strBuilder.ToString();
      }
      catch (Exception exc)
      {
        return exc.Message;
      }
      finally { xw.Dispose(); }
    }

    /// <summary>
    /// Serializes the context variables with System.Text.Json; on failure the exception message is
    /// returned in place of JSON.
    /// </summary>
    public string ContextVarsToJSON()
    {
      try
      {
         return JsonSerializer.Serialize(_UserContextVars);
      }
      catch (Exception exc)
      {
        return exc.Message;
      }
    }

    #endregion Private Function for user context vars

    #region Can
    #region Pages
    /// <summary>
    /// A page with no entry is visible; otherwise the merged CanView flag decides. Reading
    /// PagesSecurity can load page permissions on first use.
    /// </summary>
    public bool CanViewPage(String PageName)
    {
      try
      {
        if (!PagesSecurity.Contains(PageName))
          return true;

        return PagesSecurity[PageName].CanView;
      }
      catch (Exception exc) { throw new LocalizedException(exc, "Error checking can view page {0}", PageName); }
    }

    #endregion
    #region Modules
    /// <summary>
    /// Same rule as pages; any module view filter is ignored here and only used by
    /// CanViewObjectModule.
    /// </summary>
    public bool CanViewModule(String ModuleName)
    {
      try
      {
        if (!ModulesSecurity.Contains(ModuleName))
          return true;

        return ModulesSecurity[ModuleName].CanView;
      }
      catch (Exception exc) { throw new LocalizedException(exc, "Error Checking can view module {0}", ModuleName); }
    }

    /// <summary>
    /// With a non-blank view filter the filter alone decides: its tokens are substituted and
    /// _MatchesCondition counts rows of the object's table that satisfy both ObjectWhere and the
    /// filter. A blank filter falls back to the module's _CanView flag, and a module with no entry
    /// is visible.
    /// </summary>
    public bool CanViewObjectModule(IObjectSettings ObjectSettings, string ObjectWhere, string ModuleName, DataManager lDm)
    {
      try
      {
        if (!ModulesSecurity.Contains(ModuleName))
          return true;
        UserModuleSecurity aSecurity = ModulesSecurity[ModuleName];

        if (Util.IsBlank(aSecurity._viewFilter))
          return aSecurity._CanView;

        String viewFilter = ReplaceVars(aSecurity._viewFilter);
        return _MatchesCondition(viewFilter, ObjectSettings, ObjectWhere, lDm);
      }
      catch (Exception exc) { throw new LocalizedException(exc, "Error checking can View {0}", ObjectSettings.ObjectName); }
    }
    #endregion
    #region Templates
    /// <summary>
    /// Template ids are looked up among the collection's keys; an id with no entry is visible.
    /// </summary>
    public bool CanViewTemplate(String TemplateId)
    {
      try
      {
        if (!TemplatesSecurity.Keys.Contains(TemplateId))
          return true;
        UserTemplateSecurity aSecurity = (UserTemplateSecurity)TemplatesSecurity[TemplateId];
        return aSecurity._CanView;
      }
      catch (Exception exc) { throw new LocalizedException(exc, "Error checking can View {0}", TemplateId); }
    }
    #endregion
    #region Filter Properties
    /// <summary>
    /// Entries are keyed by SearchId, ObjectName and PropertyName joined with hyphens, e.g.
    /// S1-Orders-Amount. Errors here are not wrapped in LocalizedException, unlike most checks.
    /// </summary>
    public bool CanViewFilterProperty(String SearchId, String ObjectName, String PropertyName)
    {
      if (!FilterPropertiesSecurity.Contains(SearchId, ObjectName, PropertyName))
        return true;
      return FilterPropertiesSecurity[SearchId + "-" + ObjectName + "-" + PropertyName].CanView;
    }
    #endregion
    #region Object
    /// <summary>
    /// An object with no entry can be updated. When the merged permission grants update and carries
    /// an edit filter, the answer is whether the row selected by ObjectWhere also meets the filter;
    /// a false _CanUpdate denies without looking at any filter. A supplied lDm is reused for the
    /// count query and left open.
    /// </summary>
    public bool CanUpdateObject(IObjectSettings ObjectSettings, string ObjectWhere = "", DataManager lDm = null)
    {
      try
      {
        if (!ObjectSecurity.Contains(ObjectSettings.ObjectName))
          return true;

        UserObjectSecurity aSecurity = ObjectSecurity[ObjectSettings.ObjectName];

        if (aSecurity._CanUpdate == true && !Util.IsBlank(aSecurity._EditFilter))
        {
          string EditCondition = ReplaceVars(aSecurity._EditFilter);
          return _MatchesCondition(EditCondition, ObjectSettings, ObjectWhere, lDm);
        }
        else
          return aSecurity._CanUpdate;
      }
      catch (Exception exc) { throw new LocalizedException(exc, string.Format("Error checking can Update {0}", ObjectSettings.ObjectName.ToUpper()), LocalizedException.SeverityTypes.Critical, null); }
    }

    /// <summary>
    /// Tells whether the object's permission carries an edit filter. There is no Contains check
    /// first, so an object with no entry is handled by the collection's indexer; any exception is
    /// wrapped as critical.
    /// </summary>
    public bool ContainsUpdateSecurityFilter(string ObjectName)
    {
      try
      {
        return !Util.IsBlank(ObjectSecurity[ObjectName]._EditFilter);
      }
      catch (Exception exc) { throw new LocalizedException(exc, string.Format("Error checking can Update Security Filter {0}", ObjectName), LocalizedException.SeverityTypes.Critical, null); }
    }

    /// <summary>
    /// Same rule as CanUpdateObject, using the insert flag and filter. When dataSentence is given,
    /// the filter is added to that statement and the count runs over its rows instead of over the
    /// object's table.
    /// </summary>
    public bool CanInsertObject(IObjectSettings ObjectSettings, string ObjectWhere = "", DataManager lDm = null, string dataSentence = null)
    {
      try
      {
        if (!ObjectSecurity.Contains(ObjectSettings.ObjectName))
          return true;

        UserObjectSecurity aSecurity = ObjectSecurity[ObjectSettings.ObjectName];

        if (aSecurity._CanInsert == true && !Util.IsBlank(aSecurity._InsertFilter))
        {
          string EditCondition = ReplaceVars(aSecurity._InsertFilter);
          return _MatchesCondition(EditCondition, ObjectSettings, ObjectWhere, lDm, dataSentence);
        }
        else
          return aSecurity._CanInsert;
      }
      catch (Exception exc) { throw new LocalizedException(exc, "Error checking can Insert {0}", ObjectSettings.ObjectName); }
    }

    /// <summary>
    /// Same rule as CanUpdateObject, using the delete flag and filter.
    /// </summary>
    public bool CanDeleteObject(IObjectSettings ObjectSettings, string ObjectWhere = "", DataManager lDm = null)
    {
      try
      {
        if (!ObjectSecurity.Contains(ObjectSettings.ObjectName))
          return true;

        UserObjectSecurity aSecurity = ObjectSecurity[ObjectSettings.ObjectName];

        if (aSecurity._CanDelete == true && !Util.IsBlank(aSecurity._DeleteFilter))
        {
          string EditCondition = ReplaceVars(aSecurity._DeleteFilter);
          return _MatchesCondition(EditCondition, ObjectSettings, ObjectWhere, lDm);
        }
        else
          return aSecurity._CanDelete;
      }
      catch (Exception exc) { throw new LocalizedException(exc, "Error checking can Delete {0}", ObjectSettings.ObjectName); }
    }

    /// <summary>
    /// The object's own CanView setting is checked first and denies outright, even when no entry
    /// exists. With an entry, a non-blank view filter is evaluated whatever _Visible holds, whereas
    /// update, insert and delete need their flag true before a filter is used. A blank filter
    /// returns _Visible.
    /// </summary>
    public bool CanViewObject(IObjectSettings ObjectSettings, String ObjectWhere, DataManager lDm)
    {
      try
      {
        if (ObjectSettings.CanView == false) { return false; }

        if (!ObjectSecurity.Contains(ObjectSettings.ObjectName))
          return true;

        UserObjectSecurity aSecurity = ObjectSecurity[ObjectSettings.ObjectName];
        if (Util.IsBlank(aSecurity._VisibleFilter))
          return aSecurity._Visible;

        String viewFilter = ReplaceVars(aSecurity._VisibleFilter);

        return _MatchesCondition(viewFilter, ObjectSettings, ObjectWhere, lDm);
      }
      catch (Exception exc)
      {

        throw new LocalizedException(exc, "Error checking can View {0}", ObjectSettings.ObjectName);
      }
    }

    /// <summary>
    /// Returns a SQL condition for listing the object's collection: empty means no restriction,
    /// (1=0) matches no row, otherwise the collection filter with tokens substituted. Example:
    /// (Owner='{{currentUserId}}') for user 42 gives (Owner='42').
    /// </summary>
    public string GetObjectViewFilterx(IObjectSettings SecurityObjectSettings)
    {
      try
      {
        if (!ObjectSecurity.Contains(SecurityObjectSettings.ObjectName))
          return "";

        UserObjectSecurity aSecurity = ObjectSecurity[SecurityObjectSettings.ObjectName];

        if (aSecurity._CollectionVisible == false)
          return " (1=0) ";
        else if (Util.IsBlank(aSecurity._CollectionVisibleFilter))
          return "";
        else
          return ReplaceVars(aSecurity._CollectionVisibleFilter);
      }
      catch (Exception exc)
      { throw new LocalizedException(exc, "Error checking view security filter {0}", SecurityObjectSettings.ObjectName); }
    }

    /// <summary>
    /// Only the collection flag is read; the collection filter is applied through
    /// GetObjectViewFilterx or GetCollectionVisibleFilter.
    /// </summary>
    public bool CanViewCollection(string ObjectName)
    {
      try
      {
        if (!ObjectSecurity.Contains(ObjectName))
          return true;

        UserObjectSecurity aSecurity = ObjectSecurity[ObjectName];
        return aSecurity._CollectionVisible;
      }
      catch (Exception exc) { throw new LocalizedException(exc, "Error checking can view collection {0}" + ObjectName.ToUpper(), LocalizedException.SeverityTypes.Critical, null); }
    }

    /// <summary>
    /// _Printable comes from a role or user row's CanPrint column, or for merged faculty rows from
    /// whether any of them granted CanView.
    /// </summary>
    public bool CanPrintObject(IObjectSettings ObjectSettings)
    {
      try
      {
        if (!ObjectSecurity.Contains(ObjectSettings.ObjectName))
          return true;

        UserObjectSecurity aSecurity = ObjectSecurity[ObjectSettings.ObjectName];

        return aSecurity._Printable;
      }
      catch (Exception exc) { throw new LocalizedException(exc, "Error checking can Print {0}", ObjectSettings.ObjectName); }
    }
    #endregion
    #region Properties
    /// <summary>
    /// Property permissions are keyed by the object and property name pair; no entry means the
    /// property is visible.
    /// </summary>
    public bool CanViewProperty(string objectName, string PropertyName)
    {
      if (!PropertySecurity.Contains(objectName, PropertyName))
        return true;

      return PropertySecurity.GetProperty(objectName, PropertyName)._CanView;
    }

    /// <summary>
    /// Same lookup as CanViewProperty, reading the merged edit flag.
    /// </summary>
    public bool CanEditProperty(string objectName, string PropertyName)
    {
      if (!PropertySecurity.Contains(objectName, PropertyName))
        return true;

      return PropertySecurity.GetProperty(objectName, PropertyName)._CanEdit;
    }
    #endregion
    #region Processes

    /// <summary>
    /// Decides on the merged _CanRun flag of the object and process pair; a pair with no entry may
    /// run.
    /// </summary>
    public bool CanRunProcess(IObjectSettings ObjectSettings, String ProcessName)
    {
      if (!ProcessSecurity.Contains(ObjectSettings.ObjectName, ProcessName))
        return true;

      return ProcessSecurity.GetProcess(ObjectSettings.ObjectName, ProcessName)._CanRun;
    }
    #endregion
    #region Reports
    /// <summary>
    /// Returns the merged print flag; a report with no entry may be printed.
    /// </summary>
    public bool CanPrintReport(String ReportName)
    {
      if (!ReportSecurity.Contains(ReportName))
        return true;

      return ReportSecurity.GetReport(ReportName)._CanPrint;
    }
    #endregion
    #region MasterTables

    /// <summary>
    /// Master table flags come straight from role and user rows, with no faculty merging, and a
    /// table with no entry is fully allowed by each of these checks.
    /// </summary>
    public bool CanViewMasterTable(String TableName)
    {
      try
      {
        if (!MasterTablesSecurity.Contains(TableName))
          return true;

        return MasterTablesSecurity[TableName].CanView;
      }
      catch (Exception exc) { throw new LocalizedException(exc, "Error Checking can view master table {0} ", TableName.ToUpper()); }
    }

    public bool CanEditMasterTable(String TableName)
    {
      try
      {
        if (!MasterTablesSecurity.Contains(TableName))
          return true;

        return MasterTablesSecurity[TableName].CanUpdate;
      }
      catch (Exception exc) { throw new LocalizedException(exc, "Error Checking can edit master table {0}", TableName.ToUpper()); }
    }

    public bool CanInsertMasterTable(String TableName)
    {
      try
      {
        if (!MasterTablesSecurity.Contains(TableName))
          return true;

        return MasterTablesSecurity[TableName].CanInsert;
      }
      catch (Exception exc) { throw new LocalizedException(exc, "Error checking can insert master table {0}", TableName.ToUpper()); }
    }

    public bool CanDeleteMasterTable(String TableName)
    {
      try
      {
        if (!MasterTablesSecurity.Contains(TableName))
          return true;

        return MasterTablesSecurity[TableName].CanDelete;
      }
      catch (Exception exc) { throw new LocalizedException(exc, "Error Checking can view master table {0}", TableName.ToUpper()); }
    }

    public bool CanPrintMasterTable(String TableName)
    {
      try
      {
        if (!MasterTablesSecurity.Contains(TableName))
          return true;

        return MasterTablesSecurity[TableName].CanPrint;
      }
      catch (Exception exc) { throw new LocalizedException(exc, "Error Checking can print master table {0}", TableName.ToUpper()); }
    }

    /// <summary>
    /// Like GetObjectViewFilterx, except a blank filter goes through ReplaceVars and comes back
    /// blank, so the result is again empty.
    /// </summary>
    public string GetCollectionVisibleFilter(String ChildObjectName)
    {
      try
      {
        if (!ObjectSecurity.Contains(ChildObjectName))
          return "";

        UserObjectSecurity aSecurity = ObjectSecurity[ChildObjectName];

        if (aSecurity._CollectionVisible == false)
          return " (1=0) ";
        else
          return ReplaceVars(aSecurity._CollectionVisibleFilter);
      }
      catch (Exception exc) { throw new LocalizedException(exc, "Error Checking GetCollectionVisibleFilter for {0}", ChildObjectName.ToUpper()); }
    }
    #endregion
    #endregion Can

    #region SetSecurity
    /// <summary>
    /// Writes one permission item through pNet_SetSecurity on the configuration connection. Only an
    /// administrator whose account is not locked may call it; others get an exception that the
    /// catch below wraps again. Permissions already cached on this instance are not refreshed;
    /// Reload re-reads object security only.
    /// </summary>
    public Boolean SetSecurity(string SecurityType, string SecurityKey, string SecurityKey2, string SecurityItem, string SecurityItemValue, string SecurityId, string SecurityKey3)
    {
      DataManager Dm = null;
      BaseCollection _Params = new BaseCollection();
      try
      {
        if ((!IsAdministrator || IsLocked))
          throw new LocalizedException("You do not have permissions to change security", LocalizedException.SeverityTypes.Critical);

        Dm = new DataManager("ConfConnectionString", false);

        _Params.Add("SecurityType", SecurityType);
        _Params.Add("SecurityKey", SecurityKey);
        // Blank second and third keys are sent as empty strings, and SecurityItemValue is sent as
        // a boolean rather than text.
        _Params.Add("SecurityKey2", Util.IsBlank(SecurityKey2) ? "" : SecurityKey2);
        _Params.Add("SecurityKey3", Util.IsBlank(SecurityKey3) ? "" : SecurityKey3);
        _Params.Add("SecurityItem", SecurityItem);
        _Params.Add("SecurityItemValue", Util.ConvertToBoolean(SecurityItemValue));
        _Params.Add("SecurityId", SecurityId);

        if (Dm.ExecuteStored("pNet_SetSecurity", _Params))
          return true;

        // A false result surfaces the DataManager's last error, which the catch wraps as critical;
        // the connection is closed in finally on every path.
        throw Dm.LastException;
      }
      catch (Exception exc) { throw new LocalizedException(exc, "Error in SetSecurity", LocalizedException.SeverityTypes.Critical); }
      finally { if (Dm != null) Dm.Close(); }
    }
    #endregion


    #region Lower level functions
    #region LoadSecurity methods

    /// <summary>
    /// Each lock is static, so a load of one category is serialized across every instance in the
    /// process, not only within one user.
    /// </summary>
    private static object _LoadMasterTablesSecurityLock = new object();
    private static object _LoadModulesSecurityLock = new object();
    private static object _FilterPropertiesSecurityLock = new object();
    private static object _LoadObjectProcessSecurityLock = new object();
    private static object _LoadObjectPropertySecurityLock = new object();
    private static object _LoadObjectSecurityLock = new object();
    private static object _LoadPagesSecurityLock = new object();
    private static object _LoadReportSecurityLock = new object();
    private static object _LoadTemplatesSecurityLock = new object();
    private static object _loadNodesSecurityLock = new object();

    #region Objects
    /// <summary>
    /// Calls pNet_LoadObjectSecurity with the user and role ids and expects result tables Roles,
    /// Users and Faculties. Roles rows go in first, merged Faculties entries next, Users rows last;
    /// since AddObjectSecurity replaces by object name, a later source overrides an earlier one for
    /// the same object.
    /// </summary>
    private void _loadObjectSecurity()
    {
      lock (_LoadObjectSecurityLock)
      {
        DataManager lDm = null;
        BaseCollection Params = new BaseCollection();
        DataSet ds = new DataSet();
        try
        {
          lDm = new DataManager(_ConfConnStr, _ConfDbtype);
          Params.Add("UserId", UserId.ToString());
          Params.Add("RoleId", RoleId.ToString());
          if (lDm.ExecuteStoredResult("pNet_LoadObjectSecurity", Params, ref ds, "Roles,Users,Faculties"))
          {
            #region basic security
            // Each role row becomes an entry as it stands, with its own CanPrint flag and filters.
            foreach (DataRow Row in ds.Tables["Roles"].Rows)
            {
              AddObjectSecurity(Row["ObjectName"].ToString(), Util.ConvertToBoolean(Row["CanViewCollection"]), Row["ViewFilterCollection"].ToString(), Util.ConvertToBoolean(Row["CanView"].ToString()), Row["ViewFilter"].ToString(), Util.ConvertToBoolean(Row["CanEdit"]), Row["EditFilter"].ToString(), Util.ConvertToBoolean(Row["CanDelete"]), Row["DeleteFilter"].ToString(), Util.ConvertToBoolean(Row["CanInsert"]), Row["InsertFilter"].ToString(), Util.ConvertToBoolean(Row["CanPrint"]));
            }
            // Faculties rows must arrive grouped by ObjectName: the accumulators below are flushed
            // whenever the name changes, so rows for one object split into two runs give two
            // entries, the second replacing the first.
            string lastObjectName = "";
            bool lcanlistCollection = false, lCanview = false, lCanEdit = false, lCanDelete = false, lCanInsert = false, lCanPrint = false;
            string lCanviewFilter = "", lCanEditFilter = "", lCanDeleteFilter = "", lCanInsertFilter = "";
            string lcanlistColFilter = "";
            bool lCanviewSet = false, lCaneditSet = false, lCanDeleteSet = false, lCanInsertSet = false;
            bool lCanCollectionviewSet = false;
            bool lContainsCanView = false;
            foreach (DataRow Row in ds.Tables["Faculties"].Rows)
            {
              // A new object name emits the finished object and resets every accumulator before
              // the new row is read.
              if ((lastObjectName != "" && lastObjectName != Row["ObjectName"].ToString()))
              {
                AddObjectSecurity(lastObjectName, lcanlistCollection, lcanlistColFilter, lCanview, lCanviewFilter, lCanEdit, lCanEditFilter, lCanDelete, lCanDeleteFilter, lCanInsert, lCanInsertFilter, lCanPrint);

                lCanview = false;
                lCanviewFilter = "";
                lCanviewSet = false;

                lCaneditSet = false;
                lCanEdit = false;
                lCanEditFilter = "";

                lCanInsert = false;
                lCanInsertSet = false;
                lCanInsertFilter = "";

                lCanDelete = false;
                lCanDeleteSet = false;
                lCanDeleteFilter = "";

                lCanCollectionviewSet = false;
                lcanlistCollection = false;
                lcanlistColFilter = "";
                lCanPrint = false;
                lContainsCanView = false;
              }
              #region CanView processing
              // An unconditional grant (CanView true, blank filter) wins outright: the filter is
              // cleared and later rows for the object are ignored. Conditional grants are joined
              // with OR, e.g. filters A=1 then B=2 give (A=1) OR (B=2). A row with CanView false
              // adds nothing, so an object whose rows all deny keeps false with an empty filter.
              if (!lCanviewSet)
              {
                if (Util.ConvertToBoolean(Row["CanView"]) == true && Util.IsBlank(Row["ViewFilter"].ToString()))
                {
                  lCanview = true;
                  lCanviewFilter = "";
                  lCanviewSet = true;
                }
                else if (Util.ConvertToBoolean(Row["CanView"]) == true)
                {
                  if (!Util.IsBlank(lCanviewFilter)) { lCanviewFilter += " OR "; }
                  lCanviewFilter += "(" + Row["ViewFilter"].ToString() + ")";
                  lCanview = true;
                }
              }
              #endregion
              #region CanEdit processing
              // Edit, insert, delete and collection view follow the same rule as view, each with
              // its own set flag, so one permission can be unconditional while another stays
              // filtered.
              if (!lCaneditSet)
              {
                if (Util.ConvertToBoolean(Row["CanEdit"]) == true && Util.IsBlank(Row["EditFilter"].ToString()))
                {
                  lCanEdit = true;
                  lCanEditFilter = "";
                  lCaneditSet = true;
                }
                else if (Util.ConvertToBoolean(Row["CanEdit"]) == true)
                {
                  if (!Util.IsBlank(lCanEditFilter)) { lCanEditFilter += " OR "; }

                  lCanEditFilter += "(" + Row["EditFilter"].ToString() + ")";
                  lCanEdit = true;
                }
              }
              #endregion
              #region Inserts
              if (!lCanInsertSet)
              {
                if (Util.ConvertToBoolean(Row["CanInsert"]) == true && Util.IsBlank(Row["InsertFilter"].ToString()))
                {
                  lCanInsert = true;
                  lCanInsertFilter = "";
                  lCanInsertSet = true;
                }
                else if (Util.ConvertToBoolean(Row["CanInsert"]) == true)
                {
                  if (!Util.IsBlank(lCanInsertFilter)) { lCanInsertFilter += " OR "; }

                  lCanInsertFilter += "(" + Row["InsertFilter"].ToString() + ")";
                  lCanInsert = true;
                }
              }


              #endregion
              #region Delete
              if (!lCanDeleteSet)
              {
                if (Util.ConvertToBoolean(Row["CanDelete"]) == true && Util.IsBlank(Row["DeleteFilter"].ToString()))
                {
                  lCanDelete = true;
                  lCanDeleteFilter = "";
                  lCanDeleteSet = true;
                }
                else if (Util.ConvertToBoolean(Row["CanDelete"]) == true)
                {
                  if (!Util.IsBlank(lCanDeleteFilter)) { lCanDeleteFilter += " OR "; }
                  lCanDeleteFilter += "(" + Row["DeleteFilter"].ToString() + ")";
                  lCanDelete = true;
                }
              }
              #endregion
              #region CanEnlist
              if (!lCanCollectionviewSet)
              {
                if (Util.ConvertToBoolean(Row["CanViewCollection"]) == true && Util.IsBlank(Row["ViewFilterCollection"].ToString()))
                {
                  lcanlistCollection = true;
                  lcanlistColFilter = "";
                  lCanCollectionviewSet = true;
                }
                else if (Util.ConvertToBoolean(Row["CanViewCollection"]) == true)
                {
                  if (!Util.IsBlank(lcanlistColFilter)) { lcanlistColFilter += " OR "; }
                  lcanlistColFilter += "(" + Row["ViewFilterCollection"].ToString() + ")";
                  lcanlistCollection = true;
                }
              }
              #endregion
              #region CanPrint
              // Print reads no column here: it becomes true as soon as any faculty row grants
              // CanView, with or without a view filter.
              if (!lContainsCanView)
              {
                if (Util.ConvertToBoolean(Row["CanView"]) == true)
                {
                  lCanPrint = true;
                  lContainsCanView = true;
                }
              }
              #endregion


              lastObjectName = Row["ObjectName"].ToString();
            }
            // Emits the last object, which no name change follows; an empty Faculties table adds
            // nothing.
            if (lastObjectName != "")
              AddObjectSecurity(lastObjectName, lcanlistCollection, lcanlistColFilter, lCanview, lCanviewFilter, lCanEdit, lCanEditFilter, lCanDelete, lCanDeleteFilter, lCanInsert, lCanInsertFilter, lCanPrint);

            // User rows go last and replace any role or faculty entry for the same object.
            foreach (DataRow Row in ds.Tables["Users"].Rows)
              AddObjectSecurity(Row["ObjectName"].ToString(), Util.ConvertToBoolean(Row["CanViewCollection"]), Row["ViewFilterCollection"].ToString(), Util.ConvertToBoolean(Row["CanView"].ToString()), Row["ViewFilter"].ToString(), Util.ConvertToBoolean(Row["CanEdit"]), Row["EditFilter"].ToString(), Util.ConvertToBoolean(Row["CanDelete"]), Row["DeleteFilter"].ToString(), Util.ConvertToBoolean(Row["CanInsert"]), Row["InsertFilter"].ToString(), Util.ConvertToBoolean(Row["CanPrint"]));

            #endregion
          }
          else
            throw lDm.LastException;
          // Set only after all three tables are applied; on an exception it stays false and the
          // next read retries.
          _ObjSecurityLoaded = true;
        }
        catch (Exception exc)
        {
          // Wrapped as DataException here, whereas the other loaders wrap in LocalizedException.
          throw new DataException("Error in _loadObjectSecurity", exc);
        }
        finally
        {
          ds.Dispose();
          lDm.Close();
        }
      }
    }

    /// <summary>
    /// Builds one entry from merged values, mapping edit to _CanUpdate, view to _Visible and list
    /// to _CollectionVisible, and replaces any entry with the same object name, which is how later
    /// sources override earlier ones.
    /// </summary>
    private void AddObjectSecurity(string lastObjectName, bool lCanlistCollection, string lCanlistColFilter, bool lCanView, string lCanViewFilter, bool lCanEdit, string lCanEditFilter, bool lCanDelete, string lCanDeleteFilter, bool lCanInsert, string lCanInsertFilter, bool lCanPrint)
    {
      UserObjectSecurity ObjectSecurity = new UserObjectSecurity();

      ObjectSecurity._ObjectName = lastObjectName;
      ObjectSecurity._CanDelete = lCanDelete;
      ObjectSecurity._CanUpdate = lCanEdit;
      ObjectSecurity._Visible = lCanView;
      ObjectSecurity._CanInsert = lCanInsert;
      ObjectSecurity._Printable = lCanPrint;
      ObjectSecurity._CollectionVisible = lCanlistCollection;

      ObjectSecurity._DeleteFilter = lCanDeleteFilter;
      ObjectSecurity._EditFilter = lCanEditFilter;
      ObjectSecurity._VisibleFilter = lCanViewFilter;
      ObjectSecurity._InsertFilter = lCanInsertFilter;
      ObjectSecurity._CollectionVisibleFilter = lCanlistColFilter;

      if (_ObjectSecurity.Contains(lastObjectName))
        _ObjectSecurity.Remove(lastObjectName);

      _ObjectSecurity.Add(ObjectSecurity);
    }
    #endregion
    #region ObjectProperties
    /// <summary>
    /// Same three-stage order as object security, with tables Group, Faculties and Users. Faculty
    /// rows are grouped by the object and property pair, and a flag once true stays true, so the
    /// merge is a plain OR of CanView and of CanEdit with no filters.
    /// </summary>
    private void _loadObjectPropertySecurity()
    {
      lock (_LoadObjectPropertySecurityLock)
      {

        DataManager lDm = null;
        BaseCollection Params = new BaseCollection();
        DataSet ds = new DataSet();
        try
        {
          lDm = new DataManager(_ConfConnStr, _ConfDbtype);
          Params.Add("UserId", UserId.ToString());
          Params.Add("RoleId", RoleId.ToString());

          if (lDm.ExecuteStoredResult("pNet_LoadObjectPropertySecurity", Params, ref ds, "Group,Users,Faculties"))
          {
            #region basic security
            foreach (DataRow Row in ds.Tables["Group"].Rows)
            {
              AddObjectPropertySecurity(Row["ObjectName"].ToString(), Row["PropertyName"].ToString(), Util.ConvertToBoolean(Row["CanView"]), Util.ConvertToBoolean(Row["CanEdit"]));
            }

            string lastObjectName = "";
            string lastPropertyName = "";
            bool lCanview = false;
            bool lCanEdit = false;
            foreach (DataRow Row in ds.Tables["Faculties"].Rows)
            {
              // && binds tighter than ||, so this flushes when either the object name or the
              // property name changes, each compared only after a first row has set it.
              if (lastObjectName != "" && lastObjectName != Row["ObjectName"].ToString() || (lastPropertyName != "" && lastPropertyName != Row["PropertyName"].ToString()))
              {
                AddObjectPropertySecurity(lastObjectName, lastPropertyName, lCanview, lCanEdit);

                lCanview = false;
                lCanEdit = false;
              }
              lCanview = lCanview ? lCanview : Util.ConvertToBoolean(Row["CanView"]);
              lCanEdit = lCanEdit ? lCanEdit : Util.ConvertToBoolean(Row["CanEdit"]);

              lastPropertyName = Row["PropertyName"].ToString();
              lastObjectName = Row["ObjectName"].ToString();
            }
            // Emits the last pair; no rows leaves lastPropertyName empty and adds nothing.
            if (lastPropertyName != "")
              AddObjectPropertySecurity(lastObjectName, lastPropertyName, lCanview, lCanEdit);


            foreach (DataRow Row in ds.Tables["Users"].Rows)
              AddObjectPropertySecurity(Row["ObjectName"].ToString(), Row["PropertyName"].ToString(), Util.ConvertToBoolean(Row["CanView"]), Util.ConvertToBoolean(Row["CanEdit"]));
            #endregion
          }
          else
            throw lDm.LastException;

          _ObjectPropertySecurityLoaded = true;
        }
        catch (Exception exc)
        {
          throw new LocalizedException(exc, "Error in _loadObjectPropertySecurity", LocalizedException.SeverityTypes.Critical);
        }
        finally
        {
          ds.Dispose();
          lDm.Close();
        }
      }
    }

    private void AddObjectPropertySecurity(string lastObjectName, string lastPropertyName, bool lCanview, bool lCanEdit)
    {
      UserObjectPropertySecurity ObjectSecurity = new UserObjectPropertySecurity();

      ObjectSecurity._ObjectName = lastObjectName;
      ObjectSecurity._PropertyName = lastPropertyName;
      ObjectSecurity._CanView = lCanview;
      ObjectSecurity._CanEdit = lCanEdit;

      if (_ObjectPropertySecurity.Contains(lastObjectName, lastPropertyName))
      {
        _ObjectPropertySecurity.Remove(lastObjectName, lastPropertyName);
      }

      _ObjectPropertySecurity.Add(ObjectSecurity);
    }
    #endregion
    #region Objectprocess

    /// <summary>
    /// Merges faculty view grants per object and process pair exactly like object view, storing the
    /// merged flag as _CanRun and the OR-joined filter as _Condition; user rows then override.
    /// </summary>
    private void _loadObjectProcessSecurity()
    {
      lock (_LoadObjectProcessSecurityLock)
      {
        DataManager lDm = null;
        BaseCollection Params = new BaseCollection();
        DataSet ds = new DataSet();
        try
        {
          lDm = new DataManager(_ConfConnStr, _ConfDbtype);
          Params.Add("UserId", UserId.ToString());
          Params.Add("RoleId", RoleId.ToString());
          if (lDm.ExecuteStoredResult("pNet_LoadObjectProcessSecurity", Params, ref ds, "Group,Users,Faculties"))
          {
            #region basic security
            foreach (DataRow Row in ds.Tables["Group"].Rows)
            {
              AddObjectProcessSecurity(Row["ObjectName"].ToString(), Row["ProcessName"].ToString(), Util.ConvertToBoolean(Row["CanView"]), Row["ViewFilter"].ToString());
            }

            string lastObjectName = "";
            string lastProcessName = "";
            bool lCanview = false;
            string lCanviewFilter = "";
            bool lCanviewSet = false;


            foreach (DataRow Row in ds.Tables["Faculties"].Rows)
            {
              if (lastObjectName != "" && lastObjectName != Row["ObjectName"].ToString() || (lastProcessName != "" && lastProcessName != Row["ProcessName"].ToString()))
              {
                AddObjectProcessSecurity(lastObjectName, lastProcessName, lCanview, lCanviewFilter);

                lCanview = false;
                lCanviewFilter = "";
                lCanviewSet = false;
              }

              #region CanView processing
              if (!lCanviewSet)
              {
                if (Util.ConvertToBoolean(Row["CanView"]) == true && Util.IsBlank(Row["ViewFilter"].ToString()))
                {
                  lCanview = true;
                  lCanviewFilter = "";
                  lCanviewSet = true;
                }
                else if (Util.ConvertToBoolean(Row["CanView"]) == true)
                {
                  if (!Util.IsBlank(lCanviewFilter)) { lCanviewFilter += " OR "; }
                  lCanviewFilter += "(" + Row["ViewFilter"].ToString() + ")";
                  lCanview = true;
                }
              }
              #endregion

              lastProcessName = Row["ProcessName"].ToString();
              lastObjectName = Row["ObjectName"].ToString();
            }
            if (lastProcessName != "")
              AddObjectProcessSecurity(lastObjectName, lastProcessName, lCanview, lCanviewFilter);


            foreach (DataRow Row in ds.Tables["Users"].Rows)
              AddObjectProcessSecurity(Row["ObjectName"].ToString(), Row["ProcessName"].ToString(), Util.ConvertToBoolean(Row["CanView"]), Row["ViewFilter"].ToString());
            #endregion
          }
          else
            throw lDm.LastException;
          _ObjectProcessSecurityLoaded = true;
        }
        catch (Exception exc)
        {
          throw new LocalizedException(exc, "Error in _loadObjectProcessSecurity", LocalizedException.SeverityTypes.Critical);
        }
        finally
        {
          ds.Dispose();
          lDm.Close();
        }
      }
    }
    private void AddObjectProcessSecurity(string lastObjectName, string lastProcessName, bool lCanview, string lCanviewFilter)
    {
      UserProcessSecurity ObjectSecurity = new UserProcessSecurity();

      ObjectSecurity._ObjectName = lastObjectName;
      ObjectSecurity._ProcessName = lastProcessName;
      ObjectSecurity._CanRun = lCanview;
      // A non-blank condition is wrapped once more, so (A) OR (B) is stored as ((A) OR (B)) and
      // stays one grouped clause.
      ObjectSecurity._Condition = !Util.IsBlank(lCanviewFilter) ? "(" + lCanviewFilter + ")" : "";

      if (_ObjectProcessSecurity.Contains(lastObjectName, lastProcessName))
      {
        _ObjectProcessSecurity.Remove(lastObjectName, lastProcessName);
      }

      _ObjectProcessSecurity.Add(ObjectSecurity);
    }
    #endregion
    #region Reports
    /// <summary>
    /// A report is printable when any faculty row for it grants CanPrint; rows must be grouped by
    /// ReportName for the flush to work.
    /// </summary>
    private void _loadReportSecurity()
    {
      lock (_LoadReportSecurityLock)
      {
        DataManager lDm = null;
        DataSet ds = new DataSet();
        BaseCollection Params = new BaseCollection();
        try
        {
          lDm = new DataManager(_ConfConnStr, _ConfDbtype);
          Params.Add("UserId", UserId.ToString());
          Params.Add("RoleId", RoleId.ToString());
          if (lDm.ExecuteStoredResult("pNet_LoadReportsSecurity", Params, ref ds, "Group,Users,Faculties"))
          {
            #region Basic security
            foreach (DataRow Row in ds.Tables["Group"].Rows)
            {
              AddReportSecurity(Row["ReportName"].ToString(), Util.ConvertToBoolean(Row["CanPrint"]));
            }

            string lastReportName = "";
            bool lCanPrint = false;
            bool lCanviewSet = false;


            foreach (DataRow Row in ds.Tables["Faculties"].Rows)
            {
              if (lastReportName != "" && lastReportName != Row["ReportName"].ToString())
              {
                AddReportSecurity(lastReportName, lCanPrint);

                lCanPrint = false;
                lCanviewSet = false;
              }

              #region CanView processing
              // Once a true grant is seen the group's result cannot change, so later rows for the
              // same report are skipped.
              if (!lCanviewSet)
              {
                if (Util.ConvertToBoolean(Row["CanPrint"]) == true)
                {
                  lCanPrint = true;
                  lCanviewSet = true;
                }
              }
              #endregion

              lastReportName = Row["ReportName"].ToString();
            }
            if (lastReportName != "")
              AddReportSecurity(lastReportName, lCanPrint);


            foreach (DataRow Row in ds.Tables["Users"].Rows)
              AddReportSecurity(Row["ReportName"].ToString(), Util.ConvertToBoolean(Row["CanPrint"]));

            #endregion
          }
          else
            throw lDm.LastException;
          _ReportSecurityLoaded = true;
        }
        catch (Exception exc)
        {
          throw new LocalizedException(exc, "Error in _loadReportSecurity", LocalizedException.SeverityTypes.Critical);
        }
        finally
        {
          ds.Dispose();
          lDm.Close();
        }
      }
    }

    private void AddReportSecurity(string lastReportName, bool lCanPrint)
    {
      UserReportSecurity ObjectSecurity = new UserReportSecurity();

      ObjectSecurity._ReportName = lastReportName;
      ObjectSecurity._CanPrint = lCanPrint;
      if (_ReportSecurity.Contains(lastReportName))
        _ReportSecurity.Remove(lastReportName);

      _ReportSecurity.Add(ObjectSecurity);
    }

    #endregion
    #region Nodes

    /// <summary>
    /// Same pattern as reports, keyed by NodeId and merging CanView: any granting faculty row makes
    /// the node visible, then user rows override.
    /// </summary>
    private void _loadNodesSecurity()
    {
      lock (_loadNodesSecurityLock)
      {
        DataManager lDm = null;
        DataSet ds = new DataSet();
        BaseCollection Params = new BaseCollection();
        try
        {
          lDm = new DataManager(_ConfConnStr, _ConfDbtype);
          Params.Add("UserId", UserId.ToString());
          Params.Add("RoleId", RoleId.ToString());
          if (lDm.ExecuteStoredResult("pNet_LoadNodesSecurity", Params, ref ds, "Group,Users,Faculties"))
          {
            #region Basic security
            foreach (DataRow Row in ds.Tables["Group"].Rows)
            {
              AddNodeSecurity(Row["NodeId"].ToString(), Util.ConvertToBoolean(Row["CanView"]));
            }

            string lastNodeId = "";
            bool lCanview = false;
            bool lCanviewSet = false;

            foreach (DataRow Row in ds.Tables["Faculties"].Rows)
            {
              if (lastNodeId != "" && lastNodeId != Row["NodeId"].ToString())
              {
                AddNodeSecurity(lastNodeId, lCanview);

                lCanview = false;
                lCanviewSet = false;
              }
              #region CanView processing
              if (!lCanviewSet)
              {
                if (Util.ConvertToBoolean(Row["CanView"]) == true)
                {
                  lCanview = true;
                  lCanviewSet = true;
                }
              }
              #endregion


              lastNodeId = Row["NodeId"].ToString();
            }
            if (lastNodeId != "")
              AddNodeSecurity(lastNodeId, lCanview);


            foreach (DataRow Row in ds.Tables["Users"].Rows)
              AddNodeSecurity(Row["NodeId"].ToString(), Util.ConvertToBoolean(Row["CanView"]));
            #endregion
          }
          else
            throw lDm.LastException;
          _NodesSecurityLoaded = true;
        }
        catch (Exception exc)
        {
          throw new LocalizedException(exc, "Error in _loadNodesSecurity", LocalizedException.SeverityTypes.Critical);
        }
        finally
        {
          ds.Dispose();
          lDm.Close();
        }
      }
    }
    private void AddNodeSecurity(string lastNodeId, bool lCanview)
    {
      UserNodeSecurity ObjectSecurity = new UserNodeSecurity();
      ObjectSecurity._NodeId = lastNodeId;
      ObjectSecurity._CanView = lCanview;
      if (_NodesSecurity.Contains(lastNodeId))
        _NodesSecurity.Remove(lastNodeId);

      _NodesSecurity.Add(ObjectSecurity);
    }

    #endregion
    #region MasterTables
    /// <summary>
    /// Only Group and Users tables are requested, with no faculty merge.
    /// </summary>
    private void _loadMasterTablesSecurity()
    {
      lock (_LoadMasterTablesSecurityLock)
      {
        DataManager lDm = null;
        DataSet ds = new DataSet();
        UserMasterTableSecurity aSecurity;
        BaseCollection Params = new BaseCollection();
        try
        {
          lDm = new DataManager(_ConfConnStr, _ConfDbtype);
          Params.Add("UserId", UserId.ToString());
          Params.Add("RoleId", RoleId.ToString());
          if (lDm.ExecuteStoredResult("pNet_LoadMasterTableSecurity", Params, ref ds, "Group,Users"))
          {
            #region basic security
            // Group rows are added without a Contains check, while user rows below remove any
            // entry with the same TableName first, so a user row overrides the group setting for
            // that table.
            foreach (DataRow Row in ds.Tables["Group"].Rows)
            {
              aSecurity = new UserMasterTableSecurity();
              aSecurity._TableName = Row["TableName"].ToString();
              aSecurity._CanView = Util.ConvertToBoolean(Row["CanView"].ToString());
              aSecurity._CanInsert = Util.ConvertToBoolean(Row["CanInsert"].ToString());
              aSecurity._CanUpdate = Util.ConvertToBoolean(Row["CanUpdate"].ToString());
              aSecurity._CanDelete = Util.ConvertToBoolean(Row["CanDelete"].ToString());
              aSecurity._CanPrint = Util.ConvertToBoolean(Row["CanPrint"].ToString());
              _MasterTablesSecurity.Add(aSecurity);
            }
            foreach (DataRow Row in ds.Tables["Users"].Rows)
            {
              aSecurity = new UserMasterTableSecurity();
              aSecurity._TableName = Row["TableName"].ToString();
              aSecurity._CanView = Util.ConvertToBoolean(Row["CanView"].ToString());
              aSecurity._CanInsert = Util.ConvertToBoolean(Row["CanInsert"].ToString());
              aSecurity._CanUpdate = Util.ConvertToBoolean(Row["CanUpdate"].ToString());
              aSecurity._CanDelete = Util.ConvertToBoolean(Row["CanDelete"].ToString());
              aSecurity._CanPrint = Util.ConvertToBoolean(Row["CanPrint"].ToString());
              if (_MasterTablesSecurity.Contains(Row["TableName"].ToString()))
                _MasterTablesSecurity.Remove(Row["TableName"].ToString());

              _MasterTablesSecurity.Add(aSecurity);
            }
            #endregion
          }
          else
            throw lDm.LastException;
          _MasterTableSecurityLoaded = true;
        }
        catch (Exception exc)
        {

          throw new LocalizedException(exc, "Error in _loadMasterTablesSecurity", LocalizedException.SeverityTypes.Critical);
        }
        finally
        {
          ds.Dispose();
          lDm.Close();
        }
      }
    }
    #endregion
    #region Modules
    /// <summary>
    /// Merges module view grants like object view, so a module ends with an unconditional grant or
    /// an OR of its conditional filters; user rows then override.
    /// </summary>
    private void _loadModulesSecurity()
    {
      lock (_LoadModulesSecurityLock)
      {
        DataManager lDm = null;
        DataSet ds = new DataSet();
        BaseCollection Params = new BaseCollection();
        try
        {
          lDm = new DataManager(_ConfConnStr, _ConfDbtype);
          Params.Add("UserId", UserId.ToString());
          Params.Add("RoleId", RoleId.ToString());
          if (lDm.ExecuteStoredResult("pNet_LoadModulesSecurity", Params, ref ds, "Group,Users,Faculties"))
          {
            #region basic security
            foreach (DataRow Row in ds.Tables["Group"].Rows)
            {
              AddModuleSecurity(Row["ModuleName"].ToString(), Util.ConvertToBoolean(Row["CanView"]), Row["ViewFilter"].ToString());
            }

            string lastModuleName = "";
            bool lCanview = false;
            string lCanviewFilter = "";
            bool lCanviewSet = false;


            foreach (DataRow Row in ds.Tables["Faculties"].Rows)
            {
              if (lastModuleName != "" && lastModuleName != Row["ModuleName"].ToString())
              {
                AddModuleSecurity(lastModuleName, lCanview, lCanviewFilter);

                lCanview = false;
                lCanviewFilter = "";
                lCanviewSet = false;
              }

              #region CanView processing
              if (!lCanviewSet)
              {
                if (Util.ConvertToBoolean(Row["CanView"]) == true && Util.IsBlank(Row["ViewFilter"].ToString()))
                {
                  lCanview = true;
                  lCanviewFilter = "";
                  lCanviewSet = true;
                }
                else if (Util.ConvertToBoolean(Row["CanView"]) == true)
                {
                  if (!Util.IsBlank(lCanviewFilter)) { lCanviewFilter += " OR "; }
                  lCanviewFilter += "(" + Row["ViewFilter"].ToString() + ")";
                  lCanview = true;
                }
              }

              #endregion

              lastModuleName = Row["ModuleName"].ToString();
            }
            if (lastModuleName != "")
              AddModuleSecurity(lastModuleName, lCanview, lCanviewFilter);


            foreach (DataRow Row in ds.Tables["Users"].Rows)
              AddModuleSecurity(Row["ModuleName"].ToString(), Util.ConvertToBoolean(Row["CanView"]), Row["ViewFilter"].ToString());

            #endregion
          }
          else
            throw lDm.LastException;
          _ModuleSecurityLoaded = true;
        }
        catch (Exception exc)
        {
          throw new LocalizedException(exc, "Error in _loadModulesSecurity", LocalizedException.SeverityTypes.Critical);
        }
        finally
        {
          ds.Dispose();
          lDm.Close();
        }
      }
    }
    private void AddModuleSecurity(string lastModulename, bool lCanview, string lCanviewFilter)
    {
      UserModuleSecurity ObjectSecurity = new UserModuleSecurity();

      ObjectSecurity._ModuleName = lastModulename;
      ObjectSecurity._CanView = lCanview;
      // As with processes, a non-blank filter is wrapped in one more pair of parentheses before
      // being stored.
      ObjectSecurity._viewFilter = !Util.IsBlank(lCanviewFilter) ? "(" + lCanviewFilter + ")" : "";
      if (_ModulesSecurity.Contains(lastModulename))
        _ModulesSecurity.Remove(lastModulename);

      _ModulesSecurity.Add(ObjectSecurity);
    }
    #endregion
    #region FilterProperties
    /// <summary>
    /// Faculty rows are grouped by the SearchId, ObjectName and PropertyName triple, and any
    /// CanView true in a group makes the entry visible. CanView goes through Convert.ToBoolean
    /// here, so it must be a bool, a number, or the text True or False; DBNull throws.
    /// </summary>
    private void _loadFilterPropertiesSecurity()
    {
      lock (_FilterPropertiesSecurityLock)
      {
        DataManager lDm = null;
        BaseCollection Params = new BaseCollection();
        DataSet ds = new DataSet();
        try
        {
          lDm = new DataManager(_ConfConnStr, _ConfDbtype);
          Params.Add("UserId", UserId.ToString());
          Params.Add("RoleId", RoleId.ToString());
          if (lDm.ExecuteStoredResult("pNet_LoadFilterPropertiesSecurity", Params, ref ds, "Group,Users,Faculties"))
          {
            #region basic security
            foreach (DataRow Row in ds.Tables["Group"].Rows)
            {
              AddFilterPropertySecurity(Row["SearchId"].ToString(), Row["ObjectName"].ToString(), Row["PropertyName"].ToString(), Convert.ToBoolean(Row["CanView"]));
            }

            string lastSearchId = "";
            string lastObjectName = "";
            string lastPropertyName = "";
            bool lCanView = false;
            bool lCanViewSet = false;

            foreach (DataRow Row in ds.Tables["Faculties"].Rows)
            {
              // A change in any of the three key parts ends the current group.
              if (lastSearchId != "" && lastSearchId != Row["SearchId"].ToString() || (lastObjectName != "" && lastObjectName != Row["ObjectName"].ToString() || (lastPropertyName != "" && lastPropertyName != Row["PropertyName"].ToString())))
              {
                AddFilterPropertySecurity(lastSearchId, lastObjectName, lastPropertyName, lCanView);

                lCanView = false;
                lCanViewSet = false;
              }

              #region CanView processing
              if (!lCanViewSet)
              {
                if (Convert.ToBoolean(Row["CanView"]) == true)
                {
                  lCanView = true;
                  lCanViewSet = true;
                }
              }
              #endregion

              lastSearchId = Row["SearchId"].ToString();
              lastObjectName = Row["ObjectName"].ToString();
              lastPropertyName = Row["Propertyname"].ToString();
            }
            // Emits the last group; an empty Faculties table leaves lastSearchId empty and adds
            // nothing.
            if (lastSearchId != "")
              AddFilterPropertySecurity(lastSearchId, lastObjectName, lastPropertyName, lCanView);


            foreach (DataRow Row in ds.Tables["Users"].Rows)
              AddFilterPropertySecurity(Row["SearchId"].ToString(), Row["ObjectName"].ToString(), Row["PropertyName"].ToString(), Convert.ToBoolean(Row["CanView"]));

            #endregion
          }
          else
            throw lDm.LastException;
          _FilterPropertiesSecurityLoaded = true;
        }
        catch (Exception exc)
        {
          throw new LocalizedException(exc, "Error in _loadFilterPropertiesSecurity", LocalizedException.SeverityTypes.Critical);
        }
        finally
        {
          ds.Dispose();
          lDm.Close();
        }
      }
    }
    private void AddFilterPropertySecurity(string lastSearchId, string lastObjectName, string lastPropertyName, bool lCanview)
    {
      global::Security.UserFilterPropertySecurity ObjectSecurity = new global::Security.UserFilterPropertySecurity();
      ObjectSecurity._SearchId = lastSearchId;
      ObjectSecurity._ObjectName = lastObjectName;
      ObjectSecurity._PropertyName = lastPropertyName;
      ObjectSecurity._CanView = lCanview;
      if (_FilterPropertiesSecurity.Contains(lastSearchId, lastObjectName, lastPropertyName))
        _FilterPropertiesSecurity.Remove(lastSearchId, lastObjectName, lastPropertyName);

      _FilterPropertiesSecurity.Add(ObjectSecurity);
    }
    #endregion
    #region Templates
    /// <summary>
    /// Same merge as pages, but the role-level table is named Role and entries go into the keyed
    /// BaseCollection through AddTemplateSecurity.
    /// </summary>
    private void _loadTemplatesSecurity()
    {
      lock (_LoadTemplatesSecurityLock)
      {
        DataManager lDm = null;
        DataSet ds = new DataSet();
        BaseCollection Params = new BaseCollection();
        try
        {
          lDm = new DataManager(_ConfConnStr, _ConfDbtype);
          Params.Add("UserId", UserId.ToString());
          Params.Add("RoleId", RoleId.ToString());
          if (lDm.ExecuteStoredResult("pNet_LoadTemplatesSecurity", Params, ref ds, "Role,Users,Faculties"))
          {
            #region Basic security
            foreach (DataRow Row in ds.Tables["Role"].Rows)
            {
              AddTemplateSecurity(Row["TemplateId"].ToString(), Util.ConvertToBoolean(Row["CanView"]));
            }

            string lastTemplateId = "";
            bool lCanView = false;
            bool lCanviewSet = false;


            foreach (DataRow Row in ds.Tables["Faculties"].Rows)
            {
              if (lastTemplateId != "" && lastTemplateId != Row["TemplateId"].ToString())
              {
                AddTemplateSecurity(lastTemplateId, lCanView);

                lCanView = false;
                lCanviewSet = false;
              }

              #region CanView processing
              if (!lCanviewSet)
              {
                if (Util.ConvertToBoolean(Row["CanView"]) == true)
                {
                  lCanView = true;
                  lCanviewSet = true;
                }
              }
              #endregion

              lastTemplateId = Row["TemplateId"].ToString();
            }
            if (lastTemplateId != "")
              AddTemplateSecurity(lastTemplateId, lCanView);


            foreach (DataRow Row in ds.Tables["Users"].Rows)
              AddTemplateSecurity(Row["TemplateId"].ToString(), Util.ConvertToBoolean(Row["CanView"]));

            #endregion
          }
          else
            throw lDm.LastException;
          _TemplateSecurityLoaded = true;
        }
        catch (Exception exc)
        {
          throw new LocalizedException(exc, "Error in _loadTemplatesSecurity", LocalizedException.SeverityTypes.Critical);
        }
        finally
        {
          ds.Dispose();
          lDm.Close();
        }
      }
    }
    private void AddTemplateSecurity(string lastTemplateId, bool lCanView)
    {
      UserTemplateSecurity ObjectSecurity = new UserTemplateSecurity();

      ObjectSecurity._TemplateId = lastTemplateId;
      ObjectSecurity._CanView = lCanView;

      // Removing an existing key before adding keeps one entry per template id, so later sources
      // replace earlier ones.
      if (_TemplatesSecurity.Keys.Contains(lastTemplateId.ToString()))
        _TemplatesSecurity.Remove(lastTemplateId);
      _TemplatesSecurity.Add(ObjectSecurity._TemplateId, ObjectSecurity);
    }

    #endregion
    #region Pages
    /// <summary>
    /// Same merge as templates, keyed by PageName: any granting faculty row makes the page visible,
    /// and user rows override.
    /// </summary>
    private void _loadPagesSecurity()
    {
      lock (_LoadPagesSecurityLock)
      {
        DataManager lDm = null;
        DataSet ds = new DataSet();
        BaseCollection Params = new BaseCollection();
        try
        {
          lDm = new DataManager(_ConfConnStr, _ConfDbtype);
          Params.Add("UserId", UserId.ToString());
          Params.Add("RoleId", RoleId.ToString());
          if (lDm.ExecuteStoredResult("pNet_LoadPagesSecurity", Params, ref ds, "Role,Users,Faculties"))
          {
            #region Basic security
            foreach (DataRow Row in ds.Tables["Role"].Rows)
            {
              AddPageSecurity(Row["PageName"].ToString(), Util.ConvertToBoolean(Row["CanView"]));
            }

            string lastPageName = "";
            bool lCanview = false;
            bool lCanviewSet = false;


            foreach (DataRow Row in ds.Tables["Faculties"].Rows)
            {
              if (lastPageName != "" && lastPageName != Row["PageName"].ToString())
              {
                AddPageSecurity(lastPageName, lCanview);

                lCanview = false;
                lCanviewSet = false;
              }
              #region CanView processing
              if (!lCanviewSet)
              {
                if (Util.ConvertToBoolean(Row["CanView"]) == true)
                {
                  lCanview = true;
                  lCanviewSet = true;
                }
              }
              #endregion


              lastPageName = Row["PageName"].ToString();
            }
            if (lastPageName != "")
              AddPageSecurity(lastPageName, lCanview);


            foreach (DataRow Row in ds.Tables["Users"].Rows)
              AddPageSecurity(Row["PageName"].ToString(), Util.ConvertToBoolean(Row["CanView"]));
            #endregion
          }
          else
            throw lDm.LastException;
          _PagesSecurityLoaded = true;
        }
        catch (Exception exc)
        {
          throw new LocalizedException(exc, "Error in _loadModulesSecurity", LocalizedException.SeverityTypes.Critical);
        }
        finally
        {
          ds.Dispose();
          lDm.Close();
        }
      }
    }
    private void AddPageSecurity(string lastPageName, bool lCanview)
    {
      UserPageSecurity ObjectSecurity = new UserPageSecurity();

      ObjectSecurity._PageName = lastPageName;
      ObjectSecurity._CanView = lCanview;
      if (_PagesSecurity.Contains(lastPageName))
        _PagesSecurity.Remove(lastPageName);

      _PagesSecurity.Add(ObjectSecurity);
    }
    #endregion
    #endregion LoadSecurity methods

    #region _MatchesCondition
    /// <summary>
    /// Decides a filter by counting rows. An empty condition matches at once with no query.
    /// ObjectWhere is decrypted when Encryption recognises it as encrypted. Any failure is rethrown
    /// with the SQL built so far in the message.
    /// </summary>
    private bool _MatchesCondition(string Condition, IObjectSettings ObjectSettings, string ObjectWhere, DataManager lDm, string dataSentence = null)
    {
      String Sql = "";
      String str = "";
      try
      {
        if (Condition == "") { return true; }

        Encryption Encrypter = new Encryption();
        if (Encrypter.IsEncrypted(ObjectWhere))
          str = Encrypter.DeCrypt(ObjectWhere);
        else
          str = ObjectWhere;

        // Without dataSentence the count runs over the object's table; with it, the condition is
        // added to that statement, which is wrapped as a derived table aliased Count.
        if (Util.IsBlank(dataSentence))
          Sql = _composeSQL(Condition, ObjectSettings, str);
        else
          Sql = "SELECT Count(*) as result FROM (" + SQLUtilities.AddWhere(dataSentence, Condition, true) + ") Count";

        if (_resultsExist(Sql, ObjectSettings, lDm))
          return true;

        return false;
      }
      catch (Exception exc)
      {
        throw new LocalizedException(exc, "Error in matchesCondition security function: {0} ", Sql);
      }
    }
    /// <summary>
    /// Starts from SELECT Count(*) as result FROM the object's table and adds ObjectWhere, then the
    /// condition, through SQLUtilities.AddWhere, so both restrict the count. Example: table Orders,
    /// ObjectWhere Id=5 and condition (Owner='42') count the row with id 5 only if its owner
    /// matches.
    /// </summary>
    private String _composeSQL(string Condition, IObjectSettings ObjectSettings, string ObjectWhere)
    {
      try
      {
        return SQLUtilities.AddWhere(SQLUtilities.AddWhere("SELECT Count(*) as result FROM " + ObjectSettings.TableName, ObjectWhere), Condition);
      }
      catch (Exception exc)
      {
        throw new LocalizedException(exc, "Error in _composeSQL", LocalizedException.SeverityTypes.Critical);
      }
    }

    /// <summary>
    /// True when the first row's result column is nonzero; a null table, no rows or a zero count
    /// give false. Without a supplied DataManager one is opened from the object's ConnStringId and
    /// closed in finally; a supplied one is left open for its caller.
    /// </summary>
    private bool _resultsExist(String aSql, IObjectSettings ObjectSettings, DataManager lDm)
    {
      DataTable dt = null;
      bool ClosedConn = false;
      try
      {
        if (lDm == null)
        {
          ClosedConn = true;
          lDm = new DataManager(ConnectionStrings[ObjectSettings.ConnStringId]);
        }
        dt = lDm.DataTable(aSql);
        if (dt == null || dt.Rows.Count == 0 || Convert.ToInt32(dt.Rows[0]["result"]) == 0)
          return false;

        return true;
      }
      catch (Exception exc)
      {
        throw new LocalizedException(exc, "Error_resultsExist", LocalizedException.SeverityTypes.Critical);
      }
      finally { if (dt != null) dt.Dispose(); if (ClosedConn == true) { lDm.Close(); } }
    }



    #endregion _MatchesCondition

    #region Protected Methods
    /// <summary>
    /// Repeatedly takes the first {{ and the first }} after it, looks the bare name up in
    /// DefaultVars and replaces every occurrence of that token. Example:
    /// (Owner='{{currentUserId}}') with currentUserId 42 gives (Owner='42'). A null value makes
    /// Replace remove the token. An exception returns the string with the substitutions made so
    /// far.
    /// </summary>
    public string ReplaceVars(String Str)
    {
      try
      {
        String TmpVar = "";
        while (Str.Contains("{{"))
        {
          TmpVar = Str.Substring(Str.IndexOf("{{"));
          TmpVar = TmpVar.Substring(0, TmpVar.IndexOf("}}") + 2);
          Str = Str.Replace(TmpVar, DefaultVars[TmpVar.Replace("}", "").Replace("{", "")]?.ToString());
        }

        return Str;
      }
      catch (Exception) { return Str; }
    }

    /// <summary>
    /// Seeds the context variables from the user fields, then adds the database-defined ones, which
    /// can use these seeds as tokens. currentUserLang is the culture's first two characters, e.g.
    /// en-gb gives en; a culture shorter than two characters throws and is wrapped as critical.
    /// </summary>
    private BaseCollection _getDefaults(UserConnectionCollection ConnectionStrings)
    {
      try
      {
        BaseCollection Vars = new BaseCollection();

        Vars = new BaseCollection();

        Vars.Add("currentReference", Reference);
        Vars.Add("currentSubreference", SubReference);
        Vars.Add("currentRole", RoleName);
        Vars.Add("currentRoleId", RoleId);
        Vars.Add("currentUserLogin", UserName);
        Vars.Add("currentUserId", UserId);
        Vars.Add("currentUserFullName", UserFullName);
        Vars.Add("currentUserCultureId", CultureId);
        Vars.Add("currentUserLang", CultureId.Substring(0, 2));
        Vars.Add("currentUserEmail", Email);

        _GetDBTokens(ref Vars, ConnectionStrings);

        return Vars;
      }
      catch (Exception exc) { throw new LocalizedException(exc, "Error in _getDefaults ", LocalizedException.SeverityTypes.Critical); }
    }

    /// <summary>
    /// Re-runs only the database-defined variables into the given collection: non-blank results
    /// overwrite existing values, blank results leave them alone.
    /// </summary>
    public void RefreshCustomContextVars(ref BaseCollection lRetVal, UserConnectionCollection ConnectionStrings)
    {
      _GetDBTokens(ref lRetVal, ConnectionStrings);
    }

    /// <summary>
    /// Reads the variable definitions from pNet_LoadContextVars, each with VarName, VarSQL and
    /// ConnStringId, and runs each query for a single value on the connection it names. Each result
    /// is added before the next query is prepared, so a later definition can use an earlier one's
    /// result as a token.
    /// </summary>
    private void _GetDBTokens(ref BaseCollection lRetVal, UserConnectionCollection ConnectionStrings)
    {
      DataManager Dm = new DataManager(_ConfConnStr, _ConfDbtype);
      BaseCollection Params = new BaseCollection();
      DataTable Table = new DataTable();
      try
      {
        if (Dm.ExecuteStoredResult("pNet_LoadContextVars", Params, ref Table))
        {
          foreach (DataRow dr in Table.Rows)
          {
            // Each variable gets its own DataManager, closed in the inner finally; errors outside
            // the query itself are rethrown as DataException and stop the remaining variables.
            DataManager lDm = null;
            try
            {
              string lSql = dr["VarSQL"].ToString();

              lDm = new DataManager(ConnectionStrings[dr["ConnStringId"].ToString()].ConnString, ConnectionStrings[dr["ConnStringId"].ToString()].DBType);

              List<DbParameter> lParams = new List<DbParameter>();
              // Every {{key}} found in the SQL becomes a string parameter named from the provider
              // prefix, ContextVar and the key's position, sized to the value's length, so values
              // are bound rather than pasted into the SQL.
              for (int i = 0; i <= lRetVal.Count - 1; i++)
              {
                string lKey = "{{" + lRetVal.Keys.ElementAt(i) + "}}";
                if (lSql.Contains(lKey))
                {
                  string lValue = lRetVal.Values.ElementAt(i).ToString();
                  DbParameter lParam = lDm._connector.GetDbParameter(lDm.ParameterNamePrefix + "ContextVar" + i, DbType.String, lValue.Length);
                  lParam.Value = lValue;
                  lParams.Add(lParam);
                  // The quoted form '{{key}}' is replaced first so the parameter is not left
                  // inside quotes; e.g. Id='{{currentUserId}}' with that key at position 5 becomes
                  // Id= followed by the prefix and ContextVar5.
                  lSql = lSql.Replace("'" + lKey + "'", lParam.ParameterName).Replace(lKey, lParam.ParameterName);
                }
              }

              object lvar;
              // A failing query does not stop the others: the error message, from LastException
              // when set or else from the exception, becomes the variable's value.
              try
              {
                lvar = lDm.GetValue(lSql, lParams);
              }
              catch (Exception exc)
              {
                if (!Util.IsBlank(lDm.LastException))
                  lvar = lDm.LastException.Message;
                else
                  lvar = exc.Message;
              }
              // A blank result adds the name with an empty value only if absent, keeping any
              // earlier value; a non-blank result adds or overwrites.
              if (Util.IsBlank(lvar))
              {
                if (!lRetVal.Keys.Contains(dr["VarName"].ToString()))
                  lRetVal.Add(dr["VarName"].ToString(), "");
              }
              else
              {
                if (!lRetVal.Keys.Contains(dr["VarName"].ToString()))
                  lRetVal.Add(dr["VarName"].ToString(), lvar);
                else
                  lRetVal[dr["VarName"].ToString()] = lvar;
              }
            }
            catch (Exception exc)
            { throw new DataException("Error Getting DB Context Variables", exc); }
            finally { lDm.Close(); }
          }
        }
      }
      catch (Exception exc)
      {
        throw new DataException("Error Getting DB Context Variables", exc);

      }
      finally { Dm.Close(); }

    }

    /// <summary>
    /// Loads the user's row through pNet_LoadUserInfo by login name. Zero rows throw a
    /// user-not-found error; with several rows the last row's values win, since each row overwrites
    /// the fields. Errors thrown inside are wrapped once more as critical.
    /// </summary>
    private void _GetUserInfo(String aUser)
    {
      OBRIVIA.Data.DataManager lDm = null;
      BaseCollection Params = new BaseCollection();
      DataTable Table = new DataTable();
      try
      {
        lDm = new OBRIVIA.Data.DataManager(_ConfConnStr, _ConfDbtype);
        // The UserName property is read rather than aUser; the constructor sets _UserName first,
        // so both hold the same login.
        Params.Add("UserName", UserName.ToString());
        if (lDm.ExecuteStoredResult("pNet_LoadUserInfo", Params, ref Table))
        {
          if (Table.Rows.Count == 0)
          {
            throw new LocalizedException("Error in _GetUserInfo: user {0} doesn't exist.", aUser);
          }
          foreach (DataRow Row in Table.Rows)
          {
            _UserId = Row["UserId"].ToString();
            _RoleName = Row["RoleName"].ToString();
            _RoleId = Row["RoleId"].ToString();
            _CultureId = Row["CultureId"].ToString();
            _Email = Row["Email"].ToString();
            _FullName = Row["FullName"].ToString();
            _IsAdministrator = Util.ConvertToBoolean(Row["IsAdmin"].ToString());
            // IsLocked, Mode, ExclusiveWebAPI, WebAPI_IsAuthorized and MailAccountId are optional
            // columns; when one is missing its field keeps its default, and IsLocked is set to
            // false explicitly.
            if (Table.Columns.Contains("IsLocked"))
            {
              // Convert.ToBoolean on a string accepts only True or False in any case, with
              // surrounding spaces allowed, so a value such as 1 here throws.
              _IsLocked = Convert.ToBoolean(Row["IsLocked"].ToString());
            }
            else
            {
              _IsLocked = false;
            }
            _IsDesigner = Util.ConvertToBoolean(Row["IsDesigner"].ToString());
            _Reference = Row["Reference"].ToString();
            _SubReference = Row["SubReference"].ToString();
            _ProfileName = Row["ProfileName"].ToString();
            if (Table.Columns.Contains("Mode"))
            {
              _Mode = Row["Mode"].ToString();
            }
            if (Table.Columns.Contains("ExclusiveWebAPI"))
            {
              _ExclusiveWebAPI = Util.ConvertToBoolean(Row["ExclusiveWebAPI"]);
            }
            if (Table.Columns.Contains("WebAPI_IsAuthorized"))
            {
              this.WebAPIAuthorized = Util.ConvertToBoolean(Row["WebAPI_IsAuthorized"]);
            }

            // An email account is created only when the column exists and holds a non-blank id;
            // otherwise EmailAccountSettings keeps its current value.
            if (Table.Columns.Contains("MailAccountId") && !Util.IsBlank(Row["MailAccountId"].ToString()))
              this.EmailAccountSettings = new EmailAccount(Row["MailAccountId"].ToString());

            
          }
        }
        else
          throw new LocalizedException("Error in _GetUserInfo ({0}): {1}", aUser, lDm.LastException.Message);
      }
      catch (Exception exc) { throw new LocalizedException(exc, "Error in _GetUserInfo", LocalizedException.SeverityTypes.Critical); }
      finally { lDm.Close(); }
    }


    #endregion Protected Methods
    #endregion
    #endregion

    /// <summary>
    /// Set from the user row's optional columns and kept through serialization; being public
    /// fields, they are not part of ToJson output.
    /// </summary>
    public bool WebAPIAuthorized;
    public OBRIVIA.Security.EmailAccount EmailAccountSettings;
  }
}
