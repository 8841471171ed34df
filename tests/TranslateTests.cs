/*
 * Reads the shipped translation config: de-AT gets the German text, fr gets English, an unknown id
 * comes back unchanged, and Support spans several lines.
 */
using System;
using Xunit;

namespace SetupBootstrapper.Tests
{
    public class TranslateTests
    {
        [Fact]
        public void TranslatesFromTheShippedConfigWithFallbacks()
        {
            Assert.Equal("Sprache:", Translate.TranslateString("de-AT", "Language"));
            Assert.Equal("Language:", Translate.TranslateString("fr", "Language"));
            Assert.Equal("NoSuchId", Translate.TranslateString("de", "NoSuchId"));
            Assert.StartsWith("The installation failed." + Environment.NewLine, Translate.TranslateString("en", "Support"));
        }
    }
}
