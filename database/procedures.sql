-- Configuration database of OBRIVIA on MariaDB: stored procedures and functions.
--
-- The code calls every pNet_ procedure through DataManager.ExecuteStored / ExecuteStoredResult, which on the
-- MySQL path (MySqlConnector) sends it as CommandType.StoredProcedure with the parameters MySqlCommandBuilder
-- derives from the procedure. So each procedure here:
--   * takes OUT RETURN_VALUE INT first and sets it to 1: MySqlConnector.GetStoredResult reads Parameters[0]
--     as the result ("0" is failure), DataManager skips a parameter named RETURN_VALUE when it sets values by
--     name and starts at Parameters[1] when it sets them by position;
--   * names its other parameters as the calling code names them (without '@'); a parameter the caller does not
--     pass arrives as NULL;
--   * returns the result sets, with the columns in the order, that the caller reads.
-- Inside a procedure a parameter hides a column of the same name, so every column carries its table alias.
SET NAMES utf8mb4;
DELIMITER $$

-- NEWID() and GETDATE(): SQL Server functions that SQL text in the code calls.
CREATE FUNCTION `NEWID`() RETURNS VARCHAR(36) NOT DETERMINISTIC NO SQL RETURN UUID()$$
CREATE FUNCTION `GETDATE`() RETURNS DATETIME NOT DETERMINISTIC NO SQL RETURN NOW()$$

-- Config.Settings (022 Config.cs) reads SettingName, SettingValue, IconName, Description
CREATE PROCEDURE `pNet_LoadSettings`(OUT `RETURN_VALUE` INT)
BEGIN
  SELECT s.`SettingName`, s.`SettingValue`, s.`IconName`, s.`Description`
    FROM `Settings` s
   ORDER BY s.`SettingName`;
  SET `RETURN_VALUE` = 1;
END$$

-- UserSecurityConfig._GetUserInfo and SignalR Events.LoadUserInfoFromDatabase
CREATE PROCEDURE `pNet_LoadUserInfo`(OUT `RETURN_VALUE` INT, IN `UserName` VARCHAR(128))
BEGIN
  SELECT u.`Id` AS `UserId`, r.`Name` AS `RoleName`, u.`RoleId`, u.`CultureId`, u.`Email`,
         TRIM(CONCAT(COALESCE(NULLIF(u.`NickName`, ''), CONCAT(COALESCE(u.`Name`, ''), ' ', COALESCE(u.`SurName`, ''))))) AS `FullName`,
         COALESCE(r.`IsAdmin`, 0) AS `IsAdmin`, u.`Locked` AS `IsLocked`, u.`IsDesigner`, u.`Reference`, u.`SubReference`, u.`ProfileName`, u.`Mode`,
         u.`ExclusiveWebAPI`, COALESCE(w.`isAuthorized`, 0) AS `WebAPI_IsAuthorized`, u.`MailAccountId`
    FROM `AspNetUsers` u
    LEFT JOIN `AspNetRoles` r ON r.`Id` = u.`RoleId`
    LEFT JOIN `WebAPI_Users` w ON w.`UserId` = u.`Id`
   WHERE u.`UserName` = UserName;
  SET `RETURN_VALUE` = 1;
END$$

-- UserSecurityConfig._GetDBTokens
CREATE PROCEDURE `pNet_LoadContextVars`(OUT `RETURN_VALUE` INT)
BEGIN
  SELECT c.`VarSQL`, c.`ConnStringId`, c.`VarName`
    FROM `ContextVars` c
   ORDER BY c.`VarName`;
  SET `RETURN_VALUE` = 1;
END$$

-- Security.EmailAccount
CREATE PROCEDURE `pNet_LoadMailAccount`(OUT `RETURN_VALUE` INT, IN `MailAccountId` VARCHAR(128))
BEGIN
  SELECT m.`MailAccountId`, m.`Account`, m.`UserName`, m.`VisibleName`, m.`PopImapHost`, m.`SMTPHost`, m.`MailPassword`, m.`SMTPPort`, m.`PopImapPort`, m.`UseSSL`, m.`UseTLS`, m.`MailAccountEndpointId`, m.`AuthTypeId`, m.`UseSTARTTLS`
    FROM `Mails_Accounts` m
   WHERE m.`MailAccountId` = MailAccountId;
  SET `RETURN_VALUE` = 1;
END$$

-- Mails Processes.getMailToken / getMailUserInfo
CREATE PROCEDURE `pNet_getMailAccountEndpointConfig`(OUT `RETURN_VALUE` INT, IN `MailAccountId` VARCHAR(128))
BEGIN
  SELECT e.`TenantId`, e.`ClientId`, e.`ClientSecret`, e.`AuthEndpoint`, e.`TokenEndpoint`, e.`Scopes`, e.`AccountTypeId`, e.`AccountType`, e.`TokenType`, m.`MailAccountId` AS `Id`
    FROM `Mails_Accounts` m
    JOIN `Mails_Accounts_Endpoints` e ON e.`MailAccountEndpointId` = m.`MailAccountEndpointId`
   WHERE m.`MailAccountId` = MailAccountId;
  SET `RETURN_VALUE` = 1;
END$$

-- ApplicationSignInPolicy.CheckIPFromUserAsync: no row refuses the sign-in
CREATE PROCEDURE `pNet_CheckUserIP`(OUT `RETURN_VALUE` INT, IN `UserName` VARCHAR(128), IN `IP` VARCHAR(128))
BEGIN
  -- One row when the user may sign in from this address: no address list for the user, or the address in it.
  SELECT u.`UserName`
    FROM `AspNetUsers` u
   WHERE u.`UserName` = UserName
     AND (NOT EXISTS (SELECT 1 FROM `Users_IPs` a WHERE a.`UserName` = u.`UserName`)
          OR EXISTS (SELECT 1 FROM `Users_IPs` a WHERE a.`UserName` = u.`UserName` AND a.`IP` = IP));
  SET `RETURN_VALUE` = 1;
END$$

-- Account.UnlockUser: ends the user's lockout
CREATE PROCEDURE `pNet_UnlockUser`(OUT `RETURN_VALUE` INT, IN `UserId` VARCHAR(128))
BEGIN
  UPDATE `AspNetUsers` u SET u.`LockoutEnd` = NULL, u.`AccessFailedCount` = 0, u.`Locked` = 0 WHERE u.`Id` = UserId;
  SET `RETURN_VALUE` = 1;
END$$

-- ApplicationSignInManager.LogUserLogin
CREATE PROCEDURE `pNet_UserLoginLog`(OUT `RETURN_VALUE` INT, IN `UserName` VARCHAR(128), IN `IP` VARCHAR(128), IN `Browser` VARCHAR(4000), IN `Culture` VARCHAR(128), IN `Success` TINYINT(1), IN `ResultCode` VARCHAR(128), INOUT `CausesLockout` TINYINT(1))
BEGIN
  INSERT INTO `Users_Login_Log` (`UserName`, `IP`, `Browser`, `Culture`, `Success`, `ResultCode`)
  VALUES (UserName, IP, Browser, Culture, COALESCE(Success, 0), ResultCode);
  SET CausesLockout = 0;
  SET `RETURN_VALUE` = 1;
END$$

-- UI Storage.Load
CREATE PROCEDURE `pNet_StorageLoad`(OUT `RETURN_VALUE` INT, IN `UserId` VARCHAR(128), IN `InterfaceName` VARCHAR(128))
BEGIN
  SELECT s.`Name`, s.`Value`
    FROM `Users_Storage` s
   WHERE s.`UserId` = UserId AND s.`InterfaceName` = InterfaceName;
  SET `RETURN_VALUE` = 1;
END$$

-- UI Storage.Save
CREATE PROCEDURE `pNet_StorageSave`(OUT `RETURN_VALUE` INT, IN `UserId` VARCHAR(128), IN `InterfaceName` VARCHAR(128), IN `Properties` LONGTEXT)
BEGIN
  -- Properties: JSON array of {Key, Value} (the SQL Server procedure takes a table-valued parameter).
  IF JSON_VALID(Properties) THEN
    REPLACE INTO `Users_Storage` (`UserId`, `InterfaceName`, `Name`, `Value`)
    SELECT UserId, InterfaceName, j.`k`, j.`v`
      FROM JSON_TABLE(Properties, '$[*]' COLUMNS (`k` VARCHAR(128) PATH '$.Key', `v` LONGTEXT PATH '$.Value')) j;
  ELSEIF Properties IS NOT NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Properties is not a JSON array';
  END IF;
  SET `RETURN_VALUE` = 1;
END$$

-- Mails Processes.refreshMailToken, Google.ReadToken
CREATE PROCEDURE `pNet_InsertAspNetUserToken`(OUT `RETURN_VALUE` INT, IN `Id` VARCHAR(128), IN `TokenType` VARCHAR(128), IN `AppName` VARCHAR(128), IN `AccessToken` LONGTEXT, IN `RefreshToken` LONGTEXT, IN `Scope` LONGTEXT, IN `ExpiryDate` DATETIME)
BEGIN
  REPLACE INTO `AspNetUsers_Tokens` (`Id`, `TokenType`, `AppName`, `AccessToken`, `RefreshToken`, `Scope`, `ExpiryDate`)
  VALUES (Id, TokenType, COALESCE(AppName, ''), AccessToken, RefreshToken, Scope, ExpiryDate);
  SET `RETURN_VALUE` = 1;
END$$

-- SysProcess.SaveObriviaAuth
CREATE PROCEDURE `pNet_SaveToken`(OUT `RETURN_VALUE` INT, IN `Id` VARCHAR(128), IN `TokenType` VARCHAR(128), IN `AppName` VARCHAR(128), IN `AccessToken` LONGTEXT, IN `RefreshToken` LONGTEXT, IN `RefreshData` LONGTEXT, IN `Scope` LONGTEXT, IN `ExpiryDate` DATETIME)
BEGIN
  REPLACE INTO `AspNetUsers_Tokens` (`Id`, `TokenType`, `AppName`, `AccessToken`, `RefreshToken`, `RefreshData`, `Scope`, `ExpiryDate`)
  VALUES (Id, TokenType, COALESCE(AppName, ''), AccessToken, RefreshToken, RefreshData, Scope, ExpiryDate);
  SET `RETURN_VALUE` = 1;
END$$

-- Page.GetExternalAuth: Apps (ExternalUrl), Tokens (AccessToken)
CREATE PROCEDURE `pNet_GetExternalToken`(OUT `RETURN_VALUE` INT, IN `TokenType` VARCHAR(128), IN `AppName` VARCHAR(128))
BEGIN
  SELECT a.`AppName`, a.`ExternalUrl`
    FROM `Apps` a
   WHERE a.`AppName` = AppName;
  SELECT t.`Id`, t.`AccessToken`, t.`ExpiryDate`
    FROM `AspNetUsers_Tokens` t
   WHERE t.`TokenType` = TokenType AND t.`AppName` = AppName
   ORDER BY t.`ExpiryDate` DESC;
  SET `RETURN_VALUE` = 1;
END$$

-- UserSecurityConfig: result sets Roles,Users,Faculties
CREATE PROCEDURE `pNet_LoadObjectSecurity`(OUT `RETURN_VALUE` INT, IN `UserId` VARCHAR(128), IN `RoleId` VARCHAR(128))
BEGIN
  -- Roles: rows of the user's role; Users: rows of the user; Faculties: rows of the user's active faculties, ordered by key.
  SELECT s.`ObjectName`, s.`CanViewCollection`, s.`ViewFilterCollection`, s.`CanView`, s.`ViewFilter`, s.`CanEdit`, s.`EditFilter`, s.`CanDelete`, s.`DeleteFilter`, s.`CanInsert`, s.`InsertFilter`, s.`CanPrint`
    FROM `Security_Objects_Roles` s
   WHERE s.`RoleId` = RoleId
   ORDER BY s.`ObjectName`;
  SELECT s.`ObjectName`, s.`CanViewCollection`, s.`ViewFilterCollection`, s.`CanView`, s.`ViewFilter`, s.`CanEdit`, s.`EditFilter`, s.`CanDelete`, s.`DeleteFilter`, s.`CanInsert`, s.`InsertFilter`, s.`CanPrint`
    FROM `Security_Objects_Users` s
   WHERE s.`UserId` = UserId
   ORDER BY s.`ObjectName`;
  SELECT s.`ObjectName`, s.`CanViewCollection`, s.`ViewFilterCollection`, s.`CanView`, s.`ViewFilter`, s.`CanEdit`, s.`EditFilter`, s.`CanDelete`, s.`DeleteFilter`, s.`CanInsert`, s.`InsertFilter`, s.`CanPrint`
    FROM `Security_Objects_Faculties` s
    JOIN `AspNetUsers_Faculties` uf ON uf.`FacultyId` = s.`FacultyId` AND uf.`UserId` = UserId
    JOIN `AspNetFaculties` f ON f.`FacultyId` = s.`FacultyId` AND f.`Active` = 1
   ORDER BY s.`ObjectName`;
  SET `RETURN_VALUE` = 1;
END$$

-- UserSecurityConfig: result sets Group,Users,Faculties
CREATE PROCEDURE `pNet_LoadObjectPropertySecurity`(OUT `RETURN_VALUE` INT, IN `UserId` VARCHAR(128), IN `RoleId` VARCHAR(128))
BEGIN
  -- Group: rows of the user's role; Users: rows of the user; Faculties: rows of the user's active faculties, ordered by key.
  SELECT s.`ObjectName`, s.`PropertyName`, s.`CanView`, s.`CanEdit`
    FROM `Security_Properties_Roles` s
   WHERE s.`RoleId` = RoleId
   ORDER BY s.`ObjectName`, s.`PropertyName`;
  SELECT s.`ObjectName`, s.`PropertyName`, s.`CanView`, s.`CanEdit`
    FROM `Security_Properties_Users` s
   WHERE s.`UserId` = UserId
   ORDER BY s.`ObjectName`, s.`PropertyName`;
  SELECT s.`ObjectName`, s.`PropertyName`, s.`CanView`, s.`CanEdit`
    FROM `Security_Properties_Faculties` s
    JOIN `AspNetUsers_Faculties` uf ON uf.`FacultyId` = s.`FacultyId` AND uf.`UserId` = UserId
    JOIN `AspNetFaculties` f ON f.`FacultyId` = s.`FacultyId` AND f.`Active` = 1
   ORDER BY s.`ObjectName`, s.`PropertyName`;
  SET `RETURN_VALUE` = 1;
END$$

-- UserSecurityConfig: result sets Group,Users,Faculties
CREATE PROCEDURE `pNet_LoadObjectProcessSecurity`(OUT `RETURN_VALUE` INT, IN `UserId` VARCHAR(128), IN `RoleId` VARCHAR(128))
BEGIN
  -- Group: rows of the user's role; Users: rows of the user; Faculties: rows of the user's active faculties, ordered by key.
  SELECT s.`ObjectName`, s.`ProcessName`, s.`CanView`, s.`ViewFilter`
    FROM `Security_Processes_Roles` s
   WHERE s.`RoleId` = RoleId
   ORDER BY s.`ObjectName`, s.`ProcessName`;
  SELECT s.`ObjectName`, s.`ProcessName`, s.`CanView`, s.`ViewFilter`
    FROM `Security_Processes_Users` s
   WHERE s.`UserId` = UserId
   ORDER BY s.`ObjectName`, s.`ProcessName`;
  SELECT s.`ObjectName`, s.`ProcessName`, s.`CanView`, s.`ViewFilter`
    FROM `Security_Processes_Faculties` s
    JOIN `AspNetUsers_Faculties` uf ON uf.`FacultyId` = s.`FacultyId` AND uf.`UserId` = UserId
    JOIN `AspNetFaculties` f ON f.`FacultyId` = s.`FacultyId` AND f.`Active` = 1
   ORDER BY s.`ObjectName`, s.`ProcessName`;
  SET `RETURN_VALUE` = 1;
END$$

-- UserSecurityConfig: result sets Group,Users,Faculties
CREATE PROCEDURE `pNet_LoadReportsSecurity`(OUT `RETURN_VALUE` INT, IN `UserId` VARCHAR(128), IN `RoleId` VARCHAR(128))
BEGIN
  -- Group: rows of the user's role; Users: rows of the user; Faculties: rows of the user's active faculties, ordered by key.
  SELECT s.`ReportName`, s.`CanPrint`
    FROM `Security_Reports_Roles` s
   WHERE s.`RoleId` = RoleId
   ORDER BY s.`ReportName`;
  SELECT s.`ReportName`, s.`CanPrint`
    FROM `Security_Reports_Users` s
   WHERE s.`UserId` = UserId
   ORDER BY s.`ReportName`;
  SELECT s.`ReportName`, s.`CanPrint`
    FROM `Security_Reports_Faculties` s
    JOIN `AspNetUsers_Faculties` uf ON uf.`FacultyId` = s.`FacultyId` AND uf.`UserId` = UserId
    JOIN `AspNetFaculties` f ON f.`FacultyId` = s.`FacultyId` AND f.`Active` = 1
   ORDER BY s.`ReportName`;
  SET `RETURN_VALUE` = 1;
END$$

-- UserSecurityConfig: result sets Group,Users,Faculties
CREATE PROCEDURE `pNet_LoadNodesSecurity`(OUT `RETURN_VALUE` INT, IN `UserId` VARCHAR(128), IN `RoleId` VARCHAR(128))
BEGIN
  -- Group: rows of the user's role; Users: rows of the user; Faculties: rows of the user's active faculties, ordered by key.
  SELECT s.`NodeId`, s.`CanView`
    FROM `Security_Nodes_Roles` s
   WHERE s.`RoleId` = RoleId
   ORDER BY s.`NodeId`;
  SELECT s.`NodeId`, s.`CanView`
    FROM `Security_Nodes_Users` s
   WHERE s.`UserId` = UserId
   ORDER BY s.`NodeId`;
  SELECT s.`NodeId`, s.`CanView`
    FROM `Security_Nodes_Faculties` s
    JOIN `AspNetUsers_Faculties` uf ON uf.`FacultyId` = s.`FacultyId` AND uf.`UserId` = UserId
    JOIN `AspNetFaculties` f ON f.`FacultyId` = s.`FacultyId` AND f.`Active` = 1
   ORDER BY s.`NodeId`;
  SET `RETURN_VALUE` = 1;
END$$

-- UserSecurityConfig: result sets Group,Users,Faculties
CREATE PROCEDURE `pNet_LoadModulesSecurity`(OUT `RETURN_VALUE` INT, IN `UserId` VARCHAR(128), IN `RoleId` VARCHAR(128))
BEGIN
  -- Group: rows of the user's role; Users: rows of the user; Faculties: rows of the user's active faculties, ordered by key.
  SELECT s.`ModuleName`, s.`CanView`, s.`ViewFilter`
    FROM `Security_Modules_Roles` s
   WHERE s.`RoleId` = RoleId
   ORDER BY s.`ModuleName`;
  SELECT s.`ModuleName`, s.`CanView`, s.`ViewFilter`
    FROM `Security_Modules_Users` s
   WHERE s.`UserId` = UserId
   ORDER BY s.`ModuleName`;
  SELECT s.`ModuleName`, s.`CanView`, s.`ViewFilter`
    FROM `Security_Modules_Faculties` s
    JOIN `AspNetUsers_Faculties` uf ON uf.`FacultyId` = s.`FacultyId` AND uf.`UserId` = UserId
    JOIN `AspNetFaculties` f ON f.`FacultyId` = s.`FacultyId` AND f.`Active` = 1
   ORDER BY s.`ModuleName`;
  SET `RETURN_VALUE` = 1;
END$$

-- UserSecurityConfig: result sets Group,Users,Faculties
CREATE PROCEDURE `pNet_LoadFilterPropertiesSecurity`(OUT `RETURN_VALUE` INT, IN `UserId` VARCHAR(128), IN `RoleId` VARCHAR(128))
BEGIN
  -- Group: rows of the user's role; Users: rows of the user; Faculties: rows of the user's active faculties, ordered by key.
  SELECT s.`SearchId`, s.`ObjectName`, s.`PropertyName`, s.`CanView`
    FROM `Security_FilterProperties_Roles` s
   WHERE s.`RoleId` = RoleId
   ORDER BY s.`SearchId`, s.`ObjectName`, s.`PropertyName`;
  SELECT s.`SearchId`, s.`ObjectName`, s.`PropertyName`, s.`CanView`
    FROM `Security_FilterProperties_Users` s
   WHERE s.`UserId` = UserId
   ORDER BY s.`SearchId`, s.`ObjectName`, s.`PropertyName`;
  SELECT s.`SearchId`, s.`ObjectName`, s.`PropertyName`, s.`CanView`
    FROM `Security_FilterProperties_Faculties` s
    JOIN `AspNetUsers_Faculties` uf ON uf.`FacultyId` = s.`FacultyId` AND uf.`UserId` = UserId
    JOIN `AspNetFaculties` f ON f.`FacultyId` = s.`FacultyId` AND f.`Active` = 1
   ORDER BY s.`SearchId`, s.`ObjectName`, s.`PropertyName`;
  SET `RETURN_VALUE` = 1;
END$$

-- UserSecurityConfig: result sets Role,Users,Faculties
CREATE PROCEDURE `pNet_LoadTemplatesSecurity`(OUT `RETURN_VALUE` INT, IN `UserId` VARCHAR(128), IN `RoleId` VARCHAR(128))
BEGIN
  -- Role: rows of the user's role; Users: rows of the user; Faculties: rows of the user's active faculties, ordered by key.
  SELECT s.`TemplateId`, s.`CanView`
    FROM `Security_Templates_Roles` s
   WHERE s.`RoleId` = RoleId
   ORDER BY s.`TemplateId`;
  SELECT s.`TemplateId`, s.`CanView`
    FROM `Security_Templates_Users` s
   WHERE s.`UserId` = UserId
   ORDER BY s.`TemplateId`;
  SELECT s.`TemplateId`, s.`CanView`
    FROM `Security_Templates_Faculties` s
    JOIN `AspNetUsers_Faculties` uf ON uf.`FacultyId` = s.`FacultyId` AND uf.`UserId` = UserId
    JOIN `AspNetFaculties` f ON f.`FacultyId` = s.`FacultyId` AND f.`Active` = 1
   ORDER BY s.`TemplateId`;
  SET `RETURN_VALUE` = 1;
END$$

-- UserSecurityConfig: result sets Role,Users,Faculties
CREATE PROCEDURE `pNet_LoadPagesSecurity`(OUT `RETURN_VALUE` INT, IN `UserId` VARCHAR(128), IN `RoleId` VARCHAR(128))
BEGIN
  -- Role: rows of the user's role; Users: rows of the user; Faculties: rows of the user's active faculties, ordered by key.
  SELECT s.`PageName`, s.`CanView`
    FROM `Security_Pages_Roles` s
   WHERE s.`RoleId` = RoleId
   ORDER BY s.`PageName`;
  SELECT s.`PageName`, s.`CanView`
    FROM `Security_Pages_Users` s
   WHERE s.`UserId` = UserId
   ORDER BY s.`PageName`;
  SELECT s.`PageName`, s.`CanView`
    FROM `Security_Pages_Faculties` s
    JOIN `AspNetUsers_Faculties` uf ON uf.`FacultyId` = s.`FacultyId` AND uf.`UserId` = UserId
    JOIN `AspNetFaculties` f ON f.`FacultyId` = s.`FacultyId` AND f.`Active` = 1
   ORDER BY s.`PageName`;
  SET `RETURN_VALUE` = 1;
END$$

-- UserSecurityConfig._loadMasterTablesSecurity: Group, Users
CREATE PROCEDURE `pNet_LoadMasterTableSecurity`(OUT `RETURN_VALUE` INT, IN `UserId` VARCHAR(128), IN `RoleId` VARCHAR(128))
BEGIN
  SELECT s.`TableName`, s.`CanView`, s.`CanInsert`, s.`CanUpdate`, s.`CanDelete`, s.`CanPrint`
    FROM `Security_MasterTables_Roles` s
   WHERE s.`RoleId` = RoleId;
  SELECT s.`TableName`, s.`CanView`, s.`CanInsert`, s.`CanUpdate`, s.`CanDelete`, s.`CanPrint`
    FROM `Security_MasterTables_Users` s
   WHERE s.`UserId` = UserId;
  SET `RETURN_VALUE` = 1;
END$$

-- UserSecurityConfig.SetSecurity
CREATE PROCEDURE `pNet_SetSecurity`(OUT `RETURN_VALUE` INT, IN `SecurityType` VARCHAR(128), IN `SecurityKey` VARCHAR(128), IN `SecurityKey2` VARCHAR(128), IN `SecurityKey3` VARCHAR(128), IN `SecurityItem` VARCHAR(128), IN `SecurityItemValue` TINYINT(1), IN `SecurityId` VARCHAR(128))
BEGIN
  -- SecurityType names the kind (objects, properties, processes, reports, nodes, modules, templates, pages),
  -- SecurityId the role, SecurityKey/2/3 the item's key and SecurityItem the flag column set to SecurityItemValue.
  DECLARE v_table VARCHAR(64);
  DECLARE v_keys VARCHAR(255);
  DECLARE v_vals VARCHAR(1000);
  DECLARE v_item VARCHAR(64);
  SET v_item = SecurityItem;
  IF v_item NOT IN ('CanView','CanEdit','CanDelete','CanInsert','CanPrint','CanViewCollection','CanUpdate') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Unknown security item';
  END IF;
  CASE LOWER(SecurityType)
    WHEN 'objects' THEN SET v_table = 'Security_Objects_Roles', v_keys = '`ObjectName`', v_vals = QUOTE(SecurityKey);
    WHEN 'properties' THEN SET v_table = 'Security_Properties_Roles', v_keys = '`ObjectName`,`PropertyName`', v_vals = CONCAT(QUOTE(SecurityKey), ',', QUOTE(SecurityKey2));
    WHEN 'processes' THEN SET v_table = 'Security_Processes_Roles', v_keys = '`ObjectName`,`ProcessName`', v_vals = CONCAT(QUOTE(SecurityKey), ',', QUOTE(SecurityKey2));
    WHEN 'reports' THEN SET v_table = 'Security_Reports_Roles', v_keys = '`ReportName`', v_vals = QUOTE(SecurityKey);
    WHEN 'nodes' THEN SET v_table = 'Security_Nodes_Roles', v_keys = '`NodeId`', v_vals = QUOTE(SecurityKey);
    WHEN 'modules' THEN SET v_table = 'Security_Modules_Roles', v_keys = '`ModuleName`', v_vals = QUOTE(SecurityKey);
    WHEN 'filterproperties' THEN SET v_table = 'Security_FilterProperties_Roles', v_keys = '`SearchId`,`ObjectName`,`PropertyName`', v_vals = CONCAT(QUOTE(SecurityKey), ',', QUOTE(SecurityKey2), ',', QUOTE(SecurityKey3));
    WHEN 'templates' THEN SET v_table = 'Security_Templates_Roles', v_keys = '`TemplateId`', v_vals = QUOTE(SecurityKey);
    WHEN 'pages' THEN SET v_table = 'Security_Pages_Roles', v_keys = '`PageName`', v_vals = QUOTE(SecurityKey);
    ELSE SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Unknown security type';
  END CASE;
  SET @h8_sql = CONCAT('INSERT INTO `', v_table, '` (`RoleId`,', v_keys, ',`', v_item, '`) VALUES (', QUOTE(SecurityId), ',', v_vals, ',', IF(SecurityItemValue, 1, 0),
                       ') ON DUPLICATE KEY UPDATE `', v_item, '` = VALUES(`', v_item, '`)');
  PREPARE h8_stmt FROM @h8_sql;
  EXECUTE h8_stmt;
  DEALLOCATE PREPARE h8_stmt;
  SET `RETURN_VALUE` = 1;
