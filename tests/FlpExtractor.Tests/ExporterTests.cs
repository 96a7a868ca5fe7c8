/*
 * Tests the export of parsed project data to a .txt beside the project. The tests cover the file
 * name and the UTF-8 byte order mark, the sections and footer written, the extra header fields,
 * the trial footer, when an existing .txt is kept or replaced, and the time texts. Each test makes
 * its own folder through TestEnv. The constructor sets language 1, so the expected texts are
 * English unless a test switches with Loc.Set.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace FlpExtractor.Tests
{
    public class ExporterTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this reset also undoes any switch to
        /// language 0 made by an earlier test.
        /// </summary>
        public ExporterTests() { Loc.Set(1, false); }

        /// <summary>
        /// Ready-made input with info text and 90 minutes worked, so Export has something to write
        /// without parsing a file.
        /// </summary>
        private static FlpInfo Info() => new FlpInfo
        {
            Title = "Song title", FlVersion = "20.8.4", InfoText = "Notes",
            HasTime = true, TimeWorked = TimeSpan.FromMinutes(90),
        };

        [Fact]
        public void Export_WritesTheTxtBesideTheProject()
        {
            string dir = TestEnv.NewDir();
            // Tag 199 carries the version, 195 the info text, and the time event holds 0.5 days
            // worked, which the export shows as 12 h.
            string flp = Flp.Write(dir, "song.flp", Flp.File(
                Flp.Ascii(199, "20.8.4"),
                Flp.Utf16(195, "Verse\r\nChorus"),
                Flp.Time(45000, 0.5)));

            // Default ExportOptions writes only the info text and time sections, with no header
            // fields.
            var result = Exporter.Export(flp, FlpParser.Parse(flp), new ExportOptions(), out string outPath);

            Assert.Equal(ExportResult.Written, result);
            Assert.Equal(Path.Combine(dir, "song.txt"), outPath);
            byte[] bytes = File.ReadAllBytes(outPath);
            Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, bytes.Take(3));
            // The CRLF inside the info text comes out as one line break, and 0.5 days reads as 12
            // h, 0 min, 0 s (= 12.00 hours).
            Assert.Equal("Info text\r\n=========\r\nVerse\r\nChorus\r\n\r\n"
                + "Time worked on\r\n==============\r\n12 h, 0 min, 0 s   (= 12.00 hours)\r\n\r\n"
                + "-- Created with .flp Extractor --\r\n", Encoding.UTF8.GetString(bytes, 3, bytes.Length - 3));
            // Only the .flp and the new .txt are in the folder, so the export leaves no extra file
            // behind.
            Assert.Equal(2, Directory.GetFiles(dir).Length);
        }

        [Fact]
        public void Export_AddsExtraFieldsOnlyOutsideTheTrial_WhoseMarkerSaysTrial()
        {
            // The .flp is never written here: Export only needs its path to name the .txt, and the
            // Project line is taken from the file name.
            string flp = Path.Combine(TestEnv.NewDir(), "song.flp");

            Exporter.Export(flp, Info(), new ExportOptions { ExtraFields = true }, out string outPath);
            string full = File.ReadAllText(outPath);
            Assert.StartsWith("Project   : song\r\nTitle     : Song title\r\nFL Studio : 20.8.4\r\n\r\nInfo text\r\n", full);
            Assert.EndsWith("-- Created with .flp Extractor --\r\n", full);

            // With Trial set, ExtraFields has no effect: the text opens with the info section and
            // the footer names the trial version.
            Exporter.Export(flp, Info(), new ExportOptions { ExtraFields = true, Trial = true }, out outPath);
            string trial = File.ReadAllText(outPath);
            Assert.StartsWith("Info text\r\n", trial);
            Assert.EndsWith("-- Created with .flp Extractor (trial version) --\r\n", trial);
        }

        [Fact]
        public void Export_LeavesForeignTxtAloneUnlessOverwriteIsSet()
        {
            string dir = TestEnv.NewDir();
            string flp = Path.Combine(dir, "song.flp"), txt = Path.Combine(dir, "song.txt");
            // A .txt the exporter did not write counts as foreign and is kept unless
            // OverwriteForeign is set.
            File.WriteAllText(txt, "my own notes");

            Assert.Equal(ExportResult.SkippedForeign, Exporter.Export(flp, Info(), new ExportOptions(), out _));
            Assert.Equal("my own notes", File.ReadAllText(txt));

            Assert.Equal(ExportResult.Written, Exporter.Export(flp, Info(), new ExportOptions { OverwriteForeign = true }, out _));
            Assert.Contains("Notes", File.ReadAllText(txt));
        }

        [Fact]
        public void Export_ReplacesItsOwnTxtWrittenInAnotherLanguage()
        {
            string flp = Path.Combine(TestEnv.NewDir(), "song.flp");
            // Language 0 writes the German footer; after switching back to 1, the same file must
            // still be recognised as the exporter's own and replaced rather than skipped.
            Loc.Set(0, false);
            Exporter.Export(flp, Info(), new ExportOptions(), out string outPath);
            Assert.Contains("Erstellt mit .flp Extractor", File.ReadAllText(outPath));

            Loc.Set(1, false);
            Assert.Equal(ExportResult.Written, Exporter.Export(flp, Info(), new ExportOptions(), out _));
            Assert.StartsWith("Info text", File.ReadAllText(outPath));
        }

        [Fact]
        public void Export_WritesNothingWithoutInfoTextOrTime()
        {
            string flp = Path.Combine(TestEnv.NewDir(), "song.flp");
            // An empty FlpInfo has no info text and HasTime false, so no file is made.
            Assert.Equal(ExportResult.NothingToWrite, Exporter.Export(flp, new FlpInfo(), new ExportOptions(), out string outPath));
            Assert.False(File.Exists(outPath));
        }

        [Fact]
        public void TimeTexts_RoundAndSplitAsTheirCallersShowThem()
        {
            // FormatClock rounds to the nearest second, so 3.6 s becomes 04, and keeps counting
            // hours past 24: 90061 s is 25:01:01.
            Assert.Equal("01:02:04", Exporter.FormatClock(new TimeSpan(0, 1, 2, 3, 600)));
            Assert.Equal("25:01:01", Exporter.FormatClock(TimeSpan.FromSeconds(90061)));
            // 125.6 minutes is 2 h 5 min 36 s, shown as 2 h 06 min, so FormatShort rounds to whole
            // minutes written with two digits.
            Assert.Equal("2 h 06 min", Exporter.FormatShort(TimeSpan.FromMinutes(125.6)));
            // 3723 s is 1 h 2 min 3 s and 3723/3600 = 1.034 shows as 1.03 hours; from one day on,
            // days are split off while the hours figure stays the total (90061 s gives 25.02).
            Assert.Equal("1 h, 2 min, 3 s   (= 1.03 hours)", Exporter.FormatLong(TimeSpan.FromSeconds(3723)));
            Assert.Equal("1 days, 1 h, 1 min, 1 s   (= 25.02 hours)", Exporter.FormatLong(TimeSpan.FromSeconds(90061)));
            // In German the unit words change and the decimal point becomes a comma.
            Loc.Set(0, false);
            Assert.Equal("1 Tage, 1 Std, 1 Min, 1 Sek   (= 25,02 Stunden)", Exporter.FormatLong(TimeSpan.FromSeconds(90061)));
        }
    }
}
