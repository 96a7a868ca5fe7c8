/*
 * Tests the trial period, which is kept in two stored copies: profile.dat in the app data folder
 * and cache.dat in the local app data folder. The tests also check how AppMode reads the trial
 * state. The constructor deletes both copies, so each test starts with no trial.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace FlpExtractor.Tests
{
    public class TrialTests
    {
        private static readonly string Profile = Path.Combine(LicenseCore.AppDataDir, "profile.dat");
        private static readonly string Cache = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FLPExtractor", "cache.dat");

        public TrialTests()
        {
            foreach (string f in new[] { Profile, Cache })
                if (File.Exists(f)) File.Delete(f);
        }

        [Fact]
        public void Check_WithNoStoredCopyIsNotStartedAndAllowsNoExport()
        {
            Assert.Equal(TrialState.NotStarted, Trial.Check().State);
            AppMode.Refresh();
            Assert.False(AppMode.CanExport);
        }

        [Fact]
        public void Start_RunsTheTrialFor14DaysAndOnlyOnce()
        {
            TrialStatus st = Trial.Start();
            Assert.Equal(TrialState.Active, st.State);
            Assert.Equal(14, st.DaysLeft);
            Assert.True(File.Exists(Profile));
            Assert.True(File.Exists(Cache));
            AppMode.Refresh();
            Assert.True(AppMode.CanExport && AppMode.IsTrial);

            // The first |-separated field is the start stamp; after a wait of over a second, a
            // second Start must leave it unchanged in both copies, so starting again does not
            // extend the trial.
            string first = File.ReadAllText(Profile).Split('|')[0];
            Thread.Sleep(1100);
            Assert.Equal(TrialState.Active, Trial.Start().State);
            Assert.Equal(first, File.ReadAllText(Profile).Split('|')[0]);
            Assert.Equal(first, File.ReadAllText(Cache).Split('|')[0]);
        }

        [Fact]
        public void Check_CallsAnEditedCopyTampered()
        {
            Trial.Start();
            string[] p = File.ReadAllText(Profile).Split('|');
            // Raising the first field by 86400 while keeping the other two fields must be noticed,
            // and AppMode then allows no export.
            File.WriteAllText(Profile, (long.Parse(p[0]) + 86400) + "|" + p[1] + "|" + p[2]);

            Assert.Equal(TrialState.Tampered, Trial.Check().State);
            AppMode.Refresh();
            Assert.False(AppMode.CanExport);
        }
    }
}
