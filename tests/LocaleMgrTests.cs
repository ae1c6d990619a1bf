/*
 * Loads translation tables under a chosen UI culture and checks which text LookupString returns.
 * One test uses the table shipped in the assembly. The other uses a small inline table that traces
 * the fallback from the culture to its language to the source language.
 */
using System.Globalization;
using System.IO;
using System.Threading;
using WDLocale;
using Xunit;

namespace GalsaRex.Tests
{
    public class LocaleMgrTests
    {
        /// <summary>
        /// The lookups run after the previous culture is back, so these tests rely on the language
        /// being fixed when CreateInstance runs.
        /// </summary>
        private static void LoadInCulture(string cultureName, string tmxText)
        {
            CultureInfo previous = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureName);
            try
            {
                LocaleMgr.CreateInstance(tmxText, "Default");
            }
            finally
            {
                // Restoring the culture keeps it from leaking into later tests on the same thread.
                Thread.CurrentThread.CurrentUICulture = previous;
            }
        }

        [Fact]
        public void ShippedTableGivesItsTextsAndTheKeyWhereItHasNone()
        {
            // As App.OnStartup loads it.
            string tmx;
            // The resource name has to match the embedded file exactly, or
            // GetManifestResourceStream finds no stream.
            using (StreamReader reader = new StreamReader(typeof(ShareInfo).Assembly.GetManifestResourceStream("GalsaRex.Resources.GalsaRex.tmx")))
                tmx = reader.ReadToEnd();

            LoadInCulture("en-US", tmx);
            Assert.Equal("Mapping network drive \"{0}\"", LocaleMgr.Instance.LookupString("SHAREMAPPING_inf", "Default"));
            // The overload with one argument finds the same table as the one given "Default".
            Assert.Equal("Identify LED on", LocaleMgr.Instance.LookupString("TOGGLEIDENTIFYLED_ON_btn"));
            // A key that is missing comes back unchanged instead of as null or an error.
            Assert.Equal("NO_SUCH_KEY_inf", LocaleMgr.Instance.LookupString("NO_SUCH_KEY_inf", "Default"));
        }

        [Fact]
        public void LookupFallsBackFromTheCultureToItsLanguageToTheSourceLanguage()
        {
            // Source language en-US, with a French text for France and another for Canada.
            string tmx = "<tmx version=\"1.4\"><header srclang=\"en-US\"/><body>" +
                         "<tu tuid=\"OK_btn\"><tuv xml:lang=\"en-US\"><seg>OK</seg></tuv><tuv xml:lang=\"fr-FR\"><seg>D'accord</seg></tuv><tuv xml:lang=\"fr-CA\"><seg>Correct</seg></tuv></tu>" +
                         "</body></tmx>";

            LoadInCulture("fr-CA", tmx);
            Assert.Equal("Correct", LocaleMgr.Instance.LookupString("OK_btn", "Default"));
            // fr-BE has no text of its own, so the fr-FR text is used.
            LoadInCulture("fr-BE", tmx);
            Assert.Equal("D'accord", LocaleMgr.Instance.LookupString("OK_btn", "Default"));
            // No German text exists, so the en-US source text is used.
            LoadInCulture("de-DE", tmx);
            Assert.Equal("OK", LocaleMgr.Instance.LookupString("OK_btn", "Default"));
            // A table name other than the one given to CreateInstance finds nothing, so the key
            // comes back.
            Assert.Equal("OK_btn", LocaleMgr.Instance.LookupString("OK_btn", "Other"));
        }
    }
}
