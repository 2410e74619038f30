/*
 * Checks library helpers without a running app: string and byte encryption with a passcode,
 * SHA-512 hashing, and the value converters used in bindings. It also checks that crash reporting
 * swallows its own failures when the error console cannot be written.
 */
using System;
using System.Globalization;
using System.Text;
using velrelor.lib.mob.Controller;
using velrelor.lib.mob.Util;
using Xunit;

namespace giftcardbal.Tests
{
    public class MakerLibTests
    {
        /// <summary>
        /// A wrong passcode yields something other than the plain text instead of an exception, and
        /// text that was never encrypted comes back from Decrypt unchanged.
        /// </summary>
        [Fact]
        public void Encryption_RoundTrips_AndRefusesWrongPasscode()
        {
            var cipher = EncryptionController.Encrypt("6280 1234", "passcode");
            Assert.NotEqual("6280 1234", cipher);
            Assert.Equal("6280 1234", EncryptionController.Decrypt(cipher, "passcode"));
            Assert.NotEqual("6280 1234", EncryptionController.Decrypt(cipher, "other"));
            Assert.Equal("never encrypted", EncryptionController.Decrypt("never encrypted", "passcode"));

            var bytes = Encoding.UTF8.GetBytes("image bytes");
            var cipherBytes = EncryptionController.EncryptByteArray(bytes, "passcode");
            Assert.Equal(bytes, EncryptionController.DecryptByteArray(cipherBytes, "passcode"));

            // For null input, Encrypt, DecryptByteArray and HashSHA512 return null; Decrypt
            // returns an empty string for an empty one.
            Assert.Null(EncryptionController.Encrypt(null, "k"));
            Assert.Equal("", EncryptionController.Decrypt("", "k"));
            Assert.Null(EncryptionController.DecryptByteArray(null, "k"));
            Assert.Null(EncryptionController.HashSHA512(null));
        }

        /// <summary>
        /// The same input always hashes to the same text; 128 characters is the 64 bytes of a
        /// SHA-512 hash written as two hex digits each.
        /// </summary>
        [Fact]
        public void HashSHA512_IsStableHex()
        {
            Assert.Equal(EncryptionController.HashSHA512("1234"), EncryptionController.HashSHA512("1234"));
            Assert.StartsWith("d404559f602eab6f", EncryptionController.HashSHA512("1234"));
            Assert.Equal(128, EncryptionController.HashSHA512("1234").Length);
        }

        [Fact]
        public void Converters_Branches()
        {
            var culture = CultureInfo.InvariantCulture;
            var amount = new DoubleNullToDoubleConverter();
            // A null amount shows as an empty string.
            Assert.Equal("", amount.Convert(null, typeof(string), null, culture));
            // When the text parses, ConvertBack with a string target returns the text itself.
            Assert.Equal("12.5", amount.ConvertBack("12.5", typeof(string), null, culture));
            Assert.Equal("", amount.ConvertBack("", typeof(string), null, culture));
            // Text that is not a number gives Binding.DoNothing, so the bound value is left as it
            // was.
            Assert.Equal(Xamarin.Forms.Binding.DoNothing, amount.ConvertBack("12x", typeof(string), null, culture));

            var negate = new NegateBooleanConverter();
            Assert.Equal(false, negate.Convert(true, typeof(bool), null, culture));
            Assert.Equal(true, negate.Convert(false, typeof(bool), null, culture));

            Assert.Equal(true, new StringNotBlankConverter().Convert("PIN", typeof(bool), null, culture));
            // Text made only of whitespace counts as blank.
            Assert.Equal(false, new StringNotBlankConverter().Convert(" ", typeof(bool), null, culture));
            Assert.Equal(true, new StringBlankConverter().Convert(null, typeof(bool), null, culture));
        }

        /// <summary>
        /// Crash reporting must not throw even when writing to the error console fails.
        /// </summary>
        [Fact]
        public void AzureCrash_NeverThrows()
        {
            // The real error writer is kept and restored in finally, so later tests still have a
            // working Console.Error.
            var error = Console.Error;
            try
            {
                Console.SetError(new BrokenWriter());
                ExceptionController.AzureCrash(new Exception("x"), null);
                ExceptionController.AzureCrash("message", "key", null);
            }
            finally
            {
                Console.SetError(error);
            }
        }

        /// <summary>
        /// Every write throws: TextWriter routes its other Write overloads to Write(char) by
        /// default, and WriteLine(string) is overridden as well.
        /// </summary>
        private class BrokenWriter : System.IO.TextWriter
        {
            public override Encoding Encoding => Encoding.UTF8;
            public override void Write(char value) => throw new InvalidOperationException();
            public override void WriteLine(string value) => throw new InvalidOperationException();
        }
    }
}
