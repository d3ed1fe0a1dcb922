/*
 * Three nested holders; the two with required members force object initializers to set SettingId
 * or ObjectWhere, while the chat one starts with a new assistant and empty Messages.
 */
using BrisaVio.Assistant;

namespace OBRIVIA.Backend.Models.ui
{
    public class AIControllerModel
    {
        public AIControllerModel() { }


        public class RequestChatGPT
        {
            public ChatGPTAssistant Chat { get; set; } = new ChatGPTAssistant();
            public string Messages { get; set; } = "";
        }

        public class GetChatGPTSetting
        {
            public required string SettingId { get; set; }
        }

        public class GetSavedTabled
        {
            public required string ObjectWhere { get; set; }
        }
    }
}
