using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Xunit;

// Loc's language, the trial files and the licence file are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FlpExtractor.Tests
{
    internal static class TestEnv
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "flpx-tests-" + Guid.NewGuid().ToString("N"));

        // Runs before any test touches Loc, LicenseCore or Trial, so the per-user folders lie in a
        // temporary folder and the real profile is never read or written. The folders must exist:
        // GetFolderPath returns "" for a missing one.
        [ModuleInitializer]
        internal static void Init()
        {
            foreach (var (name, sub) in new[] { ("XDG_CONFIG_HOME", "config"), ("XDG_DATA_HOME", "data") })
            {
                Environment.SetEnvironmentVariable(name, Directory.CreateDirectory(Path.Combine(Root, sub)).FullName);
            }
        }

        public static string NewDir()
        {
            string d = Path.Combine(Root, "work", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }
    }

    /// <summary>Writes .flp bytes event by event: "FLhd" header, then one "FLdt" chunk.</summary>
    internal static class Flp
    {
        public static byte[] File(params byte[][] events)
        {
            byte[] data = Join(events);
            var b = new List<byte>();
            b.AddRange(Encoding.ASCII.GetBytes("FLhd"));
            b.AddRange(BitConverter.GetBytes(6u));
            b.AddRange(new byte[] { 0, 0, 1, 0, 96, 0 });
            b.AddRange(Encoding.ASCII.GetBytes("FLdt"));
            b.AddRange(BitConverter.GetBytes((uint)data.Length));
            b.AddRange(data);
            return b.ToArray();
        }

        public static byte[] Join(params byte[][] parts) => parts.SelectMany(p => p).ToArray();

        /// <summary>A variable-length event: tag, 7-bit varint length, data.</summary>
        public static byte[] Ev(int tag, byte[] data)
        {
            var b = new List<byte> { (byte)tag };
            uint n = (uint)data.Length;
            do { byte x = (byte)(n & 0x7F); n >>= 7; b.Add(n > 0 ? (byte)(x | 0x80) : x); } while (n > 0);
            b.AddRange(data);
            return b.ToArray();
        }

        public static byte[] Utf16(int tag, string s) => Ev(tag, Encoding.Unicode.GetBytes(s + "\0"));
        public static byte[] Ascii(int tag, string s) => Ev(tag, Encoding.ASCII.GetBytes(s + "\0"));
        public static byte[] Time(double oaDate, double days) =>
            Ev(237, BitConverter.GetBytes(oaDate).Concat(BitConverter.GetBytes(days)).ToArray());

        public static string Write(string dir, string name, byte[] bytes)
        {
            string p = Path.Combine(dir, name);
            System.IO.File.WriteAllBytes(p, bytes);
            return p;
        }
    }
}
