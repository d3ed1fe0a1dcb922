/*
 * Drives first-time setup of a backend against SQL Server. It reports which pieces of
 * configuration already exist and points the app at a configuration or data database, creating or
 * deploying that database from dacpac packages when needed. It also stores the project name, the
 * admin password hash and the mail settings, and writes connection strings into the app's JSON
 * settings through Util.UpdateJson. One static TrackingService in _tracker is shared by every
 * step: ConfigureDatabaseConnection and the async ConfirmDatabaseConnection swap in a new
 * instance, and RunDeploy and RollbackDeploy write progress into whichever instance is current, so
 * callers polling TrackProgress see the latest run.
 */
using cyriMex.Identity;
using norbeDor;
using OBRIVIA.Models.Setup;
using OBRIVIA.Utilities.General;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Configuration;
using System.Data.SqlClient;
using Microsoft.SqlServer.Dac;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using OBRIVIA.Utilities.Updater.Models;
using OBRIVIA.Utilities.Updater.Utils;
using OBRIVIA.Utilities.Updater.Helpers;

namespace OBRIVIA.Setup
{
  public class Installer
  {
    /// <summary>
    /// Shared by all the static methods and replaced at the start of each database run, so a
    /// TrackingService reference taken earlier stops getting updates once a new run begins.
    /// </summary>
    private static TrackingService _tracker = new TrackingService();

    /// <summary>
    /// Callers poll this for Status and StatusText while a run is in progress; when the field is
    /// null they get a fresh instance that nothing else writes to.
    /// </summary>
    public static TrackingService TrackProgress()
    {
      if (_tracker is null)
        return new TrackingService();

      return _tracker;
    }

    /// <summary>
    /// FrontendEndpoint is written only when the settings file has none and a URL was passed.
    /// bool.Parse throws when MailSettings:Configured is missing or not "true"/"false", and
    /// CheckConnStrings throws when a non-empty connection string cannot connect, so this method
    /// can fail before the model is returned.
    /// </summary>
    public static ResponseAccesibility CheckFileConfiguration(string frontendUrl, IConfiguration configuration)
    {
      if (string.IsNullOrEmpty(Util.ReadJsonValue("FrontendEndpoint")) && !string.IsNullOrEmpty(frontendUrl))
        Util.UpdateJson("FrontendEndpoint", frontendUrl, default);

      var viewModel = new InstallViewModel()
      {
        HasBackendUrl = true,
        HasMailSettings = bool.Parse(Util.ReadJsonValue("MailSettings:Configured"))
      };

      CheckConnStrings(viewModel, configuration);
      CheckProjectSetup(viewModel, configuration);
      CheckFrontPath(ref viewModel, configuration);

      return new ResponseAccesibility() { DataProtection = Util.ReadJsonValue("DataProtection"), JwtSetting = Util.ReadJsonValue("JwtSettings"), Model = viewModel };
    }

