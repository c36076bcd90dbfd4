using System;
using System.Windows.Forms;

namespace peltazo.tools
{
    /// <summary>
    /// The manual notification window's log box, for code outside the form.
    /// </summary>
    public sealed class MessageForm
    {
        public static Form Frm;
        public static TextBox TxtBox;

        /// <summary>
        /// Appends one line to the log box on the form's thread; nothing when no form is open.
        /// </summary>
        public static void WriteLine(string text)
        {
            if (Frm == null || TxtBox == null || Frm.IsDisposed)
            {
                return;
            }
            if (Frm.InvokeRequired)
            {
                Frm.Invoke(new Action<string>(WriteLine), text);
                return;
            }
            TxtBox.AppendText(text + Environment.NewLine);
        }
    }
}
