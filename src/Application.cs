using CALRIBEX.LANVARO.Api.Telegram.Client;
using CALRIBEX.LANVARO.Model;
using Microsoft.Extensions.Configuration;
using System.Globalization;

namespace CALRIBEX.LANVARO
{
    /// <summary>
    /// The running application, made by the start from its settings.
    /// </summary>
    public class Application
    {
        public static Application Current
        {
            get;
            set;
        }

        public virtual CultureInfo Culture
        {
            get;
            set;
        }

        /// <summary>
        /// The path the application is served under, ending in "/".
        /// </summary>
        public virtual string BasePath
        {
            get;
            set;
        }

        /// <summary>
        /// Makes the current application from the settings, opens the entity store on the data
        /// file and points the Telegram client at its address.
        /// </summary>
        public static void Start(IConfiguration settings)
        {
            Current = new Application
            {
                Culture = new CultureInfo(settings["Culture"]),
                BasePath = settings["BasePath"]
            };
            EntityStore.Open(settings["DataFile"]);
            TelegramClient.ApiUrl = settings["TelegramApiUrl"];
        }

        public virtual string ResolveUrl(string path)
        {
            return BasePath + path;
        }
    }
}
