/*
 * Opens the Example program's form on a temporary file holding "example bytes" and checks several
 * things: its HexViewerControl loaded all 13 bytes, 'x' sits at offset 1, and the search dialog
 * finds "bytes" at offset 8, counting 'e' as 0.
 */
using System.IO;
using System.Text;
using System.Windows.Forms;
using SyveNor.HexViewerControl;
using Xunit;

namespace HexViewerTests
{
    public class ExampleTests
    {
        [Fact]
        public void ExampleShowsTheFilesBytesAndSearchesThem()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "example bytes");
            using (Form form = Example.Program.CreateForm(path))
            {
                form.Show();
                HexViewerControl viewer = Ui.Find<HexViewerControl>(form);
                Assert.Equal(13, viewer.ByteProvider.Length);
                Assert.Equal((byte)'x', viewer.ByteProvider.ReadByte(1));

                // Reuses the dialog lookup of HexViewerControlTests, which picks the open search
                // form owned by this form.
                Form dialog = HexViewerControlTests.OpenDialog(viewer);
                Ui.Type(Ui.Find<TextBox>(dialog), "bytes");
                Ui.Find<Button>(dialog, "buttonFind").PerformClick();
                Assert.Equal("Found at 00000008", Ui.Find<Label>(dialog, "labelSearchResult").Text);
                dialog.Close();
            }
            File.Delete(path);
        }
    }
}
