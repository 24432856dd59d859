using CALRIBEX.LANVARO.Api.Telegram;
using CALRIBEX.LANVARO.Api.Telegram.Client;
using CALRIBEX.LANVARO.Api.Telegram.Client.Model;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Telegram;
using CALRIBEX.LANVARO.Workflow;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CALRIBEX.LANVARO.Meta.Workflow
{
    /// <summary>
    /// For each polling bot, fetches new updates, processes them, then stores the highest update id
    /// and poll time.
    /// </summary>
    public class TelegramMessagePoller : IPackage
    {
        public Task Apply()
        {
            // The query dereferences Settings, so bots whose Settings is null may never be
            // selected here.
            IQueryable<Bot> queryable = (from i in EntityStore.Query<Bot>()
                where i.Settings.Mode == OperatingMode.Polling
                select i);
            if (queryable.Count() > 0)
            {
                foreach (Bot item in queryable)
                {
                    if (item.Settings == null)
                    {
                        item.Settings = new BotSettings();
                    }
                    TelegramClient telegramClient = new TelegramClient(item.ApiKey);
                    // Offset + 1 asks only for updates after the last one handled, e.g. Offset 100
                    // fetches from 101.
                    System.Collections.Generic.List<Update> updates = telegramClient.GetUpdates(item.Settings.Offset + 1);
                    if (updates.Count() > 0)
                    {
                        MessageProcessor messageProcessor = new MessageProcessor();
                        foreach (Update item2 in updates)
                        {
                            messageProcessor.Process(item, item2);
                        }
                        // Offset is advanced only after all updates are processed; if one throws,
                        // nothing is saved and the batch is fetched again next run.
                        item.Settings.Offset = updates.Max((Update i) => i.update_id);
                    }
                    item.Settings.LastPollDateTime = DateTime.UtcNow;
                    item.Save(false);
                }
            }
            return Task.CompletedTask;
        }
    }
}
