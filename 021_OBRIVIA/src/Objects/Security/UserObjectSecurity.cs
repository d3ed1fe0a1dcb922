/*
 * Holds one object's update, insert, delete, visible, printable and collection-visible rights, all
 * starting true so a fresh entry grants everything, each paired with a filter string.
 */
using System;

namespace OBRIVIA.Objects.Security
{
    [Serializable]
    public class UserObjectSecurity
    {
        internal string _ObjectName;
        public bool _CanUpdate = true;
        public bool _CanInsert = true;
        public bool _CanDelete = true;
        public bool _Visible = true;
        public bool _Printable = true;
        public bool _CollectionVisible = true;
        internal string _EditFilter;
        internal string _InsertFilter;
        internal string _DeleteFilter;
        internal string _VisibleFilter;
        internal string _CollectionVisibleFilter;

        public UserObjectSecurity()
        {
        }
    }
}
