/*
 * Computes MD5 digests. The string overload hashes the UTF-8 bytes and returns the 16-byte digest
 * as Base64 (24 characters), and the byte overload returns the raw 16 bytes.
 */
using System;
using System.Text;
using System.Security.Cryptography;
namespace dormetro.tds.Security
{
    //MD5 algorithm,encrpte only.
    public class MD5Helper
    {
        public MD5Helper()
        {

        }

        //encrypt the string
        public string Encrypt(string Source)
        {
            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(Source);

            MD5 md5 = new MD5CryptoServiceProvider();

            byte[] encryptBuffer = md5.ComputeHash(buffer);

            return Convert.ToBase64String(encryptBuffer);
        }

        //encrypt the byte[]
        public byte[] Encrypt(byte[] Source)
        {
            MD5 md5 = new MD5CryptoServiceProvider();

            byte[] encryptBuffer = md5.ComputeHash(Source);

            return encryptBuffer;
        }


    }

}
