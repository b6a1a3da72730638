using System;
using System.IO;
using System.Windows.Forms;
using SyveNor.HexViewerControl;

namespace Example
{
    /// <summary>
    /// Shows the bytes of the file named on the command line in a HexViewerControl; Ctrl+F searches.
    /// </summary>
    public static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(CreateForm(args.Length > 0 ? args[0] : null));
        }

        public static Form CreateForm(string path)
        {
            Form form = new Form();
            form.Text = path ?? "Hex viewer";
            form.Size = new System.Drawing.Size(640, 400);
            HexViewerControl viewer = new HexViewerControl();
            viewer.Dock = DockStyle.Fill;
            form.Controls.Add(viewer);
            if (path != null)
                viewer.ByteProvider.InsertBytes(0, File.ReadAllBytes(path));
            return form;
        }
    }
}
