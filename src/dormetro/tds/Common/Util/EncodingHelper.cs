/*
 * Maps charset names and HTTP content-type values to Encoding objects, and HTML-encodes or decodes
 * text through HttpUtility.
 */
using System;
using System.Text;
using System.Web;

namespace dormetro.tds.Common.Util
{
    /// <summary>
    /// 编码辅助类
    /// </summary>
    public sealed  class EncodingHelper
    {
        #region 属性
        /// <summary>
        /// System当前缺省编码
        /// </summary>
        public static Encoding Default
        {
            get { return Encoding.Default; }
        }

        public static Encoding UTF8
        {
            get { return Encoding.UTF8; }
        }
        #endregion

        #region 静态方法
        public static Encoding GetEncodingFromContentType(string vContentType)
        {
            // Null or empty input falls back to Encoding.Default rather than failing.
            if (string.IsNullOrEmpty(vContentType))
            {
                return Encoding.Default;
            }
            // Uppercasing makes the search case-insensitive. For example, from text/html;
            // Charset="utf-8"; x=1 the code takes the rest after the label, cuts it at the first
            // ';', trims it and strips the quotes, leaving utf-8.
            int vIdx = vContentType.ToUpper().IndexOf("CHARSET=");
            if (vIdx > -1)
            {
                string vCharset = vContentType.Substring(vIdx + "CHARSET=".Length).Split(';')[0].Trim();
                // GetEncoding throws ArgumentException for a name it does not know, so a malformed
                // charset reaches the caller as that exception.
                return Encoding.GetEncoding(vCharset.Trim('"'));
            }
            else
            {
                return Encoding.Default;
            }

        }

        public static Encoding GetEncodingByStr(string charsetStr)
        {
            return Encoding.GetEncoding(charsetStr);
        }
        #endregion

        /// <summary>
        /// 转换为HTMl字符串
        /// </summary>
        /// <param name="inStr">转换前的字符串</param>
        /// <returns></returns>
        public static string ConvertToHtmlStr(string inStr)
        {
            return HttpUtility.HtmlEncode(inStr);

        }

        /// <summary>
        /// 从HTML字符串
        /// </summary>
        /// <param name="inStr"></param>
        /// <returns></returns>
        public static string ConvertTFromHtmlStr(string inStr)
        {
            return HttpUtility.HtmlDecode(inStr);
        }

    }
}
