/*
 * Turns a numeric code into display text: both overloads return the code in decimal, so code 12
 * becomes "12".
 */
namespace dormetro.tds.Common
{
    public class CommonControlSource
    {
       


        public static string ReturnInfoByCode(int vCode)
        {
           
                return vCode.ToString();
           
        }

        public static string ReturnInfoByCode(int vCode, params string[] paras)
        {
           
                return vCode.ToString();
           
        }
    }
}
