/*
 * Encrypts and decrypts strings, byte arrays and files with RC2, deriving the key and IV bytes
 * from the public Key and IV strings. Every operation first runs GetLegalKey and GetLegalIV, which
 * size those strings to the provider's key and IV lengths, and assigns the results to the shared
 * provider before creating a transform. Changing Key or IV between calls therefore takes effect on
 * the next call. Decryption only succeeds with the same Key and IV strings used to encrypt. String
 * results are Base64, and failures are rethrown as a plain Exception whose message carries the
 * inner message only.
 */
using System;
using System.Text;
using System.Security.Cryptography;

using System.IO;

/********************************************
* Class Name: RC2Helper
*
* Function  : RC2 Helper class, encrypt/decrypt  the string,byte[],file
**********************************************/
namespace dormetro.tds.Security
{
    /// <summary>
    /// Encapsulates RC2 encrption /decrption algorithm.
    /// </summary>
    public class RC2Helper
    {
        //encapsulates encrption /decrption.
        private RC2 rc;

        //encrption/decrption key
        public string Key;

        //IV,mainly to encrption/decrption key.
        public string IV;


        //constructor,with encrption/decrption key,IV is inited to default value.
        public RC2Helper(string key)
        {
            rc = new RC2CryptoServiceProvider();
            Key = key;
            // The one-argument constructor uses this fixed IV text, so any two helpers built with
            // the same key share IV bytes and produce the same output for the same input.
            IV = "#$^%&&*Yisifhsfjsljfslhgosdshf26382837sdfjskhf97(*&(*";
        }

        //Constructor,with encrption/decrption key and IV specified.
        public RC2Helper(string key, string iv)
        {
            rc = new RC2CryptoServiceProvider();
            Key = key;
            IV = iv;
        }

        //get key legal size to meet rc2 algorithm.
        private byte[] GetLegalKey()
        {
            // GenerateKey is called only to learn the provider's key length (16 bytes for the
            // default 128-bit RC2 key); the caller overwrites the random key it creates.
            string sTemp = Key;

            //generate key
            rc.GenerateKey();

            //key array
            byte[] bytTemp = rc.Key;

            int KeyLength = bytTemp.Length;

            //长度按UTF8字节计算，中文等多字节字符也得到合法长度
            byte[] bytLegal = System.Text.Encoding.UTF8.GetBytes(sTemp);
            if (bytLegal.Length > KeyLength)
            {
                // Longer keys keep only their first KeyLength bytes, which may split a multi-byte
                // UTF-8 character; the bytes are used as they are.
                Array.Resize(ref bytLegal, KeyLength);
            }
            else if (bytLegal.Length < KeyLength)
            {
                // Each added space is one UTF-8 byte, so padding by the byte shortfall gives
                // exactly KeyLength bytes: "abc" (3 bytes) gets 13 spaces, and a two-character
                // Chinese key (6 bytes) gets 10.
                bytLegal = System.Text.Encoding.UTF8.GetBytes(sTemp.PadRight(sTemp.Length + KeyLength - bytLegal.Length, ' '));
            }
            return bytLegal;
        }


        //get IV legal size to meet rc2 algorithm.
        private byte[] GetLegalIV()
        {
            string sTemp = IV;

            // Same sizing as GetLegalKey, using the IV length, which is the 8-byte RC2 block size
            // by default.
            rc.GenerateIV();

            byte[] bytTemp = rc.IV;

            int IVLength = bytTemp.Length;

            //长度按UTF8字节计算，中文等多字节字符也得到合法长度
            byte[] bytLegal = System.Text.Encoding.UTF8.GetBytes(sTemp);
            if (bytLegal.Length > IVLength)
            {
                Array.Resize(ref bytLegal, IVLength);
            }
            else if (bytLegal.Length < IVLength)
            {
                bytLegal = System.Text.Encoding.UTF8.GetBytes(sTemp.PadRight(sTemp.Length + IVLength - bytLegal.Length, ' '));
            }
            return bytLegal;
        }


        //Encrypt string
        public string Encrypt(string Source)
        {
            try
            {
                byte[] bytIn = System.Text.Encoding.UTF8.GetBytes(Source);
                MemoryStream ms = new MemoryStream();

                // Key and IV are rebuilt and reassigned on every call, so the shared provider
                // always reflects the current Key and IV strings.
                rc.Key = GetLegalKey();
                rc.IV = GetLegalIV();

                //rc2 transformer
                ICryptoTransform encrypto = rc.CreateEncryptor();

                //cryto stream
                CryptoStream cs = new CryptoStream(ms, encrypto, CryptoStreamMode.Write);
                cs.Write(bytIn, 0, bytIn.Length);
                // FlushFinalBlock writes the last padded block; without it the output would lack
                // the final bytes.
                cs.FlushFinalBlock();
                // ToArray still works on a closed MemoryStream, so closing first does not lose the
                // data.
                ms.Close();

                //encrypted string
                byte[] bytOut = ms.ToArray();

                return Convert.ToBase64String(bytOut);

            }
            catch (System.Exception error)
            {
                throw new System.Exception("在文件加密的时候出现错误！错误提示： \n" + error.Message);
            }
        }


