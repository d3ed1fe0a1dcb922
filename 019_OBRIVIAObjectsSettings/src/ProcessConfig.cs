/*
 * Loads one process definition from the configuration database into a ProcessConfig. The stored
 * procedure pNet_LoadProcessDefinition is called with the process name, and its result is read as
 * three tables named Processes, Params and Dependencies. The first Processes row fills the scalar
 * settings, each Params row becomes a ProcessParam in Params, and each Dependencies row links two
 * of those parameters in both directions. Columns that a result set may lack are checked before
 * they are read, while the rest are required. Any error is rethrown as a LocalizedException, and
 * the dataset and data connection are released whether loading succeeds or fails.
 */
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.Localization;
using OBRIVIA.Utilities.General;
using System;


namespace OBRIVIA.Objects.Settings
{

    [Serializable()]
    public class ProcessConfig
    {

        public string ProcessName;
        public string ProcessDescrip;
        public eProcessType TypeId;
        public string ConfirmText;
        public string LoadingMessage;
        public string JSforParams;


        //Datos para JSScript        
        public string File;
        //Datos para WorkFlow

        public string ClassName;
        public string MethodName;
        public string StoredName;
        public string Code;
        /// <summary>
        /// Filled with Convert.ToInt32, so a null TimeOut column makes the whole load fail.
        /// </summary>
        public int TimeOut;
        public string ConnStringId;
        public string ExternalUrl;

        public string Defaults;

        //Datos para Pages
        public string PageTypeId;
        public string PageObjectName;
        public string PageObjectWhere;
        public string PageName;
        public string HelpId;

        //datos para Reports
        public string ReportName;
        public string ReportWhere;
        //Destino
        public string TargetId;

        //Parámetros de ejecución.



        public ProcessParamCollection Params = new ProcessParamCollection();


        public string ProcessFlowText;


        /// <summary>
        /// Auditable is read without a column check as an integer and must not be null;
        /// AuditableErrors is read only when its column exists and otherwise stays 0.
        /// </summary>
        public int Auditable;

        public int AuditableErrors;


        public bool Refresh;
        public bool AdminOnly;


        /// <summary>
        /// Set during loading only when at least one parameter has Hide false; a process whose
        /// parameters are all hidden keeps false.
        /// </summary>
        public bool HasParams = false;

        public bool ConfirmOkText = false;

        public bool CloseDialogOnOk = false;

        /// <summary>
        /// Not read from the database but derived from TypeId being eProcessType.Workflow once
        /// TypeId is loaded.
        /// </summary>
        public bool IsWorkflow = false;

        public bool GipeParams;


        public string RunButtonText;
        public string RunButtonIconName;

        /// <summary>
        /// Like RunButtonText, RunButtonIconName, WebApiCanView, LoadProcessName, GipeParams,
        /// LoadingMessage, BeforeExec and AfterExec, this is read only when the Processes table has
        /// a matching column and otherwise stays at its default.
        /// </summary>
        public string ReturnTableNames;


        public bool WebApiCanView;

        public string LoadProcessName;

        public string BeforeExec;
        public string AfterExec;


        /// <summary>
        /// Does no database access; every field keeps its default and Params starts empty, for
        /// callers that fill the definition themselves.
        /// </summary>
        public ProcessConfig()
        {
        }


        /// <summary>
        /// Loads at once, so a missing table, a missing required column or a failed conversion
        /// surfaces from the constructor as a LocalizedException.
        /// </summary>
        public ProcessConfig(string ProcessName)
        {
            _LoadProcessDefinition(ProcessName);
        }


