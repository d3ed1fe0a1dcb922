using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.ui
{
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class EditController : ObriviaController
    {
        /// <summary>
        /// Defaults, TemplateId and Clone go with the object selection when the edit form is built.
        /// </summary>
        [HttpPost]
        public JsonResult GetEditTemplate(EditControllerModel.GetEditTemplate parameters) =>
            Answer(() => Edit.GetEditTemplate(parameters.ObjectName, parameters.ObjectWhere, parameters.ModuleName, parameters.Defaults, parameters.TemplateId, parameters.Clone));

        /// <summary>
        /// A report's parameter form has the same shape as the edit template, keyed by ReportName.
        /// </summary>
        [HttpPost]
        public JsonResult GetReportParamsTemplate(EditControllerModel.GetReportParamsTemplate parameters) =>
            Answer(() => Edit.GetReportParamsTemplate(parameters.ObjectName, parameters.ObjectWhere, parameters.ModuleName, parameters.ReportName, parameters.Defaults));

        /// <summary>
        /// A process's parameter form has the same shape, keyed by ProcessName.
        /// </summary>
        [HttpPost]
        public JsonResult GetProcessParamsTemplate(EditControllerModel.GetProcessParamsTemplate parameters) =>
            Answer(() => Edit.GetProcessParamsTemplate(parameters.ObjectName, parameters.ObjectWhere, parameters.ModuleName, parameters.ProcessName, parameters.Defaults));

        /// <summary>
        /// CryptedSql and CryptedFilter are forwarded still encrypted, and Value is passed as
        /// received.
        /// </summary>
        [HttpPost]
        public JsonResult GetComboData(EditControllerModel.GetComboData parameters) =>
            Answer(() => Edit.GetComboData(parameters.Mode, parameters.ObjectName, parameters.PropertyName, parameters.CryptedSql, parameters.CryptedFilter, parameters.Value, parameters.Page, parameters.AdditionalWhere));

        /// <summary>
        /// Unlike GetComboData, Value is sent as a string (null stays null), and SQLValueField is
        /// added.
        /// </summary>
        [HttpPost]
        public JsonResult GetComboText(EditControllerModel.GetComboText parameters) =>
            Answer(() => Edit.GetComboText(parameters.Mode, parameters.ObjectName, parameters.PropertyName, parameters.CryptedSql, parameters.CryptedFilter, parameters.Value?.ToString(), parameters.Page, parameters.AdditionalWhere, parameters.SQLValueField));

        /// <summary>
        /// Resolves the text for Value from a view, using ValueField.
        /// </summary>
        [HttpPost]
        public JsonResult GetComboTextByView(EditControllerModel.GetComboTextByView parameters) =>
            Answer(() => Edit.GetComboTextByView(parameters.ObjectName, parameters.ViewName, parameters.ValueField, parameters.Value));

        /// <summary>
        /// PageSize becomes a string, and null stays null. CnnString and HasSecurityObject are
        /// taken from the request as sent.
        /// </summary>
        [HttpPost]
        public JsonResult GetComboDataView(EditControllerModel.GetComboDataView parameters) =>
            Answer(() => Edit.GetComboDataView(parameters.ObjectName, parameters.ViewName, parameters.DisplayField, parameters.Value, parameters.Page, parameters.PageSize?.ToString(), parameters.AdditionalWhere, parameters.SQLFilter, parameters.CnnString, parameters.HasSecurityObject));

        /// <summary>
        /// Mode goes with the property list being resized.
        /// </summary>
        [HttpPost]
        public JsonResult ResizeProperties(EditControllerModel.ResizeProperties parameters) =>
            Answer(() => Edit.ResizeProperties(parameters.Mode, parameters.Properties));

        /// <summary>
        /// Above is passed with PropertyName to say where the separator goes.
        /// </summary>
        [HttpPost]
        public JsonResult InsertSeparator(EditControllerModel.InsertSeparator parameters) =>
            Answer(() => Edit.InsertSeparator(parameters.Mode, parameters.Name, parameters.PropertyName, parameters.Above));

        /// <summary>
        /// Takes the same arguments as InsertSeparator.
        /// </summary>
        [HttpPost]
        public JsonResult InsertPlaceHolder(EditControllerModel.InsertPlaceHolder parameters) =>
            Answer(() => Edit.InsertPlaceHolder(parameters.Mode, parameters.Name, parameters.PropertyName, parameters.Above));

        [HttpPost]
        public JsonResult GetNewProperties(EditControllerModel.GetNewProperties parameters) =>
            Answer(() => Edit.GetNewProperties(parameters.ObjectName));

        /// <summary>
        /// Adds a field with FieldName, FieldType and TableName to the object.
        /// </summary>
        [HttpPost]
        public JsonResult AddNewFields(EditControllerModel.AddNewFields parameters) =>
            Answer(() => Edit.AddNewFields(parameters.ObjectName, parameters.FieldName, parameters.FieldType, parameters.TableName));

        /// <summary>
        /// Adds a property that has only a name and a label.
        /// </summary>
        [HttpPost]
        public JsonResult AddNewDetachedProperty(EditControllerModel.AddNewDetachedProperty parameters) =>
            Answer(() => Edit.AddNewDetachedProperty(parameters.ObjectName, parameters.PropertyName, parameters.PropertyLabel));

        [HttpPost]
        public JsonResult AddNewProperties(EditControllerModel.AddNewProperties parameters) =>
            Answer(() => Edit.AddNewProperties(parameters.ObjectName, parameters.Properties));

        /// <summary>
        /// Runs the dependencies for every property of a form. IsNew and IsView are passed through,
        /// and ProcessName or ReportName picks a parameter form.
        /// </summary>
        [HttpPost]
        public JsonResult ProcessAllDependencies(EditControllerModel.ProcessAllDependencies parameters) =>
            Answer(() => Edit.ProcessAllDependencies(parameters.ObjectName, parameters.ProcessName, parameters.ReportName, parameters.IsNew, parameters.IsView, parameters.Properties));

        /// <summary>
        /// Takes only ObjectRowDependency, with no object or form names.
        /// </summary>
        [HttpPost]
        public JsonResult ProcessAllListDependencies(EditControllerModel.ProcessAllListDependencies parameters) =>
            Answer(() => Edit.ProcessAllListDependencies(parameters.ObjectRowDependency));

        /// <summary>
        /// Same inputs as ProcessAllDependencies, limited to one PropertyName, and without the
        /// IsNew and IsView flags.
        /// </summary>
        [HttpPost]
        public JsonResult ProcessDependencies(EditControllerModel.ProcessDependencies parameters) =>
            Answer(() => Edit.ProcessDependencies(parameters.ObjectName, parameters.ProcessName, parameters.ReportName, parameters.PropertyName, parameters.Properties));

        /// <summary>
        /// Filter dependencies are keyed by SearchId. PropertyObjectName is passed beside the
        /// object name.
        /// </summary>
        [HttpPost]
        public JsonResult ProcessFilterDependencies(EditControllerModel.ProcessFilterDependencies parameters) =>
            Answer(() => Edit.ProcessFilterDependencies(parameters.SearchId, parameters.ObjectName, parameters.PropertyObjectName, parameters.PropertyName, parameters.Properties));

        /// <summary>
        /// Takes the same arguments as ProcessDependencies.
        /// </summary>
        [HttpPost]
        public JsonResult ValidateProperty(EditControllerModel.ValidateProperty parameters) =>
            Answer(() => Edit.ValidateProperty(parameters.ObjectName, parameters.ProcessName, parameters.ReportName, parameters.PropertyName, parameters.Properties));

        /// <summary>
        /// Saves the Dependencies for one property of an object, process or report.
        /// </summary>
        [HttpPost]
        public JsonResult SaveDependenciesConfig(EditControllerModel.SaveDependenciesConfig parameters) =>
            Answer(() => Edit.SaveDependenciesConfig(parameters.ObjectName, parameters.ProcessName, parameters.ReportName, parameters.PropertyName, parameters.Dependencies));

        /// <summary>
        /// The filter version of the dependency config is keyed by SearchId.
        /// </summary>
        [HttpPost]
        public JsonResult SaveFilterDependenciesConfig(EditControllerModel.SaveFilterDependenciesConfig parameters) =>
            Answer(() => Edit.SaveFilterDependenciesConfig(parameters.SearchId, parameters.ObjectName, parameters.PropertyName, parameters.Dependencies));

        [HttpPost]
        public JsonResult GetEditConfig(EditControllerModel.GetEditConfig parameters) =>
            Answer(() => Edit.GetEditConfig(parameters.ObjectName));

        [HttpPost]
        public JsonResult GetProcessParamsConfig(EditControllerModel.GetProcessParamsConfig parameters) =>
            Answer(() => Edit.GetProcessParamsConfig(parameters.ProcessName));

        [HttpPost]
        public JsonResult GetReportParamsConfig(EditControllerModel.GetReportParamsConfig parameters) =>
            Answer(() => Edit.GetReportParamsConfig(parameters.ReportName));

        [HttpPost]
        public JsonResult GetPropertyBasicConfig(EditControllerModel.GetPropertyBasicConfig parameters) =>
            Answer(() => Edit.GetPropertyBasicConfig(parameters.ObjectName, parameters.PropertyName));
    }
}