    /// <summary>
    /// Connects to master on the requested server and checks whether the requested database exists.
    /// An existing conf database gets a confirm or update prompt in the response, and an existing
    /// data database is stored as is. Otherwise the SQL version is checked (conf only), the dacpacs
    /// are fetched, and the data database is created or the conf dacpac is deployed. Each return
    /// sets the tracker to Completed, any exception sets Failed, and the finally clause removes the
    /// package content folder in every case.
    /// </summary>
    public static async Task<ResponseConfigureConnection> ConfigureDatabaseConnection(RequestConfigureConnection requestConnection, string physicalPath, UpdateMetadata metadata)
    {
      _tracker = new TrackingService() { Status = TrackingStatus.InProgress };
      try
      {
        // "local" in any casing becomes "(local)"; master is the catalog because the target
        // database may not exist yet.
        var connString = new SqlConnectionStringBuilder()
        {
          DataSource = requestConnection.Server.ToLower() == "local" ? "(local)" : requestConnection.Server,
          InitialCatalog = "master",
          UserID = requestConnection.Username,
          Password = requestConnection.Password
        };

        var cnnString = connString.ConnectionString;
        ResponseConfigureConnection response = new ResponseConfigureConnection();

        using (SqlConnection cnn = new SqlConnection(cnnString))
        {
          cnn.Open();

          //prepare dbname
          var requestedDbName = requestConnection.Datamodel.Replace("'", "''");

          //database exists?
          using (SqlCommand cmd = new SqlCommand("SELECT name FROM sys.databases WHERE name = '" + requestedDbName + "'", cnn))
          {
            
            // With no matching row ExecuteScalar gives null, "?.ToString()" keeps it null and
            // dbExists is false. The name was escaped by doubling quotes, so a'b is queried as
            // 'a''b'.
            var dbExists = !Util.IsBlank(cmd.ExecuteScalar()?.ToString());

            if (!dbExists && !requestConnection.CreateIfNotExists)
              throw new Exception("Specified database does not exists on server");

            // An existing conf database must already hold a data model configuration; a null from
            // LoadDataModelConfig means it is some other database and the request fails.
            if (dbExists && requestConnection.IsConfConn)
            {
              response.HasProjectConfigured = true;
              // Points the builder at the existing database so the data model is read from it
              // rather than from master.
              connString.InitialCatalog = requestedDbName;

              var dm = LoadDataModelConfig(connString.ConnectionString, requestConnection);

              if (dm is null)
                throw new Exception($"Specified database already exists and its not a configuration database.");

              if (dm.UpdateAvailable)
              {
                response.ConfirmationMessage = $"The database {requestedDbName} already exists and its version is lower than that of the application.{System.Environment.NewLine}Do you want to update it?";
                response.Action = ConfigureDatabaseAction.update;
                _tracker.Status = TrackingStatus.Completed;
                return response;
              }

              response.ConfirmationMessage = $"The database {requestedDbName} already exists.{System.Environment.NewLine}Are you sure you want to use it?";
              response.Action = ConfigureDatabaseAction.confirm;
              _tracker.Status = TrackingStatus.Completed;
              return response;
            }
            else if (dbExists)
            {
              // An existing data database is used without any deploy: only its connection string
              // is saved, and the response keeps its defaults.
              ConfirmDatabaseConnection(requestConnection);
              _tracker.Status = TrackingStatus.Completed;
              return response;
            }
          }

          if (requestConnection.IsConfConn)
          {
            //sql instance version control
            using (SqlCommand cmd = new SqlCommand("SELECT SERVERPROPERTY('productversion')", cnn))
            {
              var currentVersion = cmd.ExecuteScalar() as string;

              // The first dotted segment is the major version, so "15.0.2000.5" gives 15 and
              // passes, while "12.0.6024.0" gives 12 and is rejected. If TryParse fails,
              // majorVersion stays 0 and is rejected too.
              if (Util.IsBlank(currentVersion) || currentVersion?.IndexOf(".") < 0)
                throw new Exception("Unable to identify SQL instance version");

              int.TryParse(currentVersion?.Split('.')[0], out var majorVersion);

              if (majorVersion < 13)
                throw new Exception("Invalid SQL Server instance. Must be SQL 2016 or greater");
            }
          }

          cnn.Close();
        }

        //Get required dacpac files from bin folder from latest ObriviaPlatformBackend package
        var di = await UpdateHelper.DeployInfo(physicalPath, metadata);

        // Data connections end here: CreateDatabase deploys or creates the database, then the
        // connection string is saved.
        if (!requestConnection.IsConfConn)
        {
          CreateDatabase(requestConnection, di.DacpacDirectory);
          ConfirmDatabaseConnection(requestConnection);
          _tracker.Status = TrackingStatus.Completed;
          return response;
        }

        // Only conf connections reach this point, and the existing-database branch has already
        // returned, so the builder still targets master for the deploy.
        connString.Encrypt = false;

        // When no dacpac matches this is "", Path.Combine returns the directory itself, and
        // RunDeploy fails its File.Exists check with "Can't find".
        var dacpacName = GetConfDacpacName(di.DacpacDirectory);

        RunDeploy(di.DacpacDirectory, dacpacName, requestConnection.Datamodel, connString.ConnectionString, true);

        // Saves the conf connection string and reads ProjectName from the freshly deployed
        // Settings table; HasProjectConfigured false tells the caller that project setup is still
        // pending.
        response.ProjectName = ConfirmDatabaseConnection(requestConnection);
        response.HasProjectConfigured = false;

        _tracker.Status = TrackingStatus.Completed;
        return response;
      }
      catch (Exception)
      {
        _tracker.Status = TrackingStatus.Failed;
        throw;
      }
      finally
      {
        //Cleanup source folder
        var contentPath = PathUtils.BuildContentPath(metadata.PackageId, AvailableNuGetPackages.DATABASE);

        // Runs on success, failure and early return alike. The existence check covers paths where
        // DeployInfo never ran.
        if (Directory.Exists(contentPath))
          Directory.Delete(contentPath, true);
      }
    }

