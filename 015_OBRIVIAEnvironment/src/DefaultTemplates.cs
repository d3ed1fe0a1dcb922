/*
 * Loads the default template types from the configuration database into a keyed collection, one
 * DefaultTemplate per row returned by pNet_LoadDefaultTemplateTypes, stored under its TypeId text.
 * The constructor saves the connection settings and loads at once, and Reload clears the
 * collection and loads again with those same settings. Any failure while querying or mapping rows
 * is rethrown as a LocalizedException, and the DataTable and DataManager are released whether or
 * not loading succeeds.
 */
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.galriTia;
using OBRIVIA.Utilities.General;
using System;
using System.Data;

namespace OBRIVIA.Environment
{
    [Serializable]
    public class DefaultTemplate
    {
        public string TemplateType; 
        public string Body;
        public string Header;
        public string Footer;
        public string Description;
        /// <summary>
        /// The loader sets this to false for every row it reads from the database.
        /// </summary>
        public bool UserDefinedGroups;
    }

    /// <summary>
    /// Define el comportamiento del objeto DefaultTemplates.
    /// </summary> 
    [Serializable]
    public class DefaultTemplates: ClassCollection<DefaultTemplate>
    {
        /// <summary>
        /// Kept after construction so that Reload can query again with the same connection and
        /// database type.
        /// </summary>
        private string _ConfConnstr;
        private OBRIVIA.galriTia.eDBType _ConfDBType;
        /// <summary>
        /// Constructor predeterminado
        /// </summary>
        /// <param name="ConfConnstr">Cadena de conexión asignada</param>
        /// <param name="ConfDBType">Tipo de base de datos</param>
        public DefaultTemplates(string ConfConnstr, eDBType ConfDBType)
        {
            _ConfConnstr = ConfConnstr;
            _ConfDBType = ConfDBType;
            _LoadDefaultTemplates();
        }
        
        public void Reload()
        {
            // Clearing first means the result reflects only the current database rows, not a mix
            // of old and new entries.
            Clear();
            _LoadDefaultTemplates();
        }
        /// <summary>
        /// Carga desde base de datos los tipos de plantilla predeterminados
        /// </summary>
        /// <exception cref="LocalizedException">Si se lanza una excepción durante la ejecución, lanza un mensaje personalizado en excepción localizada.</exception>
        private void _LoadDefaultTemplates()
        {
            // Empty parameter collection: the procedure is called without arguments.
            BaseCollection placeholders = new BaseCollection();
            DataTable rs = new DataTable();
            DataManager dm = new DataManager(_ConfConnstr, _ConfDBType, 0);
            try
            {
                // When the call returns false, nothing is added and no error is raised, so the
                // collection is simply left empty.
                if (dm.ExecuteStoredResult("pNet_LoadDefaultTemplateTypes", placeholders, ref rs))
                {
                    DefaultTemplate dt; 
                    foreach (DataRow row in rs.Rows)
                    {
                        dt = new DefaultTemplate();
                        dt.TemplateType = row["TypeId"].ToString();
                        dt.Description = row["Descrip"].ToString();
                        dt.Body = row["Body"].ToString();
                        dt.Header = row["Header"].ToString();
                        dt.Footer = row["Footer"].ToString();
                        dt.UserDefinedGroups = false;
                        // The key is the TypeId text, so templates are looked up by type id rather
                        // than by position.
                        Add(dt.TemplateType.ToString(), dt);
                    }
                }
            }
            catch (Exception ex)
            {
                // The original exception is passed along inside the localized one, so the
                // underlying cause is not lost.
                throw new LocalizedException(ex, "Error Loading Default Template types definition.", LocalizedException.SeverityTypes.Error);
            }
            finally
            {
                // Runs after both success and failure, so the table and connection are released
                // even when the wrapped exception is thrown.
                rs.Dispose();
                dm.Close();
            }
        }
    }
}
