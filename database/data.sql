-- Configuration database of OBRIVIA on MariaDB: the rows the code itself names.
-- No sample business data: the user the tests sign in as, the settings read by name, the system
-- objects loaded by name, and the fixtures the first commit's tests (013_dalneTro) name.
SET NAMES utf8mb4;

-- Settings read by name (Config.AppSettings[...]) without a Contains guard.
INSERT INTO `Settings` (`SettingName`, `SettingValue`) VALUES
  ('AAD_ADFS_Uri', ''),
  ('AAD_ClientId', ''),
  ('AAD_Login_QueryStrings', ''),
  ('AAD_Login_Uri', ''),
  ('AAD_Login_Url', ''),
  ('AAD_Logout_Url', ''),
  ('AAD_OIDC_Url', ''),
  ('AAD_ReplyPath', ''),
  ('AAD_TenantName', ''),
  ('AAD_Type', ''),
  ('aadAuthorizeEndPoint', ''),
  ('aadAutoLogin', 'false'),
  ('aadButtonLogo', ''),
  ('aadButtonText', ''),
  ('aadClientId', ''),
  ('aadLoginEnabled', 'false'),
  ('aadRedirecturl', ''),
  ('aadTenant', ''),
  ('apiSignPass', ''),
  ('AutoCreateIdentityTables', 'false'),
  ('AutoUpdateBeta', 'false'),
  ('AutoUpdateCheckInterval', '0'),
  ('AutoUpdateEnable', 'false'),
  ('AutoUpdateLastCheckTimeStamp', '0'),
  ('AutoUpdatePackageId', ''),
  ('AutoUpdateURL', ''),
  ('Azure_ContainerName', ''),
  ('Azure_FormRecognizer_EndPoint', ''),
  ('Azure_FormRecognizer_SubscriptionKey', ''),
  ('Azure_StorageKey', ''),
  ('Azure_StorageName', ''),
  ('BundleOptimization', 'false'),
  ('CG_APISERVICE_GOOGLECTX', ''),
  ('CG_APISERVICE_GOOGLEKEY', ''),
  ('ClaveLogOutURL', ''),
  ('ClienteURL', ''),
  ('DefaultCulture', 'en-gb'),
  ('DisableCache', 'false'),
  ('GoogleClient', ''),
  ('GoogleSecret', ''),
  ('GoolgeAPIKey', ''),
  ('ImpersonateDomain', ''),
  ('ImpersonateEnabled', 'false'),
  ('ImpersonatePassword', ''),
  ('ImpersonateUsername', ''),
  ('Jalsalia.sms.cifrado', ''),
  ('JALSALIA_EXPENSE_KEY', ''),
  ('LDAPAutoLogin', 'false'),
  ('LDAPDefaultCulture', ''),
  ('LDAPDefaultProfile', ''),
  ('LDAPDefaultRole', ''),
  ('MFA_cookie_duration', '0'),
  ('MFA_Type', ''),
  ('OverrideUpdateVersion', ''),
  ('Passbook_AppleWWDRCACertificatePath', ''),
  ('Passbook_CertificatePassword', ''),
  ('Passbook_CertificatePath', ''),
  ('Passbook_PassTypeIdentifier', ''),
  ('Passbook_TeamIdentifier', ''),
  ('Payments_Redsys_Currency', ''),
  ('Payments_Redsys_MerchantCode', ''),
  ('Payments_Redsys_MerchantKey', ''),
  ('Payments_Redsys_SignatureVersion', ''),
  ('Payments_Redsys_Terminal', ''),
  ('Payments_Redsys_Transaction', ''),
  ('Payments_Redsys_URL', ''),
  ('ProjectName', 'OBRIVIA'),
  ('PushAPIKey', ''),
  ('SendinBlueApiKey', ''),
  ('SendinBlueIntegration', 'false'),
  ('SmptDeliveryFormat', ''),
  ('Translate', 'false'),
  ('UserRegistrationDefaultCultureId', 'en-gb'),
  ('UserRegistrationDefaultProfile', ''),
  ('UserRegistrationDefaultRole', ''),
  ('WebAPI_Enabled', 'false');

