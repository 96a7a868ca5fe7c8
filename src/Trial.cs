/*
 * Tracks a 14-day trial using three copies of the same signed record, one registry value and two
 * files. The record holds the first-use and last-seen times in Unix seconds. Check treats any
 * malformed or mis-signed copy, or a clock earlier than the last-seen time, as tampering.
 * Otherwise it reports days left and refreshes stale or missing copies. Start writes the first
 * record only when no copy exists, and AppMode combines the license and trial results into flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace FlpExtractor
{
    /// <summary>14-day trial: registry + AppData files + HardwareID (combat rollback, not unbreakable).</summary>
    internal sealed class TrialStatus
    {
        public TrialState State;
        public int DaysLeft;
        /// <summary>
        /// Only Active allows use; NotStarted, Expired and Tampered do not.
        /// </summary>
        public bool CanUse { get { return State == TrialState.Active; } }
    }

    internal static class Trial
    {
        public const int Days = 14;
        public const int MaxProjectsPerRun = 5;
        private const string RegPath = @"Software\FLPExtractor";
        private const string RegValue = "Install";

        private static string[] Files()
        {
            return new string[] {
                Path.Combine(LicenseCore.AppDataDir, "profile.dat"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FLPExtractor", "cache.dat")
            };
        }

        /// <summary>
        /// The tag is the first 16 hex digits of SHA-256 over a fixed text, the machine ID and both
        /// times. A record edited by hand or read on a machine with a different ID therefore fails
        /// the match.
        /// </summary>
        private static string Sign(long first, long last)
        {
            using (var h = SHA256.Create())
                return BitConverter.ToString(h.ComputeHash(Encoding.UTF8.GetBytes(
                    "FLPXTRIAL1|" + LicenseCore.MachineId() + "|" + first + "|" + last)))
                    .Replace("-", "").ToLowerInvariant().Substring(0, 16);
        }

        /// <summary>
        /// Stored as "first|last|tag", for example "1000|1500|" followed by the 16-digit tag.
        /// </summary>
        private static string Encode(Entry e) { return e.First + "|" + e.Last + "|" + Sign(e.First, e.Last); }

        private static Entry Decode(string text)
        {
            // Null means no copy exists. First = -1 marks a copy that exists but is malformed,
            // mis-signed, or has last before first.
            if (string.IsNullOrWhiteSpace(text)) return null;
            try
            {
                var p = text.Trim().Split('|');
                long f = long.Parse(p[0]), l = long.Parse(p[1]);
                if (p.Length != 3 || !string.Equals(p[2], Sign(f, l), StringComparison.Ordinal) || l < f)
                    return new Entry { First = -1 };
                return new Entry { First = f, Last = l };
            }
            catch { return new Entry { First = -1 }; }
        }

        private static Entry[] ReadAll()
        {
            string reg = null;
            // The registry copy is first in the list, and a missing key or value decodes to null.
            try { using (var k = Registry.CurrentUser.OpenSubKey(RegPath)) reg = k == null ? null : k.GetValue(RegValue) as string; }
            catch { }
            var list = new List<Entry> { Decode(reg) };
            foreach (var f in Files())
            {
                string t = null;
                try { if (File.Exists(f)) t = File.ReadAllText(f); } catch { }
                list.Add(Decode(t));
            }
            return list.ToArray();
        }

        private static void WriteAll(Entry e)
        {
            string s = Encode(e);
            // Each copy is written independently with failures swallowed, so one unwritable
            // location doesn't stop the others.
            try { using (var k = Registry.CurrentUser.CreateSubKey(RegPath)) k.SetValue(RegValue, s); } catch { }
            foreach (var f in Files())
            {
                try { Directory.CreateDirectory(Path.GetDirectoryName(f)); File.WriteAllText(f, s, Encoding.ASCII); } catch { }
            }
        }

        private static long Now() { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }

        public static TrialStatus Check()
        {
            var all = ReadAll();
            var ok = all.Where(x => x != null).ToArray();
            // No copies at all means the trial was never started.
            if (ok.Length == 0) return new TrialStatus { State = TrialState.NotStarted, DaysLeft = Days };
            if (ok.Any(x => x.First < 0)) return new TrialStatus { State = TrialState.Tampered };

            // Takes the earliest first and latest last across copies, so deleting or restoring a
            // single copy can't move the start later.
            long first = ok.Min(x => x.First), last = ok.Max(x => x.Last), now = Now();
            // A clock more than two hours (7200 s) behind the last-seen time is treated as
            // tampering.
            if (now < last - 7200) return new TrialStatus { State = TrialState.Tampered };
            // Elapsed days as a fraction. For example, 3.5 days used gives Ceiling(10.5) = 11 days
            // left.
            double used = (now - first) / 86400.0;
            if (used >= Days) return new TrialStatus { State = TrialState.Expired };
            // Rewrite missing or stale copies while the trial remains valid.
            if (ok.Length < all.Length || last < now - 600) WriteAll(new Entry { First = first, Last = Math.Max(last, now) });
            // Clamped to at least 1, so an active trial never shows zero days.
            return new TrialStatus { State = TrialState.Active, DaysLeft = Math.Max(1, (int)Math.Ceiling(Days - used)) };
        }

        public static TrialStatus Start()
        {
            // Returns the current state unless no copy exists, so calling Start again can't reset
            // a running or expired trial.
            var st = Check();
            if (st.State != TrialState.NotStarted) return st;
            long now = Now();
            WriteAll(new Entry { First = now, Last = now });
            // Re-checks what was actually stored, so if every write failed the result is still
            // NotStarted.
            return Check();
        }

        private sealed class Entry { public long First; public long Last; }
    }

    internal static class AppMode
    {
        /// <summary>
        /// Filled by Refresh; until then neither license nor trial allows export.
        /// </summary>
        public static bool Licensed;
        public static TrialStatus Trial = new TrialStatus { State = TrialState.NotStarted };
        public static void Refresh()
        {
            Licensed = LicenseCore.HasValidLicense();
            // When licensed, trial records are not read and a NotStarted placeholder is stored
            // instead.
            Trial = Licensed ? new TrialStatus { State = TrialState.NotStarted } : FlpExtractor.Trial.Check();
        }

        public static bool CanExport { get { return Licensed || Trial.CanUse; } }
        /// <summary>
        /// True only while unlicensed and within an active trial.
        /// </summary>
        public static bool IsTrial { get { return !Licensed && Trial.CanUse; } }
    }
}
