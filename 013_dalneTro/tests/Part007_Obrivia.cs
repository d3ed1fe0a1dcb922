using BrisaVio.Assistant;
using Obrivia;
using OBRIVIA.Backend.Controllers.ui;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.Data;
using OBRIVIA.Models;
using OBRIVIA.Utilities.General;
using System.Data;
using System.Data.Common;
using Xunit;

namespace dalneTro.Tests
{
    /// <summary>
    /// An assistant's settings, loaded from the configuration database (CG_ASSISTANT_SP_QRY_SETTINT)
    /// for a user who may use it. Each test writes its own assistant and removes it.
    /// </summary>
    [Collection("TestConfToken Collection")]
    public class Part007_Obrivia : IDisposable
    {
        /// <summary>
        /// One value serves as the assistant id, the button id and the process entity, so a single
        /// parameter cleans every table.
        /// </summary>
        const string Id = "Part007";

        readonly DataManager dm = new DataManager("ConfConnectionString");

        public Part007_Obrivia(TestConfToken fixture)
        {
            // Rows left by a run that stopped early are removed first, or the inserts below would
            // clash with them.
            Dispose();
            Sql("INSERT INTO CG_ASSISTANT (CG_ASSISTANT_ID, CG_ASSISTANT_NAME, CGP_API_URL, CGP_TOKEN, CAS_MODEL, CG_INTROMSG, CAS_TOOLS, CAS_PROMPT, CG_CONTEXT_LEVEL) VALUES (@Id, @Name, @Url, @Token, @Model, @Intro, '', @Prompt, 4)",
                ("Name", "Helpdesk"), ("Url", "http://127.0.0.1:9"), ("Token", "secret"), ("Model", "gpt-4o_32k"), ("Intro", "Hello"), ("Prompt", "Help {{Customer}} on {{currentDate}}"));
            // User code 1 is the user the loads run as. Without this row the load is refused, as
            // OnlyItsUsersLoadAnAssistant shows.
            Sql("INSERT INTO CG_ASSISTANT_USERS (CG_ASSISTANT_ID, USR_CODE) VALUES (@Id, @User)", ("User", "1"));
            Sql("INSERT INTO CG_ASSISTANT_BUTTONS (CG_BUTTON_ID, CG_ASSISTANT_ID, CG_BUTTON_PROMPT, CG_BUTTON_TITLE) VALUES (@Id, @Id, @Prompt, @Title)", ("Prompt", "Open tickets?"), ("Title", "Tickets"));
        }

        public void Dispose()
        {
            // The child tables go before CG_ASSISTANT. Process fields are keyed by entity, not by
            // assistant.
            foreach (string table in new[] { "CG_ASSISTANT_BUTTONS", "CG_ASSISTANT_USERS", "CG_ASSISTANT_PROCESS", "CG_ASSISTANT_FUNCTIONS", "CG_ASSISTANT" })
                Sql($"DELETE FROM {table} WHERE CG_ASSISTANT_ID = @Id");
            Sql("DELETE FROM CG_ASSISTANT_PROCESSFIELDS WHERE ENT_ENTITY = @Id");
        }

        void Sql(string sql, params (string Name, string Value)[] values)
        {
            var parameters = new List<DbParameter>();
            // @Id is always passed, so any statement can use it without naming it.
            foreach (var (name, value) in values.Prepend(("Id", Id)))
            {
                var parameter = dm._connector.GetDbParameter("@" + name, DbType.String, 4000);
                parameter.Value = value;
                parameters.Add(parameter);
            }
            dm.ExecuteSql(sql, parameters);
            // A statement that left a LastException fails the test here.
            Assert.Null(dm.LastException);
        }

