// Stand-in for the Be.Windows.Forms HexBox library, which no package registry here serves:
// own code, written from this project's calls.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Be.Windows.Forms
{
    /// <summary>
    /// Shows the bytes of an IByteProvider, BytesPerLine to a row, with their offsets and their
    /// printable ASCII characters, and lets the user edit them by typing hex digits.
    /// </summary>
    public class HexBox : Control
    {
        private IByteProvider m_byteProvider;
        private readonly VScrollBar m_vScrollBar = new VScrollBar();
        private bool m_vScrollBarVisible;
        private bool m_stringViewVisible;
        private bool m_lineInfoVisible;
        private int m_bytesPerLine = 16;
        private long m_caret;
        private bool m_lowNibble;
        private long m_topRow;

        public HexBox()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw
                | ControlStyles.Selectable | ControlStyles.UserPaint, true);
            BackColor = SystemColors.Window;
            m_vScrollBar.Dock = DockStyle.Right;
            m_vScrollBar.Visible = false;
            m_vScrollBar.ValueChanged += delegate { m_topRow = m_vScrollBar.Value; Invalidate(); };
            Controls.Add(m_vScrollBar);
        }

        public IByteProvider ByteProvider
        {
            get { return m_byteProvider; }
            set
            {
                if (m_byteProvider != null)
                    m_byteProvider.Changed -= ByteProvider_Changed;
                m_byteProvider = value;
                if (m_byteProvider != null)
                    m_byteProvider.Changed += ByteProvider_Changed;
                SetCaret(0);
            }
        }

        public int BytesPerLine
        {
            get { return m_bytesPerLine; }
            set { m_bytesPerLine = value; SetCaret(m_caret); }
        }

        public bool StringViewVisible
        {
            get { return m_stringViewVisible; }
            set { m_stringViewVisible = value; Invalidate(); }
        }

        public bool LineInfoVisible
        {
            get { return m_lineInfoVisible; }
            set { m_lineInfoVisible = value; Invalidate(); }
        }

        public bool VScrollBarVisible
        {
            get { return m_vScrollBarVisible; }
            set { m_vScrollBarVisible = value; m_vScrollBar.Visible = value; }
        }

        public Color LineInfoForeColor { get; set; }

        public Color ShadowSelectionColor { get; set; }

        /// <summary>
        /// This stub only stores UseFixedBytesPerLine and always lays out BytesPerLine bytes to a
        /// row, while the real HexBox, when it is false, fits the number of bytes per line to the
        /// control's width.
        /// </summary>
        public bool UseFixedBytesPerLine { get; set; }

        /// <summary>The caret's line, 1-based.</summary>
        public long CurrentLine { get; set; }

        /// <summary>The caret's place in its line, 0-based.</summary>
        public long CurrentPositionInLine { get; set; }

        /// <summary>Puts the caret on the byte at that row (0-based) and place, and scrolls it into view.</summary>
        public void setRowLinePosition(long row, long positionInLine)
        {
            SetCaret(row * m_bytesPerLine + positionInLine);
        }

        private long Length
        {
            get { return m_byteProvider == null ? 0 : m_byteProvider.Length; }
        }

        private int VisibleRows
        {
            get { return Math.Max(1, ClientSize.Height / Font.Height); }
        }

        private void SetCaret(long position)
        {
            m_caret = Math.Max(0, Math.Min(position, Length));
            m_lowNibble = false;
            CurrentLine = m_caret / m_bytesPerLine + 1;
            CurrentPositionInLine = m_caret % m_bytesPerLine;
            long row = m_caret / m_bytesPerLine;
            if (row < m_topRow)
                ScrollTo(row);
            else if (row >= m_topRow + VisibleRows)
                ScrollTo(row - VisibleRows + 1);
            else
                ScrollTo(m_topRow);
        }

        private void ScrollTo(long row)
        {
            long rows = Length / m_bytesPerLine + 1;
            m_vScrollBar.LargeChange = VisibleRows;
            m_vScrollBar.Maximum = (int)rows - 1;
            m_topRow = Math.Max(0, Math.Min(row, rows - VisibleRows));
            m_vScrollBar.Value = (int)m_topRow;
            Invalidate();
        }

        private void ByteProvider_Changed(object sender, EventArgs e)
        {
            if (m_caret > Length)
                SetCaret(Length);
            else
                ScrollTo(m_topRow);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            ScrollTo(m_topRow);
        }

        // The left edges of the hex column and the string column, and the width of one character.
        private void GetColumns(Graphics g, out float hexLeft, out float stringLeft, out float charWidth)
        {
            charWidth = g.MeasureString("W", Font, PointF.Empty, StringFormat.GenericTypographic).Width;
            hexLeft = (m_lineInfoVisible ? 10 : 1) * charWidth;
            stringLeft = hexLeft + (m_bytesPerLine * 3 + 1) * charWidth;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            float hexLeft, stringLeft, charWidth;
            GetColumns(e.Graphics, out hexLeft, out stringLeft, out charWidth);
            long length = Length;
            using (Brush fore = new SolidBrush(ForeColor))
            using (Brush info = new SolidBrush(LineInfoForeColor.IsEmpty ? ForeColor : LineInfoForeColor))
            using (Brush shadow = new SolidBrush(ShadowSelectionColor.IsEmpty ? SystemColors.Highlight : ShadowSelectionColor))
            {
                for (int r = 0; r <= VisibleRows; r++)
                {
                    long start = (m_topRow + r) * m_bytesPerLine;
                    if (start > length || (start == length && m_caret < length))
                        break;
                    float y = r * Font.Height;
                    if (m_lineInfoVisible)
                        e.Graphics.DrawString(start.ToString("X8"), Font, info, 0, y, StringFormat.GenericTypographic);
                    for (int i = 0; i < m_bytesPerLine && start + i <= length; i++)
                    {
                        float x = hexLeft + i * 3 * charWidth;
                        if (start + i == m_caret)
                        {
                            e.Graphics.FillRectangle(shadow, x, y, 2 * charWidth, Font.Height);
                            if (m_stringViewVisible)
                                e.Graphics.FillRectangle(shadow, stringLeft + i * charWidth, y, charWidth, Font.Height);
                        }
                        if (start + i == length)
                            break;
                        byte b = m_byteProvider.ReadByte(start + i);
                        e.Graphics.DrawString(b.ToString("X2"), Font, fore, x, y, StringFormat.GenericTypographic);
                        if (m_stringViewVisible)
                            e.Graphics.DrawString(b >= 0x20 && b < 0x7F ? ((char)b).ToString() : ".", Font, fore,
                                stringLeft + i * charWidth, y, StringFormat.GenericTypographic);
                    }
                }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            float hexLeft, stringLeft, charWidth;
            using (Graphics g = CreateGraphics())
                GetColumns(g, out hexLeft, out stringLeft, out charWidth);
            int i = m_stringViewVisible && e.X >= stringLeft
                ? (int)((e.X - stringLeft) / charWidth)
                : (int)((e.X - hexLeft) / (3 * charWidth));
            i = Math.Max(0, Math.Min(i, m_bytesPerLine - 1));
            SetCaret((m_topRow + e.Y / Font.Height) * m_bytesPerLine + i);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Left:
                case Keys.Right:
                case Keys.Up:
                case Keys.Down:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        // Hex digits are the box's own, not mnemonics of the buttons beside it.
        protected override bool IsInputChar(char charCode)
        {
            return Uri.IsHexDigit(charCode) || base.IsInputChar(charCode);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            switch (e.KeyCode)
            {
                case Keys.Left:
                    SetCaret(m_caret - 1);
                    break;
                case Keys.Right:
                    SetCaret(m_caret + 1);
                    break;
                case Keys.Up:
                    if (m_caret >= m_bytesPerLine)
                        SetCaret(m_caret - m_bytesPerLine);
                    break;
                case Keys.Down:
                    SetCaret(m_caret + m_bytesPerLine);
                    break;
                case Keys.Back:
                    if (m_caret > 0)
                    {
                        m_byteProvider.DeleteBytes(m_caret - 1, 1);
                        SetCaret(m_caret - 1);
                    }
                    break;
                case Keys.Delete:
                    if (m_caret < Length)
                    {
                        m_byteProvider.DeleteBytes(m_caret, 1);
                        SetCaret(m_caret);
                    }
                    break;
                default:
                    return;
            }
            e.Handled = true;
        }

        // Hex digits set the caret's byte: the high nibble, then the low nibble, and then the caret
        // moves on. At the end of the bytes a new byte is added.
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // Unlike the real HexBox, this stub has no insert mode, selection or ReadOnly check: a
            // digit always overwrites the caret's byte, and a new byte is added only at the end of
            // the bytes.
            base.OnKeyPress(e);
            if (m_byteProvider == null || !Uri.IsHexDigit(e.KeyChar))
                return;
            e.Handled = true;
            int digit = Uri.FromHex(e.KeyChar);
            long caret = m_caret;
            if (m_lowNibble)
            {
                m_byteProvider.WriteByte(caret, (byte)((m_byteProvider.ReadByte(caret) & 0xF0) | digit));
                SetCaret(caret + 1);
                return;
            }
            if (caret == Length)
                m_byteProvider.InsertBytes(caret, new byte[] { (byte)(digit << 4) });
            else
                m_byteProvider.WriteByte(caret, (byte)((m_byteProvider.ReadByte(caret) & 0x0F) | (digit << 4)));
            m_lowNibble = true;
        }
    }
}