-- The connection strings of conf/appsettings.json that the code names.
INSERT INTO `DbConnectionStrings` (`ConnStringId`, `Descrip`) VALUES
  ('ConfConnectionString', 'Configuration database'),
  ('DataConnectionString', 'Data database');

-- The user the tests sign in as: "admin", user id "1" and role "admins" (013 TestConfToken, BasicTests.TestObjectSecurity);
-- and "guest", with no role and no password, whose token the webhooks (009 WebHooks) run their processes with.
INSERT INTO `AspNetRoles` (`Id`, `Name`, `NormalizedName`, `IsAdmin`) VALUES
  ('admins', 'admins', 'ADMINS', 1);

INSERT INTO `AspNetUsers` (`Id`, `UserName`, `NormalizedUserName`, `Email`, `NormalizedEmail`, `EmailConfirmed`, `RoleId`, `CultureId`, `Name`, `IsDesigner`, `ProfileName`, `SecurityStamp`, `LockoutEnabled`) VALUES
  ('1', 'admin', 'ADMIN', 'admin@localhost', 'ADMIN@LOCALHOST', 1, 'admins', 'en-gb', 'admin', 1, 'admin', '00000000-0000-0000-0000-000000000001', 0),
  ('2', 'guest', 'GUEST', NULL, NULL, 0, NULL, 'en-gb', 'guest', 0, NULL, '00000000-0000-0000-0000-000000000002', 0);

-- The base skin "obrivia" (015 Skins: every other skin starts from its files and variables).
INSERT INTO `Skins` (`SkinId`, `Descrip`) VALUES
  ('obrivia', 'OBRIVIA');

-- The admin profile: the interface webdefault (the one 024 Chatter reads by name) for web and mobile
-- (InterfaceTypeId -1 = All), with the base skin and no navigation tree.
INSERT INTO `Interfaces` (`InterfaceName`, `Skin`, `DefaultPageSize`, `DefaultDropDownRows`) VALUES
  ('webdefault', 'obrivia', 20, 20);

INSERT INTO `Profiles_Interfaces` (`ProfileName`, `InterfaceTypeId`, `InterfaceName`) VALUES
  ('admin', -1, 'webdefault');

-- The culture the code falls back to.
INSERT INTO `Cultures` (`CultureId`, `Descrip`, `Active`) VALUES
  ('en-gb', 'English', 1);

-- The generic list and edit pages: FindPage (015 EnvironmentSettings) falls back to a generic page of the type
-- for an object without pages of its own; Page.GetPageByObject gives it the object's description.
INSERT INTO `Pages` (`PageName`, `TypeId`, `ObjectName`, `Descrip`, `Generic`) VALUES
  ('GenericList', 'list', NULL, '{{ObjectDescrip}}', 1),
  ('GenericEdit', 'edit', NULL, '{{ObjectDescrip}}', 1);