    /// <summary>
    /// Saves ConnectionStrings:&lt;CnnStringName&gt; with Encrypt off and returns the Settings
    /// ProjectName, or "" when it cannot be read.
    /// </summary>
    public static string ConfirmDatabaseConnection(RequestConfigureConnection requestConnection)
    {
      var connString = new SqlConnectionStringBuilder()
      {
        DataSource = requestConnection.Server.ToLower() == "local" ? "(local)" : requestConnection.Server,
        InitialCatalog = requestConnection.Datamodel,
        UserID = requestConnection.Username,
        Password = requestConnection.Password,
        Encrypt = false
      };

      Util.UpdateJson("ConnectionStrings:" + requestConnection.CnnStringName, connString.ConnectionString, default);

      return GetProjectName(connString.ConnectionString);
    }

    /// <summary>
    /// Runs Updater against the target database under a fresh tracker and saves the connection
    /// string only after UpdateDatabase finishes, so an exception from the update leaves the stored
    /// connection string unchanged.
    /// </summary>
    public static async Task<string> ConfirmDatabaseConnection(RequestConfigureConnection requestConnection, string physicalPath, UpdateMetadata metadata)
    {
      var connString = new SqlConnectionStringBuilder()
      {
        DataSource = requestConnection.Server.ToLower() == "local" ? "(local)" : requestConnection.Server,
        InitialCatalog = requestConnection.Datamodel,
        UserID = requestConnection.Username,
        Password = requestConnection.Password,
        Encrypt = false
      };

      // New tracker so TrackProgress reports this update rather than a previous run.
      _tracker = new TrackingService();

      var projectName = GetProjectName(connString.ConnectionString);

      var updater = new Updater(physicalPath, projectName, connString.ConnectionString, metadata, _tracker);

      await updater.UpdateDatabase();

      Util.UpdateJson("ConnectionStrings:" + requestConnection.CnnStringName, connString.ConnectionString, default);

      return projectName;
    }

