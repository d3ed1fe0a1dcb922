/*
 * Holds an assistant's settings, the tools it offers and how those tools are described and filled
 * in as JSON. ChatGPTAssistant is set up in one of three ways: empty for object initializers, from
 * positional values, or from a JObject whose six keys come from StringTable. ChatGPTTool owns a
 * list of ChatGPTToolParameter objects. ToJson and ToParameterJson build a schema-like description
 * from that list, each parameter giving its own type and description. MergeValues goes the other
 * way and copies values from a JSON response back into the same parameter objects.
 */
using Resources;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using BrisaVio.Features;

namespace BrisaVio.Assistant
{
	public class ChatGPTAssistant
	{
		/// <summary>
		/// What a web search gives back when it finds nothing it can read.
		/// </summary>
		public const string NoResultsFromWebMsg = "No extraible content found";

		public string AssistantId { get; set; }


		public string Name { get; set; }

		public string? ProfilePhoto { get; set; }

		public string Role { get; set; }


		public string? Description { get; set; }


		public string ApiUrl { get; set; }


		public string Token { get; set; }


		public string Model { get; set; }

		public string? Reasoning { get; set; }

		public string? Verbosity { get; set; }

		public string SystemPrompt { get; set; }


		public int ContextLevel { get; set; }


		public float? Temperature { get; set; }
		public string? IntroMessage { get; set; }
		public string? ConnectionString { get; set; }
		public bool CanAccessDB { get; set; }
		public bool CanCallProcesses { get; set; }
		public bool CanAccessWeb { get; set; }
		public string? WebSearchKey { get; set; }
		public string? WebSearchEngine { get; set; }
		public bool CanUseRAG { get; set; }
		public List<RAGConfig>? RagIds { get; set; }
		public List<ChatButton>? Buttons { get; set; }
		public List<ChatGPTTool>? Tools { get; set; }
		public string? Schema { get; set; }
		public string? SchemaName { get; set; }

		public ChatGPTAssistant() { }

		public ChatGPTAssistant(string assistantId, string apiUrl, string token, string model, string systemPrompt, int contextLevel)
		{
			AssistantId = assistantId;
			ApiUrl = apiUrl;
			Token = token;
			// Keeps only the text before the first underscore, so "abc_2" becomes "abc"; a model
			// name with no underscore is kept whole.
			Model = model.Split('_')[0];
			SystemPrompt = systemPrompt;
			ContextLevel = contextLevel;
		}

		public ChatGPTAssistant(JObject request)
		{
			// Each key must be present, because a missing key gives a null token and calling
			// ToString on it throws.
			AssistantId = request[StringTable.GetString140()].ToString();
			ApiUrl = request[StringTable.GetString141()].ToString();
			Token = request[StringTable.GetString142()].ToString();
			Model = request[StringTable.GetString143()].ToString();
			SystemPrompt = request[StringTable.GetString144()].ToString();
			// Int32.Parse throws a FormatException if the value is not whole-number text.
			ContextLevel = Int32.Parse(request[StringTable.GetString145()].ToString());
		}
	}
	public class ChatGPTTool
	{
		private string? _name;
		private string? _description;
		private List<ChatGPTToolParameter> _parameters;
		private JObject? _json;
		private string? _type;
		private bool _required;

		public string ToolName
		{
			get => _name;
			set => _name = value;
		}

		public string Description
		{
			get => _description;
			set => _description = value;
		}

		public List<ChatGPTToolParameter> Parameters
		{
			get => _parameters;
			set => _parameters = value;
		}

		public string Type
		{
			get => _type;
			set => _type = value;
		}
		public bool Required
		{
			get => _required;
			set => _required = value;
		}

		public ChatGPTTool() 
		{
			Parameters = new List<ChatGPTToolParameter>();
		}

		public ChatGPTTool(string toolName, string description)
		{
			ToolName = toolName;
			Description = description;
			Parameters = new List<ChatGPTToolParameter>();
		}

		public JObject ToJson()
		{
			// The JSON is built on the first call and then reused, so later changes to ToolName,
			// Description or Parameters do not show in what this returns.
			if (_json == null)
			{
				// The string from GetString62 is both the value of the outer type key and the key
				// of the nested object that holds the name, description and parameter block.
				JObject result = new JObject
				{
					{ StringTable.GetString37(), StringTable.GetString62() },
					{
						StringTable.GetString62(), new JObject
						{
							{ StringTable.GetString61(), ToolName },
							{ StringTable.GetString84(), Description },
							{
								StringTable.GetString85(), new JObject
								{
									{ StringTable.GetString37(), StringTable.GetString91() },
									{ StringTable.GetString146(), GetParametersJson() },
									{ StringTable.GetString147(), GetRequiredParameters() },
								}
							},
						}
					},
				};
				_json = result;
			}
			return _json;
		}

