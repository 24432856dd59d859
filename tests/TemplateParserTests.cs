/*
 * Checks that TemplateParser.Parse fills brace placeholders from a BotMember's property paths,
 * applying any format given after a colon.
 */
using CALRIBEX.LANVARO.Model.Telegram;
using CALRIBEX.LANVARO.Template;
using System;
using Xunit;

namespace CALRIBEX.LANVARO.Tests
{
    public class TemplateParserTests
    {
        [Fact]
        public void PlaceholdersBecomeTheFormattedValuesOfTheirPaths()
        {
            BotMember member = new BotMember { Name = "Ann", Settings = new BotMemberSettings { RegistrationDate = new DateTime(2026, 3, 4) } };

            string text = TemplateParser.Parse("{Name} {Settings.RegistrationDate:yyyy-MM-dd} {Username}. {Unknown} {0}", member);

            // Username is never set, so it prints empty, while a path the member lacks and a
            // positional index stay as literal text.
            Assert.Equal("Ann 2026-03-04 . {Unknown} {0}", text);
        }
    }
}
