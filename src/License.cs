/*
 * Checks and stores an offline license tied to this machine. MachineId hashes registry values into
 * a 16-character base32 ID. A key is the prefix plus base32 of a 64-byte ECDSA P-256 signature
 * over a payload built from that ID. Verify checks that signature against embedded public key
 * coordinates, but only after confirming their fingerprint. HasValidLicense tries each stored key
 * file in turn, and Activate verifies a key before saving it to the per-user data folder.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Collections.Generic;
using Microsoft.Win32;

namespace FlpExtractor
{
    /// <summary>
    /// ECDSA P-256 license core. Key format: "FLPX-" + base32(r||s).
    /// Verification is done offline with the hardcoded public key only.
    /// </summary>
    internal static class PublicKey
    {
        /// <summary>
        /// Coordinates are base64 and are decoded in Verify. Fp must equal the first 16 hex digits
        /// of SHA-256 over X followed by Y, as KeyFingerprintOk checks.
        /// </summary>
        internal const string X  = "IFQw0C3IeUNpKkn7/YfC2Xla6dtmHuORwClOQsg+VnI=";
        internal const string Y  = "xi2j7arCIBVioKp/rRRgezPAJkSatWb1NeTHxA/OkAg=";
        internal const string Fp = "b25a1f8a1056c1b1";
    }

    internal static class LicenseCore
    {
        public const string Prefix = "FLPX";
        public const string LicenseFileName = "license.key";
        public const string BuyUrl = "https://branefen.example/flp-extractor";
        /// <summary>
        /// Set on the first MachineId call and reused for the rest of the process.
        /// </summary>
        private static string _cachedId;

        private static string ReadReg(string subKey, string name)
        {
            try
            {
                // Uses the 64-bit registry view. A missing key, missing value or any error gives
                // an empty string.
                using (var hk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var k = hk.OpenSubKey(subKey))
                {
                    object v = (k == null) ? null : k.GetValue(name);
                    return v == null ? "" : v.ToString();
                }
            }
            catch { return ""; }
        }

        public static string MachineId()
        {
            if (_cachedId != null) return _cachedId;
            string guid = ReadReg(@"SOFTWARE\Microsoft\Cryptography", "MachineGuid");
            string cpu  = ReadReg(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0", "ProcessorNameString");
            string mb   = ReadReg(@"HARDWARE\DESCRIPTION\System\BIOS", "BaseBoardProduct");
            // Missing registry values become empty fields, so an ID is still produced from
            // whatever values were found.
            string combined = "FLPX-ID-v1|" + guid + "|" + cpu.Trim() + "|" + mb.Trim();
            using (var sha = SHA256.Create())
                _cachedId = Base32.Encode(sha.ComputeHash(Encoding.UTF8.GetBytes(combined)).Take(10).ToArray());
            return _cachedId;
        }

        public static string FormatId(string id16)
        {
            id16 = NormalizeId(id16);
            // Splits into dash-joined groups of four, so a 16-character ID gives four groups.
            // Characters past the last full group are dropped.
            return string.Join("-", Enumerable.Range(0, id16.Length / 4).Select(i => id16.Substring(i * 4, 4)));
        }

        public static string NormalizeId(string text)
        {
            if (text == null) return "";
            // Removes dashes, spaces and other non-alphanumerics and uppercases the rest, so
            // "abcd-efgh" becomes "ABCDEFGH".
            return new string(text.Where(char.IsLetterOrDigit).Select(char.ToUpperInvariant).ToArray());
        }
        public static bool IsValidIdFormat(string id16)
        {
            id16 = NormalizeId(id16);
            // Requires exactly 16 characters, all from the base32 alphabet.
            return id16.Length == 16 && Base32.Decode(id16) != null;
        }

        public static byte[] Payload(string id16)
        {
            // The ID is normalized first, so formatted and raw forms produce the same signed
            // bytes.
            return Encoding.UTF8.GetBytes("FLPX1|" + NormalizeId(id16));
        }

        public static string FormatKey(byte[] signature)
        {
            string b32 = Base32.Encode(signature);
            var parts = new List<string> { Prefix };
            // Groups the base32 text in fives after the prefix. A 64-byte signature gives 103
            // characters, so the last group has three.
            for (int i = 0; i < b32.Length; i += 5)
                parts.Add(b32.Substring(i, Math.Min(5, b32.Length - i)));
            return string.Join("-", parts);
        }

        public static bool Verify(string keyText, string id16)
        {
            // Any exception during decoding or verification returns false.
            try
            {
                if (!KeyFingerprintOk()) return false;
                // Normalizing strips the dashes, so "FLPX-ABCDE-..." becomes "FLPXABCDE..." and
                // the prefix is then cut off by length.
                string t = NormalizeId(keyText);
                if (!t.StartsWith(Prefix, StringComparison.Ordinal)) return false;
                byte[] sig = Base32.Decode(t.Substring(Prefix.Length));
                // P-256 r and s are 32 bytes each. The 103 key characters decode to 64 bytes
                // because the trailing 3 bits are dropped.
                if (sig == null || sig.Length != 64) return false;
                var p = new ECParameters { Curve = ECCurve.NamedCurves.nistP256 };
                p.Q = new ECPoint { X = Convert.FromBase64String(PublicKey.X), Y = Convert.FromBase64String(PublicKey.Y) };
                // VerifyData hashes the payload with SHA-256 and takes the signature as 64 raw
                // bytes, r followed by s.
                using (var ecdsa = ECDsa.Create(p))
                    return ecdsa.VerifyData(Payload(id16), sig, HashAlgorithmName.SHA256);
            }
            catch { return false; }
        }

        public static bool KeyFingerprintOk()
        {
            try
            {
                using (var sha = SHA256.Create())
                {
                    // The hash is turned into lowercase hex without dashes, and only its first 16
                    // characters (8 bytes) are compared.
                    string fp = BitConverter.ToString(
                        sha.ComputeHash(Encoding.ASCII.GetBytes(PublicKey.X + PublicKey.Y))).Replace("-", "").ToLowerInvariant();
                    return string.Equals(fp.Substring(0, 16), PublicKey.Fp, StringComparison.Ordinal);
                }
            }
            catch { return false; }
        }

        public static string AppDataDir
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FLPExtractor");
            }
        }

        private static IEnumerable<string> LicenseSearchPaths()
        {
            // Search order is the per-user data folder, then the executable folder, then any .lic
            // files there. HasValidLicense stops at the first file that verifies.
            string exeDir = AppDomain.CurrentDomain.BaseDirectory;
            yield return Path.Combine(AppDataDir, LicenseFileName);
            yield return Path.Combine(exeDir, LicenseFileName);
            foreach (var f in SafeList(exeDir, "*.lic")) yield return f;
        }

        private static IEnumerable<string> SafeList(string dir, string pattern)
        {
            // A folder that can't be listed yields no extra candidates instead of ending the
            // search.
            try { return Directory.GetFiles(dir, pattern); }
            catch { return new string[0]; }
        }

        public static bool HasValidLicense()
        {
            string id = MachineId();
            foreach (string path in LicenseSearchPaths())
            {
                try
                {
                    // A read error on one file is swallowed, so the next candidate is still tried.
                    if (!File.Exists(path)) continue;
                    if (Verify(File.ReadAllText(path), id)) return true;
                }
                catch { }
            }
            return false;
        }

        public static bool Activate(string keyText)
        {
            // The key must verify against this machine's ID before anything is written.
            if (!Verify(keyText, MachineId())) return false;
            try
            {
                Directory.CreateDirectory(AppDataDir);
                // Saved trimmed as ASCII to the first search path. The method returns true
                // whenever the key verified, whether or not the write succeeded.
                File.WriteAllText(Path.Combine(AppDataDir, LicenseFileName), keyText.Trim(), Encoding.ASCII);
            }
            catch { }
            return true;
        }
    }
}