END$$

-- SystemObjectSettings._loadObjectDefinition: Objects, Additional, WebAPI_Relations
CREATE PROCEDURE `pNet_LoadObjectDefinition`(OUT `RETURN_VALUE` INT, IN `InactiveObjOn` TINYINT(1), IN `ObjectName` VARCHAR(128))
BEGIN
  -- Objects: every object (or the one named), inactive ones only when InactiveObjOn; Additional and
  -- WebAPI_Relations: the rows of the objects returned in the first set.
  SELECT o.`ObjectName`, o.`Iscollection`, o.`ObjectChildName`, o.`TableName`, o.`Schema`, o.`WhereSentence`, o.`ConfigDB`, o.`OrderBy`, o.`Descrip`, o.`AIDescrip`, o.`IconName`, o.`IconCssClass`, o.`ImagePath`, o.`UniqueIdentifierField`, o.`ShowDefaultMenu`, o.`DefaultPageSize`, o.`ParsedDescrip`, o.`Auditable`, o.`AuditableErrors`, o.`Active`, o.`TransactionOn`, o.`CanInsert`, o.`CanUpdate`, o.`CanDelete`, o.`CanView`, o.`InsertType`, o.`UpdateType`, o.`DeleteType`, o.`InsertProcessName`, o.`UpdateProcessName`, o.`DeleteProcessName`, o.`BeforeInsert`, o.`AfterInsert`, o.`BeforeUpdate`, o.`AfterUpdate`, o.`BeforeDelete`, o.`AfterDelete`, o.`LoadProcessName`, o.`HelpId`, o.`OverrideObjectName`, o.`OverrideObjectWhere`, o.`NavigateNodeId`, o.`Clonable`, o.`ViewKeys`, o.`IgnoreDBRequired`, o.`FriendlyURL`, o.`DeleteConfirm`, o.`ConfirmOkText`, o.`WebAPI_CanView`, o.`WebAPI_CanViewCollection`, o.`WebAPI_CanInsert`, o.`WebAPI_CanEdit`, o.`WebAPI_CanDelete`, o.`WebAPI_CanPrint`, o.`Offline`, o.`ConnStringID`
    FROM `Objects` o
   WHERE (ObjectName IS NULL OR o.`ObjectName` = ObjectName)
     AND (o.`Active` = 1 OR COALESCE(InactiveObjOn, 0) = 1)
   ORDER BY o.`Iscollection`, o.`ObjectName`;
  SELECT a.`ObjectName`, a.`Schema`, a.`TableName`, a.`KeyMap`, a.`Descrip`, a.`InsertType`, a.`UpdateType`, a.`DeleteType`, a.`InsertProcessName`, a.`UpdateProcessName`, a.`DeleteProcessName`, a.`ConnStringId`
    FROM `Objects_Additional_Tables` a
    JOIN `Objects` o ON o.`ObjectName` = a.`ObjectName`
   WHERE (ObjectName IS NULL OR o.`ObjectName` = ObjectName)
     AND (o.`Active` = 1 OR COALESCE(InactiveObjOn, 0) = 1);
  SELECT w.`ObjectName`, w.`ChildObject`, w.`CanInsert`
    FROM `WebAPI_Objects_Relations` w
    JOIN `Objects` o ON o.`ObjectName` = w.`ObjectName`
   WHERE (ObjectName IS NULL OR o.`ObjectName` = ObjectName)
     AND (o.`Active` = 1 OR COALESCE(InactiveObjOn, 0) = 1);
  SET `RETURN_VALUE` = 1;
END$$

-- ObjectSettings._LoadProperties
CREATE PROCEDURE `pNet_LoadObjectPropertyDefinition`(OUT `RETURN_VALUE` INT, IN `ObjectName` VARCHAR(128))
BEGIN
  SELECT p.`PropertyName`, p.`TypeId`, p.`PositionX`, p.`PositionY`, p.`Width`, p.`Height`, p.`Hide`, p.`ClientReadOnly`, p.`FormDisplay`, p.`SearchTypes`, p.`DefaultSearchType`, p.`Mask`, p.`SQlSentence`, p.`SQLEditSentence`, p.`SQLFilter`, p.`Autoselect`, p.`SQLDisplayField`, p.`SQLValueField`, p.`SQLObjectName`, p.`SQLViewName`, p.`SQLOfflineSentence`, p.`SQLOfflineOrderBy`, p.`DirectTemplate`, p.`WhereSentence`, p.`Label`, p.`Locked`, p.`DefaultValue`, p.`PersistDefaultValue`, p.`IgnoreDBDefaultValue`, p.`DetachedFromDB`, p.`SearchFunction`, p.`SearchCollection`, p.`SearchWhere`, p.`SearchReturnFields`, p.`SecurityObject`, p.`AllowNew`, p.`AllowNewFunction`, p.`AllowNewReturnFields`, p.`AllowNewDefaults`, p.`ObjNameLink`, p.`ObjWhereLink`, p.`ObjModeLink`, p.`PageNameLink`, p.`TargetIdLink`, p.`TargetIdAllowNew`, p.`ChatGPTSettingId`, p.`Style`, p.`CSSClass`, p.`LabelStyle`, p.`LabelCSSClass`, p.`DecimalPlaces`, p.`RootPath`, p.`FormatString`, p.`Tag`, p.`HelpId`, p.`ConnStringId`, p.`IsRequired`, p.`IsRequiredMessage`, p.`minValue`, p.`minValueMessage`, p.`maxValue`, p.`maxValueMessage`, p.`RegExp`, p.`RegExpText`, p.`SQLValidator`, p.`ValidatorMessage`, p.`OnChangeJsFunction`, p.`OnChangeProcessName`, p.`PlaceHolder`, p.`WebComponent`, p.`OfflineWebComponent`, p.`IconClass`, p.`IconName`, p.`Separator`, p.`AutoIncrementFunction`, p.`AutoIncrement`, p.`CascadeDependencies`, p.`RootPathType`, p.`PageSize`, p.`ImageCompressionType`, p.`ImageMaxWidth`, p.`ImageMaxHeight`, p.`Offline`, p.`ExtensionId`, p.`Extensions`, p.`HasDependencies`, p.`HasDependingProperties`, p.`ThrowDependenciesOnInvalid`, p.`BarcodeReaders`, p.`ToolbarName`, p.`ComboAllowSave`, p.`ComboAllowSave_Object`, p.`ComboAllowSave_DisplayField`, p.`ComboAllowSave_ValueField`, p.`ComboAllowSave_Defaults`, p.`ComboAllowSave_WarningMessage`, p.`CustomPropName`, p.`IsCustomControl`, p.`ShowValuesInApi`, p.`DescriptionInApi`
    FROM `Objects_Properties` p
   WHERE p.`ObjectName` = ObjectName
   ORDER BY p.`PositionY`, p.`PositionX`, p.`PropertyName`;
  SET `RETURN_VALUE` = 1;
END$$

-- ObjectSettings._LoadDependigProperties
CREATE PROCEDURE `pNet_LoadObjectPropertyDependency`(OUT `RETURN_VALUE` INT, IN `ObjectName` VARCHAR(128))
BEGIN
  SELECT d.`PropertyName`, d.`ConnStringId`, d.`ObjectName`, d.`SQLValue`, d.`SQLComboSentence`, d.`SQLComboFilter`, d.`SQLEnabled`, d.`EnabledValues`, d.`DisabledValues`, d.`SQLVisible`, d.`VisibleValues`, d.`HiddenValues`, d.`SQLClass`, d.`SQLRequired`, d.`RequiredValues`, d.`NotRequiredValues`, d.`PropertyValue`, d.`CusPropName`, d.`SQLCustomProperty`, d.`SQLLabel`, d.`DependingPropertyName`
    FROM `Objects_Properties_Dependencies` d
   WHERE d.`ObjectName` = ObjectName
   ORDER BY d.`PropertyName`, d.`DependingPropertyName`;
  SET `RETURN_VALUE` = 1;
END$$

-- ObjectSettings._loadRelatedObjects / _loadRelatedBy
CREATE PROCEDURE `pNet_LoadObjectRelations`(OUT `RETURN_VALUE` INT, IN `ChildName` VARCHAR(128), IN `ObjectName` VARCHAR(128))
BEGIN
  -- ObjectName given: the relations of that object (its children). ChildName given: the relations whose child
  -- collection is ChildName or a collection whose default child is ChildName (its parents).
  SELECT r.`ObjectName`, r.`ChildCollection`, r.`ShowInMenu`, r.`ShowInAnalysis`, r.`ObjectDefaults`, r.`ObjectRelation`, r.`OneToOneRelation`, r.`RemoveOnDelete`, r.`SQLEnabled`, r.`SQLEnabledDescrip`
    FROM `Objects_Relations` r
   WHERE (ObjectName IS NULL OR r.`ObjectName` = ObjectName)
     AND (ChildName IS NULL OR r.`ChildCollection` = ChildName
          OR r.`ChildCollection` IN (SELECT c.`ObjectName` FROM `Objects` c WHERE c.`ObjectChildName` = ChildName))
   ORDER BY r.`ObjectName`, r.`ChildCollection`;
  SET `RETURN_VALUE` = 1;
END$$

-- ObjectSettings._loadDataviewsCollection
CREATE PROCEDURE `pNet_LoadObjectDataViewsCollection`(OUT `RETURN_VALUE` INT, IN `ObjectName` VARCHAR(128))
BEGIN
  -- Objects_Views: the views of the object; Objects_Views_Properties: their columns, for the object and for the
  -- collections whose default child it is (ObjectSettings filters them by its own name).
  SELECT v.`ViewName`, v.`Descrip`, v.`ConnStringId`, v.`SqlSentence`, v.`OrderBy`, v.`NoFilter`, v.`Active`, v.`ShowAsGrid`, v.`IsDefault`, v.`WebApi_CanView`, v.`PrimaryKeys`
    FROM `Objects_Views` v
   WHERE v.`ObjectName` = ObjectName
   ORDER BY v.`IsDefault` DESC, v.`ViewName`;
  SELECT p.`ObjectName`, p.`ViewName`, p.`ObjectPropertyName`, p.`PropertyName`, p.`ObjectPath`, p.`Order`, p.`Label`
    FROM `Objects_Views_Properties` p
   WHERE p.`ObjectName` = ObjectName
      OR p.`ObjectName` IN (SELECT c.`ObjectName` FROM `Objects` c WHERE c.`ObjectChildName` = ObjectName)
   ORDER BY p.`ViewName`, p.`Order`;
  SET `RETURN_VALUE` = 1;
END$$

-- ObjectSettings._loadTemplatesCollection: Templates, Groups
CREATE PROCEDURE `pNet_LoadObjectTemplatesCollection`(OUT `RETURN_VALUE` INT, IN `ObjectName` VARCHAR(128))
BEGIN
  SELECT t.`TemplateId`, t.`ObjectName`, t.`TypeId`, t.`Descrip`, t.`Body`, t.`ViewName`, t.`WhereSentence`, t.`Header`, t.`Footer`, t.`Empty`, t.`ModuleClass`, t.`IsDefault`, t.`UserDefinedGroups`
    FROM `Objects_Templates` t
   WHERE t.`ObjectName` = ObjectName
   ORDER BY t.`IsDefault` DESC, t.`TemplateId`;
  SELECT g.`TemplateId`, g.`GroupField`, g.`Header`, g.`Footer`, g.`Order`, g.`OrderType`, g.`Label`, g.`UserDefault`
    FROM `Objects_Templates_Groups` g
    JOIN `Objects_Templates` t ON t.`TemplateId` = g.`TemplateId`
   WHERE t.`ObjectName` = ObjectName
   ORDER BY g.`TemplateId`, g.`Order`;
  SET `RETURN_VALUE` = 1;
END$$

-- Environment.DefaultTemplates
CREATE PROCEDURE `pNet_LoadDefaultTemplateTypes`(OUT `RETURN_VALUE` INT)
BEGIN
  SELECT t.`TypeId`, t.`Descrip`, t.`Body`, t.`Header`, t.`Footer`
    FROM `Templates_Types` t
   ORDER BY t.`TypeId`;
  SET `RETURN_VALUE` = 1;
END$$

-- ObjectSettings._LoadProcessCollection: Process, Params, Dependencies
CREATE PROCEDURE `pNet_LoadObjectProcessCollection`(OUT `RETURN_VALUE` INT, IN `ObjectName` VARCHAR(128))
BEGIN
  -- Process: the processes of the object with their menu; Params and Dependencies: their parameters and
  -- parameter dependencies.
  SELECT op.`ObjectName`, op.`ProcessName`, op.`MenuId`, op.`Order`, op.`SQLEnabled`, op.`SQLEnabledDescrip`, op.`EnabledProperty`, op.`EnabledValues`, op.`DisabledValues`,
         p.`AdminOnly`, p.`TypeId`, p.`ConfirmText`,
         (SELECT COUNT(*) FROM `Processes_Params` pp WHERE pp.`ProcessName` = op.`ProcessName`) AS `ParamCount`,
         p.`TargetId`, m.`IconCSSClass`, m.`IconImagePath`, m.`Descrip` AS `MenuText`, m.`Disabled` AS `MenuDisabled`, m.`ParentMenuId`,
         pm.`IconCSSClass` AS `ParentIconCSSClass`, pm.`IconImagePath` AS `ParentIconImagePath`, pm.`Descrip` AS `ParentMenuText`,
         op.`BagOnly`, op.`Defaults`, op.`ClearSelectionBag`, m.`IconMenuClass`, m.`TextMenuClass`
    FROM `Objects_Processes` op
    JOIN `Processes` p ON p.`ProcessName` = op.`ProcessName`
    LEFT JOIN `Menus` m ON m.`MenuId` = op.`MenuId`
    LEFT JOIN `Menus` pm ON pm.`MenuId` = m.`ParentMenuId`
   WHERE op.`ObjectName` = ObjectName
   ORDER BY op.`Order`, op.`ProcessName`;
  SELECT pp.*
    FROM `Processes_Params` pp
    JOIN `Objects_Processes` op ON op.`ProcessName` = pp.`ProcessName`
   WHERE op.`ObjectName` = ObjectName
   ORDER BY pp.`ProcessName`, pp.`PositionY`, pp.`PositionX`;
  SELECT pd.*
    FROM `Processes_Params_Dependencies` pd
    JOIN `Objects_Processes` op ON op.`ProcessName` = pd.`ProcessName`
   WHERE op.`ObjectName` = ObjectName;
  SET `RETURN_VALUE` = 1;
END$$

-- ObjectSettings._LoadReportCollection
CREATE PROCEDURE `pNet_LoadObjectReportsCollection`(OUT `RETURN_VALUE` INT, IN `ObjectName` VARCHAR(128))
BEGIN
  SELECT r.`ReportName`, r.`ReportDescrip`, r.`TypeId`, orp.`SqlEnabled`, orp.`SqlEnabledDescrip`, orp.`MaxRows`, orp.`EnabledProperty`, orp.`EnabledValues`, orp.`DisabledValues`,
         (SELECT COUNT(*) FROM `Reports_Params` rp WHERE rp.`ReportName` = r.`ReportName`) AS `ParamCount`,
         orp.`Order`, r.`CSSClass`, r.`ReportMode`, r.`ParamsTargetId`
    FROM `Objects_Reports` orp
    JOIN `Reports` r ON r.`ReportName` = orp.`ReportName`
   WHERE orp.`ObjectName` = ObjectName
   ORDER BY orp.`Order`, r.`ReportName`;
  SET `RETURN_VALUE` = 1;
END$$

-- Report.GetReportConfig: MaxRows read as int
CREATE PROCEDURE `pNet_getReportConfig`(OUT `RETURN_VALUE` INT, IN `ReportName` VARCHAR(128), IN `ObjectName` VARCHAR(128))
BEGIN
  SELECT r.`ReportName`, r.`ReportDescrip`, r.`TypeId`, r.`ReportMode`, r.`ParamsTargetId`, COALESCE(orp.`MaxRows`, 0) AS `MaxRows`,
         (SELECT COUNT(*) FROM `Reports_Params` rp WHERE rp.`ReportName` = r.`ReportName`) AS `ParamCount`
    FROM `Reports` r
    LEFT JOIN `Objects_Reports` orp ON orp.`ReportName` = r.`ReportName` AND orp.`ObjectName` = ObjectName
   WHERE r.`ReportName` = ReportName;
  SET `RETURN_VALUE` = 1;
END$$

-- ProcessConfig._LoadProcessDefinition: Processes, Params, Dependencies
CREATE PROCEDURE `pNet_LoadProcessDefinition`(OUT `RETURN_VALUE` INT, IN `ProcessName` VARCHAR(128))
BEGIN
  SELECT p.`ProcessName`, p.`ProcessDescrip`, p.`TypeId`, p.`JSforParams`, p.`ConfirmText`, p.`File`, p.`ClassName`, p.`MethodName`, p.`StoredName`, p.`TimeOut`, p.`ConnStringId`, p.`ExternalUrl`, p.`Code`, p.`PageTypeId`, p.`ObjectName`, p.`ObjectWhere`, p.`PageName`, p.`HelpId`, p.`TargetId`, p.`Defaults`, p.`ProcessFlowText`, p.`Auditable`, p.`AuditableErrors`, p.`AdminOnly`, p.`ConfirmOkText`, p.`CloseDialogOnOk`, p.`Refresh`, p.`RunButtonText`, p.`RunButtonIconName`, p.`ReturnTableNames`, p.`WebApi_CanView`, p.`LoadProcessName`, p.`GipeParams`, p.`LoadingMessage`, p.`BeforeExec`, p.`AfterExec`
    FROM `Processes` p
   WHERE p.`ProcessName` = ProcessName;
  SELECT pp.`ProcessName`, pp.`ParamName`, pp.`PositionX`, pp.`PositionY`, pp.`Width`, pp.`Height`, pp.`Hide`, pp.`Locked`, pp.`TypeId`, pp.`Mask`, pp.`SQlSentence`, pp.`SQLFilter`, pp.`Autoselect`, pp.`SQLDisplayField`, pp.`SQLValueField`, pp.`SQLObjectName`, pp.`SQLViewName`, pp.`SQLOfflineSentence`, pp.`SQLOfflineOrderBy`, pp.`WhereSentence`, pp.`Label`, pp.`DefaultValue`, pp.`DetachedFromProcess`, pp.`SearchFunction`, pp.`SearchCollection`, pp.`SearchWhere`, pp.`SearchReturnFields`, pp.`SecurityObject`, pp.`AllowNew`, pp.`AllowNewFunction`, pp.`AllowNewReturnFields`, pp.`TargetIdAllowNew`, pp.`AllowNewDefaults`, pp.`ObjNameLink`, pp.`ObjWhereLink`, pp.`ObjModeLink`, pp.`PageNameLink`, pp.`TargetIdLink`, pp.`ChatGPTSettingId`, pp.`Style`, pp.`CSSClass`, pp.`LabelStyle`, pp.`LabelCSSClass`, pp.`DecimalPlaces`, pp.`RootPath`, pp.`FormatString`, pp.`DirectTemplate`, pp.`Tag`, pp.`HelpId`, pp.`ConnStringId`, pp.`IsRequired`, pp.`IsRequiredMessage`, pp.`minValue`, pp.`minValueMessage`, pp.`maxValue`, pp.`maxValueMessage`, pp.`RegExp`, pp.`RegExpText`, pp.`SQLValidator`, pp.`ValidatorMessage`, pp.`OnChangeJsFunction`, pp.`OnChangeProcessName`, pp.`PlaceHolder`, pp.`WebComponent`, pp.`OfflineWebComponent`, pp.`IconClass`, pp.`IconName`, pp.`Separator`, pp.`ToolbarName`, pp.`CascadeDependencies`, pp.`RootPathType`, pp.`ParamTypeId`, pp.`ProcessParamTypeId`, pp.`IOTypeId`,
         pp.`ImageCompressionType`, pp.`ImageMaxWidth`, pp.`ImageMaxHeight`, pp.`ExtensionId`, pp.`Extensions`, pp.`HasDependencies`, pp.`HasDependingProperties`, pp.`ThrowDependenciesOnInvalid`, pp.`BarcodeReaders`, pp.`PageSize`, pp.`ComboAllowSave`, pp.`ComboAllowSave_Object`, pp.`ComboAllowSave_DisplayField`, pp.`ComboAllowSave_ValueField`, pp.`ComboAllowSave_Defaults`, pp.`ComboAllowSave_WarningMessage`, pp.`CustomPropName`, pp.`IsCustomControl`, pp.`ShowValuesInApi`, pp.`DescriptionInApi`
    FROM `Processes_Params` pp
   WHERE pp.`ProcessName` = ProcessName
   ORDER BY pp.`PositionY`, pp.`PositionX`, pp.`ParamName`;
  SELECT d.`ConnStringId`, d.`ProcessName`, d.`ParamName`, d.`SQLValue`, d.`SQLComboSentence`, d.`SQLComboFilter`, d.`SQLEnabled`, d.`EnabledValues`, d.`DisabledValues`, d.`SQLVisible`, d.`VisibleValues`, d.`HiddenValues`, d.`SQLClass`, d.`SQLRequired`, d.`RequiredValues`, d.`NotRequiredValues`, d.`PropertyValue`, d.`CusPropName`, d.`SQLCustomProperty`, d.`SQLLabel`, d.`DependingParamName`
    FROM `Processes_Params_Dependencies` d
   WHERE d.`ProcessName` = ProcessName;
  SET `RETURN_VALUE` = 1;
END$$

-- WebHooks.ProcessWebHookConfig: the webhook's Origin, ProcessName and ReturnsOnlyData; a webhook that
-- requires authorization is found only by a call that carries it
CREATE PROCEDURE `pNet_CheckWebHook`(OUT `RETURN_VALUE` INT, IN `WebHookId` VARCHAR(128), IN `RequiresAuthorization` TINYINT(1))
BEGIN
  SELECT w.`Origin`, w.`ProcessName`, w.`ReturnsOnlyData`
    FROM `WebHooks` w
   WHERE w.`WebHookId` = WebHookId AND (w.`RequiresAuthorization` = 0 OR COALESCE(RequiresAuthorization, 0) = 1);
  SET `RETURN_VALUE` = 1;
END$$

-- ReportsSettings._LoadReportDefinition: reports, params, dependencies
CREATE PROCEDURE `pNet_LoadReportDefinition`(OUT `RETURN_VALUE` INT, IN `ReportName` VARCHAR(128))
BEGIN
  SELECT r.`ReportName`, r.`ReportDescrip`, r.`TypeId`, r.`ReportPath`, r.`AdditionalWhere`, r.`NoFilter`, (SELECT COUNT(*) FROM `Reports_Params` rp WHERE rp.`ReportName` = r.`ReportName`) AS `ParamCount`,
         COALESCE((SELECT MIN(orp.`Order`) FROM `Objects_Reports` orp WHERE orp.`ReportName` = r.`ReportName`), 0) AS `Order`,
         r.`CSSClass`, r.`ReportMode`, r.`ParamsTargetId`, r.`LoadProcessName`, r.`FilterReportReplacingSentence`, r.`UseTLS1_2`
    FROM `Reports` r
   WHERE r.`ReportName` = ReportName;
  SELECT rp.`ReportName`, rp.`ParamName`, rp.`PositionX`, rp.`PositionY`, rp.`Width`, rp.`Height`, rp.`Hide`, rp.`Locked`, rp.`TypeId`, rp.`Mask`, rp.`SQlSentence`, rp.`SQLFilter`, rp.`Autoselect`, rp.`SQLDisplayField`, rp.`SQLValueField`, rp.`SQLObjectName`, rp.`SQLViewName`, rp.`SQLOfflineSentence`, rp.`SQLOfflineOrderBy`, rp.`WhereSentence`, rp.`Label`, rp.`DefaultValue`, rp.`DetachedFromProcess`, rp.`SearchFunction`, rp.`SearchCollection`, rp.`SearchWhere`, rp.`SearchReturnFields`, rp.`SecurityObject`, rp.`AllowNew`, rp.`AllowNewFunction`, rp.`AllowNewReturnFields`, rp.`TargetIdAllowNew`, rp.`AllowNewDefaults`, rp.`ObjNameLink`, rp.`ObjWhereLink`, rp.`ObjModeLink`, rp.`PageNameLink`, rp.`TargetIdLink`, rp.`ChatGPTSettingId`, rp.`Style`, rp.`CSSClass`, rp.`LabelStyle`, rp.`LabelCSSClass`, rp.`DecimalPlaces`, rp.`RootPath`, rp.`FormatString`, rp.`DirectTemplate`, rp.`Tag`, rp.`HelpId`, rp.`ConnStringId`, rp.`IsRequired`, rp.`IsRequiredMessage`, rp.`minValue`, rp.`minValueMessage`, rp.`maxValue`, rp.`maxValueMessage`, rp.`RegExp`, rp.`RegExpText`, rp.`SQLValidator`, rp.`ValidatorMessage`, rp.`OnChangeJsFunction`, rp.`OnChangeProcessName`, rp.`PlaceHolder`, rp.`WebComponent`, rp.`OfflineWebComponent`, rp.`IconClass`, rp.`IconName`, rp.`Separator`, rp.`ToolbarName`, rp.`CascadeDependencies`, rp.`RootPathType`,
         rp.`ImageCompressionType`, rp.`ImageMaxWidth`, rp.`ImageMaxHeight`, rp.`ExtensionId`, rp.`Extensions`, rp.`HasDependencies`, rp.`HasDependingProperties`, rp.`ThrowDependenciesOnInvalid`, rp.`BarcodeReaders`, rp.`PageSize`, rp.`ComboAllowSave`, rp.`ComboAllowSave_Object`, rp.`ComboAllowSave_DisplayField`, rp.`ComboAllowSave_ValueField`, rp.`ComboAllowSave_Defaults`, rp.`ComboAllowSave_WarningMessage`, rp.`CustomPropName`, rp.`IsCustomControl`
    FROM `Reports_Params` rp
   WHERE rp.`ReportName` = ReportName
   ORDER BY rp.`PositionY`, rp.`PositionX`, rp.`ParamName`;
  SELECT d.`ConnStringId`, d.`ReportName`, d.`ParamName`, d.`SQLValue`, d.`SQLComboSentence`, d.`SQLComboFilter`, d.`SQLEnabled`, d.`EnabledValues`, d.`DisabledValues`, d.`SQLVisible`, d.`VisibleValues`, d.`HiddenValues`, d.`SQLClass`, d.`SQLRequired`, d.`RequiredValues`, d.`NotRequiredValues`, d.`PropertyValue`, d.`CusPropName`, d.`SQLCustomProperty`, d.`SQLLabel`, d.`DependingParamName`
    FROM `Reports_Params_Dependencies` d
   WHERE d.`ReportName` = ReportName;
  SET `RETURN_VALUE` = 1;
