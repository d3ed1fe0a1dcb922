using System;
using System.Text.Json.Serialization;

using OBRIVIA.Utilities.General;

namespace OBRIVIA.Environment
{
    /// <summary>
    /// Represents a single Help Page
    /// </summary>
    [Serializable]
    public class HelpPage
    {
        internal string _HelpId;
        internal string _Title;
        internal string _HtmlText;
        /// <summary>
        /// All fields are internal so that HelpPageCollection can fill them from database rows;
        /// from outside, every property is read-only.
        /// </summary>
        internal string _TargetId;
        internal string _ExternalUrl;
        /// <summary>
        /// This is filled from the database with Convert.ToInt32, so a DBNull in the Order column
        /// makes the load fail.
        /// </summary>
        internal int _Order;
        internal string _CssClass;
        internal string _ImagePath;

        /// <summary>
        /// Unique ID of help item
        /// </summary>
        public string HelpId
        {
            get
            {
                return _HelpId;
            }
        }

        /// <summary>
        /// Title of help item
        /// </summary>
        public string Title
        {
            get
            {
                return _Title;
            }
        }

        /// <summary>
        /// HTML to be displayed for help
        /// </summary>
        public string HTMLText
        {
            get
            {
                return _HtmlText;
            }
        }

        /// <summary>
        /// Target field/element to focus on when opened
        /// </summary>
        public string TargetId
        {
            get
            {
                return _TargetId;
            }
        }

        /// <summary>
        /// External url for help, if this does not contain an empty string ("") this URL will be launched instead of HTMLText
        /// </summary>
        public string ExternalUrl
        {
            // Every field is set from a row's ToString(), so a database NULL gives an empty
            // string, not null.
            get
            {
                return _ExternalUrl;
            }
        }

        /// <summary>
        /// Use my order
        /// </summary>
        public int Order
        {
            get
            {
                return _Order;
            }
        }

        /// <summary>
        /// If this has a value, it used this class for rendering the icon of this help item, else use the default one
        /// </summary>
        public string IconClass
        {
            get
            {
                // This is stored in the field named CssClass but exposed as IconClass; the loader
                // fills it from the CssClass column.
                return _CssClass;
            }
        }

        /// <summary>
        /// If this has a filename to an image, it will use this instead of the icon specified in the class config by the setting above
        /// </summary>
        public string ImagePath
        {
            get
            {
                return _ImagePath;
            }
        }
    }
}
