/*
 * Sends Bot API requests for the key given at construction. Each public method names an API method
 * and its parameters; Call serializes them to a JSON body, SendDocument builds a multipart form,
 * and both reach Send, which posts, parses the answer and returns its result or throws with the
 * description. ApiUrl is static and has to be set before the first call.
 */
using CALRIBEX.LANVARO.Api.Telegram.Client.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;

namespace CALRIBEX.LANVARO.Api.Telegram.Client
{
    /// <summary>
    /// Calls the Telegram Bot API for one bot; an answer that is not ok throws with Telegram's
    /// description.
    /// </summary>
    public class TelegramClient
    {
        /// <summary>
        /// A single HttpClient is shared by every instance and reused across calls.
        /// </summary>
        private static readonly HttpClient http = new HttpClient();

        private readonly string apiKey;

        public TelegramClient(string apiKey)
        {
            this.apiKey = apiKey;
        }

        /// <summary>
        /// The address of the Bot API, from the settings.
        /// </summary>
        public static string ApiUrl
        {
            get;
            set;
        }

        public virtual List<Update> GetUpdates(int offset)
        {
            return Call("getUpdates", new { offset }).ToObject<List<Update>>();
        }

        public virtual void SendText(string chatId, string text)
        {
            Call("sendMessage", new { chat_id = chatId, text });
        }

        public virtual void SendFormattedText(string chatId, string text)
        {
            // With parse_mode HTML the API reads the text as HTML markup.
            Call("sendMessage", new { chat_id = chatId, text, parse_mode = "HTML" });
        }

        public virtual void ReplyTo(string chatId, string messageId, string text)
        {
            Call("sendMessage", new { chat_id = chatId, text, reply_to_message_id = messageId });
        }

        public virtual void SendDocument(string chatId, byte[] file, string fileName)
        {
            MultipartFormDataContent content = new MultipartFormDataContent();
            content.Add(new StringContent(chatId), "chat_id");
            content.Add(new ByteArrayContent(file), "document", fileName);
            Send("sendDocument", content);
        }

        public virtual void AddWebhook(string url)
        {
            Call("setWebhook", new { url });
        }

        public virtual void RemoveWebhook()
        {
            // An empty anonymous object serializes to {}.
            Call("deleteWebhook", new { });
        }

        private JToken Call(string method, object parameters)
        {
            return Send(method, new StringContent(JsonConvert.SerializeObject(parameters), Encoding.UTF8, "application/json"));
        }

        private JToken Send(string method, HttpContent content)
        {
            // Blocks on Result until the response arrives; with ApiUrl "U", key "K" and method
            // "getUpdates" the address is "U/botK/getUpdates".
            using (HttpResponseMessage response = http.PostAsync(ApiUrl + "/bot" + apiKey + "/" + method, content).Result)
            {
                JObject answer = JObject.Parse(response.Content.ReadAsStringAsync().Result);
                // The body is parsed whatever the HTTP status, and its ok field alone decides
                // between result and exception.
                if (!(bool)answer["ok"])
                {
                    throw new InvalidOperationException((string)answer["description"]);
                }
                return answer["result"];
            }
        }
    }
}