END$$

-- ObjectSettings._LoadSearchSettings: Filter, FilterProperties, FilterDependenciesProperties
CREATE PROCEDURE `pNet_LoadFilters`(OUT `RETURN_VALUE` INT, IN `CollectionName` VARCHAR(128))
BEGIN
  -- Filter: the filters of the collection (or of its default child); FilterProperties and
  -- FilterDependenciesProperties: their properties and dependencies.
  SELECT f.`SearchId`, f.`Name`, f.`IsDefault`, f.`Type`, f.`ObjectName`, f.`Generic`
    FROM `Objects_Search` f
   WHERE f.`ObjectName` = CollectionName
      OR f.`ObjectName` IN (SELECT o.`ObjectChildName` FROM `Objects` o WHERE o.`ObjectName` = CollectionName)
   ORDER BY f.`IsDefault` DESC, f.`Name`;
  SELECT fp.`SearchId`, fp.`ObjectName`, fp.`Label`, fp.`ObjectPath`, fp.`Order`, fp.`PropertyName`, fp.`PropertySearchType`, fp.`WebComponent`, fp.`DefaultSize`
    FROM `Objects_Search_Properties` fp
    JOIN `Objects_Search` f ON f.`SearchId` = fp.`SearchId`
   WHERE f.`ObjectName` = CollectionName
      OR f.`ObjectName` IN (SELECT o.`ObjectChildName` FROM `Objects` o WHERE o.`ObjectName` = CollectionName)
   ORDER BY fp.`SearchId`, fp.`Order`;
  SELECT fd.`SearchId`, fd.`PropertyName`, fd.`DependingPropertyName`, fd.`DependingObjectName`, fd.`SQLComboSentence`, fd.`SQLComboFilter`, fd.`ConnStringId`, fd.`ObjectName`
    FROM `Objects_Search_Dependencies` fd
    JOIN `Objects_Search` f ON f.`SearchId` = fd.`SearchId`
   WHERE f.`ObjectName` = CollectionName
      OR f.`ObjectName` IN (SELECT o.`ObjectChildName` FROM `Objects` o WHERE o.`ObjectName` = CollectionName);
  SET `RETURN_VALUE` = 1;
END$$

-- Sys.GetFilters: Types, PropertyTypes
CREATE PROCEDURE `pNet_LoadSearchTypesDefinition`(OUT `RETURN_VALUE` INT)
BEGIN
  SELECT t.`TypeId`, t.`Descrip` FROM `Search_Types` t ORDER BY t.`TypeId`;
  SELECT pt.`TypeId`, pt.`PropertySearchType`, pt.`Descrip` FROM `Search_Property_Types` pt ORDER BY pt.`TypeId`, pt.`PropertySearchType`;
  SET `RETURN_VALUE` = 1;
END$$

-- List.LoadPresets
CREATE PROCEDURE `pNet_LoadPresets`(OUT `RETURN_VALUE` INT, IN `CollectionName` VARCHAR(128))
BEGIN
  SELECT p.`PresetName`, p.`Title`, p.`ObjectName`, p.`IconClass`, p.`CSSClass`, p.`TitleClass`, p.`Order`
    FROM `Objects_Presets` p
   WHERE p.`CollectionName` = CollectionName
   ORDER BY p.`Order`;
  SET `RETURN_VALUE` = 1;
END$$

-- Search.GetSearchCriterias / GetSearchCriteriasBySearchId: filters, detail
CREATE PROCEDURE `pNet_LoadUserSearchCriterias`(OUT `RETURN_VALUE` INT, IN `UserId` VARCHAR(128), IN `ObjectName` VARCHAR(128), IN `SearchId` VARCHAR(128))
BEGIN
  -- filters: the user's enabled filters of the object (or the one named by SearchId); detail: their properties.
  SELECT f.`SearchId`, f.`Generic`, f.`ObjectName`, f.`Name` AS `Descrip`, f.`CSSClass`, f.`FilterSqlSentence` AS `SqlSentence`
    FROM `Objects_Search` f
    LEFT JOIN `Users_Search_Settings` us ON us.`SearchId` = f.`SearchId` AND us.`UserId` = UserId
   WHERE (SearchId IS NULL OR f.`SearchId` = SearchId)
     AND (ObjectName IS NULL OR f.`ObjectName` = ObjectName)
     AND COALESCE(us.`Enabled`, 1) = 1
   ORDER BY COALESCE(us.`Order`, 0), f.`Name`;
  SELECT fp.`SearchId`, fp.`ObjectName`, fp.`PropertyName`, fp.`ObjectPath`, fp.`Order`, fp.`Label`, fp.`PropertySearchType`
    FROM `Objects_Search_Properties` fp
    JOIN `Objects_Search` f ON f.`SearchId` = fp.`SearchId`
   WHERE (SearchId IS NULL OR f.`SearchId` = SearchId)
     AND (ObjectName IS NULL OR f.`ObjectName` = ObjectName)
   ORDER BY fp.`SearchId`, fp.`Order`;
  SET `RETURN_VALUE` = 1;
END$$

-- Search.GetUserSearchCriteriaSettings
CREATE PROCEDURE `pNet_LoadUserSearchCriteriasSettings`(OUT `RETURN_VALUE` INT, IN `UserId` VARCHAR(128))
BEGIN
  SELECT f.`ObjectName`, f.`SearchId`, f.`Name` AS `Descrip`, f.`CSSClass`, COALESCE(us.`Enabled`, 1) AS `Enabled`
    FROM `Objects_Search` f
    LEFT JOIN `Users_Search_Settings` us ON us.`SearchId` = f.`SearchId` AND us.`UserId` = UserId
   ORDER BY COALESCE(us.`Order`, 0), f.`Name`;
  SET `RETURN_VALUE` = 1;
END$$

-- Search.SaveUserSearchCriteriaCheck
CREATE PROCEDURE `pNet_SaveUserSearchCriteriasChecked`(OUT `RETURN_VALUE` INT, IN `UserId` VARCHAR(128), IN `SearchId` VARCHAR(128), IN `Enabled` TINYINT(1))
BEGIN
  INSERT INTO `Users_Search_Settings` (`UserId`, `SearchId`, `Enabled`) VALUES (UserId, SearchId, COALESCE(Enabled, 0))
  ON DUPLICATE KEY UPDATE `Enabled` = VALUES(`Enabled`);
  SET `RETURN_VALUE` = 1;
END$$

-- Search.SaveUserSearchCriteriaOrder
CREATE PROCEDURE `pNet_SaveUserSearchCriteriasOrder`(OUT `RETURN_VALUE` INT, IN `UserId` VARCHAR(128), IN `OrderedObjects` LONGTEXT)
BEGIN
  -- OrderedObjects: JSON array of {Key: SearchId, Value} in order (the SQL Server procedure takes a table-valued parameter).
  IF JSON_VALID(OrderedObjects) THEN
    INSERT INTO `Users_Search_Settings` (`UserId`, `SearchId`, `Order`)
    SELECT UserId, j.`SearchId`, j.`n`
      FROM JSON_TABLE(OrderedObjects, '$[*]' COLUMNS (`n` FOR ORDINALITY, `SearchId` VARCHAR(128) PATH '$.Key')) j
    ON DUPLICATE KEY UPDATE `Order` = VALUES(`Order`);
  ELSEIF OrderedObjects IS NOT NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'OrderedObjects is not a JSON array';
  END IF;
  SET `RETURN_VALUE` = 1;
END$$

-- List.LoadUserSavedSearches
CREATE PROCEDURE `pNet_LoadUserSearchValues`(OUT `RETURN_VALUE` INT, IN `UserId` VARCHAR(128), IN `CollectionName` VARCHAR(128))
BEGIN
  SELECT v.`Id`, v.`SearchId`, v.`Name`, v.`Values`, v.`Generic`
    FROM `Users_Search_Values` v
   WHERE v.`UserId` = UserId AND v.`CollectionName` = CollectionName
   ORDER BY v.`Name`;
  SET `RETURN_VALUE` = 1;
END$$

-- Search.GetSqlFilter: keeps the filter's SQL
CREATE PROCEDURE `pNet_SaveSearchCriteria`(OUT `RETURN_VALUE` INT, IN `SearchId` VARCHAR(128), IN `FilterSqlSentence` LONGTEXT)
BEGIN
  UPDATE `Objects_Search` f SET f.`FilterSqlSentence` = FilterSqlSentence WHERE f.`SearchId` = SearchId;
  SET `RETURN_VALUE` = 1;
END$$

-- Sys.saveFilter: reads SearchId back
CREATE PROCEDURE `pNet_SaveObjects_Search`(OUT `RETURN_VALUE` INT, INOUT `SearchId` VARCHAR(128), IN `FilterDescrip` VARCHAR(4000), IN `ObjectName` VARCHAR(128), IN `Type` VARCHAR(128), IN `Generic` TINYINT(1), IN `UserId` VARCHAR(128), IN `FilterFields` LONGTEXT)
BEGIN
  -- SearchId NULL makes a new filter and returns its id. FilterFields: JSON array of {ObjectName, PropertyName,
  -- ObjectPath, Order, Label, PropertySearchType, Size} (the SQL Server procedure takes a table-valued parameter).
  IF SearchId IS NULL THEN
    SET SearchId = UUID();
  END IF;
  INSERT INTO `Objects_Search` (`SearchId`, `Name`, `ObjectName`, `Type`, `Generic`, `UserId`)
  VALUES (SearchId, FilterDescrip, ObjectName, Type, COALESCE(Generic, 0), UserId)
  ON DUPLICATE KEY UPDATE `Name` = VALUES(`Name`), `ObjectName` = VALUES(`ObjectName`), `Type` = VALUES(`Type`), `Generic` = VALUES(`Generic`);
  IF JSON_VALID(FilterFields) THEN
    DELETE sp FROM `Objects_Search_Properties` sp WHERE sp.`SearchId` = SearchId;
    INSERT INTO `Objects_Search_Properties` (`SearchId`, `ObjectName`, `PropertyName`, `ObjectPath`, `Order`, `Label`, `PropertySearchType`, `DefaultSize`)
    SELECT SearchId, j.`o`, j.`p`, j.`path`, COALESCE(j.`n`, 0), j.`l`, j.`t`, COALESCE(j.`s`, 0)
      FROM JSON_TABLE(FilterFields, '$[*]' COLUMNS (`o` VARCHAR(128) PATH '$.ObjectName', `p` VARCHAR(128) PATH '$.PropertyName',
                                                  `path` TEXT PATH '$.ObjectPath', `n` INT PATH '$.Order', `l` TEXT PATH '$.Label',
                                                  `t` VARCHAR(128) PATH '$.PropertySearchType', `s` INT PATH '$.Size')) j;
  ELSEIF FilterFields IS NOT NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'FilterFields is not a JSON array';
  END IF;
  SET `RETURN_VALUE` = 1;
END$$

-- Sys.saveView
CREATE PROCEDURE `pNet_SaveView`(OUT `RETURN_VALUE` INT, IN `ObjectName` VARCHAR(128), IN `ViewName` VARCHAR(128), IN `Descrip` VARCHAR(4000), IN `ViewSQL` LONGTEXT, IN `ViewFields` LONGTEXT)
BEGIN
  -- ViewFields: JSON array of {ObjectName, PropertyName, ObjectPath, Order, Label} (the SQL Server procedure takes a
  -- table-valued parameter).
  INSERT INTO `Objects_Views` (`ObjectName`, `ViewName`, `Descrip`, `SqlSentence`)
  VALUES (ObjectName, ViewName, Descrip, ViewSQL)
  ON DUPLICATE KEY UPDATE `Descrip` = VALUES(`Descrip`), `SqlSentence` = VALUES(`SqlSentence`);
  IF JSON_VALID(ViewFields) THEN
    DELETE vp FROM `Objects_Views_Properties` vp WHERE vp.`ObjectName` = ObjectName AND vp.`ViewName` = ViewName;
    INSERT INTO `Objects_Views_Properties` (`ObjectName`, `ViewName`, `ObjectPropertyName`, `PropertyName`, `ObjectPath`, `Order`, `Label`)
    SELECT ObjectName, ViewName, j.`o`, j.`p`, j.`path`, COALESCE(j.`n`, 0), j.`l`
      FROM JSON_TABLE(ViewFields, '$[*]' COLUMNS (`o` VARCHAR(128) PATH '$.ObjectName', `p` VARCHAR(128) PATH '$.PropertyName',
                                                `path` TEXT PATH '$.ObjectPath', `n` INT PATH '$.Order', `l` TEXT PATH '$.Label')) j;
  ELSEIF ViewFields IS NOT NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'ViewFields is not a JSON array';
  END IF;
  SET `RETURN_VALUE` = 1;
END$$

-- Sys.CreateObject
CREATE PROCEDURE `pNet_CreateObject`(OUT `RETURN_VALUE` INT, IN `ObjectName` VARCHAR(128), IN `Descrip` VARCHAR(4000), IN `CollectionName` VARCHAR(128), IN `CollectionDescrip` VARCHAR(4000), IN `OriginName` VARCHAR(128), IN `NewOriginName` VARCHAR(128), IN `ConnectionStringId` VARCHAR(128), IN `Schema` VARCHAR(128), IN `ViewKeys` VARCHAR(4000), IN `IconName` VARCHAR(4000))
BEGIN
  -- Creates the entity ObjectName on table OriginName (or NewOriginName) and, when CollectionName is given, its
  -- collection; returns the new rows.
  INSERT INTO `Objects` (`ObjectName`, `Iscollection`, `TableName`, `Schema`, `Descrip`, `ConnStringID`, `ViewKeys`, `IconName`, `InsertType`, `UpdateType`, `DeleteType`)
  VALUES (ObjectName, 0, COALESCE(NULLIF(NewOriginName, ''), OriginName), Schema, Descrip, NULLIF(ConnectionStringId, ''), ViewKeys, IconName, 'standard', 'standard', 'standard');
  IF COALESCE(CollectionName, '') <> '' THEN
    INSERT INTO `Objects` (`ObjectName`, `Iscollection`, `ObjectChildName`, `TableName`, `Schema`, `Descrip`, `ConnStringID`, `IconName`, `InsertType`, `UpdateType`, `DeleteType`, `CanDelete`)
    VALUES (CollectionName, 1, ObjectName, COALESCE(NULLIF(NewOriginName, ''), OriginName), Schema, CollectionDescrip, NULLIF(ConnectionStringId, ''), IconName, 'standard', 'standard', 'standard', 0);
  END IF;
  SELECT o.`ObjectName`, o.`Iscollection`, o.`ObjectChildName`, o.`TableName`, o.`Descrip`
    FROM `Objects` o
   WHERE o.`ObjectName` IN (ObjectName, CollectionName);
  SET `RETURN_VALUE` = 1;
END$$

-- Sys.UpdateObject
CREATE PROCEDURE `pNet_UpdateObject`(OUT `RETURN_VALUE` INT, IN `ObjectName` VARCHAR(128), IN `Descrip` VARCHAR(4000), IN `TableName` VARCHAR(128), IN `Schema` VARCHAR(128), IN `ConnStringID` VARCHAR(128), IN `ViewKeys` VARCHAR(4000), IN `IconName` VARCHAR(4000), IN `OrderBy` LONGTEXT, IN `WhereSentence` LONGTEXT, IN `Active` TINYINT(1))
BEGIN
  UPDATE `Objects` o
     SET o.`Descrip` = COALESCE(Descrip, o.`Descrip`), o.`TableName` = COALESCE(TableName, o.`TableName`), o.`Schema` = COALESCE(Schema, o.`Schema`),
         o.`ConnStringID` = COALESCE(ConnStringID, o.`ConnStringID`), o.`ViewKeys` = COALESCE(ViewKeys, o.`ViewKeys`), o.`IconName` = COALESCE(IconName, o.`IconName`),
         o.`OrderBy` = COALESCE(OrderBy, o.`OrderBy`), o.`WhereSentence` = COALESCE(WhereSentence, o.`WhereSentence`), o.`Active` = COALESCE(Active, o.`Active`)
   WHERE o.`ObjectName` = ObjectName;
  SET `RETURN_VALUE` = 1;
END$$

-- SysProcess.CloneObject
CREATE PROCEDURE `pNet_CloneObject`(OUT `RETURN_VALUE` INT, IN `ObjID` VARCHAR(128), IN `NewObjID` VARCHAR(128), IN `NewObjDescrip` VARCHAR(4000), IN `NewCollectionID` VARCHAR(128), IN `NewCollectionDescrip` VARCHAR(4000), IN `Relationships` TINYINT(1), IN `Properties` TINYINT(1), IN `PropertiesDependencies` TINYINT(1), IN `Views` TINYINT(1), IN `Templates` TINYINT(1), IN `Presets` TINYINT(1), IN `Search` TINYINT(1), IN `ImageSettings` TINYINT(1), IN `DocumentSettings` TINYINT(1))
BEGIN
  -- Copies the object ObjID as NewObjID (and, when NewCollectionID is given, a collection of it) with the parts asked for.
  INSERT INTO `Objects` (`ObjectName`, `Descrip`, `ObjectChildName`, `Iscollection`, `TableName`, `Schema`, `WhereSentence`, `ConfigDB`, `OrderBy`, `AIDescrip`, `IconName`, `IconCssClass`, `ImagePath`, `UniqueIdentifierField`, `ShowDefaultMenu`, `DefaultPageSize`, `ParsedDescrip`, `Auditable`, `AuditableErrors`, `Active`, `TransactionOn`, `CanInsert`, `CanUpdate`, `CanDelete`, `CanView`, `InsertType`, `UpdateType`, `DeleteType`, `InsertProcessName`, `UpdateProcessName`, `DeleteProcessName`, `BeforeInsert`, `AfterInsert`, `BeforeUpdate`, `AfterUpdate`, `BeforeDelete`, `AfterDelete`, `LoadProcessName`, `HelpId`, `OverrideObjectName`, `OverrideObjectWhere`, `NavigateNodeId`, `Clonable`, `ViewKeys`, `IgnoreDBRequired`, `FriendlyURL`, `DeleteConfirm`, `ConfirmOkText`, `WebAPI_CanView`, `WebAPI_CanViewCollection`, `WebAPI_CanInsert`, `WebAPI_CanEdit`, `WebAPI_CanDelete`, `WebAPI_CanPrint`, `Offline`, `ConnStringID`)
  SELECT NewObjID, NewObjDescrip, o.`ObjectChildName`, o.`Iscollection`, o.`TableName`, o.`Schema`, o.`WhereSentence`, o.`ConfigDB`, o.`OrderBy`, o.`AIDescrip`, o.`IconName`, o.`IconCssClass`, o.`ImagePath`, o.`UniqueIdentifierField`, o.`ShowDefaultMenu`, o.`DefaultPageSize`, o.`ParsedDescrip`, o.`Auditable`, o.`AuditableErrors`, o.`Active`, o.`TransactionOn`, o.`CanInsert`, o.`CanUpdate`, o.`CanDelete`, o.`CanView`, o.`InsertType`, o.`UpdateType`, o.`DeleteType`, o.`InsertProcessName`, o.`UpdateProcessName`, o.`DeleteProcessName`, o.`BeforeInsert`, o.`AfterInsert`, o.`BeforeUpdate`, o.`AfterUpdate`, o.`BeforeDelete`, o.`AfterDelete`, o.`LoadProcessName`, o.`HelpId`, o.`OverrideObjectName`, o.`OverrideObjectWhere`, o.`NavigateNodeId`, o.`Clonable`, o.`ViewKeys`, o.`IgnoreDBRequired`, o.`FriendlyURL`, o.`DeleteConfirm`, o.`ConfirmOkText`, o.`WebAPI_CanView`, o.`WebAPI_CanViewCollection`, o.`WebAPI_CanInsert`, o.`WebAPI_CanEdit`, o.`WebAPI_CanDelete`, o.`WebAPI_CanPrint`, o.`Offline`, o.`ConnStringID` FROM `Objects` o WHERE o.`ObjectName` = ObjID;
  IF COALESCE(NewCollectionID, '') <> '' THEN
    INSERT INTO `Objects` (`ObjectName`, `Descrip`, `Iscollection`, `ObjectChildName`, `TableName`, `Schema`, `ConfigDB`, `ConnStringID`, `InsertType`, `UpdateType`, `DeleteType`, `CanDelete`)
    SELECT NewCollectionID, NewCollectionDescrip, 1, NewObjID, o.`TableName`, o.`Schema`, o.`ConfigDB`, o.`ConnStringID`, o.`InsertType`, o.`UpdateType`, o.`DeleteType`, 0
      FROM `Objects` o WHERE o.`ObjectName` = ObjID;
  END IF;
  IF Properties THEN
    INSERT INTO `Objects_Properties` (`ObjectName`, `PropertyName`, `TypeId`, `PositionX`, `PositionY`, `Width`, `Height`, `Hide`, `ClientReadOnly`, `FormDisplay`, `SearchTypes`, `DefaultSearchType`, `Mask`, `SQlSentence`, `SQLEditSentence`, `SQLFilter`, `Autoselect`, `SQLDisplayField`, `SQLValueField`, `SQLObjectName`, `SQLViewName`, `SQLOfflineSentence`, `SQLOfflineOrderBy`, `DirectTemplate`, `WhereSentence`, `Label`, `Locked`, `DefaultValue`, `PersistDefaultValue`, `IgnoreDBDefaultValue`, `DetachedFromDB`, `SearchFunction`, `SearchCollection`, `SearchWhere`, `SearchReturnFields`, `SecurityObject`, `AllowNew`, `AllowNewFunction`, `AllowNewReturnFields`, `AllowNewDefaults`, `ObjNameLink`, `ObjWhereLink`, `ObjModeLink`, `PageNameLink`, `TargetIdLink`, `TargetIdAllowNew`, `ChatGPTSettingId`, `Style`, `CSSClass`, `LabelStyle`, `LabelCSSClass`, `DecimalPlaces`, `RootPath`, `FormatString`, `Tag`, `HelpId`, `ConnStringId`, `IsRequired`, `IsRequiredMessage`, `minValue`, `minValueMessage`, `maxValue`, `maxValueMessage`, `RegExp`, `RegExpText`, `SQLValidator`, `ValidatorMessage`, `OnChangeJsFunction`, `OnChangeProcessName`, `PlaceHolder`, `WebComponent`, `OfflineWebComponent`, `IconClass`, `IconName`, `Separator`, `AutoIncrementFunction`, `AutoIncrement`, `CascadeDependencies`, `RootPathType`, `PageSize`, `ImageCompressionType`, `ImageMaxWidth`, `ImageMaxHeight`, `Offline`, `ExtensionId`, `Extensions`, `HasDependencies`, `HasDependingProperties`, `ThrowDependenciesOnInvalid`, `BarcodeReaders`, `ToolbarName`, `ComboAllowSave`, `ComboAllowSave_Object`, `ComboAllowSave_DisplayField`, `ComboAllowSave_ValueField`, `ComboAllowSave_Defaults`, `ComboAllowSave_WarningMessage`, `CustomPropName`, `IsCustomControl`, `ShowValuesInApi`, `DescriptionInApi`)
  SELECT NewObjID, x.`PropertyName`, x.`TypeId`, x.`PositionX`, x.`PositionY`, x.`Width`, x.`Height`, x.`Hide`, x.`ClientReadOnly`, x.`FormDisplay`, x.`SearchTypes`, x.`DefaultSearchType`, x.`Mask`, x.`SQlSentence`, x.`SQLEditSentence`, x.`SQLFilter`, x.`Autoselect`, x.`SQLDisplayField`, x.`SQLValueField`, x.`SQLObjectName`, x.`SQLViewName`, x.`SQLOfflineSentence`, x.`SQLOfflineOrderBy`, x.`DirectTemplate`, x.`WhereSentence`, x.`Label`, x.`Locked`, x.`DefaultValue`, x.`PersistDefaultValue`, x.`IgnoreDBDefaultValue`, x.`DetachedFromDB`, x.`SearchFunction`, x.`SearchCollection`, x.`SearchWhere`, x.`SearchReturnFields`, x.`SecurityObject`, x.`AllowNew`, x.`AllowNewFunction`, x.`AllowNewReturnFields`, x.`AllowNewDefaults`, x.`ObjNameLink`, x.`ObjWhereLink`, x.`ObjModeLink`, x.`PageNameLink`, x.`TargetIdLink`, x.`TargetIdAllowNew`, x.`ChatGPTSettingId`, x.`Style`, x.`CSSClass`, x.`LabelStyle`, x.`LabelCSSClass`, x.`DecimalPlaces`, x.`RootPath`, x.`FormatString`, x.`Tag`, x.`HelpId`, x.`ConnStringId`, x.`IsRequired`, x.`IsRequiredMessage`, x.`minValue`, x.`minValueMessage`, x.`maxValue`, x.`maxValueMessage`, x.`RegExp`, x.`RegExpText`, x.`SQLValidator`, x.`ValidatorMessage`, x.`OnChangeJsFunction`, x.`OnChangeProcessName`, x.`PlaceHolder`, x.`WebComponent`, x.`OfflineWebComponent`, x.`IconClass`, x.`IconName`, x.`Separator`, x.`AutoIncrementFunction`, x.`AutoIncrement`, x.`CascadeDependencies`, x.`RootPathType`, x.`PageSize`, x.`ImageCompressionType`, x.`ImageMaxWidth`, x.`ImageMaxHeight`, x.`Offline`, x.`ExtensionId`, x.`Extensions`, x.`HasDependencies`, x.`HasDependingProperties`, x.`ThrowDependenciesOnInvalid`, x.`BarcodeReaders`, x.`ToolbarName`, x.`ComboAllowSave`, x.`ComboAllowSave_Object`, x.`ComboAllowSave_DisplayField`, x.`ComboAllowSave_ValueField`, x.`ComboAllowSave_Defaults`, x.`ComboAllowSave_WarningMessage`, x.`CustomPropName`, x.`IsCustomControl`, x.`ShowValuesInApi`, x.`DescriptionInApi` FROM `Objects_Properties` x WHERE x.`ObjectName` = ObjID;
  END IF;
  IF PropertiesDependencies THEN
    INSERT INTO `Objects_Properties_Dependencies` (`ObjectName`, `PropertyName`, `DependingPropertyName`, `ConnStringId`, `SQLValue`, `SQLComboSentence`, `SQLComboFilter`, `SQLEnabled`, `EnabledValues`, `DisabledValues`, `SQLVisible`, `VisibleValues`, `HiddenValues`, `SQLClass`, `SQLRequired`, `RequiredValues`, `NotRequiredValues`, `PropertyValue`, `CusPropName`, `SQLCustomProperty`, `SQLLabel`)
  SELECT NewObjID, x.`PropertyName`, x.`DependingPropertyName`, x.`ConnStringId`, x.`SQLValue`, x.`SQLComboSentence`, x.`SQLComboFilter`, x.`SQLEnabled`, x.`EnabledValues`, x.`DisabledValues`, x.`SQLVisible`, x.`VisibleValues`, x.`HiddenValues`, x.`SQLClass`, x.`SQLRequired`, x.`RequiredValues`, x.`NotRequiredValues`, x.`PropertyValue`, x.`CusPropName`, x.`SQLCustomProperty`, x.`SQLLabel` FROM `Objects_Properties_Dependencies` x WHERE x.`ObjectName` = ObjID;
  END IF;
  IF Relationships THEN
    INSERT INTO `Objects_Relations` (`ObjectName`, `ChildCollection`, `ShowInMenu`, `ShowInAnalysis`, `ObjectDefaults`, `ObjectRelation`, `OneToOneRelation`, `RemoveOnDelete`, `SQLEnabled`, `SQLEnabledDescrip`)
  SELECT NewObjID, x.`ChildCollection`, x.`ShowInMenu`, x.`ShowInAnalysis`, x.`ObjectDefaults`, x.`ObjectRelation`, x.`OneToOneRelation`, x.`RemoveOnDelete`, x.`SQLEnabled`, x.`SQLEnabledDescrip` FROM `Objects_Relations` x WHERE x.`ObjectName` = ObjID;
  END IF;
  IF Views THEN
    INSERT INTO `Objects_Views` (`ObjectName`, `ViewName`, `Descrip`, `ConnStringId`, `SqlSentence`, `OrderBy`, `NoFilter`, `Active`, `ShowAsGrid`, `IsDefault`, `WebApi_CanView`, `PrimaryKeys`)
  SELECT NewObjID, x.`ViewName`, x.`Descrip`, x.`ConnStringId`, x.`SqlSentence`, x.`OrderBy`, x.`NoFilter`, x.`Active`, x.`ShowAsGrid`, x.`IsDefault`, x.`WebApi_CanView`, x.`PrimaryKeys` FROM `Objects_Views` x WHERE x.`ObjectName` = ObjID;
    INSERT INTO `Objects_Views_Properties` (`ObjectName`, `ViewName`, `ObjectPropertyName`, `PropertyName`, `ObjectPath`, `Order`, `Label`)
  SELECT NewObjID, x.`ViewName`, x.`ObjectPropertyName`, x.`PropertyName`, x.`ObjectPath`, x.`Order`, x.`Label` FROM `Objects_Views_Properties` x WHERE x.`ObjectName` = ObjID;
  END IF;
  IF Templates THEN
    INSERT INTO `Objects_Templates` (`TemplateId`, `ObjectName`, `TypeId`, `Descrip`, `Body`, `ViewName`, `WhereSentence`, `Header`, `Footer`, `Empty`, `ModuleClass`, `IsDefault`, `UserDefinedGroups`)
    SELECT CONCAT(NewObjID, '-', t.`TemplateId`), NewObjID, t.`TypeId`, t.`Descrip`, t.`Body`, t.`ViewName`, t.`WhereSentence`, t.`Header`, t.`Footer`, t.`Empty`, t.`ModuleClass`, t.`IsDefault`, t.`UserDefinedGroups`
      FROM `Objects_Templates` t WHERE t.`ObjectName` = ObjID;
  END IF;
  IF ImageSettings THEN
    INSERT INTO `Objects_Images_Settings` (`ObjectName`, `ERPObjectName`, `KeyProperty`, `Path`, `MaximumSize`, `DefaultCategoryId`, `DownloadBDName`, `CreateObjectIDFolder`)
  SELECT NewObjID, x.`ERPObjectName`, x.`KeyProperty`, x.`Path`, x.`MaximumSize`, x.`DefaultCategoryId`, x.`DownloadBDName`, x.`CreateObjectIDFolder` FROM `Objects_Images_Settings` x WHERE x.`ObjectName` = ObjID;
  END IF;
  IF DocumentSettings THEN
    INSERT INTO `Documents_Objects_Config` (`ObjectName`, `ERPObjectName`, `ObjectPK`, `Path`, `TypeId`, `MaximumSize`, `DownloadBDName`, `CreateObjectIDFolder`)
  SELECT NewObjID, x.`ERPObjectName`, x.`ObjectPK`, x.`Path`, x.`TypeId`, x.`MaximumSize`, x.`DownloadBDName`, x.`CreateObjectIDFolder` FROM `Documents_Objects_Config` x WHERE x.`ObjectName` = ObjID;
  END IF;
  SET `RETURN_VALUE` = 1;
