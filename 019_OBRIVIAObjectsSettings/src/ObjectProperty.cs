/*
 * Holds the full configuration of one field of a configured object: layout, control type,
 * list-source SQL, search, validation, links, styling and dependency data, all in internal fields
 * that the rest of the assembly can read and write. An instance is filled in one of three ways.
 * The name-taking constructor reads it from the GetCustomProperty stored procedure. CloneFrom
 * copies almost everything from another instance, and SetNewvalues copies a narrower subset.
 * Public properties mostly pass fields through, but the SQL-bearing ones return encrypted text
 * unless the instance is offline, and some text properties go through the Translator.
 * LoadListvalues runs the list SQL for list-type controls and stores the rows in DropDownValues.
 * AutoIncrementSentence builds the SQL that yields the next key value.
 */
using OBRIVIA.Data;
using OBRIVIA.Caching;
using OBRIVIA.Exceptions;
using OBRIVIA.Localization;
using OBRIVIA.Utilities.Cryptography;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.galriTia;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.Json.Serialization;

namespace OBRIVIA.Objects.Settings
{
    /// <summary>
    /// Property Parameter for store on OBRIVIA.NET - Objects
    /// Set's General Propieties about an specific property. 
    /// </summary>

    [JsonDerivedType(typeof(OBRIVIA.Objects.Settings.ProcessParam))]
    [JsonDerivedType(typeof(OBRIVIA.Objects.Settings.ObjectReportsParam))]
    [Serializable]
    public class ObjectProperty
    {
        //Key
        internal bool _Key = false;

        //ObjectName
        internal string _ConnStringId = "";
        /// <summary>
        /// Name of the owning object; every error message raised by LoadListvalues pairs it with
        /// the property name.
        /// </summary>
        internal string _ObjectName;
        /// <summary>
        /// Exposed only through HasDefinition, which has no setter, so within this class the value
        /// changes only when CloneFrom copies it from another instance.
        /// </summary>
        internal bool _HasDefinition = false;

        //Basics
        internal string _PropertyName;
        /// <summary>
        /// The position values are copied by CloneFrom but not by SetNewvalues, and the
        /// custom-property constructor never loads them, so they stay 0 there.
        /// </summary>
        internal int _PositionX;
        internal int _PositionY;
        /// <summary>
        /// Width and Height are read by the custom-property constructor with Convert.ToInt32, so a
        /// NULL in either column throws instead of defaulting to 0.
        /// </summary>
        internal int _Width;
        internal int _Height;
        internal bool _Hide;
        internal bool _ClientReadOnly;
        internal bool _FormDisplay;
        /// <summary>
        /// SearchTypes and DefaultSearchType are plain strings here; nothing in this class parses
        /// or checks them against each other.
        /// </summary>
        internal string _SearchTypes;
        internal string _DefaultSearchType;

        //DataType
        internal int _MaxNumOfChars;
        /// <summary>
        /// Target table of the max-plus-one query built by AutoIncrementSentence; it is quoted by
        /// the DataManager together with the schema the caller passes in.
        /// </summary>
        internal string _TableName;

        /// <summary>
        /// Defaults to typeof(string), so DataType returns "System.String" for any instance whose
        /// type was never set, including those built by the custom-property constructor, which does
        /// not touch this field.
        /// </summary>
        internal Type _DataType = typeof(string);
        /// <summary>
        /// An auto-property despite the field-style name. AutoIncrementSentence reads it through
        /// DataTypeSQL to pick the newid() query for UniqueIdentifier columns. Left unset, it holds
        /// the enum's default member, which is not UniqueIdentifier, so the max-plus-one query is
        /// chosen.
        /// </summary>
        internal SqlDbType _DataTypeSQL { get; set; }


        //Control Type
        public int DropDownRows;
        /// <summary>
        /// Drives several behaviours. IsValuableType compares it case-insensitively against
        /// "separator" and "placeholder", but LoadListvalues compares it case-sensitively against
        /// five list types. A value such as "Combo" therefore counts as a valued control yet loads
        /// no list.
        /// </summary>
        internal string _ControlType;
        internal string _Mask;
        /// <summary>
        /// Public field holding the plain list SQL. The SQLSentence property returns it encrypted,
        /// so code that must execute the statement, such as LoadListvalues, reads this field
        /// directly.
        /// </summary>
        public string _SQlSentence;
        /// <summary>
        /// Plain edit-mode list SQL; when it is not blank, LoadListvalues runs it instead of
        /// _SQlSentence.
        /// </summary>
        public string _SQLEditSentence;
        /// <summary>
        /// Raw filter text. The SQLFilter getter returns it unchanged when offline; online it hands
        /// it to DataManager.GetSqlFilter together with the display field and encrypts the result.
        /// </summary>
        internal string _SQLFilter;
        internal string _SQLValueField;
        internal string _SQLDisplayField;
        internal string _SQLObjectName;
        internal string _SQLViewName;
        /// <summary>
        /// The offline sentence and order-by are exposed unchanged; CloneFrom copies them but the
        /// custom-property constructor does not load them.
        /// </summary>
        internal string _SQLOfflineSentence;
        internal string _SQLOfflineOrderBy;
        internal string _WhereSentence;
        internal string _Label;
        internal bool _locked;
        /// <summary>
        /// DefaultValue can be set publicly, while PersistDefaultValue and IgnoreDBDefaultvalue are
        /// read-only outside the assembly and change only through their internal fields or the copy
        /// methods.
        /// </summary>
        internal string _DefaultValue;
        internal bool _PersistDefaultValue;
        internal OBRIVIA.galriTia.eDBType _DBType;
        internal bool _IgnoreDBDefaultValue;
        /// <summary>
        /// DetachedFromDB has no setter; within this class the flag changes only through
        /// SetDetachedFromDB, the custom-property constructor and the two copy methods.
        /// </summary>
        internal bool _DetachedFromDB;

        //Security search
        internal string _SearchFunction;
        /// <summary>
        /// The search settings are exposed read-only and travel together in the constructor,
        /// SetNewvalues and CloneFrom.
        /// </summary>
        internal string _SearchCollection;
        internal string _SearchWhere;
        internal string _SearchReturnFields;
        internal string _SecurityObject;

        //Allownew
        internal string _AllowNew;
        /// <summary>
        /// The allow-new object name is exposed as AllowNewObject, not under a name matching this
        /// field.
        /// </summary>
        internal string _AllowNewFunction;
        internal string _AllowNewReturnFields;
        internal string _AllowNewDefaults;

