/*
 * Shows modal Windows Forms dialogs that all share one caption, choosing buttons, icon and default
 * button by kind: information, error, warning, yes/no or yes/no/cancel. Overloads that take an int
 * code get their text from CommonControlSource.ReturnInfoByCode. Those that also take an exception
 * put ex.Message on the line above that text. The yes/no kinds return the DialogResult so callers
 * can branch on the user's choice; the other kinds return nothing.
 */
using System;
using System.Windows.Forms;


namespace dormetro.tds.Common
{
    /// <summary>
    /// 提示框辅助类
    /// </summary>
    public sealed class MessageBoxHelper
    {
        /// <summary>
        /// This field is public, static and not readonly, so assigning it changes the caption of
        /// every dialog that any method here shows afterwards.
        /// </summary>
        public static string MESSAGEBOXCAPTION = "WJQ经验集";
        #region 构造函数
        public MessageBoxHelper()
        { }
        #endregion

        #region 静态方法

        /// <summary>
        /// 显示提示信息（带OK按钮）
        /// </summary>
        /// <param name="text"></param>
        public static void MessageBoxOK(string text)
        {
            // Shows a single OK button, so the user can only dismiss the dialog and there is no
            // result to report.
            MessageBox.Show(text, MESSAGEBOXCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// 显示错误信息（带OK按钮）
        /// </summary>
        /// <param name="text"></param>
        public static void MessageBoxError(string text)
        {
            // MessageBoxIcon.Hand is the same enum value as MessageBoxIcon.Error, so this shows
            // the standard error icon.
            MessageBox.Show(text, MESSAGEBOXCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// 显示警告信息（带YesNo按钮）
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static DialogResult MessageBoxYesNo(string text)
        {
            // Button2 makes No the default, so pressing Enter answers No and the caller receives
            // DialogResult.No.
            return MessageBox.Show(text
                , MESSAGEBOXCAPTION
                , MessageBoxButtons.YesNo
                , MessageBoxIcon.Question
                , MessageBoxDefaultButton.Button2);
        }

        /// <summary>
        /// 显示警告信息（带YesNoCancel按钮）
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static DialogResult MessageBoxYesNoCancel(string text)
        {
            // Unlike the yes/no dialogs, the default here is Button1, so Enter answers Yes.
            // Choosing Cancel or closing the dialog returns DialogResult.Cancel.
            return MessageBox.Show(text
                , MESSAGEBOXCAPTION
                , MessageBoxButtons.YesNoCancel
                , MessageBoxIcon.Question
                , MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// The text comes only from the code. With ReturnInfoByCode as shown, code 12 displays
        /// "12".
        /// </summary>
        public static void MessageBoxOK(int code)
        {
            string vstr = "";
            vstr = CommonControlSource.ReturnInfoByCode(code);
            MessageBox.Show(vstr, MESSAGEBOXCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        /// <summary>
        /// A call with only an int binds to the single-argument overload above; this one is chosen
        /// when strings follow the code.
        /// </summary>
        public static void MessageBoxOK(int code, params string[] para)
        {
            string vstr = "";
            vstr = CommonControlSource.ReturnInfoByCode(code, para);
            MessageBox.Show(vstr, MESSAGEBOXCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }



        public static void MessageBoxError(int code)
        {
            string vstr = "";
            vstr = CommonControlSource.ReturnInfoByCode(code);
            MessageBox.Show(vstr, MESSAGEBOXCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Follows the same flow as the code-based error overload, but with the warning icon and a
        /// single OK button.
        /// </summary>
        public static void MessageBoxWarning(int code)
        {
            string vstr = "";
            vstr = CommonControlSource.ReturnInfoByCode(code);
            MessageBox.Show(vstr, MESSAGEBOXCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static void MessageBoxWarning(int code, params string[] para)
        {
            string vstr = "";
            vstr = CommonControlSource.ReturnInfoByCode(code, para);
            MessageBox.Show(vstr, MESSAGEBOXCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Shows the caller's text as given, with the warning icon and an OK button.
        /// </summary>
        public static void MessageBoxWarning(string text)
        {
            MessageBox.Show(text, MESSAGEBOXCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static void MessageBoxError(int code, params string[] para)
        {
            string vstr = "";
            vstr = CommonControlSource.ReturnInfoByCode(code, para);
            MessageBox.Show(vstr, MESSAGEBOXCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Returns the button the user picked. Because No is the default, an accidental Enter press
        /// does not confirm.
        /// </summary>
        public static DialogResult MessageBoxYesNo(int code)
        {
            string vstr = "";
            vstr = CommonControlSource.ReturnInfoByCode(code);
            return MessageBox.Show(vstr
                                  , MESSAGEBOXCAPTION
                                  , MessageBoxButtons.YesNo
                                  , MessageBoxIcon.Question
                                  , MessageBoxDefaultButton.Button2);
        }

        public static DialogResult MessageBoxYesNo(int code, params string[] para)
        {
            string vstr = "";
            vstr = CommonControlSource.ReturnInfoByCode(code, para);
            return MessageBox.Show(vstr
                                  , MESSAGEBOXCAPTION
                                  , MessageBoxButtons.YesNo
                                  , MessageBoxIcon.Question
                                  , MessageBoxDefaultButton.Button2);
        }

        /// <summary>
        /// Shows the code text with Yes as the default button, so Enter returns DialogResult.Yes.
        /// </summary>
        public static DialogResult MessageBoxYesNoCancel(int code)
        {
            string vstr = "";
            vstr = CommonControlSource.ReturnInfoByCode(code);
            return MessageBox.Show(vstr
                                  , MESSAGEBOXCAPTION
                                  , MessageBoxButtons.YesNoCancel
                                  , MessageBoxIcon.Question
                                  , MessageBoxDefaultButton.Button1);
        }
        public static DialogResult MessageBoxYesNoCancel(int code, params string[] para)
        {
            string vstr = "";
            vstr = CommonControlSource.ReturnInfoByCode(code, para);
            return MessageBox.Show(vstr
                                  , MESSAGEBOXCAPTION
                                  , MessageBoxButtons.YesNoCancel
                                  , MessageBoxIcon.Question
                                  , MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// The exception message comes first and the code text second, so ex.Message "Timeout" with
        /// code 7 shows "Timeout" above "7". A null ex throws NullReferenceException before any
        /// dialog appears.
        /// </summary>
        public static void MessageBoxOK(int code, Exception ex)
        {
            string vstr = "";
            vstr = CommonControlSource.ReturnInfoByCode(code);
            vstr = ex.Message.ToString() + "\n" + vstr;
            MessageBox.Show(vstr, MESSAGEBOXCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static void MessageBoxOK(int code, Exception ex, params string[] para)
        {
            string vstr = "";
            vstr = CommonControlSource.ReturnInfoByCode(code, para);
            vstr = ex.Message.ToString() + "\n" + vstr;
            MessageBox.Show(vstr, MESSAGEBOXCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Builds the same message layout as the information variant, exception message over code
        /// text, but shows the error icon.
        /// </summary>
        public static void MessageBoxError(int code, Exception ex)
        {
            string vstr = "";
            vstr = CommonControlSource.ReturnInfoByCode(code);
            vstr = ex.Message.ToString() + "\n" + vstr;
            MessageBox.Show(vstr, MESSAGEBOXCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        public static void MessageBoxWarning(int code, Exception ex)
        {
            string vstr = "";
            vstr = CommonControlSource.ReturnInfoByCode(code);
            vstr = ex.Message.ToString() + "\n" + vstr;
            MessageBox.Show(vstr, MESSAGEBOXCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Puts the exception message above the text built from the code and the extra strings,
        /// with the warning icon.
        /// </summary>
        public static void MessageBoxWarning(int code, Exception ex, params string[] para)
        {
            string vstr = "";
            vstr = CommonControlSource.ReturnInfoByCode(code, para);
            vstr = ex.Message.ToString() + "\n" + vstr;
            MessageBox.Show(vstr, MESSAGEBOXCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Builds a longer text than the other exception overloads. It joins the message, one level
        /// of inner-exception message, the code text, a blank line and the text for code 53. With
        /// messages "A" and "B" and code 7, the lines read A, B, 7, an empty line, then 53.
        /// </summary>
        public static void MessageBoxError(int code, Exception ex, params string[] para)
        {
            string vstr = ex.Message;

            // Only the direct inner exception is added; messages nested deeper are not shown.
            if (ex.InnerException != null)
            {
                vstr += "\n" + ex.InnerException.Message;
            }

            vstr += "\n" + CommonControlSource.ReturnInfoByCode(code, para);

            vstr = vstr + "\n\n" + CommonControlSource.ReturnInfoByCode(53);

            // Uses Yes and No buttons with the error icon. No default button is passed, so the
            // first button, Yes, is the default.
            MessageBox.Show(vstr, MESSAGEBOXCAPTION, MessageBoxButtons.YesNo, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Works like the code-only yes/no dialog, with ex.Message on the line above; No stays the
        /// default button.
        /// </summary>
        public static DialogResult MessageBoxYesNo(int code, Exception ex)
        {
            string vstr = "";
            vstr = CommonControlSource.ReturnInfoByCode(code);
            vstr = ex.Message.ToString() + "\n" + vstr;
            return MessageBox.Show(vstr
                                  , MESSAGEBOXCAPTION
                                  , MessageBoxButtons.YesNo
                                  , MessageBoxIcon.Question
                                  , MessageBoxDefaultButton.Button2);
        }

        public static DialogResult MessageBoxYesNo(int code, Exception ex, params string[] para)
        {
            string vstr = "";
            vstr = CommonControlSource.ReturnInfoByCode(code, para);
            vstr = ex.Message.ToString() + "\n" + vstr;
            return MessageBox.Show(vstr
                                  , MESSAGEBOXCAPTION
                                  , MessageBoxButtons.YesNo
                                  , MessageBoxIcon.Question
                                  , MessageBoxDefaultButton.Button2);
        }

        /// <summary>
        /// Puts the exception message above the code text; Yes is the default, and closing the
        /// dialog returns Cancel.
        /// </summary>
        public static DialogResult MessageBoxYesNoCancel(int code, Exception ex)
        {
            string vstr = "";
            vstr = CommonControlSource.ReturnInfoByCode(code);
            vstr = ex.Message.ToString() + "\n" + vstr;
            return MessageBox.Show(vstr
                                  , MESSAGEBOXCAPTION
                                  , MessageBoxButtons.YesNoCancel
                                  , MessageBoxIcon.Question
                                  , MessageBoxDefaultButton.Button1);
        }
        public static DialogResult MessageBoxYesNoCancel(int code, Exception ex, params string[] para)
        {
            string vstr = "";
            vstr = CommonControlSource.ReturnInfoByCode(code, para);
            vstr = ex.Message.ToString() + "\n" + vstr;
            return MessageBox.Show(vstr
                                  , MESSAGEBOXCAPTION
                                  , MessageBoxButtons.YesNoCancel
                                  , MessageBoxIcon.Question
                                  , MessageBoxDefaultButton.Button1);
        }
        /// <summary>
        /// Shows only ex.Message through the string overload, with the error icon and an OK button;
        /// a null ex throws NullReferenceException.
        /// </summary>
        public static void MessageBoxError(object formObj, Exception ex)
        {
            MessageBoxError(ex.Message);
        }

        #endregion
    }
}
