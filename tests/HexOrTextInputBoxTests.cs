/*
 * Exercises HexOrTextInputBox through its hex view, backed by the HexBox, and its text view,
 * checking how Value, TextValue, Encoding and the change events follow typed input and view
 * switches. Test parallelization is turned off for the whole assembly, so these UI tests never run
 * at the same time as others that show forms or move focus.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Be.Windows.Forms;
using Syvenor.HexOrTextInputBox;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HexViewerTests
{
    public class HexOrTextInputBoxTests
    {
        [Fact]
        public void HexViewTakesTypedDigitsToChangeAddAndDeleteBytes()
        {
            HexOrTextInputBox box = new HexOrTextInputBox();
            using (Ui.Show(box))
            {
                box.TextOnly = false;
                box.StringViewVisible = true;
                box.Value = new byte[] { 1, 2, 3 };
                HexBox hexBox = Ui.Find<HexBox>(box);
                box.ReSetRowLinePosition();

                // Starting from byte 0, "4" and "f" turn 01 into 4F, Delete removes 02, and Right
                // moves to the end. Then "a0" and "b1" append A0 and B1, and Back removes B1,
                // leaving 4F 03 A0.
                Ui.Type(hexBox, "4f");
                Ui.Key(hexBox, Keys.Delete);
                Ui.Key(hexBox, Keys.Right);
                Ui.Type(hexBox, "a0b1");
                Ui.Key(hexBox, Keys.Back);

                Assert.Equal(new byte[] { 0x4F, 3, 0xA0 }, box.Value);
                Assert.Equal(3, box.ByteProvider.Length);
            }
        }

        [Theory]
        [InlineData(TextEncoding.Unicode)]
        [InlineData(TextEncoding.ASCII)]
        [InlineData(TextEncoding.BigEndianUnicode)]
        [InlineData(TextEncoding.UTF8)]
        public void SwitchingViewsDecodesAndEncodesThroughEncoding(TextEncoding encoding)
        {
            System.Text.Encoding system = HexOrTextInputBoxExtended.GetEncoding(encoding);
            HexOrTextInputBox box = new HexOrTextInputBox();
            using (Ui.Show(box))
            {
                box.Encoding = encoding;
                box.TextOnly = false;
                box.Value = system.GetBytes("Ab");

                box.TextOnly = true;
                Assert.Equal("Ab", box.TextValue);

                // The typed "c" lands before the existing text, hence "cAb".
                Ui.Type(Ui.Find<TextBox>(box), "c");
                box.TextOnly = false;
                Assert.Equal(system.GetBytes("cAb"), box.Value);
            }
        }

        [Fact]
        public void UneditedLossyDecodeLeavesTheBytesUntouched()
        {
            HexOrTextInputBox box = new HexOrTextInputBox();
            using (Ui.Show(box))
            {
                box.Encoding = TextEncoding.UTF8;
                box.TextOnly = false;
                box.Value = new byte[] { 0xFF, 0x41 };
                // 0xFF is not valid UTF-8, so decoding it gives U+FFFD, which encodes back as EF
                // BF BD; the bytes must still come back as FF 41 because the text was never
                // edited.
                box.TextOnly = true;
                box.TextOnly = false;
                Assert.Equal(new byte[] { 0xFF, 0x41 }, box.Value);
            }
        }

        [Fact]
        public void TextViewValueShowsPrintableBytesAndReadsTheEncodedText()
        {
            HexOrTextInputBox box = new HexOrTextInputBox();
            box.Encoding = TextEncoding.UTF8;
            using (Form form = new Form())
            {
                form.Controls.Add(box);
                box.TextOnly = true;
                box.Value = new byte[] { 0x48, 0x09, 0x0A };
                form.Show();
                // The tab shows as '.', while the line feed is kept; the euro sign then encodes as
                // E2 82 AC in UTF-8.
                Assert.Equal("H.\n", box.TextValue);
                box.TextValue = "A\u20AC";
                Assert.Equal(new byte[] { 0x41, 0xE2, 0x82, 0xAC }, box.Value);
            }
        }

        [Fact]
        public void ChangesRaiseTextAndBinaryValueChangedEvents()
        {
            HexOrTextInputBox box = new HexOrTextInputBox();
            List<string> texts = new List<string>();
            List<byte[]> values = new List<byte[]>();
            box.TextValueChangedEvent += e => texts.Add(e.Value);
            box.BinaryValueChangedEvent += e => values.Add(e.Value);
            using (Ui.Show(box))
            {
                Ui.Type(Ui.Find<TextBox>(box), "h");
                Assert.Equal("h", texts[texts.Count - 1]);

                box.TextOnly = false;
                box.ReSetRowLinePosition();
                // The digits overwrite only the first byte of the text's bytes; the last event's
                // trailing 0 is the second byte of the encoded "h".
                Ui.Type(Ui.Find<HexBox>(box), "41");
                Assert.Equal(new byte[] { 0x41, 0 }, values[values.Count - 1]);
            }
        }

        [Fact]
        public void FocusMethodsAndReSetRowLinePosition()
        {
            HexOrTextInputBox box = new HexOrTextInputBox();
            using (Ui.Show(box))
            {
                box.FocusInputBox();
                Assert.True(Ui.Find<TextBox>(box).Focused);

                box.TextOnly = false;
                box.Value = new byte[] { 1, 2, 3 };
                HexBox hexBox = Ui.Find<HexBox>(box);
                box.FocusHexBox();
                Assert.True(hexBox.Focused);
                Ui.Type(hexBox, "ff");

                // "ff" may have moved the caret; the "ee" then landing on byte 0 shows that
                // ReSetRowLinePosition puts it back at the start.
                box.ReSetRowLinePosition();
                Ui.Type(hexBox, "ee");
                Assert.Equal(new byte[] { 0xEE, 2, 3 }, box.Value);
            }
        }
    }
}
