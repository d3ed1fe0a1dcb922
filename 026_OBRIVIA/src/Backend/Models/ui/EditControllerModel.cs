/*
 * Nested property-only classes carry template requests, combo lookups, layout changes, new fields
 * and per-property dependency rules. None has logic or validation, so strings start null, numbers
 * zero and flags false until a caller or deserializer sets them. Several repeat the ObjectName,
 * ProcessName and ReportName trio, and the two save-config shapes nest arrays of helper records
 * that carry SQL text and value lists.
 */
using System;
using System.Collections.Generic;
using OBRIVIA.Utilities.General;

namespace OBRIVIA.Backend.Models.ui
{
    public class EditControllerModel
    {
        public EditControllerModel() { }


        /// <summary>
        /// Defaults is an array of KeyValuePairs, null unless sent; Clone is false by default, so
        /// omitting it yields false.
        /// </summary>
        public class GetEditTemplate
        {
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public string ModuleName { get; set; }
            public KeyValuePairs[] Defaults { get; set; }
            public string TemplateId { get; set; }
            public bool Clone { get; set; }
        }

        /// <summary>
        /// Same object, where and module fields as the edit template plus a ReportName;
        /// GetProcessParamsTemplate below swaps ReportName for ProcessName.
        /// </summary>
        public class GetReportParamsTemplate
        {
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public string ModuleName { get; set; }
            public string ReportName { get; set; }
            public KeyValuePairs[] Defaults { get; set; }
        }

        public class GetProcessParamsTemplate
        {
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public string ModuleName { get; set; }
            public string ProcessName { get; set; }
            public KeyValuePairs[] Defaults { get; set; }
        }

        /// <summary>
        /// Page is a non-nullable int, so an omitted page arrives as 0; Value is a string here,
        /// unlike GetComboText where it is object.
        /// </summary>
        public class GetComboData
        {
            public string Mode { get; set; }
            public string ObjectName { get; set; }
            public string PropertyName { get; set; }
            public string CryptedSql { get; set; }
            public string CryptedFilter { get; set; }
            public string Value { get; set; }
            public int Page { get; set; }
            public string AdditionalWhere { get; set; }
        }

        public class GetComboText
        {
            public string Mode { get; set; }
            public string ObjectName { get; set; }
            public string PropertyName { get; set; }
            public string CryptedSql { get; set; }
            public string CryptedFilter { get; set; }
            /// <summary>
            /// Typed as Object so any value or reference fits; a number such as 5 comes back as
            /// object and must be cast or converted by whatever reads it.
            /// </summary>
            public Object Value { get; set; }
            public int Page { get; set; }
            public string AdditionalWhere { get; set; }
            /// <summary>
            /// SQLValueField is the only member GetComboText adds over GetComboData.
            /// </summary>
            public string SQLValueField { get; set; }
        }

        /// <summary>
        /// Looks up by a named view and a value field rather than by property name; all four
        /// members are strings.
        /// </summary>
        public class GetComboTextByView
        {
            public string ObjectName { get; set; }
            public string ViewName { get; set; }
            public string ValueField { get; set; }
            public string Value { get; set; }
        }

        public class GetComboDataView
        {
            public string ObjectName { get; set; }
            public string ViewName { get; set; }
            public string DisplayField { get; set; }
            public string Value { get; set; }
            public int Page { get; set; }
            /// <summary>
            /// PageSize is nullable, so null (not sent) can be told apart from an explicit 0, while
            /// Page falls back to 0 when omitted; HasSecurityObject defaults to false.
            /// </summary>
            public int? PageSize { get; set; }
            public string AdditionalWhere { get; set; }
            public string SQLFilter { get; set; }
            public string CnnString { get; set; }
            public bool HasSecurityObject { get; set; }
        }

        /// <summary>
        /// Carries a batch: one Mode plus an array of PropertyResize entries, null when nothing is
        /// sent.
        /// </summary>
        public class ResizeProperties
        {
            public string Mode { get; set; }
            public PropertyResize[] Properties { get; set; }
        }

