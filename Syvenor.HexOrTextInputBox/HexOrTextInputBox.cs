/*
 * Provides a user control that edits one byte buffer either as text in a multiline TextBox or as
 * bytes in a HexBox, with only one of the two visible at a time. The hex view's byte provider
 * holds the bytes. The TextOnly setter converts between the views: it decodes the provider's bytes
 * into text when switching to text, and re-encodes the text into the provider when switching back,
 * but only if the text was edited. The chosen TextEncoding drives both conversions, and edits in
 * either view are raised through TextValueChangedEvent and BinaryValueChangedEvent.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Be.Windows.Forms;

namespace Syvenor.HexOrTextInputBox
{
    public class HexOrTextInputBox : UserControl
    {
        /// <summary>
        /// Starts false and becomes true each time the text view is selected; nothing here sets it
        /// back to false.
        /// </summary>
        private bool m_AllCharactersPrintable = false;
        /// <summary>
        /// Dirty flag set by every TextChanged of the text box, programmatic assignments included;
        /// it decides whether switching to the hex view rebuilds the bytes from the text.
        /// </summary>
        private bool m_TextChanged = false;
        /// <summary>
        /// Starts true to match the designer, which hides hexBox1 and shows textBox1.
        /// </summary>
        private bool m_TextOnly = true;

        private IContainer components = null;
        private HexBox hexBox1;
        private TextBox textBox1;

        private int m_bytesPerLine = 8;
        private TextEncoding m_TextEncoding = TextEncoding.Unicode;

        public HexOrTextInputBox()
        {
            InitializeComponent();
            // The designer controls must exist before the hex view can be given a provider.
            InitializeHexView();
        }

        /// <summary>
        /// Gives hexBox1 a fresh byte provider, pushes the stored line width to it, and subscribes
        /// to the provider's Changed event so that byte edits reach BinaryValueChangedEvent.
        /// </summary>
        private void InitializeHexView()
        {
            DynamicFileByteProvider dynamicFileByteProvider =
                new DynamicFileByteProvider();

            hexBox1.ByteProvider = dynamicFileByteProvider;
            BytesPerLine = m_bytesPerLine;

            hexBox1.ByteProvider.Changed += new EventHandler(ByteProvider_Changed);
        }

        public void FocusInputBox()
        {
            textBox1.Focus();
        }

        public void FocusHexBox()
        {
            hexBox1.Focus();
        }

        public IByteProvider ByteProvider
        {
            get { return hexBox1.ByteProvider; }
        }

        /// <summary>
        /// Keeps the stored width and hexBox1 in step; the constructor routes the default of 8
        /// through here.
        /// </summary>
        public int BytesPerLine
        {
            get { return m_bytesPerLine; }
            set { m_bytesPerLine = value; hexBox1.BytesPerLine = value; }
        }

        public bool StringViewVisible
        {
            get { return hexBox1.StringViewVisible; }
            set { hexBox1.StringViewVisible = value; }
        }

        public bool AllCharactersPrintable
        {
            get { return m_AllCharactersPrintable; }
        }

        /// <summary>
        /// Changing this does not convert existing content; it only affects the next view switch
        /// and the Value getter in text mode.
        /// </summary>
        public TextEncoding Encoding
        {
            get { return m_TextEncoding; }
            set { m_TextEncoding = value; }
        }

        /// <summary>
        /// Moves the hex view's caret back to the start, then focuses and repaints the view so the
        /// change shows at once.
        /// </summary>
        public void ReSetRowLinePosition()
        {
            hexBox1.CurrentLine = 1;
            hexBox1.CurrentPositionInLine = 0;
            hexBox1.setRowLinePosition(0, 0);

            hexBox1.Focus();
            hexBox1.Invalidate();
        }

        public bool TextOnly
        {
            // This returns the view that the setter chose (the text view at the start, as the
            // designer shows the text box), also while this control or its parent form is hidden.
            // Value relies on it.
            get { return m_TextOnly; }
            set
            {
                m_TextOnly = value;
                hexBox1.Visible = !value;
                textBox1.Visible = value;

                // ------------ MODIFY BYTES IN BYTEPROVIDER (FIRST CHARACTER/BYTE - AFTER SWITCH TEXTONLY VIEW FUNCTION ------------------
                if (value == true)
                {
                    m_AllCharactersPrintable = true;
                    string s = "";

                    // Copies the provider byte by byte into an array sized to its Length.
                    byte[] b = new byte[hexBox1.ByteProvider.Length];
                    for(long i = 0; i < hexBox1.ByteProvider.Length; i++)
		            {
			            b[i] = hexBox1.ByteProvider.ReadByte(i);
		            }

                    // Example: bytes 48 00 69 00 decode to "Hi" under Unicode (UTF-16
                    // little-endian) but to "H\0i\0" under UTF8. A value outside the four cases
                    // leaves s empty.
                    switch (m_TextEncoding)
                    {
                        case TextEncoding.Unicode:
                            s = System.Text.Encoding.Unicode.GetString(b);
                            break;
                        case TextEncoding.ASCII:
                            s = System.Text.Encoding.ASCII.GetString(b);
                            break;
                        case TextEncoding.BigEndianUnicode:
                            s = System.Text.Encoding.BigEndianUnicode.GetString(b);
                            break;
                        case TextEncoding.UTF8:
                            s = System.Text.Encoding.UTF8.GetString(b);
                            break;
                    }

                    // Assigning Text raises TextChanged, which sets m_TextChanged; the reset below
                    // clears it so that switching straight back to hex leaves the provider's bytes
                    // untouched.
                    textBox1.Text = s;
                    textBox1.SelectionStart = 0;
                    textBox1.SelectionLength = 0;

                    m_TextChanged = false;
                }
                else
                {
                    // Without a text edit the provider still holds the original bytes, so nothing
                    // is rewritten; this also keeps bytes that the text decoding could not
                    // represent.
                    if (m_TextChanged == true)
                    {
                        // The whole buffer is replaced: the old bytes are deleted, then the
                        // encoded text is inserted at offset 0. Example: "AB" becomes 41 00 42 00
                        // under Unicode and 41 42 under ASCII or UTF8.
                        hexBox1.ByteProvider.DeleteBytes(0, hexBox1.ByteProvider.Length);
                        string s = textBox1.Text;
                        byte[] b = null;

                        switch (m_TextEncoding)
                        {
                            case TextEncoding.Unicode:
                                b = System.Text.Encoding.Unicode.GetBytes(s);
                                break;
                            case TextEncoding.ASCII:
                                b = System.Text.Encoding.ASCII.GetBytes(s);
                                break;
                            case TextEncoding.BigEndianUnicode:
                                b = System.Text.Encoding.BigEndianUnicode.GetBytes(s);
                                break;
                            case TextEncoding.UTF8:
                                b = System.Text.Encoding.UTF8.GetBytes(s);
                                break;
                        }
                        
                        hexBox1.ByteProvider.InsertBytes(0, b);

                        // Puts the caret at the start, then commits the provider and repaints.
                        hexBox1.CurrentLine = 0;
                        hexBox1.CurrentPositionInLine = 0;
                        hexBox1.setRowLinePosition(0, 0);

                        hexBox1.ByteProvider.ApplyChanges();
                        hexBox1.Invalidate();
                        m_TextChanged = false;
                    }
                }
            }
        }

        public string TextValue
        {
            get { return textBox1.Text; }
            set { textBox1.Text = value; }
        }

        public byte[] Value
        {
            get
            {
                byte[] Bytes = null;

                // Reads from whichever view is active; in hex mode it copies the provider's
                // current bytes.
                if (this.TextOnly == true)
                {
                    // The text is encoded through Encoding, as switching to the hex view does.
                    Bytes = HexOrTextInputBoxExtended.GetEncoding(m_TextEncoding).GetBytes(textBox1.Text);
                }
                else
                {
                    Bytes = new byte[hexBox1.ByteProvider.Length];
                    for (long i = 0; i < hexBox1.ByteProvider.Length; i++)
                    {
                        Bytes[i] = hexBox1.ByteProvider.ReadByte(i);
                    }
                }

                return Bytes;
            }
            set
            {
                // A null value is treated as an empty array.
                if (value == null)
                    value = new byte[] { };

                if (value != null)
                {
                    if (this.TextOnly == true)
                    {
                        // In text mode the bytes are not decoded with Encoding; each byte becomes
                        // the char with the same code.
                        StringBuilder sb = new StringBuilder();

                        for (int i = 0; i < value.Length; i++)
                        {
                            byte b = value[i];
                            // Keeps 0x20-0x7E, 0xA0-0xFF, CR and LF; other bytes, such as 0x00,
                            // tab or 0x7F-0x9F, show as ".". Example: 48 00 0A 9F gives "H.\n.".
                            // The resulting TextChanged marks the text dirty, so a later switch to
                            // hex stores the encoded text.
                            if ((b > 0x1F && (b <= 0x7E || b >= 0xA0)) || (b == 0x0D || b == 0x0A))
                                sb.Append((char)b);
                            else
                                sb.Append(".");
                        }

                        textBox1.Text = sb.ToString();
                    }
                    else
                    {
                        // Clears and commits before inserting, so the provider ends up holding
                        // exactly value.
                        hexBox1.ByteProvider.DeleteBytes(0, hexBox1.ByteProvider.Length);
                        hexBox1.ByteProvider.ApplyChanges();

                        hexBox1.ByteProvider.InsertBytes(0, value);
                        hexBox1.Invalidate();
                    }
                }
                else
                {
                    if (this.TextOnly == true)
                    {
                        textBox1.Text = "";
                    }
                    else
                    {
                        hexBox1.ByteProvider.DeleteBytes(0, hexBox1.ByteProvider.Length);
                        hexBox1.ByteProvider.ApplyChanges();
                        hexBox1.Invalidate();
                    }
                }
            }
        }

        /// <summary>
        /// Fires for user typing and for programmatic Text assignments alike, which is why view
        /// switches reset the flag afterwards.
        /// </summary>
        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            m_TextChanged = true;
            OnTextValueChanged(textBox1.Text);
        }

        public delegate void TextValueChangedHandler(TextValueChangedEventArgs e);
        /// <summary>
        /// Raised with the text box's full text on every change.
        /// </summary>
        public event TextValueChangedHandler TextValueChangedEvent;
        protected virtual void OnTextValueChanged(string value)
        {
            if (TextValueChangedEvent != null)
            {
                TextValueChangedEvent(new TextValueChangedEventArgs(value));
            }
        }

        public delegate void BinaryValueChangedHandler(BinaryValueChangedEvenArgs e);
        public event BinaryValueChangedHandler BinaryValueChangedEvent;
        protected virtual void OnBinaryValueChanged(byte[] value)
        {
            if (BinaryValueChangedEvent != null)
            {
                BinaryValueChangedEvent(new BinaryValueChangedEvenArgs(value));
            }
        }

        /// <summary>
        /// Copies the whole buffer only when someone listens to BinaryValueChangedEvent, so large
        /// buffers are not copied for nothing.
        /// </summary>
        private void ByteProvider_Changed(object sender, EventArgs e)
        {
           if (BinaryValueChangedEvent != null)
           {

                byte[] Bytes = new byte[hexBox1.ByteProvider.Length];
                for (long i = 0; i < hexBox1.ByteProvider.Length; i++)
                {
                    Bytes[i] = hexBox1.ByteProvider.ReadByte(i);
                }

                OnBinaryValueChanged(Bytes);
           }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both children dock to fill the same area. hexBox1 starts hidden so the text view shows
        /// first, and TextOnly later flips Visible on each.
        /// </summary>
        private void InitializeComponent()
        {
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.hexBox1 = new Be.Windows.Forms.HexBox();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBox1.Location = new System.Drawing.Point(0, 0);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox1.Size = new System.Drawing.Size(319, 150);
            this.textBox1.TabIndex = 1;
            this.textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
            // 
            // hexBox1
            // 
            this.hexBox1.BytesPerLine = 8;
            this.hexBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.hexBox1.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.hexBox1.LineInfoForeColor = System.Drawing.Color.Empty;
            this.hexBox1.LineInfoVisible = true;
            this.hexBox1.Location = new System.Drawing.Point(0, 0);
            this.hexBox1.Name = "hexBox1";
            this.hexBox1.ShadowSelectionColor = System.Drawing.Color.FromArgb(100, 60, 188, 255);
            this.hexBox1.Size = new System.Drawing.Size(319, 150);
            this.hexBox1.TabIndex = 0;
            this.hexBox1.UseFixedBytesPerLine = true;
            this.hexBox1.Visible = false;
            this.hexBox1.VScrollBarVisible = true;
            // 
            // HexOrTextInputBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.hexBox1);
            this.Controls.Add(this.textBox1);
            this.Name = "HexOrTextInputBox";
            this.Size = new System.Drawing.Size(319, 150);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

    /// <summary>
    /// Selects the System.Text.Encoding used by view switches; Unicode here means UTF-16
    /// little-endian.
    /// </summary>
    public enum TextEncoding
    {
        Unicode,
        ASCII,
        BigEndianUnicode,
        UTF8
    }

    /// <summary>
    /// Carries the text box's text at the moment of a change.
    /// </summary>
    public class TextValueChangedEventArgs
    {
        private string m_text = "";
        public TextValueChangedEventArgs(string Text)
        {
            m_text = Text;
        }

        public string Value
        {
            get { return m_text; }
        }
    }

    /// <summary>
    /// Carries a copy of the provider's bytes taken when Changed fired, so each notification gets
    /// its own array.
    /// </summary>
    public class BinaryValueChangedEvenArgs
    {
        private byte[] m_value;
        public BinaryValueChangedEvenArgs(byte[] value)
        {
            m_value = value;
        }

        public byte[] Value
        {
            get { return m_value; }
        }
    }
}
