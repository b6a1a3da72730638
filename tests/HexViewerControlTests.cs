/*
 * Tests the HexViewerControl's search dialog. The helpers fill a viewer's ByteProvider, open the
 * dialog with ShowSearch, find it among the open forms by name and owner, click its buttons and
 * read its result label. Opening and each click are followed by Application.DoEvents, so queued
 * window messages are handled before the assertions. The tests cover stepping through matches with
 * wrap-around, the capped Find All list, case and encoding settings that survive reopening, and
 * searching for typed hex bytes.
 */
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Be.Windows.Forms;
using Syvenor.HexOrTextInputBox;
using SyveNor.HexViewerControl;
using Xunit;

namespace HexViewerTests
{
    public class HexViewerControlTests
    {
        private static HexViewerControl Viewer(byte[] bytes)
        {
            HexViewerControl viewer = new HexViewerControl();
            viewer.ByteProvider.InsertBytes(0, bytes);
            return viewer;
        }

        internal static Form OpenDialog(HexViewerControl viewer)
        {
            viewer.ShowSearch();
            Application.DoEvents();
            // Single throws if no dialog, or more than one, belongs to this viewer's form.
            return Application.OpenForms.Cast<Form>().Single(f => f.Name == "SearchForHexViewer" && f.Owner == viewer.FindForm());
        }

        private static void Click(Form dialog, string button)
        {
            Ui.Find<Button>(dialog, button).PerformClick();
            Application.DoEvents();
        }

        private static string Result(Form dialog)
        {
            return Ui.Find<Label>(dialog, "labelSearchResult").Text;
        }

        [Fact]
        public void FindNextStepsThroughMatchesThenSaysNoMatch()
        {
            HexViewerControl viewer = Viewer(Encoding.UTF8.GetBytes("..ab.ab"));
            using (Ui.Show(viewer))
            {
                Form dialog = OpenDialog(viewer);
                Assert.False(Ui.Find<Button>(dialog, "buttonFind").Enabled);
                Assert.False(Ui.Find<Button>(dialog, "buttonFindAll").Enabled);
                Ui.Type(Ui.Find<TextBox>(dialog), "ab");
                Assert.True(Ui.Find<Button>(dialog, "buttonFind").Enabled);

                HexBox hexBox = Ui.Find<HexBox>(viewer);
                // "..ab.ab" holds "ab" at 2 and 5, and both lie on the first row, so
                // CurrentPositionInLine equals the offset. After the last match, one click reports
                // no match and the next starts again from 2.
                Click(dialog, "buttonFind");
                Assert.Equal("Found at 00000002", Result(dialog));
                Assert.Equal(2, hexBox.CurrentPositionInLine);
                Click(dialog, "buttonFind");
                Assert.Equal(5, hexBox.CurrentPositionInLine);
                Click(dialog, "buttonFind");
                Assert.Equal("No match found", Result(dialog));
                Assert.Equal(Cursors.Default, dialog.Cursor);
                Click(dialog, "buttonFind");
                Assert.Equal("Found at 00000002", Result(dialog));

                Click(dialog, "buttonClose");
                Assert.True(dialog.IsDisposed);
            }
        }

        [Fact]
        public void FindAllListsAddressesAndDoubleClickMovesThere()
        {
            HexViewerControl viewer = Viewer(Encoding.UTF8.GetBytes("..ab.ab" + new string('x', 1200)));
            using (Ui.Show(viewer))
            {
                Form dialog = OpenDialog(viewer);
                Ui.Type(Ui.Find<TextBox>(dialog), "ab");
                Click(dialog, "buttonFindAll");
                ListBox list = Ui.Find<ListBox>(dialog);
                Assert.Equal(new[] { "00000002", "00000005" }, list.Items.Cast<string>());
                Assert.StartsWith("Found 2 occurrences", Result(dialog));

                list.SelectedIndex = 1;
                // Mouse messages go straight to the list's window at one point: y = ItemHeight +
                // 2, inside the second item, is packed into the high 16 bits and x = 5 into the
                // low ones.
                foreach (int msg in new[] { 0x201, 0x202, 0x203, 0x202 })
                    Ui.Send(list, msg, 1, (list.ItemHeight + 2) << 16 | 5);
                HexBox hexBox = Ui.Find<HexBox>(viewer);
                Assert.Equal(5, hexBox.CurrentPositionInLine);
                // The search goes on after offset 5, and no "ab" follows it.
                Click(dialog, "buttonFind");
                Assert.Equal("No match found", Result(dialog));

                Ui.Find<TextBox>(dialog).Text = "x";
                Click(dialog, "buttonFindAll");
                // The 1,200 x bytes give 1,200 matches, but the list stops at 1,000.
                Assert.Equal(1000, list.Items.Count);
                Assert.Contains("showing first 1,000", Result(dialog));
                Click(dialog, "buttonClose");
            }
        }

        [Fact]
        public void CaseAndEncodingChoicesAreUsedAndKeptWhenReopened()
        {
            // The UTF-8 part puts HELLO at 4, and the UTF-16 "hi" (68 00 69 00) starts at 9.
            byte[] bytes = Encoding.UTF8.GetBytes("say HELLO").Concat(Encoding.Unicode.GetBytes("hi")).ToArray();
            HexViewerControl viewer = Viewer(bytes);
            using (Ui.Show(viewer))
            {
                Form dialog = OpenDialog(viewer);
                Ui.Type(Ui.Find<TextBox>(dialog), "hello");
                Click(dialog, "buttonFind");
                // The case check box starts checked, so lower-case "hello" misses HELLO until it
                // is cleared.
                Assert.Equal("No match found", Result(dialog));
                Ui.Find<CheckBox>(dialog).Checked = false;
                Click(dialog, "buttonFind");
                Assert.Equal("Found at 00000004", Result(dialog));

                Ui.Find<ComboBox>(dialog).SelectedIndex = (int)TextEncoding.Unicode;
                Click(dialog, "buttonClose");
                dialog = OpenDialog(viewer);
                Assert.False(Ui.Find<CheckBox>(dialog).Checked);
                Assert.Equal(TextEncoding.Unicode.ToString(), Ui.Find<ComboBox>(dialog).Text);
                Ui.Type(Ui.Find<TextBox>(dialog), "hi");
                Click(dialog, "buttonFind");
                Assert.Equal("Found at 00000009", Result(dialog));
                Click(dialog, "buttonClose");
            }
        }

        [Fact]
        public void HexViewSearchFindsTheTypedBytes()
        {
            HexViewerControl viewer = Viewer(Encoding.UTF8.GetBytes("say HELLO"));
            using (Ui.Show(viewer))
            {
                Form dialog = OpenDialog(viewer);
                Ui.Find<RadioButton>(dialog, "radioButtonHex").PerformClick();
                // Hex 4C 4F is "LO", which starts at 7 in "say HELLO".
                Ui.Type(Ui.Find<HexBox>(dialog), "4c4f");
                Click(dialog, "buttonFind");
                Assert.Equal("Found at 00000007", Result(dialog));
                Click(dialog, "buttonClose");
            }
        }
    }
}
