/*
 * Reversibly scrambles strings by shifting each character's index in _CharTable according to its
 * position. Encrypt turns the input into Base64 through Encoding.Default and splits that text into
 * groups of 90 characters. It shifts each character forward by its position within its group plus
 * one, joins the groups and Base64-encodes the result again; Decrypt undoes these steps in reverse
 * order. EncryptTDS and DecryptTDS apply the shift to the raw text over its whole length, with no
 * Base64 step or grouping.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace dormetro.tds.Security
{

    public class QMSecurityHelper
    {
        /// <summary>
        /// Shared by all four methods. A character is represented by its index in this table, and
        /// shifts wrap at the table's length, so encryption and decryption depend on the same
        /// table.
        /// </summary>
        private static string _CharTable = "`1234567890-=~!@#$%^&*()_+qwertyuiop[]\\QWERTYUIOP{}|asdfghjkl;ASDFGHJKL:zxcvbnm,./ZXCVBNM<>? '\"";

        /// <summary>
        /// 加密字符串
        /// </summary>
        /// <param name="passwordStr"></param>
        /// <returns></returns>
        public static string Encrypt(string passwordStr)
        {
            try
            {
                if (string.IsNullOrEmpty(passwordStr))
                {
                    return "";
                }

                // Base64 output uses only letters, digits, '+', '/' and '=', and all of these
                // appear in the table, so the search below finds every character of the grouped
                // text.
                byte[] b = Encoding.Default.GetBytes(passwordStr);
                passwordStr = Convert.ToBase64String(b); //先经过base64编码

                List<string> strGroupList = new List<string>(); //待加密分割列表
                List<string> strResultList = new List<string>();//加密结果列表

                int i, j, k, l, m;
                // The shift restarts at each group, so Decrypt must cut at the same 90-character
                // boundaries. The shifted text keeps the Base64 text's length, so the boundaries
                // line up. For example, 200 characters give n1 = 2 full groups and a final group
                // of n2 = 20.
                int n1 = passwordStr.Length / 90;

                int n2 = passwordStr.Length % 90;

                for (i = 0; i < n1; i++)
                {
                    strGroupList.Add(passwordStr.Substring(90 * i, 90));
                }

                if (n2 != 0)
                {
                    strGroupList.Add(passwordStr.Substring(90 * n1, n2));
                }

                foreach (string resultStr in strGroupList)
                {
                    m = _CharTable.Length;
                    string[] s = new string[m];
                    string resultStr1 = "";
                    j = resultStr.Trim().Length;
                    string[] s1 = new string[j];

                    for (i = 0; i <= _CharTable.Length - 1; i++)
                    {
                        s[i] = _CharTable.Substring(i, 1);
                    }

                    for (i = 0; i <= j - 1; i++)
                    {
                        s1[i] = resultStr.Substring(i, 1);

                        for (k = 0; k < m; k++)
                        {
                            if (s1[i] == s[k])
                            {
                                break;
                            }
                        }

                        // Position i within the group adds i + 1 to the table index, wrapping once
                        // past the end. With m entries, index m - 1 at position 0 becomes m, which
                        // wraps to 0.
                        l = k + i + 1;

                        if (l > m - 1) l = l - m;

                        s1[i] = s[l];

                        resultStr1 = resultStr1 + s1[i];
                    }
                    strResultList.Add(resultStr1);
                }

                string resultStr2 = "";
                foreach (string resultStr1 in strResultList)
                {
                    resultStr2 += resultStr1;
                }

                // The shifted text is Base64-encoded once more, so the returned string holds only
                // Base64 characters.
                b = Encoding.Default.GetBytes(resultStr2);
                resultStr2 = Convert.ToBase64String(b); //base64编码
                return resultStr2;
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception that carries the original message
                // text but not the original exception object.
                throw new Exception("加密失败！" + ex.Message);
            }
            finally
            {
                
            }
        }

        /// <summary>
        /// Reverses Encrypt: it undoes the outer Base64, splits the text into the same 90-character
        /// groups, shifts each character back, and decodes the inner Base64. A character at table
        /// index k in position 2 was stored at k + 3, and k + 3 - 2 - 1 gives k back.
        /// </summary>
        public static string Decrypt(string passwordStr)
        {
            try
            {
                

                if (string.IsNullOrEmpty(passwordStr))
                {
                    return "";
                }

                byte[] tmpbyte=Convert.FromBase64String(passwordStr);
                passwordStr=Encoding.Default.GetString(tmpbyte);

                List<string> strGroupList = new List<string>();
                List<string> strResultList = new List<string>();

                int i, k, l;

                int j;

                int n1 = passwordStr.Length / 90;

                int n2 = passwordStr.Length % 90;

                for (i = 0; i < n1; i++)
                {
                    strGroupList.Add(passwordStr.Substring(90 * i, 90));
                }

                if (n2 != 0)
                {
                    strGroupList.Add(passwordStr.Substring(90 * n1, n2));
                }

                foreach (string resultStr in strGroupList)
                {
                    string[] s = new string[_CharTable.Length];
                    string resultStr1 = "";
                    j = resultStr.Length;
                    string[] s1 = new string[j];

                    for (i = 0; i <= _CharTable.Length - 1; i++)
                    {
                        s[i] = _CharTable.Substring(i, 1);
                    }

                    for (i = 0; i <= j - 1; i++)
                    {
                        s1[i] = resultStr.Substring(i, 1);

                        for (k = 0; k <= _CharTable.Length - 1; k++)
                        {
                            if (s1[i] == s[k])
                            {
                                break;
                            }
                        }

                        // Subtracting i + 1 undoes the forward shift, and adding the table length
                        // once brings a negative index back into range.
                        l = k - i - 1;

                        if (l < 0) l = l + _CharTable.Length;

                        s1[i] = s[l];

                        resultStr1 += s1[i];
                    }
                    strResultList.Add(resultStr1);
                }

                string resultStr2 = "";
                foreach (string resultStr1 in strResultList)
                {
                    resultStr2 += resultStr1;
                }

                // A round trip needs the same Encoding.Default here as during Encrypt, because
                // both steps go through it.
                tmpbyte = Convert.FromBase64String(resultStr2);
                resultStr2 = Encoding.Default.GetString(tmpbyte);

                return resultStr2;
            }
            catch
            {
                // Any failure, such as input that is not valid Base64, is replaced by one fixed
                // message, and the original exception is dropped.
                throw new Exception("解密失败，请确认待解密字符串是否正确！");
            }
        }


        /// <summary>
        /// Shifts the raw text over its whole length with no Base64 step and no grouping, so
        /// position i adds i + 1 to the table index.
        /// </summary>
        public static string EncryptTDS(string password)
        {
            try
            {
                if (string.IsNullOrEmpty(password))
                {
                    return "";
                }

                int j, k, l;
                string[] s = new string[_CharTable.Length];
                string password1 = "";
                j = password.Length;
                string[] s1 = new string[j];

                for (int i = 0; i <= _CharTable.Length - 1; i++)
                {
                    s[i] = _CharTable.Substring(i, 1);
                }

                for (int i = 0; i <= j - 1; i++)
                {
                    s1[i] = password.Substring(i, 1);

                    for (k = 0; k <= _CharTable.Length - 1; k++)
                    {
                        if (s1[i] == s[k])
                        {
                            break;
                        }
                    }

                    // The loop below subtracts the table length as often as needed, so positions
                    // in long inputs that exceed the table size still land on a valid index.
                    l = k + i + 1;

                    while (l > _CharTable.Length - 1) l = l - _CharTable.Length;

                    s1[i] = s[l];

                    password1 += s1[i];
                }
                return password1;
            }
            catch
            {
                // Any failure becomes an Exception with a fixed short message, and the cause is
                // dropped.
                throw new Exception("Encrypt");
            }
            finally
            {
            }
        }
        public static string DecryptTDS(string password)
        {
            try
            {
                if (string.IsNullOrEmpty(password))
                {
                    return "";
                }

                int j, k, l;
                string[] s = new string[_CharTable.Length];
                string password1 = "";
                j = password.Length;
                string[] s1 = new string[j];


                for (int i = 0; i <= _CharTable.Length - 1; i++)
                {
                    s[i] = _CharTable.Substring(i, 1);
                }



                for (int i = 0; i <= j - 1; i++)
                {
                    s1[i] = password.Substring(i, 1);


                    for (k = 0; k <= _CharTable.Length - 1; k++)
                    {
                        if (s1[i] == s[k])
                        {
                            break;
                        }
                    }
                    // Subtracting i + 1 undoes EncryptTDS. The loop below adds the table length
                    // until the index is non-negative, mirroring the repeated wrap on the encrypt
                    // side.
                    l = k - i - 1;
                    while (l < 0) l = l + _CharTable.Length;
                    s1[i] = s[l];
                    password1 += s1[i];
                }


                return password1;
            }
            catch
            {
                throw new Exception("Decrypt");
            }

        }
    }
}