		/// <summary>
		/// Builds the parameter block afresh on every call and is never cached; by default it
		/// leaves out blocked parameters, unlike ToJson, which includes them all.
		/// </summary>
		public JObject ToParameterJson(bool omitLockedParams = true)
		{
			return new JObject
			{
				{ StringTable.GetString37(), StringTable.GetString91()},
				{ StringTable.GetString146(), GetParametersJson(omitLockedParams) },
				{ StringTable.GetString147(), GetRequiredParameters() },
			};
		}


		private JObject GetParametersJson(bool omitBlockedParams = false)
		{
			JObject parameters = new JObject();
			foreach (ChatGPTToolParameter param in Parameters)
			{
				// With omitBlockedParams false every parameter is added; with it true only those
				// whose Blocked is false are added.
				if (!omitBlockedParams || (omitBlockedParams && !param.Blocked))
				{
					// JObject.Add throws if two parameters share a name, since a key can only be
					// added once.
					parameters.Add(param.Name, param.ToJson());
				}
			}
			return parameters;
		}

		/// <summary>
		/// Both callers use the default, so only the names of parameters with Required set are
		/// returned; passing false would return every name.
		/// </summary>
		private JArray GetRequiredParameters(bool onlynames = true)
		{
			JArray parameters = new JArray();
			if (onlynames)
			{
				foreach (ChatGPTToolParameter param in Parameters)
				{
					if (param.Required)
					{
						parameters.Add(param.Name);
					}
				}
				return parameters;
			}
			return JArray.FromObject(Parameters.Select(x => x.Name).ToArray());
		}

		/// <summary>
		/// Reads the token at a StringTable path, parses its text as a JSON object and sets each
		/// parameter's Value to the text under its name, or null when that name is absent. A
		/// missing token or text that is not a JSON object throws.
		/// </summary>
		public bool MergeValues(JObject responseTool, int index)
		{
			JToken? rsponse = responseTool.SelectToken(StringTable.GetString148());
			JObject? values = JObject.Parse(rsponse.ToString());

			if (values == null) return false;

			foreach (ChatGPTToolParameter param in Parameters)
			{
				// When names repeat, this always finds the first parameter with that name, so
				// later parameters of the same name get no value.
				ChatGPTToolParameter toolParameter = Parameters.Where(x => x.Name == param.Name).FirstOrDefault();
				if (toolParameter != null)
				{
					toolParameter.Value = values[toolParameter.Name]?.ToString();
				}
			}

			return true;
		}
	} 

	public class ChatGPTToolParameter
	{
		private string? _name;
		private string? _type;
		private string? _description;
		private string? _value;
		private string? _defaultValue;
		private bool _required;
		private bool _locked;

		public string Name
		{
			get => _name;
			set => _name = value;
		}

		public string Type
		{
			get => _type;
			set => _type = value;
		}

		public string Description
		{
			get => _description;
			set => _description = value;
		}

		public string Value
		{
			get => _value;
			set => _value = value;
		}

		public string DefaultValue
		{
			get => _defaultValue;
			set => _defaultValue = value;
		}

		public bool Required
		{
			get => _required;
			set => _required = value;
		}


		/// <summary>
		/// Backed by _locked; a true value keeps the parameter out of ToParameterJson's properties
		/// by default.
		/// </summary>
		public bool Blocked
		{
			get => _locked;
			set => _locked = value;
		}

		public ChatGPTToolParameter() { }

		public ChatGPTToolParameter(string name, string type, string description, string defaultValue, bool required) 
		{
			Name = name;
			Type = type;
			Description = description;
			Required = required;
			DefaultValue = defaultValue;
		}

		/// <summary>
		/// Only type and description are written; Value, DefaultValue and Required stay out, and
		/// Required shows up only in the tool's required list.
		/// </summary>
		public JObject ToJson()
		{
			return new JObject
			{
				{ StringTable.GetString37(), Type },
				{ StringTable.GetString84(), Description },
			};
		}
	} 
}