        //AllowNewTarget
        internal string _TargetIdAllowNew;

        //Link
        internal string _ObjNameLink;
        /// <summary>
        /// Of the link settings, only TargetIdLink is loaded by the custom-property constructor and
        /// copied by SetNewvalues; the other four move only through CloneFrom or their setters.
        /// </summary>
        internal string _ObjWhereLink;
        internal string _ObjModeLink;
        internal string _PageNameLink;
        internal string _TargetIdLink;

        //OpenAI
        internal string _ChatGPTSettingId;
        
        //Styles
        internal string _Style;
        /// <summary>
        /// When LoadListvalues fails outside test mode, CssClass is overwritten with "Error",
        /// replacing any configured class.
        /// </summary>
        internal string _CSSClass;
        internal string _LabelStyle;
        internal string _LabelCSSClass;
        //DisplayFormat
        internal int _DecimalPlaces;
        internal string _RootPath;
        internal string _FormatString;
        /// <summary>
        /// Raw template text; the Template getter runs it through Translator.TranslateMarker on
        /// every read instead of caching the result.
        /// </summary>
        internal string _DirectTemplate;

        //Tag and Help
        internal string _Tag;
        internal string _HelpId;

        //Validations
        internal bool _IsRequired;
        internal string _IsRequiredMessage;
        /// <summary>
        /// Minimum and maximum are kept as strings with no numeric conversion here; their messages
        /// have setters but the limits themselves are read-only.
        /// </summary>
        internal string _minValue;
        internal string _minValueMessage;
        internal string _maxValue;
        internal string _maxValueMessage;
        /// <summary>
        /// RegExp is exposed raw, while RegExpText is translated in the Message area each time it
        /// is read.
        /// </summary>
        internal string _RegExp;
        internal string _RegExpText;
        /// <summary>
        /// Validator SQL; the SQLValidator getter returns it encrypted online and raw offline.
        /// </summary>
        internal string _SQLValidator;
        internal string _ValidatorMessage;

        //Js Function
        internal string _OnChangeJsFunction;

        //Process
        internal string _OnChangeProcessName;

        /// <summary>
        /// Exposed read-only through HasDependencies; in this class it changes only when CloneFrom
        /// copies it.
        /// </summary>
        internal bool _HasDependencies = false;

        //Dependencies
        internal ArrayList _DependingProperties = new ArrayList();
        /// <summary>
        /// Both lists start empty, so CauseRefresh can read Count on a fresh instance. CloneFrom
        /// assigns the source's list objects rather than copying them, so after a clone both
        /// instances share the same lists.
        /// </summary>
        internal ArrayList _DependingFrom = new ArrayList();
        internal bool _HasDependingProperties = false;

        //Web component
        internal string _PlaceHolder;
        /// <summary>
        /// LoadListvalues overwrites PlaceHolder with the error text when list loading fails
        /// outside test mode.
        /// </summary>
        internal string _WebComponent;
        internal string _OfflineWebComponent;

        //Toolbar
        internal string _IconClass;
        internal string _IconName;
        internal string _ToolbarName;

        //For the separator
        internal string _Separator;

        //Auto increment
        internal bool _AutoIncrement;
        /// <summary>
        /// When not blank, AutoIncrementSentence returns this text as the whole sentence and skips
        /// both built-in queries.
        /// </summary>
        internal string _AutoIncrementFunction;

        //Dependencies
        internal bool _CascadeDependencies;

        //Dropdownvalues
        internal System.Collections.Generic.List<OBRIVIA.Utilities.General.BaseCollection> _Dropdownvalues;

        /// <summary>
        /// Starts as an empty string rather than null, unlike most string fields, so RootPathType
        /// is non-null on a fresh instance.
        /// </summary>
        internal string _RootPathType = "";
        internal int _ImageCompressionType;
        internal int _ImageMaxWidth;
        internal int _ImageMaxHeight;
        /// <summary>
        /// Switches SQLFilter and SQLValidator between raw and encrypted output. No property sets
        /// it, and CloneFrom does not copy it, so a cloned instance keeps its own value.
        /// </summary>
        internal bool _Offline;

        internal string _ExtensionId;
        internal string _Extensions;
        internal bool _Autoselect;
        internal bool _ThrowDependenciesOnInvalid;
        internal string _BarcodeReaders;

        /// <summary>
        /// The permission flags start true and are plain public fields; neither copy method touches
        /// them.
        /// </summary>
        public bool CanView = true;
        public bool CanEdit = true;

        //para combos te pueden dar permisos para sustituir los del objeto
        public bool CanView_ComboObject = true;
        /// <summary>
        /// These defaults are also true, and like the flags above they are not copied by CloneFrom.
        /// </summary>
        public bool CanEdit_ComboObject = true;
        public bool CanInsert_ComboObject = true;


        //Combos que permiten guardar en el objeto origen
        internal bool _ComboAllowSave = false;
        /// <summary>
        /// The combo-save settings are exposed read-only. CloneFrom copies every one of them except
        /// _ComboAllowSave_CanInsert, the only one with a public setter.
        /// </summary>
        internal string _ComboAllowSave_Object;
        internal string _ComboAllowSave_DisplayField;
        internal string _ComboAllowSave_ValueField;
        internal string _ComboAllowSave_Defaults;
        internal bool _ComboAllowSave_WarningMessage;
        internal bool _ComboAllowSave_CanInsert;

        //Custom properties
        internal string _CustomPropName;
        /// <summary>
        /// Exposed read-only; CloneFrom copies this flag and the custom property name, but the
        /// custom-property constructor does not set either.
        /// </summary>
        internal bool _IsCustomControl;

