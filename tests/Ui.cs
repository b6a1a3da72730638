using System;
using System.Drawing;
using System.Windows.Forms;

namespace HexViewerTests
{
    /// <summary>
    /// Shows controls on a form and hands them keys and clicks as messages, the way the message
    /// loop does (under Xvfb there is no window manager to route real keys).
    /// </summary>
    static class Ui
    {
        public static Form Show(Control control)
        {
            Form form = new Form();
            form.ClientSize = new Size(640, 400);
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            form.Show();
            Application.DoEvents();
            return form;
        }

        public static T Find<T>(Control parent, string name = null) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                if (child is T && (name == null || child.Name == name))
                    return (T)child;
                T found = Find<T>(child, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        public static void Send(Control control, int msg, int wParam, int lParam = 0)
        {
            Message m = Message.Create(control.Handle, msg, (IntPtr)wParam, (IntPtr)lParam);
            if (!control.PreProcessMessage(ref m))
                control.WindowTarget.OnMessage(ref m);
            Application.DoEvents();
        }

        public static void Type(Control control, string chars)
        {
            foreach (char ch in chars)
                Send(control, 0x102, ch);
        }

        public static void Key(Control control, Keys key)
        {
            Send(control, 0x100, (int)key);
        }
    }
}
