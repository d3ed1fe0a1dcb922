/*
 * Holds relation settings between an object and a child collection, and a keyed collection of
 * them. The collection wraps its base Add and Remove so that any exception becomes a false result.
 * Each ObjectRelationsSettings exposes its fields only through read-only properties. Apart from
 * internal code, values are set only by deserialization, which the class handles itself through
 * ISerializable with one entry per field.
 */
using System;
using System.Runtime.Serialization;
using OBRIVIA.Utilities.General;

namespace OBRIVIA.Objects.Settings
{
    [Serializable()]
    public class ObjectRelationsSettingsCollection : ClassCollection<ObjectRelationsSettings>
    {
        /// <summary>
        /// The entry is keyed by ChildCollection. Any exception from the base Add is returned as
        /// false.
        /// </summary>
        public bool Add(ObjectRelationsSettings ObjectRelation)
        {
            try
            {
                base.Add(ObjectRelation.ChildCollection, ObjectRelation);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Looks up by ChildCollection, the key Add uses. An entry stored through AddParent under
        /// its ObjectName is reached this way only when the two names are equal.
        /// </summary>
        public bool Remove(ObjectRelationsSettings ObjectRelation)
        {
            try
            {
                base.Remove(ObjectRelation.ChildCollection);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The argument is compared with every stored key, so it matches child collection names
        /// from Add and object names from AddParent alike.
        /// </summary>
        public bool Contains(string ChildCollection)
        {
            try
            {
                return this.Keys.Contains(ChildCollection);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Works like Add but is keyed by ObjectName, in the same key space that Add uses, so a
        /// relation can also be found from the parent side.
        /// </summary>
        public bool AddParent(ObjectRelationsSettings ObjectRelation)
        {
            try
            {
                base.Add(ObjectRelation.ObjectName, ObjectRelation);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    [Serializable()]
    public class ObjectRelationsSettings : MarshalByRefObject, ISerializable
    {
        internal string _ObjectName;
        internal bool _ShowInMenu;
        internal bool _ShowInAnalysis;
        internal string _ChildCollection;
        internal string _Defaults;
        internal string _Relation;
        internal bool _OneToOne;
        internal bool _RemoveOnDelete;
        internal string _SQLEnabled;
        internal string _SQLEnabledDescrip;

        public ObjectRelationsSettings()
        {
        }

        /// <summary>
        /// This is an explicit interface implementation, so it can be called only through
        /// ISerializable. Each field is written under its own field name, and the protected
        /// constructor reads the same names, so a field added to one method must be added to the
        /// other.
        /// </summary>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_ObjectName", this._ObjectName);
            info.AddValue("_ShowInMenu", this._ShowInMenu);
            info.AddValue("_ShowInAnalysis", this._ShowInAnalysis);
            info.AddValue("_ChildCollection", this._ChildCollection);
            info.AddValue("_Defaults", this._Defaults);
            info.AddValue("_Relation", this._Relation);
            info.AddValue("_OneToOne", this._OneToOne);
            info.AddValue("_RemoveOnDelete", this._RemoveOnDelete);
            info.AddValue("_SQLEnabled", this._SQLEnabled);
            info.AddValue("_SQLEnabledDescrip", this._SQLEnabledDescrip);
        }

        /// <summary>
        /// The serialization infrastructure calls this constructor. If any of these ten names is
        /// missing from the stored data, SerializationInfo throws and the object cannot be read
        /// back.
        /// </summary>
        protected ObjectRelationsSettings(SerializationInfo info, StreamingContext context)
        {
            this._ObjectName = info.GetString("_ObjectName");
            this._ShowInMenu = info.GetBoolean("_ShowInMenu");
            this._ShowInAnalysis = info.GetBoolean("_ShowInAnalysis");
            this._ChildCollection = info.GetString("_ChildCollection");
            this._Defaults = info.GetString("_Defaults");
            this._Relation = info.GetString("_Relation");
            this._OneToOne = info.GetBoolean("_OneToOne");
            this._RemoveOnDelete = info.GetBoolean("_RemoveOnDelete");
            this._SQLEnabled = info.GetString("_SQLEnabled");
            this._SQLEnabledDescrip = info.GetString("_SQLEnabledDescrip");
        }

        public string ChildCollection
        {
            get { return _ChildCollection; }
        }

        public string SQLEnabled
        {
            get { return _SQLEnabled; }
        }

        public string SQLEnabledDescrip
        {
            get { return _SQLEnabledDescrip; }
        }

        public bool ShowInMenu
        {
            get { return _ShowInMenu; }
        }

        public bool ShowInAnalysis
        {
            get { return _ShowInAnalysis; }
        }

        public string ObjectName
        {
            get
            {
                return _ObjectName;
            }
        }

        public string Defaults
        {
            get
            {
                return _Defaults;
            }
        }

        public string Relation
        {
            get { return _Relation; }
        }

        public bool OneToOne
        {
            get { return _OneToOne; }
        }

        public bool RemoveOnDelete
        {
            get { return _RemoveOnDelete; }
        }
    }
}
