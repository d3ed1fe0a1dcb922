/*
 * Runs a tool call that hands the conversation to one or more other assistants in turn and folds
 * their answers into one tool-reply message. CallAssistant reads a '|'-separated target list from
 * the tool's parameters and builds a context message once through NewAssistantContext. For each
 * target it switches the provider's tools to that assistant's configuration, chats, then switches
 * back to the caller's. Visited targets are recorded in AssistantsList on mind, which persists
 * across calls and stops repeats and runaway depth.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrisaVio;
using BrisaVio.Assistant;
using BrisaVio.Utils;

namespace BrisaVio.Features
{
    public class AssistantCalling
    {
        public static ChatGPTProcessResult CallAssistant(
            ChatGPTAssistant asstnt, ChatGPTTool tool, int counter, string toolId, List<ChatMessage> messages, BrisaVio mind, Boolean copyAnswer = true
        )
        {
            String targetAssistants = tool.Parameters.FirstOrDefault(b => b.Name == Secr.SECRET29).Value.ToString(),
                assistantContext = tool.Parameters.FirstOrDefault(b => b.Name == Secr.SECRET30).Value.ToString();

            // The reply is flagged as a tool answer; ContinueLoop is the inverse of copyAnswer, so
            // a manual answer ends the caller's loop.
            ChatGPTProcessResult result = new ChatGPTProcessResult()
            {
                Message = new ChatMessage() { IsTool = true, ToolId = toolId, Role = Secr.SECRET31, ToolName = tool.ToolName, IsManual = copyAnswer },
                ContinueLoop = !copyAnswer
            };

            // Create alternite message history and context
            List<ChatMessage> alterMessages = new List<ChatMessage>();
            ChatMessage returnMessage = new ChatMessage();
            ChatMessage contextMessage = null;
            String toolCallResolver = Secr.SECRET13;
            try
            {
                // Call all assistants
                foreach (var targetAssistant in targetAssistants.Split('|'))
                {
                    // A target already on the shared list, or a list grown past 30 entries, aborts
                    // the whole call; the throw is caught below and turned into an error result.
                    if (mind.AssistantsList.Contains(targetAssistant) || mind.AssistantsList.Count > 30 )
                    {
                        throw new Exception(Secr.SECRET32);
                    }

                    if (mind.CheckCallableAssistant == null || mind.CheckCallableAssistant(asstnt.AssistantId, targetAssistant))
                    {
                        mind.AssistantsList.Add(targetAssistant);

                        if (alterMessages.Count > 0)
                        {
                            alterMessages.RemoveAt(0);
                        }
                        // The context message is built once and kept at index 0, while earlier
                        // replies stay after it, so with targets A|B the call to B sees [context,
                        // reply of A].
                        alterMessages.Insert(0, contextMessage ?? (contextMessage = NewAssistantContext(messages, assistantContext)));

                        mind.RefreshProviderTools(mind.GetConfig(targetAssistant));

                        returnMessage = (ChatMessage)mind.ChatAsync(alterMessages, mind.ConversationId, targetAssistant, null, null).Result;

                        if (!returnMessage.IsManual)
                        {
                            alterMessages.Add(returnMessage);
                        }
                        else
                        {
                            // Manual replies go into the resolver text instead of the history,
                            // each followed by a separator.
                            toolCallResolver += (returnMessage.GetPlainTextContent()) + Secr.SECRET33;
                        }

                        mind.RefreshProviderTools(mind.GetConfig(asstnt.AssistantId));
                    }
                    else
                    {
                        // A rejected target ends the loop early; assistants before it have already
                        // run and stay on AssistantsList.
                        result.Message.Content = ChatMessage.SetTextContent(Secr.SECRET34 + targetAssistant);
                        return result;
                    }
                }
                
            } catch (Exception e)
            {
                result.IsError = true;
                // Errors drop the tool flag and name, so the message is plain text.
                result.Message.IsTool = false;
                result.Message.ToolName = null;
                result.Message.Content = ChatMessage.SetTextContent(Secr.SECRET35 + e.Message);
                return result;
            }
            // With nothing collected, the last assistant's own content is passed on; otherwise the
            // gathered manual replies are.
            if (String.IsNullOrEmpty(toolCallResolver))
            {

                result.Message.Content = returnMessage.Content;
            } else
            {

                result.Message.Content = ChatMessage.SetTextContent(toolCallResolver);
            }


            return result;
        }

        public static ChatMessage NewAssistantContext(List<ChatMessage> messages, string assistantPrompt) {
            // Appends the prompt as an extra text part to the last message with the given role and
            // returns that same message.
            ChatMessage lastUserMessage = messages.Where(b => b.Role == Secr.SECRET36).LastOrDefault();

            lastUserMessage.Content = lastUserMessage.Content.Concat(new ChatMessageContent[] {
                ChatMessage.SetTextContent(assistantPrompt)[0]
            }).ToArray();
            return lastUserMessage;
        }
    }
}
