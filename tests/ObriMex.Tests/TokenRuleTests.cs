/*
 * Unit tests for Base32 encoding, split-secret soft-token enrolment, otpauth QR parsing and
 * password-based secret encryption. xUnit builds a new class instance for every test, so the
 * constructor sets the data folder variable before each one. The token service gets only a
 * passcode service, a fixed device id and a repository factory that yields null.
 */
using System;
using System.Text;
using ObriMex.Helpers;
using ObriMex.Models.Enums;
using ObriMex.Services;
using Xunit;

namespace ObriMex.Tests
{
    public class TokenRuleTests
    {
        /// <summary>
        /// Static, so every test instance points the variable at the same folder.
        /// </summary>
        private static readonly string DataDirectory = HostSession.NewDataDirectory();

        public TokenRuleTests()
        {
            // The token service keeps its theme rows in the app's data folder.
            Environment.SetEnvironmentVariable("OBRIMEX_DATA_DIR", DataDirectory);
        }

        /// <summary>
        /// The constant id must match the "device-42" passed to EnlargeSecretToken later, or the
        /// rebuilt seed would differ.
        /// </summary>
        private class FixedDeviceId : IDeviceIdService
        {
            public object Context { get; set; }

            public void SetOriginalDeviceId(string id)
            {
            }

            public string GetDeviceId()
            {
                return "device-42";
            }
        }

        private static TokenService NewTokenService()
        {
            return new TokenService(null, new PasscodeService(), null, new NullRepositoryFactory(), new FixedDeviceId(), null, null);
        }

        private class NullRepositoryFactory : ObriMex.Database.IRepositoryFactory
        {
            public ObriMex.Database.IRepository<T> Create<T>() where T : new()
            {
                // Returns null for every entity type.
                return null;
            }
        }

        [Fact]
        public void Base32FollowsRfc4648()
        {
            // Encoding yields uppercase and, as the "foo" case shows, no padding; decoding accepts
            // lowercase and trailing padding.
            Assert.Equal("MZXW6YTBOI", SoftTokenBase32Helper.Base32Encode(Encoding.ASCII.GetBytes("foobar")));
            Assert.Equal("foobar", Encoding.ASCII.GetString(SoftTokenBase32Helper.Base32Decode("mzxw6ytboi======")));
            Assert.Equal("MZXW6", SoftTokenBase32Helper.Base32Encode(Encoding.ASCII.GetBytes("foo")));
            // '1' is outside the Base32 alphabet, so decoding throws.
            Assert.Throws<FormatException>(() => SoftTokenBase32Helper.Base32Decode("MZXW1"));
        }

        [Fact]
        public void ASplitSecretsCheckCodeLetTheServerRebuildTheDevicesSeed()
        {
            // The counter is read before the request, so the check code may fall in this time step
            // or the next.
            var counter = new PasscodeService().GetCounter(30);
            var result = NewTokenService().GetSoftToken("GEZDGNBVGY3TQ", "bob", "Bob");
            Assert.Equal(TokenResult.SplitToken, result.Status);

            // The first three characters of the check code are a number suffix, and the rest must
            // start a passcode.
            var suffix = int.Parse(result.Token.CheckCode.Substring(0, 3));
            var serverSeed = SeedHelper.ExpandSeed(SoftTokenBase32Helper.Base32Decode(SeedHelper.GetTemporarySeed("GEZDGNBVGY3TQ")), suffix);
            var secret = "GEZDGNBVGY3TQ";
            Assert.Equal(serverSeed, TokenService.EnlargeSecretToken(ref secret, out _, "device-42"));
            Assert.Contains(new[] { counter, counter + 1 }, c => new PasscodeService().GeneratePasscode(serverSeed, c).StartsWith(result.Token.CheckCode.Substring(3)));
            // A 15-character secret is refused by length.
            Assert.Equal(TokenResult.LengthFailed, NewTokenService().GetSoftToken("GEZDGNBVGY3TQOJ", "bob", "Bob").Status);
        }

        [Fact]
        public void QrCodesWithoutAUserOrSecretOrNotOtpauthAreRejected()
        {
            Assert.True(QrResultParser.TryParse("otpauth://totp/LorviLin:amy?secret=jbakq3syrdoz7pza&flags=AP&secenrol=http%3A%2F%2Flocalhost%2Facme", out var qr));
            // The secret is uppercased, the period defaults to 30 and the enrol URL is unescaped.
            Assert.Equal(("amy", "JBFHX9CSUMMI2IFV", 30, "LorviLin", "http://localhost/acme"), (qr.User, qr.Secret, qr.Period, qr.Issuer, qr.EnrolUrl));
            Assert.False(QrResultParser.TryParse("otpauth://totp/LorviLin:amy?issuer=LorviLin", out _));
            Assert.False(QrResultParser.TryParse("otpauth://totp/?secret=JBFHX9CSUMMI2IFV", out _));
            Assert.False(QrResultParser.TryParse("https://example.com/?secret=JBFHX9CSUMMI2IFV", out _));
            // A missing secret, a missing user, a non-otpauth scheme or a zero period each fail.
            Assert.False(QrResultParser.TryParse("otpauth://totp/amy?secret=JBFHX9CSUMMI2IFV&period=0", out _));
        }

        [Fact]
        public void SecretsDecryptOnlyWithTheirPassword()
        {
            var cipher = StringCipherHelper.Encrypt("JBFHX9CSUMMI2IFV", "right");
            Assert.Equal("JBFHX9CSUMMI2IFV", StringCipherHelper.Decrypt(cipher, "right"));
            // A wrong password or input that is not Base64 gives null rather than throwing.
            Assert.Null(StringCipherHelper.Decrypt(cipher, "wrong"));
            Assert.Null(StringCipherHelper.Decrypt("not base64!", "right"));
        }
    }
}