-- System objects the code loads by name (new EntityObject / EntityCollection("sys..."), ObjectsConfiguration["..."]),
-- each on the table it edits, in the configuration database (ConfigDB). A collection only where the code names one.
INSERT INTO `Objects` (`ObjectName`, `Iscollection`, `ObjectChildName`, `TableName`, `ConfigDB`, `Descrip`, `DefaultPageSize`, `InsertType`, `UpdateType`, `DeleteType`, `CanDelete`) VALUES
  ('sysObject', 0, NULL, 'Objects', 1, 'Object', 20, 'standard', 'standard', 'standard', 1),
  ('sysObjectProperty', 0, NULL, 'Objects_Properties', 1, 'Object property', 20, 'standard', 'standard', 'standard', 1),
  ('sysObjectView', 0, NULL, 'Objects_Views', 1, 'Object view', 20, 'standard', 'standard', 'standard', 1),
  ('sysObjectViewParam', 0, NULL, 'Objects_Views_Params', 1, 'Object view parameter', 20, 'standard', 'standard', 'standard', 1),
  ('sysObjectAdditionalTable', 0, NULL, 'Objects_Additional_Tables', 1, 'Object additional table', 20, 'standard', 'standard', 'standard', 1),
  ('sysObjectPreset', 0, NULL, 'Objects_Presets', 1, 'Object preset', 20, 'standard', 'standard', 'standard', 1),
  ('sysGenericSearch', 0, NULL, 'Objects_Search', 1, 'Search', 20, 'standard', 'standard', 'standard', 1),
  ('sysMenu', 0, NULL, 'Menus', 1, 'Menu', 20, 'standard', 'standard', 'standard', 1),
  ('sysProcess', 0, NULL, 'Processes', 1, 'Process', 20, 'standard', 'standard', 'standard', 1),
  ('sysProcessParam', 0, NULL, 'Processes_Params', 1, 'Process parameter', 20, 'standard', 'standard', 'standard', 1),
  ('sysProcessParamDependency', 0, NULL, 'Processes_Params_Dependencies', 1, 'Process parameter dependency', 20, 'standard', 'standard', 'standard', 1),
  ('sysReport', 0, NULL, 'Reports', 1, 'Report', 20, 'standard', 'standard', 'standard', 1),
  ('sysReportParam', 0, NULL, 'Reports_Params', 1, 'Report parameter', 20, 'standard', 'standard', 'standard', 1),
  ('sysPage', 0, NULL, 'Pages', 1, 'Page', 20, 'standard', 'standard', 'standard', 1),
  ('sysModule', 0, NULL, 'Modules', 1, 'Module', 20, 'standard', 'standard', 'standard', 1),
  ('sysSetting', 0, NULL, 'Settings', 1, 'Setting', 20, 'standard', 'standard', 'standard', 1),
  ('sysUser', 0, NULL, 'AspNetUsers', 1, 'User', 20, 'standard', 'standard', 'standard', 1),
  ('sysFaculty', 0, NULL, 'AspNetFaculties', 1, 'Faculty', 20, 'standard', 'standard', 'standard', 1),
  ('sysUserFaculty', 0, NULL, 'AspNetUsers_Faculties', 1, 'User faculty', 20, 'standard', 'standard', 'standard', 1),
  ('sysSecObjectRole', 0, NULL, 'Security_Objects_Roles', 1, 'Object security by role', 20, 'standard', 'standard', 'standard', 1),
  ('sysSecObjectFaculty', 0, NULL, 'Security_Objects_Faculties', 1, 'Object security by faculty', 20, 'standard', 'standard', 'standard', 1),
  ('sysJob', 0, NULL, 'Jobs', 1, 'Job', 20, 'standard', 'standard', 'standard', 1),
  ('sysMasterTable', 0, NULL, 'Master_Tables', 1, 'Master table', 20, 'standard', 'standard', 'standard', 1),
  ('sysNotice', 0, NULL, 'Notices', 1, 'Notice', 20, 'standard', 'standard', 'standard', 1),
  ('sysNoticeUser', 0, NULL, 'Notices_Users', 1, 'Notice user', 20, 'standard', 'standard', 'standard', 1),
  ('sysMailAccount', 0, NULL, 'Mails_Accounts', 1, 'Mail account', 20, 'standard', 'standard', 'standard', 1),
  ('sysOutboxMail', 0, NULL, 'Outbox_Mails', 1, 'Outbox mail', 20, 'standard', 'standard', 'standard', 1),
  ('sysOutboxMailAttachment', 0, NULL, 'Outbox_Mails_Attachments', 1, 'Outbox mail attachment', 20, 'standard', 'standard', 'standard', 1),
  ('sysOutboxSms', 0, NULL, 'Outbox_Sms', 1, 'Outbox sms', 20, 'standard', 'standard', 'standard', 1),
  ('sysToken', 0, NULL, 'AspNetUsers_Tokens', 1, 'Token', 20, 'standard', 'standard', 'standard', 1),
  ('sysObjectImage', 0, NULL, 'Objects_Images', 1, 'Object image', 20, 'standard', 'standard', 'standard', 1),
  ('sysObjectImageSetting', 0, NULL, 'Objects_Images_Settings', 1, 'Object image setting', 20, 'standard', 'standard', 'standard', 1),
  ('sysObjectImageRecognition', 0, NULL, 'Objects_Images_Recognition', 1, 'Object image for recognition', 20, 'standard', 'standard', 'standard', 1),
  ('sysObjectImageRecognitionSetting', 0, NULL, 'Objects_Images_Recognition_Settings', 1, 'Object image recognition setting', 20, 'standard', 'standard', 'standard', 1),
  ('Document', 0, NULL, 'Documents', 1, 'Document', 20, 'standard', 'standard', 'standard', 1),
  ('Document_Object', 0, NULL, 'Documents_Objects', 1, 'Document of an object', 20, 'standard', 'standard', 'standard', 1),
  ('Documents_Object_Config', 0, NULL, 'Documents_Objects_Config', 1, 'Document setting of an object', 20, 'standard', 'standard', 'standard', 1),
  ('sysOfflineApp', 0, NULL, 'Offline_Apps', 1, 'Offline application', 20, 'standard', 'standard', 'standard', 1),
  ('sysOfflineMenu', 0, NULL, 'Offline_Menus', 1, 'Offline menu', 20, 'standard', 'standard', 'standard', 1),
  ('sysImportSetting', 0, NULL, 'Import_Settings', 1, 'Import setting', 20, 'standard', 'standard', 'standard', 1),
  ('sysKanbanOrder', 0, NULL, 'Kanban_Orders', 1, 'Kanban order', 20, 'standard', 'standard', 'standard', 1),
  ('sysChartSettings', 0, NULL, 'Chart_Settings', 1, 'Chart setting', 20, 'standard', 'standard', 'standard', 1),
  ('sysScheduler', 0, NULL, 'Schedulers', 1, 'Scheduler', 20, 'standard', 'standard', 'standard', 1),
  ('sysPlanner', 0, NULL, 'Planners', 1, 'Planner', 20, 'standard', 'standard', 'standard', 1),
  ('sysPlannerMode', 0, NULL, 'PlannerModesObjects', 1, 'Planner mode', 20, 'standard', 'standard', 'standard', 1),
  ('sysPlannerModeCard', 0, NULL, 'PlannerModeCards', 1, 'Planner mode card', 20, 'standard', 'standard', 'standard', 1),
  ('sysChatter', 0, NULL, 'Chatter', 1, 'Chatter message', 20, 'standard', 'standard', 'standard', 1),
  ('sysChatter_Config', 0, NULL, 'Chatter_Config', 1, 'Chatter setting', 20, 'standard', 'standard', 'standard', 1),
  ('sysMailChimp_Campaign', 0, NULL, 'MailChimp_Campaigns', 1, 'MailChimp campaign', 20, 'standard', 'standard', 'standard', 1),
  ('sysMailChimp_CampaignInfo', 0, NULL, 'MailChimp_Campaigns_Info', 1, 'MailChimp campaign report', 20, 'standard', 'standard', 'standard', 1),
  ('sysMailChimp_List', 0, NULL, 'MailChimp_Lists', 1, 'MailChimp list', 20, 'standard', 'standard', 'standard', 1),
  ('sysWebAPILog', 0, NULL, 'WebAPI_Log', 1, 'Web API call', 20, 'standard', 'standard', 'standard', 1),
  ('WebAPI_Object', 0, NULL, 'WebAPI_Objects', 1, 'Web API object', 20, 'standard', 'standard', 'standard', 1),
  ('WebAPI_Process', 0, NULL, 'WebAPI_Processes', 1, 'Web API process', 20, 'standard', 'standard', 'standard', 1),
  ('WebAPI_User', 0, NULL, 'WebAPI_Users', 1, 'Web API user', 20, 'standard', 'standard', 'standard', 1),
  ('WebAPI_View', 0, NULL, 'WebAPI_Views', 1, 'Web API view', 20, 'standard', 'standard', 'standard', 1),
  ('systmpTest', 0, NULL, '_Test', 1, 'Test object', 20, 'standard', 'standard', 'standard', 1),
  ('sysMenus', 1, 'sysMenu', 'Menus', 1, 'Menus', 20, 'standard', 'standard', 'standard', 0),
  ('sysReports', 1, 'sysReport', 'Reports', 1, 'Reports', 20, 'standard', 'standard', 'standard', 0),
  ('sysReportParams', 1, 'sysReportParam', 'Reports_Params', 1, 'Report parameters', 20, 'standard', 'standard', 'standard', 0),
  ('sysUsers', 1, 'sysUser', 'AspNetUsers', 1, 'Users', 20, 'standard', 'standard', 'standard', 0),
  ('sysJobs', 1, 'sysJob', 'Jobs', 1, 'Jobs', 20, 'standard', 'standard', 'standard', 0),
  ('sysMasterTables', 1, 'sysMasterTable', 'Master_Tables', 1, 'Master tables', 20, 'standard', 'standard', 'standard', 0),
  ('sysObjectImages', 1, 'sysObjectImage', 'Objects_Images', 1, 'Object images', 20, 'standard', 'standard', 'standard', 0),
  ('sysObjectImagesRecognition', 1, 'sysObjectImageRecognition', 'Objects_Images_Recognition', 1, 'Object image for recognitions', 20, 'standard', 'standard', 'standard', 0),
  ('Documents_Object', 1, 'Document_Object', 'Documents_Objects', 1, 'Document of an objects', 20, 'standard', 'standard', 'standard', 0),
  ('sysOfflineMenus', 1, 'sysOfflineMenu', 'Offline_Menus', 1, 'Offline menus', 20, 'standard', 'standard', 'standard', 0),
  ('sysPlannerModes', 1, 'sysPlannerMode', 'PlannerModesObjects', 1, 'Planner modes', 20, 'standard', 'standard', 'standard', 0),
  ('sysPlannerModeCards', 1, 'sysPlannerModeCard', 'PlannerModeCards', 1, 'Planner mode cards', 20, 'standard', 'standard', 'standard', 0);

