/*
 * A modeless, always-on-top tool window that collects a search sequence and reports to its owner
 * only through events. The embedded HexOrTextInputBoxExtended holds the sequence, view mode,
 * encoding and case choice. Its change events are forwarded as this form's own events, and its
 * searched-value event enables or disables the Find buttons. Find Next and Find All pack the
 * current inputs into FindEventArgs and raise their events synchronously. The subscriber searches
 * and then calls SetFoundPositions or FindResultMessage, which fill the label and list and restore
 * the cursor. The form's height switches between a compact size after Find Next and a taller one
 * that shows the result list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Syvenor.HexOrTextInputBox;

namespace SyveNor.HexViewerControl
{
    internal class SearchForHexViewer : System.Windows.Forms.Form
    {
        public delegate void FindRequestHandler(FindEventArgs e);
        /// <summary>
        /// Each event keeps its handlers in a private field like this one. The event's add and
        /// remove accessors change the field, and the matching On... method invokes it; a null
        /// field means no subscriber.
        /// </summary>
        private FindRequestHandler FindRequestEvent;
        public delegate void FindAllRequestHandler(FindEventArgs e);
        private FindAllRequestHandler FindAllRequestEvent;
        public delegate void CaseSensistiveChangedRequestHandler(CaseSensitiveChangedEventArgs e);
        private CaseSensistiveChangedRequestHandler CaseSensistiveChangedRequestEvent;
        public delegate void EncodingChangedRequestHandler(EncodingChangedEventArgs e);
        private EncodingChangedRequestHandler EncodingChangedRequestEvent;
        public delegate void ShowLocationRequestHandler(ShowLocationEventArgs e);
        private ShowLocationRequestHandler ShowLocationRequestEvent;

        private System.ComponentModel.IContainer components = null;

        public SearchForHexViewer()
        {
            InitializeComponent();
            // Keeps the dialog above other windows while the user works in the hex view behind it.
            this.TopMost = true;
            // Replaces the designer's 8 bytes per line with 16, the same width as the viewer's
            // HexBox.
            this.hexOrTextInputBoxExtended1.BytesPerLine = 16;
            this.hexOrTextInputBoxExtended1.Encoding = TextEncoding.UTF8;
            // Assigning an empty sequence raises SearchedValueChanged after InitializeComponent
            // has wired the handler, so both Find buttons start disabled.
            this.hexOrTextInputBoxExtended1.SequenceToSearchFor = new byte[] { };
        }

        /// <summary>
        /// Reads and writes the check box directly. A set that changes its state raises
        /// CaseSensistiveChangedRequested through the chain of change events.
        /// </summary>
        public bool CaseSensitiveSearch
        {
            get { return this.hexOrTextInputBoxExtended1.CaseSensitiveSearch; }
            set { this.hexOrTextInputBoxExtended1.CaseSensitiveSearch = value; }
        }

        /// <summary>
        /// Setting goes through the encoding combo box, whose change handler updates the input box
        /// and raises EncodingChangedRequested.
        /// </summary>
        public Syvenor.HexOrTextInputBox.TextEncoding Encoding
        {
            get { return this.hexOrTextInputBoxExtended1.Encoding; }
            set { this.hexOrTextInputBoxExtended1.Encoding = value; }
        }

        /// <summary>
        /// Focuses the hex or the text part of the input, whichever the current view mode uses.
        /// </summary>
        public void FocusInputBox()
        {
            this.hexOrTextInputBoxExtended1.FocusActiveBox();
        }

        /// <summary>
        /// Null and empty lists both mean no match: the list is cleared and the label says so.
        /// Otherwise the label text depends on the count, the form grows to show the list, and each
        /// position is listed as eight hex digits. For example, 37 is listed as 00000025, the form
        /// the double-click handler parses back. The cursor is reset in every case, ending the wait
        /// cursor set before the search.
        /// </summary>
        public void SetFoundPositions(List<long> foundPositions)
        {
            if (foundPositions != null && foundPositions.Count > 0)
            {
                if (foundPositions.Count == 1)
                {
                    this.labelSearchResult.Text = string.Format("Found one occurrence:");
                }
                else if (foundPositions.Count >= 1000)
                {
                    this.labelSearchResult.Text = string.Format("Found more than {0:###,##0} occurrences\nshowing first 1,000:\n(DoubleClick on address to navigate)", foundPositions.Count);
                }
                else
                {
                    this.labelSearchResult.Text = string.Format("Found {0} occurrences:\n(DoubleClick on address to navigate)", foundPositions.Count);
                }
                Size tempSize = this.ClientSize;
                // Sets the height to 10 pixels below the list: 182 + 56 + 10 = 248 client pixels.
                // That is taller than the initial 178, which leaves the list out of view.
                tempSize.Height = this.ListBoxFoundLocations.Top + this.ListBoxFoundLocations.Height + 10;
                this.ClientSize = tempSize;
                // Clears first, so a new Find All replaces the previous results instead of
                // appending to them.
                this.ListBoxFoundLocations.Items.Clear();
                for (int i = 0; i < foundPositions.Count; i++)
                {
                    this.ListBoxFoundLocations.Items.Add(string.Format("{0:X8}", foundPositions[i]));
                }
            }
            else
            {
                this.ListBoxFoundLocations.Items.Clear();
                this.labelSearchResult.Text = "No match found";
            }
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Write-only; the viewer sets it after a Find Next hit. Unlike SetFoundPositions, it
        /// leaves the list unchanged.
        /// </summary>
        public string FindResultMessage
        {
            set
            {
                this.labelSearchResult.Text = value;
            }
        }

        private void buttonFind_Click(object sender, EventArgs e)
        {
            // Shrinks the form to 10 pixels below the Find button (147 + 23 + 10 = 180), which
            // hides the result list again before the search runs.
            Size tempSize = this.ClientSize;
            tempSize.Height = this.buttonFind.Top + this.buttonFind.Height + 10;
            this.ClientSize = tempSize;
            OnFindRequest();
        }

        //Fires when Find Button is selected
        [
            Category("Action"),
            Description("Fires when Find Button is selected.")
        ]
        public event FindRequestHandler FindRequested
        {
            // Synchronized accessors lock on the form instance while the handler field is changed,
            // so concurrent subscriptions cannot overwrite each other.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                FindRequestEvent += value;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                FindRequestEvent -= value;
            }
        }

        /// <summary>
        /// Does nothing when the sequence is empty. Refresh paints "Searching..." at once, because
        /// the handler runs the search on the UI thread and the form cannot repaint until it
        /// returns. The viewer's handler resets the cursor on both outcomes.
        /// </summary>
        protected virtual void OnFindRequest()
        {
            if (FindRequestEvent != null)
            {
                if (this.hexOrTextInputBoxExtended1.SequenceToSearchFor.Length > 0)
                {
                    this.labelSearchResult.Text = "Searching..."; this.labelSearchResult.Refresh();
                    this.Cursor = Cursors.WaitCursor;
                    FindRequestEvent(new FindEventArgs(this.hexOrTextInputBoxExtended1.SequenceToSearchFor, this.hexOrTextInputBoxExtended1.Encoding, this.hexOrTextInputBoxExtended1.CaseSensitiveSearch, this.hexOrTextInputBoxExtended1.ViewMode));
                }
            }
            else
            {
                // Without a subscriber, a click reports this in a message box instead of starting
                // a search.
                System.Windows.Forms.MessageBox.Show("there is no event associated with 'Find' button");
            }
        }


        //Fires when Find All Button is selected
        [
            Category("Action"),
            Description("Fires when Find All Button is selected.")
        ]
        public event FindAllRequestHandler FindAllRequested
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                FindAllRequestEvent += value;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                FindAllRequestEvent -= value;
            }
        }

        /// <summary>
        /// Does not check the sequence length; the button is disabled while the sequence is empty.
        /// The viewer answers with SetFoundPositions, which replaces the label and the list and
        /// resets the cursor.
        /// </summary>
        protected virtual void OnFindAllRequest()
        {
            if (FindAllRequestEvent != null)
            {
                this.labelSearchResult.Text = "Searching...";
                this.labelSearchResult.Refresh();
                this.Cursor = Cursors.WaitCursor;
                FindAllRequestEvent(new FindEventArgs(this.hexOrTextInputBoxExtended1.SequenceToSearchFor, this.hexOrTextInputBoxExtended1.Encoding, this.hexOrTextInputBoxExtended1.CaseSensitiveSearch, this.hexOrTextInputBoxExtended1.ViewMode));
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("there is no event associated with 'Find All' button");
            }
        }

        //Fires when CaseSensitive is changed
        [
            Category("Action"),
            Description("Fires when CaseSensitive value is changed.")
        ]
        public event CaseSensistiveChangedRequestHandler CaseSensistiveChangedRequested
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                CaseSensistiveChangedRequestEvent += value;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                CaseSensistiveChangedRequestEvent -= value;
            }
        }

        /// <summary>
        /// Dropped without a subscriber and without a message box. This happens while ShowSearch
        /// sets the choices on a new dialog before subscribing.
        /// </summary>
        protected virtual void OnCaseSensistiveChangedRequest(bool CaseSensistiveSearch)
        {
            if (CaseSensistiveChangedRequestEvent != null)
            {
                CaseSensistiveChangedRequestEvent(new CaseSensitiveChangedEventArgs(CaseSensistiveSearch));
            }
        }

        //Fires when Encoding is changed
        [
            Category("Action"),
            Description("Fires when Encoding value is changed.")
        ]
        public event EncodingChangedRequestHandler EncodingChangedRequested
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                EncodingChangedRequestEvent += value;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                EncodingChangedRequestEvent -= value;
            }
        }

        /// <summary>
        /// Forwards the input box's encoding choice to the owner, so the choice outlives this
        /// dialog.
        /// </summary>
        protected virtual void OnEncodingChangedRequest(Syvenor.HexOrTextInputBox.TextEncoding encoding)
        {
            if (EncodingChangedRequestEvent != null)
            {
                EncodingChangedRequestEvent(new EncodingChangedEventArgs(encoding));
            }
        }

        // ShowLocationRequestEvent Event
        [
            Category("Action"),
            Description("Fires when Find Address list box is clicked.")
        ]
        public event ShowLocationRequestHandler ShowLocationRequested
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                ShowLocationRequestEvent += value;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                ShowLocationRequestEvent -= value;
            }
        }

        /// <summary>
        /// Raised by a double-click in the result list with the offset parsed from the chosen
        /// entry.
        /// </summary>
        protected virtual void OnShowLocationRequest(long Address)
        {
            if (ShowLocationRequestEvent != null)
            {
                ShowLocationRequestEvent(new ShowLocationEventArgs(Address));
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("there is no event associated with 'ShowLocation'");
            }
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            // Closing a form shown with Show also disposes it, which makes the viewer build a
            // fresh dialog on the next ShowSearch.
            this.Close();
        }

        private void hexOrTextInputBoxExtended1_EncodingChanged(EncodingChangedEventArgs e)
        {
            OnEncodingChangedRequest(e.Encoding);
        }

        private void hexOrTextInputBoxExtended1_ViewModeChanged(ViewModeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Enables both Find buttons when the reported sequence is non-empty and disables them when
        /// it is empty. In text view, empty text encodes to zero bytes.
        /// </summary>
        private void hexOrTextInputBoxExtended1_SearchedValueChanged(SearchedValueChangedEventArgs e)
        {
            if (e.SearchedValue.Length > 0)
            {
                this.buttonFind.Enabled = true;
                this.buttonFindAll.Enabled = true;
            }
            else
            {
                this.buttonFind.Enabled = false;
                this.buttonFindAll.Enabled = false;
            }
        }

        private void buttonFindAll_Click(object sender, EventArgs e)
        {
            OnFindAllRequest();
        }

        /// <summary>
        /// Each entry is an eight-digit hex string written by SetFoundPositions, so parsing as
        /// HexNumber gets the offset back: "00000025" gives 37. With nothing selected, SelectedItem
        /// is null and the double-click is ignored.
        /// </summary>
        private void ListBoxFoundLocations_DoubleClick(object sender, EventArgs e)
        {
            if (this.ListBoxFoundLocations.SelectedItem != null)
            {
                string selection = (string)this.ListBoxFoundLocations.SelectedItem;
                OnShowLocationRequest(long.Parse(selection, System.Globalization.NumberStyles.HexNumber));
            }
        }

        private void hexOrTextInputBoxExtended1_Load(object sender, EventArgs e)
        {

        }

        private void hexOrTextInputBoxExtended1_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Forwards the check box change so the owner can remember it for a later dialog.
        /// </summary>
        private void hexOrTextInputBoxExtended1_CaseSensitiveChanged(CaseSensitiveChangedEventArgs e)
        {
            OnCaseSensistiveChangedRequest(e.CaseSensitive);
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Lays out the input box at the top, the three buttons in a row at y 147, and the result
        /// list at y 182. The list sits below the initial 178-pixel client area, so it shows only
        /// after SetFoundPositions enlarges the form.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonFind = new System.Windows.Forms.Button();
            this.buttonClose = new System.Windows.Forms.Button();
            this.labelSearchResult = new System.Windows.Forms.Label();
            this.hexOrTextInputBoxExtended1 = new Syvenor.HexOrTextInputBox.HexOrTextInputBoxExtended();
            this.buttonFindAll = new System.Windows.Forms.Button();
            this.ListBoxFoundLocations = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // buttonFind
            // 
            this.buttonFind.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonFind.Location = new System.Drawing.Point(225, 147);
            this.buttonFind.Name = "buttonFind";
            this.buttonFind.Size = new System.Drawing.Size(75, 23);
            this.buttonFind.TabIndex=12;
            this.buttonFind.Text = "&Find Next";
            this.buttonFind.UseVisualStyleBackColor = true;
            this.buttonFind.Click += new System.EventHandler(this.buttonFind_Click);
            // 
            // buttonClose
            // 
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonClose.Location = new System.Drawing.Point(390, 147);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex=13;
            this.buttonClose.Text = "&Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // labelSearchResult
            // 
            this.labelSearchResult.AutoSize = true;
            this.labelSearchResult.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelSearchResult.Location = new System.Drawing.Point(12, 142);
            this.labelSearchResult.Name = "labelSearchResult";
            this.labelSearchResult.Size = new System.Drawing.Size(16, 13);
            this.labelSearchResult.TabIndex = 16;
            this.labelSearchResult.Text = "   ";
            // 
            // hexOrTextInputBoxExtended1
            // 
            this.hexOrTextInputBoxExtended1.BytesPerLine = 8;
            this.hexOrTextInputBoxExtended1.CaseSensitiveSearch = true;
            this.hexOrTextInputBoxExtended1.Dock = System.Windows.Forms.DockStyle.Top;
            this.hexOrTextInputBoxExtended1.Encoding = Syvenor.HexOrTextInputBox.TextEncoding.UTF8;
            this.hexOrTextInputBoxExtended1.Location = new System.Drawing.Point(9, 9);
            this.hexOrTextInputBoxExtended1.Name = "hexOrTextInputBoxExtended1";
            this.hexOrTextInputBoxExtended1.SequenceToSearchFor = new byte[0];
            this.hexOrTextInputBoxExtended1.Size = new System.Drawing.Size(456, 130);
            this.hexOrTextInputBoxExtended1.TabIndex = 15;
            this.hexOrTextInputBoxExtended1.ViewMode = Syvenor.HexOrTextInputBox.HexOrTextViewMode.Text;
            this.hexOrTextInputBoxExtended1.Load += new System.EventHandler(this.hexOrTextInputBoxExtended1_Load);
            this.hexOrTextInputBoxExtended1.EncodingChanged += new Syvenor.HexOrTextInputBox.HexOrTextInputBoxExtended.EncodingChangedRequestHandler(this.hexOrTextInputBoxExtended1_EncodingChanged);
            this.hexOrTextInputBoxExtended1.Click += new System.EventHandler(this.hexOrTextInputBoxExtended1_Click);
            this.hexOrTextInputBoxExtended1.SearchedValueChanged += new Syvenor.HexOrTextInputBox.HexOrTextInputBoxExtended.SearchedValueChangedRequestHandler(this.hexOrTextInputBoxExtended1_SearchedValueChanged);
            this.hexOrTextInputBoxExtended1.CaseSensitiveChanged += new Syvenor.HexOrTextInputBox.HexOrTextInputBoxExtended.CaseSensitiveChangedRequestHandler(this.hexOrTextInputBoxExtended1_CaseSensitiveChanged);
            this.hexOrTextInputBoxExtended1.ViewModeChanged += new Syvenor.HexOrTextInputBox.HexOrTextInputBoxExtended.ViewModeChangedRequestHandler(this.hexOrTextInputBoxExtended1_ViewModeChanged);
            // 
            // buttonFindAll
            // 
            this.buttonFindAll.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonFindAll.Location = new System.Drawing.Point(306, 147);
            this.buttonFindAll.Name = "buttonFindAll";
            this.buttonFindAll.Size = new System.Drawing.Size(75, 23);
            this.buttonFindAll.TabIndex=17;
            this.buttonFindAll.Text = "&Find All";
            this.buttonFindAll.UseVisualStyleBackColor = true;
            this.buttonFindAll.Click += new System.EventHandler(this.buttonFindAll_Click);
            // 
            // ListBoxFoundLocations
            // 
            this.ListBoxFoundLocations.FormattingEnabled = true;
            this.ListBoxFoundLocations.Location = new System.Drawing.Point(9, 182);
            this.ListBoxFoundLocations.Name = "ListBoxFoundLocations";
            this.ListBoxFoundLocations.Size = new System.Drawing.Size(456, 56);
            this.ListBoxFoundLocations.TabIndex = 18;
            this.ListBoxFoundLocations.DoubleClick += new System.EventHandler(this.ListBoxFoundLocations_DoubleClick);
            // 
            // SearchForHexViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(474, 178);
            this.Controls.Add(this.ListBoxFoundLocations);
            this.Controls.Add(this.buttonFindAll);
            this.Controls.Add(this.labelSearchResult);
            this.Controls.Add(this.hexOrTextInputBoxExtended1);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.buttonFind);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SearchForHexViewer";
            this.Padding = new System.Windows.Forms.Padding(9);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Search For";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button buttonFind;
        private System.Windows.Forms.Button buttonClose;
        private HexOrTextInputBoxExtended hexOrTextInputBoxExtended1;
        private System.Windows.Forms.Label labelSearchResult;
        private System.Windows.Forms.Button buttonFindAll;
        private System.Windows.Forms.ListBox ListBoxFoundLocations;
    }
}
