using System;
using System.Reflection;
using System.Windows.Forms;

namespace dormetro.tds.Tests
{
    /// <summary>
    /// Runs code that shows a message box, closes the box from the box's own message loop, and
    /// returns its caption and text (Mono's MessageBoxForm keeps the text in msgbox_text).
    /// </summary>
    internal static class MessageBoxes
    {
        public static string[] Capture(Action show)
        {
            string[] seen = null;
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form.GetType().Name == "MessageBoxForm")
                    {
                        FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        seen = new string[] { form.Text, (string)text.GetValue(form) };
                        form.Close();
                        return;
                    }
                }
            };
            timer.Start();
            try
            {
                show();
            }
            finally
            {
                timer.Dispose();
            }
            return seen;
        }
    }
}
