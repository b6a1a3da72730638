/*
 * Hosts a HexBox that shows its byte provider 16 bytes per line and attaches a modeless search
 * dialog to it. ShowSearch or Ctrl+F creates the dialog once, copies the remembered case and
 * encoding choices into it, and subscribes to its events. The dialog then calls back here for Find
 * Next, Find All, jumping to an address and reporting changed choices. Both Find handlers run
 * FindPositions over the provider on the UI thread. Find Next and ShowLocation share
 * m_LastFoundPosition, so each Find Next resumes one byte after the last shown match.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Be.Windows.Forms;
using Syvenor.HexOrTextInputBox;

namespace SyveNor.HexViewerControl
{
    /// <summary>
    /// Shows bytes in a HexBox, 16 to a line, and searches them through the SearchForHexViewer
    /// dialog, which ShowSearch() and Ctrl+F open.
    /// </summary>
    public class HexViewerControl : UserControl
    {
        private IContainer components = null;
        private HexBox hexBox1;
        /// <summary>
        /// Null until the first ShowSearch. Closing a form shown with Show disposes it, and
        /// ShowSearch then builds a new dialog.
        /// </summary>
        private SearchForHexViewer m_SearchForm;

        // The dialog's choices, kept for the next dialog once the last one was closed.
        private bool m_CaseSensitiveSearch = true;
        /// <summary>
        /// Starts at UTF8, the same default the dialog's input box uses, so the first dialog and
        /// later ones begin alike.
        /// </summary>
        private TextEncoding m_Encoding = TextEncoding.UTF8;

        // Find Next goes on after this position; -1 starts from the beginning.
        private long m_LastFoundPosition = -1;

        public HexViewerControl()
        {
            InitializeComponent();
            // The search reads bytes from whatever provider the HexBox holds when a Find request
            // arrives, not from a copy taken here.
            hexBox1.ByteProvider = new DynamicFileByteProvider();
        }

        /// <summary>
        /// Read-only: callers can read and edit the provider through this property but cannot
        /// replace it.
        /// </summary>
        public IByteProvider ByteProvider
        {
            get { return hexBox1.ByteProvider; }
        }

        /// <summary>
        /// A live dialog is only brought forward and focused. A new one gets the remembered choices
        /// before its handlers are attached, so setting them does not echo back through the change
        /// events. Show(ParentForm) makes the parent form its owner.
        /// </summary>
        public void ShowSearch()
        {
            if (m_SearchForm == null || m_SearchForm.IsDisposed)
            {
                m_SearchForm = new SearchForHexViewer();
                m_SearchForm.CaseSensitiveSearch = m_CaseSensitiveSearch;
                m_SearchForm.Encoding = m_Encoding;
                m_SearchForm.FindRequested += new SearchForHexViewer.FindRequestHandler(SearchForm_FindRequested);
                m_SearchForm.FindAllRequested += new SearchForHexViewer.FindAllRequestHandler(SearchForm_FindAllRequested);
                m_SearchForm.ShowLocationRequested += new SearchForHexViewer.ShowLocationRequestHandler(SearchForm_ShowLocationRequested);
                m_SearchForm.CaseSensistiveChangedRequested += new SearchForHexViewer.CaseSensistiveChangedRequestHandler(SearchForm_CaseSensistiveChangedRequested);
                m_SearchForm.EncodingChangedRequested += new SearchForHexViewer.EncodingChangedRequestHandler(SearchForm_EncodingChangedRequested);
                m_SearchForm.Show(this.ParentForm);
            }
            m_SearchForm.Activate();
            m_SearchForm.FocusInputBox();
        }

        /// <summary>
        /// Ctrl+F inside this control opens the search dialog. Returning true marks the key as
        /// handled so it goes no further, and all other keys go to the base processing.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == (Keys.Control | Keys.F))
            {
                ShowSearch();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Searches from one past the last shown position, so the first search starts at 0 (-1 +
        /// 1). After a match at 0x25 (37), the next search starts at 38. A miss resets the position
        /// to -1, so the following Find Next starts over from the beginning.
        /// SetFoundPositions(null) shows the no-match text and restores the cursor.
        /// </summary>
        private void SearchForm_FindRequested(FindEventArgs e)
        {
            List<long> found = FindPositions(e, m_LastFoundPosition + 1, 1);
            if (found.Count == 0)
            {
                m_LastFoundPosition = -1;
                m_SearchForm.SetFoundPositions(null);
                return;
            }
            // ShowLocation both scrolls to the match and records it as the new resume point.
            ShowLocation(found[0]);
            m_SearchForm.FindResultMessage = string.Format("Found at {0:X8}", found[0]);
            // Restores the cursor that OnFindRequest set to waiting before it raised the event.
            m_SearchForm.Cursor = Cursors.Default;
        }

        private void SearchForm_FindAllRequested(FindEventArgs e)
        {
            // Always scans from offset 0, capped at 1000 matches, and leaves m_LastFoundPosition
            // alone. An empty list produces the no-match text.
            m_SearchForm.SetFoundPositions(FindPositions(e, 0, 1000));
        }

        /// <summary>
        /// A double-click in the result list also goes through ShowLocation, so the next Find Next
        /// continues after the chosen address.
        /// </summary>
        private void SearchForm_ShowLocationRequested(ShowLocationEventArgs e)
        {
            ShowLocation(e.Address);
        }

        /// <summary>
        /// These two handlers only remember the choice for a dialog created later. Each search
        /// takes its case and encoding from its FindEventArgs.
        /// </summary>
        private void SearchForm_CaseSensistiveChangedRequested(CaseSensitiveChangedEventArgs e)
        {
            m_CaseSensitiveSearch = e.CaseSensitive;
        }

        private void SearchForm_EncodingChangedRequested(EncodingChangedEventArgs e)
        {
            m_Encoding = e.Encoding;
        }

        /// <summary>
        /// Splits the offset into row and column for the HexBox. With 16 bytes per line, 0x25 (37)
        /// gives row 2, column 5.
        /// </summary>
        private void ShowLocation(long address)
        {
            m_LastFoundPosition = address;
            hexBox1.setRowLinePosition(address / hexBox1.BytesPerLine, address % hexBox1.BytesPerLine);
        }

        // The start positions of the matches from start on, at most maxCount. In the text view
        // with case sensitivity off, a byte also matches the byte at the same index of the text
        // lower-cased or upper-cased and encoded again, where those keep the sequence's length.
        private List<long> FindPositions(FindEventArgs e, long start, int maxCount)
        {
            // The typed sequence is always the first alternative, so the hex view and
            // case-sensitive text match only its exact bytes.
            byte[] sequence = e.SequenceToSearchFor;
            List<byte[]> alternatives = new List<byte[]>();
            alternatives.Add(sequence);
            if (e.ViewMode == HexOrTextViewMode.Text && !e.CaseSensitive)
            {
                // Decodes with the dialog's encoding, changes the case, and re-encodes. In UTF8,
                // "Ab" is 41 62, "ab" gives 61 62 and "AB" gives 41 42. So byte 0 accepts 41 or
                // 61, and byte 1 accepts 62 or 42.
                System.Text.Encoding encoding = HexOrTextInputBoxExtended.GetEncoding(e.Encoding);
                string text = encoding.GetString(sequence);
                foreach (string other in new string[] { text.ToLower(), text.ToUpper() })
                {
                    byte[] bytes = encoding.GetBytes(other);
                    // An alternative whose length differs is dropped, because the comparison below
                    // works by byte index.
                    if (bytes.Length == sequence.Length)
                        alternatives.Add(bytes);
                }
            }

            List<long> found = new List<long>();
            IByteProvider provider = hexBox1.ByteProvider;
            // Tries every start position, stepping by one, so overlapping matches all count. The
            // bound keeps position + i below Length, and the loop stops once maxCount matches are
            // collected.
            for (long position = start; position + sequence.Length <= provider.Length && found.Count < maxCount; position++)
            {
                int i = 0;
                // i counts matched bytes and stops at the first index where no alternative agrees.
                // Each index is checked on its own, so case forms may mix: "aB" also matches "Ab".
                // An empty sequence would match everywhere, but the dialog guards Find Next
                // against it and disables both Find buttons while the sequence is empty.
                while (i < sequence.Length && alternatives.Exists(a => a[i] == provider.ReadByte(position + i)))
                    i++;
                if (i == sequence.Length)
                    found.Add(position);
            }
            return found;
        }

        /// <summary>
        /// components stays null here, since InitializeComponent creates no container. The HexBox
        /// is a child control and goes away with the base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Docks the HexBox to fill the control, with a fixed 16 bytes per line, line numbers, a
        /// character column and a vertical scroll bar. This BytesPerLine is what ShowLocation
        /// divides by.
        /// </summary>
        private void InitializeComponent()
        {
            this.hexBox1 = new Be.Windows.Forms.HexBox();
            this.SuspendLayout();
            // 
            // hexBox1
            // 
            this.hexBox1.BytesPerLine = 16;
            this.hexBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.hexBox1.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.hexBox1.LineInfoVisible = true;
            this.hexBox1.Location = new System.Drawing.Point(0, 0);
            this.hexBox1.Name = "hexBox1";
            this.hexBox1.ShadowSelectionColor = System.Drawing.Color.FromArgb(100, 60, 188, 255);
            this.hexBox1.Size = new System.Drawing.Size(600, 300);
            this.hexBox1.StringViewVisible = true;
            this.hexBox1.TabIndex = 0;
            this.hexBox1.UseFixedBytesPerLine = true;
            this.hexBox1.VScrollBarVisible = true;
            // 
            // HexViewerControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.hexBox1);
            this.Name = "HexViewerControl";
            this.Size = new System.Drawing.Size(600, 300);
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// Carries the dialog's inputs at the moment of a Find click: the sequence already encoded to
    /// bytes, plus the encoding, case choice and view mode that FindPositions uses to build the
    /// case alternatives.
    /// </summary>
    public class FindEventArgs
    {
        private byte[] m_sequenceToSearchFor;
        private TextEncoding m_encoding;
        private bool m_caseSensitive;
        private HexOrTextViewMode m_viewMode;
        public FindEventArgs(byte[] sequenceToSearchFor, TextEncoding encoding, bool caseSensitive, HexOrTextViewMode viewMode)
        {
            m_sequenceToSearchFor = sequenceToSearchFor;
            m_encoding = encoding;
            m_caseSensitive = caseSensitive;
            m_viewMode = viewMode;
        }

        public byte[] SequenceToSearchFor
        {
            get { return m_sequenceToSearchFor; }
        }

        public TextEncoding Encoding
        {
            get { return m_encoding; }
        }

        public bool CaseSensitive
        {
            get { return m_caseSensitive; }
        }

        public HexOrTextViewMode ViewMode
        {
            get { return m_viewMode; }
        }
    }

    /// <summary>
    /// Holds the offset parsed from a double-clicked list entry, which is passed on to
    /// ShowLocation.
    /// </summary>
    public class ShowLocationEventArgs
    {
        private long m_address;
        public ShowLocationEventArgs(long address)
        {
            m_address = address;
        }

        public long Address
        {
            get { return m_address; }
        }
    }
}
