/*
 * Keeps additional-table settings keyed by table name, and reports failed adds, removals and
 * lookups as false instead of letting exceptions escape.
 */
using OBRIVIA.Utilities.General;
using System;
using System.Linq;

namespace OBRIVIA.Objects.Settings
{
    [Serializable]
    public class ObjectAdditionalTablesCollection : ClassCollection<ObjectAditionalTableSettings>
    {

        #region Constructors

        public ObjectAdditionalTablesCollection()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Uses TableName as the key. Any exception from the keyed add, including the
        /// NullReferenceException raised by a null argument, is returned as false.
        /// </summary>
        public Boolean Add(ObjectAditionalTableSettings AditionalTableSettings)
        {
            try
            {
                this.Add(AditionalTableSettings.TableName, AditionalTableSettings);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Removes by the settings' TableName, so any entry under that name goes, even a different
        /// instance. Failures return false.
        /// </summary>
        public Boolean Remove(ObjectAditionalTableSettings AditionalTableSettings)
        {
            try
            {
                this.Remove(AditionalTableSettings.TableName);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        public Boolean Contains(String Tablename)
        {
            try
            {
                return Keys.Contains(Tablename);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        #endregion
    }
}