        #region for API 
        /// <summary>
        /// API display settings: values stay hidden by default, and both fields are exposed
        /// read-only and copied by CloneFrom.
        /// </summary>
        internal bool _ShowValuesInApi = false;
        internal string _DescriptionInApi;
        #endregion
        /// <summary>
        /// Leaves every field at its declared default: empty dependency lists, string data type,
        /// permission flags true, blank connection id and RootPathType, null for most other
        /// strings.
        /// </summary>
        public ObjectProperty()
        { }
        /// <summary>
        /// Builds an instance from the first row returned by the GetCustomProperty stored procedure
        /// on "ConfConnectionString", filtered by the given name. If the procedure returns no rows,
        /// the fields stay at their declared defaults. Extra rows are ignored.
        /// </summary>
        public ObjectProperty(string CustomPropertyName)
        {
            // Declared outside the try so the finally block can close it.
            DataManager dbConf = null;

            BaseCollection parametros = new BaseCollection();
            parametros.Add("CustomPropertyName", CustomPropertyName);
            DataTable dt = null;
            try
            {
                dbConf = new DataManager("ConfConnectionString");
                // ExecuteStoredResult reports success as a bool and fills dt through the ref
                // argument. On false, an InvalidOperationException carrying LastException is
                // thrown, which the catch below then wraps, so callers see a LocalizedException
                // for any failure in this block.
                if (dbConf.ExecuteStoredResult("GetCustomProperty", parametros, ref dt))
                {
                    // Only row 0 is read even when the result holds several rows.
                    if (dt.Rows.Count > 0)
                    {
                        // ToString on a DBNull cell yields an empty string, so NULL text columns
                        // become "" rather than null. A column absent from the result set throws
                        // from the row indexer.
                        this._PropertyName = dt.Rows[0]["CustomPropName"].ToString();
                        this._ControlType = dt.Rows[0]["TypeId"].ToString();
                        this._WebComponent = dt.Rows[0]["WebComponent"].ToString();
                        this._OfflineWebComponent = dt.Rows[0]["OfflineWebComponent"].ToString();
                        this._SQlSentence = dt.Rows[0]["SQLSentence"].ToString();
                        this._SQLEditSentence = dt.Rows[0]["SQLEditSentence"].ToString();
                        this._SQLFilter = dt.Rows[0]["SQLFilter"].ToString();
                        this._SQLValueField = dt.Rows[0]["SQLValueField"].ToString();
                        this._SQLDisplayField = dt.Rows[0]["SQLDisplayField"].ToString();
                        this._WhereSentence = dt.Rows[0]["WhereSentence"].ToString();
                        this._Label = dt.Rows[0]["Label"].ToString();
                        // Convert.ToInt32 throws on a DBNull cell, so NULL sizes fail the whole
                        // load instead of defaulting.
                        this._Height = Convert.ToInt32(dt.Rows[0]["Height"]);
                        this._Width = Convert.ToInt32(dt.Rows[0]["Width"]);

                        this._DefaultValue = dt.Rows[0]["Defaultvalue"].ToString();
                        this._PersistDefaultValue = Util.ConvertToBoolean(dt.Rows[0]["PersistDefaultValue"]);
                        this._IgnoreDBDefaultValue = Util.ConvertToBoolean(dt.Rows[0]["IgnoreDBDefaultvalue"]);
                        this._DetachedFromDB = Util.ConvertToBoolean(dt.Rows[0]["DetachedFromDB"]);

                        this._SearchFunction = dt.Rows[0]["SearchFunction"].ToString();
                        this._SearchCollection = dt.Rows[0]["SearchCollection"].ToString();
                        this._SearchWhere = dt.Rows[0]["SearchWhere"].ToString();
                        this._SearchReturnFields = dt.Rows[0]["SearchReturnFields"].ToString();
                        this._SecurityObject = dt.Rows[0]["SecurityObject"].ToString();


                        this._AllowNew = dt.Rows[0]["AllowNew"].ToString();
                        this._AllowNewFunction = dt.Rows[0]["AllowNewFunction"].ToString();
                        this._AllowNewReturnFields = dt.Rows[0]["AllowNewReturnFields"].ToString();
                        this._AllowNewDefaults = dt.Rows[0]["AllowNewDefaults"].ToString();
                        this._TargetIdAllowNew = dt.Rows[0]["TargetIdAllowNew"].ToString();

                        this._TargetIdLink = dt.Rows[0]["TargetIdLink"].ToString();

                        // Guarded with Columns.Contains, so a result set without this column
                        // leaves the field null instead of throwing as the unguarded columns
                        // would.
                        if (dt.Columns.Contains("ChatGPTSettingId"))
                        {
                            this._ChatGPTSettingId = dt.Rows[0]["ChatGPTSettingId"].ToString();
                        }

                        this._Style = dt.Rows[0]["Style"].ToString();
                        this._CSSClass = dt.Rows[0]["CSSClass"].ToString();
                        this._LabelStyle = dt.Rows[0]["LabelStyle"].ToString();
                        this._LabelCSSClass = dt.Rows[0]["LabelCSSClass"].ToString();
                        // Forced to 0 rather than read from the row.
                        this._DecimalPlaces = 0;
                        this._RootPath = dt.Rows[0]["RootPath"].ToString();
                        this._FormatString = dt.Rows[0]["FormatString"].ToString();
                        this._DirectTemplate = dt.Rows[0]["DirectTemplate"].ToString();

                        this._Tag = dt.Rows[0]["Tag"].ToString();
                        this._HelpId = dt.Rows[0]["HelpId"].ToString();

                        this._IsRequired = Util.ConvertToBoolean(dt.Rows[0]["IsRequired"]);
                        this._IsRequiredMessage = dt.Rows[0]["IsRequiredMessage"].ToString();
                        this._minValue = dt.Rows[0]["minvalue"].ToString();
                        this._minValueMessage = dt.Rows[0]["minvalueMessage"].ToString();

                        this._maxValue = dt.Rows[0]["maxvalue"].ToString();
                        this._maxValueMessage = dt.Rows[0]["maxvalueMessage"].ToString();

                        this._RegExp = dt.Rows[0]["RegExp"].ToString();
                        this._RegExpText = dt.Rows[0]["RegExpText"].ToString();
                        this._OnChangeJsFunction = dt.Rows[0]["OnChangeJsFunction"].ToString();
                        this._OnChangeProcessName = dt.Rows[0]["OnChangeProcessName"].ToString();
                        this._PlaceHolder = dt.Rows[0]["PlaceHolder"].ToString();
                        this._Separator = dt.Rows[0]["Separator"].ToString();
                        // A blank value here makes the SQLFilter getter fall back to
                        // "ConfConnectionString", but LoadListvalues passes it to DataManager
                        // unchanged.
                        this._ConnStringId = dt.Rows[0]["ConnStringId"].ToString();

                        this._IconClass = dt.Rows[0]["IconClass"].ToString(); ;
                        this._BarcodeReaders = dt.Rows[0]["BarcodeReaders"].ToString(); ;

                    }
                }
                else
                {
                    throw new InvalidOperationException("Error on GetCustomProperty Stored Procedure.", dbConf.LastException);
                }
            }
            catch (Exception ex)
            {
                // Wraps every failure, including the InvalidOperationException thrown just above,
                // with the original exception kept as the inner one.
                throw new LocalizedException(ex, "Error executing Stored.");
            }
            finally
            {
                // Runs on success and failure alike, so the configuration connection is released
                // after each load.
                dbConf.Close();
            }
        }

