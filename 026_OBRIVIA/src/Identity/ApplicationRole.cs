/*
 * Builds a role from a DataRow, copying each field only when the row's table has a column of that
 * name, so rows from queries that select fewer columns still load. Text columns are copied through
 * ToString. The four flag columns go through bool.TryParse and stay false when the column is
 * absent or the text does not parse. For example, a DBNull value becomes an empty string and a
 * value of 1 becomes "1"; both fail the parse.
 */
using System;
using System.Data;

namespace OBRIVIA.Identity
{
    public class ApplicationRole
    {
        public ApplicationRole(DataRow data)
        {
            // One out variable is shared by every TryParse below; each flag is assigned only when
            // its own parse succeeds.
            bool parsed;
            if (data.Table.Columns.Contains("Id"))
                Id = data["Id"].ToString() ?? default(Guid).ToString();
            if (data.Table.Columns.Contains("Name"))
                Name = data["Name"].ToString() ?? "";
            if (data.Table.Columns.Contains("NormalizedName"))
                NormalizedName = data["NormalizedName"].ToString();
            if (data.Table.Columns.Contains("IsDesigner") && bool.TryParse(data["IsDesigner"].ToString(), out parsed))
                IsDesigner = parsed;
            if (data.Table.Columns.Contains("IsAdmin") && bool.TryParse(data["IsAdmin"].ToString(), out parsed))
                IsAdmin = parsed;
            if (data.Table.Columns.Contains("TwoFactorEnabled") && bool.TryParse(data["TwoFactorEnabled"].ToString(), out parsed))
                TwoFactorEnabled = parsed;
            if (data.Table.Columns.Contains("Hidden") && bool.TryParse(data["Hidden"].ToString(), out parsed))
                Hidden = parsed;
        }

        /// <summary>
        /// Stays null when the row has no Id column, because the constructor assigns only on a
        /// present column.
        /// </summary>
        public string Id { get; set; }
        public string Name { get; set; }
        public string? NormalizedName { get; set; }
        public bool IsDesigner { get; set; }
        public bool IsAdmin { get; set; }
        public bool TwoFactorEnabled { get; set; }
        public bool Hidden { get; set; }
    }
}
