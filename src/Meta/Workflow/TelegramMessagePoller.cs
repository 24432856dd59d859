/*
 * Polls Telegram for every stored bot whose settings select polling mode and hands each new update
 * to a message processor. It then stores the new update offset and the poll time on the bot. The
 * work runs synchronously, and the method returns an already completed task.
 */
using CALRIBEX.LANVARO.Api.Telegram;
using CALRIBEX.LANVARO.Api.Telegram.Client;
using CALRIBEX.LANVARO.Api.Telegram.Client.Model;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Telegram;
using CALRIBEX.LANVARO.Workflow;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CALRIBEX.LANVARO.Meta.Workflow
{
    public class TelegramMessagePoller : IPackage
    {
        public Task Apply()
        {
            IQueryable<Bot> bots = (from i in EntityStore.Query<Bot>()
                where i.Settings.Mode == OperatingMode.Polling
                select i);
            if (bots.Count() > 0)
            {
                foreach (Bot bot in bots)
                {
                    if (bot.Settings == null)
                    {
                        bot.Settings = new BotSettings();
                    }
                    TelegramClient telegramClient = new TelegramClient(bot.ApiKey);
                    // Asking from one past the stored offset requests only updates that have not
                    // been processed yet.
                    List<Update> updates = telegramClient.GetUpdates(bot.Settings.Offset + 1);
                    if (updates.Count > 0)
                    {
                        MessageProcessor messageProcessor = new MessageProcessor();
                        foreach (Update update in updates)
                        {
                            messageProcessor.Process(bot, update);
                        }
                        // Stores the highest id seen, not the last one in the list; e.g. updates
                        // 41, 42 and 43 leave Offset at 43, and the next poll asks from 44. An
                        // empty batch leaves Offset unchanged.
                        bot.Settings.Offset = updates.Max(i => i.update_id);
                    }
                    // The poll time is recorded and the bot is saved even when no updates arrived.
                    bot.Settings.LastPollDateTime = DateTime.UtcNow;
                    bot.Save(false);
                }
            }
            return Task.CompletedTask;
        }
    }
}
