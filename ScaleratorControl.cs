/*
 * A control that lets the user pick a root note, a scale pattern and a tuning, then builds a
 * 22-fret FretBoard from them. It hands that board to the fretboard, tab and notation views and
 * fills two link lists with related chords and related scales. Scalerate(bool) is the common path;
 * the other overloads first set the combo boxes, because it reads its input back from them. Each
 * new selection can be recorded in a History that feeds the back and forward split buttons. Listen
 * queues the shown notes on a MIDI player and keeps the Scalerate button off until a final
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using System.Reflection;
using Quaveza.Properties;
using SimpleMidiLib;

namespace Quaveza
{
    public class ScaleratorControl : UserControl
	{
        #region Constructors
        public ScaleratorControl()
		{
			InitializeComponent();

            // Both split buttons share one ItemClicked handler; each menu item carries its
            // HistoryItem in Tag, set by updateHistoryButtons.
            splitButtonBack.ContextMenuStrip = new ContextMenuStrip();
            splitButtonBack.ContextMenuStrip.ItemClicked += HistoryMenu_ItemClicked;
            splitButtonBack.ShowSplit = true;
            splitButtonForward.ContextMenuStrip = new ContextMenuStrip();
            splitButtonForward.ContextMenuStrip.ItemClicked += HistoryMenu_ItemClicked;
            splitButtonForward.ShowSplit = true;

            // The patterns are wrapped in a BindingSource so that Scalerate(string, Tuning, bool)
            // can call ResetBindings on it before selecting a pattern.
            comboBoxType.DataSource = new BindingSource(Pattern.StandardPatterns, null);
            // Index 3 is "C" in the root list that InitializeComponent fills starting from "A", so
            // C is the default root.
            comboBoxRoot.SelectedIndex = 3;
            comboBoxTuning.DataSource = Tuning.StandardTunings;
            comboBoxTuning.SelectedIndex = 0;
            textBoxTuning.Text = Tuning.StandardTunings[0].NoteString;

            // The Listen button starts disabled and is enabled after the first Scalerate; with no
            // output device it is hidden instead.
            if (MidiPlayer.GetNumOutputDevices() < 1)
            {
                buttonListen.Visible = false;
            }
        }
        #endregion //Constructors

        /// <summary>
        /// Note lengths passed to QueueNote; a note that falls on the scale root gets
        /// lastNoteDuration, and that longer value also stops the return pass in
        /// buttonListen_Click.
        /// </summary>
        private const int noteDuration = 200;
        private const int lastNoteDuration = 400;

        private const int staffStep = 10;

        private const int staffTotalPadding = 80;

        private const int staffMessageTop = 25;

        private const int keySigWidth = 30;

        private const int tabLineHeight = 15;

        /// <summary>
        /// Raised with a clicked related-chord link text (underscores trimmed) and the tuning of
        /// the current board.
        /// </summary>
        public delegate void ChordClickedDelegate(string chordName, Tuning tuning);

        public event ChordClickedDelegate ChordClicked;

        /// <summary>
        /// The last built board; it stays null until the first Scalerate, which is what CanPrint
        /// and setEnglishName test.
        /// </summary>
        private FretBoard fb = null;

        /// <summary>
        /// Holds the root text from the combo box, cut to two characters when it has a slash, so
        /// "C#/Db" becomes "C#".
        /// </summary>
        private string _rootName = null;

        /// <summary>
        /// Whether the Scalerate button should be on once playback ends: buttonListen_Click seeds
        /// it with the button's state, TurnOnScalerateButton sets it during playback and midiDone
        /// applies it.
        /// </summary>
        private bool enableScalerateButton = true;

        /// <summary>
        /// True from a Listen click until midiDone runs; while set, TurnOnScalerateButton only
        /// records its request.
        /// </summary>
        private bool midiGoing = false;

        private History<HistoryItem> history = new History<HistoryItem>(10);

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScaleratorControl));
            this.label1 = new System.Windows.Forms.Label();
            this.comboBoxRoot = new System.Windows.Forms.ComboBox();
            this.comboBoxType = new System.Windows.Forms.ComboBox();
            this.buttonScalerate = new System.Windows.Forms.Button();
            this.textBoxScaleInEnglish = new System.Windows.Forms.TextBox();
            this.textBoxTuning = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.comboBoxTuning = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tableLayoutPanelRelateds = new System.Windows.Forms.TableLayoutPanel();
            this.richTextBoxRelatedScales = new RichTextBoxEx();
            this.richTextBoxRelatedChords = new RichTextBoxEx();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.buttonListen = new System.Windows.Forms.Button();
            this.splitButtonForward = new Quaveza.SplitButton();
            this.splitButtonBack = new Quaveza.SplitButton();
            this.notationControl = new Quaveza.NotationControl();
            this.tabControl = new Quaveza.TabControl();
            this.fretboardControl = new Quaveza.FretboardControl();
            this.tableLayoutPanelRelateds.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(23, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(176, 23);
            this.label1.TabIndex = 0;
            this.label1.Text = "What scale do you want to play?";
            // 
            // comboBoxRoot
            // 
            this.comboBoxRoot.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxRoot.Items.AddRange(new object[] {
            "A",
            "A#/Bb",
            "B",
            "C",
            "C#/Db",
            "D",
            "D#/Eb",
            "E",
            "F",
            "F#/Gb",
            "G",
            "G#/Ab"});
            this.comboBoxRoot.Location = new System.Drawing.Point(199, 10);
            this.comboBoxRoot.Name = "comboBoxRoot";
            this.comboBoxRoot.Size = new System.Drawing.Size(121, 21);
            this.comboBoxRoot.TabIndex = 2;
            this.comboBoxRoot.SelectedIndexChanged += new System.EventHandler(this.comboBoxRoot_SelectedIndexChanged);
            this.comboBoxRoot.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ScaleratorControl_KeyPress);
            // 
            // comboBoxType
            // 
            this.comboBoxType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxType.Location = new System.Drawing.Point(327, 10);
            this.comboBoxType.Name = "comboBoxType";
            this.comboBoxType.Size = new System.Drawing.Size(200, 21);
            this.comboBoxType.TabIndex = 3;
            this.comboBoxType.SelectedIndexChanged += new System.EventHandler(this.comboBoxType_SelectedIndexChanged);
            this.comboBoxType.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ScaleratorControl_KeyPress);
            // 
            // buttonScalerate
            // 
            this.buttonScalerate.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonScalerate.Location = new System.Drawing.Point(535, 20);
            this.buttonScalerate.Name = "buttonScalerate";
            this.buttonScalerate.Size = new System.Drawing.Size(100, 32);
            this.buttonScalerate.TabIndex = 5;
            this.buttonScalerate.Text = "&Scalerate";
            this.buttonScalerate.Click += new System.EventHandler(this.buttonScalerate_Click);
            // 
            // textBoxScaleInEnglish
            // 
            this.textBoxScaleInEnglish.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxScaleInEnglish.BackColor = System.Drawing.SystemColors.Highlight;
            this.textBoxScaleInEnglish.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxScaleInEnglish.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxScaleInEnglish.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.textBoxScaleInEnglish.Location = new System.Drawing.Point(12, 72);
            this.textBoxScaleInEnglish.Name = "textBoxScaleInEnglish";
            this.textBoxScaleInEnglish.ReadOnly = true;
            this.textBoxScaleInEnglish.Size = new System.Drawing.Size(712, 15);
            this.textBoxScaleInEnglish.TabIndex = 21;
            this.textBoxScaleInEnglish.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // textBoxTuning
            // 
            this.textBoxTuning.Location = new System.Drawing.Point(423, 42);
            this.textBoxTuning.MaxLength = 20;
            this.textBoxTuning.Name = "textBoxTuning";
            this.textBoxTuning.Size = new System.Drawing.Size(100, 20);
            this.textBoxTuning.TabIndex = 19;
            this.textBoxTuning.Text = "EADGBE";
            this.textBoxTuning.TextChanged += new System.EventHandler(this.textBoxTuning_TextChanged);
            this.textBoxTuning.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ScaleratorControl_KeyPress);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(23, 42);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(160, 23);
            this.label2.TabIndex = 22;
            this.label2.Text = "How is your instrument tuned?";
            // 
            // comboBoxTuning
            // 
            this.comboBoxTuning.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxTuning.Location = new System.Drawing.Point(199, 42);
            this.comboBoxTuning.Name = "comboBoxTuning";
            this.comboBoxTuning.Size = new System.Drawing.Size(144, 21);
            this.comboBoxTuning.TabIndex = 18;
            this.comboBoxTuning.SelectedIndexChanged += new System.EventHandler(this.comboBoxTuning_SelectedIndexChanged);
            this.comboBoxTuning.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ScaleratorControl_KeyPress);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(343, 42);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(80, 23);
            this.label3.TabIndex = 23;
            this.label3.Text = "or customize:";
            // 
            // tableLayoutPanelRelateds
            // 
            this.tableLayoutPanelRelateds.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanelRelateds.ColumnCount = 2;
            this.tableLayoutPanelRelateds.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelRelateds.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelRelateds.Controls.Add(this.richTextBoxRelatedScales, 1, 1);
            this.tableLayoutPanelRelateds.Controls.Add(this.richTextBoxRelatedChords, 0, 1);
            this.tableLayoutPanelRelateds.Controls.Add(this.label5, 1, 0);
            this.tableLayoutPanelRelateds.Controls.Add(this.label4, 0, 0);
            this.tableLayoutPanelRelateds.Location = new System.Drawing.Point(3, 546);
            this.tableLayoutPanelRelateds.Name = "tableLayoutPanelRelateds";
            this.tableLayoutPanelRelateds.RowCount = 2;
            this.tableLayoutPanelRelateds.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 15F));
            this.tableLayoutPanelRelateds.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelRelateds.Size = new System.Drawing.Size(730, 104);
            this.tableLayoutPanelRelateds.TabIndex = 24;
            // 
            // richTextBoxRelatedScales
            // 
            this.richTextBoxRelatedScales.BackColor = System.Drawing.SystemColors.Window;
            this.richTextBoxRelatedScales.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBoxRelatedScales.Cursor = System.Windows.Forms.Cursors.Default;
            this.richTextBoxRelatedScales.DetectUrls = false;
            this.richTextBoxRelatedScales.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richTextBoxRelatedScales.Location = new System.Drawing.Point(368, 18);
            this.richTextBoxRelatedScales.Name = "richTextBoxRelatedScales";
            this.richTextBoxRelatedScales.ReadOnly = true;
            this.richTextBoxRelatedScales.Size = new System.Drawing.Size(359, 83);
            this.richTextBoxRelatedScales.TabIndex = 3;
            this.richTextBoxRelatedScales.Text = "Related scales will be listed here.";
            this.richTextBoxRelatedScales.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.richTextBoxRelatedScales_LinkClicked);
            // 
            // richTextBoxRelatedChords
            // 
            this.richTextBoxRelatedChords.BackColor = System.Drawing.SystemColors.Window;
            this.richTextBoxRelatedChords.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBoxRelatedChords.Cursor = System.Windows.Forms.Cursors.Default;
            this.richTextBoxRelatedChords.DetectUrls = false;
            this.richTextBoxRelatedChords.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richTextBoxRelatedChords.Location = new System.Drawing.Point(3, 18);
            this.richTextBoxRelatedChords.Name = "richTextBoxRelatedChords";
            this.richTextBoxRelatedChords.ReadOnly = true;
            this.richTextBoxRelatedChords.Size = new System.Drawing.Size(359, 83);
            this.richTextBoxRelatedChords.TabIndex = 2;
            this.richTextBoxRelatedChords.Text = "Related chords will be listed here.";
            this.richTextBoxRelatedChords.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.richTextBoxRelatedChords_LinkClicked);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(368, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(359, 15);
            this.label5.TabIndex = 1;
            this.label5.Text = "Related scales";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(3, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(359, 15);
            this.label4.TabIndex = 0;
            this.label4.Text = "Related chords";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // buttonListen
            // 
            this.buttonListen.Enabled = false;
            this.buttonListen.Image = ((System.Drawing.Image)(resources.GetObject("buttonListen.Image")));
            this.buttonListen.Location = new System.Drawing.Point(641, 43);
            this.buttonListen.Name = "buttonListen";
            this.buttonListen.Size = new System.Drawing.Size(84, 23);
            this.buttonListen.TabIndex = 25;
            this.buttonListen.Text = "&Listen";
            this.buttonListen.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.buttonListen.UseVisualStyleBackColor = true;
            this.buttonListen.Click += new System.EventHandler(this.buttonListen_Click);
            // 
            // splitButtonForward
            // 
            this.splitButtonForward.AutoSize = true;
            this.splitButtonForward.Enabled = false;
            this.splitButtonForward.Image = ((System.Drawing.Image)(resources.GetObject("splitButtonForward.Image")));
            this.splitButtonForward.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.splitButtonForward.Location = new System.Drawing.Point(686, 3);
            this.splitButtonForward.Name = "splitButtonForward";
            this.splitButtonForward.Size = new System.Drawing.Size(39, 28);
            this.splitButtonForward.TabIndex = 27;
            this.splitButtonForward.UseVisualStyleBackColor = true;
            this.splitButtonForward.Click += new System.EventHandler(this.splitButtonForward_Click);
            // 
            // splitButtonBack
            // 
            this.splitButtonBack.AutoSize = true;
            this.splitButtonBack.Enabled = false;
            this.splitButtonBack.Image = ((System.Drawing.Image)(resources.GetObject("splitButtonBack.Image")));
            this.splitButtonBack.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.splitButtonBack.Location = new System.Drawing.Point(641, 3);
            this.splitButtonBack.Name = "splitButtonBack";
            this.splitButtonBack.Size = new System.Drawing.Size(39, 28);
            this.splitButtonBack.TabIndex = 26;
            this.splitButtonBack.UseVisualStyleBackColor = true;
            this.splitButtonBack.Click += new System.EventHandler(this.splitButtonBack_Click);
            // 
            // notationControl
            // 
            this.notationControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.notationControl.HighlightedNote = null;
            this.notationControl.Location = new System.Drawing.Point(12, 407);
            this.notationControl.Name = "notationControl";
            this.notationControl.Size = new System.Drawing.Size(712, 139);
            this.notationControl.TabIndex = 13;
            // 
            // tabControl
            // 
            this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl.HighlightedNote = null;
            this.tabControl.Location = new System.Drawing.Point(12, 297);
            this.tabControl.Name = "tabControl";
            this.tabControl.Size = new System.Drawing.Size(712, 110);
            this.tabControl.TabIndex = 12;
            // 
            // fretboardControl
            // 
            this.fretboardControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.fretboardControl.Fb = null;
            this.fretboardControl.HighlightedNote = null;
            this.fretboardControl.HoveredNoteNums = ((System.Collections.Generic.List<int>)(resources.GetObject("fretboardControl.HoveredNoteNums")));
            this.fretboardControl.Lefty = false;
            this.fretboardControl.Location = new System.Drawing.Point(12, 87);
            this.fretboardControl.Name = "fretboardControl";
            this.fretboardControl.Size = new System.Drawing.Size(712, 210);
            this.fretboardControl.TabIndex = 10;
            // 
            // ScaleratorControl
            // 
            this.Controls.Add(this.splitButtonForward);
            this.Controls.Add(this.splitButtonBack);
            this.Controls.Add(this.buttonListen);
            this.Controls.Add(this.notationControl);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.fretboardControl);
            this.Controls.Add(this.tableLayoutPanelRelateds);
            this.Controls.Add(this.textBoxScaleInEnglish);
            this.Controls.Add(this.textBoxTuning);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.comboBoxTuning);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.comboBoxType);
            this.Controls.Add(this.buttonScalerate);
            this.Controls.Add(this.comboBoxRoot);
            this.Controls.Add(this.label1);
            this.Name = "ScaleratorControl";
            this.Size = new System.Drawing.Size(736, 650);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ScaleratorControl_KeyPress);
            this.tableLayoutPanelRelateds.ResumeLayout(false);
            this.tableLayoutPanelRelateds.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox comboBoxRoot;
        private System.Windows.Forms.ComboBox comboBoxType;
        private System.Windows.Forms.Button buttonScalerate;
        private FretboardControl fretboardControl;
        private TabControl tabControl;
        private System.Windows.Forms.TextBox textBoxScaleInEnglish;
        private System.Windows.Forms.TextBox textBoxTuning;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox comboBoxTuning;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelRelateds;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private RichTextBoxEx richTextBoxRelatedChords;
        private RichTextBoxEx richTextBoxRelatedScales;
        private NotationControl notationControl;
        private System.Windows.Forms.Button buttonListen;
        private System.Windows.Forms.Label label3;
        private SplitButton splitButtonForward;
        private SplitButton splitButtonBack;
        #endregion

        #region Methods
        /// <summary>
        /// Public entry point; every call adds a history entry.
        /// </summary>
        public void Scalerate(string scaleName, Tuning tuning)
        {
            Scalerate(scaleName, tuning, true);
        }

        /// <summary>
        /// The name is split on whitespace into at most two parts, root and pattern, so "A Natural
        /// Minor" gives "A" and "Natural Minor". The root number is used directly as the position
        /// in the root list.
        /// </summary>
        private void Scalerate(string scaleName, Tuning tuning, bool withHistory)
        {
            //Try to find the scale in the lists
            string[] nameParts = scaleName.Split(null, 2);
            comboBoxRoot.SelectedIndex = Util.NoteNameToNum(nameParts[0]);
            ((BindingSource)comboBoxType.DataSource).ResetBindings(true);
            comboBoxType.SelectedItem = Pattern.GetByName(nameParts[1]);
            // A null tuning, as passed for a related-scale link, leaves the tuning controls as
            // they are.
            if (tuning != null) 
            {
                if (Array.IndexOf<Tuning>(Tuning.StandardTunings, tuning) != -1)
                {
                    comboBoxTuning.SelectedItem = tuning;
                }
                else
                {
                    // The last entry stands for a custom tuning, whose notes come from the text
                    // box.
                    comboBoxTuning.SelectedIndex = comboBoxTuning.Items.Count - 1;
                }
                textBoxTuning.Text = tuning.NoteString;
            }

            // This reads the selections made above back from the controls, so they must be set
            // first.
            Scalerate(withHistory);
        }

        /// <summary>
        /// Replays a history entry without recording it again. Root holds the full combo text such
        /// as "C#/Db", because Scalerate(bool) stores it before trimming, so it is cut to two
        /// characters here.
        /// </summary>
        private void Scalerate(HistoryItem hi)
        {
            string rootname = hi.Root;
            if (rootname.Contains("/"))
            {
                rootname = rootname.Substring(0, 2);
            }
            comboBoxRoot.SelectedIndex = Util.NoteNameToNum(rootname);
            comboBoxType.SelectedItem = hi.Pattern;
            // A tuning not in the standard list is shown as the custom entry, as in the other
            // overload.
            if (Array.IndexOf<Tuning>(Tuning.StandardTunings, hi.Tuning) != -1)
            {
                comboBoxTuning.SelectedItem = hi.Tuning;
            }
            else
            {
                comboBoxTuning.SelectedIndex = comboBoxTuning.Items.Count - 1;
            }
            textBoxTuning.Text = hi.Tuning.NoteString;

            Scalerate(false);
        }

        public bool Lefty
        {
            // Reports false while fretboardControl is null; the setter refreshes the caption so
            // that it shows or drops " - Left Handed".
            get { return fretboardControl != null && fretboardControl.Lefty; }
            set
            {
                if (fretboardControl != null)
                {
                    fretboardControl.Lefty = value;
                    setEnglishName();
                }
            }
        }

        /// <summary>
        /// Tooltip hover callback for the related-chord list: myData is the chord's list of note
        /// numbers, and null clears the hovered notes.
        /// </summary>
        private void hoverFunc(RichTextBoxEx.ToolTipDesc tip, Object myData)
        {
            if (myData == null)
            {
                fretboardControl.HoveredNoteNums = new List<int>();
                return;
            }

            fretboardControl.HoveredNoteNums = (List<int>) myData;
        }

        /// <summary>
        /// The builder used by all paths. It records history before trimming the root name, so
        /// entries keep the displayed text. It refreshes the history buttons even without a new
        /// entry so that back and forward navigation shows the new position.
        /// </summary>
        private void Scalerate(bool withHistory)
        {
            // SelectedTuning may show an error and fall back to the first standard tuning when
            // custom text fails to parse.
            fb = new FretBoard(22, SelectedTuning);
            _rootName = comboBoxRoot.SelectedItem.ToString();
            Pattern patternType = (Pattern)comboBoxType.SelectedItem;

            if (withHistory)
            {
                history.Add(new HistoryItem(SelectedTuning, _rootName, patternType));
            }
            updateHistoryButtons();

            if (_rootName.IndexOf("/") != -1)
            {
                _rootName = _rootName.Substring(0, 2);
            }

            // The scale must be computed on the board before any view receives it.
            fb.scalerate(_rootName, patternType);
            fretboardControl.Scalerated(fb);
            tabControl.Scalerated(fb, fretboardControl);
            notationControl.Scalerated(fb, fretboardControl);
            // The button stays off until a root, pattern or tuning change calls
            // TurnOnScalerateButton.
            buttonScalerate.Enabled = false;
            buttonListen.Enabled = true;
            
            //harmonization
            Scale.ContainedChord[] ccs = fb.scale.FindChords();
            // Each contained chord becomes a link whose tooltip lists its notes spelled with the
            // scale's accidental, and whose hover data highlights those notes on the fretboard.
            richTextBoxRelatedChords.Clear();
            richTextBoxRelatedChords.ClearToolTips();
            RichTextBoxEx.RelatedItem[] relatedItems = new RichTextBoxEx.RelatedItem[ccs.Length];
            for (int i = 0; i < ccs.Length; i++)
            {
                StringBuilder sb = new StringBuilder(ccs[i].Name);
                sb.Append(" - Notes: ");
                string separator = "";
                foreach (int noteNum in ccs[i].NoteNums)
                {
                    sb.Append(separator);
                    sb.Append(Util.NoteNumToName(noteNum, fb.scale.accidental));
                    separator = ", ";
                }
                relatedItems[i] = new RichTextBoxEx.RelatedItem(ccs[i].Name, sb.ToString(),
                    hoverFunc, new List<int>(ccs[i].NoteNums));
            }
            // The bool returned by each Fill call is passed into the next call on the same box,
            // chaining the sections.
            bool pendingReturn = richTextBoxRelatedChords
                .FillRelatedListWithTooltips("Contained in this scale", relatedItems, false, 12);
            string[] otherSimChords = fb.scale.CommonlyPlayedChords;
            richTextBoxRelatedChords.FillRelatedList("Often played with this scale",
                otherSimChords, pendingReturn, 12);

            //modulation
            richTextBoxRelatedScales.Clear();
            richTextBoxRelatedScales.ClearToolTips();

            string[] otherNames = fb.scale.OtherNames;
            pendingReturn = richTextBoxRelatedScales
                .FillRelatedList("Other names for this scale", otherNames, false);

            // Adds one section per key of the similarly named scales, titled "Other <key> scales".
            Dictionary<string, string[]> simNames = fb.scale.GetSimilarlyNamedScales();
            foreach (KeyValuePair<string, string[]> kvp in simNames)
            {
                pendingReturn = richTextBoxRelatedScales
                    .FillRelatedList(String.Format("Other {0} scales", kvp.Key),
                        kvp.Value, pendingReturn);
            }

            //Finish the harmonization section
            richTextBoxRelatedChords.AppendText("\n");

            //Add the English interpretation
            setEnglishName();
        }

        private void setEnglishName()
        {
            // Guards let the Lefty setter run before the first Scalerate, or while the text box is
            // not yet created.
            if (textBoxScaleInEnglish != null && fb != null)
            {
                textBoxScaleInEnglish.Text = String.Format("{0} ({1} Tuning){2}",
                    fb.scale.ToString(), fb.TuningName, Lefty ? " - Left Handed" : "");
            }
        }

        /// <summary>
        /// For the custom entry, a tuning is built from the text box. On failure the user is told,
        /// both controls are reset to the first standard tuning, and that tuning is returned. The
        /// setter selects the matching standard entry, or the custom one otherwise.
        /// </summary>
        public Tuning SelectedTuning
        {
            get
            {
                Tuning ret = (Tuning)comboBoxTuning.SelectedItem;
                if (ret.IsCustom)
                {
                    try
                    {
                        ret = Tuning.GetOrCreate(textBoxTuning.Text);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message + " Using standard tuning.",
                            "Quaveza Toolbox Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        comboBoxTuning.SelectedIndex = 0;
                        textBoxTuning.Text = Tuning.StandardTunings[0].NoteString;
                        return Tuning.StandardTunings[0];
                    }
                }
                return ret;
            }
            set
            {
                if (Array.IndexOf<Tuning>(Tuning.StandardTunings, value) != -1)
                {
                    comboBoxTuning.SelectedItem = value;
                }
                else
                {
                    comboBoxTuning.SelectedIndex = comboBoxTuning.Items.Count - 1;
                }
                textBoxTuning.Text = value.NoteString;
            }
        }

        private void buttonScalerate_Click(object sender, EventArgs e)
        {
            Scalerate(true);
        }

        private void comboBoxTuning_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The check for focus limits this to user changes, so a selection set from code does
            // not overwrite the text box. Choosing the custom entry moves focus to the text with
            // it selected.
            if (comboBoxTuning.Focused)
            {
                if (comboBoxTuning.SelectedIndex == Tuning.StandardTunings.Length - 1)
                {
                    textBoxTuning.SelectAll();
                    textBoxTuning.Focus();
                }
                else
                {
                    textBoxTuning.Text = ((Tuning)comboBoxTuning.SelectedItem).NoteString;
                }
            }
            TurnOnScalerateButton();
        }

        private void textBoxTuning_TextChanged(object sender, EventArgs e)
        {
            // Typing selects the matching combo entry. Because the combo box is not focused then,
            // its handler does not write the text back.
            if (textBoxTuning.Focused)
            {
                comboBoxTuning.SelectedIndex = Tuning.NoteStringToIndex(textBoxTuning.Text);
            }
            TurnOnScalerateButton();
        }

        /// <summary>
        /// During playback the button is held off, so the request is saved for midiDone.
        /// </summary>
        private void TurnOnScalerateButton()
        {
            if (midiGoing)
            {
                enableScalerateButton = true;
            }
            else
            {
                buttonScalerate.Enabled = true;
            }
        }

        private void upDownCapo_ValueChanged(object sender, EventArgs e)
		{
            TurnOnScalerateButton();
        }
        #endregion //Methods

        private void comboBoxRoot_SelectedIndexChanged(object sender, EventArgs e)
        {
            TurnOnScalerateButton();
        }

        private void comboBoxType_SelectedIndexChanged(object sender, EventArgs e)
        {
            TurnOnScalerateButton();
        }

        #region Harmonization
        private void richTextBoxRelatedChords_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            if (ChordClicked != null)
            {
                // Uses the board's tuning, not the combo boxes, which may have changed since the
                // last Scalerate.
                ChordClicked(e.LinkText.Trim('_'), fb.Tuning);
            }
        }
        #endregion // Harmonization

        private void richTextBoxRelatedScales_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            // A null tuning keeps the current tuning; the new scale is added to history.
            Scalerate(e.LinkText, null);
        }

        private void ScaleratorControl_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter or Return in any wired control acts like a Scalerate click.
            if (e.KeyChar == '\n' || e.KeyChar == '\r')
            {
                buttonScalerate.PerformClick();
            }
        }

        private bool noteStarted(MidiPlayer.MidiNote note, object userData)
        {
            // The player calls this per note; BeginInvoke moves the highlight onto the UI thread.
            // userData is the FretLocation given to QueueNote.
            this.BeginInvoke((MethodInvoker) delegate { 
                FretLocation loc = (FretLocation) userData;
                fretboardControl.HighlightedNote = loc;
                tabControl.HighlightedNote = loc;
                notationControl.HighlightedNote = loc;
            });
            return true;
        }

        private void midiDone()
        {
            midiGoing = false;
            // Clears every highlight. The button is turned on if it already was on or if a change
            // was recorded.
            this.BeginInvoke((MethodInvoker)delegate {
                // Restores the state saved when playback started, together with any change
                // TurnOnScalerateButton recorded during playback or made directly since it ended.
                buttonScalerate.Enabled = buttonScalerate.Enabled || enableScalerateButton;
                fretboardControl.HighlightedNote = null;
                tabControl.HighlightedNote = null;
                notationControl.HighlightedNote = null;
            });
        }

        private void buttonListen_Click(object sender, EventArgs e)
        {
            MidiPlayer midip = MidiPlayer.Instance;

            midiGoing = true;
            // Saves the button state so that midiDone can restore it.
            enableScalerateButton = buttonScalerate.Enabled;
            buttonScalerate.Enabled = false;

            // The scale's direction sets the step; 1 plays OnNotes from the first, and any other
            // value plays from the last.
            int step = (int)(fretboardControl.Fb.scale.Dir);
            bool noEnd = false;
            int i;
            for (i = (step == 1) ? 0 : fretboardControl.OnNotes.Length - 1;
                i >= 0 && i < fretboardControl.OnNotes.Length;
                i += step)
            {
                FretLocation fl = fretboardControl.OnNotes[i];
                int dur = noteDuration;
                // noEnd ends up true only if the last note queued is the root.
                noEnd = fl.GetNoteNum(fb.Tuning) == fb.scale.RootNum;
                if (noEnd)
                {
                    dur = lastNoteDuration;
                }

                midip.QueueNote(fl.GetMidiNoteNum(fb.Tuning), dur,
                    fb.Tuning.MidiProgram, noteStarted, null, fl);
            }
            // If the run did not end on the root, it turns back. After the loop i is one past the
            // end, so stepping twice skips both that index and the repeated last note. For five
            // notes stepping by 1 the loop ends at i = 5, and the return starts at 3 and goes
            // down, stopping after the first root note, which gets the longer duration.
            if (!noEnd)
            {
                int dur = noteDuration;
                step = -step;
                for (i += step * 2;
                    i >= 0 && i < fretboardControl.OnNotes.Length && dur == noteDuration;
                    i += step)
                {
                    FretLocation fl = fretboardControl.OnNotes[i];
                    if (fl.GetNoteNum(fb.Tuning) == fb.scale.RootNum)
                    {
                        dur = lastNoteDuration;
                    }
                    midip.QueueNote(fl.GetMidiNoteNum(fb.Tuning), dur,
                        fb.Tuning.MidiProgram, noteStarted, null, fl);
                }
            }

            // Queued after every note, so midiDone runs when playback finishes.
            midip.QueueCallback(midiDone);
        }

        public bool CanPrint
        {
            get
            {
                return (fb != null);
            }
        }

        /// <summary>
        /// The dialog and the document are both disposed whether or not the user prints.
        /// </summary>
        public void Print()
        {
            ScalePrinter doc = new ScalePrinter(
                fretboardControl, tabControl, notationControl,
                textBoxScaleInEnglish.Text);

            PrintDialog dialog = new PrintDialog();
            dialog.Document = doc;
            dialog.AllowSomePages = true;

            // If the result is Ok then print the document.
            if (DialogResult.OK == dialog.ShowDialog())
            {
                doc.Print();
            }
            dialog.Dispose();
            doc.Dispose();
        }

        public void PrintPreview()
        {
            ScalePrinter doc = new ScalePrinter(
                fretboardControl, tabControl, notationControl,
                textBoxScaleInEnglish.Text);

            PrintPreviewDialog dialog = new PrintPreviewDialog();
            dialog.Document = doc;
            // The preview opens with the same bounds as this control.
            dialog.Bounds = this.Bounds;
            dialog.ShowDialog(this);
            dialog.Dispose();
            doc.Dispose();
        }

        private void splitButtonBack_Click(object sender, EventArgs e)
        {
            // A null item means there is nothing in that direction, and nothing is shown.
            HistoryItem hi = history.Back();
            if (hi != null)
            {
                Scalerate(hi);
            }
        }

        private void splitButtonForward_Click(object sender, EventArgs e)
        {
            HistoryItem hi = history.Forward();
            if (hi != null)
            {
                Scalerate(hi);
            }
        }

        /// <summary>
        /// Rebuilds both menus from Past and Future on every call; each item's Tag holds its entry
        /// for HistoryMenu_ItemClicked.
        /// </summary>
        private void updateHistoryButtons()
        {
            splitButtonBack.Enabled = history.CanGoBack;
            splitButtonBack.ContextMenuStrip.Items.Clear();
            foreach (HistoryItem hi in history.Past)
            {
                ToolStripItem tsi = 
                    splitButtonBack.ContextMenuStrip.Items.Add(hi.ToString());
                tsi.Tag = hi;
            }

            splitButtonForward.Enabled = history.CanGoForward;
            splitButtonForward.ContextMenuStrip.Items.Clear();
            foreach (HistoryItem hi in history.Future)
            {
                ToolStripItem tsi =
                    splitButtonForward.ContextMenuStrip.Items.Add(hi.ToString());
                tsi.Tag = hi;
            }
        }

        private void HistoryMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            HistoryItem hi = (HistoryItem) e.ClickedItem.Tag;
            if (hi != null)
            {
                // Moves the history position to the chosen entry, then shows it without adding a
                // new one.
                history.MoveTo(hi);
                Scalerate(hi);
            }
        }

        /// <summary>
        /// One remembered selection: the tuning, the untrimmed root text as shown in the combo box,
        /// and the pattern.
        /// </summary>
        private class HistoryItem
        {
            public Tuning Tuning;
            public Pattern Pattern;
            public string Root;

            public HistoryItem(Tuning tuning, string root, Pattern pattern)
            {
                this.Tuning = tuning;
                this.Pattern = pattern;
                this.Root = root;
            }

            /// <summary>
            /// Gives "Root Pattern", with ", &lt;tuning&gt; tuning" appended only when the tuning
            /// differs from the first standard one.
            /// </summary>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder(
                    String.Format("{0} {1}", Root, Pattern.Name));
                if (Tuning != Tuning.StandardTunings[0])
                {
                        sb.AppendFormat(", {0} tuning", Tuning.ToString());
                }
                return sb.ToString();
            }
        }
    }
}
