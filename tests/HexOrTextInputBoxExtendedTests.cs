/*
 * Drives a HexOrTextInputBoxExtended through its encoding combo box, text box, hex radio button
 * and case check box, recording every change event it raises. Typing "hi" under big-endian UTF-16
 * must give 00 68 00 69, both as SequenceToSearchFor and in the last SearchedValueChanged event,
 * and switching to the hex view must keep those bytes. Each of the encoding, view mode and case
 * changes must raise its own event exactly once.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Syvenor.HexOrTextInputBox;
using Xunit;

namespace HexViewerTests
{
    public class HexOrTextInputBoxExtendedTests
    {
        [Fact]
        public void TypedTextGivesItsBytesInTheChosenEncodingAndHexViewKeepsThem()
        {
            HexOrTextInputBoxExtended input = new HexOrTextInputBoxExtended();
            List<byte[]> searched = new List<byte[]>();
            List<TextEncoding> encodings = new List<TextEncoding>();
            List<HexOrTextViewMode> viewModes = new List<HexOrTextViewMode>();
            List<bool> caseSensitive = new List<bool>();
            input.SearchedValueChanged += e => searched.Add(e.SearchedValue);
            input.EncodingChanged += e => encodings.Add(e.Encoding);
            input.ViewModeChanged += e => viewModes.Add(e.ViewMode);
            input.CaseSensitiveChanged += e => caseSensitive.Add(e.CaseSensitive);
            using (Ui.Show(input))
            {
                // The cast relies on the combo box listing encodings in the TextEncoding enum's
                // order, so an index equals a member's value.
                Ui.Find<ComboBox>(input).SelectedIndex = (int)TextEncoding.BigEndianUnicode;
                input.FocusActiveBox();
                Ui.Type(Ui.Find<TextBox>(input), "hi");
                byte[] expected = System.Text.Encoding.BigEndianUnicode.GetBytes("hi");
                Assert.Equal(expected, input.SequenceToSearchFor);
                Assert.Equal(expected, searched[searched.Count - 1]);

                Ui.Find<RadioButton>(input, "radioButtonHex").PerformClick();
                Ui.Find<CheckBox>(input).Checked = true;
                Assert.Equal(HexOrTextViewMode.Hex, input.ViewMode);
                Assert.Equal(expected, input.SequenceToSearchFor);
                Assert.Equal(TextEncoding.BigEndianUnicode, Assert.Single(encodings));
                Assert.Equal(HexOrTextViewMode.Hex, Assert.Single(viewModes));
                Assert.True(input.CaseSensitiveSearch);
                Assert.True(Assert.Single(caseSensitive));
            }
        }
    }
}
