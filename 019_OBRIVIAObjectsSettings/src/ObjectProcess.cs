/*
 * Defines one process as it appears on an object's menu, with menu text, icon classes, parent
 * menu, parameter count and enablement settings, plus a collection of them keyed by ProcessName.
 * EnabledValues and DisabledValues split the internal pipe-separated lists, and HasParameters
 * reports whether ParamCount is positive.
 */
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.Localization;
using OBRIVIA.Utilities.General;


namespace OBRIVIA.Objects.Settings
{
    [System.Serializable()]
    public class ObjectProcess
    {
        public string ObjectName;
        public string ProcessName;
        public string MenuId;
        public int Order;
        public eProcessType TypeId;
        public string ConfirmText;
        public string IconMenuClass;
        public string TextMenuClass;
        public string IconClass;
        public string IconName;
        public string IconPath;
        public string MenuText;
        public string MenuDisabled;
        public string ParentMenuId;
        public string ParentIconClass;
        public string ParentIconPath;
        public string ParentMenuText;
        public string TargetId;
        public int ParamCount;
        public string ParamTargetId;
        public bool Refresh;
        public string SQLEnabled;
        public string SQLEnabledDescrip;
        public string EnabledProperty;
        /// <summary>
        /// Pipe-separated value lists, read only through EnabledValues and DisabledValues below.
        /// </summary>
        internal string _EnabledValues;
        internal string _DisabledValues;

        public bool AdminOnly;
        public bool BagOnly;
        public bool ClearSelectionBag;
        public string Defaults;

        /// <summary>
        /// True only for a ParamCount above zero; zero and negative counts both give false.
        /// </summary>
        public bool HasParameters
        {

            get
            {
                if (ParamCount > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Blank text gives an empty array rather than one empty item; otherwise "A|B" yields
        /// ["A","B"], and "A||B" keeps an empty middle entry because Split does not drop empties.
        /// </summary>
        public string[] EnabledValues()
        {
            if (Util.IsBlank(_EnabledValues)) return new string[0];
            return _EnabledValues.Split('|');
        }


        public string[] DisabledValues()
        {
            if (Util.IsBlank(_DisabledValues)) return new string[0];
            return _DisabledValues.Split('|');
        }


    }

    [System.Serializable()]
    public class ObjectProcessCollection : Utilities.General.ClassCollection<ObjectProcess>
    {
        /// <summary>
        /// Uses ProcessName as the key; any failure in the keyed add, including a null argument,
        /// comes back as false.
        /// </summary>
        public bool Add(ObjectProcess aObjectProcess)
        {

            try
            {
                Add(aObjectProcess.ProcessName, aObjectProcess);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Removes by ProcessName; a null argument or any exception from the keyed remove gives
        /// false.
        /// </summary>
        public bool Remove(ObjectProcess aObjectProcess)
        {
            try
            {
                Remove(aObjectProcess.ProcessName);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public bool Contains(string ProcessName)
        {
            try
            {
                return Keys.Contains(ProcessName);
            }
            catch (System.Exception)
            {
                return false;
            }
        }


    }
}
