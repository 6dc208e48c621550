/*
 * xUnit tests that round-trip data and files through the hybrid DataFileKeyCode methods and the
 * block-wise RSAHelper methods, and check that a wrong key, a missing or identical path and
 * truncated ciphertext give false. One static 2048-bit key pair is shared by all tests and pushed
 * into KeySingleton by the constructor, which xUnit runs afresh for each test along with a new
 * temporary directory that Dispose deletes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using PDLayer.Security;
using Xunit;

namespace PDLayer.Security.Tests
{
    public class SecurityTests : IDisposable
    {
        /// <summary>
        /// Static, so the key pair is generated once and every test reads the same pair.
        /// </summary>
        private static readonly RSA Keys = RSA.Create(2048);
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;

        public SecurityTests()
        {
            KeySingleton.GetInstance().SetPublicKey(Keys.ToXmlString(false));
            KeySingleton.GetInstance().SetPrivateKey(Keys.ToXmlString(true));
        }

        /// <summary>
        /// The recursive delete removes the test's encrypted and decrypted files along with the
        /// directory.
        /// </summary>
        public void Dispose() => Directory.Delete(dir, true);

        private static string PublicKey => KeySingleton.GetInstance().GetPublicKey();
        private static string PrivateKey => KeySingleton.GetInstance().GetPrivateKey();

        /// <summary>
        /// Writes length characters, 'a' repeated and a final 'z', as UTF-8 without byte-order
        /// mark, so the file holds exactly length bytes; a length below 1 makes the string
        /// constructor throw.
        /// </summary>
        private string TextFile(int length)
        {
            string path = Path.Combine(dir, "plain.txt");
            File.WriteAllText(path, new string('a', length - 1) + "z");
            return path;
        }

        [Fact]
        public void HybridBytesRoundTrip()
        {
            byte[] plain = RandomNumberGenerator.GetBytes(1000);
            Assert.True(DataFileKeyCode.EncryptData(plain, out byte[] cipher, PublicKey));
            Assert.True(DataFileKeyCode.DecryptData(cipher, out byte[] back, PrivateKey));
            Assert.Equal(plain, back);

            // A 1024-bit key checks the hybrid path with a smaller modulus and a shorter input.
            RSA shortKeys = RSA.Create(1024);
            Assert.True(DataFileKeyCode.EncryptData(plain[..100], out byte[] shortCipher, shortKeys.ToXmlString(false)));
            Assert.True(DataFileKeyCode.DecryptData(shortCipher, out byte[] shortBack, shortKeys.ToXmlString(true)));
            Assert.Equal(plain[..100], shortBack);
        }

        [Fact]
        public void FileToEncryptedBytes()
        {
            string file = TextFile(3011);
            Assert.True(DataFileKeyCode.EncryptFiletoData(file, out byte[] cipher, PublicKey));
            Assert.True(DataFileKeyCode.DecryptData(cipher, out byte[] back, PrivateKey));
            Assert.Equal(File.ReadAllBytes(file), back);
        }

        [Fact]
        public void HybridFileToFile()
        {
            string file = TextFile(3011), enc = file + ".enc", dec = file + ".dec";
            Assert.True(DataFileKeyCode.EncryptFiletoFile(file, enc, PublicKey));
            Assert.True(DataFileKeyCode.DecryptFiletoFile(enc, dec, PrivateKey));
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(dec));
        }

        [Fact]
        public void BlockRsaBytesOverSeveralBlocks()
        {
            byte[] plain = RandomNumberGenerator.GetBytes(600);
            Assert.True(RSAHelper.EncryptData(plain, out byte[] cipher, PublicKey));
            // A 2048-bit key gives 256-byte RSA blocks, so 600 bytes of plaintext must come out as
            // exactly three of them.
            Assert.Equal(3 * 256, cipher.Length);
            Assert.True(RSAHelper.DecryptData(cipher, out byte[] back, PrivateKey));
            Assert.Equal(plain, back);
        }

        [Fact]
        public void BlockRsaFileToFileOverSeveralBlocks()
        {
            string file = TextFile(600), enc = file + ".enc", dec = file + ".dec";
            Assert.True(RSAHelper.EncryptFile(file, enc, PublicKey));
            Assert.Equal(3 * 256, new FileInfo(enc).Length);
            Assert.True(RSAHelper.DecryptFile(enc, dec, PrivateKey));
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(dec));
        }

        [Fact]
        public void HybridDecryptionFallsBackToBlockRsa()
        {
            byte[] plain = RandomNumberGenerator.GetBytes(600);
            Assert.True(RSAHelper.EncryptData(plain, out byte[] cipher, PublicKey));
            // Hybrid decryption must also accept the output of block RSA encryption.
            Assert.True(DataFileKeyCode.DecryptData(cipher, out byte[] back, PrivateKey));
            Assert.Equal(plain, back);
        }

        [Fact]
        public void NoKeyUsesBuiltInPublicKey()
        {
            // No key argument is passed; the test only requires success and reads the leading four
            // bytes as an Int32, expecting 128.
            Assert.True(DataFileKeyCode.EncryptData(new byte[1000], out byte[] cipher));
            Assert.Equal(128, BitConverter.ToInt32(cipher, 0));
        }

        [Fact]
        public void WrongPrivateKeyGivesFalse()
        {
            string otherKey = RSA.Create(2048).ToXmlString(true);
            byte[] plain = RandomNumberGenerator.GetBytes(1000);
            Assert.True(DataFileKeyCode.EncryptData(plain, out byte[] hybrid, PublicKey));
            // A freshly made key pair must fail both formats by returning false rather than
            // throwing.
            Assert.False(DataFileKeyCode.DecryptData(hybrid, out _, otherKey));
            Assert.True(RSAHelper.EncryptData(plain, out byte[] block, PublicKey));
            Assert.False(RSAHelper.DecryptData(block, out _, otherKey));
        }

        [Fact]
        public void MissingSourceFileGivesFalse()
        {
            string missing = Path.Combine(dir, "missing.txt"), enc = missing + ".enc";
            Assert.False(DataFileKeyCode.EncryptFiletoFile(missing, enc, PublicKey));
            Assert.False(RSAHelper.EncryptFile(missing, enc, PublicKey));
            Assert.False(DataFileKeyCode.EncryptFiletoData(missing, out _, PublicKey));
            // None of the failing calls may leave an output file behind.
            Assert.False(File.Exists(enc));
        }

        [Fact]
        public void SameSourceAndDestinationGivesFalse()
        {
            string file = TextFile(100);
            Assert.False(DataFileKeyCode.EncryptFiletoFile(file, file, PublicKey));
            Assert.False(RSAHelper.EncryptFile(file, file, PublicKey));
            // The source must stay at its 100 bytes, so the rejected calls did not overwrite it.
            Assert.Equal(100, new FileInfo(file).Length);
        }

        [Fact]
        public void ShortHybridCiphertextGivesFalse()
        {
            Assert.True(DataFileKeyCode.EncryptData(new byte[100], out byte[] cipher, PublicKey));
            // Only the first 256 bytes are kept, so decryption must fail and leave the out array
            // null.
            Assert.False(DataFileKeyCode.DecryptData(cipher[..256], out byte[] back, PrivateKey));
            Assert.Null(back);
        }
    }
}
