/*
 * Round-trip checks of the encryption helpers: MD5 digests, QMSecurityHelper's reversible text
 * ciphers, RC2 and RSA over strings, bytes and files, and SecurityHelper's entity copies. Most
 * checks encrypt and then decrypt, often with a fresh helper built from the same key, so nothing
 * left inside one instance can make the round trip pass. Failure checks use
 * Assert.Throws<Exception>, which in xUnit matches only the exact Exception type, so the helpers
 * must raise a plain Exception whose message starts with a Chinese prefix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using dormetro.tds.Security;
using Xunit;

namespace dormetro.tds.Tests
{
    public class SecurityTests
    {
        private static string TempFile(string content)
        {
            // GetTempFileName creates an empty file, which WriteAllText then overwrites as UTF-8
            // without a byte order mark.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void MD5DigestsStringsAsBase64AndBytesRaw()
        {
            MD5Helper md5 = new MD5Helper();
            Assert.Equal("kAFQmDzST7DWlj99KOF/cg==", md5.Encrypt("abc"));
            // The byte overload gives the raw 16-byte digest that the string overload returns as
            // base64.
            Assert.Equal(Convert.FromBase64String("kAFQmDzST7DWlj99KOF/cg=="), md5.Encrypt(Encoding.UTF8.GetBytes("abc")));
        }

        [Fact]
        public void QMSecurityRoundTripsLongTextAndTDSPasswords()
        {
            // 147 characters in all, mixing Chinese with ASCII, to cover input far longer than a
            // short password.
            string text = new string('x', 70) + "密码 longer than one 90 character group" + new string('y', 40);
            string cipher = QMSecurityHelper.Encrypt(text);
            Assert.NotEqual(text, cipher);
            Assert.Equal(text, QMSecurityHelper.Decrypt(cipher));
            // A null input gives an empty string rather than an exception.
            Assert.Equal("", QMSecurityHelper.Encrypt(null));

            string tds = QMSecurityHelper.EncryptTDS("sa@Pass 1");
            Assert.NotEqual("sa@Pass 1", tds);
            Assert.Equal("sa@Pass 1", QMSecurityHelper.DecryptTDS(tds));
        }

        [Fact]
        public void QMSecurityRoundTripsCipherTextsThatEndInASpace()
        {
            // The cipher bytes, read back as text in the system's default encoding, end in a
            // space; the round trip below checks that this trailing space is not trimmed on the
            // way back.
            Assert.EndsWith(" ", Encoding.Default.GetString(Convert.FromBase64String(QMSecurityHelper.Encrypt("Server=.;Pwd=03"))));
            Assert.Equal("Server=.;Pwd=03", QMSecurityHelper.Decrypt(QMSecurityHelper.Encrypt("Server=.;Pwd=03")));
            // The TDS cipher here has the same length as the 8-character input and also ends in a
            // space, which DecryptTDS must keep.
            Assert.Equal("dd%ahkl ", QMSecurityHelper.EncryptTDS("sa@PassC"));
            Assert.Equal("sa@PassC", QMSecurityHelper.DecryptTDS("dd%ahkl "));
        }

        [Fact]
        public void QMSecurityDecryptOfNonBase64Fails()
        {
            Exception ex = Assert.Throws<Exception>(() => QMSecurityHelper.Decrypt("not base64!"));
            Assert.StartsWith("解密失败", ex.Message);
        }

        [Fact]
        public void RC2RoundTripsStringsBytesAndFiles()
        {
            // Decrypting with a new instance built from the same key shows that the result depends
            // only on the key, not on state left in the encrypting instance.
            RC2Helper rc2 = new RC2Helper("key-1");
            string cipher = rc2.Encrypt("明文 text");
            Assert.Equal("明文 text", new RC2Helper("key-1").Decrypt(cipher));

            byte[] data = { 0, 1, 2, 250, 255 };
            Assert.Equal(data, rc2.Decrypt(rc2.Encrypt(data)));

            string plain = TempFile(new string('z', 1000) + "末");
            // The target file starts out far longer than the ciphertext, so any bytes left over
            // from it would corrupt the decrypted copy and fail the comparison.
            string encrypted = TempFile("old content much longer than nothing, truncated by the helper" + new string('o', 2000));
            string decrypted = Path.GetTempFileName();
            rc2.Encrypt(plain, encrypted);
            new RC2Helper("key-1").Decrypt(encrypted, decrypted);
            Assert.Equal(File.ReadAllBytes(plain), File.ReadAllBytes(decrypted));

            RC2Helper chinese = new RC2Helper("密钥", "向量");
            Assert.Equal("明文", chinese.Decrypt(chinese.Encrypt("明文")));
        }

        [Fact]
        public void RC2WithAnotherKeyFailsWithItsMessage()
        {
            string cipher = new RC2Helper("key-1", "iv-1").Encrypt("secret message");
            // A different key with the same IV must raise a plain Exception whose message carries
            // the helper's Chinese prefix.
            Exception ex = Assert.Throws<Exception>(() => new RC2Helper("key-2", "iv-1").Decrypt(cipher));
            Assert.StartsWith("在文件解密的时候出现错误", ex.Message);
        }

        [Fact]
        public void RSARoundTripsBase64StringsBytesAndFiles()
        {
            RSAHelper keys = new RSAHelper();
            string publicKey = keys.GetPublicKey();
            string privateKey = keys.GetPrivateKey();
            // In the RSA XML key format only the private key holds the private exponent element D.
            Assert.DoesNotContain("<D>", publicKey);
            Assert.Contains("<D>", privateKey);

            // Encrypt takes base64 text as its source, and Decrypt must give back that same base64
            // text.
            string source = Convert.ToBase64String(Encoding.UTF8.GetBytes("RSA 文本"));
            string cipher = new RSAHelper().Encrypt(source, publicKey);
            Assert.Equal(source, new RSAHelper().Decrypt(cipher, privateKey));

            byte[] data = { 9, 8, 7 };
            Assert.Equal(data, new RSAHelper().Decrypt(new RSAHelper().Encrypt(data, publicKey), privateKey));

            // longer than one block, so the file is encrypted block by block
            string plain = TempFile(new string('r', 300));
            string encrypted = Path.GetTempFileName();
            // The output file starts with 1000 characters, more than the 300 expected, so it must
            // be replaced rather than written over in place.
            string decrypted = TempFile(new string('o', 1000));
            new RSAHelper().Encrypt(plain, encrypted, publicKey);
            new RSAHelper().Decrypt(encrypted, decrypted, privateKey);
            Assert.Equal(new string('r', 300), File.ReadAllText(decrypted));
        }

        public class Entity
        {
            public string Name { get; set; }
            public int Age { get; set; }
        }

        [Fact]
        public void SecurityHelperCopiesEntitiesAndListsThroughItsHooks()
        {
            Entity entity = new Entity { Name = "张三", Age = 30 };
            Entity encrypted = SecurityHelper.Encrypt(entity);
            Assert.NotSame(entity, encrypted);
            Assert.Equal("张三", encrypted.Name);
            Assert.Equal(30, encrypted.Age);
            Assert.Equal("张三", SecurityHelper.Decrypt(encrypted).Name);

            List<Entity> list = SecurityHelper.Decrypt(SecurityHelper.Encrypt(new List<Entity> { entity, new Entity { Name = "李四" } }));
            Assert.Equal(new[] { "张三", "李四" }, list.ConvertAll(e => e.Name));
            // The casts pick the single-entity overloads; a null entity gives back null.
            Assert.Null(SecurityHelper.Encrypt<Entity>((Entity)null));
            Assert.Null(SecurityHelper.Decrypt<Entity>((Entity)null));
        }
    }
}
