using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.Environment;
using OBRIVIA.Utilities.General;
using OBRIVIA.Web;

namespace OBRIVIA.Backend.Controllers.ui
{
    /// <summary>
    /// A master table (015 MasterTable) read and written for the current user; an insert or update
    /// answers the row as it is stored.
    /// </summary>
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class MasterTableController : ObriviaController
    {
        /// <summary>
        /// GetSettings is read as a property here, not called.
        /// </summary>
        [HttpPost]
        public JsonResult GetSettings(MasterTableControllerModel.GetSettings parameters) =>
            Answer(() => new MasterTable(parameters.TableName, GlobalVars.ConfToken.UserSecurity).GetSettings);

        [HttpPost]
        public JsonResult GetTableData(MasterTableControllerModel.GetTableData parameters) =>
            Answer(() => new MasterTable(parameters.TableName, GlobalVars.ConfToken.UserSecurity).GetData());

        [HttpPost]
        public JsonResult Insert(MasterTableControllerModel.Insert parameters) =>
            Answer(() =>
            {
                // The row starts null. Insert fills it through ref with the stored row, which is
                // then answered.
                BaseCollection row = null;
                new MasterTable(parameters.TableName, GlobalVars.ConfToken.UserSecurity).Insert(ToProperties(parameters.values), ref row);
                return row;
            });

        [HttpPost]
        public JsonResult Update(MasterTableControllerModel.Update parameters) =>
            Answer(() =>
            {
                BaseCollection row = null;
                // keys pick the row to change and values hold the new data. Both go through the
                // same conversion.
                new MasterTable(parameters.TableName, GlobalVars.ConfToken.UserSecurity).Update(ToProperties(parameters.keys), ToProperties(parameters.values), ref row);
                return row;
            });

        [HttpPost]
        public JsonResult Delete(MasterTableControllerModel.Delete parameters) =>
            Answer(() => new MasterTable(parameters.TableName, GlobalVars.ConfToken.UserSecurity).Delete(ToProperties(parameters.keys)));

        private static MasterTable.MasterTableProperties ToProperties(KeyValuePairs[] pairs)
        {
            MasterTable.MasterTableProperties properties = new MasterTable.MasterTableProperties();
            // A null array gives an empty property set instead of throwing.
            foreach (KeyValuePairs pair in pairs ?? [])
            {
                // The pair's Key is used both as the entry key and as the property's name.
                properties.Add(pair.Key, new MasterTable.MasterTableProperty { name = pair.Key, Value = pair.Value });
            }
            return properties;
        }
    }
}
