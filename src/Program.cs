/*
 * Builds the web application, starts the application from its configuration, creates every
 * concrete IPackage class in the assembly, loops over them in a background task and maps the
 * webhook route.
 */
using CALRIBEX.LANVARO;
using CALRIBEX.LANVARO.Api.Telegram;
using CALRIBEX.LANVARO.Api.Telegram.Client.Model;
using CALRIBEX.LANVARO.Model.Telegram;
using CALRIBEX.LANVARO.Workflow;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;

// The start of the back end: runs the workflow packages every PollSeconds and takes Telegram's
// webhook calls; one lock keeps the two from touching the entity store at once.
WebApplication app = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory }).Build();
Application.Start(app.Configuration);
object storeLock = new object();
// Each package is made with Activator, so it needs a public parameterless constructor or startup
// throws.
IPackage[] packages = (from i in typeof(IPackage).Assembly.GetTypes()
                       where typeof(IPackage).IsAssignableFrom(i) && i.IsClass && !i.IsAbstract
                       select (IPackage)Activator.CreateInstance(i)).ToArray();
// A missing PollSeconds reads as 0, so rounds run back to back.
TimeSpan pollInterval = TimeSpan.FromSeconds(app.Configuration.GetValue<int>("PollSeconds"));
_ = Task.Run(async () =>
{
    while (true)
    {
        foreach (IPackage package in packages)
        {
            // The lock is taken per package and held while Wait blocks on its work, so a webhook
            // call can run between packages but not during one; a failing package is logged and
            // the next still runs.
            lock (storeLock)
            {
                try
                {
                    package.Apply().Wait();
                }
                catch (Exception ex)
                {
                    app.Logger.LogError(ex, "{Package} failed", package.GetType().Name);
                }
            }
        }
        await Task.Delay(pollInterval);
    }
});
// The route hangs under BasePath, so "/app/" gives "/app/api/telegram/webhook/{name}"; an unknown
// bot name answers 404.
app.MapPost(Application.Current.ResolveUrl("api/telegram/webhook/{name}"), (string name, Update update) =>
{
    lock (storeLock)
    {
        Bot bot = Bot.GetByName(name);
        if (bot == null)
        {
            return Results.NotFound();
        }
        new MessageProcessor().Process(bot, update);
        return Results.Ok();
    }
});
app.Run();