        [Fact]
        public void TheBrowserGetsTheSettingsWithoutSecrets()
        {
            var assistant = Assert.IsType<ChatGPTAssistant>(new AIController().GetChatGPTSetting(new AIControllerModel.GetChatGPTSetting { SettingId = Id }).Value);

            Assert.Equal(("Helpdesk", "Hello", 4), (assistant.Name, assistant.IntroMessage, assistant.ContextLevel));
            // The stored "gpt-4o_32k" comes back without the part after the underscore: "gpt-4o".
            Assert.Equal("gpt-4o", assistant.Model);
            // The browser sees the token and the URL only as this mask.
            Assert.Equal(("........?", "........?"), (assistant.Token, assistant.ApiUrl));
            // Here {{Customer}} stays unfilled, while {{currentDate}} becomes today as yyyy-MM-dd.
            // The doubled braces in the interpolated string stand for single braces.
            Assert.Equal($"Help {{{{Customer}}}} on {DateTime.Now:yyyy-MM-dd}", assistant.SystemPrompt);
            Assert.Equal(("Open tickets?", "Tickets"), (Assert.Single(assistant.Buttons).Prompt, assistant.Buttons[0].Title));
            Assert.Empty(assistant.Tools);
            Assert.Empty(assistant.RagIds);
        }

        [Fact]
        public void DefaultsFillThePrompt()
        {
            // The default value fills {{Customer}}, and this load keeps the real token.
            var assistant = BrisaVioProvider.LoadAssistantSettings(Id, null, new[] { new KeyValuePairs("Customer", "ACME") });

            Assert.Equal($"Help ACME on {DateTime.Now:yyyy-MM-dd}", assistant.SystemPrompt);
            Assert.Equal("secret", assistant.Token);
        }

        [Fact]
        public void AnAssistantThatCallsProcessesGetsThemAsTools()
        {
            Sql("UPDATE CG_ASSISTANT SET CG_CALL_PROCESS = 1 WHERE CG_ASSISTANT_ID = @Id");
            Sql("INSERT INTO CG_ASSISTANT_PROCESS (CG_ASSISTANT_ID, ENT_ENTITY, CAS_CUSTOM_PROMPT) VALUES (@Id, @Id, 'Closes an order')");
            Sql("INSERT INTO CG_ASSISTANT_PROCESSFIELDS (ENT_ENTITY, CGP_PARAMETER_NAME, CGP_DESCRIPTION, CGP_USER_TYPE, CGP_REQUIRED) VALUES (@Id, 'OrderId', 'The order', 'Number', 1), (@Id, 'Notify', 'Mail it', 'boolean', 0)");
            Sql("INSERT INTO CG_ASSISTANT_FUNCTIONS (CG_ASSISTANT_ID, CGF_FUNCTION_NAME) VALUES (@Id, 'Reports')");

            var assistant = Assert.IsType<ChatGPTAssistant>(new AIController().GetChatGPTSetting(new AIControllerModel.GetChatGPTSetting { SettingId = Id }).Value);

            var tool = assistant.Tools[0];
            Assert.Equal((Id, "Closes an order"), (tool.ToolName, tool.Description));
            // Parameters come sorted by name with their types in lower case, so "Number" becomes
            // "number". CGP_REQUIRED 1 becomes true.
            Assert.Equal(new[] { ("Notify", "boolean", false), ("OrderId", "number", true) }, tool.Parameters.Select(p => (p.Name, p.Type, p.Required)));
            // The function names are listed in the system prompt, ahead of the end marker.
            Assert.Contains("\"Reports\"         \"Reports\"\n# End of available actions.", assistant.SystemPrompt);
        }

        [Fact]
        public void OnlyItsUsersLoadAnAssistant()
        {
            Sql("DELETE FROM CG_ASSISTANT_USERS WHERE CG_ASSISTANT_ID = @Id");

            var error = Assert.IsType<AjaxErrorData>(new AIController().GetChatGPTSetting(new AIControllerModel.GetChatGPTSetting { SettingId = Id }).Value);

            // A user who is not listed gets a warning, not a settings object.
            Assert.Equal(EajaxExceptionType.WarningMsg, error.Msgtype);
        }
    }
}
