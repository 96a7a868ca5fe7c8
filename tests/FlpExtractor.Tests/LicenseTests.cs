/*
 * Tests LicenseCore's key check, activation and machine id. The key used has the FLPX- form of 64
 * bytes but is no signature. Verifying or activating it must fail, and activation must leave no
 * licence file.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace FlpExtractor.Tests
{
    public class LicenseTests
    {
        // Well-formed "FLPX-…" text of 64 bytes that is no signature.
        private static readonly string Fake = LicenseCore.FormatKey(Enumerable.Range(1, 64).Select(i => (byte)i).ToArray());

        [Fact]
        public void Verify_RefusesKeysThatAreNoSignatureForThisMachine()
        {
            Assert.True(LicenseCore.KeyFingerprintOk());
            string id = LicenseCore.MachineId();
            Assert.StartsWith("FLPX-", Fake);
            Assert.False(LicenseCore.Verify(Fake, id));
            // Changing the prefix, or four characters inside the key, must still be refused.
            Assert.False(LicenseCore.Verify("FLPY" + Fake.Substring(4), id));
            Assert.False(LicenseCore.Verify(Fake.Substring(0, 10) + "0189" + Fake.Substring(14), id));
        }

        [Fact]
        public void Activate_OfAnInvalidKeyStoresNothing()
        {
            Assert.False(LicenseCore.Activate(Fake));
            Assert.False(File.Exists(Path.Combine(LicenseCore.AppDataDir, LicenseCore.LicenseFileName)));
            Assert.False(LicenseCore.HasValidLicense());
        }

        [Fact]
        public void MachineId_Is16Base32CharsShownInGroupsOfFour()
        {
            string id = LicenseCore.MachineId();
            // The id is 16 base-32 characters from A to Z and 2 to 7.
            Assert.Matches("^[A-Z2-7]{16}$", id);
            Assert.Equal(string.Join("-", id.Substring(0, 4), id.Substring(4, 4), id.Substring(8, 4), id.Substring(12, 4)),
                LicenseCore.FormatId(id));
            // FormatId uppercases the input and drops spaces, hyphens and dots before grouping, so
            // loosely typed ids come out alike.
            Assert.Equal("ABCD-EFGH-IJKL-MNOP", LicenseCore.FormatId(" abcd-efgh ijkl.mnop "));
        }
    }
}
