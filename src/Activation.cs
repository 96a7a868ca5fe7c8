/*
 * Writes a text summary of a project file's info text and working time next to the .flp, and holds
 * the list-row and parsed-info models used with it. Export derives the .txt path and returns early
 * when there is nothing to write, or when an existing .txt does not contain one of the localized
 * markers. Otherwise BuildText builds the text, which is written to a temporary file and moved
 * into place. FlpItem raises change notifications for each settable property so a bound list
 * updates. FlpInfo uses empty strings for absent fields, which BuildText checks before adding a
 * row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace FlpExtractor
{
    // ============================================================
    // Exporter.cs — schreibt die .txt neben der .flp (UTF-8 mit BOM)
    // ============================================================
    internal sealed class ExportOptions { public bool ExtraFields; public bool OverwriteForeign; public bool Trial; }

    internal static class Exporter
    {
        public static string OutputPathFor(string flpPath)
        {
            // For example, "C:\a\song.flp" becomes "C:\a\song.txt". A path with no extension just
            // gets ".txt" added.
            return Path.ChangeExtension(flpPath, ".txt");
        }

        // "00:42:17"  (Stunden ohne Maximum)
        public static string FormatClock(TimeSpan t)
        {
            // Rounds to whole seconds before splitting. Hours are not wrapped at 24, so 26.5 hours
            // (95400 s) gives "26:30:00".
            long s = (long)Math.Round(t.TotalSeconds);
            return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "{0:00}:{1:00}:{2:00}", s / 3600, (s % 3600) / 60, s % 60);
        }

        public static string FormatShort(TimeSpan t)
        {
            // Rounds to whole minutes first, so 125.6 minutes gives 126, shown as "2", the hour
            // word, "06", the minute word.
            long m = (long)Math.Round(t.TotalMinutes);
            return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "{0} {1} {2:00} {3}", m / 60, Loc.T("short_h"), m % 60, Loc.T("short_min"));
        }

        public static string FormatLong(TimeSpan t)
        {
            long s = (long)Math.Round(t.TotalSeconds);
            // Days are split off only from 86400 s upward. For example, 90061 s gives 1 d 1 h 1 m
            // 1 s, followed by the total hours with two decimals in Loc.Culture, here "25.02".
            long d = s / 86400, h = (s % 86400) / 3600, m = (s % 3600) / 60, se = s % 60;
            return (d > 0 ? Loc.F("x_dur_days", d, h, m, se) : Loc.F("x_dur", h, m, se))
                   + Loc.F("x_total", t.TotalHours.ToString("0.00", Loc.Culture));
        }

        public static string BuildText(string flpPath, FlpInfo info, bool extra, bool trial = false)
        {
            var sb = new StringBuilder();
            string crlf = "\r\n";              // Windows-Zeilenenden, damit's im Editor lesbar ist

            if (extra)
            {
                var rows = new List<KeyValuePair<string, string>>();
                rows.Add(new KeyValuePair<string, string>(Loc.T("x_project"), Path.GetFileNameWithoutExtension(flpPath)));
                if (info.Title.Length > 0)  rows.Add(new KeyValuePair<string, string>(Loc.T("x_title"), info.Title));
                if (info.Genre.Length > 0)  rows.Add(new KeyValuePair<string, string>(Loc.T("x_genre"), info.Genre));
                if (info.Author.Length > 0) rows.Add(new KeyValuePair<string, string>(Loc.T("x_author"), info.Author));
                if (info.Url.Length > 0)    rows.Add(new KeyValuePair<string, string>(Loc.T("x_link"), info.Url));
                if (info.Started != null)   rows.Add(new KeyValuePair<string, string>(Loc.T("x_started"), info.Started.Value.ToString("g", Loc.Culture)));
                if (info.FlVersion.Length > 0) rows.Add(new KeyValuePair<string, string>(Loc.T("x_fl"), info.FlVersion));
                // The labels are padded to the longest one so the colons line up. The project row
                // is always added, so Max never runs on an empty list.
                int pad = rows.Max(r => r.Key.Length);
                foreach (var r in rows)
                    sb.Append(r.Key.PadRight(pad)).Append(" : ").Append(r.Value).Append(crlf);
                sb.Append(crlf);
            }

            string h1 = Loc.T("x_info"), h2 = Loc.T("x_time");
            sb.Append(h1).Append(crlf);
            sb.Append(new string('=', h1.Length)).Append(crlf);
            sb.Append(info.InfoText.Length > 0
                ? info.InfoText.Replace("\n", crlf)
                : Loc.T("x_noinfo")).Append(crlf).Append(crlf);

            sb.Append(h2).Append(crlf);
            sb.Append(new string('=', h2.Length)).Append(crlf);
            sb.Append(info.HasTime ? FormatLong(info.TimeWorked) : Loc.T("x_notime")).Append(crlf).Append(crlf);

            // IsOurs later looks for this marker line to recognize files this code wrote. In trial
            // mode a localized trial suffix is added inside the dashes.
            sb.Append("-- ").Append(Loc.T("x_marker"))
              .Append(trial ? " " + Loc.T("x_trial") : "").Append(" --").Append(crlf);

            return sb.ToString();
        }

        public static ExportResult Export(string flpPath, FlpInfo info, ExportOptions opt, out string outPath)
        {
            outPath = OutputPathFor(flpPath);

            // nichts Sinnvolles zu schreiben → lieber nichts tun
            if (info.InfoText.Length == 0 && !info.HasTime) return ExportResult.NothingToWrite;

            // eine .txt, die wir nicht geschrieben haben, nie anfassen
            if (File.Exists(outPath) && !opt.OverwriteForeign && !IsOurs(outPath))
                return ExportResult.SkippedForeign;

            // In trial mode the extra fields are left out even when the option asks for them.
            string text = BuildText(flpPath, info, opt.ExtraFields && !opt.Trial, opt.Trial);
            // The temp name is the output path plus ".tmp" and the first six hex digits of a new
            // GUID, for example "song.txt.tmp3f9a1c".
            string tmp = outPath + ".tmp" + Guid.NewGuid().ToString("N").Substring(0, 6);
            try
            {
                // The complete text goes to the temp file first, so a failed write leaves any
                // existing .txt untouched. The old file is then deleted because File.Move does not
                // overwrite an existing target.
                File.WriteAllText(tmp, text, new UTF8Encoding(true));
                if (File.Exists(outPath)) File.Delete(outPath);
                File.Move(tmp, outPath);
            }
            finally
            {
                // After a successful move the temp file no longer exists, so this only cleans up
                // after a failure. Its own errors are swallowed so they cannot replace the
                // original exception.
                try { if (File.Exists(tmp)) File.Delete(tmp); } catch { }
            }
            // Any write exception has already propagated to the caller, so reaching here means the
            // file was written.
            return ExportResult.Written;
        }

        // Darf ich das schreiben? (Hersteller-Markierung in allen Sprachen erkennen)
        private static bool IsOurs(string path)
        {
            try
            {
                var fi = new FileInfo(path);
                // Files over 5 MiB are treated as not ours without being read.
                if (fi.Length > 5 * 1024 * 1024) return false;
                string txt = File.ReadAllText(path);
                // Any read error falls into the catch and returns false, so an unreadable existing
                // .txt counts as foreign and is skipped.
                return Loc.AllMarkers().Any(m => txt.Contains(m));
            }
            catch { return false; }
        }
    }
    // ============================================================
    // FlpItem.cs — eine Zeile der Liste
    // ============================================================
    internal sealed class FlpItem : System.ComponentModel.INotifyPropertyChanged
    {
        public FlpItem(string path)
        {
            // Folder falls back to "" when GetDirectoryName returns null, as it does for a root
            // path.
            Path = path; Name = System.IO.Path.GetFileName(path); Folder = System.IO.Path.GetDirectoryName(path) ?? "";
        }
        public string Path { get; private set; }
        public string Name { get; private set; }
        public string Folder { get; private set; }
        public string OutputPath { get; set; }

        private ItemStatus _status;
        /// <summary>
        /// StatusLabel is derived from the status, so both names are raised to refresh its bound
        /// text.
        /// </summary>
        public ItemStatus Status { get { return _status; } set { _status = value; Raise("Status"); Raise("StatusLabel"); } }
        public string StatusLabel
        {
            get
            {
                switch (_status)
                {
                    case ItemStatus.Loading:  return Loc.T("st_loading");
                    case ItemStatus.Ready:    return Loc.T("st_ready");
                    case ItemStatus.Working:  return Loc.T("st_working");
                    case ItemStatus.Exported: return Loc.T("st_done");
                    case ItemStatus.Skipped:  return Loc.T("st_skipped");
                    default:                  return Loc.T("st_error");
                }
            }
        }
        /// <summary>
        /// Re-raises only StatusLabel so bindings fetch the localized text again without changing
        /// the status.
        /// </summary>
        public void RefreshLabels() { Raise("StatusLabel"); }

        /// <summary>
        /// "–" is the placeholder shown until a time is assigned.
        /// </summary>
        private string _timeText = "–";
        public string TimeText { get { return _timeText; } set { _timeText = value; Raise("TimeText"); } }

        private string _message = "";
        public string Message { get { return _message; } set { _message = value; Raise("Message"); } }

        private FlpInfo _info;
        public FlpInfo Info { get { return _info; } set { _info = value; Raise("Info"); } }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void Raise(string name)
        {
            // The handler is copied to a local first so that an unsubscribe between the null check
            // and the call cannot cause a null call.
            var h = PropertyChanged;
            if (h != null) h(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }
    }

    internal sealed class FlpFormatException : Exception { public FlpFormatException(string message) : base(message) { } }

    internal sealed class FlpInfo
    {
        /// <summary>
        /// HasTime separately marks whether TimeWorked holds a real value. Export and BuildText
        /// check HasTime, not TimeWorked.
        /// </summary>
        public bool HasTime;              public TimeSpan TimeWorked;
        public DateTime? Started;         public string FlVersion = "";
        public string Title = "";         public string Genre = "";      public string Author = "";
        public string Url = "";           public string InfoText = "";
    }
}
