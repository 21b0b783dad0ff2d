/*
 * Tests for EnhancedDigest. A digest added under an XPath verifies only with the same key and
 * unchanged content, and an empty XPath signs the root. A node with no digest fails verification,
 * and an XPath that selects nothing throws FormatException. The transport key is compared with a
 * hash computed in the test.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using TELBEZO.SYTAREX.Security;
using Xunit;

namespace TELBEZO.Tests
{
    public class EnhancedDigestTests
    {
        const string Xml = "<?xml version=\"1.0\"?><List><Method Name=\"A\"><ATOM>SET_BUSY(5)</ATOM></Method></List>";
        readonly IEnhancedDigest digest = new EnhancedDigest();

        [Fact]
        public void AddedDigestVerifiesWithTheSameKeyOnly()
        {
            // The signed XML must name its algorithm in a DigestAlgorithm attribute set to
            // SHA256M.
            string signed = digest.AddDigest(Xml, "secret", "Method");
            Assert.Contains("DigestAlgorithm=\"SHA256M\"", signed);
            Assert.True(digest.VerifyDigest(signed, "secret", "Method"));
            Assert.False(digest.VerifyDigest(signed, "other", "Method"));
            // Changing one digit in the signed atom text must break verification.
            Assert.False(digest.VerifyDigest(signed.Replace("SET_BUSY(5)", "SET_BUSY(6)"), "secret", "Method"));

            // A non-ASCII name checks that swapping ä for ö is detected, so these two characters
            // must not hash alike.
            string accented = digest.AddDigest(Xml.Replace("\"A\"", "\"Probe-\u00e4\""), "secret", "Method");
            Assert.True(digest.VerifyDigest(accented, "secret", "Method"));
            Assert.False(digest.VerifyDigest(accented.Replace("\u00e4", "\u00f6"), "secret", "Method"));
        }

        [Fact]
        public void RootIsSignedForAnEmptyXPath()
        {
            string signed = digest.AddDigest(Xml, "k", "");
            // With an empty XPath the DigestValue attribute lands on the root List element, right
            // after the kept XML declaration.
            Assert.StartsWith("<?xml version=\"1.0\"?><List DigestValue=", signed);
            Assert.True(digest.VerifyDigest(signed, "k", ""));
        }

        [Fact]
        public void NodeWithoutDigestDoesNotVerify()
        {
            // Unsigned input gives false rather than an exception.
            Assert.False(digest.VerifyDigest(Xml, "secret", "Method"));
        }

        [Fact]
        public void XPathSelectingNothingThrowsFormatException()
        {
            // Both AddDigest and VerifyDigest must throw FormatException when the XPath selects
            // nothing.
            Assert.Throws<FormatException>(() => digest.AddDigest(Xml, "secret", "Missing"));
            Assert.Throws<FormatException>(() => digest.VerifyDigest(Xml, "secret", "Missing"));
        }

        [Fact]
        public void TransportKeyIsBase64Sha256OfAsciiText()
        {
            // The expected key is computed independently: the SHA-256 of the ASCII bytes of the
            // text, in Base64.
            byte[] hash = SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes("method info"));
            Assert.Equal(Convert.ToBase64String(hash), digest.CreateTIKey("method info"));
        }
    }
}
