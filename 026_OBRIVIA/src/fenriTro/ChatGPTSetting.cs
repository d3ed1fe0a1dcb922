/*
 * Plain settings holders for a chat model integration: a definition carries an API URL, bearer
 * token, model name, prompts, tool lists, a connection string, a numeric level and two access
 * flags. It also holds a list of ButtonPrompt entries, each with its own SettingId, icon, title
 * and prompt text.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace OBRIVIA.fenriTro
{
    public class ChatGPTSettingDefinition
    {
        #region Constructor

        public ChatGPTSettingDefinition()
        {
            
        }

		#endregion

        #region Properties

        public string SettingId { get; set; } = "";
        public string ApiUrl { get; set; } = "";
        public string BearerToken { get; set; } = "";
        public string Model { get; set; } = "";
        /// <summary>
        /// Has no initialiser, so unlike most strings here it starts null.
        /// </summary>
        public string IntroMessage { get; set; }
        public string SystemPrompt { get; set; } = "";
        /// <summary>
        /// Starts as an empty array, not null, so it can be enumerated at once.
        /// </summary>
        public string[] ToolsCategory { get; set; } = new string[0];
        public string ImplementedTools { get; set; } = "";
        public string ConnectionString { get; set; } = "";
        public int MaxLevel { get; set; }
        public bool CanAccessDB { get; set; }
        public bool CanCallProcesses { get; set; }
        /// <summary>
        /// Starts null; it must be assigned a list before items are added.
        /// </summary>
        public List<ButtonPrompt> PromptsBar { get; set; }



        #endregion
    }

    public class ButtonPrompt
    {
        public string ButtonId { get; set; }
        public string SettingId { get; set; }
        public string Prompt { get; set; }
        public string IconName { get; set; }
        public string Title { get; set; }
    }
}
