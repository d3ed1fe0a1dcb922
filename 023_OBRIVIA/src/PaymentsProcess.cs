/*
 * Starts a card payment for an entity. PayRequest reserves a new merchant order number in
 * Redsys_Logs, loads the entity type's payment settings through GetRedSysSettings, and works out
 * the amount in minor units and the return URLs. It then hands them to RedsysPayment, which signs
 * the merchant parameters and puts in Ret.JSCode a script that submits a form to the gateway.
 * Failures inside the try blocks set Ret.Success to false and Ret.LastException, and return false.
 */
using OBRIVIA;
using OBRIVIA.Data;
using OBRIVIA.Objects;
using OBRIVIA.Processing;
using OBRIVIA.Utilities;
using OBRIVIA.Utilities.General;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;

namespace OBRIVIA {
	public class PaymentsProcess {

		public static bool PayRequest(EntityObject Entity, ref ProcessManager.ProcessHelper Ret, object Amount = null) {
			try {
				var currentObject = (ICurrent)ServiceProvider.GetService(typeof(ICurrent));

				// A blank amount becomes 0, which makes the amount step below fall back to the
				// entity field named in the settings.
				if (Util.IsBlank(Amount)) {
					Amount = 0;
				}
				using var ctx = new DataManager(DataManager.ConfConnectionString, false, null, null, null);
				string objectToken = Entity.GetObjectToken, transactionID = ctx.GetValue(@"Select CAST(NEWID() AS nvarchar(100))").ToString(), merchantOrder;

				List<DbParameter> oParams = new List<DbParameter>();
				oParams.Add(new SqlParameter("@transactionId", SqlDbType.NVarChar, 100) { Value = transactionID });
				oParams.Add(new SqlParameter("@id", SqlDbType.NVarChar, -1) { Value = objectToken });
				oParams.Add(new SqlParameter("@userName", SqlDbType.NVarChar, 256) { Value = Ret.ConfToken.UserSecurity.UserName });

				// The order number is the largest existing MerchantOrder plus one, or 1000 when
				// the table is empty (ISNULL gives 999). The UPDLOCK and HOLDLOCK hints keep the
				// read range locked until the insert finishes, so concurrent requests cannot read
				// the same maximum.
				ctx.ExecuteSql("INSERT INTO Redsys_Logs(TransactionId, MerchantOrder, StatusId, CreatedDate, ObjectToken, UserName) SELECT @transactionId, ISNULL(MAX(MerchantOrder), 999) + 1,'Pending',GETDATE(),@id,@userName FROM Redsys_Logs WITH (UPDLOCK, HOLDLOCK)",
							   oParams);
				merchantOrder = ctx.GetValue("Select MerchantOrder FROM Redsys_Logs WHERE TransactionId=@transactionId", new List<DbParameter>() { new SqlParameter("@transactionId", SqlDbType.NVarChar, 100) { Value = transactionID } }).ToString();
				DataTable objectInfo = new DataTable();
				PaymentsProcess.GetRedSysSettings(Entity.Name, ref Ret, ref objectInfo);

				string m_sContableProcessName = !Util.IsBlank(objectInfo) ? objectInfo.Rows[0]["ProcessName"].ToString() : "";
				// A positive explicit amount wins, with any comma turned into a dot, so "12,5"
				// becomes "12.5". Otherwise the value comes from the entity field named by the
				// AmountField setting, or is empty when there is no such setting.
				object m_sAmount = Convert.ToDecimal(Amount.ToString().Replace(',', '.'), CultureInfo.InvariantCulture) > 0 ? Amount.ToString().Replace(',', '.') : Util.IsBlank(objectInfo) ? "" : Util.IsBlank(objectInfo.Rows[0]["AmountField"].ToString()) ? "" : Entity[objectInfo.Rows[0]["AmountField"].ToString()];

				string m_sSuccessMessage = !Util.IsBlank(objectInfo) ? objectInfo.Rows[0]["SuccessMessage"].ToString() : "";
				string m_sErrorMessage = !Util.IsBlank(objectInfo) ? objectInfo.Rows[0]["ErrorMessage"].ToString() : "";

				if (Util.IsBlank(m_sContableProcessName) || Util.IsBlank(m_sAmount)) {
					throw new System.ArgumentException("Incomplete object information");
				}

				decimal m_dAmount = Convert.ToDecimal(m_sAmount, CultureInfo.InvariantCulture);
				m_sAmount = m_dAmount.ToString("0.00");
				// The amount is sent in minor units: 12.5 formats as 12.50 (or 12,50 under a comma
				// culture), and stripping both separators gives 1250.
				int i_amount = Convert.ToInt32(m_sAmount.ToString().Replace(",", "").Replace(".", ""));

				var siteURI = currentObject.FullUrl;
				// Keeps FullUrl up to, but not including, its last slash; the webhook path and
				// both return paths are appended to this base.
				string siteURL = siteURI.Substring(0, siteURI.LastIndexOf("/"));
				string url = siteURL + "/Webhooks/RedSys";
				// The first character of each generated list-page URL is dropped before it is
				// appended to the site base. The OK URL carries the success message and the KO URL
				// the error message, each with an English default when the setting is blank.
				var m_sOkURL = URL.GeObjecttUrlByType(URL.PageType.list, Entity.Name, Entity.Where, "", Util.IsBlank(m_sSuccessMessage) ? "Successful payment" : m_sSuccessMessage, "").Substring(1);
				var m_sKOURL = URL.GeObjecttUrlByType(URL.PageType.list, Entity.Name, Entity.Where, "", "", Util.IsBlank(m_sErrorMessage) ? "Payment made incorrectly" : m_sErrorMessage).Substring(1);
				var urlOK = siteURL + m_sOkURL;
				var urlKO = siteURL + m_sKOURL;

				return PaymentsProcess.RedsysPayment(Entity, merchantOrder, i_amount.ToString(), url, urlOK, urlKO, ref Ret);
			}
			catch (Exception ex) {
				Ret.Success = false;
				Ret.LastException = ex;
				return false;
			}
		}