        private void _LoadProcessDefinition(string ProcessName)
        {
            // Opened against the ConfConnectionString connection and closed in the finally block
            // below, also when loading fails.
            DataManager vData = new DataManager("ConfConnectionString", false);

            BaseCollection Col = new BaseCollection();
            System.Data.DataSet ds = new System.Data.DataSet();
            Translator t = new Translator();

            try
            {
                Col.Add("ProcessName", ProcessName);
                // The code below looks up tables by these three names. When the call returns false
                // nothing is loaded and the method returns normally, leaving every field at its
                // default.
                if (vData.ExecuteStoredResult("pNet_LoadProcessDefinition", Col, ref ds, "Processes,Params,Dependencies") == true)
                {

                    // With no Processes row the scalar fields and the Params table are skipped,
                    // but the Dependencies loop further down still runs.
                    if (ds.Tables["Processes"].Rows.Count > 0)
                    {
                        // Only the first row is used; any further rows are ignored.
                        System.Data.DataRow R = ds.Tables["Processes"].Rows[0];
                        this.ProcessName = R["ProcessName"].ToString();
                        ProcessDescrip = R["ProcessDescrip"].ToString();
                        // This is an unboxing cast: the column value must be boxed as the enum's
                        // exact underlying type, and DBNull or a value of another numeric type
                        // throws InvalidCastException.
                        TypeId = (eProcessType)(R["TypeId"]);
                        JSforParams = R["JSforParams"].ToString();
                        // Among the process-level texts only ConfirmText and LoadingMessage are
                        // translated, both in the Processes area; the others are copied as stored.
                        ConfirmText = t.Translate(R["ConfirmText"].ToString(), eTranslation_Areas.Processes);
                        //Datos para JSScript
                        File = R["File"].ToString();
                        //Datos para WorkFlow
                        ClassName = R["ClassName"].ToString();
                        MethodName = R["MethodName"].ToString();
                        StoredName = R["StoredName"].ToString();
                        // Convert.ToInt32 throws on DBNull, so TimeOut must hold a value; the same
                        // holds for Auditable below.
                        TimeOut = Convert.ToInt32(R["TimeOut"]);
                        ConnStringId = R["ConnStringId"].ToString();
                        ExternalUrl = R["ExternalUrl"].ToString();
                        Code = R["Code"].ToString();


                        PageTypeId = R["PageTypeId"].ToString();
                        // The Processes columns ObjectName and ObjectWhere feed the Page fields,
                        // not an object-level setting.
                        PageObjectName = R["ObjectName"].ToString();
                        PageObjectWhere = R["ObjectWhere"].ToString();
                        PageName = R["PageName"].ToString();
                        HelpId = R["HelpId"].ToString();



                        //Destino
                        TargetId = R["TargetId"].ToString();
                        Defaults = R["Defaults"].ToString();

                        //Diagrama del proceso
                        ProcessFlowText = R["ProcessFlowText"].ToString();
                        Auditable = System.Convert.ToInt32(R["Auditable"]);

                        // Optional column pattern: the Columns.Contains check lets a result set
                        // without the column still load, leaving the field at its default. Columns
                        // read without this check are required; an absent one makes the DataRow
                        // indexer throw ArgumentException, which ends up wrapped in the
                        // LocalizedException.
                        if (ds.Tables["Processes"].Columns.Contains("AuditableErrors") == true)
                        {
                            AuditableErrors = System.Convert.ToInt32(R["AuditableErrors"]);
                        }

                        AdminOnly = R["AdminOnly"].ConvertToBoolean();
                        ConfirmOkText = R["ConfirmOkText"].ConvertToBoolean();
                        CloseDialogOnOk = R["CloseDialogOnOk"].ConvertToBoolean();

                        // Derived here rather than read, so it has to follow the TypeId assignment
                        // above.
                        IsWorkflow = TypeId == eProcessType.Workflow;
                        Refresh = R["Refresh"].ConvertToBoolean();
                        if (ds.Tables["Processes"].Columns.Contains("RunButtonText") == true)
                        {
                            RunButtonText = R["RunButtonText"].ToString();
                        }

                        if (ds.Tables["Processes"].Columns.Contains("RunButtonIconName") == true)
                        {
                            RunButtonIconName = R["RunButtonIconName"].ToString();
                        }

                        if (ds.Tables["Processes"].Columns.Contains("ReturnTableNames") == true)
                        {
                            ReturnTableNames = R["ReturnTableNames"].ToString();
                        }

                        if (ds.Tables["Processes"].Columns.Contains("WebApi_CanView") == true)
                        {
                            WebApiCanView = R["WebApi_CanView"].ConvertToBoolean();
                        }

                        if (ds.Tables["Processes"].Columns.Contains("LoadProcessName") == true)
                        {
                            LoadProcessName = R["LoadProcessName"].ToString();
                        }


                        if (ds.Tables["Processes"].Columns.Contains("GipeParams") == true)
                        {
                            GipeParams = R["GipeParams"].ConvertToBoolean();
                        }

                        if (ds.Tables["Processes"].Columns.Contains("LoadingMessage") == true)
                        {
                            LoadingMessage = t.Translate(R["LoadingMessage"].ToString(), eTranslation_Areas.Processes);
                        }

                        if (ds.Tables["Processes"].Columns.Contains("BeforeExec") == true)
                        {
                            BeforeExec = R["BeforeExec"].ToString();
                        }

                        if (ds.Tables["Processes"].Columns.Contains("AfterExec") == true)
                        {
                            AfterExec = R["AfterExec"].ToString();
                        }

                        //parametros
                        foreach (System.Data.DataRow PR in ds.Tables["Params"].Rows)
                        {
                            // Each Params row becomes one parameter, marked as shown on the form
                            // and as having a definition. This loop sits inside the process-row
                            // check, so parameters are read only when a process row exists.
                            ProcessParam P = new ProcessParam();


                            P._FormDisplay = true;
                            P.ProcessName = PR["ProcessName"].ToString();
                            P.Name = PR["ParamName"].ToString();

                            // Position and size values go through Convert.ToInt32 and must not be
                            // null.
                            P._PositionX = Convert.ToInt32(PR["PositionX"]);
                            P._PositionY = Convert.ToInt32(PR["PositionY"]);
                            P._Width = Convert.ToInt32(PR["Width"]);
                            P._Height = Convert.ToInt32(PR["Height"]);
                            P.Hide = PR["Hide"].ConvertToBoolean();
                            P._locked = PR["Locked"].ConvertToBoolean();

                            // ControlType has to be set before _getTypeFromControl runs further
                            // down, because _DataType is derived from it.
                            P.ControlType = PR["TypeId"].ToString();
                            P._Mask = PR["Mask"].ToString();

                            P.SQLSentence = PR["SQlSentence"].ToString();
                            P._SQLFilter = PR["SQLFilter"].ToString();

                            // Both the column and a non-blank value are needed; otherwise
                            // _Autoselect keeps the value the new ProcessParam already has.
                            if (PR.Table.Columns.Contains("Autoselect") == true && !Util.IsBlank(PR["Autoselect"]))
                            {
                                P._Autoselect = PR["Autoselect"].ConvertToBoolean();
                            }

                            P._SQLDisplayField = PR["SQLDisplayField"].ToString();
                            P._SQLValueField = PR["SQLValueField"].ToString();

                            if (PR.Table.Columns.Contains("SQLObjectName") == true)
                            {
                                P._SQLObjectName = PR["SQLObjectName"].ToString();
                            }

                            if (PR.Table.Columns.Contains("SQLViewName") == true)
                            {
                                P._SQLViewName = PR["SQLViewName"].ToString();
                            }
                            if (PR.Table.Columns.Contains("SQLOfflineSentence") == true)
                            {
                                P._SQLOfflineSentence = PR["SQLOfflineSentence"].ToString();
                            }
                            if (PR.Table.Columns.Contains("SQLOfflineOrderBy") == true)
                            {
                                P._SQLOfflineOrderBy = PR["SQLOfflineOrderBy"].ToString();
                            }



                            P._WhereSentence = PR["WhereSentence"].ToString();


                            P._HasDefinition = true;
                            // The label and the validation messages are translated in the
                            // ProcessParams area; the other parameter texts are copied as stored.
                            P._Label = t.Translate(PR["Label"].ToString(), eTranslation_Areas.ProcessParams);
                            P._DefaultValue = PR["DefaultValue"].ToString();

                            P._DetachedFromDB = PR["DetachedFromProcess"].ConvertToBoolean();
                            P._SearchFunction = PR["SearchFunction"].ToString();
                            P._SearchCollection = PR["SearchCollection"].ToString();
                            P._SearchWhere = PR["SearchWhere"].ToString();
                            P._SearchReturnFields = PR["SearchReturnFields"].ToString();
                            P._SecurityObject = PR["SecurityObject"].ToString();


                            P._AllowNew = PR["AllowNew"].ToString();
                            P._AllowNewFunction = PR["AllowNewFunction"].ToString();
                            P._AllowNewReturnFields = PR["AllowNewReturnFields"].ToString();

                            if (PR.Table.Columns.Contains("TargetIdAllowNew") == true)
                            {
                                P._TargetIdAllowNew = PR["TargetIdAllowNew"].ToString();
                            }

                            if (PR.Table.Columns.Contains("AllowNewDefaults") == true)
                            {
                                P._AllowNewDefaults = PR["AllowNewDefaults"].ToString();
                            }


                            P._ObjNameLink = PR["ObjNameLink"].ToString();
                            P._ObjWhereLink = PR["ObjWhereLink"].ToString();


                            if (PR.Table.Columns.Contains("ObjModeLink") == true)
                            {
                                P._ObjModeLink = PR["ObjModeLink"].ToString();
                            }

                            if (PR.Table.Columns.Contains("PageNameLink") == true)
                            {
                                P._PageNameLink = PR["PageNameLink"].ToString();
                            }



                            P._TargetIdLink = PR["TargetIdLink"].ToString();

                            if (PR.Table.Columns.Contains("ChatGPTSettingId"))
                            {
                                P._ChatGPTSettingId = PR["ChatGPTSettingId"].ToString();
                            }

                            P._Style = PR["Style"].ToString();
                            P._CSSClass = PR["CSSClass"].ToString();
                            P._LabelStyle = PR["LabelStyle"].ToString();
                            P._LabelCSSClass = PR["LabelCSSClass"].ToString();

                            // A blank DecimalPlaces becomes 0 before conversion: DBNull gives 0,
                            // and a stored 2 gives 2.
                            P._DecimalPlaces = Convert.ToInt32((Util.IsBlank(PR["DecimalPlaces"]) ? 0 : PR["DecimalPlaces"]));

                            P._RootPath = PR["RootPath"].ToString();
                            P._FormatString = PR["FormatString"].ToString();
                            P._DirectTemplate = PR["DirectTemplate"].ToString();
                            P._Tag = PR["Tag"].ToString();
                            P._HelpId = PR["HelpId"].ToString();
                            P._ConnStringId = PR["ConnStringId"].ToString();
                            P._IsRequired = PR["IsRequired"].ConvertToBoolean();
                            P._IsRequiredMessage = t.Translate(PR["IsRequiredMessage"].ToString(), eTranslation_Areas.ProcessParams);


                            // Only a non-blank minValue is copied, so a blank one leaves _minValue
                            // as the new parameter already had it; maxValue below works the same
                            // way.
                            if (!Util.IsBlank(PR["minValue"]))
                            {
                                P._minValue = PR["minValue"].ToString();
                            }

                            P._minValueMessage = t.Translate(PR["minValueMessage"].ToString(), eTranslation_Areas.ProcessParams);

                            if (!Util.IsBlank(PR["maxValue"]))
                            {
                                P._maxValue = PR["maxValue"].ToString();
                            }

                            P._maxValueMessage = t.Translate(PR["maxValueMessage"].ToString(), eTranslation_Areas.ProcessParams);

                            P._RegExp = PR["RegExp"].ToString();
                            P._RegExpText = t.Translate(PR["RegExpText"].ToString(), eTranslation_Areas.ProcessParams);

                            P._SQLValidator = PR["SQLValidator"].ToString();
                            P._ValidatorMessage = t.Translate(PR["ValidatorMessage"].ToString(), eTranslation_Areas.ProcessParams);

                            P._OnChangeJsFunction = PR["OnChangeJsFunction"].ToString();
                            P._OnChangeProcessName = PR["OnChangeProcessName"].ToString();

                            P._PlaceHolder = PR["PlaceHolder"].ToString();


                            P._WebComponent = PR["WebComponent"].ToString();


                            if (PR.Table.Columns.Contains("OfflineWebComponent") == true)
                            {
                                P._OfflineWebComponent = PR["OfflineWebComponent"].ToString();
                            }

                            P._IconClass = PR["IconClass"].ToString();
                            P._IconName = PR["IconName"].ToString();
                            P._Separator = PR["Separator"].ToString();
                            P._ToolbarName = PR["ToolbarName"].ToString();


                            if (PR.Table.Columns.Contains("CascadeDependencies") == true)
                            {
                                P._CascadeDependencies = PR["CascadeDependencies"].ConvertToBoolean();
                            }


                            if (PR.Table.Columns.Contains("RootPathType") == true)
                            {
                                P._RootPathType = PR["RootPathType"].ToString();
                            }

                            // Example: ControlType "Decimal" is lowered to "decimal" and gives
                            // typeof(decimal); "text" or an empty value gives typeof(string).
                            P._DataType = _getTypeFromControl(P.ControlType);
                            P.ParamTypeId = PR["ParamTypeId"].ToString();
                            P.ProcessParamTypeId = PR["ProcessParamTypeId"].ToString();
                            // IOTypeId stays unset when the column value is blank.
                            if (!Util.IsBlank(PR["IOTypeId"]))
                            {
                                P.IOTypeId = PR["IOTypeId"].ToString();
                            }

                            Params.Add(P);


                            // From here on each optional setting needs both the column and a
                            // non-blank value; when either is missing the parameter keeps its
                            // prior value.
                            if (PR.Table.Columns.Contains("ImageCompressionType") == true && !Util.IsBlank(PR["ImageCompressionType"]))
                            {
                                P._ImageCompressionType = Convert.ToInt32(PR["ImageCompressionType"]);
                            }

                            if (PR.Table.Columns.Contains("ImageMaxWidth") == true && !Util.IsBlank(PR["ImageMaxWidth"]))
                            {
                                P._ImageMaxWidth = Convert.ToInt32(PR["ImageMaxWidth"]);
                            }

                            if (PR.Table.Columns.Contains("ImageMaxHeight") == true && !Util.IsBlank(PR["ImageMaxHeight"]))
                            {
                                P._ImageMaxHeight = Convert.ToInt32(PR["ImageMaxHeight"]);
                            }

                            if (PR.Table.Columns.Contains("ExtensionId") && !Util.IsBlank(PR["ExtensionId"]))
                            {
                                P._ExtensionId = PR["ExtensionId"].ToString();
                            }


                            if (PR.Table.Columns.Contains("Extensions") && !Util.IsBlank(PR["Extensions"]))
                            {
                                P._Extensions = PR["Extensions"].ToString();
                            }

                            if (PR.Table.Columns.Contains("HasDependencies") && !Util.IsBlank(PR["HasDependencies"]))
                            {
                                P._HasDependencies = PR["HasDependencies"].ConvertToBoolean();
                            }

                            if (PR.Table.Columns.Contains("HasDependingProperties") && !Util.IsBlank(PR["HasDependingProperties"]))
                            {
                                P._HasDependingProperties = PR["HasDependingProperties"].ConvertToBoolean();
                            }
                            if (PR.Table.Columns.Contains("ThrowDependenciesOnInvalid") && !Util.IsBlank(PR["ThrowDependenciesOnInvalid"]))
                            {
                                // Convert.ToBoolean accepts a boolean value, a number (nonzero is
                                // true) or the text "True"/"False" in any case; other text throws
                                // FormatException and ends the load.
                                P._ThrowDependenciesOnInvalid = Convert.ToBoolean(PR["ThrowDependenciesOnInvalid"]);
                            }

                            if (PR.Table.Columns.Contains("BarcodeReaders") && !Util.IsBlank(PR["BarcodeReaders"]))
                            {
                                P._BarcodeReaders = PR["BarcodeReaders"].ToString();
                            }


                            // The row's PageSize sets DropDownRows; the blank test runs on the
                            // string form of the value.
                            if (PR.Table.Columns.Contains("PageSize") && !Util.IsBlank(PR["PageSize"].ToString()))
                            {
                                P.DropDownRows = Convert.ToInt32(PR["PageSize"]);
                            }

                            if (PR.Table.Columns.Contains("ComboAllowSave") && !Util.IsBlank(PR["ComboAllowSave"]))
                            {
                                P._ComboAllowSave = PR["ComboAllowSave"].ConvertToBoolean();
                            }

                            if (PR.Table.Columns.Contains("ComboAllowSave_Object") && !Util.IsBlank(PR["ComboAllowSave_Object"]))
                            {
                                P._ComboAllowSave_Object = PR["ComboAllowSave_Object"].ToString();
                            }

                            if (PR.Table.Columns.Contains("ComboAllowSave_DisplayField") && !Util.IsBlank(PR["ComboAllowSave_DisplayField"]))
                            {
                                P._ComboAllowSave_DisplayField = PR["ComboAllowSave_DisplayField"].ToString();
                            }

                            if (PR.Table.Columns.Contains("ComboAllowSave_ValueField") && !Util.IsBlank(PR["ComboAllowSave_ValueField"]))
                            {
                                P._ComboAllowSave_ValueField = PR["ComboAllowSave_ValueField"].ToString();
                            }



                            if (PR.Table.Columns.Contains("ComboAllowSave_Defaults") && !Util.IsBlank(PR["ComboAllowSave_Defaults"]))
                            {
                                P._ComboAllowSave_Defaults = PR["ComboAllowSave_Defaults"].ToString();
                            }

                            if (PR.Table.Columns.Contains("ComboAllowSave_WarningMessage") && !Util.IsBlank(PR["ComboAllowSave_WarningMessage"]))
                            {
                                P._ComboAllowSave_WarningMessage = PR["ComboAllowSave_WarningMessage"].ConvertToBoolean();
                            }

                            if (PR.Table.Columns.Contains("CustomPropName") && !Util.IsBlank(PR["CustomPropName"]))
                            {
                                P._CustomPropName = PR["CustomPropName"].ToString();
                            }

                            if (PR.Table.Columns.Contains("IsCustomControl") && !Util.IsBlank(PR["IsCustomControl"]))
                            {
                                P._IsCustomControl = PR["IsCustomControl"].ConvertToBoolean();
                            }

                            if (PR.Table.Columns.Contains("ShowValuesInApi") && !Util.IsBlank(PR["ShowValuesInApi"]))
                            {
                                P._ShowValuesInApi = PR["ShowValuesInApi"].ConvertToBoolean();
                            }

                            if (PR.Table.Columns.Contains("DescriptionInApi") && !Util.IsBlank(PR["DescriptionInApi"]))
                            {
                                P._DescriptionInApi = PR["DescriptionInApi"].ToString();
                            }


                        }

                    }



                    // Runs even when no process row was found. Each row yields two records: P,
                    // stored on the ParamName parameter's _DependingProperties, and its mirror P2
                    // with the two names swapped, stored on the DependingParamName parameter's
                    // _DependingFrom. Example: ParamName Country and DependingParamName City put
                    // Country to City on Country and City to Country on City.
                    foreach (System.Data.DataRow dsr in ds.Tables["Dependencies"].Rows)
                    {
                        ObjectDependantProperty P = default(ObjectDependantProperty);
                        P.ConnStringId = dsr["ConnStringId"].ToString();
                        P.ObjectName = dsr["ProcessName"].ToString();
                        // Kept in a local because P2 needs it as its DependantPropertyName once
                        // P's fields are set.
                        var pName1 = dsr["ParamName"].ToString();

                        P.SQLValue = dsr["SQLValue"].ToString();
                        P.SQLComboSentence = dsr["SQLComboSentence"].ToString();
                        P.SQLComboFilter = dsr["SQLComboFilter"].ToString();
                        P.SQLEnabled = dsr["SQLEnabled"].ToString();
                        P.EnabledValues = dsr["EnabledValues"].ToString();
                        P.DisabledValues = dsr["DisabledValues"].ToString();
                        P.SQLVisible = dsr["SQLVisible"].ToString();
                        P.VisibleValues = dsr["VisibleValues"].ToString();
                        P.HiddenValues = dsr["HiddenValues"].ToString();
                        P.SQLClass = dsr["SQLClass"].ToString();
                        P.SQLRequired = dsr["SQLRequired"].ToString();
                        P.RequiredValues = dsr["RequiredValues"].ToString();
                        P.NotRequiredValues = dsr["NotRequiredValues"].ToString();

                        // These four columns are optional and are copied only when present.
                        if (dsr.Table.Columns.Contains("PropertyValue"))
                        {
                            P.PropertyValue = dsr["PropertyValue"].ToString();
                        }

                        if (dsr.Table.Columns.Contains("CusPropName"))
                        {
                            P.CusPropName = dsr["CusPropName"].ToString();
                        }

                        if (dsr.Table.Columns.Contains("SQLCustomProperty"))
                        {
                            P.SQLCustomProperty = dsr["SQLCustomProperty"].ToString();
                        }

                        if (dsr.Table.Columns.Contains("SQLLabel"))
                        {
                            P.SQLLabel = dsr["SQLLabel"].ToString();
                        }


                        P.PropertyName = pName1;
                        P.DependantPropertyName = dsr["DependingParamName"].ToString();

                        // Params is indexed by the row's parameter names, so both names have to
                        // match parameters loaded from the Params table above.
                        Params[P.PropertyName]._DependingProperties.Add(P);


                        ObjectDependantProperty P2 = default(ObjectDependantProperty);
                        // P2 is filled from P through CloneFrom before its two names are
                        // overwritten with the swapped pair.
                        P2.CloneFrom(P);
                        P2.PropertyName = dsr["DependingParamName"].ToString();
                        P2.DependantPropertyName = pName1;



                        Params[P2.PropertyName]._DependingFrom.Add(P2);

                    }



                    // Stops at the first parameter with Hide false. Example: with A hidden and B
                    // visible HasParams becomes true, and with all parameters hidden it stays
                    // false.
                    if (Params.Count > 0)
                    {
                        foreach (ObjectProperty P in Params.Values)
                        {
                            if (((ProcessParam)(P)).Hide == false)
                            {
                                HasParams = true;
                                break;
                            }

                        }
                    }



                }
                return;

            }
            catch (System.Exception ex)
            {
                // Any failure, including a missing table, a missing required column or a failed
                // conversion, is rethrown with the original exception and the process name as the
                // {0} argument.
                throw new LocalizedException(ex, "Error Obtaining  Process {0} definition.", new[] { ProcessName });
            }
            finally
            {
                // Runs whether the load succeeds, loads nothing or throws, so the dataset and the
                // data connection are released in every case.
                ds.Dispose();
                vData.Close();
            }
        }


        /// <summary>
        /// Maps a control type name, compared in lower case, to the parameter's value type: check,
        /// nulcheck and switch give bool, date and datetime give DateTime, decimal gives decimal,
        /// number gives int, and any other name gives string. The caller passes a DataRow value's
        /// ToString, which is empty for DBNull and so maps to string.
        /// </summary>
        private System.Type _getTypeFromControl(string ControlType)
        {
            var tReturn = typeof(string);

            switch (ControlType.ToLower())
            {
                case "check":
                    tReturn = typeof(bool);
                    break;
                case "date":
                    tReturn = typeof(System.DateTime);
                    break;
                case "datetime":
                    tReturn = typeof(System.DateTime);
                    break;
                case "decimal":
                    tReturn = typeof(decimal);
                    break;
                case "nulcheck":
                    tReturn = typeof(bool);
                    break;
                case "number":
                    tReturn = typeof(int);
                    break;
                case "switch":
                    tReturn = typeof(bool);
                    break;
            }

            return tReturn;
        }
    }
}
