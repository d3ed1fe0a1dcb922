/*
 * Holds Web API relation settings between a parent object and a child object, in a collection
 * keyed by ChildObject. Add and Remove turn any exception from the base collection into false.
 * Each settings object exposes read-only properties and serializes its three fields itself through
 * ISerializable, under their field names.
 */
using System;
using System.Runtime.Serialization;
using OBRIVIA.Utilities.General;

namespace OBRIVIA.Objects.Settings
{
    [Serializable()]
    public class ObjectWebAPIRelationsSettingsCollection : ClassCollection<ObjectWebAPIRelationsSettings>
    {
        /// <summary>
        /// The entry is keyed by ChildObject. Any exception from the base Add is returned as false.
        /// </summary>
        public bool Add(ObjectWebAPIRelationsSettings WebAPIRelationsSettings)
        {
            try
            {
                base.Add(WebAPIRelationsSettings.ChildObject, WebAPIRelationsSettings);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool Remove(ObjectWebAPIRelationsSettings WebAPIRelationsSettings)
        {
            try
            {
                // Removes by ChildObject, the same key Add uses, so whatever entry is stored under
                // that child name goes.
                base.Remove(WebAPIRelationsSettings.ChildObject);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool Contains(string ChildObject)
        {
            try
            {
                // Compares against the ChildObject keys that Add stored; any exception during the
                // check gives false.
                return this.Keys.Contains(ChildObject);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    [Serializable()]
    public class ObjectWebAPIRelationsSettings : MarshalByRefObject, ISerializable
    {
        internal string _ObjectName;
        internal string _ChildObject;
        internal bool _CanInsert;

        public ObjectWebAPIRelationsSettings()
        {
        }

        /// <summary>
        /// Writes each field under its own name, and the protected constructor reads the same three
        /// names, so the two methods must change together.
        /// </summary>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_ObjectName", this._ObjectName);
            info.AddValue("_ChildObject", this._ChildObject);
            info.AddValue("_CanInsert", this._CanInsert);
        }

        /// <summary>
        /// Deserialization calls this constructor. Stored data missing any of the three names makes
        /// SerializationInfo throw.
        /// </summary>
        protected ObjectWebAPIRelationsSettings(SerializationInfo info, StreamingContext context)
        {
            this._ObjectName = info.GetString("_ObjectName");
            this._ChildObject = info.GetString("_ChildObject");
            this._CanInsert = info.GetBoolean("_CanInsert");
        }

        public string ObjectName
        {
            get
            {
                return _ObjectName;
            }
        }

        public string ChildObject
        {
            get { return _ChildObject; }
        }

        public bool CanInsert
        {
            get { return _CanInsert; }
        }
    }
}
