/*
 * Carries the mail settings that GetConfigObj reads for one entity from Mails_Objects_Config;
 * marked serializable.
 */
namespace OBRIVIA.Mails
{
    [System.Serializable]
    public class MailObjectSettings
    {
        public string EmailField 
        {
            get; set;
        }
        public bool DomainFilter
        {
            get; set;
        }

        public string KeyProperty
        {
            get; set;
        }

        public MailObjectSettings()
        {

        }
    }
}
