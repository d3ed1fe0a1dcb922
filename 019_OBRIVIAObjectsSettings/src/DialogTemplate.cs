/*
 * Describes a list or grid template and the set of such templates. Every assignment to Body,
 * Header, Footer, Empty, ScriptText or CSSText runs the text through a new Translator's marker
 * translation and then Web.Utilities.TemplateButtonParser, so the getters return processed text
 * rather than what was assigned. The other members are plain data such as source names, SQL and
 * where text, page size, columns and groups. Clone builds a new Template by assigning fields one
 * by one, and GetOrderBy merges group sort fields with a caller's sort list. TemplatesCollection
 * keys templates by Id and reports failures of its add, remove and lookup as false.
 */
using System.Collections.Generic;
using OBRIVIA.Localization;
using static OBRIVIA.Backend.Models.ui.ListControllerModel;

namespace OBRIVIA.Objects.Settings
{
    [System.Serializable()]
    public class Template
    {
        /// <summary>
        /// Backing fields hold text that is already translated and parsed; only the property
        /// setters below write them.
        /// </summary>
        private string _Body;
        private string _Header;
        private string _Footer;
        private string _Empty;
        private string _ScriptText;
        private string _CSSText;

        public string Id;
        public bool UserDefinedGroups
        {
            get => _UserDefinedGroups;
            set => _UserDefinedGroups = value;
        }

        private bool _UserDefinedGroups;

        public string ObjectName;
        public string TemplateType;
        public bool IsDefault;
        public string Description;
        public string DataViewName;
        public bool IsDefaultGrid;

        public string ModuleClass;
        public string WhereSentence;
        /// <summary>
        /// Marker translation runs before button parsing, so the parser only sees translated text.
        /// A fresh Translator is built on each assignment, so nothing is kept between properties.
        /// </summary>
        public string Body
        {
            get => _Body;
            set
            {
                var t = new Translator();
                _Body = Web.Utilities.TemplateButtonParser(t.TranslateMarker(value));
            }
        }
        public string Header
        {
            get => _Header;
            set
            {
                var t = new Translator();
                _Header = Web.Utilities.TemplateButtonParser(t.TranslateMarker(value));
            }
        }
        public string Footer
        {
            get => _Footer;
            set
            {
                var t = new Translator();
                _Footer = Web.Utilities.TemplateButtonParser(t.TranslateMarker(value));
            }
        }
        public string Empty
        {
            get => _Empty;
            set
            {
                var t = new Translator();
                _Empty = Web.Utilities.TemplateButtonParser(t.TranslateMarker(value));
            }
        }

        public string ScriptText
        {
            get => _ScriptText;
            set
            {
                var t = new Translator();
                _ScriptText = Web.Utilities.TemplateButtonParser(t.TranslateMarker(value));
            }
        }
        public string CSSText
        {
            get => _CSSText;
            set
            {
                var t = new Translator();
                _CSSText = Web.Utilities.TemplateButtonParser(t.TranslateMarker(value));
            }
        }

        public List<Utilities.General.BaseCollection> TableData;
        public string TableSQL;
        public bool RemoveKeys;


        public BasicPropertyCollection Data;

        public int PageSize;

        /// <summary>
        /// GetOrderBy reads Groups only; GroupList is a separate dictionary and is not consulted
        /// there.
        /// </summary>
        public Dictionary<string, ITemplateGroup> Groups { get; set; } = new Dictionary<string, ITemplateGroup>();
        public Dictionary<string,ITemplateGroup> GroupList = new Dictionary<string, ITemplateGroup>();


        public Utilities.General.BaseCollection TableColumns = new Utilities.General.BaseCollection();


        /// <summary>
        /// Reference-typed members such as Data, TableData, Groups, GroupList and TableColumns are
        /// assigned, not copied, so the clone and the source share those objects and a change
        /// through either is seen by both. Text members go through the setters again, so they are
        /// translated and parsed a second time.
        /// </summary>
        public Template Clone()
        {
            var result = new Template();
            result.Id = Id;
            result.ObjectName = ObjectName;
            result.TemplateType = TemplateType;
            result.Description = Description;
            result.DataViewName = DataViewName;
            result.Body = Body;
            result.Header = Header;
            result.Footer = Footer;
            result.Empty = Empty;
            result.ModuleClass = ModuleClass;
            result.WhereSentence = WhereSentence;
            result.Data = Data;
            result.TableData = TableData;
            result.TableSQL = TableSQL;
            result.PageSize = PageSize;
            result.Groups = Groups;
            result.GroupList = GroupList;
            result.Empty = Empty;
            result.TableColumns = TableColumns;
            result.UserDefinedGroups = UserDefinedGroups;
            return result;
        }

        /// <summary>
        /// Puts one entry per group first, in the order Groups enumerates, then adds each orderInfo
        /// entry whose PropertyName is not yet present. Example: a group on Region with OrderMode
        /// "ASC" and orderInfo [Region desc, Date asc] give [Region asc, Date asc], and the
        /// caller's Region entry is dropped. orderInfo itself is neither reassigned nor changed,
        /// and a null orderInfo yields just the group entries.
        /// </summary>
        public List<galtaVex.PropertyOrder> GetOrderBy(ref List<galtaVex.PropertyOrder> orderInfo)
        {
            var result = new List<galtaVex.PropertyOrder>();
            // Each group value is cast to TemplateGroup, so a Groups entry of any other
            // ITemplateGroup type throws InvalidCastException.
            foreach (TemplateGroup g in Groups.Values)
            {
                var oI = new galtaVex.PropertyOrder();
                oI.PropertyName = g.GroupField;
                // Only "asc" in any letter case is ascending; "desc", empty or any other text
                // gives descending, and a null OrderMode throws.
                oI.Asc = g.OrderMode.ToLower() == "asc";

                result.Add(oI);
            }

            if (orderInfo != null)
            {
                foreach (galtaVex.PropertyOrder o in orderInfo)
                {
                    // Names are matched exactly and case-sensitively, so a "region" entry would
                    // still be added after a "Region" group.
                    if (result.FindAll(p => p.PropertyName == o.PropertyName).Count == 0)
                    {
                        result.Add(o);
                    }
                }

            }

            return result;

        }


    }

    [System.Serializable()]
    public class TemplatesCollection : Utilities.General.ClassCollection<Template>
    {
        /// <summary>
        /// Keys the template by its Id; any exception from the keyed add, including the one raised
        /// for a null template, is returned as false instead of thrown.
        /// </summary>
        public bool Add(Template aObjectFormTemplate)
        {

            try
            {
                Add(aObjectFormTemplate.Id, aObjectFormTemplate);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public bool Remove(Template aObjectFormTemplate)
        {
            try
            {
                Remove(aObjectFormTemplate.Id);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A null TemplateId throws inside the try and comes back as false.
        /// </summary>
        public bool Contains(string TemplateId)
        {
            try
            {
                return Keys.Contains(TemplateId.ToString());
            }
            catch (System.Exception)
            {
                return false;
            }
        }


    }
}
