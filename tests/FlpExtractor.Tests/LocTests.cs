/*
 * Tests Loc's language switching. Texts are looked up by key through T and through the indexer,
 * and the choice is saved to lang.txt. Windows and bindings are notified of each switch.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Xunit;

namespace FlpExtractor.Tests
{
    public class LocTests
    {
        [Fact]
        public void Set_SwitchesSavesAndTellsBindingsAndWindows()
        {
            Loc.Set(1, false);
            int changed = 0;
            var props = new List<string>();
            Action onLang = () => changed++;
            PropertyChangedEventHandler onProp = (s, e) => props.Add(e.PropertyName);
            Loc.LanguageChanged += onLang;
            Loc.I.PropertyChanged += onProp;
            try
            {
                // The second argument true also saves the choice to lang.txt.
                Loc.Set(0, true);
                Assert.Equal("BEENDEN", Loc.T("act_quit"));
                Assert.Equal("BEENDEN", Loc.I["act_quit"]);
                Assert.Equal("de", File.ReadAllText(Path.Combine(LicenseCore.AppDataDir, "lang.txt")));
                Assert.Equal(1, changed);
                // A single Item[] notice makes bindings to the indexer reread every key at once.
                Assert.Equal(new[] { "Item[]" }, props);
            }
            finally
            {
                // Unhooking the handlers and going back to English keeps a failed assertion from
                // leaking handlers or German texts into later tests.
                Loc.LanguageChanged -= onLang;
                Loc.I.PropertyChanged -= onProp;
                Loc.Set(1, false);
            }
        }

        [Fact]
        public void T_ShowsAMissingKeyInBrackets()
        {
            // An unknown key comes back in brackets rather than empty or as an error.
            Assert.Equal("[no_such_key]", Loc.T("no_such_key"));
        }
    }
}