        /// <summary>
        /// Set new values on the property, when asign a new validation or searchconfiguration
        /// </summary>
        /// <param name="CustomProperty"></param>
        public void SetNewvalues(ObjectProperty CustomProperty)
        {
            // Copies only part of the source: name, control and web components, some styles,
            // default-value flags, list SQL, required flag, search, allow-new, target ids,
            // on-change handlers and connection id. Layout, label, min and max, regex, links,
            // styles such as Style, and dependency data stay as they were. A null argument raises
            // a NullReferenceException, which is rethrown wrapped.
            try
            {
                // The name is overwritten too, so after the call this instance carries the
                // source's property name.
                this._PropertyName = CustomProperty._PropertyName;
                this._ControlType = CustomProperty._ControlType;
                this._WebComponent = CustomProperty._WebComponent;
                this._OfflineWebComponent = CustomProperty._OfflineWebComponent;
                this._CSSClass = CustomProperty._CSSClass;
                this._LabelCSSClass = CustomProperty._LabelCSSClass;
                this._LabelStyle = CustomProperty._LabelStyle;
                this._PlaceHolder = CustomProperty._PlaceHolder;
                this._DefaultValue = CustomProperty._DefaultValue;
                this._DetachedFromDB = CustomProperty._DetachedFromDB;
                this._IgnoreDBDefaultValue = CustomProperty._IgnoreDBDefaultValue;
                this._PersistDefaultValue = CustomProperty._PersistDefaultValue;
                this._SQLValueField = CustomProperty._SQLValueField;
                this._SQLFilter = CustomProperty._SQLFilter;
                this._SQlSentence = CustomProperty._SQlSentence;
                this._SQLEditSentence = CustomProperty._SQLEditSentence;
                this._DirectTemplate = CustomProperty._DirectTemplate;
                this._IsRequired = CustomProperty._IsRequired;
                this._IsRequiredMessage = CustomProperty._IsRequiredMessage;

                this._SearchFunction = CustomProperty._SearchFunction;
                this._SearchCollection = CustomProperty._SearchCollection;
                this._SearchWhere = CustomProperty._SearchWhere;
                this._SearchReturnFields = CustomProperty._SearchReturnFields;
                this._SecurityObject = CustomProperty._SecurityObject;

                this._AllowNew = CustomProperty._AllowNew;
                this._AllowNewFunction = CustomProperty._AllowNewFunction;
                this._AllowNewReturnFields = CustomProperty._AllowNewReturnFields;
                this._AllowNewDefaults = CustomProperty._AllowNewDefaults;

                this._TargetIdAllowNew = CustomProperty._TargetIdAllowNew;
                this._TargetIdLink = CustomProperty._TargetIdLink;
                this._ChatGPTSettingId = CustomProperty._ChatGPTSettingId;
                this._OnChangeJsFunction = CustomProperty._OnChangeJsFunction;
                this._OnChangeProcessName = CustomProperty._OnChangeProcessName;
                this._ConnStringId = CustomProperty._ConnStringId;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error setting new values.");
            }
        }

        /// <summary>
        /// Returns SQL text for the caller to execute, not the key value itself. A non-blank custom
        /// function wins, then newid() for UniqueIdentifier columns, otherwise a max-plus-one query
        /// on this column.
        /// </summary>
        public string AutoIncrementSentence(DataManager dm, string schema)
        {
            try
            {
                string autoincrementsentence;

                if (Util.IsBlank(this._AutoIncrementFunction))
                {
                    if (DataTypeSQL == SqlDbType.UniqueIdentifier)
                    {
                        // The format string has no placeholders, so the text comes back unchanged.
                        autoincrementsentence = string.Format("select newid()");
                    }
                    else
                    {
                        // With square-bracket quotes, Name "Id" gives "select isnull(max( [Id]
                        // ),0)+1 as ID from" followed by the quoted table. An empty table yields
                        // 1, and a highest existing value of 41 yields 42.
                        autoincrementsentence = string.Format("select isnull(max( {0} ),0)+1 as ID from {1}", dm.OpenQuote + this.Name + dm.CloseQuote, dm.QuoteName(this.TableName, schema, ""));
                    }

                }
                else
                {
                    autoincrementsentence = this._AutoIncrementFunction;
                }
                return autoincrementsentence;
            }
            catch (Exception ex)
            {
                // Any failure, for example a null DataManager, surfaces wrapped in a
                // LocalizedException.
                throw new LocalizedException(ex, "Error obtaining auto increment value");
            }
        }

