/*
 * Does RSA encryption with PKCS#1 v1.5 padding over Base64 strings, byte arrays and whole files,
 * using one RSACryptoServiceProvider held by the instance. The constructor creates a new key pair,
 * whose XML forms come from GetPublicKey and GetPrivateKey. Each Encrypt or Decrypt call loads the
 * key XML passed in, which replaces that pair for this instance until the next load. Data
 * encrypted with a public key is decrypted with the matching private-key XML.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace dormetro.tds.Security
{
    /// <summary>
    ///用于加密解密的类    非对称密钥算法(公钥算法)
    /// </summary>
    public class RSAHelper
    {
        /// <summary>
        /// Key state is shared by all methods, so GetPublicKey after an Encrypt call returns the
        /// public key that call loaded.
        /// </summary>
        RSACryptoServiceProvider rsa;

        public RSAHelper()
        {
            rsa = new RSACryptoServiceProvider();
        }

        // 加密和解密用的是两个不同的密钥，一个用于加密数据（公钥），一个用于解密数据（私钥），一般来说客户端只有公钥只能进行加密，私钥由服务器保管。

        /// <summary>
        /// 获取公钥
        /// </summary>
        /// <returns></returns>
        public string GetPublicKey()
        {
            return rsa.ToXmlString(false);
        }

        /// <summary>
        /// 获取私钥
        /// </summary>
        /// <returns></returns>
        public string GetPrivateKey()
        {
            return rsa.ToXmlString(true);
        }


        /// <summary>
        ///加密方法
        /// </summary>
        /// <param name="Source">原始数据</param>
        /// <param name="PublicKey">公钥</param>
        /// <returns>密文</returns>
        public string Encrypt(string Source,string PublicKey)
        {
            // Source is read as Base64 and the ciphertext is returned as Base64, so the caller
            // must encode text to Base64 first.
            rsa.FromXmlString(PublicKey);//加载公钥
            byte[] cipherbytes = rsa.Encrypt(Convert.FromBase64String(Source), false);
            return Convert.ToBase64String(cipherbytes);
        }
 

        /// <summary>
        ///加密
        /// </summary>
        /// <param name="Source">明文字节数组</param>
        /// <param name="PublicKey">公钥</param>
        /// <returns>密文字节数组</returns>
        public byte[] Encrypt(byte[] Source, string PublicKey)
        {
            rsa.FromXmlString(PublicKey);//加载公钥
            // The input must fit one block, at most KeySize/8 - 11 bytes, which is 117 bytes for a
            // 1024-bit key.
            return rsa.Encrypt(Source, false); 
        }

        /// <summary>
        /// 文件加密
        /// </summary>
        /// <param name="inFileName">明文文件</param>
        /// <param name="outFileName">加密后的密文文件</param>
        public void Encrypt(string inFileName, string outFileName, string PublicKey)
        {
            rsa.FromXmlString(PublicKey);
            FileStream infs = null;
            FileStream outfs = null;
            try
            {
                infs = new FileStream(inFileName, FileMode.Open, FileAccess.Read);
                outfs = new FileStream(outFileName, FileMode.OpenOrCreate, FileAccess.Write);
                // OpenOrCreate keeps an existing file, so its length is cut to zero before
                // writing.
                outfs.SetLength(0);
                // PKCS#1 v1.5 padding takes 11 bytes, so a 1024-bit key encrypts 117 plain bytes
                // per block, and each block becomes 128 cipher bytes. A 300-byte file is read as
                // 117, 117 and 66 bytes and written as 384 bytes.
                int blockSize = rsa.KeySize / 8 - 11;
                byte[] buffer = new byte[blockSize];
                long all = 0;
                long bytesLen = infs.Length;
                while (all < bytesLen)
                {
                    // Read may return fewer bytes than asked, so only the m bytes read are copied
                    // into a chunk of exactly that size.
                    int m = infs.Read(buffer, 0, blockSize);
                    byte[] chunk = new byte[m];
                    Array.Copy(buffer, chunk, m);
                    byte[] b = rsa.Encrypt(chunk, false);
                    outfs.Write(b, 0, b.Length);
                    all += m;
                }
                outfs.Close();
                infs.Close();
            }
            finally
            {
                if (outfs != null) outfs.Close();
                if (infs != null) infs.Close();
            }
        }

        /// <summary>
        ///解密方法
        /// </summary>
        /// <param name="Source">密文</param>
        /// <param name="PrivateKey">私钥</param>
        /// <returns>明文</returns>
        public string Decrypt(string Source, string PrivateKey)
        { 
            rsa.FromXmlString(PrivateKey);
            byte[] plainbytes = rsa.Decrypt(Convert.FromBase64String(Source), false);
            // Returns the decrypted bytes as Base64, matching the Base64 input Encrypt(string,
            // string) expects, so the pair round-trips the same Base64 string.
            return Convert.ToBase64String(plainbytes);
        }

        /// <summary>
        ///解密
        /// </summary>
        /// <param name="Source">密文字节数组</param>
        /// <param name="PrivateKey">私钥</param>
        /// <returns>明文字节数组</returns>
        public byte[] Decrypt(byte[] Source, string PrivateKey)
        {
            rsa.FromXmlString(PrivateKey);
            return rsa.Decrypt(Source, false);
        }

        /// <summary>
        /// 文件解密
        /// </summary>
        /// <param name="inFileName">密文文件</param>
        /// <param name="outFileName">解密后的明文文件</param>
        public void Decrypt(string inFileName, string outFileName, string PrivateKey)
        {
            rsa.FromXmlString(PrivateKey);           
            FileStream infs = null;
            FileStream outfs = null;
            try
            {
                infs = new FileStream(inFileName, FileMode.Open, FileAccess.Read);
                outfs = new FileStream(outFileName, FileMode.OpenOrCreate, FileAccess.Write);
                outfs.SetLength(0);
                // Each cipher block is exactly KeySize/8 bytes (128 for a 1024-bit key), so
                // reading that size lines the blocks up with what the file Encrypt wrote under the
                // same key size.
                int blockSize = rsa.KeySize / 8;
                byte[] buffer = new byte[blockSize];
                long all = 0;
                long bytesLen = infs.Length;
                while (all < bytesLen)
                {
                    int m = infs.Read(buffer, 0, blockSize);
                    byte[] chunk = new byte[m];
                    Array.Copy(buffer, chunk, m);
                    byte[] b = rsa.Decrypt(chunk, false);
                    outfs.Write(b, 0, b.Length);
                    all += m;
                }
                outfs.Close();
                infs.Close();
            }
            finally
            {
                if (outfs != null) outfs.Close();
                if (infs != null) infs.Close();
            }
        }
    }
}
