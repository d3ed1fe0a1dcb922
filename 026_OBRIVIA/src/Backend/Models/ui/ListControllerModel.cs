/*
 * Collects the list-view parameter shapes as nested classes with no logic of their own. GetList
 * and GetSearch share their first ten properties in the same order, and GetList adds template,
 * view, paging, preset, grouping and default values. Neither derives from the other, so a property
 * added to one is absent from the other. GetList.GroupsInfo maps string keys to TemplateGroup
 * instances, the only nested class here with explicit backing fields and default values.
 * GetPageList and GetCount likewise share ObjectName, CryptedSql, Filters, ModuleName and
 * PageName.
 */
using OBRIVIA.galtaVex;
using OBRIVIA.bradeVik;
using System.Collections.Generic;
using static System.Collections.Specialized.BitVector32;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Utilities.General;

namespace OBRIVIA.Backend.Models.ui
{
    public class ListControllerModel
    {
        public class GetList
        {
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public string ModuleName { get; set; }
            public string? PageName { get; set; }
            public int Page { get; set; }
            public List<PropertyOrder>? OrderInfo { get; set; }
            public string AdditionalWhere { get; set; }
            public string Mode { get; set; }
            public string SearchId { get; set; }
            public filterHelper[] FilterValues { get; set; }
            public string TemplateId { get; set; }
            public string ViewId { get; set; }
            /// <summary>
            /// Nullable so that a request without a size can be told apart from a size of zero;
            /// GetPageList's PageSize is a plain int and falls to 0 when unset.
            /// </summary>
            public int? PageSize { get; set; }
            public string? PresetId { get; set; }
            public Dictionary<string, ListControllerModel.TemplateGroup>? GroupsInfo { get; set; }
            public KeyValuePairs[]? Defaults { get; set; }
        }

        /// <summary>
        /// Each property reads and writes its own backing field, so GroupField and _GroupField, and
        /// Order and _Order, are two ways to reach the same storage: setting _Order to 3 makes
        /// Order return 3.
        /// </summary>
        public class TemplateGroup : ITemplateGroup
        {
            public string _GroupField; //Campo de agrupación
            string _Header; //Cabecera de grupo
            string _Footer; // Pie de grupo
            /// <summary>
            /// Starts at 0, so groups whose order is never set all share the same value.
            /// </summary>
            public int _Order = 0; // Orden del grupo
            string _OrderMode; //Ascendente o descendente
            string _Label; //Literal a mostrar en la interfaz
            bool _UserDefault = false; //Es la agrupación por defecto
            public string GroupField
            {
                get { return _GroupField; }
                set { _GroupField = value; }
            }

            public int Order
            {
                get { return _Order; }
                set { _Order = value; }
            }

            public string OrderMode
            {
                get { return _OrderMode; }
                set { _OrderMode = value; }
            }

            public string Label
            {
                get { return _Label; }
                set { _Label = value; }
            }
            public bool UserDefault
            {
                get { return _UserDefault; }
                set { _UserDefault = value; }
            }
            /// <summary>
            /// Header and Footer are declared string? while their backing fields are plain string;
            /// the value round-trips unchanged, null included.
            /// </summary>
            public string? Header
            {
                get { return _Header; }
                set { _Header = value; }
            }
            public string? Footer
            {
                get { return _Footer; }
                set { _Footer = value; }
            }

        }
        public class GetSearch
        {
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public string ModuleName { get; set; }
            public string? PageName { get; set; }
            public int Page { get; set; }
            public List<PropertyOrder>? OrderInfo { get; set; }
            public string AdditionalWhere { get; set; }
            public string Mode { get; set; }
            public string SearchId { get; set; }
            public filterHelper[] FilterValues { get; set; }
        }
        public class GetPageList
        {
            public string ObjectName { get; set; }
            public string CryptedSql { get; set; }
            /// <summary>
            /// Page and PageSize are non-nullable ints here, so an unset value reads as 0, and
            /// RemoveKeys reads as false.
            /// </summary>
            public int Page { get; set; }
            public int PageSize { get; set; }
            public bool RemoveKeys { get; set; }
            public KeyValuePairs[] Filters { get; set; }
            public string ModuleName { get; set; }
            public string PageName { get; set; }
        }
        public class GetCount
        {
            public string ObjectName { get; set; }
            public string CryptedSql { get; set; }
            public KeyValuePairs[] Filters { get; set; }
            public string ModuleName { get; set; }
            public string PageName { get; set; }
        }
        public class GetBagPage
        {
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public string AdditionalWhere { get; set; }
        }
        public class LoadFilters
        {
            public string CollectionName { get; set; }
        }
    }
}