        /// <summary>
        /// Serializable lets runtime formatters that work on fields handle this type; the explicit
        /// backing fields behave like auto-properties, each getter returning what its setter
        /// stored.
        /// </summary>
        [Serializable]
        public class PropertyResize
        {
            private string _Name;
            private string _PropertyName;
            /// <summary>
            /// Position and size are plain ints with no range check, so negative or zero values are
            /// stored as given, and an omitted one stays 0.
            /// </summary>
            private int _PositionX;
            private int _PositionY;
            private int _Width;
            private int _Height;
            public string Name
            {
                get => _Name;
                set => _Name = value;
            }
            public string PropertyName
            {
                get => _PropertyName;
                set => _PropertyName = value;
            }
            public int PositionX
            {
                get => _PositionX;
                set => _PositionX = value;
            }
            public int PositionY
            {
                get => _PositionY;
                set => _PositionY = value;
            }
            public int Width
            {
                get => _Width;
                set => _Width = value;
            }
            public int Height
            {
                get => _Height;
                set => _Height = value;
            }
        }

        /// <summary>
        /// Same four members as InsertPlaceHolder; Above is an int that stays 0 when omitted.
        /// </summary>
        public class InsertSeparator
        {
            public string Mode { get; set; }
            public string Name { get; set; }
            public string PropertyName { get; set; }
            public int Above { get; set; }
        }

        public class InsertPlaceHolder
        {
            public string Mode { get; set; }
            public string Name { get; set; }
            public string PropertyName { get; set; }
            public int Above { get; set; }
        }

        public class GetNewProperties
        {
            public string ObjectName { get; set; }
        }

        /// <summary>
        /// FieldType is a bare int, so any number is accepted and its meaning rests with the
        /// reader.
        /// </summary>
        public class AddNewFields
        {
            public string ObjectName { get; set; }
            public string FieldName { get; set; }
            public int FieldType { get; set; }
            public string TableName { get; set; }
        }

        public class AddNewDetachedProperty
        {
            public string ObjectName { get; set; }
            public string PropertyName { get; set; }
            public string PropertyLabel { get; set; }
        }

        public class AddNewProperties
        {
            public string ObjectName { get; set; }
            public string[] Properties { get; set; }
        }

        /// <summary>
        /// Widest dependency request: object, process and report names, IsNew and IsView flags both
        /// false by default, and the current property values as key-value pairs.
        /// </summary>
        public class ProcessAllDependencies
        {
            public string ObjectName { get; set; }
            public string ProcessName { get; set; }

            public string ReportName { get; set; }
            
            public bool IsNew { get; set; }
            public bool IsView { get; set; }
            public KeyValuePairs[] Properties { get; set; }
        }

        public class ProcessAllListDependencies
        {
            /// <summary>
            /// The list is not initialized, so it stays null unless a caller or deserializer
            /// assigns one; each entry pairs a row id with its own values.
            /// </summary>
            public List<ObjectRowDependencyHelper> ObjectRowDependency { get; set; }
        }

        /// <summary>
        /// Per-row counterpart of ProcessAllDependencies: RowId keeps entries apart, and it drops
        /// ProcessName, ReportName and IsView.
        /// </summary>
        public class ObjectRowDependencyHelper
        {
            public string RowId { get; set; }
            public string ObjectName { get; set; }
            public bool IsNew { get; set; }
            public KeyValuePairs[] Properties { get; set; }
        }

        /// <summary>
        /// Same members as ValidateProperty below: object, process, report and property names plus
        /// the current values.
        /// </summary>
        public class ProcessDependencies
        {
            public string ObjectName { get; set; }
            public string ProcessName { get; set; }

            public string ReportName { get; set; }
            public string PropertyName { get; set; }
            public KeyValuePairs[] Properties { get; set; }
        }

