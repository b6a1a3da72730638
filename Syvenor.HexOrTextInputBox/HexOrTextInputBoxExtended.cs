/*
 * Combines a HexOrTextInputBox with controls that choose the hex or text view, a text encoding and
 * case sensitivity, and presents the result as one searched byte sequence. Radio button, combo box
 * and check box handlers update the inner box and raise this control's change events. The inner
 * box's value events become SearchedValueChanged, carrying the freshly read sequence. The encoding
 * combo box's index and TextEncoding's values are cast into each other. GetEncoding maps a
 * TextEncoding to the .NET encoding that both this control and the viewer's search use to convert
 * text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Syvenor.HexOrTextInputBox
{
    /// <summary>
    /// The input of a search: a HexOrTextInputBox with a Hex/Text view choice, an encoding choice
    /// and a case-sensitivity choice. SequenceToSearchFor is the box's bytes in the hex view, and
    /// its text encoded with Encoding in the text view.
    /// </summary>
    public class HexOrTextInputBoxExtended : UserControl
    {
        private IContainer components = null;
        private HexOrTextInputBox hexOrTextInputBox1;
        private RadioButton radioButtonHex;
        private RadioButton radioButtonText;
        private ComboBox comboBoxEncoding;
        private CheckBox checkBoxCaseSensitive;

        public HexOrTextInputBoxExtended()
        {
            InitializeComponent();
            // Enum.GetNames lists names in order of their values, so index i matches TextEncoding
            // value i only when the values run 0, 1, 2 and so on from zero. Both casts in this
            // class depend on that.
            comboBoxEncoding.Items.AddRange(Enum.GetNames(typeof(TextEncoding)));
            comboBoxEncoding.SelectedIndex = (int)hexOrTextInputBox1.Encoding;
            // Subscribing after setting the index keeps construction from raising EncodingChanged.
            comboBoxEncoding.SelectedIndexChanged += new EventHandler(comboBoxEncoding_SelectedIndexChanged);
        }

        /// <summary>
        /// Any value other than the three named ones falls back to Encoding.Unicode, which is
        /// UTF-16 little-endian.
        /// </summary>
        public static System.Text.Encoding GetEncoding(TextEncoding encoding)
        {
            switch (encoding)
            {
                case TextEncoding.ASCII:
                    return System.Text.Encoding.ASCII;
                case TextEncoding.BigEndianUnicode:
                    return System.Text.Encoding.BigEndianUnicode;
                case TextEncoding.UTF8:
                    return System.Text.Encoding.UTF8;
                default:
                    return System.Text.Encoding.Unicode;
            }
        }

        public int BytesPerLine
        {
            get { return hexOrTextInputBox1.BytesPerLine; }
            set { hexOrTextInputBox1.BytesPerLine = value; }
        }

        public bool CaseSensitiveSearch
        {
            get { return checkBoxCaseSensitive.Checked; }
            set { checkBoxCaseSensitive.Checked = value; }
        }

        /// <summary>
        /// Get reads the inner box, while set goes through the combo box. The two agree because the
        /// combo box handler copies a changed index into the inner box.
        /// </summary>
        public TextEncoding Encoding
        {
            get { return hexOrTextInputBox1.Encoding; }
            set { comboBoxEncoding.SelectedIndex = (int)value; }
        }

        /// <summary>
        /// Only the text radio button has a CheckedChanged handler. Setting both buttons here keeps
        /// them consistent, and a change to the text button updates TextOnly and raises
        /// ViewModeChanged.
        /// </summary>
        public HexOrTextViewMode ViewMode
        {
            get { return radioButtonText.Checked ? HexOrTextViewMode.Text : HexOrTextViewMode.Hex; }
            set
            {
                radioButtonText.Checked = value == HexOrTextViewMode.Text;
                radioButtonHex.Checked = value == HexOrTextViewMode.Hex;
            }
        }

        /// <summary>
        /// In hex view, the inner box's bytes are returned as they are. In text view, the text is
        /// encoded on every read, so changing Encoding changes the bytes without changing the text:
        /// "Ab" is 41 62 in UTF8 and 41 00 62 00 in Unicode.
        /// </summary>
        public byte[] SequenceToSearchFor
        {
            get
            {
                if (ViewMode == HexOrTextViewMode.Hex)
                    return hexOrTextInputBox1.Value;
                return GetEncoding(Encoding).GetBytes(hexOrTextInputBox1.TextValue);
            }
            // Interprets the bytes by the current view: they are stored as they are in hex view
            // and decoded to text in text view. It then raises SearchedValueChanged with the value
            // read back, which in text view is re-encoded and can differ from the bytes given.
            set
            {
                if (ViewMode == HexOrTextViewMode.Hex)
                    hexOrTextInputBox1.Value = value;
                else
                    hexOrTextInputBox1.TextValue = GetEncoding(Encoding).GetString(value);
                OnSearchedValueChanged(SequenceToSearchFor);
            }
        }

        /// <summary>
        /// Chooses the focus target by the same view mode that decides how SequenceToSearchFor is
        /// read.
        /// </summary>
        public void FocusActiveBox()
        {
            if (ViewMode == HexOrTextViewMode.Text)
                hexOrTextInputBox1.FocusInputBox();
            else
                hexOrTextInputBox1.FocusHexBox();
        }

        public delegate void EncodingChangedRequestHandler(EncodingChangedEventArgs e);
        public event EncodingChangedRequestHandler EncodingChanged;
        /// <summary>
        /// Each On... method in this group raises its event only when there is a subscriber.
        /// </summary>
        protected virtual void OnEncodingChanged(TextEncoding encoding)
        {
            if (EncodingChanged != null)
                EncodingChanged(new EncodingChangedEventArgs(encoding));
        }

        public delegate void SearchedValueChangedRequestHandler(SearchedValueChangedEventArgs e);
        public event SearchedValueChangedRequestHandler SearchedValueChanged;
        protected virtual void OnSearchedValueChanged(byte[] searchedValue)
        {
            if (SearchedValueChanged != null)
                SearchedValueChanged(new SearchedValueChangedEventArgs(searchedValue));
        }

        public delegate void CaseSensitiveChangedRequestHandler(CaseSensitiveChangedEventArgs e);
        public event CaseSensitiveChangedRequestHandler CaseSensitiveChanged;
        protected virtual void OnCaseSensitiveChanged(bool caseSensitive)
        {
            if (CaseSensitiveChanged != null)
                CaseSensitiveChanged(new CaseSensitiveChangedEventArgs(caseSensitive));
        }

        public delegate void ViewModeChangedRequestHandler(ViewModeChangedEventArgs e);
        public event ViewModeChangedRequestHandler ViewModeChanged;
        protected virtual void OnViewModeChanged(HexOrTextViewMode viewMode)
        {
            if (ViewModeChanged != null)
                ViewModeChanged(new ViewModeChangedEventArgs(viewMode));
        }

        /// <summary>
        /// Fires both when Text is checked and when choosing Hex unchecks it, so this one handler
        /// covers both views.
        /// </summary>
        private void radioButtonText_CheckedChanged(object sender, EventArgs e)
        {
            hexOrTextInputBox1.TextOnly = radioButtonText.Checked;
            OnViewModeChanged(ViewMode);
        }

        private void comboBoxEncoding_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Casts the index straight to TextEncoding (see the constructor). The inner box is
            // updated before the event fires, so subscribers reading Encoding see the new value.
            hexOrTextInputBox1.Encoding = (TextEncoding)comboBoxEncoding.SelectedIndex;
            OnEncodingChanged(Encoding);
        }

        private void checkBoxCaseSensitive_CheckedChanged(object sender, EventArgs e)
        {
            OnCaseSensitiveChanged(checkBoxCaseSensitive.Checked);
        }

        /// <summary>
        /// Both value events of the inner box are handled alike: the payload is ignored and
        /// SequenceToSearchFor is read again, so the event carries bytes for the current view and
        /// encoding.
        /// </summary>
        private void hexOrTextInputBox1_ValueChanged(TextValueChangedEventArgs e)
        {
            OnSearchedValueChanged(SequenceToSearchFor);
        }

        private void hexOrTextInputBox1_ValueChanged(BinaryValueChangedEvenArgs e)
        {
            OnSearchedValueChanged(SequenceToSearchFor);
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
        /// Text view is checked from the start. The combo box is a drop-down list, so only the
        /// listed encodings can be chosen.
        /// </summary>
        private void InitializeComponent()
        {
            this.hexOrTextInputBox1 = new Syvenor.HexOrTextInputBox.HexOrTextInputBox();
            this.radioButtonHex = new System.Windows.Forms.RadioButton();
            this.radioButtonText = new System.Windows.Forms.RadioButton();
            this.comboBoxEncoding = new System.Windows.Forms.ComboBox();
            this.checkBoxCaseSensitive = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // hexOrTextInputBox1
            // 
            this.hexOrTextInputBox1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.hexOrTextInputBox1.Location = new System.Drawing.Point(0, 0);
            this.hexOrTextInputBox1.Name = "hexOrTextInputBox1";
            this.hexOrTextInputBox1.Size = new System.Drawing.Size(456, 102);
            this.hexOrTextInputBox1.TabIndex = 0;
            this.hexOrTextInputBox1.TextValueChangedEvent += new Syvenor.HexOrTextInputBox.HexOrTextInputBox.TextValueChangedHandler(this.hexOrTextInputBox1_ValueChanged);
            this.hexOrTextInputBox1.BinaryValueChangedEvent += new Syvenor.HexOrTextInputBox.HexOrTextInputBox.BinaryValueChangedHandler(this.hexOrTextInputBox1_ValueChanged);
            // 
            // radioButtonHex
            // 
            this.radioButtonHex.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.radioButtonHex.Location = new System.Drawing.Point(0, 106);
            this.radioButtonHex.Name = "radioButtonHex";
            this.radioButtonHex.Size = new System.Drawing.Size(50, 22);
            this.radioButtonHex.TabIndex = 1;
            this.radioButtonHex.Text = "Hex";
            // 
            // radioButtonText
            // 
            this.radioButtonText.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.radioButtonText.Checked = true;
            this.radioButtonText.Location = new System.Drawing.Point(54, 106);
            this.radioButtonText.Name = "radioButtonText";
            this.radioButtonText.Size = new System.Drawing.Size(50, 22);
            this.radioButtonText.TabIndex = 2;
            this.radioButtonText.Text = "Text";
            this.radioButtonText.CheckedChanged += new System.EventHandler(this.radioButtonText_CheckedChanged);
            // 
            // comboBoxEncoding
            // 
            this.comboBoxEncoding.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.comboBoxEncoding.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxEncoding.Location = new System.Drawing.Point(110, 107);
            this.comboBoxEncoding.Name = "comboBoxEncoding";
            this.comboBoxEncoding.Size = new System.Drawing.Size(130, 21);
            this.comboBoxEncoding.TabIndex = 3;
            // 
            // checkBoxCaseSensitive
            // 
            this.checkBoxCaseSensitive.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.checkBoxCaseSensitive.Location = new System.Drawing.Point(252, 106);
            this.checkBoxCaseSensitive.Name = "checkBoxCaseSensitive";
            this.checkBoxCaseSensitive.Size = new System.Drawing.Size(120, 22);
            this.checkBoxCaseSensitive.TabIndex = 4;
            this.checkBoxCaseSensitive.Text = "Case sensitive";
            this.checkBoxCaseSensitive.CheckedChanged += new System.EventHandler(this.checkBoxCaseSensitive_CheckedChanged);
            // 
            // HexOrTextInputBoxExtended
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.hexOrTextInputBox1);
            this.Controls.Add(this.radioButtonHex);
            this.Controls.Add(this.radioButtonText);
            this.Controls.Add(this.comboBoxEncoding);
            this.Controls.Add(this.checkBoxCaseSensitive);
            this.Name = "HexOrTextInputBoxExtended";
            this.Size = new System.Drawing.Size(456, 130);
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// Hex is 0 and Text is 1. The ViewMode getter maps the radio buttons onto these values.
    /// </summary>
    public enum HexOrTextViewMode
    {
        Hex,
        Text
    }

    /// <summary>
    /// This class and the argument classes below each hold a single value fixed at construction,
    /// with a read-only property.
    /// </summary>
    public class EncodingChangedEventArgs
    {
        private TextEncoding m_encoding;
        public EncodingChangedEventArgs(TextEncoding encoding)
        {
            m_encoding = encoding;
        }

        public TextEncoding Encoding
        {
            get { return m_encoding; }
        }
    }

    public class CaseSensitiveChangedEventArgs
    {
        private bool m_caseSensitive;
        public CaseSensitiveChangedEventArgs(bool caseSensitive)
        {
            m_caseSensitive = caseSensitive;
        }

        public bool CaseSensitive
        {
            get { return m_caseSensitive; }
        }
    }

    public class SearchedValueChangedEventArgs
    {
        private byte[] m_searchedValue;
        public SearchedValueChangedEventArgs(byte[] searchedValue)
        {
            m_searchedValue = searchedValue;
        }

        public byte[] SearchedValue
        {
            get { return m_searchedValue; }
        }
    }

    public class ViewModeChangedEventArgs
    {
        private HexOrTextViewMode m_viewMode;
        public ViewModeChangedEventArgs(HexOrTextViewMode viewMode)
        {
            m_viewMode = viewMode;
        }

        public HexOrTextViewMode ViewMode
        {
            get { return m_viewMode; }
        }
    }
}
