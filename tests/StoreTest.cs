using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Communication;
using CALRIBEX.LANVARO.Model.Telegram;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Resources;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CALRIBEX.LANVARO.Tests
{
    /// <summary>
    /// Each test starts the application on a new data file, with the Telegram client pointed at
    /// the Bot API stand-in, which is started once for all tests.
    /// </summary>
    public abstract class StoreTest
    {
        /// <summary>
        /// One client serves the helpers and Launch's readiness probe.
        /// </summary>
        protected static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// The texts of Meta/Resources/Bot.
        /// </summary>
        protected static readonly ResourceManager Resources = new ResourceManager("CALRIBEX.LANVARO.Meta.Resources.Bot", typeof(Bot).Assembly);

        private static readonly Lazy<string> telegram = new Lazy<string>(() => Launch("TelegramBotApi.dll"));

        protected StoreTest()
        {
            // A GUID file name gives each test its own data file in the temp folder.
            DataFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            // xUnit creates a new instance for each test, so this restart happens before every
            // test.
            Application.Start(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["Culture"] = "en-US",
                ["BasePath"] = "/",
                ["DataFile"] = DataFile,
                ["TelegramApiUrl"] = TelegramUrl
            }).Build());
        }

        protected string DataFile
        {
            get;
        }

        protected static string TelegramUrl
        {
            get
            {
                return telegram.Value;
            }
        }

        /// <summary>
        /// Runs a program of the tests' folder on a free local port until the tests end, and
        /// returns its address once it answers.
        /// </summary>
        protected static string Launch(string program, params string[] arguments)
        {
            // Port 0 lets the operating system pick a free port. The listener stops at once so
            // that the child process can bind the same port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The program is run with dotnet from the test output folder, so its dll must be
            // copied there. Output is redirected and read asynchronously so that a full pipe can't
            // block the child.
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { WorkingDirectory = AppContext.BaseDirectory, RedirectStandardOutput = true };
            foreach (string argument in new[] { program, "--urls", url }.Concat(arguments))
            {
                start.ArgumentList.Add(argument);
            }
            Process process = Process.Start(start);
            process.BeginOutputReadLine();
            // The child is killed when the test process exits, so a server is not left running.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => process.Kill();
            // Any HTTP answer, even 404, shows the server is listening, since GetAsync throws only
            // when the connection fails. Failures are retried every 200 ms for up to 150 tries,
            // about 30 seconds. After that, or once the process has exited, the filter lets the
            // exception through.
            for (int i = 0; ; i++)
            {
                try
                {
                    Http.GetAsync(url).Wait();
                    return url;
                }
                catch (AggregateException) when (i < 150 && !process.HasExited)
                {
                    Thread.Sleep(200);
                }
            }
        }

        protected static Bot SaveBot(OperatingMode mode, params ITelegramUser[] members)
        {
            Bot bot = new Bot
            {
                Name = "assistant",
                PublicName = "Assistant",
                ApiKey = Guid.NewGuid().ToString("N"),
                Settings = new BotSettings { Mode = mode },
                Members = new HashSet<ITelegramUser>(members),
                AllowedMediaSending = new HashSet<ITelegramUser>()
            };
            bot.Save();
            return bot;
        }

        protected static BotMember SaveMember(string chat, BotMemberStatus status = BotMemberStatus.New, Bot receiver = null)
        {
            // The chat string becomes the channel ID, which tests later pass to BotMember.Get to
            // find the member again.
            BotMember member = new BotMember { Channel = new TelegramCommunicationChannel { ID = chat }, Settings = new BotMemberSettings { Status = status, RegistrationReceiver = receiver } };
            member.Save();
            return member;
        }

        /// <summary>
        /// A chat posts a message to the bot on the stand-in; returns the update it became.
        /// </summary>
        protected static JObject Post(Bot bot, long chat, string text, string type = "private")
        {
            // The sender uses the chat's ID and a fixed name, so tests can expect "Ann Lee" and
            // the username "ann".
            string message = new JObject
            {
                ["chat"] = new JObject { ["id"] = chat, ["type"] = type },
                ["from"] = new JObject { ["id"] = chat, ["username"] = "ann", ["first_name"] = "Ann", ["last_name"] = "Lee", ["language_code"] = "en" },
                ["text"] = text
            }.ToString();
            HttpResponseMessage response = Http.PostAsync(TelegramUrl + "/test/" + bot.ApiKey + "/message", new StringContent(message, Encoding.UTF8, "application/json")).Result;
            return JObject.Parse(response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// What the bot sent, in order.
        /// </summary>
        protected static JArray Sent(Bot bot)
        {
            // Returns every message the bot sent to any chat. Per-chat filtering is left to
            // callers.
            return JArray.Parse(Http.GetStringAsync(TelegramUrl + "/test/" + bot.ApiKey + "/sent").Result);
        }

        protected static string Text(string key, params object[] values)
        {
            // Uses the application's culture, en-US as set in the constructor, so the expected
            // texts match what the bot sends.
            return string.Format(Resources.GetString(key, Application.Current.Culture), values);
        }
    }
}
