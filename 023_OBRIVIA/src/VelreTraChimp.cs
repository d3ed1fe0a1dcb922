/*
 * Copies MailChimp campaigns, their recipients and their report figures into local tables, using
 * the supplied API key. SaveCampaigns first clears the Synchronized flag on every stored campaign,
 * then upserts each fetched campaign with the flag set back to 1, so rows still at 0 afterwards
 * were not returned by this run. The recipients of each campaign are passed as a table to a stored
 * procedure, and afterwards each report is upserted into a separate info table. Problems are
 * collected as text in the caller's builder instead of stopping the run.
 */
using System.Security.Cryptography;
using Microsoft.Extensions.Hosting;
using MailChimp.Net;
using MailChimp.Net.Models;
using OBRIVIA.Configuration.Tokens;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using OBRIVIA.Objects;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Data;
using OBRIVIA.Localization;
using static OBRIVIA.Objects.Settings.ObjectSettings;
using static OBRIVIA.Localization.Translator;
using System.Text;
using static OBRIVIA.Processing.ProcessManager;

namespace OBRIVIA
{
    public partial class VelreTraChimp
    {
		public static bool SaveCampaigns(string ApiKey, ref System.Text.StringBuilder listaErrores, OBRIVIA.Processing.ProcessManager.ProcessHelper Ret, DataManager cdm)
		{
			// Bloque creación de objeto campañas traidas con la API			
			IEnumerable<Campaign> allcampaigns = null;
			IEnumerable<SentTo> campaigncontacts = null;

			IEnumerable<Report> reportscampaigns = null;

			EntityObject objCampañas = null;
			OBRIVIA.Localization.Translator translatorLista = new OBRIVIA.Localization.Translator();
			// A single parameter collection, reused for every recipient stored procedure call.
			BaseCollection collpCampañas = new BaseCollection();

			try
			{
				allcampaigns = VelreTraChimp.GetCampaigns(ApiKey);
				// Run before the loop so that only campaigns returned now are marked 1 again. If
				// the list is empty, every stored campaign stays at 0.
				cdm.ExecuteSql("Update MailChimp_Campaigns set Synchronized = 0");

				if (allcampaigns.Count() > 0)
				{                    
					foreach (dynamic campaign in allcampaigns)
					{
						// Loads the existing row by Id, or starts a new one. Single quotes in the
						// Id are doubled so it fits inside the quoted filter, so an Id of a'b
						// becomes 'a''b'.
						objCampañas = new EntityObject("sysMailChimp_Campaign", ("Id = '" + Convert.ToString(campaign.Id).Replace("'", "''") + "'"), Ret.ConfToken, cdm);
						objCampañas["Id"] = campaign.Id;
						objCampañas["WebId"] = campaign.WebId;
						objCampañas["Type"] = campaign.Type;
						objCampañas["CreateTime"] = campaign.CreateTime;
						objCampañas["Status"] = campaign.Status;
						objCampañas["EmailsSent"] = campaign.EmailsSent;
						objCampañas["SendTime"] = (Util.IsBlank(campaign.SendTime) ? DBNull.Value : campaign.SendTime);
						objCampañas["ContentType"] = (Util.IsBlank(campaign.ContentType) ? DBNull.Value : campaign.ContentType);
						objCampañas["SubjectLine"] = (Util.IsBlank(campaign.Settings.SubjectLine) ? DBNull.Value : campaign.Settings.SubjectLine);
						objCampañas["PreviewText"] = (Util.IsBlank(campaign.Settings.PreviewText) ? DBNull.Value : campaign.Settings.PreviewText);
						// A campaign with no title gets a generated one, so Id 42ab is stored as
						// "Campaña 42ab".
						objCampañas["Title"] = (Util.IsBlank(campaign.Settings.Title) ? ("Campaña " + campaign.Id) : campaign.Settings.Title);
						objCampañas["FromName"] = (Util.IsBlank(campaign.Settings.FromName) ? DBNull.Value : campaign.Settings.FromName);
						objCampañas["ReplyTo"] = (Util.IsBlank(campaign.Settings.ReplyTo) ? DBNull.Value : campaign.Settings.ReplyTo);
						objCampañas["FolderId"] = (Util.IsBlank(campaign.Settings.FolderId) ? DBNull.Value : campaign.Settings.FolderId);
						// A template id of 0 is stored as null, the same as a missing one.
						objCampañas["TemplateId"] = ((Util.IsBlank(campaign.Settings.TemplateId) || campaign.Settings.TemplateId == 0) ? DBNull.Value : campaign.Settings.TemplateId);
						objCampañas["ListId"] = (Util.IsBlank(campaign.Recipients.ListId) ? DBNull.Value : campaign.Recipients.ListId);
						// Stored as 1 when any segment options are present and 0 otherwise.
						objCampañas["Segmented"] = (Util.IsBlank(campaign.Recipients.SegmentOptions) ? 0 : 1);

						objCampañas["Synchronized"] = 1;

						// IsNew, set by the load above, decides between insert and update. A
						// failed save is logged and the loop goes on to the next campaign.
						if (objCampañas.IsNew)
						{
							if(!objCampañas.InsertProcess(objCampañas.TableName,  OBRIVIA.Objects.Settings.ObjectSettings.eUpdateType.Standard))
								listaErrores.AppendLine(translatorLista.Translate("Error saving a campaign: ") + objCampañas.LastException.ToString());
						}
						else
						{
							if(!objCampañas.UpdateProcess(OBRIVIA.Objects.Settings.ObjectSettings.eUpdateType.Standard))
								listaErrores.AppendLine(translatorLista.Translate("Error updating a campaign: ") + objCampañas.LastException.ToString());
						}
						// Recipients are fetched even when saving the campaign failed.
						campaigncontacts = VelreTraChimp.GetCampaignsRecipients(ApiKey, campaign.Id);
						if(campaigncontacts.Count() > 0)
						{
							DataTable dt = SQLUtilities.ArrayToDatatable(campaigncontacts.ToList());
							// Cleared so the previous campaign's Data parameter is replaced and
							// not added twice.
							collpCampañas.Clear();
							collpCampañas.Add("Data", dt);
							cdm.ExecuteStored("pNet_InsertMailChimpCampaignsContacts", collpCampañas);
						}
					}
				}
				else
                {
					// An empty list is only logged. The reports stage still runs.
					listaErrores.AppendLine(translatorLista.Translate("No MailChimp campaigns found"));                    
				}

				//Datos de las campañas
				reportscampaigns = VelreTraChimp.GetCampaignsInfo(ApiKey);

				if (reportscampaigns.Count() > 0)
				{                    
					foreach (dynamic campaign in reportscampaigns)
					{
						// Report rows go to their own table, matched on the same campaign Id, and
						// Synchronized is not set here.
						objCampañas = new EntityObject("sysMailChimp_CampaignInfo", ("Id = '" + Convert.ToString(campaign.Id).Replace("'", "''") + "'"), Ret.ConfToken, cdm);

						objCampañas["Id"] = campaign.Id;
						// Blank counters are stored as 0 and blank rates as 0.0, unlike the
						// campaign fields, which become null.
						objCampañas["EmailsSent"] = (Util.IsBlank(campaign.EmailsSent) ? 0 : campaign.EmailsSent);
						objCampañas["AbuseReports"] = (Util.IsBlank(campaign.AbuseReports) ? 0 : campaign.AbuseReports);
						objCampañas["Unsubscribed"] = (Util.IsBlank(campaign.Unsubscribed) ? 0 : campaign.Unsubscribed);
						objCampañas["OpensTotal"] = (Util.IsBlank(campaign.Opens.OpensTotal) ? 0 : campaign.Opens.OpensTotal);
						objCampañas["UniqueOpens"] = (Util.IsBlank(campaign.Opens.UniqueOpens) ? 0 : campaign.Opens.UniqueOpens);
						objCampañas["OpenRate"] = (Util.IsBlank(campaign.Opens.OpenRate) ? 0.0 : campaign.Opens.OpenRate);
						// A missing last open or last click time is stored as null, not 0.
						objCampañas["LastOpen"] = (Util.IsBlank(campaign.Opens.LastOpen) ? DBNull.Value : campaign.Opens.LastOpen);
						objCampañas["ClicksTotal"] = (Util.IsBlank(campaign.Clicks.ClicksTotal) ? 0 : campaign.Clicks.ClicksTotal);
						objCampañas["UniqueClicks"] = (Util.IsBlank(campaign.Clicks.UniqueClicks) ? 0 : campaign.Clicks.UniqueClicks);
						objCampañas["ClickRate"] = (Util.IsBlank(campaign.Clicks.ClickRate) ? 0.0 : campaign.Clicks.ClickRate);
						objCampañas["LastClick"] = (Util.IsBlank(campaign.Clicks.LastClick) ? DBNull.Value : campaign.Clicks.LastClick);
						objCampañas["RecipientLikes"] = (Util.IsBlank(campaign.FacebookLikes.RecipientLikes) ? 0 : campaign.FacebookLikes.RecipientLikes);
						objCampañas["UniqueLikes"] = (Util.IsBlank(campaign.FacebookLikes.UniqueLikes) ? 0 : campaign.FacebookLikes.UniqueLikes);
						objCampañas["FacebookLikes"] = (Util.IsBlank(campaign.FacebookLikes.FacebookLikeCount) ? 0 : campaign.FacebookLikes.FacebookLikeCount);

						if (objCampañas.IsNew)
						{
							if(!objCampañas.InsertProcess(objCampañas.TableName,  OBRIVIA.Objects.Settings.ObjectSettings.eUpdateType.Standard))
								listaErrores.AppendLine(translatorLista.Translate("Error saving a campaign report: ") + objCampañas.LastException.ToString());
						}
						else
						{
							if(!objCampañas.UpdateProcess(OBRIVIA.Objects.Settings.ObjectSettings.eUpdateType.Standard))
								listaErrores.AppendLine(translatorLista.Translate("Error updating a campaign report: ") + objCampañas.LastException.ToString());
						}
					}
				}
				else
                {
					listaErrores.AppendLine(translatorLista.Translate("No MailChimp campaign reports found"));                    
				}

				// True even when single saves failed or nothing was found. Those cases only appear
				// in listaErrores.
				return true;
			}
			catch (Exception ex)
			{
				// Any exception stops the remaining work. Rows already written and the earlier
				// reset of Synchronized stay as they are.
				listaErrores.AppendLine(ex.ToString());
				
				return false;
			}
		}
	}
}