        /// <summary>
        /// Filter variant keyed by SearchId, with PropertyObjectName held alongside ObjectName.
        /// </summary>
        public class ProcessFilterDependencies
        {
            public string SearchId { get; set; }
            public string ObjectName { get; set; }
            public string PropertyObjectName { get; set; }
            public string PropertyName { get; set; }
            public KeyValuePairs[] Properties { get; set; }
        }

        public class ValidateProperty
        {
            public string ObjectName { get; set; }
            public string ProcessName { get; set; }

            public string ReportName { get; set; }
            public string PropertyName { get; set; }
            public KeyValuePairs[] Properties { get; set; }
        }

        /// <summary>
        /// Dependencies is an array of DependencyHelper records; it is null when omitted, and
        /// duplicate entries stay as sent because arrays do no deduplication.
        /// </summary>
        public class SaveDependenciesConfig
        {
            public string ObjectName { get; set; }
            public string ProcessName { get; set; }
            public string ReportName { get; set; }
            public string PropertyName { get; set; }
            public DependencyHelper[] Dependencies { get; set; }
        }

        /// <summary>
        /// Serializable record of one dependency rule: SQLEnabled, SQLVisible and SQLRequired are
        /// each paired with a values string and an opposite-values string, and the remaining SQL
        /// members hold free text that nothing here checks or parses.
        /// </summary>
        [Serializable]
        public class DependencyHelper
        {
            public string ObjectName { get; set; }
            public string PropertyName { get; set; }
            public string DependingPropertyName { get; set; }
            /// <summary>
            /// Order is an int defaulting to 0, so entries without an order all tie at 0; Active
            /// defaults to false when omitted.
            /// </summary>
            public int Order { get; set; }
            public bool Active { get; set; }
            public string Descrip { get; set; }
            public string SQLValue { get; set; }
            public string SQLComboSentence { get; set; }
            public string SQLComboFilter { get; set; }
            public string SQLEnabled { get; set; }
            public string EnabledValues { get; set; }
            public string DisabledValues { get; set; }
            public string SQLVisible { get; set; }
            public string VisibleValues { get; set; }
            public string HiddenValues { get; set; }
            public string SQLClass { get; set; }
            public string SQLRequired { get; set; }
            public string RequiredValues { get; set; }
            public string NotRequiredValues { get; set; }
            public string SQLLabel { get; set; }
            public string PropertyValue { get; set; }
            public string CusPropName { get; set; }
            public string SQLCustomProperty { get; set; }
            public string ConnStringId { get; set; }
        }

        /// <summary>
        /// Filter counterpart of SaveDependenciesConfig, keyed by SearchId and holding
        /// DependencyFilterHelper records instead.
        /// </summary>
        public class SaveFilterDependenciesConfig
        {
            public string SearchId { get; set; }
            public string ObjectName { get; set; }
            public string PropertyName { get; set; }
            public DependencyFilterHelper[] Dependencies { get; set; }
        }

        /// <summary>
        /// These four config requests each carry only the names needed to pick one object, process,
        /// report or property.
        /// </summary>
        public class GetEditConfig
        {
            public string ObjectName { get; set; }
        }
        public class GetProcessParamsConfig
        {
            public string ProcessName { get; set; }
        }

        public class GetReportParamsConfig
        {
            public string ReportName { get; set; }
        }
        public class GetPropertyBasicConfig
        {
            public string ObjectName { get; set; }
            public string PropertyName { get; set; }
        }

        /// <summary>
        /// Unlike DependencyHelper it is not marked Serializable; it names both the depending
        /// object and property and keeps only the combo SQL, Active, Descrip, Order and
        /// ConnStringId.
        /// </summary>
        public class DependencyFilterHelper
        {
            public string ObjectName { get; set; }
            public string PropertyName { get; set; }
            public string DependingObjectName { get; set; }
            public string DependingPropertyName { get; set; }
            public string SQLComboSentence { get; set; }
            public string SQLComboFilter { get; set; }
            public bool Active { get; set; }
            public string Descrip { get; set; }
            public int Order { get; set; }
            public string ConnStringId { get; set; }
        }









    }
}