		/// <summary>
		/// Loads every RedSys_Settings row for the object name into ObjectInfo, of which PayRequest
		/// reads only the first. On a query error, ObjectInfo keeps the table it was given and the
		/// error goes to Ret.
		/// </summary>
		public static bool GetRedSysSettings(string ObjectName, ref ProcessManager.ProcessHelper Ret, ref DataTable ObjectInfo) {
			var ctx = new DataManager(DataManager.ConfConnectionString, false, null, null, null);
			try {
				List<DbParameter> oParams = new List<DbParameter>() { new SqlParameter("@objectName", SqlDbType.NVarChar, 50) { Value = ObjectName } };
				ObjectInfo = ctx.DataTable(@"SELECT ProcessName, AmountField, SuccessMessage, ErrorMessage, OnlySuccess FROM RedSys_Settings WHERE ObjectName=@objectName", oParams);
				return true;
			}
			catch (Exception ex) {
				Ret.Success = false;
				Ret.LastException = ex;
				return false;
			}

		}

		public static bool RedsysPayment(EntityObject Entity, string id, string amount, string url, string urlOK, string urlKO, ref ProcessManager.ProcessHelper Ret) {
			try {
				// A missing configuration entry makes the .Value access throw here; the catch
				// below records that error in Ret.
				var version = Config.AppSettings["Payments_Redsys_SignatureVersion"]!.Value;
				var miObj = new RedsysAPI();
				string merchantCode = Config.AppSettings["Payments_Redsys_MerchantCode"]!.Value, terminal = Config.AppSettings["Payments_Redsys_Terminal"]!.Value,
					currency = Config.AppSettings["Payments_Redsys_Currency"]!.Value, transactionType = Config.AppSettings["Payments_Redsys_Transaction"]!.Value,
					endPointUrl = Config.AppSettings["Payments_Redsys_URL"]!.Value, key = Config.AppSettings["Payments_Redsys_MerchantKey"]!.Value;
				miObj.SetParameter("DS_MERCHANT_AMOUNT", amount);
				miObj.SetParameter("DS_MERCHANT_ORDER", id);
				miObj.SetParameter("DS_MERCHANT_MERCHANTCODE", merchantCode);
				miObj.SetParameter("DS_MERCHANT_CURRENCY", currency);
				miObj.SetParameter("DS_MERCHANT_TRANSACTIONTYPE", transactionType);
				miObj.SetParameter("DS_MERCHANT_TERMINAL", terminal);
				miObj.SetParameter("DS_MERCHANT_MERCHANTURL", url);
				miObj.SetParameter("DS_MERCHANT_URLOK", urlOK);
				miObj.SetParameter("DS_MERCHANT_URLKO", urlKO);

				var parameters = miObj.createMerchantParameters();
				var signature = miObj.createMerchantSignature(key);
				var form = "<form id=\"redsysformpost\" action=\"{0}\" method=\"post\"><input name=\"Ds_SignatureVersion\" type=\"text\" id=\"Ds_SignatureVersion\" value=\"{1}\"></input><input name=\"Ds_MerchantParameters\" type=\"text\" id=\"Ds_MerchantParameters\" size=\"100\" value=\"{2}\"></input><input name=\"Ds_Signature\" type=\"text\" id=\"Ds_Signature\" size=\"50\" value=\"{3}\"></input><input name=\"ctl00\" type=\"submit\" value=\"Realizar Pago\"></input></form>";
				form = string.Format(form, endPointUrl, version, parameters, signature);
				// The script removes any earlier form with the same id, appends the new form to
				// the body and submits it. This sends the browser to the gateway endpoint with the
				// version, parameters and signature fields.
				var script = @"var form=$('#redsysformpost');if (form.length>0) {form.remove();};var html='" + form + @"';var template = $(html);var form = $('body').append(template);$('body').find('#redsysformpost').submit();";

				Ret.Success = true;
				Ret.JSCode = script;
				return true;
			}
			catch (Exception ex) {
				Ret.Success = false;
				Ret.LastException = ex;
				return false;
			}
		}

	}
}
