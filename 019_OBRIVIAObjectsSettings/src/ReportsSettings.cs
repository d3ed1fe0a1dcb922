/*
 * Loads and holds report definitions and their input parameters. Given a report name,
 * ReportSettings calls the stored procedure pNet_LoadReportDefinition through a DataManager on
 * "ConfConnectionString" and reads three result tables. Report rows fill its own fields, each
 * parameter row becomes an ObjectReportsParam added to Params, and each dependency row links two
 * of those params in both directions. Any failure during the load is rethrown as a
 * LocalizedException naming the report. ObjectReport carries the display and enabling settings
 * that ReportSettings inherits, and the collections key reports by ReportName and params by Name.
 */
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.priveNix;
using OBRIVIA.Localization;
using OBRIVIA.Utilities.General;
using System;
using System.Data;
using static OBRIVIA.Localization.eTranslation_Areas;

namespace OBRIVIA.Objects.Settings
{
    [Serializable]
    public class ObjectReportCollection : ClassCollection<ObjectReport>
    {
        /// <summary>
        /// The entry is keyed by ReportName. Any exception from the base Add is returned as false.
        /// </summary>
        public bool Add(ObjectReport ObjectReport)
        {
            try
            {
                base.Add(ObjectReport.ReportName, ObjectReport);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Removes whatever entry is stored under the report's ReportName.
        /// </summary>
        public bool Remove(ObjectReport ObjectReport)
        {
            try
            {
                base.Remove(ObjectReport.ReportName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The keys compared here are the ReportName values that Add stored. Any exception during
        /// the check gives false.
        /// </summary>
        public bool Contains(string ObjectName)
        {
            try
            {
                return this.Keys.Contains(ObjectName);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    [Serializable()]
    public class ObjectReport
    {
        public string ReportName;
        public string ReportDescrip;
        public string ReportTypeId;
        public int Order;
        public string IconClass;

        public string SqlEnabled;
        public string SQLEnabledDescrip;
        public int MaxRows;

        public string EnabledProperty; //Nombre de la Propiedad usada para Habiltiar Deshabilitar

        /// <summary>
        /// Holds a pipe-separated list as one string, which EnabledValues() splits on every call.
        /// </summary>
        internal string _EnabledValues;

        /// <summary>
        /// Returns an empty array when Util.IsBlank reports the text blank. Otherwise it splits on
        /// '|' and keeps empty parts, so "A|B" gives ["A","B"] and "A||B" gives ["A","","B"]. Each
        /// call builds a new array.
        /// </summary>
        public string[] EnabledValues()
        {
            if (Util.IsBlank(_EnabledValues))
            {
                return new string[0];
            }

            return _EnabledValues.Split('|');
        }


        /// <summary>
        /// Uses the same pipe-separated form as _EnabledValues.
        /// </summary>
        internal string _DisabledValues;

        /// <summary>
        /// Works like EnabledValues: blank text gives an empty array, otherwise the '|' parts come
        /// back in order.
        /// </summary>
        public string[] DisabledValues()
        {
            if (Util.IsBlank(_DisabledValues))
            {
                return new string[0];
            }

            return _DisabledValues.Split('|');
        }

        public ReportMode.eReportModes ReportMode;

        public int ParamCount;
        public string ParamsTargetId;

        public string LoadProcessName;
        /// <summary>
        /// True only when ParamCount is above zero, so zero and negative counts both mean no
        /// parameters. ReportSettings reads ParamCount from its own column, not from Params.Count.
        /// </summary>
        public bool HasParameters
        {
            get
            {
                if (ParamCount > 0)
                {
                    return true;
                }

                return false;
            }
        }
    }

    [Serializable()]
    public class ReportSettings : ObjectReport
    {
        public string ReportPath;
        public bool FilterReportReplacingSentence;
        public string AdditionalWhere;
        public bool NoFilter;

        public bool UseTLS1_2;

        /// <summary>
        /// Created together with the object, so a ReportSettings built with the parameterless
        /// constructor already has an empty, usable Params.
        /// </summary>
        public ObjectReportsParamCollection Params = new ObjectReportsParamCollection();

        public ReportSettings()
        {
        }

        /// <summary>
        /// Loads the definition during construction, so a failing query or an unreadable row makes
        /// this constructor throw a LocalizedException.
        /// </summary>
        public ReportSettings(string ReportName)
        {
            _LoadReportDefinition(ReportName);
        }

        private void _LoadReportDefinition(string ReportName)
        {
            // Declared before the try block so that the finally block can reach it.
            DataManager DataManager = null;

            ObjectReportsParam Param;

            ObjectDependantProperty Property;
            ObjectDependantProperty Dependency;

            // Carries the single ReportName argument of the stored procedure.
            BaseCollection parameters = new BaseCollection();
            DataSet ds = new DataSet();
            // One translator serves every label and message in the Params loop, always with the
            // REPORT area.
            Translator t = new Translator();
            try
            {
                DataManager = new DataManager("ConfConnectionString");

                parameters.Add("ReportName", ReportName);

                // The loops below read tables named Reports, Params and Dependencies from ds. A
                // false return goes to the else branch.
                if (DataManager.ExecuteStoredResult("pNet_LoadReportDefinition", parameters, ref ds, "reports,params,dependencies"))
                {
                    // Each row overwrites the same fields, so with several rows the last one wins,
                    // and with no rows the fields keep their defaults and no error is raised.
                    foreach (DataRow rt in ds.Tables["Reports"].Rows)
                    {
                        this.ReportName = rt["ReportName"].ToString();
                        this.ReportDescrip = rt["ReportDescrip"].ToString();
                        this.ReportTypeId = rt["TypeId"].ToString();
                        this.ReportPath = rt["ReportPath"].ToString();
                        this.AdditionalWhere = rt["AdditionalWhere"].ToString();
                        this.NoFilter = Util.ConvertToBoolean(rt["NoFilter"]);
                        // Convert.ToInt32 throws on DBNull or on non-numeric text, so ParamCount
                        // and Order must be filled for the load to succeed.
                        this.ParamCount = Convert.ToInt32(rt["ParamCount"]);
                        this.Order = Convert.ToInt32(rt["Order"]);
                        this.IconClass = rt["CSSClass"].ToString();
                        this.ReportMode = OBRIVIA.priveNix.ReportMode.getReportMode(rt["ReportMode"].ToString());
                        this.ParamsTargetId = rt["ParamsTargetId"].ToString();

                        // A column checked with Columns.Contains may be missing from the result.
                        // When it is missing, the field keeps its current value instead of the
                        // load failing.
                        if (rt.Table.Columns.Contains("LoadProcessName"))
                        {
                            this.LoadProcessName = rt["LoadProcessName"].ToString();
                        }

                        if (rt.Table.Columns.Contains("FilterReportReplacingSentence"))
                        {
                            this.FilterReportReplacingSentence = Util.ConvertToBoolean(rt["FilterReportReplacingSentence"]);
                        }

                        if (rt.Table.Columns.Contains("UseTLS1_2"))
                        {
                            // Uses Convert.ToBoolean rather than Util.ConvertToBoolean, so a
                            // text value here throws and the whole load fails; a blank or DBNull
                            // value leaves the default.
                            if (!Util.IsBlank(rt["UseTLS1_2"]))
                            {
                                this.UseTLS1_2 = Convert.ToBoolean(rt["UseTLS1_2"]);
                            }
                        }
                    }



                    // Each row becomes a new ObjectReportsParam, with _FormDisplay and
                    // _HasDefinition set to true.
                    foreach (DataRow rt in ds.Tables["Params"].Rows)
                    {
                        Param = new ObjectReportsParam();
                        Param._FormDisplay = true;
                        Param.ReportName = rt["ReportName"].ToString();
                        Param.Name = rt["ParamName"].ToString();
                        // Position and size go through Convert.ToInt32, so a DBNull or non-numeric
                        // value in any of these four columns fails the whole load.
                        Param._PositionX = Convert.ToInt32(rt["PositionX"]);
                        Param._PositionY = Convert.ToInt32(rt["PositionY"]);
                        Param._Width = Convert.ToInt32(rt["Width"]);
                        Param._Height = Convert.ToInt32(rt["Height"]);
                        Param._Hide = Util.ConvertToBoolean(rt["Hide"]);
                        Param._locked = Util.ConvertToBoolean(rt["Locked"]);
                        Param._ControlType = rt["TypeId"].ToString();
                        Param._Mask = rt["Mask"].ToString();
                        Param._SQlSentence = rt["SQlSentence"].ToString();
                        Param._SQLFilter = rt["SQLFilter"].ToString();

                        if (rt.Table.Columns.Contains("Autoselect"))
                        {
                            // Both checks are needed: the column may be missing, and a blank value
                            // keeps the parameter's default instead of being converted.
                            if (!Util.IsBlank(rt["Autoselect"]))
                            {
                                Param._Autoselect = Util.ConvertToBoolean(rt["Autoselect"]);
                            }
                        }

                        Param._SQLDisplayField = rt["SQLDisplayField"].ToString();
                        Param._SQLValueField = rt["SQLValueField"].ToString();

                        if (rt.Table.Columns.Contains("SQLObjectName"))
                        {
                            Param._SQLObjectName = rt["SQLObjectName"].ToString();
                        }

                        if (rt.Table.Columns.Contains("SQLViewName"))
                        {
                            Param._SQLViewName = rt["SQLViewName"].ToString();
                        }

                        if (rt.Table.Columns.Contains("SQLOfflineSentence"))
                        {
                            Param._SQLOfflineSentence = rt["SQLOfflineSentence"].ToString();
                        }

                        if (rt.Table.Columns.Contains("SQLOfflineOrderBy"))
                        {
                            Param._SQLOfflineOrderBy = rt["SQLOfflineOrderBy"].ToString();
                        }

                        Param._WhereSentence = rt["WhereSentence"].ToString();
                        Param._HasDefinition = true;
                        // The label and every message text pass through the translator; the other
                        // text columns are stored as read.
                        Param._Label = t.Translate(rt["Label"].ToString(), eTranslation_Areas.REPORT);
                        Param._DefaultValue = rt["DefaultValue"].ToString();
                        Param._DetachedFromDB = Util.ConvertToBoolean(rt["DetachedFromProcess"]);
                        Param._SearchFunction = rt["SearchFunction"].ToString();
                        Param._SearchCollection = rt["SearchCollection"].ToString();
                        Param._SearchWhere = rt["SearchWhere"].ToString();
                        Param._SearchReturnFields = rt["SearchReturnFields"].ToString();
                        Param._SecurityObject = rt["SecurityObject"].ToString();
                        Param._AllowNew = rt["AllowNew"].ToString();
                        Param._AllowNewFunction = rt["AllowNewFunction"].ToString();
                        Param._AllowNewReturnFields = rt["AllowNewReturnFields"].ToString();

                        if (rt.Table.Columns.Contains("TargetIdAllowNew"))
                        {
                            Param._TargetIdAllowNew = rt["TargetIdAllowNew"].ToString();
                        }

                        if (rt.Table.Columns.Contains("AllowNewDefaults"))
                        {
                            Param._AllowNewDefaults = rt["AllowNewDefaults"].ToString();
                        }

                        Param._ObjNameLink = rt["ObjNameLink"].ToString();
                        Param._ObjWhereLink = rt["ObjWhereLink"].ToString();

                        if (rt.Table.Columns.Contains("ObjModeLink"))
                        {
                            Param._ObjModeLink = rt["ObjModeLink"].ToString();
                        }

                        if (rt.Table.Columns.Contains("PageNameLink"))
                        {
                            Param._PageNameLink = rt["PageNameLink"].ToString();
                        }

                        Param._TargetIdLink = rt["TargetIdLink"].ToString();

                        if (rt.Table.Columns.Contains("ChatGPTSettingId"))
                        {
                            Param._ChatGPTSettingId = rt["ChatGPTSettingId"].ToString();
                        }

                        Param._Style = rt["Style"].ToString();
                        Param._CSSClass = rt["CSSClass"].ToString();
                        Param._LabelStyle = rt["LabelStyle"].ToString();
                        Param._LabelCSSClass = rt["LabelCSSClass"].ToString();
                        // A blank DecimalPlaces becomes 0 before conversion, so DBNull gives 0 and
                        // "2" gives 2.
                        Param._DecimalPlaces = Convert.ToInt32(Util.IsBlank(rt["DecimalPlaces"]) ? 0 : rt["DecimalPlaces"]);
                        Param._RootPath = rt["RootPath"].ToString();
                        Param._FormatString = rt["FormatString"].ToString();
                        Param._DirectTemplate = rt["DirectTemplate"].ToString();
                        Param._Tag = rt["Tag"].ToString();
                        Param._HelpId = rt["HelpId"].ToString();
                        Param._ConnStringId = rt["ConnStringId"].ToString();
                        Param._IsRequired = Util.ConvertToBoolean(rt["IsRequired"]);
                        Param._IsRequiredMessage = t.Translate(rt["IsRequiredMessage"].ToString(), eTranslation_Areas.REPORT);

                        // A blank minValue leaves _minValue at its default instead of storing an
                        // empty string. maxValue below works the same way.
                        if (!Util.IsBlank(rt["minValue"]))
                        {
                            Param._minValue = rt["minValue"].ToString();
                        }

                        Param._minValueMessage = t.Translate(rt["minValueMessage"].ToString(), eTranslation_Areas.REPORT);

                        if (!Util.IsBlank(rt["maxValue"]))
                        {
                            Param._maxValue = rt["maxValue"].ToString();
                        }

                        Param._maxValueMessage = t.Translate(rt["maxValueMessage"].ToString(), eTranslation_Areas.REPORT);
                        Param._RegExp = rt["RegExp"].ToString();
                        Param._RegExpText = t.Translate(rt["RegExpText"].ToString(), eTranslation_Areas.REPORT);
                        Param._SQLValidator = rt["SQLValidator"].ToString();
                        Param._ValidatorMessage = t.Translate(rt["ValidatorMessage"].ToString(), eTranslation_Areas.REPORT);
                        Param._OnChangeJsFunction = rt["OnChangeJsFunction"].ToString();
                        Param._OnChangeProcessName = rt["OnChangeProcessName"].ToString();
                        Param._PlaceHolder = rt["PlaceHolder"].ToString();
                        Param._WebComponent = rt["WebComponent"].ToString();

                        if (rt.Table.Columns.Contains("OfflineWebComponent"))
                        {
                            Param._OfflineWebComponent = rt["OfflineWebComponent"].ToString();
                        }

                        // Must run after _ControlType is set above, because the data type is
                        // derived from it.
                        Param._DataType = _getTypeFromControl(Param._ControlType);
                        Param._IconClass = rt["IconClass"].ToString();
                        Param._IconName = rt["IconName"].ToString();
                        Param._Separator = rt["Separator"].ToString();
                        Param._ToolbarName = rt["ToolbarName"].ToString();

                        if (rt.Table.Columns.Contains("CascadeDependencies"))
                        {
                            Param._CascadeDependencies = Util.ConvertToBoolean(rt["CascadeDependencies"]);
                        }

                        if (rt.Table.Columns.Contains("RootPathType"))
                        {
                            Param._RootPathType = rt["RootPathType"].ToString();
                        }

                        if (rt.Table.Columns.Contains("ImageCompressionType"))
                        {
                            if (!Util.IsBlank(rt["ImageCompressionType"]))
                            {
                                Param._ImageCompressionType = Convert.ToInt32(rt["ImageCompressionType"]);
                            }
                        }

                        if (rt.Table.Columns.Contains("ImageMaxWidth"))
                        {
                            if (!Util.IsBlank(rt["ImageMaxWidth"]))
                            {
                                Param._ImageMaxWidth = Convert.ToInt32(rt["ImageMaxWidth"]);
                            }
                        }

                        if (rt.Table.Columns.Contains("ImageMaxHeight"))
                        {
                            if (!Util.IsBlank(rt["ImageMaxHeight"]))
                            {
                                Param._ImageMaxHeight = Convert.ToInt32(rt["ImageMaxHeight"]);
                            }
                        }

                        if (rt.Table.Columns.Contains("ExtensionId"))
                        {
                            if (!Util.IsBlank(rt["ExtensionId"]))
                            {
                                Param._ExtensionId = rt["ExtensionId"].ToString();
                            }
                        }

                        if (rt.Table.Columns.Contains("Extensions"))
                        {
                            if (!Util.IsBlank(rt["Extensions"]))
                            {
                                Param._Extensions = rt["Extensions"].ToString();
                            }
                        }

                        if (rt.Table.Columns.Contains("HasDependencies"))
                        {
                            if (!Util.IsBlank(rt["HasDependencies"]))
                            {
                                Param._HasDependencies = Util.ConvertToBoolean(rt["HasDependencies"]);
                            }
                        }

                        if (rt.Table.Columns.Contains("HasDependingProperties"))
                        {
                            if (!Util.IsBlank(rt["HasDependingProperties"]))
                            {
                                Param._HasDependingProperties = Util.ConvertToBoolean(rt["HasDependingProperties"]);
                            }
                        }

                        if (rt.Table.Columns.Contains("ThrowDependenciesOnInvalid"))
                        {
                            if (!Util.IsBlank(rt["ThrowDependenciesOnInvalid"]))
                            {
                                // Uses Convert.ToBoolean, not Util.ConvertToBoolean like the flags
                                // around it, so text other than True or False here throws and
                                // fails the load.
                                Param._ThrowDependenciesOnInvalid = Convert.ToBoolean(rt["ThrowDependenciesOnInvalid"]);
                            }
                        }

                        if (rt.Table.Columns.Contains("BarcodeReaders"))
                        {
                            if (!Util.IsBlank(rt["BarcodeReaders"]))
                            {
                                Param._BarcodeReaders = rt["BarcodeReaders"].ToString();
                            }
                        }

                        if (rt.Table.Columns.Contains("PageSize"))
                        {
                            // The blank test is made on the text form of the value, and the result
                            // goes to the DropDownRows property instead of a field.
                            if (!Util.IsBlank(rt["PageSize"].ToString()))
                            {
                                Param.DropDownRows = Convert.ToInt32(rt["PageSize"]);
                            }
                        }

                        if (rt.Table.Columns.Contains("ComboAllowSave"))
                        {
                            if (!Util.IsBlank(rt["ComboAllowSave"]))
                            {
                                Param._ComboAllowSave = Util.ConvertToBoolean(rt["ComboAllowSave"]);
                            }
                        }

                        if (rt.Table.Columns.Contains("ComboAllowSave_Object"))
                        {
                            if (!Util.IsBlank(rt["ComboAllowSave_Object"]))
                            {
                                Param._ComboAllowSave_Object = rt["ComboAllowSave_Object"].ToString();
                            }
                        }

                        if (rt.Table.Columns.Contains("ComboAllowSave_DisplayField"))
                        {
                            if (!Util.IsBlank(rt["ComboAllowSave_DisplayField"]))
                            {
                                Param._ComboAllowSave_DisplayField = rt["ComboAllowSave_DisplayField"].ToString();
                            }
                        }

                        if (rt.Table.Columns.Contains("ComboAllowSave_ValueField"))
                        {
                            if (!Util.IsBlank(rt["ComboAllowSave_ValueField"]))
                            {
                                Param._ComboAllowSave_ValueField = rt["ComboAllowSave_ValueField"].ToString();
                            }
                        }

                        if (rt.Table.Columns.Contains("ComboAllowSave_Defaults"))
                        {
                            if (!Util.IsBlank(rt["ComboAllowSave_Defaults"]))
                            {
                                Param._ComboAllowSave_Defaults = rt["ComboAllowSave_Defaults"].ToString();
                            }
                        }

                        if (rt.Table.Columns.Contains("ComboAllowSave_WarningMessage"))
                        {
                            if (!Util.IsBlank(rt["ComboAllowSave_WarningMessage"]))
                            {
                                Param._ComboAllowSave_WarningMessage = Util.ConvertToBoolean(rt["ComboAllowSave_WarningMessage"]);
                            }
                        }

                        if (rt.Table.Columns.Contains("CustomPropName"))
                        {
                            if (!Util.IsBlank(rt["CustomPropName"]))
                            {
                                Param._CustomPropName = rt["CustomPropName"].ToString();
                            }
                        }

                        if (rt.Table.Columns.Contains("IsCustomControl"))
                        {
                            if (!Util.IsBlank(rt["IsCustomControl"]))
                            {
                                Param._IsCustomControl = Util.ConvertToBoolean(rt["IsCustomControl"]);
                            }
                        }
                        // ObjectPropertyCollection.Add skips a name already present, so a second
                        // row with the same ParamName is dropped and the first definition stays.
                        Params.Add(Param);
                    }

                    // This loop runs after the Params loop because each row looks up both of its
                    // params by name in Params.
                    foreach (DataRow rt in ds.Tables["Dependencies"].Rows)
                    {
                        // Each row yields two entries. For ParamName "A" and DependingParamName
                        // "B", A's _DependingProperties gets one with PropertyName A and
                        // DependantPropertyName B. B's _DependingFrom gets a copy with the two
                        // names swapped.
                        Property = new ObjectDependantProperty();
                        Property.ConnStringId = rt["ConnStringId"].ToString();
                        Property.ObjectName = rt["ReportName"].ToString();

                        string PropName = rt["ParamName"].ToString();

                        Property.SQLValue = rt["SQLValue"].ToString();
                        Property.SQLComboSentence = rt["SQLComboSentence"].ToString();
                        Property.SQLComboFilter = rt["SQLComboFilter"].ToString();
                        Property.SQLEnabled = rt["SQLEnabled"].ToString();
                        Property.EnabledValues = rt["EnabledValues"].ToString();
                        Property.DisabledValues = rt["DisabledValues"].ToString();
                        Property.SQLVisible = rt["SQLVisible"].ToString();
                        Property.VisibleValues = rt["VisibleValues"].ToString();
                        Property.HiddenValues = rt["HiddenValues"].ToString();
                        Property.SQLClass = rt["SQLClass"].ToString();
                        Property.SQLRequired = rt["SQLRequired"].ToString();
                        Property.RequiredValues = rt["RequiredValues"].ToString();
                        Property.NotRequiredValues = rt["NotRequiredValues"].ToString();
                        Property.PropertyValue = rt["PropertyValue"].ToString();
                        Property.CusPropName = rt["CusPropName"].ToString();
                        Property.SQLCustomProperty = rt["SQLCustomProperty"].ToString();

                        // SQLLabel is optional in the result; when the column is missing, the
                        // field stays null.
                        if (rt.Table.Columns.Contains("SQLLabel"))
                        {
                            Property.SQLLabel = rt["SQLLabel"].ToString();
                        }

                        Property.PropertyName = PropName;
                        Property.DependantPropertyName = rt["DependingParamName"].ToString();

                        Params[Property.PropertyName]._DependingProperties.Add(Property);

                        // Dependency is a separate struct value, so changing its names below
                        // leaves the entry already added to A's list unchanged.
                        Dependency = new ObjectDependantProperty();

                        Dependency.CloneFrom(Property);
                        Dependency.PropertyName = rt["DependingParamName"].ToString();
                        Dependency.DependantPropertyName = PropName;

                        Params[Dependency.PropertyName]._DependingFrom.Add(Dependency);
                    }

                }
                else
                {
                    // Thrown inside the try block, so the catch below wraps it like any other
                    // failure.
                    throw DataManager.LastException;
                }
            }
            catch (Exception ex)
            {
                // Wraps every failure, including the one thrown above, with the report name as the
                // {0} argument.
                throw new LocalizedException(ex, "Error Obtaining report definition for report id {0}.", new string[] { ReportName });
            }
            finally
            {
                // Runs whether the load succeeded or failed, disposing the DataSet and closing the
                // DataManager.
                ds.Dispose();
                DataManager.Close();
            }
        }

        /// <summary>
        /// Maps a control type to the parameter's value type, comparing through ToLower so case
        /// does not matter. "Check" or "switch" give bool, "date" or "datetime" give DateTime,
        /// "decimal" gives decimal and "number" gives long. Anything else, including an empty
        /// string, gives string.
        /// </summary>
        private Type _getTypeFromControl(string ControlType)
        {
            switch (ControlType.ToLower())
            {
                case "check":
                case "switch":
                    return typeof(bool);
                case "date":
                case "datetime":
                    return typeof(DateTime);
                case "decimal":
                    return typeof(decimal);
                case "number":
                    return typeof(long);
                default:
                    return typeof(string);
            }
        }
    }

    [Serializable()]
    public class ReportsCollection : ClassCollection<ReportSettings>
    {
        /// <summary>
        /// The entry is keyed by ReportName; calling ToString on it returns the same text. Any
        /// exception from the base Add gives false.
        /// </summary>
        public bool Add(ReportSettings aReportSettings)
        {
            try
            {
                base.Add(aReportSettings.ReportName.ToString(), aReportSettings);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool Remove(ReportSettings aReportSettings)
        {
            try
            {
                base.Remove(aReportSettings.ReportName.ToString());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool Contains(string ReportName)
        {
            try
            {
                return this.Keys.Contains(ReportName);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Inherits the name-keyed Add of ObjectPropertyCollection, so a parameter whose Name is
    /// already present is not added again.
    /// </summary>
    [Serializable()]
    public class ObjectReportsParamCollection : ObjectPropertyCollection
    {
    }

    /// <summary>
    /// An ObjectProperty that also records the report it belongs to; the loader fills ReportName
    /// from the row's ReportName column.
    /// </summary>
    [Serializable()]
    public class ObjectReportsParam : ObjectProperty
    {
        public ObjectReportsParam()
        {
        }
        public string ReportName { get; set; }
    }
}
