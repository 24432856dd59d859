// Stand-in for the platform's back office, where managers create bots and approve members: a
// console program acting as a virtual assistant manager on the back end's settings and data file.
// It asks VirtualAssistantManagerProfile (with NonApprovableBotMembers for a member) before each
// act and refuses what is denied. Settings follow the verb, as in: members new --DataFile data.json
using CALRIBEX.LANVARO;
using CALRIBEX.LANVARO.Meta.Security.Claim;
using CALRIBEX.LANVARO.Meta.Security.Filter;
using CALRIBEX.LANVARO.Meta.Security.UserProfile;
using CALRIBEX.LANVARO.Meta.Sorter;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Contacts;
using CALRIBEX.LANVARO.Model.DataFilter;
using CALRIBEX.LANVARO.Model.Telegram;
using CALRIBEX.LANVARO.Security.AccessPolicy;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;

// Everything before the first argument starting with "--" is the verb and its operands; the rest
// is configuration, so "members new --DataFile data.json" gives verb ["members", "new"] and
// DataFile "data.json".
string[] verb = args.TakeWhile(i => !i.StartsWith("--")).ToArray();
// The command-line provider is added after the JSON file, so a setting given on the command line
// overrides the same key in appsettings.json; Start has to run first because it opens the entity
// store that every later query reads.
Application.Start(new ConfigurationBuilder().AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json")).AddCommandLine(args.Skip(verb.Length).ToArray()).Build());
// One profile serves every act; GetPolicy hands out a copy each time, so a claim applied for one
// member never narrows the next check.
VirtualAssistantManagerProfile profile = new VirtualAssistantManagerProfile();
try
{
    // An empty verb gives null here and falls through to the usage text with exit code 2.
    switch (verb.FirstOrDefault())
    {
        case "bot":
            Bot bot = Bot.GetByName(verb[1]);
            CodedAccessPolicyBuilder<Bot> policy = profile.GetPolicy(bot);
            if (bot == null)
            {
                // A bot that does not exist yet needs only the create right, not the update rights
                // below.
                Allow(policy.CanCreate(), "create a bot");
                bot = new Bot { Name = verb[1], Members = new HashSet<ITelegramUser>(), AllowedMediaSending = new HashSet<ITelegramUser>() };
            }
            else
            {
                // An operand equal to the stored value needs no update right, so rerunning with an
                // unchanged PublicName and ApiKey is allowed whenever SetOperatingMode may be
                // invoked.
                Allow(bot.PublicName == verb[2] || policy.CanUpdate("PublicName"), "update PublicName");
                Allow(bot.ApiKey == verb[3] || policy.CanUpdate("ApiKey"), "update ApiKey");
            }
            // Every check comes before the first write, so a denial leaves the bot unsaved and
            // unchanged.
            Allow(policy.CanInvoke("SetOperatingMode"), "SetOperatingMode");
            bot.PublicName = verb[2];
            bot.ApiKey = verb[3];
            bot.Save();
            // The mode is parsed case-insensitively, so "polling" gives Polling; the sixth operand
            // is optional and passed as null when absent.
            bot.SetOperatingMode(Enum.Parse<OperatingMode>(verb[4], true), verb.ElementAtOrDefault(5));
            break;
        case "members":
            IQueryable<BotMember> members = EntityStore.Query<BotMember>();
            // A named sub-selection comes from the profile, and an unknown name throws
            // KeyNotFoundException, ending with exit code 1; without a name the active-members
            // filter is applied instead.
            members = verb.Length > 1 ? profile.SubSelect(verb[1], members) : new ActiveBotMembersOnly().Apply(new ContentPointer(), members);
            foreach (BotMember member in new TelegramSorter().Order(members))
            {
                Console.WriteLine("{0}\t{1}\t{2}", member.Channel?.ID, member, member.GetStatus().Text);
            }
            break;
        case "approve":
            BotMember approved = Member(verb[1]);
            // The claim narrows only this copy for this member; the receiving bot's Members right
            // is checked too before anything changes.
            Allow(profile.GetPolicy(approved, new NonApprovableBotMembers()).CanInvoke("Approve"), "Approve");
            Bot receiver = Bot.GetByName(verb[3]) ?? throw new ArgumentException("No bot " + verb[3]);
            Allow(profile.GetPolicy(receiver).CanUpdate("Members"), "update Members");
            // A contact is matched by exact name; when none matches, a new one with that name is
            // made and linked.
            Contact contact = (from i in EntityStore.Query<Contact>()
                               where i.Name == verb[2]
                               select i).FirstOrDefault() ?? new Contact { Name = verb[2] };
            approved.Approve(contact);
            receiver.Members.Add(contact);
            receiver.Save();
            break;
        case "decline":
            BotMember declined = Member(verb[1]);
            Allow(profile.GetPolicy(declined, new NonApprovableBotMembers()).CanInvoke("Decline"), "Decline");
            declined.Decline();
            break;
        case "archive":
            BotMember archived = Member(verb[1]);
            Allow(profile.GetPolicy(archived).CanArchive(), "archive");
            archived.Archive();
            break;
        default:
            Console.Error.WriteLine("verbs: bot NAME PUBLICNAME APIKEY MODE [DOMAIN] | members [approved|new|declined] | approve CHATID CONTACT BOT | decline CHATID | archive CHATID");
            return 2;
    }
    return 0;
}
catch (Exception ex) when (ex is UnauthorizedAccessException || ex is ArgumentException || ex is InvalidOperationException || ex is KeyNotFoundException || ex is ValidationException)
{
    Console.Error.WriteLine(ex.Message);
    return 1;
}

static BotMember Member(string chatId)
{
    return BotMember.Get(chatId) ?? throw new ArgumentException("No member with chat id " + chatId);
}

// Turns a denied check into UnauthorizedAccessException, printed as for example "Denied: update
// ApiKey".
static void Allow(bool allowed, string act)
{
    if (!allowed)
    {
        throw new UnauthorizedAccessException("Denied: " + act);
    }
}
