using System;

namespace OBRIVIA.Objects.Settings
{
    /// <summary>
    /// This interface contains base configuration for an object
    /// </summary>
    public interface IObjectSettings
    {
        /// <summary>
        /// This propety holds the name of the object as it appear in the web.config configuration file.
        /// </summary>
        string ObjectName { get; }

        /// <summary>
        /// This proprerty indicates whether this object will create a grid (SELECT) or just a single item (SELECT TOP 1)
        /// </summary>
        Boolean IsCollection { get; }

        /// <summary>
        ///  This property contains the Where clause without the actual "WHERE" word for the SQL statment to retrieve the records and populate the object.
        /// </summary>
        String Where { get; }

        /// <summary>
        /// This property holds the SQL table Name from where the object will retrieve the information and populate.
        /// </summary>
        String TableName { get; }

        /// <summary>
        /// This property holds the schema that contains the table for example 'fgowd' or 'dbo' or etc.
        /// </summary>
        String Schema { get; }

        /// <summary>
        /// This property holds the connection string Id for which this object will use to retrieve the information.
        /// Keep it blank for the default connectionstring.
        /// </summary>
        String ConnStringId { get; }

        /// <summary>
        /// This property indicates if the specified object will be allowed to be displayed through this logic.
        /// </summary>
        Boolean CanView { get; }
    }
}