        /// <summary>
        /// Returns false for separator and placeholder controls, compared case-insensitively, and
        /// true for every other control type.
        /// </summary>
        public bool IsValuableType()
        {
            // ControlType must not be null here, or ToLower throws a NullReferenceException.
            if (ControlType.ToLower() == "separator")
            {
                return false;
            }
            if (ControlType.ToLower() == "placeholder")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clone a propertie
        /// </summary>
        /// <param name="aRepPropiedad"></param>
        public void CloneFrom(ObjectProperty aRepPropiedad)
        {
            // Copies nearly every field from the source. Left untouched are _Key, _Offline,
            // _Dropdownvalues, _ComboAllowSave_CanInsert and the public permission flags. There is
            // no null check, so a null source throws on the first assignment.
            this._PropertyName = aRepPropiedad._PropertyName;
            this._PositionX = aRepPropiedad._PositionX;
            this._PositionY = aRepPropiedad._PositionY;
            this._Width = aRepPropiedad._Width;
            this._Height = aRepPropiedad._Height;
            this._Hide = aRepPropiedad._Hide;
            this._ClientReadOnly = aRepPropiedad._ClientReadOnly;
            this._FormDisplay = aRepPropiedad._FormDisplay;
            this._SearchTypes = aRepPropiedad._SearchTypes;
            this._DefaultSearchType = aRepPropiedad._DefaultSearchType;
            this._ControlType = aRepPropiedad._ControlType;
            this._Mask = aRepPropiedad._Mask;
            this._SQlSentence = aRepPropiedad._SQlSentence;
            this._SQLEditSentence = aRepPropiedad._SQLEditSentence;
            this._SQLFilter = aRepPropiedad._SQLFilter;
            this._SQLValueField = aRepPropiedad._SQLValueField;
            this._SQLDisplayField = aRepPropiedad._SQLDisplayField;
            this._SQLObjectName = aRepPropiedad._SQLObjectName;
            this._SQLViewName = aRepPropiedad._SQLViewName;
            this._SQLOfflineSentence = aRepPropiedad._SQLOfflineSentence;
            this._SQLOfflineOrderBy = aRepPropiedad._SQLOfflineOrderBy;
            this._WhereSentence = aRepPropiedad._WhereSentence;
            this._Label = aRepPropiedad._Label;
            this._locked = aRepPropiedad._locked;
            this._DefaultValue = aRepPropiedad._DefaultValue;
            this._PersistDefaultValue = aRepPropiedad._PersistDefaultValue;
            this._IgnoreDBDefaultValue = aRepPropiedad._IgnoreDBDefaultValue;
            this._DetachedFromDB = aRepPropiedad._DetachedFromDB;

            this._SearchFunction = aRepPropiedad._SearchFunction;
            this._SearchCollection = aRepPropiedad._SearchCollection;
            this._SearchWhere = aRepPropiedad._SearchWhere;
            this._SearchReturnFields = aRepPropiedad._SearchReturnFields;
            this._SecurityObject = aRepPropiedad._SecurityObject;

            this._AllowNew = aRepPropiedad._AllowNew;
            this._AllowNewFunction = aRepPropiedad._AllowNewFunction;
            this._AllowNewReturnFields = aRepPropiedad._AllowNewReturnFields;
            this._AllowNewDefaults = aRepPropiedad._AllowNewDefaults;

            this._ObjNameLink = aRepPropiedad._ObjNameLink;
            this._ObjWhereLink = aRepPropiedad._ObjWhereLink;
            this._ObjModeLink = aRepPropiedad._ObjModeLink;
            this._PageNameLink = aRepPropiedad._PageNameLink;

            this._TargetIdAllowNew = aRepPropiedad._TargetIdAllowNew;
            this._TargetIdLink = aRepPropiedad._TargetIdLink;

            this._ChatGPTSettingId = aRepPropiedad._ChatGPTSettingId;

            this._Style = aRepPropiedad._Style;
            this._CSSClass = aRepPropiedad._CSSClass;
            this._LabelStyle = aRepPropiedad._LabelStyle;
            this._LabelCSSClass = aRepPropiedad._LabelCSSClass;
            this._DecimalPlaces = aRepPropiedad._DecimalPlaces;
            this._RootPath = aRepPropiedad._RootPath;
            this._FormatString = aRepPropiedad._FormatString;
            this._DirectTemplate = aRepPropiedad._DirectTemplate;

            this._Tag = aRepPropiedad._Tag;
            this._HelpId = aRepPropiedad._HelpId;

            this._ConnStringId = aRepPropiedad._ConnStringId;

            this._IsRequired = aRepPropiedad._IsRequired;
            this._IsRequiredMessage = aRepPropiedad._IsRequiredMessage;
            this._minValue = aRepPropiedad._minValue;
            this._minValueMessage = aRepPropiedad._minValueMessage;
            this._maxValue = aRepPropiedad._maxValue;
            this._maxValueMessage = aRepPropiedad._maxValueMessage;

            this._RegExp = aRepPropiedad._RegExp;
            this._RegExpText = aRepPropiedad._RegExpText;
            this._SQLValidator = aRepPropiedad._SQLValidator;
            this._ValidatorMessage = aRepPropiedad._ValidatorMessage;
            this._OnChangeJsFunction = aRepPropiedad._OnChangeJsFunction;
            this._OnChangeProcessName = aRepPropiedad._OnChangeProcessName;

            this._PlaceHolder = aRepPropiedad._PlaceHolder;
            this._WebComponent = aRepPropiedad._WebComponent;
            this._OfflineWebComponent = aRepPropiedad._OfflineWebComponent;

            this._IconClass = aRepPropiedad._IconClass;
            this._IconName = aRepPropiedad._IconName;
            this._ToolbarName = aRepPropiedad._ToolbarName;

            this._Separator = aRepPropiedad._Separator;
            this._AutoIncrement = aRepPropiedad._AutoIncrement;
            this._AutoIncrementFunction = aRepPropiedad._AutoIncrementFunction;

            this._CascadeDependencies = aRepPropiedad._CascadeDependencies;
            this._RootPathType = aRepPropiedad._RootPathType;

            this._ObjectName = aRepPropiedad._ObjectName;

            this._HasDefinition = aRepPropiedad._HasDefinition;

            this._DataType = aRepPropiedad._DataType;
            this._DataTypeSQL = aRepPropiedad._DataTypeSQL;

            this._MaxNumOfChars = aRepPropiedad._MaxNumOfChars;
            this._TableName = aRepPropiedad._TableName;

            this.DropDownRows = aRepPropiedad.DropDownRows;

            this._DBType = aRepPropiedad._DBType;

            // Reference assignment: both instances now share the same dependency lists, so adding
            // to one adds to the other.
            this._DependingProperties = aRepPropiedad._DependingProperties;
            this._DependingFrom = aRepPropiedad._DependingFrom;

            this._ImageCompressionType = aRepPropiedad._ImageCompressionType;
            this._ImageMaxWidth = aRepPropiedad._ImageMaxWidth;
            this._ImageMaxHeight = aRepPropiedad._ImageMaxHeight;
            this._ExtensionId = aRepPropiedad._ExtensionId;
            this._Extensions = aRepPropiedad._Extensions;

            this._HasDependencies = aRepPropiedad._HasDependencies;
            this._HasDependingProperties = aRepPropiedad._HasDependingProperties;
            this._Autoselect = aRepPropiedad._Autoselect;
            this._ThrowDependenciesOnInvalid = aRepPropiedad._ThrowDependenciesOnInvalid;

            this._BarcodeReaders = aRepPropiedad._BarcodeReaders;

            this._ComboAllowSave = aRepPropiedad._ComboAllowSave;
            this._ComboAllowSave_Object = aRepPropiedad._ComboAllowSave_Object;
            this._ComboAllowSave_DisplayField = aRepPropiedad._ComboAllowSave_DisplayField;
            this._ComboAllowSave_ValueField = aRepPropiedad._ComboAllowSave_ValueField;
            this._ComboAllowSave_Defaults = aRepPropiedad._ComboAllowSave_Defaults;
            this._ComboAllowSave_WarningMessage = aRepPropiedad._ComboAllowSave_WarningMessage;


            this._CustomPropName = aRepPropiedad._CustomPropName;
            this._IsCustomControl = aRepPropiedad._IsCustomControl;

            this._ShowValuesInApi = aRepPropiedad._ShowValuesInApi;
            this._DescriptionInApi = aRepPropiedad._DescriptionInApi;

        }

        

        #region Atributos

        public bool Key
        {
            get { return _Key; }
            set { _Key = value; }
        }
        public string ObjectName
        {
            get { return _ObjectName; }
            set { _ObjectName = value; }
        }

        /// <summary>
        /// Read-only: callers cannot mark a property as defined through this API.
        /// </summary>
        public bool HasDefinition
        {
            get { return _HasDefinition; }
        }

        /// <summary>
        /// Maps to _PropertyName; the constructor, SetNewvalues and CloneFrom all write that field.
        /// </summary>
        public string Name
        {
            get { return _PropertyName; }
            set { _PropertyName = value; }
        }
        public int PositionX
        {
            get { return _PositionX; }
            set { _PositionX = value; }
        }
        public int PositionY
        {
            get { return _PositionY; }
            set { _PositionY = value; }
        }
        public int Width
        {
            get { return _Width; }
            set { _Width = value; }
        }
        public int Height
        {
            get { return _Height; }
            set { _Height = value; }
        }
        public bool ClientReadOnly
        {
            get { return _ClientReadOnly; }
            set { _ClientReadOnly = value; }
        }
        public bool FormDisplay
        {
            get { return _FormDisplay; }
            set { _FormDisplay = value; }
        }
        public bool Hide
        {
            get { return _Hide; }
            set { _Hide = value; }
        }
        public string ControlType
        {
            get { return _ControlType; }
            set { _ControlType = value; }
        }
        public string DefaultSearchType
        {
            get { return _DefaultSearchType; }
            set { _DefaultSearchType = value; }
        }
        public string SearchTypes
        {
            get { return _SearchTypes; }
            set { _SearchTypes = value; }
        }
        /// <summary>
        /// No setter; the mask changes only through the internal field or CloneFrom.
        /// </summary>
        public string Mask
        {
            get { return _Mask; }
        }
        /// <summary>
        /// Reads return encrypted text, with a new Encryption object built on each read, while
        /// writes store plain text. Reading this value and assigning it back therefore stores
        /// ciphertext.
        /// </summary>
        public string SQLSentence
        {
            get { return (new Encryption().Encrypt(_SQlSentence)); }
            set { _SQlSentence = value; }
        }
        /// <summary>
        /// No setter. A blank edit sentence yields "" instead of being encrypted.
        /// </summary>
        public string SQLEditSentence
        {
            get
            {
                Encryption encrypter = new Encryption();
                if (Util.IsBlank(_SQLEditSentence))
                {
                    return "";
                }
                return (encrypter.Encrypt(_SQLEditSentence));
            }
        }
        /// <summary>
        /// Offline, the raw filter is returned, or "" when blank. Online, the encrypted output of
        /// DataManager.GetSqlFilter is returned. The DataManager is built before the offline test,
        /// on every read.
        /// </summary>
        public string SQLFilter
        {
            get
            {
                // A blank connection id falls back to the configuration connection string.
                DataManager dm = new DataManager(Util.IsBlank(_ConnStringId) ? "ConfConnectionString" : _ConnStringId);
                Encryption encrypter = new Encryption();
                if (_Offline)
                {
                    if (!Util.IsBlank(_SQLFilter))
                    {
                        return _SQLFilter;
                    }
                }
                else
                {
                    return (encrypter.Encrypt(dm.GetSqlFilter(_SQLFilter, _SQLDisplayField)));
                }

                return "";
            }
        }

        public string SQLDisplayField
        {
            get { return _SQLDisplayField; }
        }
        public string SQLValueField
        {
            get { return _SQLValueField; }
        }
        public string SQLObjectName
        {
            get { return _SQLObjectName; }
        }
        public string SQLViewName
        {
            get { return _SQLViewName; }
        }
        public string SQLOfflineSentence
        {
            get { return _SQLOfflineSentence; }
        }
        public string SQLOfflineOrderBy
        {
            get { return _SQLOfflineOrderBy; }
        }
        public string WhereSentence
        {
            get { return _WhereSentence; }
        }
        public string Label
        {
            get { return _Label; }
            set { _Label = value; }
        }

        /// <summary>
        /// Returns the same raw _Label as Label; neither getter applies translation.
        /// </summary>
        public string OriginalLabel
        {
            get
            {
                return _Label;
            }
        }

        public bool Locked
        {
            get { return _locked; }
            set { _locked = value; }
        }
        public string DefaultValue
        {
            get { return _DefaultValue; }
            set { _DefaultValue = value; }
        }
        public bool PersistDefaultValue
        {
            get { return _PersistDefaultValue; }
        }
        /// <summary>
        /// The property name's casing differs from the field's; both refer to the same flag.
        /// </summary>
        public bool IgnoreDBDefaultvalue
        {
            get { return _IgnoreDBDefaultValue; }
        }
        public bool DetachedFromDB
        {
            get
            {
                return _DetachedFromDB;
            }
        }
        public string SearchFunction
        {
            get { return _SearchFunction; }
        }
        public string SearchCollection
        {
            get { return _SearchCollection; }
        }
        public string SearchWhere
        {
            get { return _SearchWhere; }
        }
        public string SearchReturnFields
        {
            get { return _SearchReturnFields; }
        }
        public string SecurityObject
        {
            get { return _SecurityObject; }
        }
        public string AllowNewObject
        {
            get { return _AllowNew; }
        }
        public string AllowNewFunction
        {
            get { return _AllowNewFunction; }
        }
        public string AllowNewReturnFields
        {
            get { return _AllowNewReturnFields; }
        }
        public string AllowNewDefaults
        {
            get { return _AllowNewDefaults; }
        }
        public string ObjNameLink
        {
            get { return _ObjNameLink; }
            set { _ObjNameLink = value; }
        }
        public string ObjWhereLink
        {
            get { return _ObjWhereLink; }
            set { _ObjWhereLink = value; }
        }
        public string ObjModeLink
        {
            get { return _ObjModeLink; }
            set { _ObjModeLink = value; }
        }
        public string PageNameLink
        {
            get { return _PageNameLink; }
            set { _PageNameLink = value; }
        }
        public string TargetIdLink
        {
            get { return _TargetIdLink; }
            set { _TargetIdLink = value; }
        }
        public string TargetIdAllowNew
        {
            get { return _TargetIdAllowNew; }
            set { _TargetIdAllowNew = value; }
        }
        public string ChatGPTSettingId
        {
            get { return _ChatGPTSettingId; }
            set { _ChatGPTSettingId = value; }
        }
        public string Style
        {
            get { return _Style; }
            set { _Style = value; }
        }
        public string CssClass
        {
            get { return _CSSClass; }
            set { _CSSClass = value; }
        }
        public string LabelStyle
        {
            get { return _LabelStyle; }
            set { _LabelStyle = value; }
        }
        public string LabelCssClass
        {
            get { return _LabelCSSClass; }
            set { _LabelCSSClass = value; }
        }
        public int DecimalPlaces
        {
            get { return _DecimalPlaces; }
        }
        public string RootPath
        {
            get { return _RootPath; }
        }
        public string FormatString
        {
            get { return _FormatString; }
        }
        /// <summary>
        /// Translated on each read; the stored template is never changed.
        /// </summary>
        public string Template
        {
            get
            {
                Translator t = new Translator();

                return (t.TranslateMarker(_DirectTemplate));
            }
        }
        public string Tag
        {
            get { return _Tag; }
            set { _Tag = value; }
        }

        public string HelpId
        {
            get { return _HelpId; }
            set { _HelpId = value; }
        }

        public string ConnStringId
        {
            get { return _ConnStringId; }
            set { _ConnStringId = value; }
        }

        public bool IsRequired
        {
            get { return _IsRequired; }
            set { _IsRequired = value; }
        }
        public string IsRequiredMessage
        {
            get { return _IsRequiredMessage; }
            set { _IsRequiredMessage = value; }
        }
        public string MinValue
        {
            get { return _minValue; }
        }
        public string MaxValue
        {
            get { return _maxValue; }
        }
        public string MinValueMessage
        {
            get { return _minValueMessage; }
            set { _minValueMessage = value; }
        }
        public string MaxValueMessage
        {
            get { return _maxValueMessage; }
            set { _maxValueMessage = value; }
        }
        public string RegExp
        {
            get { return _RegExp; }
        }
        public string Separator
        {
            get { return _Separator; }
        }
        public bool AutoIncrement
        {
            get { return _AutoIncrement; }
        }
        public string AutoIncrementFunction
        {
            get { return _AutoIncrementFunction; }
        }

        /// <summary>
        /// The getter translates the stored text as a message, and the setter stores whatever it is
        /// given, so the two are not symmetric.
        /// </summary>
        public string RegExpText
        {
            get
            {
                Translator t = new Translator();
                return (t.Translate(_RegExpText, OBRIVIA.Localization.eTranslation_Areas.Message));
            }
            set
            {
                _RegExpText = value;
            }
        }
        /// <summary>
        /// Offline, the raw validator is returned. Online, it is encrypted when not blank, and
        /// blank yields "".
        /// </summary>
        public string SQLValidator
        {
            get
            {
                if (this._Offline)
                {
                    // A null validator becomes "" so callers never receive null offline.
                    return (this._SQLValidator ?? "");
                }
                Encryption encrypter = new Encryption();

                if (!Util.IsBlank(_SQLValidator))
                {
                    return (encrypter.Encrypt(_SQLValidator).ToString());
                }
                return "";
            }
        }
        public string ValidatorMessage
        {
            get
            {
                return _ValidatorMessage;
            }
            set
            {
                _ValidatorMessage = value;
            }
        }

        public string OnChangeProcessName
        {
            get { return _OnChangeProcessName; }
            set { _OnChangeProcessName = value; }
        }

        public string PlaceHolder
        {
            get { return _PlaceHolder; }
            set { _PlaceHolder = value; } 
        }

        public string OnChangeJsFunction
        {
            get { return _OnChangeJsFunction; }
        }
        public int MaxNumOfChars
        {
            get { return _MaxNumOfChars; }
        }
        public string TableName
        {
            get { return _TableName; }
            set { _TableName = value; }
        }
        /// <summary>
        /// The setter accepts null, after which CauseRefresh throws when it reads Count.
        /// </summary>
        public ArrayList DependingProperties
        {
            get { return _DependingProperties; }
            set { _DependingProperties = value; }
        }
        /// <summary>
        /// True when there is at least one depending property or an on-change process. Zero
        /// dependents with a blank process gives false. Zero dependents with process "Recalc" gives
        /// true.
        /// </summary>
        public bool CauseRefresh
        {
            get { return ((_DependingProperties.Count == 0 && Util.IsBlank(OnChangeProcessName)) ? false : true); }
        }
        public ArrayList DependingFrom
        {
            get { return _DependingFrom; }
            set { _DependingFrom = value; }
        }
        public eDBType DBType
        {
            get { return _DBType; }
            set { _DBType = value; }
        }
        /// <summary>
        /// Virtual, so subclasses can override it. Returns the full type name, e.g. "System.Int32"
        /// for typeof(int).
        /// </summary>
        public virtual string DataType
        {
            get { return (_DataType.ToString()); }
        }
        public SqlDbType DataTypeSQL
        {
            get { return (_DataTypeSQL); }
        }
        public string WebComponent
        {
            get { return _WebComponent; }
        }

        public string OfflineWebComponent
        {
            get { return (_OfflineWebComponent); }
        }

        public string IconClass
        {
            get { return _IconClass; }
        }
        public string IconName
        {
            get { return _IconName; }
        }
        public string ToolbarName
        {
            get { return _ToolbarName; }
        }

        /// <summary>
        /// Null until LoadListvalues succeeds for a list-type control or a caller assigns it.
        /// </summary>
        public List<BaseCollection> DropDownValues
        {
            get { return _Dropdownvalues; }
            set { _Dropdownvalues = value; }
        }

        public string RootPathType
        {
            get { return _RootPathType; }
            set { _RootPathType = value; }
        }
        public bool CascadeDependencies
        {
            get { return _CascadeDependencies; }
            set { _CascadeDependencies = value; }
        }
        public int ImageCompressionType
        {
            get { return (_ImageCompressionType); }
            set { _ImageCompressionType = value; }

        }
        public int ImageMaxWidth
        {
            get { return (_ImageMaxWidth); }
            set { _ImageMaxWidth = value; }
        }
        public int ImageMaxHeight
        {
            get { return (_ImageMaxHeight); }
            set { _ImageMaxHeight = value; }
        }

        public string ExtensionId
        {
            get { return _ExtensionId; }
        }
        public string Extensions
        {
            get { return _Extensions; }
        }
        public bool Autoselect
        {
            get { return _Autoselect; }
        }
        public bool HasDependencies
        {
            get { return (_HasDependencies); }
        }
        public bool HasDependingProperties
        {
            get { return (_HasDependingProperties); }
        }
        public bool ThrowDependenciesOnInvalid
        {
            get { return (_ThrowDependenciesOnInvalid); }
        }
        public string BarcodeReaders
        {
            get { return (_BarcodeReaders); }
        }

        public bool ComboAllowSave
        {
            get
            {
                return _ComboAllowSave;
            }
        }
        public string ComboAllowSave_Object
        {
            get
            {
                return _ComboAllowSave_Object;
            }
        }
        public string ComboAllowSave_DisplayField
        {
            get
            {
                return _ComboAllowSave_DisplayField;
            }
        }
        public string ComboAllowSave_ValueField
        {
            get
            {
                return _ComboAllowSave_ValueField;
            }
        }
        public string ComboAllowSave_Defaults
        {
            get
            {
                return _ComboAllowSave_Defaults;
            }
        }
        public bool ComboAllowSave_WarningMessage
        {
            get
            {
                return _ComboAllowSave_WarningMessage;
            }
        }
        /// <summary>
        /// The only combo-save setting with a setter, and the one CloneFrom leaves out.
        /// </summary>
        public bool ComboAllowSave_CanInsert
        {
            get
            {
                return _ComboAllowSave_CanInsert;
            }
            set
            {
                _ComboAllowSave_CanInsert = value;
            }
        }

        public string CustomPropName
        {
            get { return _CustomPropName; }
        }
        public bool IsCustomControl
        {
            get { return _IsCustomControl; }
        }
        public string DescriptionInApi
        { get { return _DescriptionInApi; } }
        public bool ShowValuesInApi
        {
            get { return _ShowValuesInApi; }
        }
        #endregion

        /// <summary>
        /// Fills DropDownValues for combo, dbcombo, check-multi, radio and multicombo controls and
        /// does nothing for other types. Outside test mode, failures are not thrown; they mark the
        /// property with an error class and placeholder text instead.
        /// </summary>
        public void LoadListvalues(OBRIVIA.Configuration.Tokens.ConfToken aconftoken)
        {

            DataManager dm = null;
            System.Data.DataTable dt = null;
            string sqlSent = "";
            System.Collections.Generic.List<BaseCollection> err = new System.Collections.Generic.List<BaseCollection>();

            // Read before the try, so a failure resolving the profile propagates instead of
            // becoming the error placeholder.
            int defDropDownRows = aconftoken.UserSecurity.Profile.ActiveInterface().DefaultDropDownRows;
           

            try
            {
                // Case-sensitive comparison, unlike IsValuableType.
                if (_ControlType == "combo" || _ControlType == "dbcombo" || _ControlType == "check-multi" || _ControlType == "radio" || _ControlType == "multicombo")
                {
                    // These checks throw inside the try, so outside test mode they end in the
                    // error placeholder like any other failure, naming the object and property.
                    if (Util.IsBlank(SQLSentence))
                    {
                        throw new LocalizedException("SQL Sentence can't be blank. Object {0} Property {1}", new string[] { _ObjectName, _PropertyName });
                    }

                    if (Util.IsBlank(SQLValueField))
                    {
                        throw new LocalizedException("SQL value Field can't be blank. Object {0} Property {1}", new string[] { _ObjectName, _PropertyName });
                    }

                    if (Util.IsBlank(SQLDisplayField))
                    {
                        throw new LocalizedException("SQL Display Field can't be blank. Object {0} Property {1}", new string[] { _ObjectName, _PropertyName });
                    }

                    // The plain fields are used here, not the encrypting getters; a non-blank edit
                    // sentence takes precedence.
                    sqlSent = _SQlSentence;
                    if (!Util.IsBlank(_SQLEditSentence))
                    {
                        sqlSent = _SQLEditSentence;
                    }

                    //reemplazamos campos del usermgr
                    sqlSent = (aconftoken.UserSecurity.ParseDefaultVars(sqlSent));


                    // The connection id is passed as stored, without the fallback that SQLFilter
                    // applies to a blank id.
                    dm = new DataManager(_ConnStringId);
                    if (_ControlType == "dbcombo" || _ControlType=="multicombo")
                    {

                        // The assignment persists on the instance, so later calls keep this value
                        // even if the profile default changes.
                        if (this.DropDownRows == 0)//Si no se ha especificado le aplicamos el del perfill
                        {
                            this.DropDownRows = defDropDownRows;
                        }

                        // For example, with DropDownRows at 0 and a profile default of 50, the
                        // field becomes 50 and the query is called with 0 and 50.
                        dt = dm.DataTable(sqlSent, 0, DropDownRows);
                    }
                    else
                    {
                        // The other list types run the query without a row limit.
                        dt = dm.DataTable(sqlSent);
                    }
                    // The previous list is replaced only when the query and conversion succeed.
                    _Dropdownvalues = SQLUtilities.DataTableToList(dt, aconftoken);

                }




            }
            catch (Exception ex)
            {

                // The message includes the sentence after variable substitution, or "" if the
                // failure happened before it was assigned.
                string errorMessage = String.Format("Error loading List for Object {0} Property {1} and SQL sentence {2}", ObjectName, Name, sqlSent);
                // In test mode the failure is rethrown with the original exception as the inner
                // one.
                if (((ICurrent)OBRIVIA.ServiceProvider.GetService(typeof(ICurrent))).IsTest)
                {
                    throw new InvalidOperationException(errorMessage, ex);
                }
                else
                {
                    BaseCollection err1 = new BaseCollection();
                    err1.Add("Key", "0");
                    err1.Add("value", errorMessage);
                    err.Add(err1);

                    // Outside test mode nothing is thrown; the error shows through CssClass and
                    // PlaceHolder, and DropDownValues keeps its previous value, which is null if
                    // never loaded.
                    this.CssClass = "Error";
                    this.PlaceHolder = errorMessage;
                }

            }
            finally
            {
                // Null checks are needed because either object may not have been created when the
                // failure occurred.
                if (dm != null)
                {
                    dm.Close();
                }
                if (dt != null)
                {
                    // Disposed only after DataTableToList has built the list.
                    dt.Dispose();
                }

            }
        }

        /// <summary>
        /// One-way switch: DetachedFromDB has no setter, and nothing in this class clears the flag
        /// except the copy methods and the custom-property constructor.
        /// </summary>
        public void SetDetachedFromDB()
        {
            this._DetachedFromDB = true;
        }
    }
}
