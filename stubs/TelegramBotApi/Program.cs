// Stand-in for Telegram's Bot API, for tries and tests here: a small server that keeps, per bot
// token, the updates waiting to be fetched, what the bot sent and its webhook URL. The methods the
// back end's client calls are under /bot{token}/{method}; the users' side is under /test/{token}/.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

// Unlike Telegram, which answers 401 Unauthorized for an unknown token, the State calls here
// create a fresh bot for any token.
WebApplication app = WebApplication.Create(args);
ConcurrentDictionary<string, BotState> bots = new ConcurrentDictionary<string, BotState>();

app.MapPost("/bot{token}/{method}", async (string token, string method, HttpRequest request) =>
{
    BotState bot = State(token);
    Dictionary<string, string> parameters = new Dictionary<string, string>();
    string document = null;
    if (request.HasFormContentType)
    {
        IFormCollection form = await request.ReadFormAsync();
        foreach (KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> field in form)
        {
            parameters[field.Key] = field.Value;
        }
        document = form.Files["document"]?.FileName;
    }
    else if (request.ContentLength > 0)
    {
        foreach (KeyValuePair<string, JsonNode> field in (JsonObject)await JsonNode.ParseAsync(request.Body))
        {
            parameters[field.Key] = field.Value?.ToString();
        }
    }
    lock (bot)
    {
        switch (method)
        {
            case "getUpdates":
                if (bot.Webhook != null)
                {
                    return Refuse(409, "Conflict: can't use getUpdates method while webhook is active; use deleteWebhook to delete the webhook first");
                }
                // Only offset is read: limit and timeout are ignored and the answer comes at once.
                // A negative offset, which Telegram counts from the end of the queue, removes
                // nothing here.
                int offset = parameters.ContainsKey("offset") ? int.Parse(parameters["offset"]) : 0;
                bot.Updates.RemoveAll(i => (int)i["update_id"] < offset);
                return Answer(new JsonArray(bot.Updates.Select(i => i.DeepClone()).ToArray()));
            case "sendMessage":
            case "sendDocument":
                // Only the presence of chat_id is checked, while Telegram refuses a chat it
                // doesn't know. A chat_id that is not a number, such as an @username, makes
                // long.Parse throw.
                if (!parameters.ContainsKey("chat_id"))
                {
                    return Refuse(400, "Bad Request: chat not found");
                }
                if (method == "sendMessage" ? string.IsNullOrEmpty(parameters.GetValueOrDefault("text")) : document == null)
                {
                    return Refuse(400, method == "sendMessage" ? "Bad Request: message text is empty" : "Bad Request: there is no document in the request");
                }
                JsonObject sent = new JsonObject
                {
                    ["message_id"] = ++bot.MessageId,
                    ["date"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    ["chat"] = new JsonObject { ["id"] = long.Parse(parameters["chat_id"]) }
                };
                foreach (string name in new[] { "text", "parse_mode", "reply_to_message_id" }.Where(parameters.ContainsKey))
                {
                    sent[name] = parameters[name];
                }
                if (document != null)
                {
                    sent["document"] = new JsonObject { ["file_name"] = document };
                }
                bot.Sent.Add(sent);
                return Answer(sent.DeepClone());
            case "setWebhook":
                string url = parameters.GetValueOrDefault("url");
                // The port is not checked, while Telegram accepts only a few ports for a webhook.
                if (!string.IsNullOrEmpty(url) && !(Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && uri.Scheme == "https" && uri.Host.Length > 0))
                {
                    return Refuse(400, "Bad Request: bad webhook: An HTTPS URL must be provided for webhook");
                }
                bot.Webhook = string.IsNullOrEmpty(url) ? null : url;
                return Answer(true);
            case "deleteWebhook":
                bot.Webhook = null;
                return Answer(true);
            default:
                return Refuse(404, "Not Found");
        }
    }
});

// The users' side: a chat posts a message ({ "chat": {...}, "from": {...}, "text": "..." }),
// which becomes the next update.
app.MapPost("/test/{token}/message", async (string token, HttpRequest request) =>
{
    BotState bot = State(token);
    JsonObject message = (JsonObject)await JsonNode.ParseAsync(request.Body);
    lock (bot)
    {
        message["message_id"] = ++bot.MessageId;
        message["date"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        JsonObject update = new JsonObject { ["update_id"] = ++bot.UpdateId, ["message"] = message };
        bot.Updates.Add(update);
        return Results.Json(update.DeepClone());
    }
});
app.MapGet("/test/{token}/sent", (string token) =>
{
    BotState bot = State(token);
    lock (bot)
    {
        return Results.Json(new JsonArray(bot.Sent.Select(i => i.DeepClone()).ToArray()));
    }
});
app.MapGet("/test/{token}/webhook", (string token) => State(token).Webhook ?? "");
app.Run();

BotState State(string token)
{
    return bots.GetOrAdd(token, _ => new BotState());
}

static IResult Answer(JsonNode result)
{
    return Results.Json(new JsonObject { ["ok"] = true, ["result"] = result });
}

static IResult Refuse(int code, string description)
{
    return Results.Json(new JsonObject { ["ok"] = false, ["error_code"] = code, ["description"] = description }, statusCode: code);
}

class BotState
{
    public List<JsonNode> Updates { get; } = new List<JsonNode>();

    public List<JsonNode> Sent { get; } = new List<JsonNode>();

    public string Webhook { get; set; }

    public int UpdateId { get; set; }

    public int MessageId { get; set; }
}
