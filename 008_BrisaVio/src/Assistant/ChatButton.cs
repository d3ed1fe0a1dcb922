/*
 * Holds one chat shortcut button bound to an assistant and turns it into a JSON object whose key
 * names come from StringTable.
 */
using Resources;
using Newtonsoft.Json.Linq;

namespace BrisaVio.Assistant
{
	public class ChatButton
	{
		public string ButtonId { get; set; }

		public string AssistantId { get; set; }


		public string Prompt { get; set; }

		public string IconName { get; set; }


		public string Title { get; set; }

		/// <summary>
		/// Writes four of the five properties; IconName is not put in the JSON.
		/// </summary>
		public JObject ToJson() 
		{
			return new JObject
			{
				{ StringTable.GetString136(), ButtonId },
				{ StringTable.GetString137(), AssistantId },
				{ StringTable.GetString138(), Prompt },
				{ StringTable.GetString139(), Title },
			};
		}
	} 
}
