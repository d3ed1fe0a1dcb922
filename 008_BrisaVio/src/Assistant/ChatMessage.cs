/*
 * Models one message in a chat history: a role, content parts and optional tool data. ToJson
 * chooses one of three shapes based on IsTool and ToolCalls. FilterContext trims a history so that
 * it starts at a chosen earlier message.
 */
using Resources;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace BrisaVio.Assistant
{
	public class ChatMessage
	{
		public const string SYS_ROLE = "system";
		public const string USER_ROLE = "user";
		public const string TOOL_ROLE = "tool";

		private string? _role;
		private ChatMessageContent[]? _content;
		private bool _isTool;
		private string? _toolId;
		private string? _toolName;
		private string? _toolCalls;
		private bool _isManual;

		public string Role
		{
			get => _role;
			set => _role = value;
		}

		public ChatMessageContent[] Content
		{
			get => _content;
			set => _content = value;
		}

		public bool IsTool
		{
			get => _isTool;
			set => _isTool = value;
		}

		public string ToolId
		{
			get => _toolId;
			set => _toolId = value;
		}

		public string ToolName
		{
			get => _toolName;
			set => _toolName = value;
		}
		public string? ToolCalls
		{
			get => _toolCalls;
			set => _toolCalls = value;
		}

		public bool IsManual
		{
			get => _isManual;
			set => _isManual = value;
		}

		/// <summary>
		/// Wraps the text in a single content part whose type is GetString38, the same type
		/// GetPlainTextContent reads back.
		/// </summary>
		public static ChatMessageContent[] SetTextContent(string message)
		{
			return new ChatMessageContent[1] { new ChatMessageContent(StringTable.GetString38(), message, null, null) };
		}

		/// <summary>
		/// Joins the text of every GetString38-typed part with no separator; a null Content or no
		/// matching parts gives an empty string.
		/// </summary>
		public string GetPlainTextContent()
		{
			List<ChatMessageContent>? textContent = Content?.Where(c => c.Type == StringTable.GetString38())?.ToList();
			if (textContent == null || !textContent.Any()) return string.Empty;

			return string.Join(string.Empty, textContent?.Select(c => c.Content)) ?? string.Empty;
		}

		public JObject ToJson()
		{
			JArray valuesJ = new JArray();
			if (Content != null)
			{
				foreach (ChatMessageContent content in Content)
				{
					JObject? contJ = content.ToJson();
					if (contJ != null) valuesJ.Add(contJ);
				}
			}

			// IsTool is checked first, so a tool message with ToolCalls set still gets the tool
			// shape.
			if (IsTool)
			{
				return new JObject
				{
					{ StringTable.GetString35(), Role },
					{ StringTable.GetString21(), valuesJ },
					{ StringTable.GetString66(), ToolId},
					{ StringTable.GetString61(), ToolName}
				};
			}
			else if (ToolCalls != null)
			{
				// ToolCalls must hold JSON array text, or JArray.Parse throws; content is written
				// as null here.
				return new JObject
				{
					{ StringTable.GetString35(), Role },
					{ StringTable.GetString21(), null},
					{ StringTable.GetString45(), JArray.Parse(ToolCalls)}
				};
			}
			else
			{
				return new JObject
				{
					{ StringTable.GetString35(), Role },
					{ StringTable.GetString21(), valuesJ },

				};
			}
		}

		/// <summary>
		/// Counts messages whose role is GetString165 and keeps the list from the contextLevel-th
		/// last of them onward. With contextLevel 2 and such messages at positions 1, 3 and 5 of
		/// seven, the count is 3 and the target is the one at 3, so positions 3 to 6 are returned.
		/// A contextLevel of 0 or less, or no more matching messages than that, returns the same
		/// list instance.
		/// </summary>
		public static List<ChatMessage> FilterContext(List<ChatMessage> messages, int contextLevel)
		{
			List<ChatMessage> filtered = messages.FindAll(c => c.Role == StringTable.GetString165());

			if (contextLevel > 0 && filtered.Count() > contextLevel)
			{
				ChatMessage targetMessage = filtered[filtered.Count - contextLevel];
				// Matches by reference, and the target comes from this list, so the index is
				// always found.
				int startIndex = messages.FindLastIndex(c => c == targetMessage);
				return messages.GetRange(startIndex, messages.Count - startIndex);
			}
			return messages;
		}
	}
}
