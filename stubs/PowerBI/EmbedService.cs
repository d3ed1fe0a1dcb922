// Stand-in for the PowerBI embedding service code (namespace PowerBI.Services), which is not a
// package any registry serves here. No PowerBI service is configured behind it: EmbedReport
// fills nothing, returns false and says so in EmbedConfig.ErrorMessage.
namespace PowerBI.Services
{
    public class EmbedConfig
    {
        public string ErrorMessage { get; set; }
    }

    public class EmbedService
    {
        public EmbedConfig EmbedConfig { get; } = new EmbedConfig();

        public bool EmbedReport(string reportId, IDictionary<string, object> token, string filter, string roles)
        {
            EmbedConfig.ErrorMessage = "No PowerBI service is configured.";
            return false;
        }
    }
}
