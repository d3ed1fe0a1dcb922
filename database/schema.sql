-- Configuration database of OBRIVIA on MariaDB: tables.
-- The tables the stored procedures (procedures.sql) and the code's own SQL read, with the columns they read.
-- Loaded by database/load.sh into an empty database; names are matched without regard to case
-- (the server runs with lower_case_table_names=1, as SQL Server compares names).
SET NAMES utf8mb4;

-- Config.AppSettings (pNet_LoadSettings)
CREATE TABLE `Settings` (
  `SettingName` VARCHAR(128) NOT NULL,
  `SettingValue` LONGTEXT NULL,
  `IconName` TEXT NULL,
  `Description` LONGTEXT NULL,
  PRIMARY KEY (`SettingName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- the installation's licence (LicenseStatus, Current.lCheckValue, SysProcess.SetDbDevelopMode); shipped empty
CREATE TABLE `License` (
  `LicenseId` VARCHAR(128) NOT NULL,
  PRIMARY KEY (`LicenseId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- the connection strings of the settings that the report designer and the SQL editor offer
-- (ReportDevExpress.GetAvailableConnections, Sys)
CREATE TABLE `DbConnectionStrings` (
  `ConnStringId` VARCHAR(128) NOT NULL,
  `Descrip` TEXT NULL,
  `Active` TINYINT(1) NOT NULL DEFAULT 1,
  `LoadOnMonaco` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`ConnStringId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- roles; IsAdmin feeds UserSecurityConfig.IsAdministrator
CREATE TABLE `AspNetRoles` (
  `Id` VARCHAR(128) NOT NULL,
  `Name` VARCHAR(128) NULL,
  `NormalizedName` VARCHAR(128) NULL,
  `ConcurrencyStamp` TEXT NULL,
  `IsAdmin` TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- users (pNet_LoadUserInfo; Identity's user store)
CREATE TABLE `AspNetUsers` (
  `Id` VARCHAR(128) NOT NULL,
  `UserName` VARCHAR(128) NULL,
  `NormalizedUserName` VARCHAR(128) NULL,
  `Email` VARCHAR(128) NULL,
  `NormalizedEmail` VARCHAR(128) NULL,
  `EmailConfirmed` TINYINT(1) NOT NULL DEFAULT 0,
  `PasswordHash` LONGTEXT NULL,
  `SecurityStamp` TEXT NULL,
  `ConcurrencyStamp` TEXT NULL,
  `PhoneNumber` TEXT NULL,
  `PhoneNumberConfirmed` TINYINT(1) NOT NULL DEFAULT 0,
  `TwoFactorEnabled` TINYINT(1) NOT NULL DEFAULT 0,
  `LockoutEnd` DATETIME NULL,
  `LockoutEnabled` TINYINT(1) NOT NULL DEFAULT 0,
  `AccessFailedCount` INT NOT NULL DEFAULT 0,
  `RoleId` VARCHAR(128) NULL,
  `CultureId` VARCHAR(128) NULL,
  `Name` TEXT NULL,
  `SurName` TEXT NULL,
  `NickName` TEXT NULL,
  `Avatar` LONGTEXT NULL,
  `IsDesigner` TINYINT(1) NOT NULL DEFAULT 0,
  `Locked` TINYINT(1) NOT NULL DEFAULT 0,
  `Reference` VARCHAR(128) NULL,
  `SubReference` VARCHAR(128) NULL,
  `ProfileName` VARCHAR(128) NULL,
  `Mode` VARCHAR(128) NULL,
  `ExclusiveWebAPI` TINYINT(1) NOT NULL DEFAULT 0,
  `MailAccountId` VARCHAR(128) NULL,
  `MustChangePassword` TINYINT(1) NOT NULL DEFAULT 0,
  `IPGroup` VARCHAR(128) NULL,
  `elvavelInsertedBy` VARCHAR(128) NULL,
  `elvavelUpdatedBy` VARCHAR(128) NULL,
  PRIMARY KEY (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- the rest of Identity's user store (026 AppIdentityDbContext): roles, claims, outside logins and
-- tokens of the users
CREATE TABLE `AspNetUserRoles` (
  `UserId` VARCHAR(128) NOT NULL,
  `RoleId` VARCHAR(128) NOT NULL,
  PRIMARY KEY (`UserId`, `RoleId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

CREATE TABLE `AspNetUserClaims` (
  `Id` INT NOT NULL AUTO_INCREMENT,
  `UserId` VARCHAR(128) NOT NULL,
  `ClaimType` LONGTEXT NULL,
  `ClaimValue` LONGTEXT NULL,
  PRIMARY KEY (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

CREATE TABLE `AspNetRoleClaims` (
  `Id` INT NOT NULL AUTO_INCREMENT,
  `RoleId` VARCHAR(128) NOT NULL,
  `ClaimType` LONGTEXT NULL,
  `ClaimValue` LONGTEXT NULL,
  PRIMARY KEY (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

CREATE TABLE `AspNetUserLogins` (
  `LoginProvider` VARCHAR(128) NOT NULL,
  `ProviderKey` VARCHAR(128) NOT NULL,
  `ProviderDisplayName` TEXT NULL,
  `UserId` VARCHAR(128) NOT NULL,
  PRIMARY KEY (`LoginProvider`, `ProviderKey`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

CREATE TABLE `AspNetUserTokens` (
  `UserId` VARCHAR(128) NOT NULL,
  `LoginProvider` VARCHAR(128) NOT NULL,
  `Name` VARCHAR(128) NOT NULL,
  `Value` LONGTEXT NULL,
  PRIMARY KEY (`UserId`, `LoginProvider`, `Name`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- faculties (permission groups)
CREATE TABLE `AspNetFaculties` (
  `FacultyId` VARCHAR(128) NOT NULL,
  `Descrip` TEXT NULL,
  `Active` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`FacultyId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- faculties of each user
CREATE TABLE `AspNetUsers_Faculties` (
  `UserId` VARCHAR(128) NOT NULL,
  `FacultyId` VARCHAR(128) NOT NULL,
  PRIMARY KEY (`UserId`, `FacultyId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- external tokens (pNet_InsertAspNetUserToken, pNet_SaveToken, pNet_GetExternalToken)
CREATE TABLE `AspNetUsers_Tokens` (
  `Id` VARCHAR(128) NOT NULL,
  `TokenType` VARCHAR(128) NOT NULL,
  `AppName` VARCHAR(128) NOT NULL,
  `AccessToken` LONGTEXT NULL,
  `RefreshToken` LONGTEXT NULL,
  `RefreshData` LONGTEXT NULL,
  `Scope` LONGTEXT NULL,
  `ExpiryDate` DATETIME NULL,
  `CalendarId` TEXT NULL,
  PRIMARY KEY (`Id`, `TokenType`, `AppName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- web API authorisation per user
CREATE TABLE `WebAPI_Users` (
  `UserId` VARCHAR(128) NOT NULL,
  `isAuthorized` TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (`UserId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- cultures
CREATE TABLE `Cultures` (
  `CultureId` VARCHAR(128) NOT NULL,
  `Descrip` TEXT NULL,
  `Active` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`CultureId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- translations read by Localization.Translator
CREATE TABLE `Translate` (
  `Original` VARCHAR(128) NOT NULL,
  `CultureId` VARCHAR(128) NOT NULL,
  `Area` VARCHAR(128) NOT NULL,
  `Text` LONGTEXT NULL,
  PRIMARY KEY (`Original`, `CultureId`, `Area`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- user context variables (pNet_LoadContextVars)
CREATE TABLE `ContextVars` (
  `VarName` VARCHAR(128) NOT NULL,
  `VarSQL` LONGTEXT NULL,
  `ConnStringId` VARCHAR(128) NULL,
  PRIMARY KEY (`VarName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- IP lockout
CREATE TABLE `Security_IP_Lockout` (
  `IP` VARCHAR(128) NOT NULL,
  `LockoutDate` DATETIME NULL,
  `LockoutEndDate` DATETIME NULL,
  PRIMARY KEY (`IP`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- the web API's black and grey lists of parameter values (BlackList.Read)
CREATE TABLE `BlackList` (
  `Id` VARCHAR(128) NOT NULL,
  `Method` VARCHAR(128) NULL,
  `Param` VARCHAR(128) NULL,
  `ExcludeList` LONGTEXT NULL,
  `ExcludeRegex` LONGTEXT NULL,
  PRIMARY KEY (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

CREATE TABLE `GreyList` LIKE `BlackList`;

-- IP addresses allowed per user (pNet_CheckUserIP)
CREATE TABLE `Users_IPs` (
  `UserName` VARCHAR(128) NOT NULL,
  `IP` VARCHAR(128) NOT NULL,
  PRIMARY KEY (`UserName`, `IP`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- per-user client storage (pNet_StorageLoad/Save)
CREATE TABLE `Users_Storage` (
  `UserId` VARCHAR(128) NOT NULL,
  `InterfaceName` VARCHAR(128) NOT NULL,
  `Name` VARCHAR(128) NOT NULL,
  `Value` LONGTEXT NULL,
  PRIMARY KEY (`UserId`, `InterfaceName`, `Name`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- objects and collections (pNet_LoadObjectDefinition)
CREATE TABLE `Objects` (
  `ObjectName` VARCHAR(128) NOT NULL,
  `Iscollection` TINYINT(1) NOT NULL DEFAULT 0,
  `ObjectChildName` VARCHAR(128) NULL,
  `TableName` VARCHAR(128) NULL,
  `Schema` VARCHAR(128) NULL,
  `WhereSentence` LONGTEXT NULL,
  `ConfigDB` TINYINT(1) NOT NULL DEFAULT 0,
  `OrderBy` LONGTEXT NULL,
  `Descrip` TEXT NULL,
  `AIDescrip` LONGTEXT NULL,
  `IconName` TEXT NULL,
  `IconCssClass` TEXT NULL,
  `ImagePath` TEXT NULL,
  `UniqueIdentifierField` TEXT NULL,
  `ShowDefaultMenu` TINYINT(1) NOT NULL DEFAULT 0,
  `DefaultPageSize` INT NOT NULL DEFAULT 0,
  `ParsedDescrip` LONGTEXT NULL,
  `Auditable` INT NOT NULL DEFAULT 0,
  `AuditableErrors` INT NOT NULL DEFAULT 0,
  `Active` TINYINT(1) NOT NULL DEFAULT 1,
  `TransactionOn` TINYINT(1) NOT NULL DEFAULT 0,
  `CanInsert` TINYINT(1) NOT NULL DEFAULT 1,
  `CanUpdate` TINYINT(1) NOT NULL DEFAULT 1,
  `CanDelete` TINYINT(1) NOT NULL DEFAULT 1,
  `CanView` TINYINT(1) NOT NULL DEFAULT 1,
  `InsertType` VARCHAR(128) NULL,
  `UpdateType` VARCHAR(128) NULL,
  `DeleteType` VARCHAR(128) NULL,
  `InsertProcessName` VARCHAR(128) NULL,
  `UpdateProcessName` VARCHAR(128) NULL,
  `DeleteProcessName` VARCHAR(128) NULL,
  `BeforeInsert` VARCHAR(128) NULL,
  `AfterInsert` VARCHAR(128) NULL,
  `BeforeUpdate` VARCHAR(128) NULL,
  `AfterUpdate` VARCHAR(128) NULL,
  `BeforeDelete` VARCHAR(128) NULL,
  `AfterDelete` VARCHAR(128) NULL,
  `LoadProcessName` VARCHAR(128) NULL,
  `HelpId` VARCHAR(128) NULL,
  `OverrideObjectName` VARCHAR(128) NULL,
  `OverrideObjectWhere` LONGTEXT NULL,
  `NavigateNodeId` VARCHAR(128) NULL,
  `Clonable` TINYINT(1) NOT NULL DEFAULT 0,
  `ViewKeys` TEXT NULL,
  `IgnoreDBRequired` TINYINT(1) NOT NULL DEFAULT 0,
  `FriendlyURL` TINYINT(1) NOT NULL DEFAULT 0,
  `DeleteConfirm` TEXT NULL,
  `ConfirmOkText` TINYINT(1) NOT NULL DEFAULT 0,
  `WebAPI_CanView` TINYINT(1) NOT NULL DEFAULT 0,
  `WebAPI_CanViewCollection` TINYINT(1) NOT NULL DEFAULT 0,
  `WebAPI_CanInsert` TINYINT(1) NOT NULL DEFAULT 0,
  `WebAPI_CanEdit` TINYINT(1) NOT NULL DEFAULT 0,
  `WebAPI_CanDelete` TINYINT(1) NOT NULL DEFAULT 0,
  `WebAPI_CanPrint` TINYINT(1) NOT NULL DEFAULT 0,
  `Offline` TINYINT(1) NOT NULL DEFAULT 0,
  `ConnStringID` VARCHAR(128) NULL,
  PRIMARY KEY (`ObjectName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- additional tables of an object
CREATE TABLE `Objects_Additional_Tables` (
  `ObjectName` VARCHAR(128) NOT NULL,
  `Schema` VARCHAR(128) NULL,
  `TableName` VARCHAR(128) NOT NULL,
  `KeyMap` LONGTEXT NULL,
  `Descrip` TEXT NULL,
  `InsertType` VARCHAR(128) NULL,
  `UpdateType` VARCHAR(128) NULL,
  `DeleteType` VARCHAR(128) NULL,
  `InsertProcessName` VARCHAR(128) NULL,
  `UpdateProcessName` VARCHAR(128) NULL,
  `DeleteProcessName` VARCHAR(128) NULL,
  `ConnStringId` VARCHAR(128) NULL,
  PRIMARY KEY (`ObjectName`, `TableName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- web API relations of an object
CREATE TABLE `WebAPI_Objects_Relations` (
  `ObjectName` VARCHAR(128) NOT NULL,
  `ChildObject` VARCHAR(128) NOT NULL,
  `ObjectPath` TEXT NULL,
  `CanInsert` TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (`ObjectName`, `ChildObject`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- property definitions (pNet_LoadObjectPropertyDefinition)
CREATE TABLE `Objects_Properties` (
  `ObjectName` VARCHAR(128) NOT NULL,
  `PropertyName` VARCHAR(128) NOT NULL,
  `PositionX` INT NOT NULL DEFAULT 0,
  `PositionY` INT NOT NULL DEFAULT 0,
  `Width` INT NOT NULL DEFAULT 0,
  `Height` INT NOT NULL DEFAULT 0,
  `Hide` TINYINT(1) NOT NULL DEFAULT 0,
  `Locked` TINYINT(1) NOT NULL DEFAULT 0,
  `TypeId` VARCHAR(128) NULL,
  `Mask` TEXT NULL,
  `SQlSentence` LONGTEXT NULL,
  `SQLFilter` LONGTEXT NULL,
  `Autoselect` TINYINT(1) NULL,
  `SQLDisplayField` TEXT NULL,
  `SQLValueField` TEXT NULL,
  `SQLObjectName` TEXT NULL,
  `SQLViewName` TEXT NULL,
  `SQLOfflineSentence` LONGTEXT NULL,
  `SQLOfflineOrderBy` TEXT NULL,
  `WhereSentence` LONGTEXT NULL,
  `Label` TEXT NULL,
  `DefaultValue` LONGTEXT NULL,
  `SearchFunction` TEXT NULL,
  `SearchCollection` TEXT NULL,
  `SearchWhere` LONGTEXT NULL,
  `SearchReturnFields` TEXT NULL,
  `SecurityObject` TEXT NULL,
  `AllowNew` TEXT NULL,
  `AllowNewFunction` TEXT NULL,
  `AllowNewReturnFields` TEXT NULL,
  `TargetIdAllowNew` TEXT NULL,
  `AllowNewDefaults` LONGTEXT NULL,
  `ObjNameLink` TEXT NULL,
  `ObjWhereLink` LONGTEXT NULL,
  `ObjModeLink` TEXT NULL,
  `PageNameLink` TEXT NULL,
  `TargetIdLink` TEXT NULL,
  `ChatGPTSettingId` TEXT NULL,
  `Style` LONGTEXT NULL,
  `CSSClass` TEXT NULL,
  `LabelStyle` LONGTEXT NULL,
  `LabelCSSClass` TEXT NULL,
  `DecimalPlaces` INT NULL,
  `RootPath` TEXT NULL,
  `FormatString` TEXT NULL,
  `DirectTemplate` LONGTEXT NULL,
  `Tag` TEXT NULL,
  `HelpId` TEXT NULL,
  `ConnStringId` VARCHAR(128) NULL,
  `IsRequired` TINYINT(1) NOT NULL DEFAULT 0,
  `IsRequiredMessage` TEXT NULL,
  `minValue` TEXT NULL,
  `minValueMessage` TEXT NULL,
  `maxValue` TEXT NULL,
  `maxValueMessage` TEXT NULL,
  `RegExp` TEXT NULL,
  `RegExpText` TEXT NULL,
  `SQLValidator` LONGTEXT NULL,
  `ValidatorMessage` TEXT NULL,
  `OnChangeJsFunction` TEXT NULL,
  `OnChangeProcessName` TEXT NULL,
  `PlaceHolder` TEXT NULL,
  `WebComponent` TEXT NULL,
  `OfflineWebComponent` TEXT NULL,
  `IconClass` TEXT NULL,
  `IconName` TEXT NULL,
  `Separator` TEXT NULL,
  `ToolbarName` TEXT NULL,
  `CascadeDependencies` TINYINT(1) NOT NULL DEFAULT 0,
  `RootPathType` TEXT NULL,
  `ImageCompressionType` INT NULL,
  `ImageMaxWidth` INT NULL,
  `ImageMaxHeight` INT NULL,
  `ExtensionId` TEXT NULL,
  `Extensions` TEXT NULL,
  `HasDependencies` TINYINT(1) NULL,
  `HasDependingProperties` TINYINT(1) NULL,
  `ThrowDependenciesOnInvalid` TINYINT(1) NULL,
  `BarcodeReaders` TEXT NULL,
  `PageSize` INT NULL,
  `ComboAllowSave` TINYINT(1) NULL,
  `ComboAllowSave_Object` TEXT NULL,
  `ComboAllowSave_DisplayField` TEXT NULL,
  `ComboAllowSave_ValueField` TEXT NULL,
  `ComboAllowSave_Defaults` LONGTEXT NULL,
  `ComboAllowSave_WarningMessage` TINYINT(1) NULL,
  `CustomPropName` TEXT NULL,
  `IsCustomControl` TINYINT(1) NULL,
  `ShowValuesInApi` TINYINT(1) NULL,
  `DescriptionInApi` LONGTEXT NULL,
  `ClientReadOnly` TINYINT(1) NOT NULL DEFAULT 0,
  `FormDisplay` TINYINT(1) NOT NULL DEFAULT 1,
  `SearchTypes` TEXT NULL,
  `DefaultSearchType` TEXT NULL,
  `SQLEditSentence` LONGTEXT NULL,
  `PersistDefaultValue` TINYINT(1) NOT NULL DEFAULT 0,
  `IgnoreDBDefaultValue` TINYINT(1) NOT NULL DEFAULT 0,
  `DetachedFromDB` TINYINT(1) NOT NULL DEFAULT 0,
  `AutoIncrementFunction` TEXT NULL,
  `AutoIncrement` TINYINT(1) NOT NULL DEFAULT 0,
  `Offline` TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (`ObjectName`, `PropertyName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- property dependencies
CREATE TABLE `Objects_Properties_Dependencies` (
  `ObjectName` VARCHAR(128) NOT NULL,
  `PropertyName` VARCHAR(128) NOT NULL,
  `DependingPropertyName` VARCHAR(128) NOT NULL,
  `ConnStringId` VARCHAR(128) NULL,
  `SQLValue` LONGTEXT NULL,
  `SQLComboSentence` LONGTEXT NULL,
  `SQLComboFilter` LONGTEXT NULL,
  `SQLEnabled` LONGTEXT NULL,
  `EnabledValues` TEXT NULL,
  `DisabledValues` TEXT NULL,
  `SQLVisible` LONGTEXT NULL,
  `VisibleValues` TEXT NULL,
  `HiddenValues` TEXT NULL,
  `SQLClass` LONGTEXT NULL,
  `SQLRequired` LONGTEXT NULL,
  `RequiredValues` TEXT NULL,
  `NotRequiredValues` TEXT NULL,
  `PropertyValue` LONGTEXT NULL,
  `CusPropName` TEXT NULL,
  `SQLCustomProperty` LONGTEXT NULL,
  `SQLLabel` LONGTEXT NULL,
  `Active` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`ObjectName`, `PropertyName`, `DependingPropertyName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- object relations (pNet_LoadObjectRelations)
CREATE TABLE `Objects_Relations` (
  `ObjectName` VARCHAR(128) NOT NULL,
  `ChildCollection` VARCHAR(128) NOT NULL,
  `ShowInMenu` TINYINT(1) NOT NULL DEFAULT 0,
  `ShowInAnalysis` TINYINT(1) NOT NULL DEFAULT 0,
  `ObjectDefaults` LONGTEXT NULL,
  `ObjectRelation` LONGTEXT NULL,
  `OneToOneRelation` TINYINT(1) NOT NULL DEFAULT 0,
  `RemoveOnDelete` TINYINT(1) NOT NULL DEFAULT 0,
  `SQLEnabled` LONGTEXT NULL,
  `SQLEnabledDescrip` TEXT NULL,
  PRIMARY KEY (`ObjectName`, `ChildCollection`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- data views
CREATE TABLE `Objects_Views` (
  `ObjectName` VARCHAR(128) NOT NULL,
  `ViewName` VARCHAR(128) NOT NULL,
  `Descrip` TEXT NULL,
  `ConnStringId` VARCHAR(128) NULL,
  `SqlSentence` LONGTEXT NULL,
  `OrderBy` LONGTEXT NULL,
  `NoFilter` TINYINT(1) NOT NULL DEFAULT 0,
  `Active` TINYINT(1) NOT NULL DEFAULT 1,
  `ShowAsGrid` TINYINT(1) NOT NULL DEFAULT 0,
  `IsDefault` TINYINT(1) NOT NULL DEFAULT 0,
  `WebApi_CanView` TINYINT(1) NOT NULL DEFAULT 0,
  `PrimaryKeys` TEXT NULL,
  PRIMARY KEY (`ObjectName`, `ViewName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- data view columns
CREATE TABLE `Objects_Views_Properties` (
  `ObjectName` VARCHAR(128) NOT NULL,
  `ViewName` VARCHAR(128) NOT NULL,
  `ObjectPropertyName` VARCHAR(128) NOT NULL,
  `PropertyName` VARCHAR(128) NOT NULL,
  `ObjectPath` TEXT NULL,
  `Order` INT NOT NULL DEFAULT 0,
  `Label` TEXT NULL,
  PRIMARY KEY (`ObjectName`, `ViewName`, `ObjectPropertyName`, `PropertyName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- object templates
CREATE TABLE `Objects_Templates` (
  `TemplateId` VARCHAR(128) NOT NULL,
  `ObjectName` VARCHAR(128) NULL,
  `TypeId` VARCHAR(128) NULL,
  `Descrip` TEXT NULL,
  `Body` LONGTEXT NULL,
  `ViewName` VARCHAR(128) NULL,
  `WhereSentence` LONGTEXT NULL,
  `Header` LONGTEXT NULL,
  `Footer` LONGTEXT NULL,
  `Empty` LONGTEXT NULL,
  `ModuleClass` TEXT NULL,
  `IsDefault` TINYINT(1) NOT NULL DEFAULT 0,
  `UserDefinedGroups` TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (`TemplateId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- template groups
CREATE TABLE `Objects_Templates_Groups` (
  `TemplateId` VARCHAR(128) NOT NULL,
  `GroupField` VARCHAR(128) NOT NULL,
  `Header` LONGTEXT NULL,
  `Footer` LONGTEXT NULL,
  `Order` INT NOT NULL DEFAULT 0,
  `OrderType` VARCHAR(128) NULL,
  `Label` TEXT NULL,
  `UserDefault` TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (`TemplateId`, `GroupField`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- default template types (pNet_LoadDefaultTemplateTypes)
CREATE TABLE `Templates_Types` (
  `TypeId` VARCHAR(128) NOT NULL,
  `Descrip` TEXT NULL,
  `Body` LONGTEXT NULL,
  `Header` LONGTEXT NULL,
  `Footer` LONGTEXT NULL,
  PRIMARY KEY (`TypeId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- processes of an object
CREATE TABLE `Objects_Processes` (
  `ObjectName` VARCHAR(128) NOT NULL,
  `ProcessName` VARCHAR(128) NOT NULL,
  `MenuId` VARCHAR(128) NULL,
  `Order` INT NOT NULL DEFAULT 0,
  `SQLEnabled` LONGTEXT NULL,
  `SQLEnabledDescrip` TEXT NULL,
  `EnabledProperty` TEXT NULL,
  `EnabledValues` TEXT NULL,
  `DisabledValues` TEXT NULL,
  `BagOnly` TINYINT(1) NOT NULL DEFAULT 0,
  `Defaults` LONGTEXT NULL,
  `ClearSelectionBag` TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (`ObjectName`, `ProcessName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- process menus (sysmenu)
CREATE TABLE `Menus` (
  `MenuId` VARCHAR(128) NOT NULL,
  `ParentMenuId` VARCHAR(128) NULL,
  `Descrip` TEXT NULL,
  `IconCSSClass` TEXT NULL,
  `IconImagePath` TEXT NULL,
  `Disabled` TINYINT(1) NOT NULL DEFAULT 0,
  `IconMenuClass` TEXT NULL,
  `TextMenuClass` TEXT NULL,
  PRIMARY KEY (`MenuId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- reports of an object
CREATE TABLE `Objects_Reports` (
  `ObjectName` VARCHAR(128) NOT NULL,
  `ReportName` VARCHAR(128) NOT NULL,
  `Order` INT NOT NULL DEFAULT 0,
  `SqlEnabled` LONGTEXT NULL,
  `SqlEnabledDescrip` TEXT NULL,
  `MaxRows` INT NOT NULL DEFAULT 0,
  `EnabledProperty` TEXT NULL,
  `EnabledValues` TEXT NULL,
  `DisabledValues` TEXT NULL,
  PRIMARY KEY (`ObjectName`, `ReportName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- filters (pNet_LoadFilters, pNet_SaveObjects_Search)
CREATE TABLE `Objects_Search` (
  `SearchId` VARCHAR(128) NOT NULL,
  `Name` TEXT NULL,
  `ObjectName` VARCHAR(128) NULL,
  `Type` VARCHAR(128) NULL,
  `IsDefault` TINYINT(1) NOT NULL DEFAULT 0,
  `Generic` TINYINT(1) NOT NULL DEFAULT 0,
  `UserId` VARCHAR(128) NULL,
  `FilterSqlSentence` LONGTEXT NULL,
  `CSSClass` TEXT NULL,
  PRIMARY KEY (`SearchId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- filter properties
CREATE TABLE `Objects_Search_Properties` (
  `SearchId` VARCHAR(128) NOT NULL,
  `ObjectName` VARCHAR(128) NOT NULL,
  `PropertyName` VARCHAR(128) NOT NULL,
  `Label` TEXT NULL,
  `ObjectPath` TEXT NULL,
  `Order` INT NOT NULL DEFAULT 0,
  `PropertySearchType` VARCHAR(128) NULL,
  `WebComponent` TEXT NULL,
  `DefaultSize` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`SearchId`, `ObjectName`, `PropertyName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- filter dependencies
CREATE TABLE `Objects_Search_Dependencies` (
  `SearchId` VARCHAR(128) NOT NULL,
  `ObjectName` VARCHAR(128) NOT NULL,
  `PropertyName` VARCHAR(128) NOT NULL,
  `DependingObjectName` VARCHAR(128) NOT NULL,
  `DependingPropertyName` VARCHAR(128) NOT NULL,
  `SQLComboSentence` LONGTEXT NULL,
  `SQLComboFilter` LONGTEXT NULL,
  `ConnStringId` VARCHAR(128) NULL,
  PRIMARY KEY (`SearchId`, `ObjectName`, `PropertyName`, `DependingObjectName`, `DependingPropertyName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- search types (pNet_LoadSearchTypesDefinition)
CREATE TABLE `Search_Types` (
  `TypeId` VARCHAR(128) NOT NULL,
  `Descrip` TEXT NULL,
  PRIMARY KEY (`TypeId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- search property types
CREATE TABLE `Search_Property_Types` (
  `TypeId` VARCHAR(128) NOT NULL,
  `PropertySearchType` VARCHAR(128) NOT NULL,
  `Descrip` TEXT NULL,
  PRIMARY KEY (`TypeId`, `PropertySearchType`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- per-user search criteria settings
CREATE TABLE `Users_Search_Settings` (
  `UserId` VARCHAR(128) NOT NULL,
  `SearchId` VARCHAR(128) NOT NULL,
  `Enabled` TINYINT(1) NOT NULL DEFAULT 1,
  `Order` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`UserId`, `SearchId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- saved searches
CREATE TABLE `Users_Search_Values` (
  `Id` INT NOT NULL AUTO_INCREMENT,
  `UserId` VARCHAR(128) NULL,
  `CollectionName` VARCHAR(128) NULL,
  `SearchId` VARCHAR(128) NULL,
  `Name` TEXT NULL,
  `Values` LONGTEXT NULL,
  `Generic` TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- list presets (pNet_LoadPresets)
CREATE TABLE `Objects_Presets` (
  `PresetName` VARCHAR(128) NOT NULL,
  `CollectionName` VARCHAR(128) NOT NULL,
  `Title` TEXT NULL,
  `ObjectName` VARCHAR(128) NULL,
  `IconClass` TEXT NULL,
  `CSSClass` TEXT NULL,
  `TitleClass` TEXT NULL,
  `Order` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`PresetName`, `CollectionName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- processes (pNet_LoadProcessDefinition)
CREATE TABLE `Processes` (
  `ProcessName` VARCHAR(128) NOT NULL,
  `ProcessDescrip` TEXT NULL,
  `ClassId` VARCHAR(128) NULL,
  `TypeId` INT NOT NULL DEFAULT 0,
  `JSforParams` LONGTEXT NULL,
  `ConfirmText` TEXT NULL,
  `File` TEXT NULL,
  `ClassName` TEXT NULL,
  `MethodName` TEXT NULL,
  `StoredName` TEXT NULL,
  `ExternalUrl` TEXT NULL,
  `Code` LONGTEXT NULL,
  `TimeOut` INT NOT NULL DEFAULT 0,
  `ConnStringId` VARCHAR(128) NULL,
  `PageTypeId` VARCHAR(128) NULL,
  `ObjectName` VARCHAR(128) NULL,
  `ObjectWhere` LONGTEXT NULL,
  `PageName` VARCHAR(128) NULL,
  `HelpId` VARCHAR(128) NULL,
  `TargetId` VARCHAR(128) NULL,
  `Defaults` LONGTEXT NULL,
  `ProcessFlowText` LONGTEXT NULL,
  `Auditable` INT NOT NULL DEFAULT 0,
  `AuditableErrors` INT NOT NULL DEFAULT 0,
  `AdminOnly` TINYINT(1) NOT NULL DEFAULT 0,
  `ConfirmOkText` TINYINT(1) NOT NULL DEFAULT 0,
  `CloseDialogOnOk` TINYINT(1) NOT NULL DEFAULT 0,
  `Refresh` TINYINT(1) NOT NULL DEFAULT 0,
  `RunButtonText` TEXT NULL,
  `RunButtonIconName` TEXT NULL,
  `ReturnTableNames` TEXT NULL,
  `WebApi_CanView` TINYINT(1) NOT NULL DEFAULT 0,
  `LoadProcessName` VARCHAR(128) NULL,
  `GipeParams` TINYINT(1) NOT NULL DEFAULT 0,
  `LoadingMessage` TEXT NULL,
  `BeforeExec` VARCHAR(128) NULL,
  `AfterExec` VARCHAR(128) NULL,
  PRIMARY KEY (`ProcessName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- incoming webhooks (009 WebHooks, pNet_CheckWebHook): the process each runs, the Origin header it
-- accepts ('*' for any), whether it answers only the process's data, and whether it needs a signed-in user
CREATE TABLE `WebHooks` (
  `WebHookId` VARCHAR(128) NOT NULL,
  `Origin` TEXT NOT NULL,
  `ProcessName` VARCHAR(128) NOT NULL,
  `ReturnsOnlyData` TINYINT(1) NOT NULL DEFAULT 0,
  `RequiresAuthorization` TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (`WebHookId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- process parameters
CREATE TABLE `Processes_Params` (
  `ProcessName` VARCHAR(128) NOT NULL,
  `ParamName` VARCHAR(128) NOT NULL,
  `PositionX` INT NOT NULL DEFAULT 0,
  `PositionY` INT NOT NULL DEFAULT 0,
  `Width` INT NOT NULL DEFAULT 0,
  `Height` INT NOT NULL DEFAULT 0,
  `Hide` TINYINT(1) NOT NULL DEFAULT 0,
  `Locked` TINYINT(1) NOT NULL DEFAULT 0,
  `TypeId` VARCHAR(128) NULL,
  `Mask` TEXT NULL,
  `SQlSentence` LONGTEXT NULL,
  `SQLFilter` LONGTEXT NULL,
  `Autoselect` TINYINT(1) NULL,
  `SQLDisplayField` TEXT NULL,
  `SQLValueField` TEXT NULL,
  `SQLObjectName` TEXT NULL,
  `SQLViewName` TEXT NULL,
  `SQLOfflineSentence` LONGTEXT NULL,
  `SQLOfflineOrderBy` TEXT NULL,
  `WhereSentence` LONGTEXT NULL,
  `Label` TEXT NULL,
  `DefaultValue` LONGTEXT NULL,
  `SearchFunction` TEXT NULL,
  `SearchCollection` TEXT NULL,
  `SearchWhere` LONGTEXT NULL,
  `SearchReturnFields` TEXT NULL,
  `SecurityObject` TEXT NULL,
  `AllowNew` TEXT NULL,
  `AllowNewFunction` TEXT NULL,
  `AllowNewReturnFields` TEXT NULL,
  `TargetIdAllowNew` TEXT NULL,
  `AllowNewDefaults` LONGTEXT NULL,
  `ObjNameLink` TEXT NULL,
  `ObjWhereLink` LONGTEXT NULL,
  `ObjModeLink` TEXT NULL,
  `PageNameLink` TEXT NULL,
  `TargetIdLink` TEXT NULL,
  `ChatGPTSettingId` TEXT NULL,
  `Style` LONGTEXT NULL,
  `CSSClass` TEXT NULL,
  `LabelStyle` LONGTEXT NULL,
  `LabelCSSClass` TEXT NULL,
  `DecimalPlaces` INT NULL,
  `RootPath` TEXT NULL,
  `FormatString` TEXT NULL,
  `DirectTemplate` LONGTEXT NULL,
  `Tag` TEXT NULL,
  `HelpId` TEXT NULL,
  `ConnStringId` VARCHAR(128) NULL,
  `IsRequired` TINYINT(1) NOT NULL DEFAULT 0,
  `IsRequiredMessage` TEXT NULL,
  `minValue` TEXT NULL,
  `minValueMessage` TEXT NULL,
  `maxValue` TEXT NULL,
  `maxValueMessage` TEXT NULL,
  `RegExp` TEXT NULL,
  `RegExpText` TEXT NULL,
  `SQLValidator` LONGTEXT NULL,
  `ValidatorMessage` TEXT NULL,
  `OnChangeJsFunction` TEXT NULL,
  `OnChangeProcessName` TEXT NULL,
  `PlaceHolder` TEXT NULL,
  `WebComponent` TEXT NULL,
  `OfflineWebComponent` TEXT NULL,
  `IconClass` TEXT NULL,
  `IconName` TEXT NULL,
  `Separator` TEXT NULL,
  `ToolbarName` TEXT NULL,
  `CascadeDependencies` TINYINT(1) NOT NULL DEFAULT 0,
  `RootPathType` TEXT NULL,
  `ImageCompressionType` INT NULL,
  `ImageMaxWidth` INT NULL,
  `ImageMaxHeight` INT NULL,
  `ExtensionId` TEXT NULL,
  `Extensions` TEXT NULL,
  `HasDependencies` TINYINT(1) NULL,
  `HasDependingProperties` TINYINT(1) NULL,
  `ThrowDependenciesOnInvalid` TINYINT(1) NULL,
  `BarcodeReaders` TEXT NULL,
  `PageSize` INT NULL,
  `ComboAllowSave` TINYINT(1) NULL,
  `ComboAllowSave_Object` TEXT NULL,
  `ComboAllowSave_DisplayField` TEXT NULL,
  `ComboAllowSave_ValueField` TEXT NULL,
  `ComboAllowSave_Defaults` LONGTEXT NULL,
  `ComboAllowSave_WarningMessage` TINYINT(1) NULL,
  `CustomPropName` TEXT NULL,
  `IsCustomControl` TINYINT(1) NULL,
  `ShowValuesInApi` TINYINT(1) NULL,
  `DescriptionInApi` LONGTEXT NULL,
  `DetachedFromProcess` TINYINT(1) NOT NULL DEFAULT 0,
  `ParamTypeId` VARCHAR(128) NULL,
  `ProcessParamTypeId` VARCHAR(128) NULL,
  `IOTypeId` VARCHAR(128) NULL,
  PRIMARY KEY (`ProcessName`, `ParamName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- process parameter dependencies
CREATE TABLE `Processes_Params_Dependencies` (
  `ProcessName` VARCHAR(128) NOT NULL,
  `ParamName` VARCHAR(128) NOT NULL,
  `DependingParamName` VARCHAR(128) NOT NULL,
  `ConnStringId` VARCHAR(128) NULL,
  `SQLValue` LONGTEXT NULL,
  `SQLComboSentence` LONGTEXT NULL,
  `SQLComboFilter` LONGTEXT NULL,
  `SQLEnabled` LONGTEXT NULL,
  `EnabledValues` TEXT NULL,
  `DisabledValues` TEXT NULL,
  `SQLVisible` LONGTEXT NULL,
  `VisibleValues` TEXT NULL,
  `HiddenValues` TEXT NULL,
  `SQLClass` LONGTEXT NULL,
  `SQLRequired` LONGTEXT NULL,
  `RequiredValues` TEXT NULL,
  `NotRequiredValues` TEXT NULL,
  `PropertyValue` LONGTEXT NULL,
  `CusPropName` TEXT NULL,
  `SQLCustomProperty` LONGTEXT NULL,
  `SQLLabel` LONGTEXT NULL,
  `Active` TINYINT(1) NOT NULL DEFAULT 1,
  `Order` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`ProcessName`, `ParamName`, `DependingParamName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- reports (pNet_LoadReportDefinition)
CREATE TABLE `Reports` (
  `ReportName` VARCHAR(128) NOT NULL,
  `ReportDescrip` TEXT NULL,
  `TypeId` VARCHAR(128) NULL,
  `ReportPath` TEXT NULL,
  `AdditionalWhere` LONGTEXT NULL,
  `NoFilter` TINYINT(1) NOT NULL DEFAULT 0,
  `ParamsTargetId` VARCHAR(128) NULL,
  `LoadProcessName` VARCHAR(128) NULL,
  `FilterReportReplacingSentence` TINYINT(1) NOT NULL DEFAULT 0,
  `UseTLS1_2` TINYINT(1) NOT NULL DEFAULT 0,
  `ReportMode` VARCHAR(128) NULL,
  `CSSClass` TEXT NULL,
  `FilterSentence` LONGTEXT NULL,
  `RoleSentence` LONGTEXT NULL,
  `IconName` TEXT NULL,
  `ViewName` VARCHAR(128) NULL,
  `ClearEmptyColumns` TINYINT(1) NOT NULL DEFAULT 0,
  `ClearEmptyRows` TINYINT(1) NOT NULL DEFAULT 0,
  `xmlLayout` LONGTEXT NULL,
  PRIMARY KEY (`ReportName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- report parameters
CREATE TABLE `Reports_Params` (
  `ReportName` VARCHAR(128) NOT NULL,
  `ParamName` VARCHAR(128) NOT NULL,
  `PositionX` INT NOT NULL DEFAULT 0,
  `PositionY` INT NOT NULL DEFAULT 0,
  `Width` INT NOT NULL DEFAULT 0,
  `Height` INT NOT NULL DEFAULT 0,
  `Hide` TINYINT(1) NOT NULL DEFAULT 0,
  `Locked` TINYINT(1) NOT NULL DEFAULT 0,
  `TypeId` VARCHAR(128) NULL,
  `Mask` TEXT NULL,
  `SQlSentence` LONGTEXT NULL,
  `SQLFilter` LONGTEXT NULL,
  `Autoselect` TINYINT(1) NULL,
  `SQLDisplayField` TEXT NULL,
  `SQLValueField` TEXT NULL,
  `SQLObjectName` TEXT NULL,
  `SQLViewName` TEXT NULL,
  `SQLOfflineSentence` LONGTEXT NULL,
  `SQLOfflineOrderBy` TEXT NULL,
  `WhereSentence` LONGTEXT NULL,
  `Label` TEXT NULL,
  `DefaultValue` LONGTEXT NULL,
  `SearchFunction` TEXT NULL,
  `SearchCollection` TEXT NULL,
  `SearchWhere` LONGTEXT NULL,
  `SearchReturnFields` TEXT NULL,
  `SecurityObject` TEXT NULL,
  `AllowNew` TEXT NULL,
  `AllowNewFunction` TEXT NULL,
  `AllowNewReturnFields` TEXT NULL,
  `TargetIdAllowNew` TEXT NULL,
  `AllowNewDefaults` LONGTEXT NULL,
  `ObjNameLink` TEXT NULL,
  `ObjWhereLink` LONGTEXT NULL,
  `ObjModeLink` TEXT NULL,
  `PageNameLink` TEXT NULL,
  `TargetIdLink` TEXT NULL,
  `ChatGPTSettingId` TEXT NULL,
  `Style` LONGTEXT NULL,
  `CSSClass` TEXT NULL,
  `LabelStyle` LONGTEXT NULL,
  `LabelCSSClass` TEXT NULL,
  `DecimalPlaces` INT NULL,
  `RootPath` TEXT NULL,
  `FormatString` TEXT NULL,
  `DirectTemplate` LONGTEXT NULL,
  `Tag` TEXT NULL,
  `HelpId` TEXT NULL,
  `ConnStringId` VARCHAR(128) NULL,
  `IsRequired` TINYINT(1) NOT NULL DEFAULT 0,
  `IsRequiredMessage` TEXT NULL,
  `minValue` TEXT NULL,
  `minValueMessage` TEXT NULL,
  `maxValue` TEXT NULL,
  `maxValueMessage` TEXT NULL,
  `RegExp` TEXT NULL,
  `RegExpText` TEXT NULL,
  `SQLValidator` LONGTEXT NULL,
  `ValidatorMessage` TEXT NULL,
  `OnChangeJsFunction` TEXT NULL,
  `OnChangeProcessName` TEXT NULL,
  `PlaceHolder` TEXT NULL,
  `WebComponent` TEXT NULL,
  `OfflineWebComponent` TEXT NULL,
  `IconClass` TEXT NULL,
  `IconName` TEXT NULL,
  `Separator` TEXT NULL,
  `ToolbarName` TEXT NULL,
  `CascadeDependencies` TINYINT(1) NOT NULL DEFAULT 0,
  `RootPathType` TEXT NULL,
  `ImageCompressionType` INT NULL,
  `ImageMaxWidth` INT NULL,
  `ImageMaxHeight` INT NULL,
  `ExtensionId` TEXT NULL,
  `Extensions` TEXT NULL,
  `HasDependencies` TINYINT(1) NULL,
  `HasDependingProperties` TINYINT(1) NULL,
  `ThrowDependenciesOnInvalid` TINYINT(1) NULL,
  `BarcodeReaders` TEXT NULL,
  `PageSize` INT NULL,
  `ComboAllowSave` TINYINT(1) NULL,
  `ComboAllowSave_Object` TEXT NULL,
  `ComboAllowSave_DisplayField` TEXT NULL,
  `ComboAllowSave_ValueField` TEXT NULL,
  `ComboAllowSave_Defaults` LONGTEXT NULL,
  `ComboAllowSave_WarningMessage` TINYINT(1) NULL,
  `CustomPropName` TEXT NULL,
  `IsCustomControl` TINYINT(1) NULL,
  `ShowValuesInApi` TINYINT(1) NULL,
  `DescriptionInApi` LONGTEXT NULL,
  `DetachedFromProcess` TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (`ReportName`, `ParamName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- report parameter dependencies
CREATE TABLE `Reports_Params_Dependencies` (
  `ReportName` VARCHAR(128) NOT NULL,
  `ParamName` VARCHAR(128) NOT NULL,
  `DependingParamName` VARCHAR(128) NOT NULL,
  `ConnStringId` VARCHAR(128) NULL,
  `SQLValue` LONGTEXT NULL,
  `SQLComboSentence` LONGTEXT NULL,
  `SQLComboFilter` LONGTEXT NULL,
  `SQLEnabled` LONGTEXT NULL,
  `EnabledValues` TEXT NULL,
  `DisabledValues` TEXT NULL,
  `SQLVisible` LONGTEXT NULL,
  `VisibleValues` TEXT NULL,
  `HiddenValues` TEXT NULL,
  `SQLClass` LONGTEXT NULL,
  `SQLRequired` LONGTEXT NULL,
  `RequiredValues` TEXT NULL,
  `NotRequiredValues` TEXT NULL,
  `PropertyValue` LONGTEXT NULL,
  `CusPropName` TEXT NULL,
  `SQLCustomProperty` LONGTEXT NULL,
  `SQLLabel` LONGTEXT NULL,
  PRIMARY KEY (`ReportName`, `ParamName`, `DependingParamName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- pages (pNet_LoadPagesDefinition)
CREATE TABLE `Pages` (
  `PageName` VARCHAR(128) NOT NULL,
  `TypeId` VARCHAR(128) NULL,
  `ObjectName` VARCHAR(128) NULL,
  `InterfaceName` VARCHAR(128) NULL,
  `LayoutName` VARCHAR(128) NULL,
  `Name` TEXT NULL,
  `CSSClass` TEXT NULL,
  `IconName` TEXT NULL,
  `Descrip` TEXT NULL,
  `UrlRewrite` TEXT NULL,
  `ScriptActive` TINYINT(1) NOT NULL DEFAULT 0,
  `Script` LONGTEXT NULL,
  `Style` LONGTEXT NULL,
  `Generic` TINYINT(1) NOT NULL DEFAULT 0,
  `RefreshInterval` INT NOT NULL DEFAULT 0,
  `BodyCssClass` TEXT NULL,
  `LayoutTemplate` LONGTEXT NULL,
  PRIMARY KEY (`PageName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- modules placed on pages
CREATE TABLE `Pages_Modules` (
  `PageName` VARCHAR(128) NOT NULL,
  `ModuleName` VARCHAR(128) NOT NULL,
  `LayoutPositionId` VARCHAR(128) NULL,
  `RelationWhere` LONGTEXT NULL,
  `SqlEnabled` LONGTEXT NULL,
  `ConnStringID` VARCHAR(128) NULL,
  `ManualInit` TINYINT(1) NOT NULL DEFAULT 0,
  `ContainerTemplate` LONGTEXT NULL,
  `ContainerClass` TEXT NULL,
  `WebComponent` TEXT NULL,
  `Title` TEXT NULL,
  `CollapsibleButton` TINYINT(1) NOT NULL DEFAULT 0,
  `FullscreenButton` TINYINT(1) NOT NULL DEFAULT 0,
  `RefreshButton` TINYINT(1) NOT NULL DEFAULT 0,
  `IconName` TEXT NULL,
  `IconCSSClass` TEXT NULL,
  `IconImagePath` TEXT NULL,
  `Params` LONGTEXT NULL,
  `Order` INT NOT NULL DEFAULT 0,
  `HeaderClass` TEXT NULL,
  `ModuleClass` TEXT NULL,
  `TabName` VARCHAR(128) NULL,
  `TabOrder` INT NULL,
  `JSAfterLoad` LONGTEXT NULL,
  `ShowWhenNew` TINYINT(1) NOT NULL DEFAULT 0,
  `PresetName` VARCHAR(128) NULL,
  `PresetText` TEXT NULL,
  `PresetIconName` TEXT NULL,
  `RemovePreset` TINYINT(1) NOT NULL DEFAULT 0,
  `HTMLInit` LONGTEXT NULL,
  `ModuleViewers` TINYINT(1) NULL,
  `Active` TINYINT(1) NOT NULL DEFAULT 1,
  `Skeleton` LONGTEXT NULL,
  PRIMARY KEY (`PageName`, `ModuleName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- module events
CREATE TABLE `Pages_Modules_Events` (
  `PageName` VARCHAR(128) NOT NULL,
  `ModuleName` VARCHAR(128) NOT NULL,
  `ModuleEventId` VARCHAR(128) NOT NULL,
  `EventClass` VARCHAR(128) NULL,
  `EventType` VARCHAR(128) NULL,
  `EventAction` TEXT NULL,
  `ProcessName` VARCHAR(128) NULL,
  `ObjectFilter` TEXT NULL,
  `PropertyFilter` TEXT NULL,
  `ProcessFilter` TEXT NULL,
  `ModuleFilter` TEXT NULL,
  `PageFilter` TEXT NULL,
  `MethodFilter` TEXT NULL,
  PRIMARY KEY (`PageName`, `ModuleName`, `ModuleEventId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- modules (pNet_LoadModulesDefinition)
CREATE TABLE `Modules` (
  `ModuleName` VARCHAR(128) NOT NULL,
  `TypeId` VARCHAR(128) NULL,
  `ClassId` VARCHAR(128) NULL,
  `ObjectName` VARCHAR(128) NULL,
  `ObjectFilter` LONGTEXT NULL,
  `Descrip` TEXT NULL,
  `Title` TEXT NULL,
  `CollapsibleButton` TINYINT(1) NOT NULL DEFAULT 0,
  `FullScreenButton` TINYINT(1) NOT NULL DEFAULT 0,
  `RefreshButton` TINYINT(1) NOT NULL DEFAULT 0,
  `SearchButton` TINYINT(1) NOT NULL DEFAULT 0,
  `ContainerTemplate` LONGTEXT NULL,
  `ContainerClass` TEXT NULL,
  `SQLSentence` LONGTEXT NULL,
  `Header` LONGTEXT NULL,
  `HTMLText` LONGTEXT NULL,
  `Footer` LONGTEXT NULL,
  `Empty` LONGTEXT NULL,
  `CssText` LONGTEXT NULL,
  `ScriptText` LONGTEXT NULL,
  `ChartTypeId` VARCHAR(128) NULL,
  `ChartSettingName` VARCHAR(128) NULL,
  `Series` LONGTEXT NULL,
  `Labels` LONGTEXT NULL,
  `Value` LONGTEXT NULL,
  `Searcher` TINYINT(1) NOT NULL DEFAULT 0,
  `Params` LONGTEXT NULL,
  `JsonOptions` LONGTEXT NULL,
  `Path` TEXT NULL,
  `TransformFilePath` TEXT NULL,
  `IconClass` TEXT NULL,
  `PageSize` INT NULL,
  `TemplateId` VARCHAR(128) NULL,
  `HeaderClass` TEXT NULL,
  `ModuleClass` TEXT NULL,
  `ConnStringID` VARCHAR(128) NULL,
  `ManualInit` TINYINT(1) NOT NULL DEFAULT 0,
  `SchedulerName` VARCHAR(128) NULL,
  `ChartBackground` TEXT NULL,
  `ChartBorder` TEXT NULL,
  `PagerId` VARCHAR(128) NULL,
  `ToolbarName` VARCHAR(128) NULL,
  `GridbarName` VARCHAR(128) NULL,
  `KanbanSettingsName` VARCHAR(128) NULL,
  `TimelineSettingName` VARCHAR(128) NULL,
  `PlannerSettings` VARCHAR(128) NULL,
  `ContainerId` VARCHAR(128) NULL,
  `Cache` INT NOT NULL DEFAULT 0,
  `PresetName` VARCHAR(128) NULL,
  `RemovePreset` TINYINT(1) NOT NULL DEFAULT 0,
  `MixedChartTypes` TEXT NULL,
  `MixedChartLabels` TEXT NULL,
  `ChartLineBorderDash` TINYINT(1) NOT NULL DEFAULT 0,
  `ChartLineFill` TINYINT(1) NOT NULL DEFAULT 0,
  `HTMLInit` LONGTEXT NULL,
  `ModuleViewers` TINYINT(1) NULL,
  PRIMARY KEY (`ModuleName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- module pagers
CREATE TABLE `Modules_Pagers` (
  `PagerId` VARCHAR(128) NOT NULL,
  `Descrip` TEXT NULL,
  `NumButtons` INT NOT NULL DEFAULT 0,
  `Position` TEXT NULL,
  `Template` LONGTEXT NULL,
  PRIMARY KEY (`PagerId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- toolbar buttons (pNet_LoadToolbar)
CREATE TABLE `Toolbars` (
  `ToolbarName` VARCHAR(128) NOT NULL,
  `ButtonId` VARCHAR(128) NOT NULL,
  `ParentButtonId` VARCHAR(128) NULL,
  `Order` INT NOT NULL DEFAULT 0,
  `Text` TEXT NULL,
  `Tooltip` TEXT NULL,
  `TypeId` VARCHAR(128) NULL,
  `HideText` TINYINT(1) NOT NULL DEFAULT 0,
  `CssClass` TEXT NULL,
  `SQlSentence` LONGTEXT NULL,
  `ProcessName` VARCHAR(128) NULL,
  `TargetId` VARCHAR(128) NULL,
  `ReportName` VARCHAR(128) NULL,
  `HelpId` VARCHAR(128) NULL,
  `SettingId` VARCHAR(128) NULL,
  `Disabled` TINYINT(1) NOT NULL DEFAULT 0,
  `PositionId` VARCHAR(128) NULL,
  `IconClass` TEXT NULL,
  `ImagePath` TEXT NULL,
  `ExcludeHist` TINYINT(1) NOT NULL DEFAULT 0,
  `SQLEnabledDescrip` TEXT NULL,
  `SQLEnabled` LONGTEXT NULL,
  `ConnStringId` VARCHAR(128) NULL,
  PRIMARY KEY (`ToolbarName`, `ButtonId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- skins (pNet_LoadSkins)
CREATE TABLE `Skins` (
  `SkinId` VARCHAR(128) NOT NULL,
  `Descrip` TEXT NULL,
  `Css` LONGTEXT NULL,
  `Script` LONGTEXT NULL,
  PRIMARY KEY (`SkinId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- skin style files
CREATE TABLE `Skins_Css` (
  `SkinId` VARCHAR(128) NOT NULL,
  `CssId` VARCHAR(128) NOT NULL,
  `CssPath` TEXT NULL,
  `InBundle` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`SkinId`, `CssId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- skin variables
CREATE TABLE `Skins_Variables` (
  `SkinId` VARCHAR(128) NOT NULL,
  `VarName` VARCHAR(128) NOT NULL,
  `varType` VARCHAR(128) NULL,
  `varValue` TEXT NULL,
  PRIMARY KEY (`SkinId`, `VarName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- help pages (pNet_LoadHelpPages)
CREATE TABLE `Help_Pages` (
  `HelpId` VARCHAR(128) NOT NULL,
  `CultureId` VARCHAR(128) NOT NULL,
  `Title` TEXT NULL,
  `TargetId` VARCHAR(128) NULL,
  `HtmlText` LONGTEXT NULL,
  `ExternalUrl` TEXT NULL,
  `Order` INT NOT NULL DEFAULT 0,
  `CssClass` TEXT NULL,
  `ImagePath` TEXT NULL,
  PRIMARY KEY (`HelpId`, `CultureId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- user interfaces
CREATE TABLE `Interfaces` (
  `InterfaceName` VARCHAR(128) NOT NULL,
  `Logo` TEXT NULL,
  `Skin` VARCHAR(128) NULL,
  `Script` LONGTEXT NULL,
  `Style` LONGTEXT NULL,
  `MainNavigateId` VARCHAR(128) NULL,
  `NavigateId` VARCHAR(128) NULL,
  `StartUpPageName` VARCHAR(128) NULL,
  `DefaultPageSize` INT NOT NULL DEFAULT 0,
  `DefaultDropDownRows` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`InterfaceName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- interfaces of each profile (pNet_LoadProfile); InterfaceTypeId is eInterfaceTypes
CREATE TABLE `Profiles_Interfaces` (
  `ProfileName` VARCHAR(128) NOT NULL,
  `InterfaceTypeId` INT NOT NULL DEFAULT 0,
  `InterfaceName` VARCHAR(128) NULL,
  PRIMARY KEY (`ProfileName`, `InterfaceTypeId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- profile plugins
CREATE TABLE `Profiles_Plugins` (
  `ProfileName` VARCHAR(128) NOT NULL,
  `InterfaceTypeId` INT NOT NULL DEFAULT 0,
  `Id` VARCHAR(128) NOT NULL,
  `OriginId` VARCHAR(128) NULL,
  `Path` TEXT NULL,
  `Bundle` TINYINT(1) NOT NULL DEFAULT 0,
  `Type` VARCHAR(128) NULL,
  PRIMARY KEY (`ProfileName`, `InterfaceTypeId`, `Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- profile script files
CREATE TABLE `Profiles_Js` (
  `ProfileName` VARCHAR(128) NOT NULL,
  `InterfaceTypeId` INT NOT NULL DEFAULT 0,
  `Path` VARCHAR(128) NOT NULL,
  PRIMARY KEY (`ProfileName`, `InterfaceTypeId`, `Path`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- navigation nodes (pNet_LoadNodes)
CREATE TABLE `Nodes` (
  `NodeId` VARCHAR(128) NOT NULL,
  `ParentNodeId` VARCHAR(128) NULL,
  `Order` INT NOT NULL DEFAULT 0,
  `Title` TEXT NULL,
  `Descrip` TEXT NULL,
  `IconClass` TEXT NULL,
  `ImagePath` TEXT NULL,
  `Params` LONGTEXT NULL,
  `TypeId` VARCHAR(128) NULL,
  `TargetId` VARCHAR(128) NULL,
  `ProcessName` VARCHAR(128) NULL,
  `PageTypeId` VARCHAR(128) NULL,
  `PresetName` VARCHAR(128) NULL,
  `PageName` VARCHAR(128) NULL,
  `ReportName` VARCHAR(128) NULL,
  `ReportWhere` LONGTEXT NULL,
  `HelpId` VARCHAR(128) NULL,
  `ObjectName` VARCHAR(128) NULL,
  `ObjectWhere` LONGTEXT NULL,
  `Defaults` LONGTEXT NULL,
  `SQLConStringId` VARCHAR(128) NULL,
  `TableName` VARCHAR(128) NULL,
  `WebComponent` TEXT NULL,
  `BadgeClass` TEXT NULL,
  `BadgeSQL` LONGTEXT NULL,
  `BadgeConStringId` VARCHAR(128) NULL,
  `BadgeRefresh` INT NOT NULL DEFAULT 0,
  `cssClass` TEXT NULL,
  `SQLSentence` LONGTEXT NULL,
  `Url` TEXT NULL,
  `SQLEnabledDescrip` TEXT NULL,
  `SQLEnabled` LONGTEXT NULL,
  `ConnStringId` VARCHAR(128) NULL,
  `Enabled` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`NodeId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- workflow areas (pNet_LoadAreaNodes)
CREATE TABLE `Workflow_Areas` (
  `WorkflowAreaId` VARCHAR(128) NOT NULL,
  `ParentAreaId` VARCHAR(128) NULL,
  `Descrip` TEXT NULL,
  `IconClass` TEXT NULL,
  `ImagePath` TEXT NULL,
  PRIMARY KEY (`WorkflowAreaId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- notices (sysNotice)
CREATE TABLE `Notices` (
  `NoticeId` VARCHAR(128) NOT NULL,
  `Title` TEXT NULL,
  `Message` LONGTEXT NULL,
  `TypeId` VARCHAR(128) NULL,
  `IconClass` TEXT NULL,
  `Params` LONGTEXT NULL,
  `TargetId` VARCHAR(128) NULL,
  `ProcessName` VARCHAR(128) NULL,
  `MethodName` VARCHAR(128) NULL,
  `PageTypeId` VARCHAR(128) NULL,
  `PageName` VARCHAR(128) NULL,
  `ReportName` VARCHAR(128) NULL,
  `ReportWhere` LONGTEXT NULL,
  `HelpId` VARCHAR(128) NULL,
  `ObjectName` VARCHAR(128) NULL,
  `ObjectWhere` LONGTEXT NULL,
  `SQLSentence` LONGTEXT NULL,
  `SQLConStringId` VARCHAR(128) NULL,
  `TableName` VARCHAR(128) NULL,
  `WebComponent` TEXT NULL,
  `cssClass` TEXT NULL,
  `Url` TEXT NULL,
  `JavaFunction` LONGTEXT NULL,
  `AfterClickEvent` LONGTEXT NULL,
  `causesSync` TINYINT(1) NOT NULL DEFAULT 0,
  `AllUsers` TINYINT(1) NOT NULL DEFAULT 0,
  `CurrentReference` VARCHAR(128) NULL,
  `InsertDate` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `ReminderTime` DATETIME NULL,
  `ExpiryTime` DATETIME NULL,
  PRIMARY KEY (`NoticeId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- notices per user (sysNoticeUser)
CREATE TABLE `Notices_Users` (
  `NoticeUserId` VARCHAR(128) NOT NULL,
  `NoticeId` VARCHAR(128) NULL,
  `UserId` VARCHAR(128) NULL,
  `currentReference` VARCHAR(128) NULL,
  `DeviceToken` LONGTEXT NULL,
  `Platform` VARCHAR(128) NULL,
  `IsRead` TINYINT(1) NOT NULL DEFAULT 0,
  `Sent` TINYINT(1) NOT NULL DEFAULT 0,
  `SentDate` DATETIME NULL,
  `ErrorMsg` LONGTEXT NULL,
  PRIMARY KEY (`NoticeUserId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- master tables (sysMasterTables)
CREATE TABLE `Master_Tables` (
  `TableName` VARCHAR(128) NOT NULL,
  `Descrip` TEXT NULL,
  `ConnStringId` VARCHAR(128) NULL,
  PRIMARY KEY (`TableName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- master table columns
CREATE TABLE `Master_Tables_Properties` (
  `TableName` VARCHAR(128) NOT NULL,
  `FieldName` VARCHAR(128) NOT NULL,
  `SqlSentence` LONGTEXT NULL,
  `ConnStringId` VARCHAR(128) NULL,
  PRIMARY KEY (`TableName`, `FieldName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- offline application menus
CREATE TABLE `Offline_Menus` (
  `MenuId` VARCHAR(128) NOT NULL,
  `AppName` VARCHAR(128) NULL,
  `ParentMenuId` VARCHAR(128) NULL,
  `Descrip` TEXT NULL,
  `Order` INT NOT NULL DEFAULT 0,
  `ObjectName` VARCHAR(128) NULL,
  `IconClass` TEXT NULL,
  PRIMARY KEY (`MenuId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- kanban boards
CREATE TABLE `Kanban_Settings` (
  `KanbanSettingsName` VARCHAR(128) NOT NULL,
  `BoardTitleTemplate` LONGTEXT NULL,
  `BoardDescripTemplate` LONGTEXT NULL,
  `BoardObjectName` VARCHAR(128) NULL,
  `ColumnViewName` VARCHAR(128) NULL,
  `ColumnDescripField` TEXT NULL,
  `ColumnIdField` TEXT NULL,
  `ColumnCssClassField` TEXT NULL,
  `ColumnIconIdField` TEXT NULL,
  `CardObjectName` VARCHAR(128) NULL,
  `CardViewName` VARCHAR(128) NULL,
  `CardIdField` TEXT NULL,
  `CardColumnIdField` TEXT NULL,
  `CardDescripField` TEXT NULL,
  `CardContentTemplate` LONGTEXT NULL,
  `onChangeColumnProcess` VARCHAR(128) NULL,
  `onCardClick` TEXT NULL,
  `EndBoxLastState` TEXT NULL,
  `EndBoxProcess` VARCHAR(128) NULL,
  `EndBoxText` TEXT NULL,
  `EndBoxIconName` TEXT NULL,
  `EndBoxCssClass` TEXT NULL,
  PRIMARY KEY (`KanbanSettingsName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- kanban orders
CREATE TABLE `Kanban_Settings_Orders` (
  `KanbanSettingsName` VARCHAR(128) NOT NULL,
  `OrderField` VARCHAR(128) NOT NULL,
  `OrderType` VARCHAR(128) NULL,
  `OrderSetting` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`KanbanSettingsName`, `OrderField`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- timelines
CREATE TABLE `Timeline_Settings` (
  `TimelineSettingName` VARCHAR(128) NOT NULL,
  `TimelineSettingDescrip` TEXT NULL,
  `ObjectName` VARCHAR(128) NULL,
  `Advanced` TINYINT(1) NOT NULL DEFAULT 0,
  `Editable` TINYINT(1) NOT NULL DEFAULT 0,
  `EventPageTypeId` VARCHAR(128) NULL,
  `WithGroups` TINYINT(1) NOT NULL DEFAULT 0,
  `ShowItemsWithoutGroup` TINYINT(1) NOT NULL DEFAULT 0,
  `TitleItemsWithoutGroup` TEXT NULL,
  `LayoutName` VARCHAR(128) NULL,
  `DefaultRangeName` VARCHAR(128) NULL,
  `ShowControls` TINYINT(1) NOT NULL DEFAULT 0,
  `OnInsertOpenNewWithDefaults` TINYINT(1) NOT NULL DEFAULT 0,
  `PropertyDescrip` TEXT NULL,
  `PropertyStartDate` TEXT NULL,
  `PropertyEndDate` TEXT NULL,
  `PropertyGroup` TEXT NULL,
  `GroupViewName` TEXT NULL,
  `GroupIdField` TEXT NULL,
  `GroupDescripField` TEXT NULL,
  `GroupClassNameField` TEXT NULL,
  `GroupStyleField` TEXT NULL,
  `GroupContentTemplate` LONGTEXT NULL,
  `PropertyClassName` TEXT NULL,
  `PropertyStyle` TEXT NULL,
  `ItemContentTemplate` LONGTEXT NULL,
  `ItemViewName` VARCHAR(128) NULL,
  `ItemDescripField` TEXT NULL,
  `ItemStartDateField` TEXT NULL,
  `ItemEndDateField` TEXT NULL,
  `ItemGroupField` TEXT NULL,
  `ItemEditableField` TEXT NULL,
  `ItemClassNameField` TEXT NULL,
  `ItemStyleField` TEXT NULL,
  `ItemTypeField` TEXT NULL,
  `ItemVisibleFrameTemplate` LONGTEXT NULL,
  `OnMovingFunction` TEXT NULL,
  `OnMoveFunction` TEXT NULL,
  `OnDropObjectOnItemFunction` TEXT NULL,
  `OnDeleteFunction` TEXT NULL,
  `OnAddFunction` TEXT NULL,
  `CustomOptions` LONGTEXT NULL,
  `DefaultTime` INT NOT NULL DEFAULT 0,
  `MaxItems` INT NULL,
  PRIMARY KEY (`TimelineSettingName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- UI tests (pNet_LoadTests)
CREATE TABLE `Tests` (
  `TestId` VARCHAR(128) NOT NULL,
  `title` TEXT NULL,
  `path` TEXT NULL,
  `ExcludeCategories` TEXT NULL,
  PRIMARY KEY (`TestId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- objects security per role
CREATE TABLE `Security_Objects_Roles` (
  `RoleId` VARCHAR(128) NOT NULL,
  `ObjectName` VARCHAR(128) NOT NULL,
  `CanViewCollection` TINYINT(1) NOT NULL DEFAULT 1,
  `ViewFilterCollection` LONGTEXT NULL,
  `CanView` TINYINT(1) NOT NULL DEFAULT 1,
  `ViewFilter` LONGTEXT NULL,
  `CanEdit` TINYINT(1) NOT NULL DEFAULT 1,
  `EditFilter` LONGTEXT NULL,
  `CanDelete` TINYINT(1) NOT NULL DEFAULT 1,
  `DeleteFilter` LONGTEXT NULL,
  `CanInsert` TINYINT(1) NOT NULL DEFAULT 1,
  `InsertFilter` LONGTEXT NULL,
  `CanPrint` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`RoleId`, `ObjectName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- objects security per user
CREATE TABLE `Security_Objects_Users` (
  `UserId` VARCHAR(128) NOT NULL,
  `ObjectName` VARCHAR(128) NOT NULL,
  `CanViewCollection` TINYINT(1) NOT NULL DEFAULT 1,
  `ViewFilterCollection` LONGTEXT NULL,
  `CanView` TINYINT(1) NOT NULL DEFAULT 1,
  `ViewFilter` LONGTEXT NULL,
  `CanEdit` TINYINT(1) NOT NULL DEFAULT 1,
  `EditFilter` LONGTEXT NULL,
  `CanDelete` TINYINT(1) NOT NULL DEFAULT 1,
  `DeleteFilter` LONGTEXT NULL,
  `CanInsert` TINYINT(1) NOT NULL DEFAULT 1,
  `InsertFilter` LONGTEXT NULL,
  `CanPrint` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`UserId`, `ObjectName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- objects security per facultie
CREATE TABLE `Security_Objects_Faculties` (
  `FacultyId` VARCHAR(128) NOT NULL,
  `ObjectName` VARCHAR(128) NOT NULL,
  `CanViewCollection` TINYINT(1) NOT NULL DEFAULT 1,
  `ViewFilterCollection` LONGTEXT NULL,
  `CanView` TINYINT(1) NOT NULL DEFAULT 1,
  `ViewFilter` LONGTEXT NULL,
  `CanEdit` TINYINT(1) NOT NULL DEFAULT 1,
  `EditFilter` LONGTEXT NULL,
  `CanDelete` TINYINT(1) NOT NULL DEFAULT 1,
  `DeleteFilter` LONGTEXT NULL,
  `CanInsert` TINYINT(1) NOT NULL DEFAULT 1,
  `InsertFilter` LONGTEXT NULL,
  `CanPrint` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`FacultyId`, `ObjectName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- properties security per role
CREATE TABLE `Security_Properties_Roles` (
  `RoleId` VARCHAR(128) NOT NULL,
  `ObjectName` VARCHAR(128) NOT NULL,
  `PropertyName` VARCHAR(128) NOT NULL,
  `CanView` TINYINT(1) NOT NULL DEFAULT 1,
  `CanEdit` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`RoleId`, `ObjectName`, `PropertyName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- properties security per user
CREATE TABLE `Security_Properties_Users` (
  `UserId` VARCHAR(128) NOT NULL,
  `ObjectName` VARCHAR(128) NOT NULL,
  `PropertyName` VARCHAR(128) NOT NULL,
  `CanView` TINYINT(1) NOT NULL DEFAULT 1,
  `CanEdit` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`UserId`, `ObjectName`, `PropertyName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- properties security per facultie
CREATE TABLE `Security_Properties_Faculties` (
  `FacultyId` VARCHAR(128) NOT NULL,
  `ObjectName` VARCHAR(128) NOT NULL,
  `PropertyName` VARCHAR(128) NOT NULL,
  `CanView` TINYINT(1) NOT NULL DEFAULT 1,
  `CanEdit` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`FacultyId`, `ObjectName`, `PropertyName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- processes security per role
CREATE TABLE `Security_Processes_Roles` (
  `RoleId` VARCHAR(128) NOT NULL,
  `ObjectName` VARCHAR(128) NOT NULL,
  `ProcessName` VARCHAR(128) NOT NULL,
  `CanView` TINYINT(1) NOT NULL DEFAULT 1,
  `ViewFilter` LONGTEXT NULL,
  PRIMARY KEY (`RoleId`, `ObjectName`, `ProcessName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- processes security per user
CREATE TABLE `Security_Processes_Users` (
  `UserId` VARCHAR(128) NOT NULL,
  `ObjectName` VARCHAR(128) NOT NULL,
  `ProcessName` VARCHAR(128) NOT NULL,
  `CanView` TINYINT(1) NOT NULL DEFAULT 1,
  `ViewFilter` LONGTEXT NULL,
  PRIMARY KEY (`UserId`, `ObjectName`, `ProcessName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- processes security per facultie
CREATE TABLE `Security_Processes_Faculties` (
  `FacultyId` VARCHAR(128) NOT NULL,
  `ObjectName` VARCHAR(128) NOT NULL,
  `ProcessName` VARCHAR(128) NOT NULL,
  `CanView` TINYINT(1) NOT NULL DEFAULT 1,
  `ViewFilter` LONGTEXT NULL,
  PRIMARY KEY (`FacultyId`, `ObjectName`, `ProcessName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- reports security per role
CREATE TABLE `Security_Reports_Roles` (
  `RoleId` VARCHAR(128) NOT NULL,
  `ReportName` VARCHAR(128) NOT NULL,
  `CanPrint` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`RoleId`, `ReportName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- reports security per user
CREATE TABLE `Security_Reports_Users` (
  `UserId` VARCHAR(128) NOT NULL,
  `ReportName` VARCHAR(128) NOT NULL,
  `CanPrint` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`UserId`, `ReportName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- reports security per facultie
CREATE TABLE `Security_Reports_Faculties` (
  `FacultyId` VARCHAR(128) NOT NULL,
  `ReportName` VARCHAR(128) NOT NULL,
  `CanPrint` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`FacultyId`, `ReportName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- nodes security per role
CREATE TABLE `Security_Nodes_Roles` (
  `RoleId` VARCHAR(128) NOT NULL,
  `NodeId` VARCHAR(128) NOT NULL,
  `CanView` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`RoleId`, `NodeId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- nodes security per user
CREATE TABLE `Security_Nodes_Users` (
  `UserId` VARCHAR(128) NOT NULL,
  `NodeId` VARCHAR(128) NOT NULL,
  `CanView` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`UserId`, `NodeId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- nodes security per facultie
CREATE TABLE `Security_Nodes_Faculties` (
  `FacultyId` VARCHAR(128) NOT NULL,
  `NodeId` VARCHAR(128) NOT NULL,
  `CanView` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`FacultyId`, `NodeId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- modules security per role
CREATE TABLE `Security_Modules_Roles` (
  `RoleId` VARCHAR(128) NOT NULL,
  `ModuleName` VARCHAR(128) NOT NULL,
  `CanView` TINYINT(1) NOT NULL DEFAULT 1,
  `ViewFilter` LONGTEXT NULL,
  PRIMARY KEY (`RoleId`, `ModuleName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- modules security per user
CREATE TABLE `Security_Modules_Users` (
  `UserId` VARCHAR(128) NOT NULL,
  `ModuleName` VARCHAR(128) NOT NULL,
  `CanView` TINYINT(1) NOT NULL DEFAULT 1,
  `ViewFilter` LONGTEXT NULL,
  PRIMARY KEY (`UserId`, `ModuleName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- modules security per facultie
CREATE TABLE `Security_Modules_Faculties` (
  `FacultyId` VARCHAR(128) NOT NULL,
  `ModuleName` VARCHAR(128) NOT NULL,
  `CanView` TINYINT(1) NOT NULL DEFAULT 1,
  `ViewFilter` LONGTEXT NULL,
  PRIMARY KEY (`FacultyId`, `ModuleName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- filterproperties security per role
CREATE TABLE `Security_FilterProperties_Roles` (
  `RoleId` VARCHAR(128) NOT NULL,
  `SearchId` VARCHAR(128) NOT NULL,
  `ObjectName` VARCHAR(128) NOT NULL,
  `PropertyName` VARCHAR(128) NOT NULL,
  `CanView` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`RoleId`, `SearchId`, `ObjectName`, `PropertyName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- filterproperties security per user
CREATE TABLE `Security_FilterProperties_Users` (
  `UserId` VARCHAR(128) NOT NULL,
  `SearchId` VARCHAR(128) NOT NULL,
  `ObjectName` VARCHAR(128) NOT NULL,
  `PropertyName` VARCHAR(128) NOT NULL,
  `CanView` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`UserId`, `SearchId`, `ObjectName`, `PropertyName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- filterproperties security per facultie
CREATE TABLE `Security_FilterProperties_Faculties` (
  `FacultyId` VARCHAR(128) NOT NULL,
  `SearchId` VARCHAR(128) NOT NULL,
  `ObjectName` VARCHAR(128) NOT NULL,
  `PropertyName` VARCHAR(128) NOT NULL,
  `CanView` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`FacultyId`, `SearchId`, `ObjectName`, `PropertyName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- templates security per role
CREATE TABLE `Security_Templates_Roles` (
  `RoleId` VARCHAR(128) NOT NULL,
  `TemplateId` VARCHAR(128) NOT NULL,
  `CanView` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`RoleId`, `TemplateId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- templates security per user
CREATE TABLE `Security_Templates_Users` (
  `UserId` VARCHAR(128) NOT NULL,
  `TemplateId` VARCHAR(128) NOT NULL,
  `CanView` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`UserId`, `TemplateId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- templates security per facultie
CREATE TABLE `Security_Templates_Faculties` (
  `FacultyId` VARCHAR(128) NOT NULL,
  `TemplateId` VARCHAR(128) NOT NULL,
  `CanView` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`FacultyId`, `TemplateId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- pages security per role
CREATE TABLE `Security_Pages_Roles` (
  `RoleId` VARCHAR(128) NOT NULL,
  `PageName` VARCHAR(128) NOT NULL,
  `CanView` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`RoleId`, `PageName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- pages security per user
CREATE TABLE `Security_Pages_Users` (
  `UserId` VARCHAR(128) NOT NULL,
  `PageName` VARCHAR(128) NOT NULL,
  `CanView` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`UserId`, `PageName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- pages security per facultie
CREATE TABLE `Security_Pages_Faculties` (
  `FacultyId` VARCHAR(128) NOT NULL,
  `PageName` VARCHAR(128) NOT NULL,
  `CanView` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`FacultyId`, `PageName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- master table security per role
CREATE TABLE `Security_MasterTables_Roles` (
  `RoleId` VARCHAR(128) NOT NULL,
  `TableName` VARCHAR(128) NOT NULL,
  `CanView` TINYINT(1) NOT NULL DEFAULT 1,
  `CanInsert` TINYINT(1) NOT NULL DEFAULT 1,
  `CanUpdate` TINYINT(1) NOT NULL DEFAULT 1,
  `CanDelete` TINYINT(1) NOT NULL DEFAULT 1,
  `CanPrint` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`RoleId`, `TableName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- master table security per user
CREATE TABLE `Security_MasterTables_Users` (
  `UserId` VARCHAR(128) NOT NULL,
  `TableName` VARCHAR(128) NOT NULL,
  `CanView` TINYINT(1) NOT NULL DEFAULT 1,
  `CanInsert` TINYINT(1) NOT NULL DEFAULT 1,
  `CanUpdate` TINYINT(1) NOT NULL DEFAULT 1,
  `CanDelete` TINYINT(1) NOT NULL DEFAULT 1,
  `CanPrint` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`UserId`, `TableName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- scheduled jobs (pNet_LoadJobs)
CREATE TABLE `Jobs` (
  `JobName` VARCHAR(128) NOT NULL,
  `JobGroup` VARCHAR(128) NOT NULL,
  `ProcessName` VARCHAR(128) NULL,
  `Params` LONGTEXT NULL,
  `ObjectName` VARCHAR(128) NULL,
  `ObjectWhere` LONGTEXT NULL,
  `UserName` VARCHAR(128) NULL,
  `LastExecutionDate` DATETIME NULL,
  `FirstExecutionDate` DATETIME NULL,
  `ExecuteInmediatlyAfterMisfire` TINYINT(1) NOT NULL DEFAULT 0,
  `Active` TINYINT(1) NOT NULL DEFAULT 1,
  `Descrip` TEXT NULL,
  PRIMARY KEY (`JobName`, `JobGroup`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- job cron triggers
CREATE TABLE `Jobs_Triggers` (
  `JobName` VARCHAR(128) NOT NULL,
  `JobGroup` VARCHAR(128) NOT NULL,
  `TriggerExpression` VARCHAR(128) NOT NULL,
  `Descrip` TEXT NULL,
  PRIMARY KEY (`JobName`, `JobGroup`, `TriggerExpression`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- job executions (pNet_LogJobs)
CREATE TABLE `Jobs_Log` (
  `ExecutionId` VARCHAR(128) NOT NULL,
  `JobName` VARCHAR(128) NULL,
  `JobStart` DATETIME NULL,
  `JobEnd` DATETIME NULL,
  `HasError` TINYINT(1) NOT NULL DEFAULT 0,
  `Descrip` LONGTEXT NULL,
  PRIMARY KEY (`ExecutionId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- database scripts run at start (ScriptJob, pNet_UpdateScriptsJobs); State P pending, E error
CREATE TABLE `Scripts_Jobs` (
  `ScriptId` VARCHAR(128) NOT NULL,
  `Script` LONGTEXT NULL,
  `ConnStringId` VARCHAR(128) NULL,
  `OriginId` INT NOT NULL DEFAULT 0,
  `ExecuteOrder` INT NOT NULL DEFAULT 0,
  `State` VARCHAR(128) NULL,
  `StartDate` DATETIME NULL,
  `EndDate` DATETIME NULL,
  `ErrorMessage` LONGTEXT NULL,
  PRIMARY KEY (`ScriptId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- structures: sets of scripts installed after the structures they depend on (StructuresObjects)
CREATE TABLE `Structures` (
  `StructureId` VARCHAR(128) NOT NULL,
  `IsInstalled` TINYINT(1) NOT NULL DEFAULT 0,
  `InstalledDate` DATETIME NULL,
  PRIMARY KEY (`StructureId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

CREATE TABLE `Structures_Relations` (
  `StructureId` VARCHAR(128) NOT NULL,
  `StructureRelationId` VARCHAR(128) NOT NULL,
  PRIMARY KEY (`StructureId`, `StructureRelationId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

CREATE TABLE `Structures_Scripts` (
  `StructureScriptId` VARCHAR(128) NOT NULL,
  `StructureId` VARCHAR(128) NOT NULL,
  `Script` LONGTEXT NULL,
  `ConnStringId` VARCHAR(128) NULL,
  `Descrip` TEXT NULL,
  `ExecuteOrder` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`StructureScriptId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- errors (pNet_LogError)
CREATE TABLE `Errors_Log` (
  `Id` VARCHAR(128) NOT NULL,
  `ErrorDate` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `UserId` VARCHAR(128) NULL,
  `UserName` VARCHAR(128) NULL,
  `ErrorLevel` INT NOT NULL DEFAULT 0,
  `ErrorMessage` LONGTEXT NULL,
  `ErrorStack` LONGTEXT NULL,
  `ErrorCode` TEXT NULL,
  `ErrorSeverity` INT NOT NULL DEFAULT 0,
  `ObjectName` VARCHAR(128) NULL,
  `ObjectKey` LONGTEXT NULL,
  `ActionType` VARCHAR(128) NULL,
  `ProcessName` VARCHAR(128) NULL,
  `ProcessParams` LONGTEXT NULL,
  `ConnStringId` VARCHAR(128) NULL,
  `Browser` TEXT NULL,
  `BrowserVersion` TEXT NULL,
  `MoreInfo` LONGTEXT NULL,
  `IP` VARCHAR(128) NULL,
  PRIMARY KEY (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- external actions (pNet_LogAction)
CREATE TABLE `Actions_Log` (
  `Id` INT NOT NULL AUTO_INCREMENT,
  `UserId` VARCHAR(128) NULL,
  `UserName` VARCHAR(128) NULL,
  `ProcessName` VARCHAR(128) NULL,
  `ObjectName` VARCHAR(128) NULL,
  `ObjectWhere` LONGTEXT NULL,
  `StartDate` DATETIME NULL,
  `EndDate` DATETIME NULL,
  `Message` LONGTEXT NULL,
  PRIMARY KEY (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- logins (pNet_UserLoginLog)
CREATE TABLE `Users_Login_Log` (
  `Id` INT NOT NULL AUTO_INCREMENT,
  `LoginDate` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `UserName` VARCHAR(128) NULL,
  `IP` VARCHAR(128) NULL,
  `Browser` TEXT NULL,
  `Culture` VARCHAR(128) NULL,
  `Success` TINYINT(1) NOT NULL DEFAULT 0,
  `ResultCode` VARCHAR(128) NULL,
  PRIMARY KEY (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- settings imports (pNet_LogImportSettings)
CREATE TABLE `Imports_Log` (
  `Id` INT NOT NULL AUTO_INCREMENT,
  `ImportId` VARCHAR(128) NULL,
  `UserId` VARCHAR(128) NULL,
  `Success` TINYINT(1) NOT NULL DEFAULT 0,
  `Comments` LONGTEXT NULL,
  `FileName` TEXT NULL,
  `StartDateTime` DATETIME NULL,
  `EndDateTime` DATETIME NULL,
  PRIMARY KEY (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- mail templates by name (Mail.GetMailTemplate, GetMailSubject; the sign-in mails read
-- identity{Login|Auth|Forgot|Register}Template); without a row the body is the message alone
CREATE TABLE `Mails_Templates` (
  `Name` VARCHAR(128) NOT NULL,
  `Subject` TEXT NULL,
  `Body` LONGTEXT NULL,
  PRIMARY KEY (`Name`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- pending mails (sysOutboxMail, pNet_LoadPendingOutboxMails); Status 0 pending, 1 sent, 2 error
CREATE TABLE `Outbox_Mails` (
  `Id` VARCHAR(128) NOT NULL,
  `UserId` VARCHAR(128) NULL,
  `ObjectName` VARCHAR(128) NULL,
  `ObjectWhere` LONGTEXT NULL,
  `To` LONGTEXT NULL,
  `Subject` TEXT NULL,
  `Body` LONGTEXT NULL,
  `FromEmail` TEXT NULL,
  `FromName` TEXT NULL,
  `ReplyTo` TEXT NULL,
  `CC` LONGTEXT NULL,
  `CCO` LONGTEXT NULL,
  `Status` INT NOT NULL DEFAULT 0,
  `SendDate` DATETIME NULL,
  `ErrorMsg` LONGTEXT NULL,
  `CreationDate` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- pending mail attachments
CREATE TABLE `Outbox_Mails_Attachments` (
  `Id` VARCHAR(128) NOT NULL,
  `MailId` VARCHAR(128) NULL,
  `Path` TEXT NULL,
  `FileName` TEXT NULL,
  PRIMARY KEY (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- pending sms (sysOutboxSms, pNet_LoadPendingOutboxSms); Status 0 pending, 1 sent, 2 error
CREATE TABLE `Outbox_Sms` (
  `Id` VARCHAR(128) NOT NULL,
  `UserId` VARCHAR(128) NULL,
  `ObjectName` VARCHAR(128) NULL,
  `ObjectWhere` LONGTEXT NULL,
  `Phone` VARCHAR(128) NULL,
  `Text` LONGTEXT NULL,
  `Status` INT NOT NULL DEFAULT 0,
  `SendDate` DATETIME NULL,
  `ErrorMsg` LONGTEXT NULL,
  `CreationDate` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- telemetry switch (pNet_SetTelemetry)
CREATE TABLE `Telemetry` (
  `Id` INT NOT NULL DEFAULT 0,
  `Value` LONGTEXT NULL,
  PRIMARY KEY (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- application versions; VersionStatus is VersionStates (2 available)
CREATE TABLE `Versions` (
  `VersionNumber` VARCHAR(128) NOT NULL,
  `VersionStatus` INT NOT NULL DEFAULT 0,
  `LastCheck` DATETIME NULL,
  `RecordDate` DATETIME NULL,
  PRIMARY KEY (`VersionNumber`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- pending version differences: RowKey names the row, a JSON object of its key columns and their values
CREATE TABLE `Versions_Differences` (
  `DifferenceId` VARCHAR(128) NOT NULL,
  `Version` VARCHAR(128) NULL,
  `TableName` VARCHAR(128) NULL,
  `FieldName` VARCHAR(128) NULL,
  `RowKey` LONGTEXT NULL,
  `OldValue` LONGTEXT NULL,
  `UserValue` LONGTEXT NULL,
  `NewValue` LONGTEXT NULL,
  `ManualValue` LONGTEXT NULL,
  `Action` INT NOT NULL DEFAULT 0,
  `Revised` TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (`DifferenceId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- mail accounts (pNet_LoadMailAccount)
CREATE TABLE `Mails_Accounts` (
  `MailAccountId` VARCHAR(128) NOT NULL,
  `Account` TEXT NULL,
  `UserName` VARCHAR(128) NULL,
  `VisibleName` TEXT NULL,
  `PopImapHost` TEXT NULL,
  `SMTPHost` TEXT NULL,
  `MailPassword` LONGTEXT NULL,
  `SMTPPort` INT NOT NULL DEFAULT 0,
  `PopImapPort` INT NOT NULL DEFAULT 0,
  `UseSSL` TINYINT(1) NOT NULL DEFAULT 0,
  `UseTLS` TINYINT(1) NOT NULL DEFAULT 0,
  `MailAccountEndpointId` VARCHAR(128) NULL,
  `AuthTypeId` VARCHAR(128) NULL,
  `UseSTARTTLS` TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (`MailAccountId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- OAuth endpoints of mail accounts
CREATE TABLE `Mails_Accounts_Endpoints` (
  `MailAccountEndpointId` VARCHAR(128) NOT NULL,
  `TenantId` TEXT NULL,
  `ClientId` TEXT NULL,
  `ClientSecret` LONGTEXT NULL,
  `AuthEndpoint` TEXT NULL,
  `TokenEndpoint` TEXT NULL,
  `Scopes` LONGTEXT NULL,
  `AccountTypeId` VARCHAR(128) NULL,
  `AccountType` TEXT NULL,
  `TokenType` VARCHAR(128) NULL,
  PRIMARY KEY (`MailAccountEndpointId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- mail folders (pNet_SaveMails_Folders)
CREATE TABLE `Mails_Folders` (
  `FolderId` VARCHAR(128) NOT NULL,
  `Parent` VARCHAR(128) NULL,
  `Descrip` TEXT NULL,
  `IconName` TEXT NULL,
  `IsInbox` TINYINT(1) NOT NULL DEFAULT 0,
  `IsSent` TINYINT(1) NOT NULL DEFAULT 0,
  `IsOutbox` TINYINT(1) NOT NULL DEFAULT 0,
  `CanSelect` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`FolderId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- mail folders of each account
CREATE TABLE `Mails_Folders_Accounts` (
  `MailAccountId` VARCHAR(128) NOT NULL,
  `FolderId` VARCHAR(128) NOT NULL,
  `Sync` DATETIME NULL,
  `SyncError` LONGTEXT NULL,
  PRIMARY KEY (`MailAccountId`, `FolderId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- downloaded mails (pNet_SaveEmail)
CREATE TABLE `Mails` (
  `MessageId` VARCHAR(128) NOT NULL,
  `MailAccountId` VARCHAR(128) NULL,
  `FolderId` VARCHAR(128) NULL,
  `Uid` BIGINT NULL,
  `HeaderMessageId` LONGTEXT NULL,
  `Subject` LONGTEXT NULL,
  `FromAddress` LONGTEXT NULL,
  `FromName` LONGTEXT NULL,
  `MailTo` LONGTEXT NULL,
  `MailCC` LONGTEXT NULL,
  `RcptTo` LONGTEXT NULL,
  `ReturnPath` LONGTEXT NULL,
  `InReplyTo` LONGTEXT NULL,
  `MailDate` DATETIME NULL,
  `Importance` VARCHAR(128) NULL,
  `MimeVersion` VARCHAR(128) NULL,
  `BodyHtml` LONGTEXT NULL,
  `BodyText` LONGTEXT NULL,
  `BodyRtf` LONGTEXT NULL,
  `HasAttachments` TINYINT(1) NOT NULL DEFAULT 0,
  `IsEncrypted` TINYINT(1) NOT NULL DEFAULT 0,
  `IsSigned` TINYINT(1) NOT NULL DEFAULT 0,
  `IsForward` TINYINT(1) NOT NULL DEFAULT 0,
  `IsReply` TINYINT(1) NOT NULL DEFAULT 0,
  `IsPartial` TINYINT(1) NOT NULL DEFAULT 0,
  `PartialId` VARCHAR(128) NULL,
  `IsLinked` TINYINT(1) NOT NULL DEFAULT 0,
  `Seen` TINYINT(1) NOT NULL DEFAULT 0,
  `Deleted` TINYINT(1) NOT NULL DEFAULT 0,
  `Sincronizado` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`MessageId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- mail attachments
CREATE TABLE `Mails_Attachments` (
  `MessageId` VARCHAR(128) NOT NULL,
  `AttachmentId` VARCHAR(128) NOT NULL,
  `FileName` TEXT NULL,
  `FilePath` TEXT NULL,
  `ContentType` VARCHAR(128) NULL,
  `Size` BIGINT NULL,
  `IsEmbebed` TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (`MessageId`, `AttachmentId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- mails linked to objects (pNet_LinkEmail)
CREATE TABLE `Mails_Objects` (
  `MessageId` VARCHAR(128) NOT NULL,
  `ObjectName` VARCHAR(128) NOT NULL,
  `ObjectId` VARCHAR(128) NOT NULL,
  `FolderId` VARCHAR(128) NULL,
  PRIMARY KEY (`MessageId`, `ObjectName`, `ObjectId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- mail settings per object: its address field, key and the attachments' folder (Mail.GetConfigObj)
CREATE TABLE `Mails_Objects_Config` (
  `ObjectName` VARCHAR(128) NOT NULL,
  `EmailField` TEXT NULL,
  `DomainFilter` TINYINT(1) NOT NULL DEFAULT 0,
  `KeyProperty` VARCHAR(128) NULL,
  `Path` TEXT NULL,
  PRIMARY KEY (`ObjectName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- documents (Document, pNet_SaveDocument)
CREATE TABLE `Documents` (
  `DocGuid` VARCHAR(36) NOT NULL,
  `ObjectName` VARCHAR(128) NULL,
  `ObjectId` VARCHAR(128) NULL,
  `Name` TEXT NULL,
  `Description` TEXT NULL,
  `DocumentName` TEXT NULL,
  `DocumentExtension` VARCHAR(128) NULL,
  `DocumentType` VARCHAR(128) NULL,
  `Path` TEXT NULL,
  `DownloadLink` LONGTEXT NULL,
  `InProgress` TINYINT(1) NOT NULL DEFAULT 0,
  `CloudId` VARCHAR(128) NULL,
  `CategoryId` VARCHAR(128) NULL,
  `CreationDate` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (`DocGuid`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- images (pNet_SaveImage)
CREATE TABLE `Objects_Images` (
  `ImageId` VARCHAR(36) NOT NULL,
  `ObjectName` VARCHAR(128) NULL,
  `ObjectId` VARCHAR(128) NULL,
  `Name` TEXT NULL,
  `Descrip` LONGTEXT NULL,
  `Path` TEXT NULL,
  `ImageClassId` VARCHAR(128) NULL,
  `CreationDate` DATETIME NULL,
  `MainImage` TINYINT(1) NOT NULL DEFAULT 0,
  `OrderNumber` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`ImageId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- image classes
CREATE TABLE `Objects_Images_Classification` (
  `ImageClassId` VARCHAR(128) NOT NULL,
  `Descrip` TEXT NULL,
  PRIMARY KEY (`ImageClassId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- recognition images (pNet_SaveImageRecognition)
CREATE TABLE `Objects_Images_Recognition` (
  `ImageId` VARCHAR(36) NOT NULL,
  `ObjectName` VARCHAR(128) NULL,
  `ObjectId` VARCHAR(128) NULL,
  `Name` TEXT NULL,
  `Path` TEXT NULL,
  `OrderNumber` INT NOT NULL DEFAULT 0,
  `MainImage` TINYINT(1) NOT NULL DEFAULT 0,
  `CreationDate` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `FaceEncodings` LONGTEXT NULL,
  `LastError` LONGTEXT NULL,
  PRIMARY KEY (`ImageId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- external applications (pNet_GetExternalToken)
CREATE TABLE `Apps` (
  `AppName` VARCHAR(128) NOT NULL,
  `ExternalUrl` TEXT NULL,
  PRIMARY KEY (`AppName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- card payments: the log of payment requests and the settings per object (PaymentsProcess)
CREATE TABLE `Redsys_Logs` (
  `TransactionId` VARCHAR(100) NOT NULL,
  `MerchantOrder` INT NOT NULL,
  `StatusId` VARCHAR(128) NULL,
  `CreatedDate` DATETIME NULL,
  `ObjectToken` LONGTEXT NULL,
  `UserName` VARCHAR(256) NULL,
  PRIMARY KEY (`TransactionId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

CREATE TABLE `RedSys_Settings` (
  `ObjectName` VARCHAR(128) NOT NULL,
  `ProcessName` VARCHAR(128) NULL,
  `AmountField` VARCHAR(128) NULL,
  `SuccessMessage` TEXT NULL,
  `ErrorMessage` TEXT NULL,
  `OnlySuccess` TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (`ObjectName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- mailchimp campaigns
CREATE TABLE `MailChimp_Campaigns` (
  `Id` VARCHAR(128) NOT NULL,
  `WebId` VARCHAR(128) NULL,
  `Type` VARCHAR(128) NULL,
  `CreateTime` DATETIME NULL,
  `SendTime` DATETIME NULL,
  `Status` VARCHAR(128) NULL,
  `EmailsSent` INT NOT NULL DEFAULT 0,
  `ContentType` VARCHAR(128) NULL,
  `ListId` VARCHAR(128) NULL,
  `Segmented` TINYINT(1) NOT NULL DEFAULT 0,
  `FolderId` VARCHAR(128) NULL,
  `TemplateId` VARCHAR(128) NULL,
  `Title` TEXT NULL,
  `SubjectLine` TEXT NULL,
  `PreviewText` TEXT NULL,
  `FromName` TEXT NULL,
  `ReplyTo` TEXT NULL,
  `Synchronized` TINYINT(1) NOT NULL DEFAULT 0,
  `Data` LONGTEXT NULL,
  PRIMARY KEY (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- data view parameters (sysObjectViewParam)
CREATE TABLE `Objects_Views_Params` (
  `ObjectName` VARCHAR(128) NOT NULL,
  `ViewName` VARCHAR(128) NOT NULL,
  `ParamName` VARCHAR(128) NOT NULL,
  `Descrip` TEXT NULL,
  `ParamTypeId` VARCHAR(128) NULL,
  `ParamLength` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`ObjectName`, `ViewName`, `ParamName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- image settings per object (sysObjectImageSetting)
CREATE TABLE `Objects_Images_Settings` (
  `ObjectName` VARCHAR(128) NOT NULL,
  `TypeId` VARCHAR(128) NULL,
  `ExtensionId` VARCHAR(128) NULL,
  `RootPath` TEXT NULL,
  `ERPObjectName` VARCHAR(128) NULL,
  `KeyProperty` VARCHAR(128) NULL,
  `Path` TEXT NULL,
  `MaximumSize` INT NOT NULL DEFAULT 0,
  `DefaultCategoryId` VARCHAR(128) NULL,
  `DownloadBDName` TINYINT(1) NOT NULL DEFAULT 0,
  `CreateObjectIDFolder` TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (`ObjectName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- image recognition settings per object (sysObjectImageRecognitionSetting)
CREATE TABLE `Objects_Images_Recognition_Settings` (
  `ObjectName` VARCHAR(128) NOT NULL,
  `ExtensionId` VARCHAR(128) NULL,
  `RootPath` TEXT NULL,
  `KeyProperty` VARCHAR(128) NULL,
  `Path` TEXT NULL,
  `MaximumSize` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`ObjectName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- documents linked to objects (Document_Object)
CREATE TABLE `Documents_Objects` (
  `DocGuid` VARCHAR(36) NOT NULL,
  `ObjectName` VARCHAR(128) NOT NULL,
  `ObjectId` VARCHAR(128) NOT NULL,
  PRIMARY KEY (`DocGuid`, `ObjectName`, `ObjectId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- document settings per object (Documents_Object_Config)
CREATE TABLE `Documents_Objects_Config` (
  `ObjectName` VARCHAR(128) NOT NULL,
  `ExtensionId` VARCHAR(128) NULL,
  `RootPath` TEXT NULL,
  `ERPObjectName` VARCHAR(128) NULL,
  `ObjectPK` VARCHAR(128) NULL,
  `Path` TEXT NULL,
  `TypeId` VARCHAR(128) NULL,
  `MaximumSize` INT NOT NULL DEFAULT 0,
  `DownloadBDName` TINYINT(1) NOT NULL DEFAULT 0,
  `CreateObjectIDFolder` TINYINT(1) NOT NULL DEFAULT 0,
  `DefaultCategoryId` VARCHAR(128) NULL,
  `CategoryFilter` LONGTEXT NULL,
  `DropboxFolderCreate` TINYINT(1) NOT NULL DEFAULT 0,
  `DropboxFolderLink` TINYINT(1) NOT NULL DEFAULT 0,
  `DropboxFileCreate` TINYINT(1) NOT NULL DEFAULT 0,
  `DropboxFileLink` TINYINT(1) NOT NULL DEFAULT 0,
  `DriveFolderCreate` TINYINT(1) NOT NULL DEFAULT 0,
  `DriveFolderLink` TINYINT(1) NOT NULL DEFAULT 0,
  `DriveFileCreate` TINYINT(1) NOT NULL DEFAULT 0,
  `DriveFileLink` TINYINT(1) NOT NULL DEFAULT 0,
  `DiskFolderCreate` TINYINT(1) NOT NULL DEFAULT 0,
  `DiskFolderLink` TINYINT(1) NOT NULL DEFAULT 0,
  `DiskFileCreate` TINYINT(1) NOT NULL DEFAULT 0,
  `DiskFileLink` TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (`ObjectName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- document categories
CREATE TABLE `Documents_Category` (
  `CategoryId` VARCHAR(128) NOT NULL,
  `Category` TEXT NULL,
  PRIMARY KEY (`CategoryId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- accepted file extensions of image and document settings
CREATE TABLE `Extensions` (
  `ExtensionId` VARCHAR(128) NOT NULL,
  `Extensions` LONGTEXT NULL,
  PRIMARY KEY (`ExtensionId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- objects of offline applications
CREATE TABLE `Offline_Objects` (
  `AppName` VARCHAR(128) NOT NULL,
  `ObjectName` VARCHAR(128) NOT NULL,
  PRIMARY KEY (`AppName`, `ObjectName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- objects shown by a scheduler
CREATE TABLE `Scheduler_Objects` (
  `SchedulerName` VARCHAR(128) NOT NULL,
  `ObjectName` VARCHAR(128) NOT NULL,
  `ViewName` VARCHAR(128) NULL,
  `StartDateField` TEXT NULL,
  `EndDateField` TEXT NULL,
  `StartTimeField` TEXT NULL,
  `EndTimeField` TEXT NULL,
  `DurationField` TEXT NULL,
  `ColorField` TEXT NULL,
  `DescripTemplate` LONGTEXT NULL,
  `UserIdField` TEXT NULL,
  `TextColorField` TEXT NULL,
  `AllDayField` TEXT NULL,
  `StyleField` TEXT NULL,
  PRIMARY KEY (`SchedulerName`, `ObjectName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- offline applications (sysOfflineApp)
CREATE TABLE `Offline_Apps` (
  `AppName` VARCHAR(128) NOT NULL,
  `Descrip` TEXT NULL,
  `Active` TINYINT(1) NOT NULL DEFAULT 1,
  `SyncDataProcessName` VARCHAR(128) NULL,
  `Logo` TEXT NULL,
  PRIMARY KEY (`AppName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- settings imports (sysImportSetting)
CREATE TABLE `Import_Settings` (
  `ImportId` VARCHAR(128) NOT NULL,
  `Descrip` TEXT NULL,
  `TypeId` VARCHAR(128) NULL,
  `ProcessName` VARCHAR(128) NULL,
  `TemplateFile` TEXT NULL,
  `SuccessDeleteFile` TINYINT(1) NOT NULL DEFAULT 0,
  `ErrorDeleteFile` TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (`ImportId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- kanban card order (sysKanbanOrder)
CREATE TABLE `Kanban_Orders` (
  `KanbanSettingsName` VARCHAR(128) NOT NULL,
  `BoardId` VARCHAR(128) NOT NULL,
  `JsonData` LONGTEXT NULL,
  PRIMARY KEY (`KanbanSettingsName`, `BoardId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- chart settings (sysChartSettings)
CREATE TABLE `Chart_Settings` (
  `ChartSettingName` VARCHAR(128) NOT NULL,
  `Descrip` TEXT NULL,
  `Settings` LONGTEXT NULL,
  PRIMARY KEY (`ChartSettingName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- schedulers (sysScheduler)
CREATE TABLE `Schedulers` (
  `SchedulerName` VARCHAR(128) NOT NULL,
  `ObjectName` VARCHAR(128) NULL,
  `ViewName` VARCHAR(128) NULL,
  `SQLValueField` TEXT NULL,
  `SQLDisplayField` TEXT NULL,
  `SQLFilterField` TEXT NULL,
  `DirectTemplate` LONGTEXT NULL,
  `EventPageTypeId` VARCHAR(128) NULL,
  `EventTargetId` VARCHAR(128) NULL,
  `OnClickEvent` TEXT NULL,
  `OnClickJS` LONGTEXT NULL,
  `OnClickDayJS` LONGTEXT NULL,
  `MinTime` TEXT NULL,
  `MaxTime` TEXT NULL,
  `SlotDuration` TEXT NULL,
  `AllDaySlot` TINYINT(1) NOT NULL DEFAULT 0,
  `EventLimit` TINYINT(1) NOT NULL DEFAULT 0,
  `DisableDrag` TINYINT(1) NOT NULL DEFAULT 0,
  `DisableResize` TINYINT(1) NOT NULL DEFAULT 0,
  `ActiveMode` VARCHAR(128) NULL,
  `MonthView` TINYINT(1) NOT NULL DEFAULT 0,
  `AgendaWeekView` TINYINT(1) NOT NULL DEFAULT 0,
  `AgendaDayView` TINYINT(1) NOT NULL DEFAULT 0,
  `ListWeekView` TINYINT(1) NOT NULL DEFAULT 0,
  `HolidaysObjectName` VARCHAR(128) NULL,
  `HolidaysViewName` VARCHAR(128) NULL,
  `DateHolidayField` TEXT NULL,
  `TokenDefault` TEXT NULL,
  PRIMARY KEY (`SchedulerName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- planners (sysPlanner)
CREATE TABLE `Planners` (
  `PlannerId` VARCHAR(128) NOT NULL,
  `PlannerName` TEXT NULL,
  `TitleField` TEXT NULL,
  `MonthViewMode` TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (`PlannerId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- planner modes (sysPlannerMode)
CREATE TABLE `PlannerModesObjects` (
  `PlannerModeId` VARCHAR(128) NOT NULL,
  `PlannerId` VARCHAR(128) NULL,
  `Active` TINYINT(1) NOT NULL DEFAULT 1,
  `Order` INT NOT NULL DEFAULT 0,
  `ModeDescription` TEXT NULL,
  `ModeTitleTemplate` LONGTEXT NULL,
  `FirstColObjectName` VARCHAR(128) NULL,
  `FirstColViewName` VARCHAR(128) NULL,
  `FirstColObjectId` VARCHAR(128) NULL,
  `FirstColTemplate` LONGTEXT NULL,
  `DayMenuTemplate` LONGTEXT NULL,
  `CellMenuTemplate` LONGTEXT NULL,
  `Details` TINYINT(1) NOT NULL DEFAULT 0,
  `DetailsObjectName` VARCHAR(128) NULL,
  `DetailsView` VARCHAR(128) NULL,
  `DetailsTemplate` LONGTEXT NULL,
  PRIMARY KEY (`PlannerModeId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- planner mode cards (sysPlannerModeCard)
CREATE TABLE `PlannerModeCards` (
  `ModeCardId` VARCHAR(128) NOT NULL,
  `PlannerModeId` VARCHAR(128) NULL,
  `Active` TINYINT(1) NOT NULL DEFAULT 1,
  `Order` INT NOT NULL DEFAULT 0,
  `CardObjectName` VARCHAR(128) NULL,
  `CardViewName` VARCHAR(128) NULL,
  `CardRowId` VARCHAR(128) NULL,
  `CardDateField` VARCHAR(128) NULL,
  `CardTemplate` LONGTEXT NULL,
  `CardClassNameField` VARCHAR(128) NULL,
  `CardStyleField` VARCHAR(128) NULL,
  `MaxItems` INT NOT NULL DEFAULT 0,
  `DraggableObjects` TINYINT(1) NOT NULL DEFAULT 0,
  `DraggablesRefresh` TINYINT(1) NOT NULL DEFAULT 0,
  `DraggableObjectName` VARCHAR(128) NULL,
  `DraggableViewName` VARCHAR(128) NULL,
  `DraggableObjectId` VARCHAR(128) NULL,
  `DraggableObjectWhere` LONGTEXT NULL,
  `DraggableTemplate` LONGTEXT NULL,
  `DraggableTitle` TEXT NULL,
  `MaxDraggableItems` INT NOT NULL DEFAULT 0,
  `OnAddFunction` TEXT NULL,
  `OnMoveFunction` TEXT NULL,
  `OnDeleteFunction` TEXT NULL,
  `Editable` TINYINT(1) NOT NULL DEFAULT 0,
  `EditableTarget` VARCHAR(128) NULL,
  PRIMARY KEY (`ModeCardId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- chatter messages (sysChatter)
CREATE TABLE `Chatter` (
  `MessageId` VARCHAR(128) NOT NULL,
  `UserOwner` VARCHAR(128) NULL,
  `LoginOwner` VARCHAR(128) NULL,
  `Content` LONGTEXT NULL,
  `ContentMarked` LONGTEXT NULL,
  `DestinationObjectName` VARCHAR(128) NULL,
  `DestinationObjectId` VARCHAR(128) NULL,
  `DestinationParentMessage` VARCHAR(128) NULL,
  `CreationDate` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (`MessageId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- chatter settings per object (sysChatter_Config)
CREATE TABLE `Chatter_Config` (
  `ObjectName` VARCHAR(128) NOT NULL,
  `ObjectPK` VARCHAR(128) NULL,
  `Title` TEXT NULL,
  `EmailNotification` TINYINT(1) NOT NULL DEFAULT 0,
  `ObriviaNotification` TINYINT(1) NOT NULL DEFAULT 0,
  `ObjectNameMentions` VARCHAR(128) NULL,
  `ViewNameMentions` VARCHAR(128) NULL,
  `CustomOptionsMentions` LONGTEXT NULL,
  PRIMARY KEY (`ObjectName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- web API objects (WebAPI_Object)
CREATE TABLE `WebAPI_Objects` (
  `ObjectName` VARCHAR(128) NOT NULL,
  `CanView` TINYINT(1) NOT NULL DEFAULT 0,
  `CanViewCollection` TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (`ObjectName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- web API processes (WebAPI_Process)
CREATE TABLE `WebAPI_Processes` (
  `ProcessName` VARCHAR(128) NOT NULL,
  `CanView` TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (`ProcessName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- web API views (WebAPI_View)
CREATE TABLE `WebAPI_Views` (
  `ObjectName` VARCHAR(128) NOT NULL,
  `ViewName` VARCHAR(128) NOT NULL,
  `CanView` TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (`ObjectName`, `ViewName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- web API calls (sysWebAPILog)
CREATE TABLE `WebAPI_Log` (
  `Id` INT NOT NULL AUTO_INCREMENT,
  `LogDate` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `UserName` VARCHAR(128) NULL,
  `RolUser` VARCHAR(128) NULL,
  `IpAddress` VARCHAR(128) NULL,
  `Browser` TEXT NULL,
  `PetitionType` VARCHAR(128) NULL,
  `FunctionName` VARCHAR(128) NULL,
  `ObjectName` VARCHAR(128) NULL,
  `ObjectId` VARCHAR(128) NULL,
  `ObjectWhere` LONGTEXT NULL,
  `ViewName` VARCHAR(128) NULL,
  `ProcessName` VARCHAR(128) NULL,
  `Filter` LONGTEXT NULL,
  `OrderBy` LONGTEXT NULL,
  `Page` INT NOT NULL DEFAULT 0,
  `PageSize` INT NOT NULL DEFAULT 0,
  `Body` LONGTEXT NULL,
  `StatusCode` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- mailchimp campaign reports (sysMailChimp_CampaignInfo)
CREATE TABLE `MailChimp_Campaigns_Info` (
  `Id` VARCHAR(128) NOT NULL,
  `EmailsSent` INT NOT NULL DEFAULT 0,
  `AbuseReports` INT NOT NULL DEFAULT 0,
  `Unsubscribed` INT NOT NULL DEFAULT 0,
  `OpensTotal` INT NOT NULL DEFAULT 0,
  `UniqueOpens` INT NOT NULL DEFAULT 0,
  `OpenRate` DECIMAL(18,4) NULL,
  `LastOpen` DATETIME NULL,
  `ClicksTotal` INT NOT NULL DEFAULT 0,
  `UniqueClicks` INT NOT NULL DEFAULT 0,
  `ClickRate` DECIMAL(18,4) NULL,
  `LastClick` DATETIME NULL,
  `RecipientLikes` INT NOT NULL DEFAULT 0,
  `UniqueLikes` INT NOT NULL DEFAULT 0,
  `FacebookLikes` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- mailchimp lists (sysMailChimp_List)
CREATE TABLE `MailChimp_Lists` (
  `Id` VARCHAR(128) NOT NULL,
  `WebId` VARCHAR(128) NULL,
  `Name` TEXT NULL,
  `Company` TEXT NULL,
  `Address1` TEXT NULL,
  `Address2` TEXT NULL,
  `City` TEXT NULL,
  `State` TEXT NULL,
  `Zip` TEXT NULL,
  `Country` TEXT NULL,
  `Phone` TEXT NULL,
  `PermissionReminder` TEXT NULL,
  `DefaultCampaignFromName` TEXT NULL,
  `DefaultCampaignFromEmail` TEXT NULL,
  `DefaultCampaignSubject` TEXT NULL,
  `DefaultCampaignLanguage` TEXT NULL,
  `EmailTypeOption` TINYINT(1) NOT NULL DEFAULT 0,
  `Visibility` VARCHAR(128) NULL,
  `DateCreated` DATETIME NULL,
  `MemberCount` INT NOT NULL DEFAULT 0,
  `CampaignCount` INT NOT NULL DEFAULT 0,
  `Synchronized` TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- test table of the systmpTest object (013 DataManagerTest); FechaInsertUpdate is set by every insert and update
CREATE TABLE `_Test` (
  `testId` INT NOT NULL DEFAULT 0,
  `Descrip` TEXT NULL,
  `DecimalField` DECIMAL(18,4) NULL,
  `IntegerField` INT NULL,
  `ImageField` LONGTEXT NULL,
  `FileField` LONGTEXT NULL,
  `BitField` TINYINT(1) NOT NULL DEFAULT 0,
  `DateField` DATETIME NULL,
  `SmallDatetimeField` DATETIME NULL,
  `FechaInsertUpdate` DATETIME(6) NOT NULL DEFAULT CURRENT_TIMESTAMP(6) ON UPDATE CURRENT_TIMESTAMP(6),
  PRIMARY KEY (`testId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- additional table of the systmpTest object (013 DataManagerTest)
CREATE TABLE `_Test_Conf` (
  `testId` INT NOT NULL DEFAULT 0,
  `Config` TEXT NULL,
  PRIMARY KEY (`testId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- shared custom property definitions (GetCustomProperty)
CREATE TABLE `Objects_Custom_Properties` (
  `CustomPropName` VARCHAR(128) NOT NULL,
  `TypeId` VARCHAR(128) NULL,
  `WebComponent` TEXT NULL,
  `OfflineWebComponent` TEXT NULL,
  `SQLSentence` LONGTEXT NULL,
  `SQLEditSentence` LONGTEXT NULL,
  `SQLFilter` LONGTEXT NULL,
  `SQLValueField` TEXT NULL,
  `SQLDisplayField` TEXT NULL,
  `WhereSentence` LONGTEXT NULL,
  `Label` TEXT NULL,
  `Height` INT NOT NULL DEFAULT 0,
  `Width` INT NOT NULL DEFAULT 0,
  `Defaultvalue` LONGTEXT NULL,
  `PersistDefaultValue` TINYINT(1) NOT NULL DEFAULT 0,
  `IgnoreDBDefaultvalue` TINYINT(1) NOT NULL DEFAULT 0,
  `DetachedFromDB` TINYINT(1) NOT NULL DEFAULT 0,
  `SearchFunction` TEXT NULL,
  `SearchCollection` TEXT NULL,
  `SearchWhere` LONGTEXT NULL,
  `SearchReturnFields` TEXT NULL,
  `SecurityObject` TEXT NULL,
  `AllowNew` TEXT NULL,
  `AllowNewFunction` TEXT NULL,
  `AllowNewReturnFields` TEXT NULL,
  `AllowNewDefaults` LONGTEXT NULL,
  `TargetIdAllowNew` TEXT NULL,
  `TargetIdLink` TEXT NULL,
  `ChatGPTSettingId` TEXT NULL,
  `Style` LONGTEXT NULL,
  `CSSClass` TEXT NULL,
  `LabelStyle` LONGTEXT NULL,
  `LabelCSSClass` TEXT NULL,
  `RootPath` TEXT NULL,
  `FormatString` TEXT NULL,
  `DirectTemplate` LONGTEXT NULL,
  `Tag` TEXT NULL,
  `HelpId` TEXT NULL,
  `IsRequired` TINYINT(1) NOT NULL DEFAULT 0,
  `IsRequiredMessage` TEXT NULL,
  `minvalue` TEXT NULL,
  `minvalueMessage` TEXT NULL,
  `maxvalue` TEXT NULL,
  `maxvalueMessage` TEXT NULL,
  `RegExp` TEXT NULL,
  `RegExpText` TEXT NULL,
  `OnChangeJsFunction` TEXT NULL,
  `OnChangeProcessName` TEXT NULL,
  `PlaceHolder` TEXT NULL,
  `Separator` TEXT NULL,
  PRIMARY KEY (`CustomPropName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- offline synchronisations (pOffline_CreateSync)
CREATE TABLE `Offline_Syncs` (
  `SyncId` VARCHAR(128) NOT NULL,
  `AppName` VARCHAR(128) NULL,
  `UserName` VARCHAR(128) NULL,
  `SyncType` VARCHAR(128) NULL,
  `DeviceToken` LONGTEXT NULL,
  `CreationDate` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (`SyncId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- tables sent by an offline synchronisation (pOffline_SendTable)
CREATE TABLE `Offline_Syncs_Tables` (
  `SyncId` VARCHAR(128) NOT NULL,
  `TableName` VARCHAR(128) NOT NULL,
  `PageNumber` INT NOT NULL DEFAULT 0,
  `JsonValue` LONGTEXT NULL,
  `SyncType` VARCHAR(128) NULL,
  PRIMARY KEY (`SyncId`, `TableName`, `PageNumber`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- locations sent by offline devices (pOffline_SendLocationData)
CREATE TABLE `Offline_Locations` (
  `Id` INT NOT NULL AUTO_INCREMENT,
  `UserId` VARCHAR(128) NULL,
  `Date` DATETIME NULL,
  `Latitude` TEXT NULL,
  `Longitude` TEXT NULL,
  `Speed` TEXT NULL,
  `Altitude` TEXT NULL,
  `Accuracy` INT NULL,
  `ActivityType` TEXT NULL,
  `Battery` TEXT NULL,
  PRIMARY KEY (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- AI assistants (007 BrisaVioProvider.LoadAssistantSettings, CG_ASSISTANT_SP_QRY_SETTINT): the service, model, prompt and abilities of each
CREATE TABLE `CG_ASSISTANT` (
  `CG_ASSISTANT_ID` VARCHAR(128) NOT NULL,
  `CG_ASSISTANT_NAME` VARCHAR(256) NULL,
  `DESCRIP` TEXT NULL,
  `CG_ASSISTANT_ROL` TEXT NULL,
  `CG_PROFILE_PHOTO` LONGTEXT NULL,
  `CGP_API_URL` VARCHAR(512) NULL,
  `CGP_TOKEN` TEXT NULL,
  `CAS_MODEL` VARCHAR(128) NULL,
  `CAS_REASONING` VARCHAR(64) NULL,
  `CAS_VERBOSITY` VARCHAR(64) NULL,
  `CAS_TEMPERATURE` FLOAT NULL,
  `CG_INTROMSG` TEXT NULL,
  `CAS_TOOLS` TEXT NULL,
  `CAS_PROMPT` LONGTEXT NULL,
  `CG_CALL_PROCESS` TINYINT(1) NOT NULL DEFAULT 0,
  `CG_HAS_DB_ACCESS` TINYINT(1) NOT NULL DEFAULT 0,
  `CAS_CAN_RAG` TINYINT(1) NOT NULL DEFAULT 0,
  `CAS_CAN_WEB` TINYINT(1) NOT NULL DEFAULT 0,
  `ENG_TOKEN_LIMIT` INT NULL,
  `ENG_STRUCTURE` LONGTEXT NULL,
  `ENG_NAME` VARCHAR(128) NULL,
  `USC_CONNECTION` VARCHAR(128) NULL,
  `CG_CONTEXT_LEVEL` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`CG_ASSISTANT_ID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- the users who may use an assistant (CG_ASSISTANT_SP_VLD_ACCESS)
CREATE TABLE `CG_ASSISTANT_USERS` (
  `CG_ASSISTANT_ID` VARCHAR(128) NOT NULL,
  `USR_CODE` VARCHAR(128) NOT NULL,
  PRIMARY KEY (`CG_ASSISTANT_ID`, `USR_CODE`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- an assistant's knowledge bases (RAG result of CG_ASSISTANT_SP_QRY_SETTINT)
CREATE TABLE `CG_ASSISTANT_RAG` (
  `CG_ASSISTANT_ID` VARCHAR(128) NOT NULL,
  `OBJ_RAGCONFIG_ID` VARCHAR(128) NOT NULL,
  `CGD_RAG_CONFIG_ID` VARCHAR(128) NULL,
  `CGD_DESCRIP` TEXT NULL,
  `CGD_MODEL` VARCHAR(128) NULL,
  `CGD_DIMEMSIONS` INT NOT NULL DEFAULT 1536,
  `CGD_MIN_WORDSPERSEGMENT` INT NOT NULL DEFAULT 40,
  `CGD_VECTOR_THRESHOLD` FLOAT NOT NULL DEFAULT 0,
  `RCF_FULLDOCUMENT` TINYINT(1) NOT NULL DEFAULT 0,
  `OBJ_NAME` VARCHAR(128) NULL,
  `CGD_PROPERTIES_TO_SEARCH` TEXT NULL,
  PRIMARY KEY (`CG_ASSISTANT_ID`, `OBJ_RAGCONFIG_ID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- the tables of a user connection that an assistant with database access describes in its prompt (USERINFO result of CG_ASSISTANT_SP_QRY_SETTINT)
CREATE TABLE `CG_ASSISTANT_TABLES` (
  `CG_ASSISTANT_ID` VARCHAR(128) NOT NULL,
  `USC_CONNECTION` VARCHAR(128) NOT NULL,
  `TABLE_CATALOG` VARCHAR(128) NOT NULL,
  PRIMARY KEY (`CG_ASSISTANT_ID`, `USC_CONNECTION`, `TABLE_CATALOG`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- an assistant's prompt buttons (BUTTONS result of CG_ASSISTANT_SP_QRY_SETTINT)
CREATE TABLE `CG_ASSISTANT_BUTTONS` (
  `CG_BUTTON_ID` VARCHAR(128) NOT NULL,
  `CG_ASSISTANT_ID` VARCHAR(128) NOT NULL,
  `CG_BUTTON_PROMPT` TEXT NULL,
  `CG_BUTTON_ICON` VARCHAR(128) NULL,
  `CG_BUTTON_TITLE` VARCHAR(256) NULL,
  PRIMARY KEY (`CG_BUTTON_ID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- the assistants' base tools (007 BrisaVioProvider.ComposeBaseTools, CG_TOOL_SP_QRY_TOOLS)
CREATE TABLE `CG_TOOL` (
  `CG_TOOL_ID` VARCHAR(128) NOT NULL,
  `CG_TYPE_OF_TOOL` VARCHAR(128) NULL,
  `DESCRIP` TEXT NULL,
  `CG_REQ` TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (`CG_TOOL_ID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- the parameters of a type of tool (DETAIL result of CG_TOOL_SP_QRY_TOOLS)
CREATE TABLE `CG_TOOL_DETAIL` (
  `CG_TYPE_OF_TOOL` VARCHAR(128) NOT NULL,
  `CG_NAME` VARCHAR(128) NOT NULL,
  `CG_TYPE` VARCHAR(64) NULL,
  `DESCRIP` TEXT NULL,
  `CG_REQ` TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (`CG_TYPE_OF_TOOL`, `CG_NAME`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- the processes an assistant that calls processes offers as tools (007 ComposeProcessesTools, CG_ASSISTANT_SP_QRY_PROCESS)
CREATE TABLE `CG_ASSISTANT_PROCESS` (
  `CG_ASSISTANT_ID` VARCHAR(128) NOT NULL,
  `ENT_ENTITY` VARCHAR(128) NOT NULL,
  `CAS_CUSTOM_PROMPT` TEXT NULL,
  PRIMARY KEY (`CG_ASSISTANT_ID`, `ENT_ENTITY`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- the parameters of a process tool (CG_ASSISTANT_SP_QRY_PROCESSFIELDS); CGP_USER_TYPE: string, number, currency or boolean
CREATE TABLE `CG_ASSISTANT_PROCESSFIELDS` (
  `ENT_ENTITY` VARCHAR(128) NOT NULL,
  `CGP_PARAMETER_NAME` VARCHAR(128) NOT NULL,
  `CGP_DESCRIPTION` TEXT NULL,
  `CGP_USER_TYPE` VARCHAR(64) NULL,
  `CGP_REQUIRED` TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (`ENT_ENTITY`, `CGP_PARAMETER_NAME`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- the actions (other assistants among them) an assistant may call (007 LoadAssistantSettings, LoadPrompt,
-- CheckCallableAssistant: CG_ASSISTANT_FUNCTIONS__SP_QRY_EXPTOXLS)
CREATE TABLE `CG_ASSISTANT_FUNCTIONS` (
  `CG_ASSISTANT_ID` VARCHAR(128) NOT NULL,
  `CGF_FUNCTION_NAME` VARCHAR(128) NOT NULL,
  `CGF_USE_VARIABLE_NAME` INT NOT NULL DEFAULT 0,
  `CAS_CUSTOM_PROMPT` TEXT NULL,
  PRIMARY KEY (`CG_ASSISTANT_ID`, `CGF_FUNCTION_NAME`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- the objects an assistant may write through its tools (007 ComposeObjectsTools, CG_ASSISTANT_SP_QRY_OBJTOOLS)
CREATE TABLE `CG_ASSISTANT_OBJECTS` (
  `CG_ASSISTANT_ID` VARCHAR(128) NOT NULL,
  `OBJ_100_ID` VARCHAR(128) NOT NULL,
  `CG_ENABLE_TOOLS` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`CG_ASSISTANT_ID`, `OBJ_100_ID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- assistant settings
CREATE TABLE `ChatGPT_Settings` (
  `SettingId` VARCHAR(128) NOT NULL,
  `ConnectionStringId` VARCHAR(128) NULL,
  `Descrip` TEXT NULL,
  PRIMARY KEY (`SettingId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;

-- assistant data model columns
CREATE TABLE `ChatGPT_Settings_DataModel` (
  `SettingId` VARCHAR(128) NOT NULL,
  `TableName` VARCHAR(128) NOT NULL,
  `FieldName` VARCHAR(128) NOT NULL,
  PRIMARY KEY (`SettingId`, `TableName`, `FieldName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 ROW_FORMAT=DYNAMIC;
