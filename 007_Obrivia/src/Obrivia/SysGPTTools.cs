using BrisaVio.Assistant;
using BrisaVio.Utils;
using OBRIVIA.Configuration.Tokens;
using OBRIVIA.Exceptions;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obrivia
{
    /// <summary>
    /// The assistant's built-in tools that BrisaVioProvider registers (AddTools, CreateInstance).
    /// What these tools do is not in this code base: each one throws, so a chat that calls one
    /// stops there.
    /// </summary>
    public static class SysGPTTools
    {
        /// <summary>
        /// Typed to return ChatGPTProcessResult so that each tool can write return Missing(...). It
        /// always throws and never returns.
        /// </summary>
        static ChatGPTProcessResult Missing(string toolName)
        {
            throw new LocalizedException("The assistant tool {0} is not in this code base.", toolName);
        }

        /// <summary>
        /// InsertObject and ShowInsertedObjects take tool before assistant, while the other tools
        /// take assistant first. Registration must pass the arguments in each method's own order.
        /// </summary>
        public static ChatGPTProcessResult InsertObject(ChatGPTTool tool, ChatGPTAssistant assistant, int optIndex, string toolId, List<ChatMessage> messages, ConfToken context)
        {
            return Missing(nameof(InsertObject));
        }

        public static ChatGPTProcessResult ShowInsertedObjects(ChatGPTTool tool, ChatGPTAssistant assistant, int optIndex, string toolId, List<ChatMessage> messages, ConfToken context)
        {
            return Missing(nameof(ShowInsertedObjects));
        }

        /// <summary>
        /// Missing throws before Task.FromResult runs, so the exception is raised by the call
        /// itself rather than surfacing when the task is awaited.
        /// </summary>
        public static Task<ChatGPTProcessResult> ExecuteSQL(ChatGPTAssistant assistant, ChatGPTTool tool, int optIndex, string toolId, List<ChatMessage> messages, ConfToken context, BrisaVio.BrisaVio mind)
        {
            return Task.FromResult(Missing(nameof(ExecuteSQL)));
        }

        /// <summary>
        /// Process, CreateTemplate and ExportToExcel take one extra flag or type argument each,
        /// between messages and context.
        /// </summary>
        public static ChatGPTProcessResult Process(ChatGPTAssistant assistant, ChatGPTTool tool, int optIndex, string toolId, List<ChatMessage> messages, bool isOffline, ConfToken context)
        {
            return Missing(nameof(Process));
        }

        public static ChatGPTProcessResult GenerateGraphic(ChatGPTAssistant assistant, ChatGPTTool tool, int optIndex, string toolId, List<ChatMessage> messages)
        {
            return Missing(nameof(GenerateGraphic));
        }

        public static ChatGPTProcessResult GetLastQuery(ChatGPTAssistant assistant, ChatGPTTool tool, int optIndex, string toolId, List<ChatMessage> messages, ConfToken context)
        {
            return Missing(nameof(GetLastQuery));
        }

        public static ChatGPTProcessResult GenerateDataModel(ChatGPTAssistant assistant, ChatGPTTool tool, int optIndex, string toolId, List<ChatMessage> messages)
        {
            return Missing(nameof(GenerateDataModel));
        }

        public static ChatGPTProcessResult GenerateTestData(ChatGPTAssistant assistant, ChatGPTTool tool, int optIndex, string toolId, List<ChatMessage> messages)
        {
            return Missing(nameof(GenerateTestData));
        }

        public static ChatGPTProcessResult CreateObject(ChatGPTAssistant assistant, ChatGPTTool tool, int optIndex, string toolId, List<ChatMessage> messages, ConfToken context)
        {
            return Missing(nameof(CreateObject));
        }

        public static ChatGPTProcessResult getTemplateExamples(ChatGPTAssistant assistant, ChatGPTTool tool, int optIndex, string toolId, List<ChatMessage> messages)
        {
            return Missing(nameof(getTemplateExamples));
        }

        public static ChatGPTProcessResult GetTemplateProperties(ChatGPTAssistant assistant, ChatGPTTool tool, int optIndex, string toolId, List<ChatMessage> messages, ConfToken context)
        {
            return Missing(nameof(GetTemplateProperties));
        }

        public static ChatGPTProcessResult CreateTemplate(ChatGPTAssistant assistant, ChatGPTTool tool, int optIndex, string toolId, List<ChatMessage> messages, string templateType, ConfToken context)
        {
            return Missing(nameof(CreateTemplate));
        }

        public static ChatGPTProcessResult ModifyTemplate(ChatGPTAssistant assistant, ChatGPTTool tool, int optIndex, string toolId, List<ChatMessage> messages, string templateType)
        {
            return Missing(nameof(ModifyTemplate));
        }

        public static ChatGPTProcessResult ExportToExcel(ChatGPTAssistant assistant, ChatGPTTool tool, int optIndex, string toolId, List<ChatMessage> messages, bool option, ConfToken context)
        {
            return Missing(nameof(ExportToExcel));
        }
    }
}
