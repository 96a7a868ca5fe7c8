/*
 * Tests FlpParser on project bytes built with the Flp helper. The tests show which events fill
 * which FlpInfo fields, how texts are trimmed, nested and decoded, and which header faults raise
 * FlpFormatException. Input comes either from a written file or from a MemoryStream, so both ways
 * of calling Parse are used.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace FlpExtractor.Tests
{
    public class FlpParserTests
    {
        [Fact]
        public void Parse_ReadsEveryFieldAndSkipsOtherEvents()
        {
            // Tag 28 carries one data byte, 66 two and 156 four; the parser must know these sizes
            // to step over them to the text events.
            string flp = Flp.Write(TestEnv.NewDir(), "song.flp", Flp.File(
                new byte[] { 28, 1 },                     // byte event
                new byte[] { 66, 0x10, 0x00 },            // word event
                new byte[] { 156, 1, 2, 3, 4 },           // dword event
                Flp.Ascii(199, "20.8.4"),
                Flp.Ev(228, Flp.Utf16(194, "Wrong")),     // data event, skipped whole
                Flp.Utf16(194, "  Café Nacht "),
                Flp.Utf16(195, "\r\nFirst line\r\nSecond line\r\n"),
                Flp.Utf16(207, "Mira"),
                Flp.Utf16(206, "Techno"),
                Flp.Utf16(197, "https://mira.example"),
                Flp.Time(45000.25, 1.5)));

            FlpInfo info = FlpParser.Parse(flp);

            Assert.Equal("20.8.4", info.FlVersion);
            Assert.Equal("Café Nacht", info.Title);
            // The title is trimmed, and line breaks at the start and end of the info text are cut,
            // while inner CRLF becomes LF.
            Assert.Equal("First line\nSecond line", info.InfoText);
            Assert.Equal("Mira", info.Author);
            Assert.Equal("Techno", info.Genre);
            Assert.Equal("https://mira.example", info.Url);
            // The time event holds two doubles, the start as an OLE Automation date and the days
            // worked, so 1.5 days gives 36 hours.
            Assert.Equal(DateTime.FromOADate(45000.25), info.Started);
            Assert.True(info.HasTime);
            Assert.Equal(TimeSpan.FromHours(36), info.TimeWorked);
        }

        [Fact]
        public void Parse_TakesTextsNestedInEvent208AndItsInlineTimestamp()
        {
            // Event 208 wraps a run of ordinary events; its title, notes and time are taken over,
            // but its version is not.
            byte[] container = Flp.Ev(208, Flp.Join(
                Flp.Ascii(199, "1.0"),
                Flp.Utf16(194, "Inner title"),
                Flp.Utf16(195, "Inner notes"),
                Flp.Utf16(207, "Inner author"),
                Flp.Time(45000.5, 0.5)));
            // An empty top-level title is only a terminator and is replaced by the nested one,
            // while a non-empty top-level author wins over the nested one.
            FlpInfo info = FlpParser.Parse(new MemoryStream(Flp.File(
                Flp.Utf16(194, ""),                       // a lone terminator is replaced
                Flp.Utf16(207, "Top author"),             // a real top-level value is kept
                container,
                Flp.Ascii(199, "20.8.4"))));              // the nested version does not count

            Assert.Equal("20.8.4", info.FlVersion);
            Assert.Equal("Inner title", info.Title);
            Assert.Equal("Inner notes", info.InfoText);
            Assert.Equal("Top author", info.Author);
            Assert.Equal(DateTime.FromOADate(45000.5), info.Started);
            Assert.Equal(TimeSpan.FromHours(12), info.TimeWorked);
        }

        [Fact]
        public void Parse_ReadsOlderProjectsTextAsCodepage1252()
        {
            string dir = TestEnv.NewDir();
            // With version 11.0.3, texts are read as single-byte codepage 1252 with a single zero
            // terminator instead of UTF-16.
            string flp = Flp.Write(dir, "old.flp", Flp.File(
                Flp.Ascii(199, "11.0.3"),
                Flp.Ev(194, Encoding.Latin1.GetBytes("Café Müller\0")),
                Flp.Ev(195, Encoding.Latin1.GetBytes("Noël über\r\nalles\0"))));

            FlpInfo info = FlpParser.Parse(flp);

            Assert.Equal("Café Müller", info.Title);
            Assert.Equal("Noël über\nalles", info.InfoText);
            Loc.Set(1, false);
            Exporter.Export(flp, info, new ExportOptions(), out string outPath);
            // The decoded accents must survive the export, and LF goes back to CRLF.
            Assert.StartsWith("Info text\r\n=========\r\nNoël über\r\nalles\r\n", File.ReadAllText(outPath));
        }

        [Fact]
        public void Parse_RefusesFilesThatAreNoProject()
        {
            byte[] good = Flp.File(Flp.Ascii(199, "20.8.4"));

            byte[] noHeader = (byte[])good.Clone();
            // Byte 3 is the last letter of the FLhd tag.
            noHeader[3] = (byte)'x';
            var e = Assert.Throws<FlpFormatException>(() => FlpParser.Parse(new MemoryStream(noHeader)));
            Assert.Equal(Loc.T("err_notflp"), e.Message);

            byte[] badLength = (byte[])good.Clone();
            // Bytes 4 to 7 hold the header length, and a value of 2 instead of 6 is refused.
            BitConverter.GetBytes(2u).CopyTo(badLength, 4);
            e = Assert.Throws<FlpFormatException>(() => FlpParser.Parse(new MemoryStream(badLength)));
            Assert.Equal(Loc.T("err_header"), e.Message);

            byte[] noData = (byte[])good.Clone();
            // FLdt starts at byte 14, after the 4-byte tag, the 4-byte length and the 6 header
            // bytes, so byte 16 falls inside it.
            noData[16] = (byte)'X';
            e = Assert.Throws<FlpFormatException>(() => FlpParser.Parse(new MemoryStream(noData)));
            Assert.Equal(Loc.T("err_data"), e.Message);
        }
    }
}