        //Decrypt String
        public string Decrypt(string Source)
        {
            try
            {
                // Input must be the Base64 text produced by the string Encrypt. Bad Base64, or a
                // padding mismatch caused by a different Key/IV, surfaces as the wrapped
                // exception.
                byte[] bytIn = Convert.FromBase64String(Source);
                System.IO.MemoryStream ms = new System.IO.MemoryStream(bytIn, 0, bytIn.Length);
                rc.Key = GetLegalKey();
                rc.IV = GetLegalIV();
                ICryptoTransform decrypto = rc.CreateDecryptor();
                CryptoStream cs = new CryptoStream(ms, decrypto, CryptoStreamMode.Read);
                // StreamReader defaults to UTF-8, matching the encoding used by the string
                // Encrypt.
                StreamReader sr = new StreamReader(cs);
                return sr.ReadToEnd();
            }
            catch (System.Exception error)
            {
                throw new System.Exception("在文件解密的时候出现错误！错误提示： \n" + error.Message);
            }

        }


        //Encrpt byte[]
        public byte[] Encrypt(byte[] Source)
        {
            try
            {
                // Same flow as the string overload, without the UTF-8 and Base64 steps.
                byte[] bytIn = Source;
                MemoryStream ms = new MemoryStream();

                rc.Key = GetLegalKey();
                rc.IV = GetLegalIV();

                //rc2 transform
                ICryptoTransform encrypto = rc.CreateEncryptor();

                //cryto stream
                CryptoStream cs = new CryptoStream(ms, encrypto, CryptoStreamMode.Write);

                cs.Write(bytIn, 0, bytIn.Length);

                cs.FlushFinalBlock();

                ms.Close();

                //encrypted bytes
                byte[] bytOut = ms.ToArray();

                return bytOut;

            }
            catch (System.Exception error)
            {
                throw new System.Exception("在文件加密的时候出现错误！错误提示： \n" + error.Message);
            }
        }



        //Decrypt byte[]
        public byte[] Decrypt(byte[] Source)
        {
            try
            {
                byte[] bytIn = Source;

                System.IO.MemoryStream ms = new System.IO.MemoryStream(bytIn, 0, bytIn.Length);

                rc.Key = GetLegalKey();

                rc.IV = GetLegalIV();

                ICryptoTransform decrypto = rc.CreateDecryptor();

                CryptoStream cs = new CryptoStream(ms, decrypto, CryptoStreamMode.Read);

                MemoryStream msOut = new MemoryStream();
                // The decrypted data is read in 100-byte chunks until Read returns 0, which
                // happens after the final block is unpadded.
                byte[] bin = new byte[100];
                int len;
                while ((len = cs.Read(bin, 0, bin.Length)) > 0)
                {
                    msOut.Write(bin, 0, len);
                }

                return msOut.ToArray();
            }
            catch (System.Exception error)
            {
                throw new System.Exception("在文件解密的时候出现错误！错误提示： \n" + error.Message);
            }

        }



        //加密文件
        public void Encrypt(string inFileName, string outFileName)
        {
            System.IO.FileStream fin = null;
            System.IO.FileStream fout = null;
            try
            {
                //输入流
                fin = new System.IO.FileStream(inFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);

                //输出流
                fout = new System.IO.FileStream(outFileName, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write);

                // OpenOrCreate keeps an existing file's bytes, so truncating to zero stops
                // leftover data from a longer earlier file trailing the new output.
                fout.SetLength(0);

                rc.Key = GetLegalKey();
                rc.IV = GetLegalIV();



                byte[] bin = new byte[100];

                long rdlen = 0;

                long totlen = fin.Length;

                int len;
                ICryptoTransform encrypto = rc.CreateEncryptor();

                CryptoStream cs = new CryptoStream(fout, encrypto, CryptoStreamMode.Write);


                //读取加密
                while (rdlen < totlen)
                {
                    // The loop runs on the byte count from fin.Length; each Read returns up to 100
                    // bytes, the last one fewer.
                    len = fin.Read(bin, 0, bin.Length);
                    cs.Write(bin, 0, len);
                    rdlen = rdlen + len;

                }
                // Closing the CryptoStream flushes the final padded block and closes fout; an
                // empty input file still yields one block of padding.
                cs.Close();//close


                //关闭fout流
                fout.Close();
                //关闭fin流
                fin.Close();


            }
            catch (System.Exception ret)
            {
                throw new System.Exception("在文件加密的时候出现错误！错误提示： \n" + ret.Message);
            }
            finally
            {
                // Streams already closed in the try block are closed again here; a second Close on
                // a FileStream does nothing.
                if (fout != null) fout.Close();
                if (fin != null) fin.Close();
            }

        }



        //Decrypt File
        public void Decrypt(string inFileName, string outFileName)
        {
            System.IO.FileStream fin = null;
            System.IO.FileStream fout = null;
            try
            {
                //input stream
                fin = new System.IO.FileStream(inFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);

                //output stream
                fout = new System.IO.FileStream(outFileName, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write);

                fout.SetLength(0);

                //temp buffer
                byte[] bin = new byte[100];

                long rdlen = 0;

                long totlen = fin.Length;

                rc.Key = GetLegalKey();
                rc.IV = GetLegalIV();

                int len;

                ICryptoTransform decrypto = rc.CreateDecryptor();

                // Decryption writes through the CryptoStream in Write mode, so plaintext lands in
                // fout as each block is decrypted, and the padding is stripped when the stream
                // closes.
                CryptoStream cs = new CryptoStream(fout, decrypto, CryptoStreamMode.Write);

                //read & write
                while (rdlen < totlen)
                {
                    len = fin.Read(bin, 0, bin.Length);

                    cs.Write(bin, 0, len);

                    rdlen = rdlen + len;

                }
                cs.Close();

                //close fout stream
                fout.Close();

                //close fin stream
                fin.Close();


            }
            catch (System.Exception ret)
            {
                throw new System.Exception("在文件解密的时候出现错误！错误提示： \n" + ret.Message);
            }
            finally
            {
                if (fout != null) fout.Close();
                if (fin != null) fin.Close();
            }


        }

    }

}
