/*
 * Mirrors the MailChimp lists fetched for an API key into local tables. Every row in
 * MailChimp_Lists is first marked unsynchronized. Each fetched list is then loaded by Id, filled
 * from its contact, campaign defaults and stats, inserted or updated, and flagged synchronized.
 * Its contact rows are then replaced with the members fetched for it. Problems go into the
 * caller's error builder instead of being thrown, and the return value only tells whether an
 * exception reached the catch block.
 */
using OBRIVIA.Data;
using OBRIVIA.Localization;
using OBRIVIA.Objects;
using OBRIVIA.Objects.Settings;
using static OBRIVIA.Processing.ProcessManager;
using OBRIVIA.Utilities.General;
using MailChimp.Net;
using MailChimp.Net.Interfaces;
using MailChimp.Net.Models;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text;

namespace OBRIVIA
{
    public partial class VelreTraChimp
    {
        //-----------------------------------------------------------------------------------------------        
        public static Boolean SaveLists(String ApiKey, ref StringBuilder listaErrores, ProcessHelper Ret, DataManager cdm)
        {
            IEnumerable<List> listaTemp;
            EntityObject eoTemp;
            Translator translator = new Translator();

            try
            {
                listaTemp = GetLists(ApiKey);

                // This reset runs before the loop, so a list MailChimp no longer returns keeps
                // Synchronized = 0, while each list written below gets 1.
                cdm.ExecuteSql("Update MailChimp_Lists set Synchronized = 0");

                // With no lists, a message is recorded but the method still returns true.
                if (listaTemp.Count() > 0)
                {
                    foreach (dynamic list in listaTemp)
                    {
                        // Single quotes in the Id are doubled so the filter stays a valid SQL
                        // literal; the entity's IsNew then decides between insert and update.
                        eoTemp = new EntityObject("sysMailChimp_List", "Id = '" + Convert.ToString((object)list.Id).Replace("'", "''") + "'", Ret.ConfToken, cdm);

                        // Casting the dynamic value to object lets Convert.ToString bind at
                        // compile time rather than at runtime.
                        eoTemp["Id"] = list.Id;
                        eoTemp["WebId"] = list.WebId;
                        eoTemp["Name"] = list.Name;

                        eoTemp["Company"] = list.Contact.Company;
                        eoTemp["Address1"] = list.Contact.Address1;
                        eoTemp["Address2"] = list.Contact.Address2;
                        eoTemp["City"] = list.Contact.City;
                        eoTemp["State"] = list.Contact.State;
                        eoTemp["Zip"] = list.Contact.Zip;
                        eoTemp["Country"] = list.Contact.Country;
                        eoTemp["Phone"] = list.Contact.Phone;

                        // Blank optional text is stored as DBNull rather than as an empty value.
                        eoTemp["PermissionReminder"] = Util.IsBlank(list.PermissionReminder) ? DBNull.Value : list.PermissionReminder;

                        eoTemp["DefaultCampaignFromName"] = Util.IsBlank(list.CampaignDefaults.FromName) ? DBNull.Value : list.CampaignDefaults.FromName;
                        eoTemp["DefaultCampaignFromEmail"] = Util.IsBlank(list.CampaignDefaults.FromEmail) ? DBNull.Value : list.CampaignDefaults.FromEmail;
                        eoTemp["DefaultCampaignSubject"] = Util.IsBlank(list.CampaignDefaults.Subject) ? DBNull.Value : list.CampaignDefaults.Subject;
                        eoTemp["DefaultCampaignLanguage"] = Util.IsBlank(list.CampaignDefaults.Language) ? DBNull.Value : list.CampaignDefaults.Language;

                        eoTemp["EmailTypeOption"] = Util.IsBlank(list.EmailTypeOption) ? DBNull.Value : list.EmailTypeOption;
                        eoTemp["Visibility"] = Util.IsBlank(list.Visibility) ? DBNull.Value : list.Visibility;
                        eoTemp["DateCreated"] = list.DateCreated;

                        eoTemp["MemberCount"] = list.Stats.MemberCount;
                        eoTemp["CampaignCount"] = list.Stats.CampaignCount;

                        eoTemp["Synchronized"] = 1;

                        // Debemos generar la información de la tabla relacionada.
                        // Members : https://mailchimp.com/developer/marketing/api/list-members/list-members-info/

                        if (eoTemp.IsNew)
                        {
                            // A failed save is recorded with the entity's last exception, and the
                            // loop still goes on to this list's members.
                            if (!eoTemp.InsertProcess(eoTemp.TableName, ObjectSettings.eUpdateType.Standard))
                                listaErrores.AppendLine(translator.Translate("Error saving a list: ", eTranslation_Areas.BaseArea) + eoTemp.LastException);
                        }
                        else
                        {
                            if (!eoTemp.UpdateProcess(ObjectSettings.eUpdateType.Standard))
                                listaErrores.AppendLine(translator.Translate("Error updating a list: ", eTranslation_Areas.BaseArea) + eoTemp.LastException);
                        }

                        // Members are fetched even when the list row itself failed to save.
                        IEnumerable<Member> miembros = GetListMembers(ApiKey, list.Id);

                        // Existing rows for this list are removed first, so running this again
                        // replaces the addresses rather than adding them a second time.
                        var pListId = cdm._connector.GetDbParameter();
                        pListId.ParameterName = cdm.ParameterNamePrefix + "ListId";
                        // The list Id goes in as a parameter here, while the inserts below build
                        // literals by doubling quotes.
                        pListId.Value = Convert.ToString((object)list.Id);
                        cdm.ExecuteSql("Delete from MailChimp_Lists_Contacts where ListId = " + pListId.ParameterName, new List<System.Data.Common.DbParameter> { pListId });
                        // Each row takes the ListId carried by the member, not the list's Id. A
                        // null field adds nothing to the string, so it is saved as ''. For
                        // example, the address o'neil@x becomes 'o''neil@x'.
                        foreach (Member member in miembros)
                            cdm.ExecuteSql("Insert into MailChimp_Lists_Contacts(ListId, EmailAddress) values ('" + member.ListId?.Replace("'", "''") + "', '" + member.EmailAddress?.Replace("'", "''") + "')");
                    }
                }
                else
                    listaErrores.AppendLine(translator.Translate("No MailChimp lists found", eTranslation_Areas.BaseArea));

                // True is returned even when errors were collected during the loop.
                return true;
            }
            catch (Exception ex)
            {
                // The full exception text, including its stack trace, is recorded.
                listaErrores.AppendLine(ex.ToString());
                return false;
            }
        }
    }
}
