/*
 * Reads and writes INI-style configuration values through the Windows profile API, and adds two
 * separate helpers: a per-type zero value and a decimal rounding rule. GetString/SetString build
 * the path from the current working directory plus a bare name and the .ini suffix, while
 * GetStringFromini/SetStringToini take the path as given. The setters create a missing file
 * holding only a section header before writing the key. The getters report absence with sentinel
 * strings instead of throwing.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;

namespace dormetro.tds.Common
{
    public sealed class GlobalClass:IDisposable
    {

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// 读配置文件
        /// </summary>
        /// <param name="strSection">节点名</param>
        /// <param name="strKey">键名</param>
        /// <returns>键值</returns>
        public static string GetString(string configFileName, string strSection, string strKey)
        {
            // The buffer holds 255 characters, so longer stored values come back cut short.
            StringBuilder strTemp = new StringBuilder(255);
            // The path rests on the current working directory, so a name of "app" resolves to
            // app.ini in whatever directory the process is in at the time of the call.
            string sFileName = Directory.GetCurrentDirectory() + "\\" + configFileName + ".ini";
            if (!File.Exists(sFileName))
            {
                // A missing file and a missing key both yield the text "null", so callers cannot
                // tell them apart by the result.
                return "null";
            }

            GetPrivateProfileString(strSection, strKey, "null", strTemp, strTemp.Capacity, sFileName);
            return strTemp.ToString();

        }
        public static void SetString(string configFileName, string strSection, string strKey, string strValue)
        {
            string sFileName = Directory.GetCurrentDirectory() + "\\" + configFileName + ".ini";

            //// 如果配置文件不存在,以默认文件名建立
            if (!File.Exists(sFileName))
            {
                // The seed file holds just the section header line, and WritePrivateProfileString
                // then adds the key under it.
                Stream ostream = new FileStream(sFileName, FileMode.CreateNew, FileAccess.Write);
                StreamWriter swriter = new StreamWriter(ostream);
                swriter.WriteLine("[" + strSection + "]");
                swriter.Close();
                ostream.Close();
            }

            WritePrivateProfileString(strSection, strKey, strValue, sFileName);
        }

        /// <summary>
        /// 读配置文件
        /// </summary>
        /// <param name="strSection">节点名</param>
        /// <param name="strKey">键名</param>
        /// <returns>键值</returns>
        public static string GetStringFromini(string configFileName, string strSection, string strKey)
        {
            StringBuilder strTemp = new StringBuilder(255);
            if (!File.Exists(configFileName))
            {
                // Unlike GetString, a missing file yields an empty string here, while a missing
                // key still yields "null".
                return "";
            }
            GetPrivateProfileString(strSection, strKey, "null", strTemp, strTemp.Capacity, configFileName);
            return strTemp.ToString();

        }
        public static void SetStringToini(string configFileName, string strSection, string strKey, string strValue)
        {
            //// 如果配置文件不存在,以默认文件名建立
            if (!File.Exists(configFileName))
            {
                Stream ostream = new FileStream(configFileName, FileMode.CreateNew, FileAccess.Write);
                StreamWriter swriter = new StreamWriter(ostream);
                swriter.WriteLine("[" + strSection + "]");
                swriter.Close();
                ostream.Close();
            }

            WritePrivateProfileString(strSection, strKey, strValue, configFileName);
        }

        /// <summary>
        /// 获取字段类型类型值
        /// </summary>
        /// <param name="propertyType">字段类型</param>
        /// <returns>示例值对象</returns>
        public static object GetDefaultValue(Type propertyType)
        {
            object value = null;
            // Matching is on the short type name only, so Nullable types (named "Nullable`1") and
            // any type not listed, such as Double, return null.
            switch (propertyType.Name)
            {
                case "String":
                    value = string.Empty;
                    break;
                case "Int16":
                    value = (Int16)0;
                    break;
                case "Int32":
                    value = 0;
                    break;
                case "Int64":
                    value = (Int64)0;
                    break;
                case "Decimal":
                    value = (Decimal)0;
                    break;
                case "DateTime":
                    value = new DateTime();
                    break;
                case "Boolean":
                    value = false;
                    break;
            }
            return value;
        }


        public static decimal Round(decimal d, int decimals)
        {
            // Negative values are shifted by half a unit and floored, so their midpoints move
            // toward positive infinity. Non-negative values round midpoints away from zero, e.g.
            // Round(2.345m, 2) gives 2.35.
            if (d < 0)
            {
                //负数按最小单位加0.5后向下取整：-1.26→-1.3，-2.345→-2.34
                decimal unit = Convert.ToDecimal(Math.Pow(10, -decimals));
                // Math.Pow works in double, so unit is converted back to decimal; for decimals 2
                // it is 0.01.
                return Math.Floor(d / unit + 0.5m) * unit;
            }
            else
            {
                return Math.Round(d, decimals, MidpointRounding.AwayFromZero);
            }
        }

        /// <summary>
        /// Releases nothing; the class holds no instance state.
        /// </summary>
        public void Dispose()
        {
            
        }
    }
}
