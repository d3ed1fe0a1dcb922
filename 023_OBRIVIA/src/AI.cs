using System.Collections.Generic;
using BrisaVio.Assistant;
using Newtonsoft.Json;
using Obrivia;

namespace OBRIVIA
{
    /// <summary>
    /// The AI assistant's handler for the web (AIController) and the offline processes (Offline):
    /// BrisaVioProvider loads the assistant and builds its chat engine.
    /// </summary>
    public class AI
    {
        /// <summary>
        /// The assistant's settings as the browser gets them: its token, API address and web
        /// search keys are voided. RequestChatGPT fills them in again from the database.
        /// </summary>
        public static ChatGPTAssistant GetChatGPTSetting(string SettingId)
        {
            return BrisaVioProvider.VoidSensitiveVars(BrisaVioProvider.LoadAssistantSettings(SettingId));
        }

        /// <summary>
        /// Messages is the conversation so far, a JSON array of ChatMessage. The answer is what
        /// the chat engine gives back: the assistant's message, or its structured response.
        /// </summary>
        public static object RequestChatGPT(ChatGPTAssistant Chat, string Messages, string ConversationId = "", string ConversationType = "Chat")
        {
            BrisaVio.BrisaVio mind = BrisaVioProvider.CreateInstance(Chat, ConversationId, ConversationType);
            List<ChatMessage> messages = JsonConvert.DeserializeObject<List<ChatMessage>>(Messages);

            return mind.ChatAsync(messages, ConversationId, Chat.AssistantId).Result;
        }
    }
}