-- systmpTest keeps Config in the additional table _Test_Conf (013 DataManagerTest.TestUpdateModes).
INSERT INTO `Objects_Additional_Tables` (`ObjectName`, `TableName`, `Descrip`, `InsertType`, `UpdateType`, `DeleteType`, `ConnStringId`) VALUES
  ('systmpTest', '_Test_Conf', 'Test object configuration', 'standard', 'standard', 'standard', 'ConfConnectionString');

-- The master table 013 BasicTests.TestMasterTableInsertUpdateDelete edits.
INSERT INTO `Master_Tables` (`TableName`, `Descrip`, `ConnStringId`) VALUES
  ('ContextVars', 'Context variables', 'ConfConnectionString');

-- The job 013 BasicTests.TestObjectSecurity reads through sysJob (inactive: the scheduler does not load it).
INSERT INTO `Jobs` (`JobName`, `JobGroup`, `Descrip`, `Active`) VALUES
  ('UpdateNoticeBadge', 'OBRIVIA', 'Update notice badge', 0);

-- The default template types the code reads by name (EnvironmentSettings.DefaultTemplates: 024 Edit's
-- generic edit, list and parameter forms, List's generic list).
INSERT INTO `Templates_Types` (`TypeId`) VALUES
  ('edit'), ('list'), ('process_params'), ('report_params');

-- The file extensions accepted by an upload outside a field (024 Upload): sysWhiteListAdmin for
-- administrators, sysWhiteList for the others.
INSERT INTO `Extensions` (`ExtensionId`, `Extensions`) VALUES
  ('sysWhiteListAdmin', '.txt|.csv|.pdf|.doc|.docx|.xls|.xlsx|.ppt|.pptx|.odt|.ods|.odp|.rtf|.xml|.json|.zip|.jpg|.jpeg|.png|.gif|.bmp|.svg|.webp|.tif|.tiff'),
  ('sysWhiteList', '.txt|.csv|.pdf|.doc|.docx|.xls|.xlsx|.ppt|.pptx|.odt|.ods|.odp|.rtf|.xml|.json|.zip|.jpg|.jpeg|.png|.gif|.bmp|.svg|.webp|.tif|.tiff');

-- The built-in tests (024 Test): 013's output, bin/ at the repository's root. The path has no "~", so
-- MapBackPath leaves it relative to the working folder: OBRIVIA.Backend/ for the program (dotnet run),
-- bin/ for the tests.
INSERT INTO `Tests` (`TestId`, `title`, `path`, `ExcludeCategories`) VALUES
  ('dalneTro', 'Built-in tests', '../bin/dalneTro.dll', '');

-- The installed version (Versions, status 1 = Installed): the program's own, as its assembly gives it
-- (dbo.fNet_GetCurrentVersion, GlobalVars.VersionStr).
INSERT INTO `Versions` (`VersionNumber`, `VersionStatus`, `LastCheck`, `RecordDate`) VALUES
  ('1.0.0.0', 1, NOW(), NOW());