    /// <summary>
    /// Writes the project name to the conf database, if its Settings table exists, and to the JSON
    /// settings. It then hashes AdminPassword with ASP.NET Identity's PasswordHasher and stores the
    /// hash on the 'admin' user. It returns true on success and otherwise throws.
    /// </summary>
    public static bool ConfigureProject(RequestConfigureProject request, IConfiguration configuration)
    {
      try
      {
        var connString = new SqlConnectionStringBuilder(configuration.GetConnectionString("ConfConnectionString"));

        using (SqlConnection cnn = new SqlConnection(connString.ConnectionString))
        {
          cnn.Open();

          // The IF EXISTS guard makes this a no-op when Settings is missing; a null ProjectName is
          // stored as an empty string.
          SqlCommand cmd = new SqlCommand("IF EXISTS(SELECT * FROM SYS.TABLES WHERE NAME ='Settings') UPDATE Settings SET SettingValue=@projectName WHERE SettingName = 'ProjectName'", cnn);
          cmd.Parameters.AddWithValue("@projectName", request.ProjectName ?? string.Empty);
          cmd.ExecuteNonQuery();
          cmd.Dispose();

          cnn.Close();
        }

        Util.UpdateJson("ProjectName", request.ProjectName, default);

        PasswordHasher<ApplicationUser> hasher = new PasswordHasher<ApplicationUser>();
        var user = new ApplicationUser();
        var hashedPassword = hasher.HashPassword(user, request.AdminPassword);
        // Round-trips the fresh hash through verification before it is written, so a hash that
        // does not verify never reaches the database.
        var verificationResult = hasher.VerifyHashedPassword(user, hashedPassword, request.AdminPassword);

        if (verificationResult != PasswordVerificationResult.Success)
          throw new Exception("Error hashing password");

        using (SqlConnection cnn = new SqlConnection(connString.ConnectionString))
        {
          cnn.Open();

          // Updates only the row whose name is 'admin'; when no row matches, no error is raised.
          SqlCommand cmd = new SqlCommand("UPDATE AspNetUsers SET PasswordHash=@passwordHash WHERE [name]='admin'", cnn);
          cmd.Parameters.AddWithValue("@passwordHash", hashedPassword);
          cmd.ExecuteNonQuery();
          cmd.Dispose();

          cnn.Close();
        }

        return true;
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Every public property of RequestMailSettings is written under
    /// MailSettings:&lt;PropertyName&gt; by reflection, so adding a property adds a settings key.
    /// The From value becomes the Email of the admin and guest users.
    /// </summary>
    public static void ConfigureMailSettings(RequestMailSettings mailSettings, IConfiguration configuration)
    {
      if (mailSettings is not null)
      {
        var fields = typeof(RequestMailSettings).GetProperties();

        foreach (var field in fields)
          Util.UpdateJson("MailSettings:" + field.Name, field.GetValue(mailSettings), default);

        var connString = new SqlConnectionStringBuilder(configuration.GetConnectionString("ConfConnectionString"));

        using (SqlConnection cnn = new SqlConnection(connString.ConnectionString))
        {
          cnn.Open();

          SqlCommand cmd = new SqlCommand("UPDATE AspNetUsers SET Email=@email WHERE [name] in ('admin','guest')", cnn);
          cmd.Parameters.AddWithValue("@email", mailSettings.From?.ToString() ?? string.Empty);
          cmd.ExecuteNonQuery();
          cmd.Dispose();

          cnn.Close();
        }
      }

      // Runs even when mailSettings is null, so skipping mail setup still marks it configured and
      // CheckFileConfiguration then parses true.
      Util.UpdateJson("MailSettings:Configured", true, default);
    }

    /// <summary>
    /// Reads the conf connection string from the service provider's IConfiguration. If the conf
    /// database has a data model flagged UpdateDataModel, that model's named dacpac is deployed
    /// through its master connection. Otherwise a "&lt;ProjectName&gt;_data" dacpac is deployed, or
    /// an empty database is created. In both paths nothing happens when a database with that name
    /// already exists.
    /// </summary>
    private static void CreateDatabase(RequestConfigureConnection requestConnection, string dacpacDirectory)
    {
      var confConnString = ((IConfiguration)ServiceProvider.GetService(typeof(IConfiguration))).GetConnectionString("ConfConnectionString");

      try
      {
        var dm = LoadDataModelConfig(confConnString, requestConnection);

        if (dm is not null && dm.UpdateDataModel)
        {
          using (Microsoft.Data.SqlClient.SqlConnection cnn = new Microsoft.Data.SqlClient.SqlConnection(dm.MasterConnectionString.ConnectionString))
          {
            Server srv = new Server(new ServerConnection(cnn));
            srv.Databases.Refresh();

            if (!srv.Databases.Contains(requestConnection.Datamodel))
              RunDeploy(dacpacDirectory, dm.DacPacName + ".dacpac", requestConnection.Datamodel, dm.MasterConnectionString.ConnectionString, false);
          }
        }
        else
        {
          string data_dacpac = null;
          foreach (string file in Directory.EnumerateFiles(dacpacDirectory, "*.dacpac"))
          {
            FileInfo fInfo = new FileInfo(file);

            // Only the file name is lower-cased before the Contains check. If several files match,
            // the last one enumerated wins.
            if (fInfo.Name.ToLower().Contains(Util.ProjectName + "_data"))
              data_dacpac = fInfo.Name;
          }

          var connStringBld = new SqlConnectionStringBuilder()
          {
            DataSource = requestConnection.Server,
            InitialCatalog = "master",
            UserID = requestConnection.Username,
            Password = requestConnection.Password,
            Encrypt = false
          };

          using (Microsoft.Data.SqlClient.SqlConnection cnn = new Microsoft.Data.SqlClient.SqlConnection(connStringBld.ConnectionString))
          {
            Server srv = new Server(new ServerConnection(cnn));
            srv.Databases.Refresh();

            if (!srv.Databases.Contains(requestConnection.Datamodel))
            {
              if (!string.IsNullOrEmpty(data_dacpac))
                RunDeploy(dacpacDirectory, data_dacpac, requestConnection.Datamodel, connStringBld.ConnectionString, false);
              else
                //create empty database when none data dacpac is provided
                new Database(srv, requestConnection.Datamodel).Create();

              // Refreshes the SMO collection so it lists the database just created.
              srv.Databases.Refresh();
            }
          }
        }
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Loads the dacpac into memory and reads the instance's default data path through SMO. It then
    /// deploys with a contributor told to place the mdf and ldf files there. During the deploy, the
    /// DacServices Message and ProgressChanged events feed _tracker. On failure it unwraps one
    /// AggregateException level, attempts a rollback and rethrows.
    /// </summary>
    private static void RunDeploy(string dacpacDirectory, string dacpacName, string dbName, string connectionString, bool isConfConn)
    {
      DacServices srv = null;

      _tracker.StatusTitle = "Creating " + dbName + " Database";
      _tracker.StatusText = "Deploy at 0%...";

      // Starts empty so RollbackDeploy can run even when the failure comes before the paths are
      // built; File.Exists("") is false.
      string mdfFilePath = string.Empty, ldfFilePath = string.Empty;
      try
      {
        IApplicationInfoProvider appInfo = (IApplicationInfoProvider)ServiceProvider.GetService(typeof(IApplicationInfoProvider));

        //load dacpac package
        if (!Directory.Exists(dacpacDirectory))
          throw new Exception("Dacpac's directory " + dacpacDirectory + " does not exist.");
        var projectPath = Path.Combine(dacpacDirectory, dacpacName);
        if (!File.Exists(projectPath))
          throw new Exception("Can't find " + dbName + " dacpac in " + projectPath);

        //get instance default path for mdf and ldf creation
        string instanceDefaultPath = null;
        using (Microsoft.Data.SqlClient.SqlConnection sqlConnection = new Microsoft.Data.SqlClient.SqlConnection(connectionString))
        {
          Server server = new Server(new ServerConnection(sqlConnection));

          instanceDefaultPath = server.DefaultFile;
        }

        var package = DacPackage.Load(projectPath, DacSchemaModelStorageType.Memory);
        srv = new DacServices(connectionString);

        var normalizedProjectName = Util.NormalizeString(Util.ReadJsonValue("ProjectName"));
        // With a default path of D:\Data\ and a normalized name of demo, this gives
        // D:\Data\demo_<yyyyMMddHHmmss>.mdf; the ldf name differs only in its extension.
        mdfFilePath = $@"{instanceDefaultPath}{normalizedProjectName}_{DateTime.Now.ToString("yyyyMMddHHmmss")}.mdf";
        ldfFilePath = $@"{instanceDefaultPath}{normalizedProjectName}_{DateTime.Now.ToString("yyyyMMddHHmmss")}.ldf";

        var deployOptions = new DacDeployOptions()
        {
          CreateNewDatabase = true,
          AdditionalDeploymentContributors = "ObriviaDeploymentContributor.DbCreateDatabaseModifier",
          AdditionalDeploymentContributorArguments = $"DbCreateDatabaseModifier.MdfFilePath={mdfFilePath};DbCreateDatabaseModifier.LdfFilePath={ldfFilePath}",
          BlockOnPossibleDataLoss = true,
          GenerateSmartDefaults = true,
          IncludeCompositeObjects = true
        };

        // Only the conf deploy passes the OriginDatabaseName and CurrentDacVersion SQLCMD
        // variables; appInfo is read only on this path.
        if (isConfConn)
        {
          deployOptions.SqlCommandVariableValues.Add("OriginDatabaseName", dbName);
          deployOptions.SqlCommandVariableValues.Add("CurrentDacVersion", appInfo.CurrentProductVersion);
        }

        srv.Message += _tracker.OnMessage;
        srv.ProgressChanged += _tracker.OnProcessChanged;

        // upgradeExisting is true, so a database that already exists is updated rather than making
        // the deploy fail.
        srv.Deploy(package, dbName, true, deployOptions);
      }
      catch (Exception ex)
      {
        // Unwraps a single level only, so nested aggregates still surface wrapped.
        if (ex is AggregateException && ex.InnerException != null)
          ex = ex.InnerException;

        //rollback attempt
        RollbackDeploy(dbName, connectionString, mdfFilePath, ldfFilePath);

        throw ex;
      }
      finally
      {
        // srv is null when the failure came before DacServices was constructed, so there are no
        // handlers to detach.
        if (srv is not null)
        {
          srv.ProgressChanged -= _tracker.OnProcessChanged;
          srv.Message -= _tracker.OnMessage;
        }
      }
    }

    /// <summary>
    /// Drops the database if SMO lists it, then deletes the mdf and ldf files if they exist,
    /// updating StatusText at each step. Any error is written to the console and swallowed, so
    /// RunDeploy rethrows the original deploy exception.
    /// </summary>
    private static void RollbackDeploy(string dbName, string connectionString, string mdfFilePath, string ldfFilePath)
    {
      try
      {
        using (Microsoft.Data.SqlClient.SqlConnection sqlConnection = new Microsoft.Data.SqlClient.SqlConnection(connectionString))
        {
          Server server = new Server(new ServerConnection(sqlConnection));

          if (server.Databases.Contains(dbName))
          {
            _tracker.StatusText = "Deleting database " + dbName + "...";
            server.Databases[dbName].Drop();
          }
        }

        if (File.Exists(mdfFilePath))
        {
          _tracker.StatusText = "Deleting mdf file " + mdfFilePath + "...";
          File.Delete(mdfFilePath);
        }
        if (File.Exists(ldfFilePath))
        {
          _tracker.StatusText = "Deleting ldf file " + ldfFilePath + "...";
          File.Delete(ldfFilePath);
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine("Error during cleaning: " + ex.Message);
      }
    }

    /// <summary>
    /// Each child of ConnectionStrings with a non-empty value must connect, or the method throws
    /// and names the key. Only ConfConnectionString and DataConnectionString set model flags, but
    /// other keys are still tested. hasConfConnString is reassigned on each loop, so each flag
    /// reflects only its own entry.
    /// </summary>
    private static void CheckConnStrings(InstallViewModel viewModel, IConfiguration configuration)
    {
      var hasConfConnString = false;

      foreach (IConfigurationSection cnnString in configuration.GetSection("ConnectionStrings").GetChildren())
      {
        var nameStr = cnnString.Key;
        var valueStr = cnnString.Value;

        hasConfConnString = !string.IsNullOrEmpty(valueStr);
        var isDatabseAvailable = Util.TestDatabaseConnection(valueStr);

        if (hasConfConnString && !isDatabseAvailable)
          throw new Exception("The Database " + cnnString.Key + " is not accesible.");

        if (nameStr == "ConfConnectionString")
        {
          viewModel.HasConfConnectionString = hasConfConnString;
        }
        else if (nameStr == "DataConnectionString")
        {
          viewModel.HasDataConnectionString = hasConfConnString;
        }
      }
    }

    /// <summary>
    /// Without a conf connection string the name comes from the JSON settings; with one it comes
    /// from the Settings table, or is "" when that cannot be read.
    /// </summary>
    private static void CheckProjectSetup(InstallViewModel viewModel, IConfiguration configuration)
    {
      var confConnectionString = configuration.GetConnectionString("ConfConnectionString");

      if (string.IsNullOrEmpty(confConnectionString))
      {
        viewModel.HasProjectConfigured = false;
        viewModel.ProjectName = Util.ReadJsonValue("ProjectName");
      }
      else
      {
        viewModel.HasProjectConfigured = true;
        viewModel.ProjectName = GetProjectName(confConnectionString);
      }
    }

    /// <summary>
    /// NoFrontPathReason stays unset when ICurrent maps "~" to any non-empty value other than "~".
    /// Otherwise the reason is set when there is no conf connection string, or when ImagePath or
    /// DocumentPath is null or empty. For example, an empty ImagePath with DocumentPath filled
    /// gives a count of 1, and the reason is set.
    /// </summary>
    private static void CheckFrontPath(ref InstallViewModel viewModel, IConfiguration configuration)
    {
      ICurrent current = (ICurrent)ServiceProvider.GetService(typeof(ICurrent));

      var confConnectionString = configuration.GetConnectionString("ConfConnectionString");

      var noFrontpathReason = "The backend cannot access the directory where the frontend is hosted.";

      var frontPath = current?.MapFrontPath("~");

      if (!string.IsNullOrEmpty(frontPath) && frontPath != "~")
        return;
      else if (string.IsNullOrEmpty(confConnectionString))
        viewModel.NoFrontPathReason = noFrontpathReason;
      else
      {
        using (SqlConnection cnn = new SqlConnection(confConnectionString))
        {
          cnn.Open();

          using (SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM settings WHERE SettingName IN ('ImagePath','DocumentPath') AND (SettingValue IS NULL OR SettingValue = '')", cnn))
          {
            // COUNT(*) comes back as int, so the cast holds.
            var result = (int)cmd.ExecuteScalar();

            if (result > 0)
              viewModel.NoFrontPathReason = noFrontpathReason;
          }
        }
      }
    }

    /// <summary>
    /// Any failure, whether connection, missing table or missing row, yields "".
    /// </summary>
    private static string GetProjectName(string confConnectionString)
    {
      var projectName = "";

      try
      {
        using (SqlConnection confCnn = new SqlConnection(confConnectionString))
        {
          confCnn.Open();

          using (SqlCommand cmd = new SqlCommand("SELECT SettingValue FROM Settings WHERE SettingName ='ProjectName'", confCnn))
          {
            var result = cmd.ExecuteScalar()?.ToString();
            if (!string.IsNullOrEmpty(result))
              projectName = result;
          }

          confCnn.Close();
        }
      }
      catch (Exception)
      {

      }

      return projectName;
    }

    /// <summary>
    /// Takes the first data model that Util.LoadDataModels returns for CnnStringName and replaces
    /// its ConnectionString with one built for the requested server and database. It returns null
    /// when there is none.
    /// </summary>
    private static DatabaseModel LoadDataModelConfig(string confConnectionString, RequestConfigureConnection requestConnection)
    {
      var dbConnString = new SqlConnectionStringBuilder()
      {
        DataSource = requestConnection.Server,
        InitialCatalog = requestConnection.Datamodel,
        UserID = requestConnection.Username,
        Password = requestConnection.Password,
        Encrypt = false
      };

      var dm = Util.LoadDataModels(confConnectionString, requestConnection.CnnStringName, false).FirstOrDefault();

      if (dm is not null)
        dm.ConnectionString = dbConnString.ConnectionString;

      return dm;
    }

    /// <summary>
    /// Picks the first top-level dacpac whose name contains neither "_data" nor "master", ignoring
    /// case. From app.dacpac, app_data.dacpac and master.dacpac it gives app.dacpac, and "" when
    /// none qualifies. With two candidates the pick follows the file system's enumeration order.
    /// </summary>
    private static string GetConfDacpacName(string dacpacDirectory)
    {
      try
      {
        return Directory.EnumerateFiles(dacpacDirectory, "*.dacpac", SearchOption.TopDirectoryOnly)
          .Where(f =>
          {
            var filename = Path.GetFileName(f);
            return !filename.Contains("_data", StringComparison.OrdinalIgnoreCase)
              && !filename.Contains("master", StringComparison.OrdinalIgnoreCase);
          })
          .Select(Path.GetFileName)
          .FirstOrDefault() ?? "";
      }
      catch (Exception e)
      {
        throw new Exception("Error obtaining database conf dacpac directory", e);
      }
    }
  }

  /// <summary>
  /// Holds progress state that callers poll. OnMessage and OnProcessChanged match DacServices
  /// events, while OnPercentComplete and OnComplete match SMO events and prefix the text with the
  /// current Step.
  /// </summary>
  public class TrackingService
  {
    public TrackingStatus Status { get; set; }
    public DatabaseStep Step { get; set; }
    public string StatusTitle { get; set; }
    public string StatusText { get; set; }

    public void OnPercentComplete(object sender, PercentCompleteEventArgs e)
    {
      StatusText = $"{Step.ToString()} at {e.Percent}%...";
      Console.WriteLine(StatusText);
    }
    public void OnComplete(object sender, ServerMessageEventArgs e)
    {
      StatusText = Step.ToString() + " completed.";
      Console.WriteLine(StatusText);
    }

    public void OnMessage(object sender, DacMessageEventArgs e)
    {
      // Only plain messages update the text; warnings and errors are ignored.
      if (e.Message.MessageType == DacMessageType.Message)
        StatusText = e.Message.Message;
    }

    public void OnProcessChanged(object sender, DacProgressEventArgs e)
    {
      StatusText = e.Message;
    }
  }
  /// <summary>
  /// Srv builds a new connection and Server from Model.MasterConnectionString on every read and
  /// overwrites _srv; Bk and Model must be set when the object is created.
  /// </summary>
  public class RollbackData
  {
    private Server _srv;

    public string BackupFileName { get; set; }
    public Server Srv
    {
      get
      {
        var cnn = new Microsoft.Data.SqlClient.SqlConnection(Model.MasterConnectionString.ConnectionString);
        var svrConn = new ServerConnection(cnn);
        _srv = new Server(svrConn);
        return _srv;
      }
    }
    public required BackupDeviceItem Bk { get; set; }
    public required DatabaseModel Model { get; set; }
  }
}
