/*
 * Holds the settings for one additional table attached to a parent: its name, schema, description,
 * the insert, update and delete types with their process names, a connection-string id and a key
 * map. Custom ISerializable code writes the fields under string keys, and the protected
 * constructor reads them back by the same keys. Several keys differ from the field names, so both
 * sides must be changed together. The fields are internal and most properties are read-only, so
 * code in the same assembly fills them directly. The schema is resolved lazily from the connection
 * when it is blank.
 */
using OBRIVIA.Data;
using System;
using System.Runtime.Serialization;

namespace OBRIVIA.Objects.Settings
{
    [Serializable]
    public class ObjectAditionalTableSettings : MarshalByRefObject, ISerializable
    {
        #region Atributes
        internal String _Parent;
        internal String _TableName;
        internal String _Schema;
        internal String _Description;
        internal ObjectSettings.eUpdateType _InsertType;
        internal ObjectSettings.eUpdateType _DeleteType;
        internal ObjectSettings.eUpdateType _UpdateType;
        internal String _InsertProcessName;
        internal String _DeleteProcessName;
        internal String _UpdateProcessName;
        internal String _ConnStringId;
        internal String _KeyMap;

        #endregion

        #region Constructors
        public ObjectAditionalTableSettings()
        {
        }
        #endregion

        #region ISerializable
        /// <summary>
        /// Stored keys differ from the field names for three fields: _TableName is stored as
        /// "_Table", _DeleteProcessName as "_SenDelete" and _UpdateProcessName as "_SenUpdate".
        /// Renaming a key here without changing the constructor breaks deserialization.
        /// </summary>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_Parent", _Parent);
            info.AddValue("_Table", _TableName);
            info.AddValue("_Schema", _Schema);
            info.AddValue("_Description", _Description);
            info.AddValue("_InsertType", _InsertType);
            info.AddValue("_DeleteType", _DeleteType);
            info.AddValue("_UpdateType", _UpdateType);
            info.AddValue("_InsertProcessName", _InsertProcessName);
            info.AddValue("_SenDelete", _DeleteProcessName);
            info.AddValue("_SenUpdate", _UpdateProcessName);
            info.AddValue("_ConnStringId", _ConnStringId);
            info.AddValue("_KeyMap", _KeyMap);

        }

        /// <summary>
        /// Values are fetched by key, so the read order does not have to follow the write order.
        /// The enum values are read with GetValue and cast back to eUpdateType.
        /// </summary>
        protected ObjectAditionalTableSettings(SerializationInfo info, StreamingContext context)
        {
            _Parent = info.GetString("_Parent");
            _TableName = info.GetString("_Table");
            _Schema = info.GetString("_Schema");
            _Description = info.GetString("_Description");
            _InsertType = (ObjectSettings.eUpdateType)info.GetValue("_InsertType", typeof(ObjectSettings.eUpdateType));
            _UpdateType = (ObjectSettings.eUpdateType)info.GetValue("_UpdateType", typeof(ObjectSettings.eUpdateType));
            _DeleteType = (ObjectSettings.eUpdateType)info.GetValue("_DeleteType", typeof(ObjectSettings.eUpdateType));
            _InsertProcessName = info.GetString("_InsertProcessName");
            _DeleteProcessName = info.GetString("_SenDelete");
            _UpdateProcessName = info.GetString("_SenUpdate");
            _ConnStringId = info.GetString("_ConnStringId");
            _KeyMap = info.GetString("_KeyMap");
        }
        #endregion

        #region Properties

        public String Parent
        {
            get { return _Parent; }
        }

        public String TableName
        {
            get { return _TableName; }
        }

        /// <summary>
        /// When the stored schema is blank, the getter asks a DataManager built from _ConnStringId
        /// for its InnerSchema and keeps the result in the field. Later reads then skip the lookup
        /// unless that result is also blank.
        /// </summary>
        public String Schema
        {
            get
            {
                if (Utilities.General.Util.IsBlank(_Schema))
                {
                    DataManager dm = new DataManager(_ConnStringId);
                    _Schema = dm.InnerSchema;
                }
                return _Schema;
            }
        }

        public String Description
        {
            get { return _Description; }
        }

        /// <summary>
        /// Unlike the identity fields, which are read-only, the update types and process names can
        /// be changed after construction.
        /// </summary>
        public ObjectSettings.eUpdateType InsertType
        {
            get { return _InsertType; }
            set { _InsertType = value; }
        }

        public ObjectSettings.eUpdateType DeleteType
        {
            get { return _DeleteType; }
            set { _DeleteType = value; }
        }

        public ObjectSettings.eUpdateType UpdateType
        {
            get { return _UpdateType; }
            set { _UpdateType = value; }
        }

        public String InsertProcessName
        {
            get { return _InsertProcessName; }
            set { _InsertProcessName = value; }
        }

        public String DeleteProcessName
        {
            get { return _DeleteProcessName; }
            set { _DeleteProcessName = value; }
        }

        public String UpdateProcessName
        {
            get { return _UpdateProcessName; }
            set { _UpdateProcessName = value; }
        }

        public String ConnStringId
        {
            get { return _ConnStringId; }
        }

        /// <summary>
        /// Returned as stored; nothing in this class parses or checks it.
        /// </summary>
        public String KeyMap { get { return _KeyMap; } }


        #endregion
    }
}