END$$

-- Network.GetData: Nodes, Edges
CREATE PROCEDURE `pNet_LoadNetworkGraphic`(OUT `RETURN_VALUE` INT, IN `ObjectName` VARCHAR(128), IN `ObjectWhere` LONGTEXT, IN `Maxid` INT)
BEGIN
  -- Nodes (id, label, objectname, objectwhere) and Edges (from, to): the related objects of ObjectName, numbered after Maxid.
  SELECT COALESCE(Maxid, 0) + 1 AS `id`, o.`Descrip` AS `label`, o.`ObjectName` AS `objectname`, ObjectWhere AS `objectwhere`
    FROM `Objects` o
   WHERE o.`ObjectName` = ObjectName;
  SELECT COALESCE(Maxid, 0) AS `from`, COALESCE(Maxid, 0) + 1 AS `to`
    FROM `Objects` o
   WHERE o.`ObjectName` = ObjectName AND COALESCE(Maxid, 0) > 0;
  SET `RETURN_VALUE` = 1;
END$$

-- Environment.Pages._LoadPages: Pages, Modules, Events
CREATE PROCEDURE `pNet_LoadPagesDefinition`(OUT `RETURN_VALUE` INT, IN `PageName` VARCHAR(128), IN `ObjectName` VARCHAR(128), IN `PageType` VARCHAR(128))
BEGIN
  -- Pages: the page named, or the pages of the object (and those of no object) and type; Modules: their modules
  -- (with the module's object); Events: their module events. PageType arrives as the ePageType name or number.
  DECLARE v_type VARCHAR(50);
  SET v_type = CASE PageType WHEN '0' THEN 'view' WHEN '1' THEN 'edit' WHEN '2' THEN 'list' WHEN '3' THEN 'edit_table' WHEN '4' THEN 'generic'
                             WHEN '5' THEN 'process_params' WHEN '6' THEN 'report_params' WHEN '7' THEN 'search' WHEN '-1' THEN NULL
                             WHEN 'EditTable' THEN 'edit_table' WHEN 'ProcessParams' THEN 'process_params' WHEN 'ReportParams' THEN 'report_params'
                             WHEN 'Any' THEN NULL ELSE PageType END;
  DROP TEMPORARY TABLE IF EXISTS `tmp_pages`;
  CREATE TEMPORARY TABLE `tmp_pages` (`PageName` VARCHAR(128) PRIMARY KEY);
  INSERT INTO `tmp_pages`
  SELECT p.`PageName` FROM `Pages` p
   WHERE (PageName IS NULL OR p.`PageName` = PageName)
     AND (ObjectName IS NULL OR p.`ObjectName` = ObjectName OR COALESCE(p.`ObjectName`, '') = '')
     AND (v_type IS NULL OR p.`TypeId` = v_type);
  SELECT p.`PageName`, p.`TypeId`, p.`ObjectName`, p.`InterfaceName`, p.`LayoutName`, p.`Name`, p.`CSSClass`, p.`IconName`, p.`Descrip`, p.`UrlRewrite`, p.`ScriptActive`, p.`Script`, p.`Style`, p.`Generic`, p.`RefreshInterval`, p.`BodyCssClass`, p.`LayoutTemplate`
    FROM `Pages` p JOIN `tmp_pages` t ON t.`PageName` = p.`PageName`
   ORDER BY p.`PageName`;
  SELECT m.`TabName`, m.`PageName`, m.`ModuleName`, m.`LayoutPositionId`, m.`RelationWhere`, m.`SqlEnabled`, m.`ConnStringID`, m.`ManualInit`, m.`ContainerTemplate`, m.`ContainerClass`, m.`WebComponent`, m.`Title`, m.`CollapsibleButton`, m.`FullscreenButton`, m.`RefreshButton`, m.`IconName`, m.`IconCSSClass`, m.`IconImagePath`, m.`Params`, m.`Order`, m.`HeaderClass`, m.`ModuleClass`, m.`TabOrder`, m.`JSAfterLoad`, m.`ShowWhenNew`, md.`ObjectName`, m.`PresetName`, m.`PresetText`, m.`PresetIconName`, m.`RemovePreset`, m.`HTMLInit`, m.`ModuleViewers`, m.`Active`, m.`Skeleton`
    FROM `Pages_Modules` m JOIN `tmp_pages` t ON t.`PageName` = m.`PageName`
    LEFT JOIN `Modules` md ON md.`ModuleName` = m.`ModuleName`
   WHERE m.`Active` = 1
   ORDER BY m.`PageName`, m.`Order`;
  SELECT e.`PageName`, e.`ModuleName`, e.`ModuleEventId`, e.`EventClass`, e.`EventType`, e.`EventAction`, e.`ProcessName`, e.`ObjectFilter`, e.`PropertyFilter`, e.`ProcessFilter`, e.`ModuleFilter`, e.`PageFilter`, e.`MethodFilter`
    FROM `Pages_Modules_Events` e JOIN `tmp_pages` t ON t.`PageName` = e.`PageName`
   ORDER BY e.`PageName`, e.`ModuleName`, e.`ModuleEventId`;
  DROP TEMPORARY TABLE IF EXISTS `tmp_pages`;
  SET `RETURN_VALUE` = 1;
END$$

-- Environment.Pages.LoadPageTabModules: Modules
CREATE PROCEDURE `pNet_LoadTabDefinition`(OUT `RETURN_VALUE` INT, IN `TabName` VARCHAR(128))
BEGIN
  SELECT m.`PageName`, m.`ModuleName`, m.`LayoutPositionId`, m.`RelationWhere`, m.`SqlEnabled`, m.`ContainerTemplate`, m.`ContainerClass`, m.`WebComponent`, m.`Title`, m.`CollapsibleButton`, m.`FullscreenButton`, m.`RefreshButton`, m.`IconName`, m.`IconCSSClass`, m.`IconImagePath`, m.`Params`, m.`Order`, m.`HeaderClass`, m.`ModuleClass`, m.`TabName`, m.`TabOrder`, m.`JSAfterLoad`, m.`ShowWhenNew`,
         md.`ObjectName`, m.`PresetName`, m.`RemovePreset`, m.`ManualInit`, m.`HTMLInit`, m.`ModuleViewers`, m.`Active`, m.`ConnStringID`
    FROM `Pages_Modules` m
    LEFT JOIN `Modules` md ON md.`ModuleName` = m.`ModuleName`
   WHERE m.`TabName` = TabName
   ORDER BY m.`TabOrder`, m.`Order`;
  SET `RETURN_VALUE` = 1;
END$$

-- Environment.Modules._LoadModules: Modules, PageFilters
CREATE PROCEDURE `pNet_LoadModulesDefinition`(OUT `RETURN_VALUE` INT, IN `ModuleName` VARCHAR(128))
BEGIN
  SELECT m.`ModuleName`, m.`TypeId`, m.`ClassId`, m.`ObjectName`, m.`ObjectFilter`, m.`Descrip`, m.`Title`, m.`CollapsibleButton`, m.`FullScreenButton`, m.`RefreshButton`, m.`SearchButton`, m.`ContainerTemplate`, m.`ContainerClass`, m.`SQLSentence`, m.`Header`, m.`HTMLText`, m.`Footer`, m.`Empty`, m.`CssText`, m.`ScriptText`, m.`ChartTypeId`, m.`ChartSettingName`, m.`Series`, m.`Labels`, m.`Value`, m.`Searcher`, m.`Params`, m.`JsonOptions`, m.`Path`, m.`TransformFilePath`, m.`IconClass`, m.`PageSize`, m.`TemplateId`, m.`HeaderClass`, m.`ModuleClass`, m.`ConnStringID`, m.`ManualInit`, m.`SchedulerName`, m.`ChartBackground`, m.`ChartBorder`, m.`PagerId`, m.`ToolbarName`, m.`GridbarName`, m.`KanbanSettingsName`, m.`TimelineSettingName`, m.`PlannerSettings`, m.`Cache`, m.`PresetName`, m.`RemovePreset`, m.`MixedChartTypes`, m.`MixedChartLabels`, m.`ChartLineBorderDash`, m.`ChartLineFill`, m.`HTMLInit`, m.`ModuleViewers`
    FROM `Modules` m
   WHERE (ModuleName IS NULL OR m.`ModuleName` = ModuleName)
   ORDER BY m.`ModuleName`;
  SELECT pm.`RelationWhere`, pm.`ModuleName`, pm.`PageName`
    FROM `Pages_Modules` pm
   WHERE (ModuleName IS NULL OR pm.`ModuleName` = ModuleName)
   ORDER BY pm.`ModuleName`, pm.`PageName`;
  SET `RETURN_VALUE` = 1;
END$$

-- Environment.ModulePagers
CREATE PROCEDURE `pNet_LoadModulePagersDefinition`(OUT `RETURN_VALUE` INT, IN `PagerId` VARCHAR(128))
BEGIN
  SELECT p.`PagerId`, p.`Descrip`, p.`NumButtons`, p.`Position`, p.`Template`
    FROM `Modules_Pagers` p
   WHERE (PagerId IS NULL OR p.`PagerId` = PagerId)
   ORDER BY p.`PagerId`;
  SET `RETURN_VALUE` = 1;
END$$

-- Environment.ModuleToolbar._loadToolbar
CREATE PROCEDURE `pNet_LoadToolbar`(OUT `RETURN_VALUE` INT, IN `ToolbarName` VARCHAR(128))
BEGIN
  SELECT t.`ButtonId`, t.`ParentButtonId`, t.`Order`, t.`Text`, t.`Tooltip`, t.`TypeId`, t.`HideText`, t.`CssClass`, t.`SQlSentence`, t.`ProcessName`, t.`TargetId`, t.`ReportName`, t.`HelpId`, t.`SettingId`, t.`Disabled`, t.`PositionId`, t.`IconClass`, t.`ImagePath`,
         (SELECT COUNT(*) FROM `Reports_Params` rp WHERE rp.`ReportName` = t.`ReportName`) > 0 AS `ReportHasParams`,
         t.`ExcludeHist`, t.`SQLEnabledDescrip`, t.`SQLEnabled`, t.`ConnStringId`, COALESCE(p.`AdminOnly`, 0) AS `ProcessAdminOnly`
    FROM `Toolbars` t
    LEFT JOIN `Processes` p ON p.`ProcessName` = t.`ProcessName`
   WHERE t.`ToolbarName` = ToolbarName
   ORDER BY t.`Order`;
  SET `RETURN_VALUE` = 1;
END$$

-- Environment.Skins._loadSkins: skins, Css, Vars
CREATE PROCEDURE `pNet_LoadSkins`(OUT `RETURN_VALUE` INT)
BEGIN
  SELECT s.`SkinId`, s.`Descrip`, s.`Css`, s.`Script` FROM `Skins` s ORDER BY s.`SkinId`;
  SELECT c.`CssPath`, c.`CssId`, c.`SkinId`, c.`InBundle` FROM `Skins_Css` c ORDER BY c.`SkinId`, c.`CssId`;
  SELECT v.`VarName`, v.`varType`, v.`varValue`, v.`SkinId` FROM `Skins_Variables` v ORDER BY v.`SkinId`, v.`VarName`;
  SET `RETURN_VALUE` = 1;
END$$

-- Environment.HelpPageCollection
CREATE PROCEDURE `pNet_LoadHelpPages`(OUT `RETURN_VALUE` INT, IN `HelpId` VARCHAR(128), IN `UserLang` VARCHAR(128))
BEGIN
  SELECT h.`HelpId`, h.`Title`, h.`TargetId`, h.`HtmlText`, h.`ExternalUrl`, h.`Order`, h.`CssClass`, h.`ImagePath`
    FROM `Help_Pages` h
   WHERE (HelpId IS NULL OR h.`HelpId` = HelpId)
     AND (UserLang IS NULL OR h.`CultureId` = UserLang OR h.`CultureId` = LEFT(UserLang, 2))
   ORDER BY h.`Order`;
  SET `RETURN_VALUE` = 1;
END$$

-- User.Interface.UserProfile: Interfaces, Plugins, Js
CREATE PROCEDURE `pNet_LoadProfile`(OUT `RETURN_VALUE` INT, IN `ProfileName` VARCHAR(128))
BEGIN
  -- Interfaces, Plugins and Js of the profile; InterfaceTypeId is the eInterfaceTypes value.
  SELECT p.`InterfaceTypeId`, i.`InterfaceName`, i.`Logo`, i.`Skin`, i.`Script`, i.`Style`, i.`MainNavigateId`, i.`NavigateId`, i.`StartUpPageName`, i.`DefaultPageSize`, i.`DefaultDropDownRows`
    FROM `Profiles_Interfaces` p
    JOIN `Interfaces` i ON i.`InterfaceName` = p.`InterfaceName`
   WHERE p.`ProfileName` = ProfileName
   ORDER BY p.`InterfaceTypeId`;
  SELECT p.`InterfaceTypeId`, p.`Id`, p.`OriginId`, p.`Path`, p.`Bundle`, p.`Type`
    FROM `Profiles_Plugins` p
   WHERE p.`ProfileName` = ProfileName;
  SELECT p.`InterfaceTypeId`, p.`Path`
    FROM `Profiles_Js` p
   WHERE p.`ProfileName` = ProfileName;
  SET `RETURN_VALUE` = 1;
END$$

-- User.Interface.UserNavigateNodes: _loadMainNavigationNodes, _loadNavigationNodes, GetNodes
CREATE PROCEDURE `pNet_LoadNodes`(OUT `RETURN_VALUE` INT, IN `NodeId` VARCHAR(128))
BEGIN
  -- The node and every node below it, with the parameter counts of the process or report each one links to; TargetId
  -- (read as TargetId and as Targetid) is the node's own or else its process's.
  WITH RECURSIVE `tree` AS (
    SELECT n.`NodeId` FROM `Nodes` n WHERE n.`NodeId` = NodeId
    UNION
    SELECT c.`NodeId` FROM `Nodes` c JOIN `tree` t ON c.`ParentNodeId` = t.`NodeId`
  )
  SELECT n.`NodeId`, n.`ParentNodeId`, n.`Order`, n.`Title`, n.`Descrip`, n.`IconClass`, n.`ImagePath`, n.`Params`, n.`TypeId`, COALESCE(NULLIF(n.`TargetId`, ''), p.`TargetId`) AS `TargetId`, n.`ProcessName`, n.`PageTypeId`, n.`PresetName`, n.`PageName`, n.`ReportName`, n.`ReportWhere`, n.`HelpId`, n.`ObjectName`, n.`ObjectWhere`, n.`Defaults`, n.`SQLConStringId`, n.`TableName`, n.`WebComponent`, n.`BadgeClass`, n.`BadgeSQL`, n.`BadgeConStringId`, n.`BadgeRefresh`, n.`cssClass`, n.`SQLSentence`, n.`Url`, n.`SQLEnabledDescrip`, n.`SQLEnabled`, n.`ConnStringId`, n.`Enabled`,
         (SELECT COUNT(*) FROM `Processes_Params` pp WHERE pp.`ProcessName` = n.`ProcessName`) AS `ProcessNumParameters`,
         (SELECT COUNT(*) FROM `Reports_Params` rp WHERE rp.`ReportName` = n.`ReportName`) AS `ReportNumParameters`, r.`ParamsTargetId` AS `ReportParamTargetid`,
         COALESCE(p.`AdminOnly`, 0) AS `AdminOnly`
    FROM `Nodes` n
    JOIN `tree` t ON t.`NodeId` = n.`NodeId`
    LEFT JOIN `Processes` p ON p.`ProcessName` = n.`ProcessName`
    LEFT JOIN `Reports` r ON r.`ReportName` = n.`ReportName`
   ORDER BY n.`ParentNodeId`, n.`Order`;
  SET `RETURN_VALUE` = 1;
END$$

-- UserNavigateNodes.deleteNode
CREATE PROCEDURE `pNet_deleteNode`(OUT `RETURN_VALUE` INT, IN `NodeId` VARCHAR(128))
BEGIN
  DELETE n FROM `Nodes` n WHERE n.`NodeId` = NodeId OR n.`ParentNodeId` = NodeId;
  SET `RETURN_VALUE` = 1;
END$$

-- UserNavigateNodes.relocateNode
CREATE PROCEDURE `pNet_relocateNode`(OUT `RETURN_VALUE` INT, IN `NodeId` VARCHAR(128), IN `parentNodeId` VARCHAR(128), IN `order` INT)
BEGIN
  UPDATE `Nodes` n SET n.`ParentNodeId` = parentNodeId, n.`Order` = COALESCE(`order`, 0) WHERE n.`NodeId` = NodeId;
  SET `RETURN_VALUE` = 1;
END$$

-- UserNavigateNodes.GetAreaNodes
CREATE PROCEDURE `pNet_LoadAreaNodes`(OUT `RETURN_VALUE` INT, IN `AreaId` VARCHAR(128))
BEGIN
  SELECT a.`WorkflowAreaId`, a.`ParentAreaId`, a.`Descrip`, a.`IconClass`, a.`ImagePath`,
         (SELECT COUNT(*) FROM `Workflow_Areas` c WHERE c.`ParentAreaId` = a.`WorkflowAreaId`) AS `ChildNodes`,
         NULL AS `NetworkNodes`
    FROM `Workflow_Areas` a
   WHERE (AreaId IS NULL AND a.`ParentAreaId` IS NULL) OR a.`ParentAreaId` = AreaId
   ORDER BY a.`Descrip`;
  SET `RETURN_VALUE` = 1;
END$$

-- UserNavigateNodes.BuildNodeFromNotice
CREATE PROCEDURE `pNet_LoadNoticeNode`(OUT `RETURN_VALUE` INT, IN `NoticeId` VARCHAR(128))
BEGIN
  SELECT n.`Title`, n.`IconClass`, n.`Params`, n.`TypeId`, COALESCE(NULLIF(n.`TargetId`, ''), p.`TargetId`) AS `TargetId`, n.`ProcessName`, n.`PageTypeId`, n.`PageName`, n.`ReportName`, n.`ReportWhere`, n.`HelpId`, n.`ObjectName`, n.`ObjectWhere`, n.`SQLSentence`, n.`SQLConStringId`, n.`TableName`, n.`WebComponent`, n.`cssClass`, n.`Url`,
         (SELECT COUNT(*) FROM `Processes_Params` pp WHERE pp.`ProcessName` = n.`ProcessName`) AS `ProcessNumParameters`,
         (SELECT COUNT(*) FROM `Reports_Params` rp WHERE rp.`ReportName` = n.`ReportName`) AS `ReportNumParameters`, r.`ParamsTargetId` AS `ReportParamTargetid`
    FROM `Notices` n
    LEFT JOIN `Processes` p ON p.`ProcessName` = n.`ProcessName`
    LEFT JOIN `Reports` r ON r.`ReportName` = n.`ReportName`
   WHERE n.`NoticeId` = NoticeId;
  SET `RETURN_VALUE` = 1;
END$$

-- Notify.SetNoticeIsRead
CREATE PROCEDURE `pNet_NoticeIsRead`(OUT `RETURN_VALUE` INT, IN `NoticeId` VARCHAR(128), IN `UserId` VARCHAR(128))
BEGIN
  UPDATE `Notices_Users` nu SET nu.`IsRead` = 1 WHERE nu.`NoticeId` = NoticeId AND nu.`UserId` = UserId;
  SET `RETURN_VALUE` = 1;
END$$

-- Notify.GetBadgeValue reads (int)Rows[0][0]
CREATE PROCEDURE `pNet_getNotificationBadgeCount`(OUT `RETURN_VALUE` INT, IN `UserId` VARCHAR(128), IN `currentReference` VARCHAR(128))
BEGIN
  -- The count goes through an INT variable so that it reaches the caller as Int32 (COUNT(*) alone is BIGINT).
  DECLARE v_count INT;
  SELECT COUNT(*) INTO v_count
    FROM `Notices_Users` nu
    JOIN `Notices` n ON n.`NoticeId` = nu.`NoticeId`
   WHERE nu.`UserId` = UserId AND nu.`IsRead` = 0
     AND (n.`CurrentReference` IS NULL OR n.`CurrentReference` = currentReference);
  SELECT v_count AS `Count`;
  SET `RETURN_VALUE` = 1;
END$$

-- Offline.SendAllPushMessages
CREATE PROCEDURE `pNet_GetPendingPushMessages`(OUT `RETURN_VALUE` INT)
BEGIN
  SELECT n.`NoticeId`, nu.`UserId`, n.`CurrentReference`, nu.`NoticeUserId`, n.`AllUsers`, nu.`DeviceToken`, nu.`Platform`, n.`Title`, n.`Message`, n.`JavaFunction`, n.`causesSync`
    FROM `Notices_Users` nu
    JOIN `Notices` n ON n.`NoticeId` = nu.`NoticeId`
   WHERE nu.`Sent` = 0 AND nu.`DeviceToken` IS NOT NULL;
  SET `RETURN_VALUE` = 1;
END$$

-- Offline.SendAllPushMessages
CREATE PROCEDURE `pNet_SetPushMessageSent`(OUT `RETURN_VALUE` INT, IN `NoticeId` VARCHAR(128), IN `UserId` VARCHAR(128), IN `CurrentReference` VARCHAR(128), IN `NoticeUserId` VARCHAR(128), IN `AllUsers` TINYINT(1), IN `ErrorMsg` LONGTEXT)
BEGIN
  UPDATE `Notices_Users` nu SET nu.`Sent` = 1, nu.`SentDate` = NOW(), nu.`ErrorMsg` = ErrorMsg WHERE nu.`NoticeUserId` = NoticeUserId;
  SET `RETURN_VALUE` = 1;
END$$

-- MenuManager.GetMenus
CREATE PROCEDURE `pNet_LoadOfflineMenus`(OUT `RETURN_VALUE` INT, IN `AppName` VARCHAR(128))
BEGIN
  SELECT m.`MenuId`, m.`ParentMenuId`, m.`Descrip`, m.`Order`, m.`ObjectName`, m.`IconClass`
    FROM `Offline_Menus` m
   WHERE m.`AppName` = AppName
   ORDER BY m.`ParentMenuId`, m.`Order`;
  SET `RETURN_VALUE` = 1;
END$$

-- MenuManager.AddMenu
CREATE PROCEDURE `pNet_addOfflineMenu`(OUT `RETURN_VALUE` INT, IN `appName` VARCHAR(128))
BEGIN
  INSERT INTO `Offline_Menus` (`MenuId`, `AppName`, `Descrip`, `Order`)
  VALUES (UUID(), appName, 'New menu', (SELECT COALESCE(MAX(m.`Order`), 0) + 1 FROM `Offline_Menus` m WHERE m.`AppName` = appName));
  SET `RETURN_VALUE` = 1;
END$$

-- MenuManager.DeleteMenu
CREATE PROCEDURE `pNet_deleteOfflineMenu`(OUT `RETURN_VALUE` INT, IN `MenuId` VARCHAR(128))
BEGIN
  DELETE m FROM `Offline_Menus` m WHERE m.`MenuId` = MenuId OR m.`ParentMenuId` = MenuId;
  SET `RETURN_VALUE` = 1;
END$$

-- MenuManager.RelocateMenu
CREATE PROCEDURE `pNet_relocateOfflineMenu`(OUT `RETURN_VALUE` INT, IN `MenuId` VARCHAR(128), IN `order` INT, IN `ParentMenuId` VARCHAR(128))
BEGIN
  UPDATE `Offline_Menus` m SET m.`ParentMenuId` = ParentMenuId, m.`Order` = COALESCE(`order`, 0) WHERE m.`MenuId` = MenuId;
  SET `RETURN_VALUE` = 1;
END$$

-- Kanban.LoadKanbanSettings
CREATE PROCEDURE `pNet_LoadKanbanSettings`(OUT `RETURN_VALUE` INT, IN `KanbanSettingsName` VARCHAR(128))
BEGIN
  SELECT k.`KanbanSettingsName`, k.`BoardTitleTemplate`, k.`BoardDescripTemplate`, k.`BoardObjectName`, k.`ColumnViewName`, k.`ColumnDescripField`, k.`ColumnIdField`, k.`ColumnCssClassField`, k.`ColumnIconIdField`, k.`CardObjectName`, k.`CardViewName`, k.`CardIdField`, k.`CardColumnIdField`, k.`CardDescripField`, k.`CardContentTemplate`, k.`onChangeColumnProcess`, k.`onCardClick`, k.`EndBoxLastState`, k.`EndBoxProcess`, k.`EndBoxText`, k.`EndBoxIconName`, k.`EndBoxCssClass`
    FROM `Kanban_Settings` k
   WHERE k.`KanbanSettingsName` = KanbanSettingsName;
  SET `RETURN_VALUE` = 1;
END$$

-- Kanban.LoadKanbanSettingOrders: OrderSetting read as int
CREATE PROCEDURE `pNet_LoadKanbanSettingOrders`(OUT `RETURN_VALUE` INT, IN `KanbanSettingsName` VARCHAR(128))
BEGIN
  SELECT o.`OrderField`, o.`OrderType`, o.`OrderSetting`
    FROM `Kanban_Settings_Orders` o
   WHERE o.`KanbanSettingsName` = KanbanSettingsName
   ORDER BY o.`OrderSetting`;
  SET `RETURN_VALUE` = 1;
END$$

-- Timeline.TimelineSetting
CREATE PROCEDURE `pNet_LoadTimelineSetting`(OUT `RETURN_VALUE` INT, IN `TimelineSettingName` VARCHAR(128))
BEGIN
  SELECT t.`TimelineSettingName`, t.`TimelineSettingDescrip`, t.`ObjectName`, t.`Advanced`, t.`Editable`, t.`EventPageTypeId`, t.`WithGroups`, t.`ShowItemsWithoutGroup`, t.`TitleItemsWithoutGroup`, t.`LayoutName`, t.`DefaultRangeName`, t.`ShowControls`, t.`OnInsertOpenNewWithDefaults`, t.`PropertyDescrip`, t.`PropertyStartDate`, t.`PropertyEndDate`, t.`PropertyGroup`, t.`GroupViewName`, t.`GroupIdField`, t.`GroupDescripField`, t.`GroupClassNameField`, t.`GroupStyleField`, t.`GroupContentTemplate`, t.`PropertyClassName`, t.`PropertyStyle`, t.`ItemContentTemplate`,
         t.`ItemViewName`, t.`ItemDescripField`, t.`ItemStartDateField`, t.`ItemEndDateField`, t.`ItemGroupField`, t.`ItemEditableField`, t.`ItemClassNameField`, t.`ItemStyleField`, t.`ItemTypeField`, t.`ItemVisibleFrameTemplate`, t.`OnMovingFunction`, t.`OnMoveFunction`, t.`OnDropObjectOnItemFunction`, t.`OnDeleteFunction`, t.`OnAddFunction`, t.`CustomOptions`, t.`DefaultTime`, t.`MaxItems`
    FROM `Timeline_Settings` t
   WHERE t.`TimelineSettingName` = TimelineSettingName;
  SET `RETURN_VALUE` = 1;
END$$

-- UI Test.LoadTests
CREATE PROCEDURE `pNet_LoadTests`(OUT `RETURN_VALUE` INT)
BEGIN
  SELECT t.`title`, t.`path`, t.`ExcludeCategories`, t.`TestId` FROM `Tests` t ORDER BY t.`TestId`;
  SET `RETURN_VALUE` = 1;
END$$

-- Page.SavePageConfig
CREATE PROCEDURE `pNet_ConfigurePageModules`(OUT `RETURN_VALUE` INT, IN `PageName` VARCHAR(128), IN `LayoutName` VARCHAR(128), IN `ObjectName` VARCHAR(128), IN `Modules` LONGTEXT)
BEGIN
  -- Modules: JSON array of {ModuleName, LayoutPositionId, RelationWhere, Order, TabName, TabOrder} (the SQL Server procedure takes
  -- a table-valued parameter).
  UPDATE `Pages` p SET p.`LayoutName` = LayoutName, p.`ObjectName` = ObjectName WHERE p.`PageName` = PageName;
  IF JSON_VALID(Modules) THEN
    DELETE pm FROM `Pages_Modules` pm WHERE pm.`PageName` = PageName;
    INSERT INTO `Pages_Modules` (`PageName`, `ModuleName`, `LayoutPositionId`, `RelationWhere`, `Order`, `TabName`, `TabOrder`)
    SELECT PageName, j.`m`, j.`pos`, j.`w`, COALESCE(j.`n`, 0), j.`t`, j.`tn`
      FROM JSON_TABLE(Modules, '$[*]' COLUMNS (`m` VARCHAR(128) PATH '$.ModuleName', `pos` VARCHAR(128) PATH '$.LayoutPositionId', `w` LONGTEXT PATH '$.RelationWhere',
                                              `n` INT PATH '$.Order', `t` VARCHAR(128) PATH '$.TabName', `tn` INT PATH '$.TabOrder')) j;
  ELSEIF Modules IS NOT NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Modules is not a JSON array';
  END IF;
  SET `RETURN_VALUE` = 1;
END$$

-- Edit.ResizeProperties
CREATE PROCEDURE `pNet_ResizeProperties`(OUT `RETURN_VALUE` INT, IN `Properties` LONGTEXT)
BEGIN
  -- Properties: JSON array of {Name, PropertyName, PositionX, PositionY, Width, Height} (the SQL Server procedure takes a
  -- table-valued parameter); Name is the ObjectName.
  IF JSON_VALID(Properties) THEN
    UPDATE `Objects_Properties` t
      JOIN JSON_TABLE(Properties, '$[*]' COLUMNS (`n` VARCHAR(128) PATH '$.Name', `p` VARCHAR(128) PATH '$.PropertyName',
                                                  `x` INT PATH '$.PositionX', `y` INT PATH '$.PositionY', `w` INT PATH '$.Width', `h` INT PATH '$.Height')) j
        ON t.`ObjectName` = j.`n` AND t.`PropertyName` = j.`p`
       SET t.`PositionX` = COALESCE(j.`x`, t.`PositionX`), t.`PositionY` = COALESCE(j.`y`, t.`PositionY`),
           t.`Width` = COALESCE(j.`w`, t.`Width`), t.`Height` = COALESCE(j.`h`, t.`Height`);
  ELSEIF Properties IS NOT NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Properties is not a JSON array';
  END IF;
  SET `RETURN_VALUE` = 1;
END$$

-- Edit.ResizeProperties
CREATE PROCEDURE `pNet_ResizeProcessProperties`(OUT `RETURN_VALUE` INT, IN `Properties` LONGTEXT)
BEGIN
  -- Properties: JSON array of {Name, PropertyName, PositionX, PositionY, Width, Height} (the SQL Server procedure takes a
  -- table-valued parameter); Name is the ProcessName.
  IF JSON_VALID(Properties) THEN
    UPDATE `Processes_Params` t
      JOIN JSON_TABLE(Properties, '$[*]' COLUMNS (`n` VARCHAR(128) PATH '$.Name', `p` VARCHAR(128) PATH '$.PropertyName',
                                                  `x` INT PATH '$.PositionX', `y` INT PATH '$.PositionY', `w` INT PATH '$.Width', `h` INT PATH '$.Height')) j
        ON t.`ProcessName` = j.`n` AND t.`ParamName` = j.`p`
       SET t.`PositionX` = COALESCE(j.`x`, t.`PositionX`), t.`PositionY` = COALESCE(j.`y`, t.`PositionY`),
           t.`Width` = COALESCE(j.`w`, t.`Width`), t.`Height` = COALESCE(j.`h`, t.`Height`);
  ELSEIF Properties IS NOT NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Properties is not a JSON array';
  END IF;
  SET `RETURN_VALUE` = 1;
END$$

-- Edit.ResizeProperties
CREATE PROCEDURE `pNet_ResizeReportProperties`(OUT `RETURN_VALUE` INT, IN `Properties` LONGTEXT)
BEGIN
  -- Properties: JSON array of {Name, PropertyName, PositionX, PositionY, Width, Height} (the SQL Server procedure takes a
  -- table-valued parameter); Name is the ReportName.
  IF JSON_VALID(Properties) THEN
    UPDATE `Reports_Params` t
      JOIN JSON_TABLE(Properties, '$[*]' COLUMNS (`n` VARCHAR(128) PATH '$.Name', `p` VARCHAR(128) PATH '$.PropertyName',
                                                  `x` INT PATH '$.PositionX', `y` INT PATH '$.PositionY', `w` INT PATH '$.Width', `h` INT PATH '$.Height')) j
        ON t.`ReportName` = j.`n` AND t.`ParamName` = j.`p`
       SET t.`PositionX` = COALESCE(j.`x`, t.`PositionX`), t.`PositionY` = COALESCE(j.`y`, t.`PositionY`),
           t.`Width` = COALESCE(j.`w`, t.`Width`), t.`Height` = COALESCE(j.`h`, t.`Height`);
  ELSEIF Properties IS NOT NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Properties is not a JSON array';
  END IF;
  SET `RETURN_VALUE` = 1;
END$$

-- Edit.InsertSeparator / InsertPlaceHolder
CREATE PROCEDURE `pNet_CreatePropertySeparator`(OUT `RETURN_VALUE` INT, IN `ObjectName` VARCHAR(128), IN `PropertyName` VARCHAR(128), IN `ProcessName` VARCHAR(128), IN `ReportName` VARCHAR(128), IN `ParamName` VARCHAR(128), IN `Above` INT)
BEGIN
  -- Inserts a separator row before (Above <> 0) or after the given one and moves the rows below it down.
  DECLARE v_y INT;
  SELECT t.`PositionY` INTO v_y FROM `Objects_Properties` t WHERE t.`ObjectName` = ObjectName AND t.`PropertyName` = PropertyName LIMIT 1;
  SET v_y = COALESCE(v_y, 0) + IF(COALESCE(Above, 0) <> 0, 0, 1);
  UPDATE `Objects_Properties` t SET t.`PositionY` = t.`PositionY` + 1 WHERE t.`ObjectName` = ObjectName AND t.`PositionY` >= v_y;
  INSERT INTO `Objects_Properties` (`ObjectName`, `PropertyName`, `TypeId`, `PositionY`, `Width`, `Height`)
  VALUES (ObjectName, CONCAT('separator_', REPLACE(UUID(), '-', '')), 'separator', v_y, 12, 1);
  SET `RETURN_VALUE` = 1;
END$$

-- Edit.InsertSeparator / InsertPlaceHolder
CREATE PROCEDURE `pNet_CreateProcessPropSeparator`(OUT `RETURN_VALUE` INT, IN `ProcessName` VARCHAR(128), IN `ParamName` VARCHAR(128), IN `Above` INT)
BEGIN
  -- Inserts a separator row before (Above <> 0) or after the given one and moves the rows below it down.
  DECLARE v_y INT;
  SELECT t.`PositionY` INTO v_y FROM `Processes_Params` t WHERE t.`ProcessName` = ProcessName AND t.`ParamName` = ParamName LIMIT 1;
  SET v_y = COALESCE(v_y, 0) + IF(COALESCE(Above, 0) <> 0, 0, 1);
  UPDATE `Processes_Params` t SET t.`PositionY` = t.`PositionY` + 1 WHERE t.`ProcessName` = ProcessName AND t.`PositionY` >= v_y;
  INSERT INTO `Processes_Params` (`ProcessName`, `ParamName`, `TypeId`, `PositionY`, `Width`, `Height`)
  VALUES (ProcessName, CONCAT('separator_', REPLACE(UUID(), '-', '')), 'separator', v_y, 12, 1);
  SET `RETURN_VALUE` = 1;
END$$

-- Edit.InsertSeparator / InsertPlaceHolder
CREATE PROCEDURE `pNet_CreateReportPropSeparator`(OUT `RETURN_VALUE` INT, IN `ReportName` VARCHAR(128), IN `ParamName` VARCHAR(128), IN `ProcessName` VARCHAR(128), IN `Above` INT)
BEGIN
  -- Inserts a separator row before (Above <> 0) or after the given one and moves the rows below it down.
  DECLARE v_y INT;
  SELECT t.`PositionY` INTO v_y FROM `Reports_Params` t WHERE t.`ReportName` = ReportName AND t.`ParamName` = ParamName LIMIT 1;
  SET v_y = COALESCE(v_y, 0) + IF(COALESCE(Above, 0) <> 0, 0, 1);
  UPDATE `Reports_Params` t SET t.`PositionY` = t.`PositionY` + 1 WHERE t.`ReportName` = ReportName AND t.`PositionY` >= v_y;
  INSERT INTO `Reports_Params` (`ReportName`, `ParamName`, `TypeId`, `PositionY`, `Width`, `Height`)
  VALUES (ReportName, CONCAT('separator_', REPLACE(UUID(), '-', '')), 'separator', v_y, 12, 1);
  SET `RETURN_VALUE` = 1;
END$$

-- Edit.InsertSeparator / InsertPlaceHolder
CREATE PROCEDURE `pNet_CreatePropertyPlaceHolder`(OUT `RETURN_VALUE` INT, IN `ObjectName` VARCHAR(128), IN `PropertyName` VARCHAR(128), IN `ProcessName` VARCHAR(128), IN `ReportName` VARCHAR(128), IN `ParamName` VARCHAR(128), IN `Above` INT)
BEGIN
  -- Inserts a placeholder row before (Above <> 0) or after the given one and moves the rows below it down.
  DECLARE v_y INT;
  SELECT t.`PositionY` INTO v_y FROM `Objects_Properties` t WHERE t.`ObjectName` = ObjectName AND t.`PropertyName` = PropertyName LIMIT 1;
  SET v_y = COALESCE(v_y, 0) + IF(COALESCE(Above, 0) <> 0, 0, 1);
  UPDATE `Objects_Properties` t SET t.`PositionY` = t.`PositionY` + 1 WHERE t.`ObjectName` = ObjectName AND t.`PositionY` >= v_y;
  INSERT INTO `Objects_Properties` (`ObjectName`, `PropertyName`, `TypeId`, `PositionY`, `Width`, `Height`)
  VALUES (ObjectName, CONCAT('placeholder_', REPLACE(UUID(), '-', '')), 'placeholder', v_y, 12, 1);
  SET `RETURN_VALUE` = 1;
END$$

-- Edit.InsertSeparator / InsertPlaceHolder
CREATE PROCEDURE `pNet_CreateProcessPropPlaceHolder`(OUT `RETURN_VALUE` INT, IN `ProcessName` VARCHAR(128), IN `ParamName` VARCHAR(128), IN `Above` INT)
BEGIN
  -- Inserts a placeholder row before (Above <> 0) or after the given one and moves the rows below it down.
  DECLARE v_y INT;
  SELECT t.`PositionY` INTO v_y FROM `Processes_Params` t WHERE t.`ProcessName` = ProcessName AND t.`ParamName` = ParamName LIMIT 1;
  SET v_y = COALESCE(v_y, 0) + IF(COALESCE(Above, 0) <> 0, 0, 1);
  UPDATE `Processes_Params` t SET t.`PositionY` = t.`PositionY` + 1 WHERE t.`ProcessName` = ProcessName AND t.`PositionY` >= v_y;
  INSERT INTO `Processes_Params` (`ProcessName`, `ParamName`, `TypeId`, `PositionY`, `Width`, `Height`)
  VALUES (ProcessName, CONCAT('placeholder_', REPLACE(UUID(), '-', '')), 'placeholder', v_y, 12, 1);
  SET `RETURN_VALUE` = 1;
END$$

-- Edit.InsertSeparator / InsertPlaceHolder
CREATE PROCEDURE `pNet_CreateReportPropPlaceHolder`(OUT `RETURN_VALUE` INT, IN `ReportName` VARCHAR(128), IN `ParamName` VARCHAR(128), IN `ProcessName` VARCHAR(128), IN `Above` INT)
BEGIN
  -- Inserts a placeholder row before (Above <> 0) or after the given one and moves the rows below it down.
  DECLARE v_y INT;
  SELECT t.`PositionY` INTO v_y FROM `Reports_Params` t WHERE t.`ReportName` = ReportName AND t.`ParamName` = ParamName LIMIT 1;
  SET v_y = COALESCE(v_y, 0) + IF(COALESCE(Above, 0) <> 0, 0, 1);
  UPDATE `Reports_Params` t SET t.`PositionY` = t.`PositionY` + 1 WHERE t.`ReportName` = ReportName AND t.`PositionY` >= v_y;
  INSERT INTO `Reports_Params` (`ReportName`, `ParamName`, `TypeId`, `PositionY`, `Width`, `Height`)
  VALUES (ReportName, CONCAT('placeholder_', REPLACE(UUID(), '-', '')), 'placeholder', v_y, 12, 1);
  SET `RETURN_VALUE` = 1;
END$$

-- Edit.SaveDependenciesConfig
CREATE PROCEDURE `pNet_ConfigureDependencies`(OUT `RETURN_VALUE` INT, IN `ObjectName` VARCHAR(128), IN `ProcessName` VARCHAR(128), IN `ReportName` VARCHAR(128), IN `PropertyName` VARCHAR(128), IN `Dependencies` LONGTEXT)
BEGIN
  -- Dependencies: JSON array of {DependingPropertyName, SQLValue, SQLComboSentence, SQLComboFilter, SQLEnabled, SQLVisible,
  -- SQLRequired, SQLClass, SQLLabel, SQLCustomProperty, ConnStringId, EnabledValues, DisabledValues, VisibleValues, HiddenValues,
  -- RequiredValues, NotRequiredValues, PropertyValue, CusPropName, Active ("True" or "False")} (the SQL Server procedure takes a
  -- table-valued parameter).
  IF JSON_VALID(Dependencies) THEN
    -- The list is the property's whole set: a dependency taken out of it goes.
    DELETE d FROM `Objects_Properties_Dependencies` d WHERE d.`ObjectName` = COALESCE(ObjectName, ProcessName) AND d.`PropertyName` = PropertyName
      AND NOT EXISTS (SELECT 1 FROM JSON_TABLE(Dependencies, '$[*]' COLUMNS (`n` VARCHAR(128) PATH '$.DependingPropertyName')) j WHERE j.`n` = d.`DependingPropertyName`);
    REPLACE INTO `Objects_Properties_Dependencies` (`ObjectName`, `PropertyName`, `DependingPropertyName`, `SQLValue`, `SQLComboSentence`, `SQLComboFilter`, `SQLEnabled`, `SQLVisible`, `SQLRequired`, `SQLClass`, `SQLLabel`, `SQLCustomProperty`, `ConnStringId`, `EnabledValues`, `DisabledValues`, `VisibleValues`, `HiddenValues`, `RequiredValues`, `NotRequiredValues`, `PropertyValue`, `CusPropName`, `Active`)
    SELECT COALESCE(ObjectName, ProcessName), PropertyName, j.`d`, j.`v`, j.`cs`, j.`cf`, j.`en`, j.`vi`, j.`rq`, j.`cl`, j.`lb`, j.`cp`, j.`c`, j.`ev`, j.`dv`, j.`vv`, j.`hv`, j.`rv`, j.`nv`, j.`pv`, j.`cn`, j.`a` = 'True'
      FROM JSON_TABLE(Dependencies, '$[*]' COLUMNS (`d` VARCHAR(128) PATH '$.DependingPropertyName', `v` LONGTEXT PATH '$.SQLValue',
           `cs` LONGTEXT PATH '$.SQLComboSentence', `cf` LONGTEXT PATH '$.SQLComboFilter', `en` LONGTEXT PATH '$.SQLEnabled',
           `vi` LONGTEXT PATH '$.SQLVisible', `rq` LONGTEXT PATH '$.SQLRequired', `cl` LONGTEXT PATH '$.SQLClass',
           `lb` LONGTEXT PATH '$.SQLLabel', `cp` LONGTEXT PATH '$.SQLCustomProperty', `c` VARCHAR(128) PATH '$.ConnStringId',
           `ev` TEXT PATH '$.EnabledValues', `dv` TEXT PATH '$.DisabledValues', `vv` TEXT PATH '$.VisibleValues', `hv` TEXT PATH '$.HiddenValues',
           `rv` TEXT PATH '$.RequiredValues', `nv` TEXT PATH '$.NotRequiredValues', `pv` LONGTEXT PATH '$.PropertyValue',
           `cn` TEXT PATH '$.CusPropName', `a` VARCHAR(8) PATH '$.Active')) j;
  ELSEIF Dependencies IS NOT NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Dependencies is not a JSON array';
  END IF;
  SET `RETURN_VALUE` = 1;
END$$

-- Edit.SaveDependenciesConfig
CREATE PROCEDURE `pNet_ConfigureProcessDependencies`(OUT `RETURN_VALUE` INT, IN `ObjectName` VARCHAR(128), IN `ProcessName` VARCHAR(128), IN `ReportName` VARCHAR(128), IN `PropertyName` VARCHAR(128), IN `Dependencies` LONGTEXT)
BEGIN
  -- Dependencies: JSON array of {DependingPropertyName, SQLValue, SQLComboSentence, SQLComboFilter, SQLEnabled, SQLVisible,
  -- SQLRequired, SQLClass, SQLLabel, SQLCustomProperty, ConnStringId, EnabledValues, DisabledValues, VisibleValues, HiddenValues,
  -- RequiredValues, NotRequiredValues, PropertyValue, CusPropName, Active ("True" or "False"), Order} (the SQL Server procedure takes
  -- a table-valued parameter).
  IF JSON_VALID(Dependencies) THEN
    -- The list is the parameter's whole set: a dependency taken out of it goes.
    DELETE d FROM `Processes_Params_Dependencies` d WHERE d.`ProcessName` = COALESCE(ProcessName, ObjectName) AND d.`ParamName` = PropertyName
      AND NOT EXISTS (SELECT 1 FROM JSON_TABLE(Dependencies, '$[*]' COLUMNS (`n` VARCHAR(128) PATH '$.DependingPropertyName')) j WHERE j.`n` = d.`DependingParamName`);
    REPLACE INTO `Processes_Params_Dependencies` (`ProcessName`, `ParamName`, `DependingParamName`, `SQLValue`, `SQLComboSentence`, `SQLComboFilter`, `SQLEnabled`, `SQLVisible`, `SQLRequired`, `SQLClass`, `SQLLabel`, `SQLCustomProperty`, `ConnStringId`, `EnabledValues`, `DisabledValues`, `VisibleValues`, `HiddenValues`, `RequiredValues`, `NotRequiredValues`, `PropertyValue`, `CusPropName`, `Active`, `Order`)
    SELECT COALESCE(ProcessName, ObjectName), PropertyName, j.`d`, j.`v`, j.`cs`, j.`cf`, j.`en`, j.`vi`, j.`rq`, j.`cl`, j.`lb`, j.`cp`, j.`c`, j.`ev`, j.`dv`, j.`vv`, j.`hv`, j.`rv`, j.`nv`, j.`pv`, j.`cn`, j.`a` = 'True', COALESCE(j.`n`, 0)
      FROM JSON_TABLE(Dependencies, '$[*]' COLUMNS (`d` VARCHAR(128) PATH '$.DependingPropertyName', `v` LONGTEXT PATH '$.SQLValue',
           `cs` LONGTEXT PATH '$.SQLComboSentence', `cf` LONGTEXT PATH '$.SQLComboFilter', `en` LONGTEXT PATH '$.SQLEnabled',
           `vi` LONGTEXT PATH '$.SQLVisible', `rq` LONGTEXT PATH '$.SQLRequired', `cl` LONGTEXT PATH '$.SQLClass',
           `lb` LONGTEXT PATH '$.SQLLabel', `cp` LONGTEXT PATH '$.SQLCustomProperty', `c` VARCHAR(128) PATH '$.ConnStringId',
           `ev` TEXT PATH '$.EnabledValues', `dv` TEXT PATH '$.DisabledValues', `vv` TEXT PATH '$.VisibleValues', `hv` TEXT PATH '$.HiddenValues',
           `rv` TEXT PATH '$.RequiredValues', `nv` TEXT PATH '$.NotRequiredValues', `pv` LONGTEXT PATH '$.PropertyValue',
           `cn` TEXT PATH '$.CusPropName', `a` VARCHAR(8) PATH '$.Active', `n` INT PATH '$.Order')) j;
  ELSEIF Dependencies IS NOT NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Dependencies is not a JSON array';
  END IF;
  SET `RETURN_VALUE` = 1;
END$$

-- Edit.SaveDependenciesConfig
CREATE PROCEDURE `pNet_ConfigureReportDependencies`(OUT `RETURN_VALUE` INT, IN `ObjectName` VARCHAR(128), IN `ProcessName` VARCHAR(128), IN `ReportName` VARCHAR(128), IN `PropertyName` VARCHAR(128), IN `Dependencies` LONGTEXT)
BEGIN
  -- Dependencies: JSON array of {DependingPropertyName, SQLValue, SQLComboSentence, SQLComboFilter, SQLEnabled, SQLVisible,
  -- SQLRequired, SQLClass, SQLLabel, SQLCustomProperty, ConnStringId, EnabledValues, DisabledValues, VisibleValues, HiddenValues,
  -- RequiredValues, NotRequiredValues, PropertyValue, CusPropName} (the SQL Server procedure takes a table-valued parameter).
  IF JSON_VALID(Dependencies) THEN
    -- The list is the parameter's whole set: a dependency taken out of it goes.
    DELETE d FROM `Reports_Params_Dependencies` d WHERE d.`ReportName` = COALESCE(ReportName, ObjectName) AND d.`ParamName` = PropertyName
      AND NOT EXISTS (SELECT 1 FROM JSON_TABLE(Dependencies, '$[*]' COLUMNS (`n` VARCHAR(128) PATH '$.DependingPropertyName')) j WHERE j.`n` = d.`DependingParamName`);
    REPLACE INTO `Reports_Params_Dependencies` (`ReportName`, `ParamName`, `DependingParamName`, `SQLValue`, `SQLComboSentence`, `SQLComboFilter`, `SQLEnabled`, `SQLVisible`, `SQLRequired`, `SQLClass`, `SQLLabel`, `SQLCustomProperty`, `ConnStringId`, `EnabledValues`, `DisabledValues`, `VisibleValues`, `HiddenValues`, `RequiredValues`, `NotRequiredValues`, `PropertyValue`, `CusPropName`)
    SELECT COALESCE(ReportName, ObjectName), PropertyName, j.`d`, j.`v`, j.`cs`, j.`cf`, j.`en`, j.`vi`, j.`rq`, j.`cl`, j.`lb`, j.`cp`, j.`c`, j.`ev`, j.`dv`, j.`vv`, j.`hv`, j.`rv`, j.`nv`, j.`pv`, j.`cn`
      FROM JSON_TABLE(Dependencies, '$[*]' COLUMNS (`d` VARCHAR(128) PATH '$.DependingPropertyName', `v` LONGTEXT PATH '$.SQLValue',
           `cs` LONGTEXT PATH '$.SQLComboSentence', `cf` LONGTEXT PATH '$.SQLComboFilter', `en` LONGTEXT PATH '$.SQLEnabled',
           `vi` LONGTEXT PATH '$.SQLVisible', `rq` LONGTEXT PATH '$.SQLRequired', `cl` LONGTEXT PATH '$.SQLClass',
           `lb` LONGTEXT PATH '$.SQLLabel', `cp` LONGTEXT PATH '$.SQLCustomProperty', `c` VARCHAR(128) PATH '$.ConnStringId',
           `ev` TEXT PATH '$.EnabledValues', `dv` TEXT PATH '$.DisabledValues', `vv` TEXT PATH '$.VisibleValues', `hv` TEXT PATH '$.HiddenValues',
           `rv` TEXT PATH '$.RequiredValues', `nv` TEXT PATH '$.NotRequiredValues', `pv` LONGTEXT PATH '$.PropertyValue',
           `cn` TEXT PATH '$.CusPropName')) j;
  ELSEIF Dependencies IS NOT NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Dependencies is not a JSON array';
  END IF;
  SET `RETURN_VALUE` = 1;
END$$

-- Edit.SaveDependenciesConfig
CREATE PROCEDURE `pNet_DeleteDependencies`(OUT `RETURN_VALUE` INT, IN `ObjectName` VARCHAR(128), IN `ProcessName` VARCHAR(128), IN `ReportName` VARCHAR(128), IN `PropertyName` VARCHAR(128), IN `Dependencies` LONGTEXT)
BEGIN
  DELETE d FROM `Objects_Properties_Dependencies` d WHERE d.`ObjectName` = ObjectName AND d.`PropertyName` = PropertyName;
  SET `RETURN_VALUE` = 1;
END$$

-- Edit.SaveDependenciesConfig
CREATE PROCEDURE `pNet_DeleteProcessDependencies`(OUT `RETURN_VALUE` INT, IN `ObjectName` VARCHAR(128), IN `ProcessName` VARCHAR(128), IN `ReportName` VARCHAR(128), IN `PropertyName` VARCHAR(128), IN `Dependencies` LONGTEXT)
BEGIN
  DELETE d FROM `Processes_Params_Dependencies` d WHERE d.`ProcessName` = ProcessName AND d.`ParamName` = PropertyName;
  SET `RETURN_VALUE` = 1;
END$$

-- Edit.SaveDependenciesConfig
CREATE PROCEDURE `pNet_DeleteReportDependencies`(OUT `RETURN_VALUE` INT, IN `ObjectName` VARCHAR(128), IN `ProcessName` VARCHAR(128), IN `ReportName` VARCHAR(128), IN `PropertyName` VARCHAR(128), IN `Dependencies` LONGTEXT)
BEGIN
  DELETE d FROM `Reports_Params_Dependencies` d WHERE d.`ReportName` = ReportName AND d.`ParamName` = PropertyName;
  SET `RETURN_VALUE` = 1;
END$$

-- Edit.SaveFilterDependenciesConfig
CREATE PROCEDURE `pNet_ConfigureFilterDependencies`(OUT `RETURN_VALUE` INT, IN `SearchId` VARCHAR(128), IN `ObjectName` VARCHAR(128), IN `PropertyName` VARCHAR(128), IN `Dependencies` LONGTEXT)
BEGIN
  -- Dependencies: JSON array of {DependingObjectName, DependingPropertyName, SQLComboSentence, SQLComboFilter, ConnStringId}.
  IF JSON_VALID(Dependencies) THEN
    -- The list is the field's whole set: a dependency taken out of it goes.
    DELETE d FROM `Objects_Search_Dependencies` d WHERE d.`SearchId` = SearchId AND d.`ObjectName` = ObjectName AND d.`PropertyName` = PropertyName
      AND NOT EXISTS (SELECT 1 FROM JSON_TABLE(Dependencies, '$[*]' COLUMNS (`o` VARCHAR(128) PATH '$.DependingObjectName', `n` VARCHAR(128) PATH '$.DependingPropertyName')) j
                      WHERE COALESCE(j.`o`, ObjectName) = d.`DependingObjectName` AND j.`n` = d.`DependingPropertyName`);
    REPLACE INTO `Objects_Search_Dependencies` (`SearchId`, `ObjectName`, `PropertyName`, `DependingObjectName`, `DependingPropertyName`, `SQLComboSentence`, `SQLComboFilter`, `ConnStringId`)
    SELECT SearchId, ObjectName, PropertyName, COALESCE(j.`o`, ObjectName), j.`p`, j.`cs`, j.`cf`, j.`c`
      FROM JSON_TABLE(Dependencies, '$[*]' COLUMNS (`o` VARCHAR(128) PATH '$.DependingObjectName', `p` VARCHAR(128) PATH '$.DependingPropertyName',
           `cs` LONGTEXT PATH '$.SQLComboSentence', `cf` LONGTEXT PATH '$.SQLComboFilter', `c` VARCHAR(128) PATH '$.ConnStringId')) j;
  ELSEIF Dependencies IS NOT NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Dependencies is not a JSON array';
  END IF;
  SET `RETURN_VALUE` = 1;
END$$

-- Edit.SaveFilterDependenciesConfig
CREATE PROCEDURE `pNet_DeleteFilterDependencies`(OUT `RETURN_VALUE` INT, IN `SearchId` VARCHAR(128), IN `ObjectName` VARCHAR(128), IN `PropertyName` VARCHAR(128), IN `Dependencies` LONGTEXT)
BEGIN
  DELETE d FROM `Objects_Search_Dependencies` d WHERE d.`SearchId` = SearchId AND d.`ObjectName` = ObjectName AND d.`PropertyName` = PropertyName;
  SET `RETURN_VALUE` = 1;
END$$

-- Environment.Sentinel.logError: CausesLockout read back
CREATE PROCEDURE `pNet_LogError`(OUT `RETURN_VALUE` INT, IN `Id` VARCHAR(128), IN `UserId` VARCHAR(128), IN `ErrorLevel` INT, IN `ErrorMessage` LONGTEXT, IN `ErrorStack` LONGTEXT, IN `ErrorCode` VARCHAR(4000), IN `ErrorSeverity` INT, IN `ObjectName` VARCHAR(128), IN `ObjectKey` LONGTEXT, IN `ActionType` VARCHAR(128), IN `ProcessName` VARCHAR(128), IN `ProcessParams` LONGTEXT, IN `ConnStringId` VARCHAR(128), IN `UserName` VARCHAR(128), IN `Browser` VARCHAR(4000), IN `BrowserVersion` VARCHAR(4000), IN `MoreInfo` LONGTEXT, IN `IP` VARCHAR(128), INOUT `CausesLockout` TINYINT(1))
BEGIN
  INSERT INTO `Errors_Log` (`Id`, `UserId`, `UserName`, `ErrorLevel`, `ErrorMessage`, `ErrorStack`, `ErrorCode`, `ErrorSeverity`, `ObjectName`, `ObjectKey`, `ActionType`,
                            `ProcessName`, `ProcessParams`, `ConnStringId`, `Browser`, `BrowserVersion`, `MoreInfo`, `IP`)
  VALUES (COALESCE(Id, UUID()), UserId, UserName, COALESCE(ErrorLevel, 0), ErrorMessage, ErrorStack, ErrorCode, COALESCE(ErrorSeverity, 0), ObjectName, ObjectKey, ActionType,
          ProcessName, ProcessParams, ConnStringId, Browser, BrowserVersion, MoreInfo, IP);
  SET CausesLockout = 0;
  SET `RETURN_VALUE` = 1;
END$$

-- ProcessManager.LogExternalAction
CREATE PROCEDURE `pNet_LogAction`(OUT `RETURN_VALUE` INT, IN `UserId` VARCHAR(128), IN `UserName` VARCHAR(128), IN `ProcessName` VARCHAR(128), IN `ObjectName` VARCHAR(128), IN `ObjectWhere` LONGTEXT, IN `StartDate` DATETIME, IN `EndDate` DATETIME, IN `Message` LONGTEXT)
BEGIN
  INSERT INTO `Actions_Log` (`UserId`, `UserName`, `ProcessName`, `ObjectName`, `ObjectWhere`, `StartDate`, `EndDate`, `Message`)
  VALUES (UserId, UserName, ProcessName, ObjectName, ObjectWhere, StartDate, EndDate, Message);
  SET `RETURN_VALUE` = 1;
END$$

-- sysImports.ImportLog
CREATE PROCEDURE `pNet_LogImportSettings`(OUT `RETURN_VALUE` INT, IN `ImportId` VARCHAR(128), IN `UserId` VARCHAR(128), IN `Success` TINYINT(1), IN `Comments` LONGTEXT, IN `FileName` VARCHAR(4000), IN `StartDateTime` DATETIME, IN `EndDateTime` DATETIME)
BEGIN
  INSERT INTO `Imports_Log` (`ImportId`, `UserId`, `Success`, `Comments`, `FileName`, `StartDateTime`, `EndDateTime`)
  VALUES (ImportId, UserId, COALESCE(Success, 0), Comments, FileName, StartDateTime, EndDateTime);
  SET `RETURN_VALUE` = 1;
END$$

-- QuartzSheduler.JobScheduler.Start
CREATE PROCEDURE `pNet_LoadJobs`(OUT `RETURN_VALUE` INT)
BEGIN
  SELECT j.`JobName`, j.`JobGroup`, j.`ProcessName`, j.`Params`, j.`ObjectName`, j.`ObjectWhere`, j.`UserName`, j.`LastExecutionDate`, t.`TriggerExpression`, j.`FirstExecutionDate`, j.`ExecuteInmediatlyAfterMisfire`
    FROM `Jobs` j
    JOIN `Jobs_Triggers` t ON t.`JobName` = j.`JobName` AND t.`JobGroup` = j.`JobGroup`
   WHERE j.`Active` = 1
   ORDER BY j.`JobGroup`, j.`JobName`;
  SET `RETURN_VALUE` = 1;
END$$

-- JobScheduler.LogStart / LogEnd
CREATE PROCEDURE `pNet_LogJobs`(OUT `RETURN_VALUE` INT, IN `ExecutionId` VARCHAR(128), IN `JobName` VARCHAR(128), IN `JobStart` DATETIME, IN `JobEnd` DATETIME, IN `HasError` TINYINT(1), IN `Descrip` LONGTEXT)
BEGIN
  INSERT INTO `Jobs_Log` (`ExecutionId`, `JobName`, `JobStart`, `JobEnd`, `HasError`, `Descrip`)
  VALUES (ExecutionId, JobName, JobStart, JobEnd, COALESCE(HasError, 0), Descrip)
  ON DUPLICATE KEY UPDATE `JobEnd` = COALESCE(VALUES(`JobEnd`), `Jobs_Log`.`JobEnd`), `HasError` = VALUES(`HasError`), `Descrip` = COALESCE(VALUES(`Descrip`), `Jobs_Log`.`Descrip`);
  UPDATE `Jobs` j SET j.`LastExecutionDate` = COALESCE(JobEnd, JobStart) WHERE j.`JobName` = JobName;
  SET `RETURN_VALUE` = 1;
END$$

-- JobScheduler.ClearJob
CREATE PROCEDURE `pNet_RemoveJobQrtz`(OUT `RETURN_VALUE` INT, IN `JobName` VARCHAR(128), IN `JobGroup` VARCHAR(128))
BEGIN
  -- The scheduler keeps its jobs in memory; nothing is stored for them here.
  SET @h8_job = CONCAT(JobGroup, '.', JobName);
  SET `RETURN_VALUE` = 1;
END$$

-- ScriptJob.Run
CREATE PROCEDURE `pNet_UpdateScriptsJobs`(OUT `RETURN_VALUE` INT, IN `ScriptId` VARCHAR(128), IN `State` VARCHAR(128), IN `StartDate` DATETIME, IN `EndDate` DATETIME, IN `ErrorMessage` LONGTEXT)
BEGIN
  UPDATE `Scripts_Jobs` s SET s.`State` = State, s.`StartDate` = COALESCE(StartDate, s.`StartDate`), s.`EndDate` = EndDate, s.`ErrorMessage` = ErrorMessage
   WHERE s.`ScriptId` = ScriptId;
  SET `RETURN_VALUE` = 1;
END$$

-- SysProcess.SetTelemetry
CREATE PROCEDURE `pNet_SetTelemetry`(OUT `RETURN_VALUE` INT, IN `Value` VARCHAR(4000))
BEGIN
  REPLACE INTO `Telemetry` (`Id`, `Value`) VALUES (1, Value);
  SET `RETURN_VALUE` = 1;
END$$

-- Sys.GetVersion
CREATE PROCEDURE `pNet_SaveAvailableVersion`(OUT `RETURN_VALUE` INT, IN `VersionNumber` VARCHAR(128), IN `RecordDate` DATETIME)
BEGIN
  INSERT INTO `Versions` (`VersionNumber`, `VersionStatus`, `LastCheck`, `RecordDate`) VALUES (VersionNumber, 2, NOW(), RecordDate)
  ON DUPLICATE KEY UPDATE `LastCheck` = NOW(), `RecordDate` = VALUES(`RecordDate`);
  SET `RETURN_VALUE` = 1;
END$$

-- Sys.GetApplicationVersions
CREATE PROCEDURE `pNet_GetApplicationVersions`(OUT `RETURN_VALUE` INT)
BEGIN
  SELECT v.`VersionNumber`, v.`VersionStatus`, v.`LastCheck` FROM `Versions` v ORDER BY v.`RecordDate` DESC;
  SET `RETURN_VALUE` = 1;
END$$

-- Sys.GetPendingReviewChanges: Differences
CREATE PROCEDURE `pNet_LoadPendingDifferences`(OUT `RETURN_VALUE` INT, IN `version` VARCHAR(128))
BEGIN
  SELECT d.`DifferenceId` AS `DifId`, d.`TableName`, d.`FieldName`, d.`RowKey`, d.`OldValue`, d.`UserValue`, d.`NewValue`, d.`ManualValue`, d.`Action` AS `ActionId`, d.`Revised`
    FROM `Versions_Differences` d
   WHERE d.`Version` = version AND d.`Revised` = 0
   ORDER BY d.`TableName`, d.`FieldName`;
  SET `RETURN_VALUE` = 1;
END$$

-- Sys.UpdateChanges
CREATE PROCEDURE `pNet_UpdateDatabase_ApplyUserChanges`(OUT `RETURN_VALUE` INT, IN `Version` VARCHAR(128), IN `OnlyUser` TINYINT(1))
BEGIN
  -- The reviewed differences (Revised = 1) are applied: the value their Action chose (0 NewValue, 1 UserValue,
  -- 2 ManualValue) goes into the column FieldName of the row of TableName that RowKey names (a JSON object of
  -- the row's key columns and their values). The others are left for the user (OnlyUser) or skipped.
  DECLARE v_done INT DEFAULT 0;
  DECLARE v_table, v_field, v_col VARCHAR(128);
  DECLARE v_key, v_value, v_keys, v_vals LONGTEXT;
  DECLARE v_where TEXT;
  DECLARE i INT;
  DECLARE c_diffs CURSOR FOR
    SELECT d.`TableName`, d.`FieldName`, d.`RowKey`, CASE d.`Action` WHEN 1 THEN d.`UserValue` WHEN 2 THEN d.`ManualValue` ELSE d.`NewValue` END
      FROM `Versions_Differences` d WHERE d.`Version` = Version AND d.`Revised` = 1;
  DECLARE CONTINUE HANDLER FOR NOT FOUND SET v_done = 1;
  OPEN c_diffs;
  diffs: LOOP
    FETCH c_diffs INTO v_table, v_field, v_key, v_value;
    IF v_done THEN LEAVE diffs; END IF;
    SET v_keys = JSON_KEYS(v_key), v_vals = JSON_ARRAY(), v_where = '', i = 0;
    WHILE i < COALESCE(JSON_LENGTH(v_keys), 0) DO
      SET v_col = JSON_VALUE(v_keys, CONCAT('$[', i, ']'));
      SET v_vals = JSON_ARRAY_APPEND(v_vals, '$', JSON_EXTRACT(v_key, CONCAT('$.', JSON_QUOTE(v_col))));
      SET v_where = CONCAT(v_where, IF(i = 0, '', ' AND '), 't.`', REPLACE(v_col, '`', '``'), '` = JSON_VALUE(k.`RowKey`, ''$[', i, ']'')');
      SET i = i + 1;
    END WHILE;
    IF v_where = '' THEN
      SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'A difference names no row';
    END IF;
    SET @h8_sql = CONCAT('UPDATE `', REPLACE(v_table, '`', '``'), '` t JOIN (SELECT ? AS `RowKey`) k SET t.`', REPLACE(v_field, '`', '``'), '` = ? WHERE ', v_where);
    PREPARE h8_stmt FROM @h8_sql;
    EXECUTE h8_stmt USING v_vals, v_value;
    DEALLOCATE PREPARE h8_stmt;
  END LOOP;
  CLOSE c_diffs;
  DELETE d FROM `Versions_Differences` d WHERE d.`Version` = Version AND (d.`Revised` = 1 OR COALESCE(OnlyUser, 0) = 0);
  UPDATE `Versions` v SET v.`VersionStatus` = 1 WHERE v.`VersionNumber` = Version;
  SET `RETURN_VALUE` = 1;
END$$

-- CronProcesses.SendMails: mails, attachments
CREATE PROCEDURE `pNet_LoadPendingOutboxMails`(OUT `RETURN_VALUE` INT)
BEGIN
  SELECT m.`Id`, m.`To`, m.`Subject`, m.`Body`, m.`FromEmail`, m.`ReplyTo`, m.`CC`, m.`FromName`, m.`CCO`
    FROM `Outbox_Mails` m WHERE m.`Status` = 0 ORDER BY m.`CreationDate`;
  SELECT a.`MailId`, a.`Path`, a.`FileName`
    FROM `Outbox_Mails_Attachments` a JOIN `Outbox_Mails` m ON m.`Id` = a.`MailId` WHERE m.`Status` = 0;
  SET `RETURN_VALUE` = 1;
END$$

-- CronProcesses.SendMails
CREATE PROCEDURE `pNet_MailSendUpdateStatusOK`(OUT `RETURN_VALUE` INT, IN `OKList` LONGTEXT)
BEGIN
  -- OKList: comma-separated ids.
  UPDATE `Outbox_Mails` m SET m.`Status` = 1, m.`SendDate` = NOW() WHERE FIND_IN_SET(m.`Id`, OKList) > 0;
  SET `RETURN_VALUE` = 1;
END$$

-- CronProcesses.SendMails
CREATE PROCEDURE `pNet_MailSendUpdateStatusErr`(OUT `RETURN_VALUE` INT, IN `Id` VARCHAR(128), IN `ErrorMsg` LONGTEXT, IN `OKList` LONGTEXT)
BEGIN
  UPDATE `Outbox_Mails` m SET m.`Status` = 2, m.`SendDate` = NOW(), m.`ErrorMsg` = ErrorMsg WHERE m.`Id` = Id;
  SET `RETURN_VALUE` = 1;
END$$

-- CronProcesses.SendSms
CREATE PROCEDURE `pNet_LoadPendingOutboxSms`(OUT `RETURN_VALUE` INT)
BEGIN
  SELECT s.`Phone`, s.`Text`, s.`Id` FROM `Outbox_Sms` s WHERE s.`Status` = 0 ORDER BY s.`CreationDate`;
  SET `RETURN_VALUE` = 1;
END$$

-- CronProcesses.SendSms
CREATE PROCEDURE `pNet_SmsSendUpdateStatusOK`(OUT `RETURN_VALUE` INT, IN `OKList` LONGTEXT)
BEGIN
  UPDATE `Outbox_Sms` s SET s.`Status` = 1, s.`SendDate` = NOW() WHERE FIND_IN_SET(s.`Id`, OKList) > 0;
  SET `RETURN_VALUE` = 1;
END$$

-- CronProcesses.SendSms
CREATE PROCEDURE `pNet_SmsSendUpdateStatusErr`(OUT `RETURN_VALUE` INT, IN `Id` VARCHAR(128), IN `ErrorMsg` LONGTEXT, IN `OKList` LONGTEXT)
BEGIN
  UPDATE `Outbox_Sms` s SET s.`Status` = 2, s.`SendDate` = NOW(), s.`ErrorMsg` = ErrorMsg WHERE s.`Id` = Id;
  SET `RETURN_VALUE` = 1;
END$$

-- Mails Processes.SyncFolder, Reception.SaveFolders
CREATE PROCEDURE `pNet_SaveMails_Folders`(OUT `RETURN_VALUE` INT, IN `MailAccountId` VARCHAR(128), IN `FolderId` VARCHAR(128), IN `Parent` VARCHAR(128), IN `Descrip` VARCHAR(4000), IN `CanSelect` TINYINT(1), IN `IsInbox` TINYINT(1), IN `IsOutbox` TINYINT(1), IN `IsSent` TINYINT(1))
BEGIN
  INSERT INTO `Mails_Folders` (`FolderId`, `Parent`, `Descrip`, `CanSelect`, `IsInbox`, `IsOutbox`, `IsSent`)
  VALUES (FolderId, Parent, Descrip, COALESCE(CanSelect, 1), COALESCE(IsInbox, 0), COALESCE(IsOutbox, 0), COALESCE(IsSent, 0))
  ON DUPLICATE KEY UPDATE `Parent` = VALUES(`Parent`), `Descrip` = VALUES(`Descrip`), `CanSelect` = VALUES(`CanSelect`), `IsInbox` = VALUES(`IsInbox`),
    `IsOutbox` = VALUES(`IsOutbox`), `IsSent` = VALUES(`IsSent`);
  INSERT IGNORE INTO `Mails_Folders_Accounts` (`MailAccountId`, `FolderId`) VALUES (MailAccountId, FolderId);
  SET `RETURN_VALUE` = 1;
END$$

-- Mails Reception.DownloadEmail
CREATE PROCEDURE `pNet_SaveEmail`(OUT `RETURN_VALUE` INT, IN `MessageId` VARCHAR(128), IN `MailAccountId` VARCHAR(128), IN `FolderId` VARCHAR(128), IN `Uid` VARCHAR(128), IN `HeaderMessageId` LONGTEXT, IN `Subject` LONGTEXT, IN `FromAddress` LONGTEXT, IN `FromName` LONGTEXT, IN `MailTo` LONGTEXT, IN `MailCC` LONGTEXT, IN `RcptTo` LONGTEXT, IN `ReturnPath` LONGTEXT, IN `InReplyTo` LONGTEXT, IN `MailDate` DATETIME, IN `Importance` VARCHAR(128), IN `MimeVersion` VARCHAR(128), IN `BodyHtml` LONGTEXT, IN `BodyText` LONGTEXT, IN `BodyRtf` LONGTEXT, IN `HasAttachments` TINYINT(1), IN `IsEncrypted` TINYINT(1), IN `IsSigned` TINYINT(1), IN `IsForward` TINYINT(1), IN `IsReply` TINYINT(1), IN `IsPartial` TINYINT(1), IN `PartialId` VARCHAR(128), IN `IsLinked` TINYINT(1), IN `Seen` TINYINT(1))
BEGIN
  REPLACE INTO `Mails` (`MessageId`, `MailAccountId`, `FolderId`, `Uid`, `HeaderMessageId`, `Subject`, `FromAddress`, `FromName`, `MailTo`, `MailCC`, `RcptTo`, `ReturnPath`, `InReplyTo`,
                        `MailDate`, `Importance`, `MimeVersion`, `BodyHtml`, `BodyText`, `BodyRtf`, `HasAttachments`, `IsEncrypted`, `IsSigned`, `IsForward`, `IsReply`, `IsPartial`,
                        `PartialId`, `IsLinked`, `Seen`)
  VALUES (MessageId, MailAccountId, FolderId, Uid, HeaderMessageId, Subject, FromAddress, FromName, MailTo, MailCC, RcptTo, ReturnPath, InReplyTo, MailDate, Importance, MimeVersion,
          BodyHtml, BodyText, BodyRtf, COALESCE(HasAttachments, 0), COALESCE(IsEncrypted, 0), COALESCE(IsSigned, 0), COALESCE(IsForward, 0), COALESCE(IsReply, 0),
          COALESCE(IsPartial, 0), PartialId, COALESCE(IsLinked, 0), COALESCE(Seen, 0));
  SET `RETURN_VALUE` = 1;
END$$

-- Mails Reception.DownloadMails / SyncDownloadMails
CREATE PROCEDURE `pNet_SaveEmails`(OUT `RETURN_VALUE` INT, IN `Tbl_Mails` LONGTEXT)
BEGIN
  -- Tbl_Mails: JSON array of mails (the SQL Server procedure takes a table-valued parameter); MailDate is the text of the
  -- program's DateTime (MM/dd/yyyy HH:mm:ss), the flags the text True or False.
  IF JSON_VALID(Tbl_Mails) THEN
    INSERT IGNORE INTO `Mails` (`MessageId`, `MailAccountId`, `FolderId`, `Uid`, `Subject`, `FromAddress`, `FromName`, `MailDate`, `Seen`,
                                `HeaderMessageId`, `MailTo`, `MailCC`, `RcptTo`, `ReturnPath`, `InReplyTo`, `Importance`, `MimeVersion`, `BodyHtml`, `BodyText`, `BodyRtf`,
                                `HasAttachments`, `IsEncrypted`, `IsSigned`, `IsForward`, `IsReply`, `IsPartial`, `PartialId`, `IsLinked`)
    SELECT j.`MessageId`, j.`MailAccountId`, j.`FolderId`, j.`Uid`, j.`Subject`, j.`FromAddress`, j.`FromName`, STR_TO_DATE(j.`MailDate`, '%m/%d/%Y %H:%i:%s'), j.`Seen` = 'True',
           j.`HeaderMessageId`, j.`MailTo`, j.`MailCC`, j.`RcptTo`, j.`ReturnPath`, j.`InReplyTo`, j.`Importance`, j.`MimeVersion`, j.`BodyHtml`, j.`BodyText`, j.`BodyRtf`,
           j.`HasAttachments` = 'True', j.`IsEncrypted` = 'True', j.`IsSigned` = 'True', j.`IsForward` = 'True', j.`IsReply` = 'True', j.`IsPartial` = 'True', j.`PartialId`,
           j.`IsLinked` = 'True'
      FROM JSON_TABLE(Tbl_Mails, '$[*]' COLUMNS (`MessageId` VARCHAR(128) PATH '$.MessageId', `MailAccountId` VARCHAR(128) PATH '$.MailAccountId',
           `FolderId` VARCHAR(128) PATH '$.FolderId', `Uid` BIGINT PATH '$.Uid', `Subject` LONGTEXT PATH '$.Subject', `FromAddress` LONGTEXT PATH '$.FromAddress',
           `FromName` LONGTEXT PATH '$.FromName', `MailDate` VARCHAR(64) PATH '$.MailDate', `Seen` VARCHAR(8) PATH '$.Seen',
           `HeaderMessageId` LONGTEXT PATH '$.HeaderMessageId', `MailTo` LONGTEXT PATH '$.MailTo', `MailCC` LONGTEXT PATH '$.MailCC', `RcptTo` LONGTEXT PATH '$.RcptTo',
           `ReturnPath` LONGTEXT PATH '$.ReturnPath', `InReplyTo` LONGTEXT PATH '$.InReplyTo', `Importance` VARCHAR(128) PATH '$.Importance',
           `MimeVersion` VARCHAR(128) PATH '$.MimeVersion', `BodyHtml` LONGTEXT PATH '$.BodyHtml', `BodyText` LONGTEXT PATH '$.BodyText', `BodyRtf` LONGTEXT PATH '$.BodyRtf',
           `HasAttachments` VARCHAR(8) PATH '$.HasAttachments', `IsEncrypted` VARCHAR(8) PATH '$.IsEncrypted', `IsSigned` VARCHAR(8) PATH '$.IsSigned',
           `IsForward` VARCHAR(8) PATH '$.IsForward', `IsReply` VARCHAR(8) PATH '$.IsReply', `IsPartial` VARCHAR(8) PATH '$.IsPartial',
           `PartialId` VARCHAR(128) PATH '$.PartialId', `IsLinked` VARCHAR(8) PATH '$.IsLinked')) j;
  ELSEIF Tbl_Mails IS NOT NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Tbl_Mails is not a JSON array';
  END IF;
  SET `RETURN_VALUE` = 1;
END$$

-- Mails Reception.DownloadAttachments
CREATE PROCEDURE `pNet_SaveEmailAttachments`(OUT `RETURN_VALUE` INT, IN `MessageId` VARCHAR(128), IN `AttachmentId` VARCHAR(128), IN `FileName` VARCHAR(4000), IN `ContentType` VARCHAR(128), IN `FilePath` VARCHAR(4000), IN `Size` VARCHAR(128), IN `IsEmbebed` TINYINT(1))
BEGIN
  REPLACE INTO `Mails_Attachments` (`MessageId`, `AttachmentId`, `FileName`, `ContentType`, `FilePath`, `Size`, `IsEmbebed`)
  VALUES (MessageId, AttachmentId, FileName, ContentType, FilePath, Size, COALESCE(IsEmbebed, 0));
  SET `RETURN_VALUE` = 1;
END$$

-- Mails Reception.LinkEmail
CREATE PROCEDURE `pNet_LinkEmail`(OUT `RETURN_VALUE` INT, IN `MessageId` VARCHAR(128), IN `Objectname` VARCHAR(128), IN `ObjectId` VARCHAR(128), IN `FolderId` VARCHAR(128))
BEGIN
  REPLACE INTO `Mails_Objects` (`MessageId`, `ObjectName`, `ObjectId`, `FolderId`) VALUES (MessageId, Objectname, ObjectId, FolderId);
  UPDATE `Mails` m SET m.`IsLinked` = 1 WHERE m.`MessageId` = MessageId;
  SET `RETURN_VALUE` = 1;
END$$

-- Mails Sending.DeleteEmail
CREATE PROCEDURE `pNet_DeleteLinkEmail`(OUT `RETURN_VALUE` INT, IN `MessageId` VARCHAR(128), IN `ObjectName` VARCHAR(128), IN `ObjectId` VARCHAR(128))
BEGIN
  DELETE l FROM `Mails_Objects` l WHERE l.`MessageId` = MessageId AND l.`ObjectName` = ObjectName AND l.`ObjectId` = ObjectId;
  UPDATE `Mails` m SET m.`IsLinked` = EXISTS (SELECT 1 FROM `Mails_Objects` o WHERE o.`MessageId` = MessageId) WHERE m.`MessageId` = MessageId;
  SET `RETURN_VALUE` = 1;
END$$

-- Mails Sending.DeleteEmail
CREATE PROCEDURE `pNet_DeleteEmail`(OUT `RETURN_VALUE` INT, IN `MessageId` VARCHAR(128), IN `ObjectName` VARCHAR(128), IN `ObjectId` VARCHAR(128))
BEGIN
  DELETE l FROM `Mails_Objects` l WHERE l.`MessageId` = MessageId;
  DELETE a FROM `Mails_Attachments` a WHERE a.`MessageId` = MessageId;
  DELETE m FROM `Mails` m WHERE m.`MessageId` = MessageId;
  SET `RETURN_VALUE` = 1;
END$$

-- VelreTraChimp.SaveCampaigns
CREATE PROCEDURE `pNet_InsertMailChimpCampaignsContacts`(OUT `RETURN_VALUE` INT, IN `Id` VARCHAR(128), IN `WebId` VARCHAR(128), IN `Type` VARCHAR(128), IN `CreateTime` DATETIME, IN `SendTime` DATETIME, IN `Status` VARCHAR(128), IN `EmailsSent` INT, IN `ContentType` VARCHAR(128), IN `ListId` VARCHAR(128), IN `Segmented` TINYINT(1), IN `FolderId` VARCHAR(128), IN `TemplateId` VARCHAR(128), IN `Title` VARCHAR(4000), IN `SubjectLine` VARCHAR(4000), IN `PreviewText` VARCHAR(4000), IN `FromName` VARCHAR(4000), IN `ReplyTo` VARCHAR(4000), IN `Synchronized` TINYINT(1), IN `Data` LONGTEXT)
BEGIN
  REPLACE INTO `MailChimp_Campaigns` (`Id`, `WebId`, `Type`, `CreateTime`, `SendTime`, `Status`, `EmailsSent`, `ContentType`, `ListId`, `Segmented`, `FolderId`, `TemplateId`,
                                     `Title`, `SubjectLine`, `PreviewText`, `FromName`, `ReplyTo`, `Synchronized`, `Data`)
  VALUES (Id, WebId, Type, CreateTime, SendTime, Status, EmailsSent, ContentType, ListId, COALESCE(Segmented, 0), FolderId, TemplateId, Title, SubjectLine, PreviewText, FromName,
          ReplyTo, COALESCE(Synchronized, 0), Data);
  SET `RETURN_VALUE` = 1;
END$$

-- DocumentManager_ELVAVEL: DocGuid, CreationDate, Category
CREATE PROCEDURE `pNet_SaveDocument`(OUT `RETURN_VALUE` INT, IN `ObjectName` VARCHAR(128), IN `ObjectId` VARCHAR(128), IN `DocumentName` VARCHAR(4000), IN `DocumentExtension` VARCHAR(128), IN `DocumentType` VARCHAR(128), IN `Path` VARCHAR(4000), IN `DownloadLink` LONGTEXT, IN `InProgress` TINYINT(1), IN `CloudId` VARCHAR(128), IN `DefaultCategory` VARCHAR(128))
BEGIN
  DECLARE v_id VARCHAR(36);
  SET v_id = UUID();
  INSERT INTO `Documents` (`DocGuid`, `ObjectName`, `ObjectId`, `DocumentName`, `DocumentExtension`, `DocumentType`, `Path`, `DownloadLink`, `InProgress`, `CloudId`, `CategoryId`)
  VALUES (v_id, ObjectName, ObjectId, DocumentName, DocumentExtension, DocumentType, Path, DownloadLink, COALESCE(InProgress, 0), CloudId, DefaultCategory);
  INSERT INTO `Documents_Objects` (`DocGuid`, `ObjectName`, `ObjectId`) VALUES (v_id, ObjectName, ObjectId);
  SELECT d.`DocGuid`, d.`CreationDate`, c.`Category` FROM `Documents` d LEFT JOIN `Documents_Category` c ON c.`CategoryId` = d.`CategoryId` WHERE d.`DocGuid` = v_id;
  SET `RETURN_VALUE` = 1;
END$$

-- DocumentManager.AppendToDocument
CREATE PROCEDURE `pNet_FinishDocument`(OUT `RETURN_VALUE` INT, IN `DocumentId` VARCHAR(128))
BEGIN
  UPDATE `Documents` d SET d.`InProgress` = 0 WHERE d.`DocGuid` = DocumentId;
  SET `RETURN_VALUE` = 1;
END$$

-- ImageManager_ELVAVEL.SetImage
CREATE PROCEDURE `pNet_SaveImage`(OUT `RETURN_VALUE` INT, IN `ObjectName` VARCHAR(128), IN `ObjectId` VARCHAR(128), IN `Name` VARCHAR(4000), IN `Descrip` LONGTEXT, IN `Path` VARCHAR(4000), IN `ImageClassId` VARCHAR(128), IN `CreationDate` VARCHAR(128))
BEGIN
  DECLARE v_id VARCHAR(36);
  SET v_id = UUID();
  INSERT INTO `Objects_Images` (`ImageId`, `ObjectName`, `ObjectId`, `Name`, `Descrip`, `Path`, `ImageClassId`, `CreationDate`, `MainImage`, `OrderNumber`)
  SELECT v_id, ObjectName, ObjectId, Name, Descrip, Path, NULLIF(ImageClassId, ''), COALESCE(STR_TO_DATE(NULLIF(CreationDate, ''), '%Y-%m-%d %H:%i:%s'), NOW()),
         NOT EXISTS (SELECT 1 FROM `Objects_Images` i WHERE i.`ObjectName` = ObjectName AND i.`ObjectId` = ObjectId),
         (SELECT COUNT(*) FROM `Objects_Images` i WHERE i.`ObjectName` = ObjectName AND i.`ObjectId` = ObjectId);
  SELECT i.`ImageId`, i.`ObjectName`, i.`ObjectId`, i.`Name`, i.`Descrip`, i.`ImageClassId`, i.`MainImage`, i.`Path`, i.`CreationDate`
    FROM `Objects_Images` i WHERE i.`ImageId` = v_id;
  SET `RETURN_VALUE` = 1;
END$$

-- ImageManager_ELVAVEL.RemoveImage / RemoveAllImages
CREATE PROCEDURE `pNet_RemoveImage`(OUT `RETURN_VALUE` INT, IN `ImageId` VARCHAR(128))
BEGIN
  SELECT i.`ImageId`, i.`ObjectName`, i.`ObjectId`, i.`Path` FROM `Objects_Images` i WHERE i.`ImageId` = ImageId;
  DELETE i FROM `Objects_Images` i WHERE i.`ImageId` = ImageId;
  SET `RETURN_VALUE` = 1;
END$$

-- ImageRecognitionManager: ImageId, ObjectName, ObjectId, Name, OrderNumber, Path
CREATE PROCEDURE `pNet_SaveImageRecognition`(OUT `RETURN_VALUE` INT, IN `ObjectName` VARCHAR(128), IN `ObjectId` VARCHAR(128), IN `Name` VARCHAR(4000), IN `Path` VARCHAR(4000))
BEGIN
  DECLARE v_id VARCHAR(36);
  SET v_id = UUID();
  INSERT INTO `Objects_Images_Recognition` (`ImageId`, `ObjectName`, `ObjectId`, `Name`, `Path`, `OrderNumber`)
  VALUES (v_id, ObjectName, ObjectId, Name, Path, (SELECT COUNT(*) + 1 FROM `Objects_Images_Recognition` i WHERE i.`ObjectName` = ObjectName AND i.`ObjectId` = ObjectId));
  SELECT i.`ImageId`, i.`ObjectName`, i.`ObjectId`, i.`Name`, i.`OrderNumber`, i.`Path` FROM `Objects_Images_Recognition` i WHERE i.`ImageId` = v_id;
  SET `RETURN_VALUE` = 1;
END$$

-- ImageRecognitionManager.RemoveImageELVAVEL
CREATE PROCEDURE `pNet_RemoveImageRecognition`(OUT `RETURN_VALUE` INT, IN `ImageId` VARCHAR(128))
BEGIN
  SELECT i.`ImageId` FROM `Objects_Images_Recognition` i WHERE i.`ImageId` = ImageId;
  DELETE i FROM `Objects_Images_Recognition` i WHERE i.`ImageId` = ImageId;
  SET `RETURN_VALUE` = 1;
END$$

-- GoogleTranslate.UpdateCultureEntries (SqlCommand)
CREATE PROCEDURE `pNet_SetCultureEntries`(OUT `RETURN_VALUE` INT, IN `translated` LONGTEXT)
BEGIN
  -- translated: JSON array of {Original, CultureId, Text, Area} (the SQL Server procedure takes a table-valued parameter).
  IF JSON_VALID(translated) THEN
    REPLACE INTO `Translate` (`Original`, `CultureId`, `Area`, `Text`)
    SELECT j.`o`, j.`c`, j.`a`, j.`t`
      FROM JSON_TABLE(translated, '$[*]' COLUMNS (`o` VARCHAR(128) PATH '$.Original', `c` VARCHAR(128) PATH '$.CultureId',
                                                `a` VARCHAR(128) PATH '$.Area', `t` LONGTEXT PATH '$.Text')) j;
  ELSEIF translated IS NOT NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'translated is not a JSON array';
  END IF;
  SET `RETURN_VALUE` = 1;
END$$

-- GoogleTranslate.GenerateCultureEntries (SqlCommand)
CREATE PROCEDURE `pNet_GenerateCultureEntries`(OUT `RETURN_VALUE` INT, IN `CultureId` VARCHAR(128), IN `Origin` INT)
BEGIN
  INSERT IGNORE INTO `Translate` (`Original`, `CultureId`, `Area`, `Text`)
  SELECT t.`Original`, CultureId, t.`Area`, '' FROM `Translate` t WHERE t.`CultureId` = 'en-gb';
  SET `RETURN_VALUE` = 1;
END$$

-- BasicTests.TestMissingTranslations
CREATE PROCEDURE `pNet_TestCultureEntries`(OUT `RETURN_VALUE` INT, IN `CultureId` VARCHAR(128), IN `Origin` INT)
BEGIN
  SELECT t.`Original`, t.`Area` FROM `Translate` t WHERE t.`CultureId` = CultureId AND COALESCE(t.`Text`, '') = '';
  SET `RETURN_VALUE` = 1;
END$$

-- SysProcess.OfflineCloneObject: Code (JSCode)
CREATE PROCEDURE `pNet_OfflineCloneObject`(OUT `RETURN_VALUE` INT, IN `AppName` VARCHAR(128), IN `ObjectName` VARCHAR(128), IN `Properties` LONGTEXT, IN `NewObjectName` VARCHAR(128), IN `NewCollectionName` VARCHAR(128))
BEGIN
  -- Copies ObjectName as the offline object NewObjectName (and its collection NewCollectionName) with the properties
  -- named in Properties (comma-separated; all when empty) and adds it to the application AppName.
  -- Code: the script the client runs afterwards (JSCode), none here.
  INSERT INTO `Objects` (`ObjectName`, `Descrip`, `Offline`, `Iscollection`, `TableName`, `Schema`, `WhereSentence`, `ConfigDB`, `OrderBy`, `AIDescrip`, `IconName`, `IconCssClass`, `ImagePath`, `UniqueIdentifierField`, `ShowDefaultMenu`, `DefaultPageSize`, `ParsedDescrip`, `Auditable`, `AuditableErrors`, `Active`, `TransactionOn`, `CanInsert`, `CanUpdate`, `CanDelete`, `CanView`, `InsertType`, `UpdateType`, `DeleteType`, `InsertProcessName`, `UpdateProcessName`, `DeleteProcessName`, `BeforeInsert`, `AfterInsert`, `BeforeUpdate`, `AfterUpdate`, `BeforeDelete`, `AfterDelete`, `LoadProcessName`, `HelpId`, `OverrideObjectName`, `OverrideObjectWhere`, `NavigateNodeId`, `Clonable`, `ViewKeys`, `IgnoreDBRequired`, `FriendlyURL`, `DeleteConfirm`, `ConfirmOkText`, `WebAPI_CanView`, `WebAPI_CanViewCollection`, `WebAPI_CanInsert`, `WebAPI_CanEdit`, `WebAPI_CanDelete`, `WebAPI_CanPrint`, `ConnStringID`)
  SELECT NewObjectName, o.`Descrip`, 1, o.`Iscollection`, o.`TableName`, o.`Schema`, o.`WhereSentence`, o.`ConfigDB`, o.`OrderBy`, o.`AIDescrip`, o.`IconName`, o.`IconCssClass`, o.`ImagePath`, o.`UniqueIdentifierField`, o.`ShowDefaultMenu`, o.`DefaultPageSize`, o.`ParsedDescrip`, o.`Auditable`, o.`AuditableErrors`, o.`Active`, o.`TransactionOn`, o.`CanInsert`, o.`CanUpdate`, o.`CanDelete`, o.`CanView`, o.`InsertType`, o.`UpdateType`, o.`DeleteType`, o.`InsertProcessName`, o.`UpdateProcessName`, o.`DeleteProcessName`, o.`BeforeInsert`, o.`AfterInsert`, o.`BeforeUpdate`, o.`AfterUpdate`, o.`BeforeDelete`, o.`AfterDelete`, o.`LoadProcessName`, o.`HelpId`, o.`OverrideObjectName`, o.`OverrideObjectWhere`, o.`NavigateNodeId`, o.`Clonable`, o.`ViewKeys`, o.`IgnoreDBRequired`, o.`FriendlyURL`, o.`DeleteConfirm`, o.`ConfirmOkText`, o.`WebAPI_CanView`, o.`WebAPI_CanViewCollection`, o.`WebAPI_CanInsert`, o.`WebAPI_CanEdit`, o.`WebAPI_CanDelete`, o.`WebAPI_CanPrint`, o.`ConnStringID` FROM `Objects` o WHERE o.`ObjectName` = ObjectName;
  IF COALESCE(NewCollectionName, '') <> '' THEN
    INSERT INTO `Objects` (`ObjectName`, `Descrip`, `Iscollection`, `ObjectChildName`, `TableName`, `Schema`, `ConfigDB`, `ConnStringID`, `InsertType`, `UpdateType`, `DeleteType`, `CanDelete`, `Offline`)
    SELECT NewCollectionName, o.`Descrip`, 1, NewObjectName, o.`TableName`, o.`Schema`, o.`ConfigDB`, o.`ConnStringID`, o.`InsertType`, o.`UpdateType`, o.`DeleteType`, 0, 1
      FROM `Objects` o WHERE o.`ObjectName` = ObjectName;
  END IF;
  INSERT INTO `Objects_Properties` (`ObjectName`, `PropertyName`, `TypeId`, `PositionX`, `PositionY`, `Width`, `Height`, `Hide`, `ClientReadOnly`, `FormDisplay`, `SearchTypes`, `DefaultSearchType`, `Mask`, `SQlSentence`, `SQLEditSentence`, `SQLFilter`, `Autoselect`, `SQLDisplayField`, `SQLValueField`, `SQLObjectName`, `SQLViewName`, `SQLOfflineSentence`, `SQLOfflineOrderBy`, `DirectTemplate`, `WhereSentence`, `Label`, `Locked`, `DefaultValue`, `PersistDefaultValue`, `IgnoreDBDefaultValue`, `DetachedFromDB`, `SearchFunction`, `SearchCollection`, `SearchWhere`, `SearchReturnFields`, `SecurityObject`, `AllowNew`, `AllowNewFunction`, `AllowNewReturnFields`, `AllowNewDefaults`, `ObjNameLink`, `ObjWhereLink`, `ObjModeLink`, `PageNameLink`, `TargetIdLink`, `TargetIdAllowNew`, `ChatGPTSettingId`, `Style`, `CSSClass`, `LabelStyle`, `LabelCSSClass`, `DecimalPlaces`, `RootPath`, `FormatString`, `Tag`, `HelpId`, `ConnStringId`, `IsRequired`, `IsRequiredMessage`, `minValue`, `minValueMessage`, `maxValue`, `maxValueMessage`, `RegExp`, `RegExpText`, `SQLValidator`, `ValidatorMessage`, `OnChangeJsFunction`, `OnChangeProcessName`, `PlaceHolder`, `WebComponent`, `OfflineWebComponent`, `IconClass`, `IconName`, `Separator`, `AutoIncrementFunction`, `AutoIncrement`, `CascadeDependencies`, `RootPathType`, `PageSize`, `ImageCompressionType`, `ImageMaxWidth`, `ImageMaxHeight`, `Offline`, `ExtensionId`, `Extensions`, `HasDependencies`, `HasDependingProperties`, `ThrowDependenciesOnInvalid`, `BarcodeReaders`, `ToolbarName`, `ComboAllowSave`, `ComboAllowSave_Object`, `ComboAllowSave_DisplayField`, `ComboAllowSave_ValueField`, `ComboAllowSave_Defaults`, `ComboAllowSave_WarningMessage`, `CustomPropName`, `IsCustomControl`, `ShowValuesInApi`, `DescriptionInApi`)
  SELECT NewObjectName, x.`PropertyName`, x.`TypeId`, x.`PositionX`, x.`PositionY`, x.`Width`, x.`Height`, x.`Hide`, x.`ClientReadOnly`, x.`FormDisplay`, x.`SearchTypes`, x.`DefaultSearchType`, x.`Mask`, x.`SQlSentence`, x.`SQLEditSentence`, x.`SQLFilter`, x.`Autoselect`, x.`SQLDisplayField`, x.`SQLValueField`, x.`SQLObjectName`, x.`SQLViewName`, x.`SQLOfflineSentence`, x.`SQLOfflineOrderBy`, x.`DirectTemplate`, x.`WhereSentence`, x.`Label`, x.`Locked`, x.`DefaultValue`, x.`PersistDefaultValue`, x.`IgnoreDBDefaultValue`, x.`DetachedFromDB`, x.`SearchFunction`, x.`SearchCollection`, x.`SearchWhere`, x.`SearchReturnFields`, x.`SecurityObject`, x.`AllowNew`, x.`AllowNewFunction`, x.`AllowNewReturnFields`, x.`AllowNewDefaults`, x.`ObjNameLink`, x.`ObjWhereLink`, x.`ObjModeLink`, x.`PageNameLink`, x.`TargetIdLink`, x.`TargetIdAllowNew`, x.`ChatGPTSettingId`, x.`Style`, x.`CSSClass`, x.`LabelStyle`, x.`LabelCSSClass`, x.`DecimalPlaces`, x.`RootPath`, x.`FormatString`, x.`Tag`, x.`HelpId`, x.`ConnStringId`, x.`IsRequired`, x.`IsRequiredMessage`, x.`minValue`, x.`minValueMessage`, x.`maxValue`, x.`maxValueMessage`, x.`RegExp`, x.`RegExpText`, x.`SQLValidator`, x.`ValidatorMessage`, x.`OnChangeJsFunction`, x.`OnChangeProcessName`, x.`PlaceHolder`, x.`WebComponent`, x.`OfflineWebComponent`, x.`IconClass`, x.`IconName`, x.`Separator`, x.`AutoIncrementFunction`, x.`AutoIncrement`, x.`CascadeDependencies`, x.`RootPathType`, x.`PageSize`, x.`ImageCompressionType`, x.`ImageMaxWidth`, x.`ImageMaxHeight`, x.`Offline`, x.`ExtensionId`, x.`Extensions`, x.`HasDependencies`, x.`HasDependingProperties`, x.`ThrowDependenciesOnInvalid`, x.`BarcodeReaders`, x.`ToolbarName`, x.`ComboAllowSave`, x.`ComboAllowSave_Object`, x.`ComboAllowSave_DisplayField`, x.`ComboAllowSave_ValueField`, x.`ComboAllowSave_Defaults`, x.`ComboAllowSave_WarningMessage`, x.`CustomPropName`, x.`IsCustomControl`, x.`ShowValuesInApi`, x.`DescriptionInApi` FROM `Objects_Properties` x
   WHERE x.`ObjectName` = ObjectName AND (COALESCE(Properties, '') = '' OR FIND_IN_SET(x.`PropertyName`, REPLACE(Properties, ' ', '')) > 0);
  INSERT IGNORE INTO `Offline_Objects` (`AppName`, `ObjectName`) VALUES (AppName, NewObjectName);
  SELECT CAST(NULL AS CHAR) AS `JSCode`;
  SET `RETURN_VALUE` = 1;
END$$

-- ObjectProperty(CustomPropertyName)
CREATE PROCEDURE `GetCustomProperty`(OUT `RETURN_VALUE` INT, IN `CustomPropertyName` VARCHAR(128))
BEGIN
  SELECT c.`CustomPropName`, c.`TypeId`, c.`WebComponent`, c.`OfflineWebComponent`, c.`SQLSentence`, c.`SQLEditSentence`, c.`SQLFilter`, c.`SQLValueField`, c.`SQLDisplayField`, c.`WhereSentence`, c.`Label`, c.`Height`, c.`Width`, c.`Defaultvalue`, c.`PersistDefaultValue`, c.`IgnoreDBDefaultvalue`, c.`DetachedFromDB`, c.`SearchFunction`, c.`SearchCollection`, c.`SearchWhere`, c.`SearchReturnFields`, c.`SecurityObject`, c.`AllowNew`, c.`AllowNewFunction`, c.`AllowNewReturnFields`, c.`AllowNewDefaults`, c.`TargetIdAllowNew`, c.`TargetIdLink`, c.`ChatGPTSettingId`, c.`Style`, c.`CSSClass`, c.`LabelStyle`, c.`LabelCSSClass`, c.`RootPath`, c.`FormatString`, c.`DirectTemplate`, c.`Tag`, c.`HelpId`, c.`IsRequired`, c.`IsRequiredMessage`, c.`minvalue`, c.`minvalueMessage`, c.`maxvalue`, c.`maxvalueMessage`, c.`RegExp`, c.`RegExpText`, c.`OnChangeJsFunction`, c.`OnChangeProcessName`, c.`PlaceHolder`, c.`Separator`
    FROM `Objects_Custom_Properties` c
   WHERE c.`CustomPropName` = CustomPropertyName;
  SET `RETURN_VALUE` = 1;
END$$

-- SysProcess.UpdateQuickSetting
CREATE PROCEDURE `pNetUpdateQuickSetting`(OUT `RETURN_VALUE` INT, IN `ObjectName` VARCHAR(128), IN `ProcessName` VARCHAR(128), IN `ReportName` VARCHAR(128), IN `PropertyName` VARCHAR(128), IN `SettingName` VARCHAR(128), IN `StringValue` LONGTEXT, IN `BitValue` TINYINT(1), IN `IsBoolean` TINYINT(1))
BEGIN
  -- Sets the column SettingName of one property (ObjectName/PropertyName), process parameter (ProcessName/PropertyName),
  -- report parameter (ReportName/PropertyName) or, without PropertyName, of the object, process or report itself.
  DECLARE v_table VARCHAR(64);
  DECLARE v_where VARCHAR(1000);
  IF COALESCE(ObjectName, '') <> '' THEN
    SET v_table = IF(COALESCE(PropertyName, '') <> '', 'Objects_Properties', 'Objects');
    SET v_where = CONCAT('`ObjectName` = ', QUOTE(ObjectName), IF(COALESCE(PropertyName, '') <> '', CONCAT(' AND `PropertyName` = ', QUOTE(PropertyName)), ''));
  ELSEIF COALESCE(ProcessName, '') <> '' THEN
    SET v_table = IF(COALESCE(PropertyName, '') <> '', 'Processes_Params', 'Processes');
    SET v_where = CONCAT('`ProcessName` = ', QUOTE(ProcessName), IF(COALESCE(PropertyName, '') <> '', CONCAT(' AND `ParamName` = ', QUOTE(PropertyName)), ''));
  ELSE
    SET v_table = IF(COALESCE(PropertyName, '') <> '', 'Reports_Params', 'Reports');
    SET v_where = CONCAT('`ReportName` = ', QUOTE(ReportName), IF(COALESCE(PropertyName, '') <> '', CONCAT(' AND `ParamName` = ', QUOTE(PropertyName)), ''));
  END IF;
  IF NOT EXISTS (SELECT 1 FROM information_schema.COLUMNS c WHERE c.TABLE_SCHEMA = DATABASE() AND c.TABLE_NAME = v_table AND c.COLUMN_NAME = SettingName) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Unknown setting';
  END IF;
  SET @h8_sql = CONCAT('UPDATE `', v_table, '` SET `', SettingName, '` = ',
                       IF(COALESCE(IsBoolean, 0), IF(COALESCE(BitValue, 0), '1', '0'), COALESCE(QUOTE(StringValue), 'NULL')), ' WHERE ', v_where);
  PREPARE h8_stmt FROM @h8_sql;
  EXECUTE h8_stmt;
  DEALLOCATE PREPARE h8_stmt;
  SET `RETURN_VALUE` = 1;
END$$

-- Offline.CreateSync
CREATE PROCEDURE `pOffline_CreateSync`(OUT `RETURN_VALUE` INT, IN `SyncId` VARCHAR(128), IN `AppName` VARCHAR(128), IN `UserName` VARCHAR(128), IN `SyncType` VARCHAR(128), IN `DeviceToken` LONGTEXT)
BEGIN
  INSERT INTO `Offline_Syncs` (`SyncId`, `AppName`, `UserName`, `SyncType`, `DeviceToken`) VALUES (SyncId, AppName, UserName, SyncType, DeviceToken)
  ON DUPLICATE KEY UPDATE `SyncType` = VALUES(`SyncType`), `DeviceToken` = VALUES(`DeviceToken`);
  SET `RETURN_VALUE` = 1;
END$$

-- Offline.SendTable
CREATE PROCEDURE `pOffline_SendTable`(OUT `RETURN_VALUE` INT, IN `SyncId` VARCHAR(128), IN `AppName` VARCHAR(128), IN `UserName` VARCHAR(128), IN `TableName` VARCHAR(128), IN `PageNumber` INT, IN `JsonValue` LONGTEXT, IN `SyncType` VARCHAR(128))
BEGIN
  REPLACE INTO `Offline_Syncs_Tables` (`SyncId`, `TableName`, `PageNumber`, `JsonValue`, `SyncType`) VALUES (SyncId, TableName, COALESCE(PageNumber, 0), JsonValue, SyncType);
  SET `RETURN_VALUE` = 1;
END$$

-- Offline location data
CREATE PROCEDURE `pOffline_SendLocationData`(OUT `RETURN_VALUE` INT, IN `Locations` LONGTEXT)
BEGIN
  -- Locations: JSON array of {UserId, Date, Latitude, Longitude, Speed, Altitude, Accuracy, ActivityType, Battery} (the SQL Server
  -- procedure takes a table-valued parameter); Date is the text of the program's DateTime (MM/dd/yyyy HH:mm:ss).
  IF JSON_VALID(Locations) THEN
    INSERT INTO `Offline_Locations` (`UserId`, `Date`, `Latitude`, `Longitude`, `Speed`, `Altitude`, `Accuracy`, `ActivityType`, `Battery`)
    SELECT j.`u`, STR_TO_DATE(j.`d`, '%m/%d/%Y %H:%i:%s'), j.`la`, j.`lo`, j.`s`, j.`al`, j.`ac`, j.`t`, j.`b`
      FROM JSON_TABLE(Locations, '$[*]' COLUMNS (`u` VARCHAR(128) PATH '$.UserId', `d` VARCHAR(64) PATH '$.Date', `la` VARCHAR(64) PATH '$.Latitude',
           `lo` VARCHAR(64) PATH '$.Longitude', `s` VARCHAR(64) PATH '$.Speed', `al` VARCHAR(64) PATH '$.Altitude', `ac` INT PATH '$.Accuracy',
           `t` VARCHAR(64) PATH '$.ActivityType', `b` VARCHAR(64) PATH '$.Battery')) j;
  ELSEIF Locations IS NOT NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Locations is not a JSON array';
  END IF;
  SET `RETURN_VALUE` = 1;
END$$

-- Offline.GetAppConfig
CREATE PROCEDURE `pOffline_GetAppConfig`(OUT `RETURN_VALUE` INT, IN `AppName` VARCHAR(128), IN `User` VARCHAR(128), IN `UserName` VARCHAR(128), IN `SyncType` VARCHAR(128))
BEGIN
  -- The configuration an offline application loads: Objects, Views, Templates, Relations, Scripts, Styles, DocConfig, ImgConfig,
  -- Resources, TemplatesGroups, Profile, Tracking, GeneralConf.
  SELECT o.* FROM `Objects` o JOIN `Offline_Objects` a ON a.`ObjectName` = o.`ObjectName` WHERE a.`AppName` = AppName;
  SELECT v.* FROM `Objects_Views` v JOIN `Offline_Objects` a ON a.`ObjectName` = v.`ObjectName` WHERE a.`AppName` = AppName;
  SELECT t.* FROM `Objects_Templates` t JOIN `Offline_Objects` a ON a.`ObjectName` = t.`ObjectName` WHERE a.`AppName` = AppName;
  SELECT r.* FROM `Objects_Relations` r JOIN `Offline_Objects` a ON a.`ObjectName` = r.`ObjectName` WHERE a.`AppName` = AppName;
  SELECT p.`Path` FROM `Profiles_Js` p JOIN `AspNetUsers` u ON u.`ProfileName` = p.`ProfileName` WHERE u.`Id` = `User` AND p.`InterfaceTypeId` IN (-2, -1);
  SELECT p.`Id`, p.`Path` FROM `Profiles_Plugins` p JOIN `AspNetUsers` u ON u.`ProfileName` = p.`ProfileName` WHERE u.`Id` = `User` AND p.`InterfaceTypeId` IN (-2, -1) AND p.`Type` = 'css';
  SELECT c.* FROM `Documents_Objects_Config` c JOIN `Offline_Objects` a ON a.`ObjectName` = c.`ObjectName` WHERE a.`AppName` = AppName;
  SELECT c.* FROM `Objects_Images_Settings` c JOIN `Offline_Objects` a ON a.`ObjectName` = c.`ObjectName` WHERE a.`AppName` = AppName;
  SELECT t.`Original`, t.`Text`, t.`Area` FROM `Translate` t JOIN `AspNetUsers` u ON u.`CultureId` = t.`CultureId` WHERE u.`Id` = `User`;
  SELECT g.* FROM `Objects_Templates_Groups` g JOIN `Objects_Templates` t ON t.`TemplateId` = g.`TemplateId` JOIN `Offline_Objects` a ON a.`ObjectName` = t.`ObjectName` WHERE a.`AppName` = AppName;
  SELECT u.`Id`, u.`UserName`, u.`Email`, u.`Name`, u.`SurName`, u.`NickName`, u.`CultureId`, u.`Avatar` FROM `AspNetUsers` u WHERE u.`Id` = `User`;
  SELECT l.`Date`, l.`Latitude`, l.`Longitude` FROM `Offline_Locations` l WHERE l.`UserId` = `User` ORDER BY l.`Date` DESC LIMIT 1;
  SELECT a.`AppName`, a.`Descrip`, a.`Logo`, a.`SyncDataProcessName` FROM `Offline_Apps` a WHERE a.`AppName` = AppName;
  SET `RETURN_VALUE` = 1;
END$$

-- 007 BrisaVioProvider.ChatGPTUserCanExec: 1 when the user may use the assistant
CREATE PROCEDURE `CG_ASSISTANT_SP_VLD_ACCESS`(OUT `RETURN_VALUE` INT, IN `CG_ASSISTANT_ID` VARCHAR(128), IN `USR_CODE` VARCHAR(128))
BEGIN
  SET `RETURN_VALUE` = EXISTS(SELECT 1 FROM `CG_ASSISTANT_USERS` u WHERE u.`CG_ASSISTANT_ID` = CG_ASSISTANT_ID AND u.`USR_CODE` = USR_CODE);
END$$

-- 007 BrisaVioProvider.LoadAssistantSettings: the assistant (CG_ASSIS), its knowledge bases (RAG), the tables it may query (USERINFO) and its buttons (BUTTONS)
CREATE PROCEDURE `CG_ASSISTANT_SP_QRY_SETTINT`(OUT `RETURN_VALUE` INT, IN `CG_ASSISTANT_ID` VARCHAR(128))
BEGIN
  SELECT a.`CG_ASSISTANT_ID`, a.`CG_ASSISTANT_NAME`, a.`DESCRIP`, a.`CG_ASSISTANT_ROL`, a.`CG_PROFILE_PHOTO`, a.`CGP_API_URL`, a.`CGP_TOKEN`,
         a.`CAS_MODEL`, a.`CAS_REASONING`, a.`CAS_VERBOSITY`, a.`CAS_TEMPERATURE`, a.`CG_INTROMSG`, a.`CAS_TOOLS`, a.`CAS_PROMPT`,
         a.`CG_CALL_PROCESS`, a.`CG_HAS_DB_ACCESS`, a.`CAS_CAN_RAG`, a.`CAS_CAN_WEB`, a.`ENG_TOKEN_LIMIT`, a.`ENG_STRUCTURE`, a.`ENG_NAME`,
         a.`USC_CONNECTION`, a.`CG_CONTEXT_LEVEL`
    FROM `CG_ASSISTANT` a
   WHERE a.`CG_ASSISTANT_ID` = CG_ASSISTANT_ID;
  SELECT r.`OBJ_RAGCONFIG_ID`, r.`RCF_FULLDOCUMENT`, r.`CGD_DESCRIP`, r.`CGD_DIMEMSIONS`, r.`CGD_RAG_CONFIG_ID`, r.`CGD_MODEL`,
         r.`CGD_MIN_WORDSPERSEGMENT`, r.`CGD_VECTOR_THRESHOLD`, r.`OBJ_NAME`, r.`CGD_PROPERTIES_TO_SEARCH`
    FROM `CG_ASSISTANT_RAG` r
   WHERE r.`CG_ASSISTANT_ID` = CG_ASSISTANT_ID;
  SELECT t.`CG_ASSISTANT_ID`, t.`USC_CONNECTION`, t.`TABLE_CATALOG`
    FROM `CG_ASSISTANT_TABLES` t
   WHERE t.`CG_ASSISTANT_ID` = CG_ASSISTANT_ID;
  SELECT b.`CG_ASSISTANT_ID`, b.`CG_BUTTON_ID`, b.`CG_BUTTON_PROMPT`, b.`CG_BUTTON_ICON`, b.`CG_BUTTON_TITLE`
    FROM `CG_ASSISTANT_BUTTONS` b
   WHERE b.`CG_ASSISTANT_ID` = CG_ASSISTANT_ID
   ORDER BY b.`CG_BUTTON_ID`;
  SET `RETURN_VALUE` = 1;
END$$

-- 007 BrisaVioProvider.ComposeBaseTools: the tools (TOOLS) and the parameters of each type of tool (DETAIL)
CREATE PROCEDURE `CG_TOOL_SP_QRY_TOOLS`(OUT `RETURN_VALUE` INT)
BEGIN
  SELECT t.`CG_TOOL_ID`, t.`CG_TYPE_OF_TOOL`, t.`DESCRIP`, t.`CG_REQ`
    FROM `CG_TOOL` t
   ORDER BY t.`CG_TOOL_ID`;
  SELECT d.`CG_TYPE_OF_TOOL`, d.`CG_NAME`, d.`CG_TYPE`, d.`DESCRIP`, d.`CG_REQ`
    FROM `CG_TOOL_DETAIL` d
   ORDER BY d.`CG_TYPE_OF_TOOL`, d.`CG_NAME`;
  SET `RETURN_VALUE` = 1;
END$$

-- 007 BrisaVioProvider.ComposeBaseTools: the parameters of a type of tool
CREATE PROCEDURE `CG_TOOL_SP_QRY_DETAIL`(OUT `RETURN_VALUE` INT, IN `CG_TYPE_OF_TOOL` VARCHAR(128))
BEGIN
  SELECT d.`CG_TYPE_OF_TOOL`, d.`CG_NAME`, d.`CG_TYPE`, d.`DESCRIP`, d.`CG_REQ`
    FROM `CG_TOOL_DETAIL` d
   WHERE d.`CG_TYPE_OF_TOOL` = CG_TYPE_OF_TOOL
   ORDER BY d.`CG_NAME`;
  SET `RETURN_VALUE` = 1;
END$$

-- 007 BrisaVioProvider.ComposeProcessesTools: the processes the assistant offers as tools (ASSISTPROCESS)
CREATE PROCEDURE `CG_ASSISTANT_SP_QRY_PROCESS`(OUT `RETURN_VALUE` INT, IN `CG_ASSISTANT_ID` VARCHAR(128))
BEGIN
  SELECT p.`ENT_ENTITY`, p.`CAS_CUSTOM_PROMPT`
    FROM `CG_ASSISTANT_PROCESS` p
   WHERE p.`CG_ASSISTANT_ID` = CG_ASSISTANT_ID
   ORDER BY p.`ENT_ENTITY`;
  SET `RETURN_VALUE` = 1;
END$$

-- 007 BrisaVioProvider.ComposeProcessesTools: the parameters of one process tool (FUNC)
CREATE PROCEDURE `CG_ASSISTANT_SP_QRY_PROCESSFIELDS`(OUT `RETURN_VALUE` INT, IN `PROCESSNAME` VARCHAR(128))
BEGIN
  SELECT f.`CGP_PARAMETER_NAME`, f.`CGP_DESCRIPTION`, f.`CGP_USER_TYPE`, f.`CGP_REQUIRED`
    FROM `CG_ASSISTANT_PROCESSFIELDS` f
   WHERE f.`ENT_ENTITY` = PROCESSNAME
   ORDER BY f.`CGP_PARAMETER_NAME`;
  SET `RETURN_VALUE` = 1;
END$$

-- 007 BrisaVioProvider: the actions the assistant may call, each with the abilities of the assistant it names
-- (LoadAssistantSettings, LoadPrompt), or only the one named CGF_FUNCTION_NAME (CheckCallableAssistant):
-- RETURN_VALUE is 1 when there is one
CREATE PROCEDURE `CG_ASSISTANT_FUNCTIONS__SP_QRY_EXPTOXLS`(OUT `RETURN_VALUE` INT, IN `CG_ASSISTANT_ID` VARCHAR(128), IN `CGF_FUNCTION_NAME` VARCHAR(128))
BEGIN
  SELECT f.`CGF_FUNCTION_NAME`, f.`CGF_USE_VARIABLE_NAME`, f.`CAS_CUSTOM_PROMPT`,
         a.`CG_HAS_DB_ACCESS`, a.`CAS_CAN_WEB`, a.`CG_CALL_PROCESS`, a.`CAS_CAN_RAG`
    FROM `CG_ASSISTANT_FUNCTIONS` f
    LEFT JOIN `CG_ASSISTANT` a ON a.`CG_ASSISTANT_ID` = f.`CGF_FUNCTION_NAME`
   WHERE f.`CG_ASSISTANT_ID` = CG_ASSISTANT_ID
     AND (CGF_FUNCTION_NAME IS NULL OR f.`CGF_FUNCTION_NAME` = CGF_FUNCTION_NAME)
   ORDER BY f.`CGF_FUNCTION_NAME`;
  SET `RETURN_VALUE` = FOUND_ROWS() > 0;
END$$

-- 007 BrisaVioProvider.ComposeObjectsTools: the objects the assistant writes through its tools (TOOLS)
CREATE PROCEDURE `CG_ASSISTANT_SP_QRY_OBJTOOLS`(OUT `RETURN_VALUE` INT, IN `CG_ASSISTANT_ID` VARCHAR(128))
BEGIN
  SELECT o.`OBJ_100_ID`, o.`CG_ENABLE_TOOLS`
    FROM `CG_ASSISTANT_OBJECTS` o
   WHERE o.`CG_ASSISTANT_ID` = CG_ASSISTANT_ID
   ORDER BY o.`OBJ_100_ID`;
  SET `RETURN_VALUE` = 1;
END$$

-- 007 BrisaVioProvider.ComposeBDStructure: the columns of a table that a database assistant describes (sysTable).
-- The connections in conf/ name this database, so the table is looked up in it; RETURN_VALUE is 0 when it has no columns
CREATE PROCEDURE `usp_SYS_QRY_TABLESTRUCTURE`(OUT `RETURN_VALUE` INT, IN `USC_CONNECTION` VARCHAR(128), IN `TABLE_CATALOG` VARCHAR(128))
BEGIN
  SELECT c.`COLUMN_NAME`
    FROM information_schema.COLUMNS c
   WHERE c.`TABLE_SCHEMA` = DATABASE() AND c.`TABLE_NAME` = TABLE_CATALOG
   ORDER BY c.`ORDINAL_POSITION`;
  SET `RETURN_VALUE` = FOUND_ROWS() > 0;
END$$

-- 013 DataManagerTest.TestUpdateModes: systmpTest insert in StoredProcedure mode
CREATE PROCEDURE `P_TestInsert_Stored`(OUT `RETURN_VALUE` INT, IN `testId` INT, IN `Descrip` VARCHAR(4000), IN `Config` VARCHAR(4000), IN `DecimalField` VARCHAR(4000), IN `IntegerField` INT, IN `ImageField` LONGTEXT, IN `FileField` LONGTEXT, IN `BitField` TINYINT(1), IN `DateField` DATETIME, IN `SmallDatetimeField` DATETIME)
BEGIN
  INSERT INTO `_Test` (`testId`, `Descrip`, `DecimalField`, `IntegerField`, `ImageField`, `FileField`, `BitField`, `DateField`, `SmallDatetimeField`)
  VALUES (testId, Descrip, DecimalField, IntegerField, ImageField, FileField, COALESCE(BitField, 0), DateField, SmallDatetimeField);
  INSERT INTO `_Test_Conf` (`testId`, `Config`) VALUES (testId, Config);
  SET `RETURN_VALUE` = 1;
END$$

-- 013 DataManagerTest.TestUpdateModes: systmpTest update in StoredProcedure mode
CREATE PROCEDURE `P_TestUpdate_Stored`(OUT `RETURN_VALUE` INT, IN `testId` INT, IN `Descrip` VARCHAR(4000), IN `Config` VARCHAR(4000), IN `DecimalField` VARCHAR(4000), IN `IntegerField` INT, IN `ImageField` LONGTEXT, IN `FileField` LONGTEXT, IN `BitField` TINYINT(1), IN `DateField` DATETIME, IN `SmallDatetimeField` DATETIME)
BEGIN
  INSERT INTO `_Test` (`testId`, `Descrip`, `DecimalField`, `IntegerField`, `ImageField`, `FileField`, `BitField`, `DateField`, `SmallDatetimeField`)
  VALUES (testId, Descrip, DecimalField, IntegerField, ImageField, FileField, COALESCE(BitField, 0), DateField, SmallDatetimeField)
  ON DUPLICATE KEY UPDATE `Descrip` = VALUES(`Descrip`), `DecimalField` = VALUES(`DecimalField`), `IntegerField` = VALUES(`IntegerField`), `ImageField` = VALUES(`ImageField`),
    `FileField` = VALUES(`FileField`), `BitField` = VALUES(`BitField`), `DateField` = VALUES(`DateField`), `SmallDatetimeField` = VALUES(`SmallDatetimeField`);
  INSERT INTO `_Test_Conf` (`testId`, `Config`) VALUES (testId, Config) ON DUPLICATE KEY UPDATE `Config` = VALUES(`Config`);
  SET `RETURN_VALUE` = 1;
END$$

-- 013 DataManagerTest.TestUpdateModes: systmpTest delete in StoredProcedure mode
CREATE PROCEDURE `P_TestDelete_Stored`(OUT `RETURN_VALUE` INT, IN `testId` INT, IN `Descrip` VARCHAR(4000), IN `Config` VARCHAR(4000), IN `DecimalField` VARCHAR(4000), IN `IntegerField` INT, IN `ImageField` LONGTEXT, IN `FileField` LONGTEXT, IN `BitField` TINYINT(1), IN `DateField` DATETIME, IN `SmallDatetimeField` DATETIME)
BEGIN
  DELETE c FROM `_Test_Conf` c WHERE c.`testId` = testId;
  DELETE t FROM `_Test` t WHERE t.`testId` = testId;
  SET `RETURN_VALUE` = 1;
END$$

-- 013 OBRIVIA.Testing.galriTia.TestExecuteStored
CREATE PROCEDURE `aDemo`(OUT `RETURN_VALUE` INT)
BEGIN
  SELECT 1 AS `Demo`;
  SET `RETURN_VALUE` = 1;
END$$

DELIMITER ;
