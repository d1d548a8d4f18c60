/*
 * Turns a game package file into loose files on disk. Each stored file is extracted as raw or
 * decompressed bytes. Depending on its extension, its frames are saved as images, its sound is
 * converted to WAV, its program is listed as code or as game text, or a text resource is saved as
 * a text file. Profile radio buttons preset the option check boxes, and only the Custom profile
 * lets the user change them. A run happens synchronously on the UI thread inside the Start click,
 * pumping messages after each stored file so the form can still be closed. Two flags link the
 * handlers: _running blocks re-entry and option changes during a run, and _cancel, set from the
 * closing prompt, stops the loop and closes the form afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Windows.Forms;
using Norvelio.SGS.ANM;
using Norvelio.SGS.DAT;
using Norvelio.SGS.PCM;
using Norvelio.SGS.Text;
using Norvelio.SGS.WIN;
using Version = Norvelio.SGS.Version;

namespace DecomposeSGS
{
	public class MainForm : Form
	{
		/// <summary>
		/// One log list entry. The exception is optional and is shown only on double-click, while
		/// ToString supplies the message the ListBox displays.
		/// </summary>
		private class LogItem
		{
			public string Message;
			public Exception Exception;
			public LogItem(string message, Exception exception)
			{
				this.Message = message;
				this.Exception = exception;
			}
			public override string ToString()
			{
				return this.Message;
			}
		}

		private StatusStrip statusBar;
		private Panel pnlBodyFill;
		private Panel pnlBodyBottom;
		private Panel pnlBodyRight;
		private Panel pnlBodyTop;
		private Panel pnlBodyLeft;
		private Panel pnlOptionsBottom;
		private Panel pnlPath;
		private Panel pnlPathRight;
		private Button btnSelectPath;
		private Label lblPath;
		private Panel pnlPathBottom;
		private TextBox txtPath;
		private Panel pnlPathTop;
        private GroupBox grpOptions;
        private ListBox lstLog;
        private Panel pnlOptionsLeft;
		private Panel pnlProfiles;
		private RadioButton optProfileCustom;
		private RadioButton optProfileExportGameText;
		private RadioButton optProfileExportGraphicsOnly;
		private RadioButton optProfileExportGraphicsAndSounds;
		private RadioButton optProfileExtractOnly;
		private RadioButton optProfileExtractAndDecompress;
		private Label lblProfile;
		private Panel pnlOptionsSpacing1;
		private Panel pnlOptionsMiddle;
		private Label lblOptionsSpacing;
		private Panel pnlOptionsSpacing3;
		private Panel pnlOptionsSpacing2;
		private Panel pnlOptionsSpacing4;
		private CheckBox chkOptionDecompress;
		private CheckBox chkOptionExtractOther;
		private CheckBox chkOptionExtractWIN;
		private CheckBox chkOptionExtractPCM;
		private CheckBox chkOptionExtractANM;
		private CheckBox chkOptionExportCode;
		private CheckBox chkOptionExportSound;
		private CheckBox chkOptionExportGraphics;
		private CheckBox chkOptionExportGameText;
		private CheckBox chkOptionExportGameTextWithGraphicsChanges;
		private Panel pnlControls;
		private Panel pnlControlsRight;
		private Button btnStart;
		private OpenFileDialog openFileDialog;
		private ToolStripProgressBar progressBar;
		private ToolStripStatusLabel lblStatus;
		private Panel pnlOptionsRight;
		private ComboBox cboVersion;
		private Label lblVersion;
		private Panel pnlOptionsSpacing5;
		private Panel pnlOptionsSpacing6;
		/// <summary>
		/// True only while btnStart_Click is inside Process. Handlers check it because
		/// Application.DoEvents in the processing loop can dispatch UI events in the middle of a
		/// run.
		/// </summary>
		private volatile bool _running;
		/// <summary>
		/// Set once the user confirms closing during a run and never cleared. Process stops after
		/// the current stored file, and btnStart_Click then closes the form instead of re-enabling
		/// the controls.
		/// </summary>
		private volatile bool _cancel;
		private Panel pnlGraphicsFormat;
		private ComboBox cboGraphicsFormat;
		private Label lblGraphicsFormat;
		private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Docked children are laid out from the last one added to the first, so in each container
        /// the control added last takes the outer edge. For example, lblPath, added last to
        /// pnlBodyFill, sits on top, and lstLog, added first with Fill, takes the space left below
        /// the Start panel. Start, the middle option panel and the graphics format panel begin
        /// disabled and are enabled by the path, profile and export graphics handlers. Each version
        /// item begins with the number that GetVersion parses.
        /// </summary>
        private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.statusBar = new System.Windows.Forms.StatusStrip();
			this.progressBar = new System.Windows.Forms.ToolStripProgressBar();
			this.lblStatus = new System.Windows.Forms.ToolStripStatusLabel();
			this.pnlBodyFill = new System.Windows.Forms.Panel();
			this.lstLog = new System.Windows.Forms.ListBox();
			this.pnlControls = new System.Windows.Forms.Panel();
			this.pnlControlsRight = new System.Windows.Forms.Panel();
			this.btnStart = new System.Windows.Forms.Button();
			this.pnlOptionsBottom = new System.Windows.Forms.Panel();
			this.grpOptions = new System.Windows.Forms.GroupBox();
			this.pnlOptionsRight = new System.Windows.Forms.Panel();
			this.pnlGraphicsFormat = new System.Windows.Forms.Panel();
			this.cboGraphicsFormat = new System.Windows.Forms.ComboBox();
			this.lblGraphicsFormat = new System.Windows.Forms.Label();
			this.pnlOptionsSpacing6 = new System.Windows.Forms.Panel();
			this.cboVersion = new System.Windows.Forms.ComboBox();
			this.lblVersion = new System.Windows.Forms.Label();
			this.pnlOptionsSpacing5 = new System.Windows.Forms.Panel();
			this.pnlOptionsMiddle = new System.Windows.Forms.Panel();
			this.chkOptionExportGameTextWithGraphicsChanges = new System.Windows.Forms.CheckBox();
			this.chkOptionExportGameText = new System.Windows.Forms.CheckBox();
			this.pnlOptionsSpacing4 = new System.Windows.Forms.Panel();
			this.chkOptionExportCode = new System.Windows.Forms.CheckBox();
			this.chkOptionExportSound = new System.Windows.Forms.CheckBox();
			this.chkOptionExportGraphics = new System.Windows.Forms.CheckBox();
			this.pnlOptionsSpacing3 = new System.Windows.Forms.Panel();
			this.chkOptionExtractOther = new System.Windows.Forms.CheckBox();
			this.chkOptionExtractWIN = new System.Windows.Forms.CheckBox();
			this.chkOptionExtractPCM = new System.Windows.Forms.CheckBox();
			this.chkOptionExtractANM = new System.Windows.Forms.CheckBox();
			this.pnlOptionsSpacing2 = new System.Windows.Forms.Panel();
			this.chkOptionDecompress = new System.Windows.Forms.CheckBox();
			this.lblOptionsSpacing = new System.Windows.Forms.Label();
			this.pnlOptionsSpacing1 = new System.Windows.Forms.Panel();
			this.pnlOptionsLeft = new System.Windows.Forms.Panel();
			this.pnlProfiles = new System.Windows.Forms.Panel();
			this.optProfileCustom = new System.Windows.Forms.RadioButton();
			this.optProfileExportGameText = new System.Windows.Forms.RadioButton();
			this.optProfileExportGraphicsOnly = new System.Windows.Forms.RadioButton();
			this.optProfileExportGraphicsAndSounds = new System.Windows.Forms.RadioButton();
			this.optProfileExtractOnly = new System.Windows.Forms.RadioButton();
			this.optProfileExtractAndDecompress = new System.Windows.Forms.RadioButton();
			this.lblProfile = new System.Windows.Forms.Label();
			this.pnlPath = new System.Windows.Forms.Panel();
			this.pnlPathBottom = new System.Windows.Forms.Panel();
			this.txtPath = new System.Windows.Forms.TextBox();
			this.pnlPathTop = new System.Windows.Forms.Panel();
			this.pnlPathRight = new System.Windows.Forms.Panel();
			this.btnSelectPath = new System.Windows.Forms.Button();
			this.lblPath = new System.Windows.Forms.Label();
			this.pnlBodyBottom = new System.Windows.Forms.Panel();
			this.pnlBodyRight = new System.Windows.Forms.Panel();
			this.pnlBodyTop = new System.Windows.Forms.Panel();
			this.pnlBodyLeft = new System.Windows.Forms.Panel();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.statusBar.SuspendLayout();
			this.pnlBodyFill.SuspendLayout();
			this.pnlControls.SuspendLayout();
			this.pnlControlsRight.SuspendLayout();
			this.grpOptions.SuspendLayout();
			this.pnlOptionsRight.SuspendLayout();
			this.pnlGraphicsFormat.SuspendLayout();
			this.pnlOptionsMiddle.SuspendLayout();
			this.pnlOptionsLeft.SuspendLayout();
			this.pnlProfiles.SuspendLayout();
			this.pnlPath.SuspendLayout();
			this.pnlPathRight.SuspendLayout();
			this.SuspendLayout();
			// 
			// statusBar
			// 
			this.statusBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.progressBar,
            this.lblStatus});
			this.statusBar.Location = new System.Drawing.Point(0, 540);
			this.statusBar.Name = "statusBar";
			this.statusBar.Size = new System.Drawing.Size(784, 22);
			this.statusBar.TabIndex = 0;
			// 
			// progressBar
			// 
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(100, 16);
			this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
			this.progressBar.Visible = false;
			// 
			// lblStatus
			// 
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(769, 17);
			this.lblStatus.Spring = true;
			this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// pnlBodyFill
			// 
			this.pnlBodyFill.Controls.Add(this.lstLog);
			this.pnlBodyFill.Controls.Add(this.pnlControls);
			this.pnlBodyFill.Controls.Add(this.pnlOptionsBottom);
			this.pnlBodyFill.Controls.Add(this.grpOptions);
			this.pnlBodyFill.Controls.Add(this.pnlPath);
			this.pnlBodyFill.Controls.Add(this.lblPath);
			this.pnlBodyFill.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlBodyFill.Location = new System.Drawing.Point(12, 12);
			this.pnlBodyFill.Name = "pnlBodyFill";
			this.pnlBodyFill.Size = new System.Drawing.Size(760, 516);
			this.pnlBodyFill.TabIndex = 3;
			// 
			// lstLog
			// 
			this.lstLog.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lstLog.IntegralHeight = false;
			this.lstLog.Location = new System.Drawing.Point(0, 342);
			this.lstLog.Name = "lstLog";
			this.lstLog.Size = new System.Drawing.Size(760, 174);
			this.lstLog.TabIndex = 20;
			this.lstLog.DoubleClick += new System.EventHandler(this.lstLog_DoubleClick);
			// 
			// pnlControls
			// 
			this.pnlControls.Controls.Add(this.pnlControlsRight);
			this.pnlControls.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlControls.Location = new System.Drawing.Point(0, 307);
			this.pnlControls.Name = "pnlControls";
			this.pnlControls.Size = new System.Drawing.Size(760, 35);
			this.pnlControls.TabIndex = 1;
			// 
			// pnlControlsRight
			// 
			this.pnlControlsRight.Controls.Add(this.btnStart);
			this.pnlControlsRight.Dock = System.Windows.Forms.DockStyle.Right;
			this.pnlControlsRight.Location = new System.Drawing.Point(680, 0);
			this.pnlControlsRight.Name = "pnlControlsRight";
			this.pnlControlsRight.Size = new System.Drawing.Size(80, 35);
			this.pnlControlsRight.TabIndex = 1;
			// 
			// btnStart
			// 
			this.btnStart.Enabled = false;
			this.btnStart.Location = new System.Drawing.Point(0, 0);
			this.btnStart.Name = "btnStart";
			this.btnStart.Size = new System.Drawing.Size(80, 23);
			this.btnStart.TabIndex = 19;
			this.btnStart.Text = "Start";
			this.btnStart.UseMnemonic = false;
			this.btnStart.UseVisualStyleBackColor = true;
			this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
			// 
			// pnlOptionsBottom
			// 
			this.pnlOptionsBottom.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlOptionsBottom.Location = new System.Drawing.Point(0, 295);
			this.pnlOptionsBottom.Name = "pnlOptionsBottom";
			this.pnlOptionsBottom.Size = new System.Drawing.Size(760, 12);
			this.pnlOptionsBottom.TabIndex = 0;
			// 
			// grpOptions
			// 
			this.grpOptions.Controls.Add(this.pnlOptionsRight);
			this.grpOptions.Controls.Add(this.pnlOptionsSpacing5);
			this.grpOptions.Controls.Add(this.pnlOptionsMiddle);
			this.grpOptions.Controls.Add(this.pnlOptionsSpacing1);
			this.grpOptions.Controls.Add(this.pnlOptionsLeft);
			this.grpOptions.Dock = System.Windows.Forms.DockStyle.Top;
			this.grpOptions.Location = new System.Drawing.Point(0, 47);
			this.grpOptions.Name = "grpOptions";
			this.grpOptions.Padding = new System.Windows.Forms.Padding(24, 12, 24, 12);
			this.grpOptions.Size = new System.Drawing.Size(760, 248);
			this.grpOptions.TabIndex = 1;
			this.grpOptions.TabStop = false;
			this.grpOptions.Text = "Options";
			// 
			// pnlOptionsRight
			// 
			this.pnlOptionsRight.Controls.Add(this.pnlGraphicsFormat);
			this.pnlOptionsRight.Controls.Add(this.pnlOptionsSpacing6);
			this.pnlOptionsRight.Controls.Add(this.cboVersion);
			this.pnlOptionsRight.Controls.Add(this.lblVersion);
			this.pnlOptionsRight.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlOptionsRight.Location = new System.Drawing.Point(570, 25);
			this.pnlOptionsRight.MaximumSize = new System.Drawing.Size(448, 0);
			this.pnlOptionsRight.Name = "pnlOptionsRight";
			this.pnlOptionsRight.Size = new System.Drawing.Size(166, 211);
			this.pnlOptionsRight.TabIndex = 6;
			// 
			// pnlGraphicsFormat
			// 
			this.pnlGraphicsFormat.Controls.Add(this.cboGraphicsFormat);
			this.pnlGraphicsFormat.Controls.Add(this.lblGraphicsFormat);
			this.pnlGraphicsFormat.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlGraphicsFormat.Enabled = false;
			this.pnlGraphicsFormat.Location = new System.Drawing.Point(0, 100);
			this.pnlGraphicsFormat.Name = "pnlGraphicsFormat";
			this.pnlGraphicsFormat.Size = new System.Drawing.Size(166, 45);
			this.pnlGraphicsFormat.TabIndex = 6;
			// 
			// cboGraphicsFormat
			// 
			this.cboGraphicsFormat.Dock = System.Windows.Forms.DockStyle.Top;
			this.cboGraphicsFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboGraphicsFormat.Items.AddRange(new object[] {
            ".BMP",
            ".GIF",
            ".PNG"});
			this.cboGraphicsFormat.Location = new System.Drawing.Point(0, 15);
			this.cboGraphicsFormat.Name = "cboGraphicsFormat";
			this.cboGraphicsFormat.Size = new System.Drawing.Size(166, 21);
			this.cboGraphicsFormat.TabIndex = 18;
			// 
			// lblGraphicsFormat
			// 
			this.lblGraphicsFormat.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblGraphicsFormat.Location = new System.Drawing.Point(0, 0);
			this.lblGraphicsFormat.Name = "lblGraphicsFormat";
			this.lblGraphicsFormat.Size = new System.Drawing.Size(166, 15);
			this.lblGraphicsFormat.TabIndex = 5;
			this.lblGraphicsFormat.Text = "Exported graphics format:";
			this.lblGraphicsFormat.UseMnemonic = false;
			// 
			// pnlOptionsSpacing6
			// 
			this.pnlOptionsSpacing6.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlOptionsSpacing6.Location = new System.Drawing.Point(0, 36);
			this.pnlOptionsSpacing6.Name = "pnlOptionsSpacing6";
			this.pnlOptionsSpacing6.Size = new System.Drawing.Size(166, 64);
			this.pnlOptionsSpacing6.TabIndex = 3;
			// 
			// cboVersion
			// 
			this.cboVersion.Dock = System.Windows.Forms.DockStyle.Top;
			this.cboVersion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboVersion.Items.AddRange(new object[] {
            "1 - VIPER-V6",
            "2 - VIPER-V8",
            "3 - VIPER-V10",
            "4 - VIPER-GTS",
            "5 - VIPER-V12",
            "6 - VIPER-F40, VIPER-V16, Guynarock R, VIPER-M1",
            "7 - VIPER-CTR",
            "8 - VIPER-F50",
            "9 - VIPER-M1 (International)",
            "10 - VIPER-GTB, VIPER-V16 (International), VIPER-GT1 Demo",
            "11 - Typing VIPER",
            "12 - VIPER-M5",
            "13 - VIPER-RSR",
            "14 - VIPER-GTS: Limited Edition, VIPER-V6 R, VIPER-V8 R, VIPER-RSR DVD Ed" +
                "ition"});
			this.cboVersion.Location = new System.Drawing.Point(0, 15);
			this.cboVersion.Name = "cboVersion";
			this.cboVersion.Size = new System.Drawing.Size(166, 21);
			this.cboVersion.TabIndex = 17;
			// 
			// lblVersion
			// 
			this.lblVersion.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblVersion.Location = new System.Drawing.Point(0, 0);
			this.lblVersion.Name = "lblVersion";
			this.lblVersion.Size = new System.Drawing.Size(166, 15);
			this.lblVersion.TabIndex = 1;
			this.lblVersion.Text = "Version:";
			this.lblVersion.UseMnemonic = false;
			// 
			// pnlOptionsSpacing5
			// 
			this.pnlOptionsSpacing5.Dock = System.Windows.Forms.DockStyle.Left;
			this.pnlOptionsSpacing5.Location = new System.Drawing.Point(538, 25);
			this.pnlOptionsSpacing5.Name = "pnlOptionsSpacing5";
			this.pnlOptionsSpacing5.Size = new System.Drawing.Size(32, 211);
			this.pnlOptionsSpacing5.TabIndex = 5;
			// 
			// pnlOptionsMiddle
			// 
			this.pnlOptionsMiddle.Controls.Add(this.chkOptionExportGameTextWithGraphicsChanges);
			this.pnlOptionsMiddle.Controls.Add(this.chkOptionExportGameText);
			this.pnlOptionsMiddle.Controls.Add(this.pnlOptionsSpacing4);
			this.pnlOptionsMiddle.Controls.Add(this.chkOptionExportCode);
			this.pnlOptionsMiddle.Controls.Add(this.chkOptionExportSound);
			this.pnlOptionsMiddle.Controls.Add(this.chkOptionExportGraphics);
			this.pnlOptionsMiddle.Controls.Add(this.pnlOptionsSpacing3);
			this.pnlOptionsMiddle.Controls.Add(this.chkOptionExtractOther);
			this.pnlOptionsMiddle.Controls.Add(this.chkOptionExtractWIN);
			this.pnlOptionsMiddle.Controls.Add(this.chkOptionExtractPCM);
			this.pnlOptionsMiddle.Controls.Add(this.chkOptionExtractANM);
			this.pnlOptionsMiddle.Controls.Add(this.pnlOptionsSpacing2);
			this.pnlOptionsMiddle.Controls.Add(this.chkOptionDecompress);
			this.pnlOptionsMiddle.Controls.Add(this.lblOptionsSpacing);
			this.pnlOptionsMiddle.Dock = System.Windows.Forms.DockStyle.Left;
			this.pnlOptionsMiddle.Enabled = false;
			this.pnlOptionsMiddle.Location = new System.Drawing.Point(256, 25);
			this.pnlOptionsMiddle.Name = "pnlOptionsMiddle";
			this.pnlOptionsMiddle.Size = new System.Drawing.Size(282, 211);
			this.pnlOptionsMiddle.TabIndex = 4;
			// 
			// chkOptionExportGameTextWithGraphicsChanges
			// 
			this.chkOptionExportGameTextWithGraphicsChanges.AutoSize = true;
			this.chkOptionExportGameTextWithGraphicsChanges.Dock = System.Windows.Forms.DockStyle.Top;
			this.chkOptionExportGameTextWithGraphicsChanges.Location = new System.Drawing.Point(0, 192);
			this.chkOptionExportGameTextWithGraphicsChanges.Name = "chkOptionExportGameTextWithGraphicsChanges";
			this.chkOptionExportGameTextWithGraphicsChanges.Padding = new System.Windows.Forms.Padding(20, 0, 0, 0);
			this.chkOptionExportGameTextWithGraphicsChanges.Size = new System.Drawing.Size(282, 17);
			this.chkOptionExportGameTextWithGraphicsChanges.TabIndex = 17;
			this.chkOptionExportGameTextWithGraphicsChanges.Text = "With graphics changes listed";
			this.chkOptionExportGameTextWithGraphicsChanges.UseMnemonic = false;
			this.chkOptionExportGameTextWithGraphicsChanges.UseVisualStyleBackColor = true;
			// 
			// chkOptionExportGameText
			// 
			this.chkOptionExportGameText.AutoSize = true;
			this.chkOptionExportGameText.Dock = System.Windows.Forms.DockStyle.Top;
			this.chkOptionExportGameText.Location = new System.Drawing.Point(0, 175);
			this.chkOptionExportGameText.Name = "chkOptionExportGameText";
			this.chkOptionExportGameText.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
			this.chkOptionExportGameText.Size = new System.Drawing.Size(282, 17);
			this.chkOptionExportGameText.TabIndex = 16;
			this.chkOptionExportGameText.Text = "Export game text as .TXT files";
			this.chkOptionExportGameText.UseMnemonic = false;
			this.chkOptionExportGameText.UseVisualStyleBackColor = true;
			this.chkOptionExportGameText.CheckedChanged += new System.EventHandler(this.chkOptionExportGameText_CheckedChanged);
			// 
			// pnlOptionsSpacing4
			// 
			this.pnlOptionsSpacing4.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlOptionsSpacing4.Location = new System.Drawing.Point(0, 167);
			this.pnlOptionsSpacing4.Name = "pnlOptionsSpacing4";
			this.pnlOptionsSpacing4.Size = new System.Drawing.Size(282, 8);
			this.pnlOptionsSpacing4.TabIndex = 11;
			// 
			// chkOptionExportCode
			// 
			this.chkOptionExportCode.AutoSize = true;
			this.chkOptionExportCode.Dock = System.Windows.Forms.DockStyle.Top;
			this.chkOptionExportCode.Location = new System.Drawing.Point(0, 150);
			this.chkOptionExportCode.Name = "chkOptionExportCode";
			this.chkOptionExportCode.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
			this.chkOptionExportCode.Size = new System.Drawing.Size(282, 17);
			this.chkOptionExportCode.TabIndex = 15;
			this.chkOptionExportCode.Text = "Decompile .WIN program files as .CODE files";
			this.chkOptionExportCode.UseMnemonic = false;
			this.chkOptionExportCode.UseVisualStyleBackColor = true;
			// 
			// chkOptionExportSound
			// 
			this.chkOptionExportSound.AutoSize = true;
			this.chkOptionExportSound.Dock = System.Windows.Forms.DockStyle.Top;
			this.chkOptionExportSound.Location = new System.Drawing.Point(0, 133);
			this.chkOptionExportSound.Name = "chkOptionExportSound";
			this.chkOptionExportSound.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
			this.chkOptionExportSound.Size = new System.Drawing.Size(282, 17);
			this.chkOptionExportSound.TabIndex = 14;
			this.chkOptionExportSound.Text = "Export .PCM sound files as .WAV files";
			this.chkOptionExportSound.UseMnemonic = false;
			this.chkOptionExportSound.UseVisualStyleBackColor = true;
			// 
			// chkOptionExportGraphics
			// 
			this.chkOptionExportGraphics.AutoSize = true;
			this.chkOptionExportGraphics.Dock = System.Windows.Forms.DockStyle.Top;
			this.chkOptionExportGraphics.Location = new System.Drawing.Point(0, 116);
			this.chkOptionExportGraphics.Name = "chkOptionExportGraphics";
			this.chkOptionExportGraphics.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
			this.chkOptionExportGraphics.Size = new System.Drawing.Size(282, 17);
			this.chkOptionExportGraphics.TabIndex = 13;
			this.chkOptionExportGraphics.Text = "Export .ANM graphics files to specified graphic format";
			this.chkOptionExportGraphics.UseMnemonic = false;
			this.chkOptionExportGraphics.UseVisualStyleBackColor = true;
			this.chkOptionExportGraphics.CheckedChanged += new System.EventHandler(this.chkOptionExportGraphics_CheckedChanged);
			// 
			// pnlOptionsSpacing3
			// 
			this.pnlOptionsSpacing3.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlOptionsSpacing3.Location = new System.Drawing.Point(0, 108);
			this.pnlOptionsSpacing3.Name = "pnlOptionsSpacing3";
			this.pnlOptionsSpacing3.Size = new System.Drawing.Size(282, 8);
			this.pnlOptionsSpacing3.TabIndex = 7;
			// 
			// chkOptionExtractOther
			// 
			this.chkOptionExtractOther.AutoSize = true;
			this.chkOptionExtractOther.Checked = true;
			this.chkOptionExtractOther.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkOptionExtractOther.Dock = System.Windows.Forms.DockStyle.Top;
			this.chkOptionExtractOther.Location = new System.Drawing.Point(0, 91);
			this.chkOptionExtractOther.Name = "chkOptionExtractOther";
			this.chkOptionExtractOther.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
			this.chkOptionExtractOther.Size = new System.Drawing.Size(282, 17);
			this.chkOptionExtractOther.TabIndex = 12;
			this.chkOptionExtractOther.Text = "Extract other stored file types";
			this.chkOptionExtractOther.UseMnemonic = false;
			this.chkOptionExtractOther.UseVisualStyleBackColor = true;
			// 
			// chkOptionExtractWIN
			// 
			this.chkOptionExtractWIN.AutoSize = true;
			this.chkOptionExtractWIN.Checked = true;
			this.chkOptionExtractWIN.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkOptionExtractWIN.Dock = System.Windows.Forms.DockStyle.Top;
			this.chkOptionExtractWIN.Location = new System.Drawing.Point(0, 74);
			this.chkOptionExtractWIN.Name = "chkOptionExtractWIN";
			this.chkOptionExtractWIN.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
			this.chkOptionExtractWIN.Size = new System.Drawing.Size(282, 17);
			this.chkOptionExtractWIN.TabIndex = 11;
			this.chkOptionExtractWIN.Text = "Extract .WIN stored files";
			this.chkOptionExtractWIN.UseMnemonic = false;
			this.chkOptionExtractWIN.UseVisualStyleBackColor = true;
			// 
			// chkOptionExtractPCM
			// 
			this.chkOptionExtractPCM.AutoSize = true;
			this.chkOptionExtractPCM.Checked = true;
			this.chkOptionExtractPCM.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkOptionExtractPCM.Dock = System.Windows.Forms.DockStyle.Top;
			this.chkOptionExtractPCM.Location = new System.Drawing.Point(0, 57);
			this.chkOptionExtractPCM.Name = "chkOptionExtractPCM";
			this.chkOptionExtractPCM.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
			this.chkOptionExtractPCM.Size = new System.Drawing.Size(282, 17);
			this.chkOptionExtractPCM.TabIndex = 10;
			this.chkOptionExtractPCM.Text = "Extract .PCM stored files";
			this.chkOptionExtractPCM.UseMnemonic = false;
			this.chkOptionExtractPCM.UseVisualStyleBackColor = true;
			// 
			// chkOptionExtractANM
			// 
			this.chkOptionExtractANM.AutoSize = true;
			this.chkOptionExtractANM.Checked = true;
			this.chkOptionExtractANM.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkOptionExtractANM.Dock = System.Windows.Forms.DockStyle.Top;
			this.chkOptionExtractANM.Location = new System.Drawing.Point(0, 40);
			this.chkOptionExtractANM.Name = "chkOptionExtractANM";
			this.chkOptionExtractANM.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
			this.chkOptionExtractANM.Size = new System.Drawing.Size(282, 17);
			this.chkOptionExtractANM.TabIndex = 9;
			this.chkOptionExtractANM.Text = "Extract .ANM stored files";
			this.chkOptionExtractANM.UseMnemonic = false;
			this.chkOptionExtractANM.UseVisualStyleBackColor = true;
			// 
			// pnlOptionsSpacing2
			// 
			this.pnlOptionsSpacing2.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlOptionsSpacing2.Location = new System.Drawing.Point(0, 32);
			this.pnlOptionsSpacing2.Name = "pnlOptionsSpacing2";
			this.pnlOptionsSpacing2.Size = new System.Drawing.Size(282, 8);
			this.pnlOptionsSpacing2.TabIndex = 2;
			// 
			// chkOptionDecompress
			// 
			this.chkOptionDecompress.AutoSize = true;
			this.chkOptionDecompress.Checked = true;
			this.chkOptionDecompress.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkOptionDecompress.Dock = System.Windows.Forms.DockStyle.Top;
			this.chkOptionDecompress.Location = new System.Drawing.Point(0, 15);
			this.chkOptionDecompress.Name = "chkOptionDecompress";
			this.chkOptionDecompress.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
			this.chkOptionDecompress.Size = new System.Drawing.Size(282, 17);
			this.chkOptionDecompress.TabIndex = 8;
			this.chkOptionDecompress.Text = "Decompress stored files";
			this.chkOptionDecompress.UseMnemonic = false;
			this.chkOptionDecompress.UseVisualStyleBackColor = true;
			// 
			// lblOptionsSpacing
			// 
			this.lblOptionsSpacing.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblOptionsSpacing.Location = new System.Drawing.Point(0, 0);
			this.lblOptionsSpacing.Name = "lblOptionsSpacing";
			this.lblOptionsSpacing.Size = new System.Drawing.Size(282, 15);
			this.lblOptionsSpacing.TabIndex = 0;
			this.lblOptionsSpacing.UseMnemonic = false;
			// 
			// pnlOptionsSpacing1
			// 
			this.pnlOptionsSpacing1.Dock = System.Windows.Forms.DockStyle.Left;
			this.pnlOptionsSpacing1.Location = new System.Drawing.Point(224, 25);
			this.pnlOptionsSpacing1.Name = "pnlOptionsSpacing1";
			this.pnlOptionsSpacing1.Size = new System.Drawing.Size(32, 211);
			this.pnlOptionsSpacing1.TabIndex = 0;
			// 
			// pnlOptionsLeft
			// 
			this.pnlOptionsLeft.Controls.Add(this.pnlProfiles);
			this.pnlOptionsLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.pnlOptionsLeft.Location = new System.Drawing.Point(24, 25);
			this.pnlOptionsLeft.Name = "pnlOptionsLeft";
			this.pnlOptionsLeft.Size = new System.Drawing.Size(200, 211);
			this.pnlOptionsLeft.TabIndex = 2;
			// 
			// pnlProfiles
			// 
			this.pnlProfiles.Controls.Add(this.optProfileCustom);
			this.pnlProfiles.Controls.Add(this.optProfileExportGameText);
			this.pnlProfiles.Controls.Add(this.optProfileExportGraphicsOnly);
			this.pnlProfiles.Controls.Add(this.optProfileExportGraphicsAndSounds);
			this.pnlProfiles.Controls.Add(this.optProfileExtractOnly);
			this.pnlProfiles.Controls.Add(this.optProfileExtractAndDecompress);
			this.pnlProfiles.Controls.Add(this.lblProfile);
			this.pnlProfiles.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlProfiles.Location = new System.Drawing.Point(0, 0);
			this.pnlProfiles.Name = "pnlProfiles";
			this.pnlProfiles.Size = new System.Drawing.Size(200, 117);
			this.pnlProfiles.TabIndex = 2;
			// 
			// optProfileCustom
			// 
			this.optProfileCustom.AutoSize = true;
			this.optProfileCustom.Dock = System.Windows.Forms.DockStyle.Top;
			this.optProfileCustom.Location = new System.Drawing.Point(0, 100);
			this.optProfileCustom.Name = "optProfileCustom";
			this.optProfileCustom.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
			this.optProfileCustom.Size = new System.Drawing.Size(200, 17);
			this.optProfileCustom.TabIndex = 7;
			this.optProfileCustom.Text = "Custom";
			this.optProfileCustom.UseMnemonic = false;
			this.optProfileCustom.UseVisualStyleBackColor = true;
			this.optProfileCustom.CheckedChanged += new System.EventHandler(this.optProfileCustom_CheckedChanged);
			// 
			// optProfileExportGameText
			// 
			this.optProfileExportGameText.AutoSize = true;
			this.optProfileExportGameText.Dock = System.Windows.Forms.DockStyle.Top;
			this.optProfileExportGameText.Location = new System.Drawing.Point(0, 83);
			this.optProfileExportGameText.Name = "optProfileExportGameText";
			this.optProfileExportGameText.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
			this.optProfileExportGameText.Size = new System.Drawing.Size(200, 17);
			this.optProfileExportGameText.TabIndex = 6;
			this.optProfileExportGameText.Text = "Export game text";
			this.optProfileExportGameText.UseMnemonic = false;
			this.optProfileExportGameText.UseVisualStyleBackColor = true;
			this.optProfileExportGameText.CheckedChanged += new System.EventHandler(this.optProfileExportGameText_CheckedChanged);
			// 
			// optProfileExportGraphicsOnly
			// 
			this.optProfileExportGraphicsOnly.AutoSize = true;
			this.optProfileExportGraphicsOnly.Dock = System.Windows.Forms.DockStyle.Top;
			this.optProfileExportGraphicsOnly.Location = new System.Drawing.Point(0, 66);
			this.optProfileExportGraphicsOnly.Name = "optProfileExportGraphicsOnly";
			this.optProfileExportGraphicsOnly.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
			this.optProfileExportGraphicsOnly.Size = new System.Drawing.Size(200, 17);
			this.optProfileExportGraphicsOnly.TabIndex = 5;
			this.optProfileExportGraphicsOnly.Text = "Export graphics only";
			this.optProfileExportGraphicsOnly.UseMnemonic = false;
			this.optProfileExportGraphicsOnly.UseVisualStyleBackColor = true;
			this.optProfileExportGraphicsOnly.CheckedChanged += new System.EventHandler(this.optProfileExportGraphicsOnly_CheckedChanged);
			// 
			// optProfileExportGraphicsAndSounds
			// 
			this.optProfileExportGraphicsAndSounds.AutoSize = true;
			this.optProfileExportGraphicsAndSounds.Dock = System.Windows.Forms.DockStyle.Top;
			this.optProfileExportGraphicsAndSounds.Location = new System.Drawing.Point(0, 49);
			this.optProfileExportGraphicsAndSounds.Name = "optProfileExportGraphicsAndSounds";
			this.optProfileExportGraphicsAndSounds.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
			this.optProfileExportGraphicsAndSounds.Size = new System.Drawing.Size(200, 17);
			this.optProfileExportGraphicsAndSounds.TabIndex = 4;
			this.optProfileExportGraphicsAndSounds.Text = "Export graphics and sounds";
			this.optProfileExportGraphicsAndSounds.UseMnemonic = false;
			this.optProfileExportGraphicsAndSounds.UseVisualStyleBackColor = true;
			this.optProfileExportGraphicsAndSounds.CheckedChanged += new System.EventHandler(this.optProfileExportGraphicsAndSounds_CheckedChanged);
			// 
			// optProfileExtractOnly
			// 
			this.optProfileExtractOnly.AutoSize = true;
			this.optProfileExtractOnly.Dock = System.Windows.Forms.DockStyle.Top;
			this.optProfileExtractOnly.Location = new System.Drawing.Point(0, 32);
			this.optProfileExtractOnly.Name = "optProfileExtractOnly";
			this.optProfileExtractOnly.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
			this.optProfileExtractOnly.Size = new System.Drawing.Size(200, 17);
			this.optProfileExtractOnly.TabIndex = 3;
			this.optProfileExtractOnly.Text = "Extract stored files";
			this.optProfileExtractOnly.UseMnemonic = false;
			this.optProfileExtractOnly.UseVisualStyleBackColor = true;
			this.optProfileExtractOnly.CheckedChanged += new System.EventHandler(this.optProfileExtractOnly_CheckedChanged);
			// 
			// optProfileExtractAndDecompress
			// 
			this.optProfileExtractAndDecompress.AutoSize = true;
			this.optProfileExtractAndDecompress.Checked = true;
			this.optProfileExtractAndDecompress.Dock = System.Windows.Forms.DockStyle.Top;
			this.optProfileExtractAndDecompress.Location = new System.Drawing.Point(0, 15);
			this.optProfileExtractAndDecompress.Name = "optProfileExtractAndDecompress";
			this.optProfileExtractAndDecompress.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
			this.optProfileExtractAndDecompress.Size = new System.Drawing.Size(200, 17);
			this.optProfileExtractAndDecompress.TabIndex = 2;
			this.optProfileExtractAndDecompress.TabStop = true;
			this.optProfileExtractAndDecompress.Text = "Extract and decompress stored files";
			this.optProfileExtractAndDecompress.UseMnemonic = false;
			this.optProfileExtractAndDecompress.UseVisualStyleBackColor = true;
			this.optProfileExtractAndDecompress.CheckedChanged += new System.EventHandler(this.optProfileExtractAndDecompress_CheckedChanged);
			// 
			// lblProfile
			// 
			this.lblProfile.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblProfile.Location = new System.Drawing.Point(0, 0);
			this.lblProfile.Name = "lblProfile";
			this.lblProfile.Size = new System.Drawing.Size(200, 15);
			this.lblProfile.TabIndex = 0;
			this.lblProfile.Text = "Profile:";
			this.lblProfile.UseMnemonic = false;
			// 
			// pnlPath
			// 
			this.pnlPath.Controls.Add(this.pnlPathBottom);
			this.pnlPath.Controls.Add(this.txtPath);
			this.pnlPath.Controls.Add(this.pnlPathTop);
			this.pnlPath.Controls.Add(this.pnlPathRight);
			this.pnlPath.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlPath.Location = new System.Drawing.Point(0, 13);
			this.pnlPath.Name = "pnlPath";
			this.pnlPath.Size = new System.Drawing.Size(760, 34);
			this.pnlPath.TabIndex = 0;
			// 
			// pnlPathBottom
			// 
			this.pnlPathBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlPathBottom.Location = new System.Drawing.Point(0, 22);
			this.pnlPathBottom.Name = "pnlPathBottom";
			this.pnlPathBottom.Size = new System.Drawing.Size(733, 12);
			this.pnlPathBottom.TabIndex = 1;
			// 
			// txtPath
			// 
			this.txtPath.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtPath.Location = new System.Drawing.Point(0, 2);
			this.txtPath.Name = "txtPath";
			this.txtPath.Size = new System.Drawing.Size(733, 20);
			this.txtPath.TabIndex = 0;
			this.txtPath.TextChanged += new System.EventHandler(this.txtPath_TextChanged);
			this.txtPath.Enter += new System.EventHandler(this.txtPath_Enter);
			// 
			// pnlPathTop
			// 
			this.pnlPathTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlPathTop.Location = new System.Drawing.Point(0, 0);
			this.pnlPathTop.Name = "pnlPathTop";
			this.pnlPathTop.Size = new System.Drawing.Size(733, 2);
			this.pnlPathTop.TabIndex = 3;
			// 
			// pnlPathRight
			// 
			this.pnlPathRight.Controls.Add(this.btnSelectPath);
			this.pnlPathRight.Dock = System.Windows.Forms.DockStyle.Right;
			this.pnlPathRight.Location = new System.Drawing.Point(733, 0);
			this.pnlPathRight.Name = "pnlPathRight";
			this.pnlPathRight.Size = new System.Drawing.Size(27, 34);
			this.pnlPathRight.TabIndex = 2;
			// 
			// btnSelectPath
			// 
			this.btnSelectPath.Image = ((System.Drawing.Image)(resources.GetObject("btnSelectPath.Image")));
			this.btnSelectPath.Location = new System.Drawing.Point(2, 0);
			this.btnSelectPath.Name = "btnSelectPath";
			this.btnSelectPath.Size = new System.Drawing.Size(25, 23);
			this.btnSelectPath.TabIndex = 1;
			this.btnSelectPath.UseMnemonic = false;
			this.btnSelectPath.UseVisualStyleBackColor = true;
			this.btnSelectPath.Click += new System.EventHandler(this.btnSelectPath_Click);
			// 
			// lblPath
			// 
			this.lblPath.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblPath.Location = new System.Drawing.Point(0, 0);
			this.lblPath.Name = "lblPath";
			this.lblPath.Size = new System.Drawing.Size(760, 13);
			this.lblPath.TabIndex = 0;
			this.lblPath.Tag = "";
			this.lblPath.Text = "Path:";
			this.lblPath.UseMnemonic = false;
			// 
			// pnlBodyBottom
			// 
			this.pnlBodyBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlBodyBottom.Location = new System.Drawing.Point(0, 528);
			this.pnlBodyBottom.Name = "pnlBodyBottom";
			this.pnlBodyBottom.Size = new System.Drawing.Size(784, 12);
			this.pnlBodyBottom.TabIndex = 5;
			// 
			// pnlBodyRight
			// 
			this.pnlBodyRight.Dock = System.Windows.Forms.DockStyle.Right;
			this.pnlBodyRight.Location = new System.Drawing.Point(772, 12);
			this.pnlBodyRight.Name = "pnlBodyRight";
			this.pnlBodyRight.Size = new System.Drawing.Size(12, 516);
			this.pnlBodyRight.TabIndex = 4;
			// 
			// pnlBodyTop
			// 
			this.pnlBodyTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlBodyTop.Location = new System.Drawing.Point(0, 0);
			this.pnlBodyTop.Name = "pnlBodyTop";
			this.pnlBodyTop.Size = new System.Drawing.Size(784, 12);
			this.pnlBodyTop.TabIndex = 1;
			// 
			// pnlBodyLeft
			// 
			this.pnlBodyLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.pnlBodyLeft.Location = new System.Drawing.Point(0, 12);
			this.pnlBodyLeft.Name = "pnlBodyLeft";
			this.pnlBodyLeft.Size = new System.Drawing.Size(12, 516);
			this.pnlBodyLeft.TabIndex = 2;
			// 
			// openFileDialog
			// 
			this.openFileDialog.DefaultExt = "DAT";
			this.openFileDialog.FileName = "SGS.DAT";
			this.openFileDialog.Filter = "SGS.DAT files|SGS.DAT|All .DAT files|*.DAT|All files|*.*";
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(784, 562);
			this.Controls.Add(this.pnlBodyFill);
			this.Controls.Add(this.pnlBodyRight);
			this.Controls.Add(this.pnlBodyLeft);
			this.Controls.Add(this.pnlBodyBottom);
			this.Controls.Add(this.pnlBodyTop);
			this.Controls.Add(this.statusBar);
			this.MinimumSize = new System.Drawing.Size(600, 600);
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Decompose SGS.DAT";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form_FormClosing);
			this.statusBar.ResumeLayout(false);
			this.statusBar.PerformLayout();
			this.pnlBodyFill.ResumeLayout(false);
			this.pnlControls.ResumeLayout(false);
			this.pnlControlsRight.ResumeLayout(false);
			this.grpOptions.ResumeLayout(false);
			this.pnlOptionsRight.ResumeLayout(false);
			this.pnlGraphicsFormat.ResumeLayout(false);
			this.pnlOptionsMiddle.ResumeLayout(false);
			this.pnlOptionsMiddle.PerformLayout();
			this.pnlOptionsLeft.ResumeLayout(false);
			this.pnlProfiles.ResumeLayout(false);
			this.pnlProfiles.PerformLayout();
			this.pnlPath.ResumeLayout(false);
			this.pnlPath.PerformLayout();
			this.pnlPathRight.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		public MainForm()
		{
			this.InitializeComponent();
			// The default profile button is checked in InitializeComponent before its
			// CheckedChanged handler is attached, so no preset runs at startup; the designer's
			// check box defaults (decompress and all four extract options on) already match that
			// profile. Selecting index 0 in both combo boxes keeps their Text non-empty for
			// GetVersion and ExportANM.
			this.cboVersion.SelectedIndex = 0;
			this.cboGraphicsFormat.SelectedIndex = 0;
		}

		/// <summary>
		/// A close during a run can only be handled while Process is pumping messages through
		/// Application.DoEvents. Yes lets the close go ahead and sets _cancel so the loop stops
		/// after the current stored file. No, the default button, cancels the close and the run
		/// continues.
		/// </summary>
		private void Form_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (this._running)
			{
				if (MessageBox.Show(this, "Stop current action?", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
					this._cancel = true;
				else
					e.Cancel = true;
			}
		}

		/// <summary>
		/// The dialog opens in the application folder the first time and afterwards in the folder
		/// of the last chosen file. Assigning txtPath.Text raises txtPath_TextChanged, which trims
		/// the path and enables Start.
		/// </summary>
		private void btnSelectPath_Click(object sender, EventArgs e)
		{
			if (!this._running)
			{
				if (string.IsNullOrEmpty(this.openFileDialog.InitialDirectory))
					this.openFileDialog.InitialDirectory = Application.StartupPath;
				if (this.openFileDialog.ShowDialog(this) == DialogResult.OK)
				{

					FileInfo fi = new FileInfo(this.openFileDialog.FileName);
					this.openFileDialog.InitialDirectory = fi.DirectoryName;
					this.txtPath.Text = this.openFileDialog.FileName;
				}
			}
		}

		private void btnStart_Click(object sender, EventArgs e)
		{
			if (!this._running)
			{
				this._running = true;
				// Process runs synchronously, so these panels are disabled first to keep events
				// pumped during the loop from starting a second run or changing options mid-run.
				this.pnlPath.Enabled = false;
				this.grpOptions.Enabled = false;
				this.pnlControls.Enabled = false;
				this.progressBar.Value = 0;
				this.progressBar.Visible = true;
				this.Process(this.txtPath.Text);
				if (!this._cancel)
				{
					this.pnlPath.Enabled = true;
					this.grpOptions.Enabled = true;
					this.pnlControls.Enabled = true;
					this.progressBar.Visible = false;
					this.lblStatus.Text = string.Empty;
				}
				// _running is cleared before Close so that Form_FormClosing does not prompt a
				// second time after a cancel; in that case the controls above stay disabled.
				this._running = false;
				if (this._cancel)
				{
					this.Close();
				}
			}
		}

		/// <summary>
		/// The "with graphics changes" option can be toggled only under the Custom profile while
		/// game text export is on. Turning game text off also unchecks it.
		/// </summary>
		private void chkOptionExportGameText_CheckedChanged(object sender, EventArgs e)
		{
			if (!this._running)
			{
				this.chkOptionExportGameTextWithGraphicsChanges.Enabled = (this.optProfileCustom.Checked && this.chkOptionExportGameText.Checked);
				if (!this.chkOptionExportGameText.Checked)
					this.chkOptionExportGameTextWithGraphicsChanges.Checked = false;
			}
		}

		/// <summary>
		/// The format combo box is usable only while graphics export is selected.
		/// </summary>
		private void chkOptionExportGraphics_CheckedChanged(object sender, EventArgs e)
		{
			if (!this._running)
			{
				this.pnlGraphicsFormat.Enabled = this.chkOptionExportGraphics.Checked;
			}
		}

		/// <summary>
		/// Only entries that carry an exception react. Progress lines and errors logged with null,
		/// such as the .WIN error-list case, do nothing.
		/// </summary>
		private void lstLog_DoubleClick(object sender, EventArgs e)
		{
			LogItem liSelected = this.lstLog.SelectedItem as LogItem;
			if (liSelected != null)
			{
				if (liSelected.Exception != null)
				{
					MessageBox.Show(this, liSelected.Exception.ToString(), "Exception Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			}
		}

		/// <summary>
		/// Choosing Custom keeps whatever values the previous preset left in the check boxes and
		/// only unlocks them. The sub-option is re-enabled to match the game text box because the
		/// presets set its Enabled state while Custom was off.
		/// </summary>
		private void optProfileCustom_CheckedChanged(object sender, EventArgs e)
		{
			if (!this._running && this.optProfileCustom.Checked)
			{
				// Enable profile options
				this.pnlOptionsMiddle.Enabled = true;
				this.chkOptionExportGameTextWithGraphicsChanges.Enabled = this.chkOptionExportGameText.Checked;
			}
		}

		/// <summary>
		/// Every preset handler acts only for the button becoming checked, because a radio change
		/// also fires for the one being unchecked. It locks the option panel and sets all ten check
		/// boxes. Those assignments raise the check boxes' own handlers: the format panel turns
		/// off, and the sub-option stays disabled because Custom is not checked.
		/// </summary>
		private void optProfileExportGameText_CheckedChanged(object sender, EventArgs e)
		{
			if (!this._running && this.optProfileExportGameText.Checked)
			{
				// Disable profile options
				this.pnlOptionsMiddle.Enabled = false;

				// Update options
				this.chkOptionDecompress.Checked = false;
				this.chkOptionExtractANM.Checked = false;
				this.chkOptionExtractPCM.Checked = false;
				this.chkOptionExtractWIN.Checked = false;
				this.chkOptionExtractOther.Checked = false;
				this.chkOptionExportGraphics.Checked = false;
				this.chkOptionExportSound.Checked = false;
				this.chkOptionExportCode.Checked = false;
				this.chkOptionExportGameText.Checked = true;
				this.chkOptionExportGameTextWithGraphicsChanges.Checked = false;
			}
		}

		/// <summary>
		/// Conversion only: graphics and sound export on, and every extract option and
		/// decompression off, so nothing is copied raw from the package. Checking graphics enables
		/// the format panel through its handler.
		/// </summary>
		private void optProfileExportGraphicsAndSounds_CheckedChanged(object sender, EventArgs e)
		{
			if (!this._running && this.optProfileExportGraphicsAndSounds.Checked)
			{
				// Disable profile options
				this.pnlOptionsMiddle.Enabled = false;

				// Update options
				this.chkOptionDecompress.Checked = false;
				this.chkOptionExtractANM.Checked = false;
				this.chkOptionExtractPCM.Checked = false;
				this.chkOptionExtractWIN.Checked = false;
				this.chkOptionExtractOther.Checked = false;
				this.chkOptionExportGraphics.Checked = true;
				this.chkOptionExportSound.Checked = true;
				this.chkOptionExportCode.Checked = false;
				this.chkOptionExportGameText.Checked = false;
				this.chkOptionExportGameTextWithGraphicsChanges.Checked = false;
			}
		}

		/// <summary>
		/// Like the graphics-and-sounds preset but with sound off, so only .ANM entries produce
		/// output.
		/// </summary>
		private void optProfileExportGraphicsOnly_CheckedChanged(object sender, EventArgs e)
		{
			if (!this._running && this.optProfileExportGraphicsOnly.Checked)
			{
				// Disable profile options
				this.pnlOptionsMiddle.Enabled = false;

				// Update options
				this.chkOptionDecompress.Checked = false;
				this.chkOptionExtractANM.Checked = false;
				this.chkOptionExtractPCM.Checked = false;
				this.chkOptionExtractWIN.Checked = false;
				this.chkOptionExtractOther.Checked = false;
				this.chkOptionExportGraphics.Checked = true;
				this.chkOptionExportSound.Checked = false;
				this.chkOptionExportCode.Checked = false;
				this.chkOptionExportGameText.Checked = false;
				this.chkOptionExportGameTextWithGraphicsChanges.Checked = false;
			}
		}

		/// <summary>
		/// Copies every stored file out decompressed and converts nothing. These are the same
		/// values the designer sets at startup.
		/// </summary>
		private void optProfileExtractAndDecompress_CheckedChanged(object sender, EventArgs e)
		{
			if (!this._running && this.optProfileExtractAndDecompress.Checked)
			{
				// Disable profile options
				this.pnlOptionsMiddle.Enabled = false;

				// Update options
				this.chkOptionDecompress.Checked = true;
				this.chkOptionExtractANM.Checked = true;
				this.chkOptionExtractPCM.Checked = true;
				this.chkOptionExtractWIN.Checked = true;
				this.chkOptionExtractOther.Checked = true;
				this.chkOptionExportGraphics.Checked = false;
				this.chkOptionExportSound.Checked = false;
				this.chkOptionExportCode.Checked = false;
				this.chkOptionExportGameText.Checked = false;
				this.chkOptionExportGameTextWithGraphicsChanges.Checked = false;
			}
		}

		/// <summary>
		/// Differs from the previous preset only in Decompress, so ExtractFile writes
		/// GetStoredBytes instead of GetOriginalBytes.
		/// </summary>
		private void optProfileExtractOnly_CheckedChanged(object sender, EventArgs e)
		{
			if (!this._running && this.optProfileExtractOnly.Checked)
			{
				// Disable profile options
				this.pnlOptionsMiddle.Enabled = false;

				// Update options
				this.chkOptionDecompress.Checked = false;
				this.chkOptionExtractANM.Checked = true;
				this.chkOptionExtractPCM.Checked = true;
				this.chkOptionExtractWIN.Checked = true;
				this.chkOptionExtractOther.Checked = true;
				this.chkOptionExportGraphics.Checked = false;
				this.chkOptionExportSound.Checked = false;
				this.chkOptionExportCode.Checked = false;
				this.chkOptionExportGameText.Checked = false;
				this.chkOptionExportGameTextWithGraphicsChanges.Checked = false;
			}
		}

		private void txtPath_Enter(object sender, EventArgs e)
		{
			if (!this._running)
			{
				// Selecting the whole path on focus lets typing replace it at once.
				this.txtPath.SelectAll();
			}
		}

		/// <summary>
		/// Leading and trailing blanks are stripped in place. For "  a.dat " the handler assigns
		/// "a.dat", which raises TextChanged again; the second call finds nothing to trim, so the
		/// recursion stops. Start is enabled only for a non-empty trimmed path, and the file's
		/// existence is checked later by Process.
		/// </summary>
		private void txtPath_TextChanged(object sender, EventArgs e)
		{
			if (!this._running)
			{
				string strTrimmedPath = this.txtPath.Text.Trim();
				if (!this.txtPath.Text.Equals(strTrimmedPath, StringComparison.Ordinal))
				{
					this.txtPath.Text = strTrimmedPath;
				}
				this.btnStart.Enabled = (strTrimmedPath.Length > 0);
			}
		}

		private void AppendLog(string message, Exception exception)
		{
			// Selecting the new entry scrolls the list to the latest message.
			this.lstLog.SelectedIndex = this.lstLog.Items.Add(new LogItem(message, exception));
		}

		/// <summary>
		/// Takes a full file path and makes sure its parent folder exists, leaving an existing
		/// folder alone. It returns false after logging if creation fails with an I/O or permission
		/// error; other exception types propagate to the catch blocks in Process.
		/// </summary>
		private bool CreateDirectoryIfNeeded(string fullPath)
		{
			FileInfo fi = new FileInfo(fullPath);

			if (!Directory.Exists(fi.DirectoryName))
			{
				try
				{
					Directory.CreateDirectory(fi.DirectoryName);
				}
				catch (IOException ex)
				{
					this.AppendLog("ERROR: I/O error attempting to create directory: " + fi.DirectoryName, ex);
					return false;
				}
				catch (SecurityException ex)
				{
					this.AppendLog("ERROR: Security permissions error attempting to create directory: " + fi.DirectoryName, ex);
					return false;
				}
				catch (UnauthorizedAccessException ex)
				{
					this.AppendLog("ERROR: Security permissions error attempting to create directory: " + fi.DirectoryName, ex);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Decodes the stored animation and saves each frame as its own image beside the package.
		/// It returns false at the first failure, so the remaining frames are skipped and Process
		/// counts a single error.
		/// </summary>
		private bool ExportANM(string basePath, PackagedFile file)
		{
			Animation ani;
			try
			{
				ani = new Animation(file.GetOriginalBytes());
			}
			catch (ArgumentException ex)
			{
				this.AppendLog("ERROR: Invalid .ANM file format: " + file.FileName, ex);
				return false;
			}
			catch (IOException ex)
			{
				this.AppendLog("ERROR: I/O error attempting to extract file: " + file.FileName, ex);
				return false;
			}

			System.Collections.ObjectModel.ReadOnlyCollection<Frame> lstFrames = ani.Frames;
			int iFrame = 0;
			foreach (Frame frame in lstFrames)
			{
				iFrame++;
				// Dropping the last four characters strips ".ANM", which Process checks before
				// calling; the stored folder path stays in the name.
				StringBuilder sbFileName = new StringBuilder(file.FileName.Substring(0, file.FileName.Length - 4));
				if (lstFrames.Count > 0)
				{
					sbFileName.Append('_');
					// Frame numbers start at 1 and are zero-padded to the digit count of the
					// total. For example, 5 frames give _1 to _5, 12 give _01 to _12, and 150 give
					// _001 to _150.
					if (lstFrames.Count < 10)
					{
						sbFileName.Append(iFrame.ToString("0", CultureInfo.CurrentCulture));
					}
					else if (lstFrames.Count < 100)
					{
						sbFileName.Append(iFrame.ToString("00", CultureInfo.CurrentCulture));
					}
					else if (lstFrames.Count < 1000)
					{
						sbFileName.Append(iFrame.ToString("000", CultureInfo.CurrentCulture));
					}
					else
					{
						sbFileName.Append(iFrame.ToString("0000", CultureInfo.CurrentCulture));
					}
				}

				ImageFormat format;
				// The combo box text decides the format; anything other than .PNG or .GIF falls
				// back to bitmap.
				if (this.cboGraphicsFormat.Text.Equals(".PNG", StringComparison.OrdinalIgnoreCase))
				{
					sbFileName.Append(".png");
					format = ImageFormat.Png;
					this.AppendLog("Exporting .PNG file: " + sbFileName.ToString(), null);
				}
				else if (this.cboGraphicsFormat.Text.Equals(".GIF", StringComparison.OrdinalIgnoreCase))
				{
					sbFileName.Append(".gif");
					format = ImageFormat.Gif;
					this.AppendLog("Exporting .GIF file: " + sbFileName.ToString(), null);
				}
				else
				{
					sbFileName.Append(".bmp");
					format = ImageFormat.Bmp;
					this.AppendLog("Exporting .BMP file: " + sbFileName.ToString(), null);
				}

				// Stored names use backslashes; they are converted to the platform separator and
				// resolved under the package's folder.
				string strFull = Path.Combine(basePath, sbFileName.ToString().Replace('\\', Path.DirectorySeparatorChar));

				// All frames share one folder, so it is checked only for the first frame.
				if (iFrame == 1)
				{
					if (!this.CreateDirectoryIfNeeded(strFull)) return false;
				}

				try
				{
					frame.Bitmap.Save(strFull, format);
				}
				catch (IOException ex)
				{
					this.AppendLog("ERROR: I/O error attempting to write file: " + strFull, ex);
					return false;
				}
				catch (SecurityException ex)
				{
					this.AppendLog("ERROR: Security permissions error attempting to write file: " + strFull, ex);
					return false;
				}
				catch (UnauthorizedAccessException ex)
				{
					this.AppendLog("ERROR: Security permissions error attempting to write file: " + strFull, ex);
					return false;
				}
				catch (ExternalException ex)
				{
					this.AppendLog("ERROR: I/O error attempting to write file: " + strFull, ex);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// The sound is parsed with the version picked in the combo box, then converted to waveform
		/// data. The output keeps the stored path with ".PCM" replaced by ".wav", and an existing
		/// file is overwritten.
		/// </summary>
		private bool ExportPCM(string basePath, PackagedFile file)
		{
			Sound sound = null;

			try
			{
				sound = new Sound(file.GetOriginalBytes(), this.GetVersion());
			}
			catch (ArgumentException ex)
			{
				this.AppendLog("ERROR: Invalid .PCM file format: " + file.FileName, ex);
				return false;
			}
			catch (IOException ex)
			{
				this.AppendLog("ERROR: I/O error attempting to extract file: " + file.FileName, ex);
				return false;
			}

			string strFileName = file.FileName.Substring(0, file.FileName.Length - 4) + ".wav";
			this.AppendLog("Exporting .WAV file: " + strFileName, null);

			string strFull = Path.Combine(basePath, strFileName.Replace('\\', Path.DirectorySeparatorChar));

			if (!this.CreateDirectoryIfNeeded(strFull)) return false;

			try
			{
				Sound converted = sound.Convert(SoundFormat.Waveform, Version.Unrestricted);
				File.WriteAllBytes(strFull, converted.GetBytes());
			}
			catch (IOException ex)
			{
				this.AppendLog("ERROR: I/O error attempting to write file: " + strFull, ex);
				return false;
			}
			catch (SecurityException ex)
			{
				this.AppendLog("ERROR: Security permissions error attempting to write file: " + strFull, ex);
				return false;
			}
			catch (UnauthorizedAccessException ex)
			{
				this.AppendLog("ERROR: Security permissions error attempting to write file: " + strFull, ex);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Reads a string resource and writes its strings one per line to a text file beside the
		/// package.
		/// </summary>
		private bool ExportTextFromStringResource(string basePath, PackagedFile file)
		{
			StringResource strRes = null;
			try
			{
				strRes = new StringResource(file.GetOriginalBytes());
			}
			catch (ArgumentException ex)
			{
				this.AppendLog("ERROR: Invalid string resource file format: " + file.FileName, ex);
				return false;
			}
			catch (IOException ex)
			{
				this.AppendLog("ERROR: I/O error attempting to extract file: " + file.FileName, ex);
				return false;
			}

			// Process calls this only for seven-character names made of "TEXT", a dot and two
			// characters. For "TEXT.xx" this builds "TEXT" + "_" + "xx" + ".txt" = "TEXT_xx.txt".
			string strFileName = file.FileName.Substring(0, file.FileName.Length - 3) + "_" + file.FileName.Substring(file.FileName.Length - 2) + ".txt";
			this.AppendLog("Exporting .TXT file: " + strFileName, null);

			string strFull = Path.Combine(basePath, strFileName.Replace('\\', Path.DirectorySeparatorChar));

			if (!this.CreateDirectoryIfNeeded(strFull)) return false;

			try
			{
				List<string> lstStrings = new List<string>(strRes.Strings);
				// Encoding.Unicode writes UTF-16 little-endian with a byte order mark; an existing
				// file is overwritten.
				File.WriteAllLines(strFull, lstStrings.ToArray(), Encoding.Unicode);
			}
			catch (IOException ex)
			{
				this.AppendLog("ERROR: I/O error attempting to write file: " + strFull, ex);
				return false;
			}
			catch (SecurityException ex)
			{
				this.AppendLog("ERROR: Security permissions error attempting to write file: " + strFull, ex);
				return false;
			}
			catch (UnauthorizedAccessException ex)
			{
				this.AppendLog("ERROR: Security permissions error attempting to write file: " + strFull, ex);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Lists the text a .WIN program contains in operation order, one entry per string
		/// argument. Optionally it also lists the animation and bitmap names the program sets.
		/// </summary>
		private bool ExportTextFromWIN(string basePath, PackagedFile file, bool withGraphicsChanges)
		{
			Norvelio.SGS.WIN.Program prog = null;
			try
			{
				prog = new Norvelio.SGS.WIN.Program(file.GetOriginalBytes());
			}
			catch (ArgumentException ex)
			{
				this.AppendLog("ERROR: Invalid .WIN file format: " + file.FileName, ex);
				return false;
			}
			catch (IOException ex)
			{
				this.AppendLog("ERROR: I/O error attempting to extract file: " + file.FileName, ex);
				return false;
			}

			// Errors collected while parsing make the file count as invalid even though no
			// exception was thrown; the entry is logged without exception details.
			if (prog.Errors.Count > 0)
			{
				this.AppendLog("ERROR: Invalid .WIN file format: " + file.FileName, null);
				return false;
			}

			string strFileName = file.FileName.Substring(0, file.FileName.Length - 4) + ".txt";
			this.AppendLog("Exporting .TXT file: " + strFileName, null);

			string strFull = Path.Combine(basePath, strFileName.Replace('\\', Path.DirectorySeparatorChar));

			if (!this.CreateDirectoryIfNeeded(strFull)) return false;

			try
			{
				List<string> strNonScriptText = new List<string>();
				// Both tables are indexed by the first argument of opcode 36 and cover 256 slots.
				// A later opcode 36 with the same index overwrites the earlier text.
				bool[] lstScripted = new bool[256];
				string[] lstReplace = new string[256];

				// A full first pass collects every replacement before any text is read, so a
				// placeholder is resolved even when its defining operation comes later in the
				// program.
				foreach (Operation op in prog.Operations)
				{
					if (op.Opcode == 36)
					{
						// Scripted message
						int iScriptedMessageIndex = (int)op.Arguments[0].Value;
						lstScripted[iScriptedMessageIndex] = true;
						lstReplace[iScriptedMessageIndex] = (string)op.Arguments[1].Value;
					}
				}
				foreach (Operation op in prog.Operations)
				{
					if (op.Opcode == 33 || op.Opcode == 62 || op.Opcode == 115)
					{
						foreach (Argument arg in op.Arguments)
						{
							string strText = null;
							StringArgument saText = arg as StringArgument;
							if (saText != null)
							{
								strText = (string)saText.Value;
							}
							else
							{
								StringArrayArgument saaText = arg as StringArrayArgument;
								if (saaText != null)
								{
									List<StringArrayArgumentItem> lstItems = (List<StringArrayArgumentItem>)saaText.Value;
									foreach (StringArrayArgumentItem item in lstItems)
									{
										// Items of a string array are joined with newlines, so
										// they become separate lines in the output file.
										strText = (strText == null) ? item.Value : strText + Environment.NewLine + item.Value;
									}
								}
							}

							if (strText != null)
							{
								// A registered placeholder is a backslash followed by the index in
								// parentheses, with no padding. With slot 3 set to "Ann", "Hi
								// \(3)" becomes "Hi Ann"; unregistered placeholders stay as they
								// are.
								for (int i = 0; i < 256; i++)
								{
									if (lstScripted[i])
									{
										strText = strText.Replace("\\(" + i.ToString("####0", CultureInfo.InvariantCulture) + ")", lstReplace[i]);
									}
								}

								strNonScriptText.Add(strText);
							}
						}
					}
					else if (withGraphicsChanges && op.Opcode == 3)
					{
						// Set standard animation file name
						StringArgument saText = op.Arguments[1] as StringArgument;
						if (saText != null)
						{
							strNonScriptText.Add("ANM: " + saText.Value);
						}
					}
					else if (withGraphicsChanges && op.Opcode == 123)
					{
						// Set standard background bitmap
						StringArgument saText = op.Arguments[2] as StringArgument;
						if (saText != null)
						{
							strNonScriptText.Add("BMP: " + saText.Value);
						}
					}
				}

				// Each entry is written as one line in UTF-16, though entries containing newlines
				// span several.
				File.WriteAllLines(strFull, strNonScriptText.ToArray(), Encoding.Unicode);
			}
			catch (IOException ex)
			{
				this.AppendLog("ERROR: I/O error attempting to write file: " + strFull, ex);
				return false;
			}
			catch (SecurityException ex)
			{
				this.AppendLog("ERROR: Security permissions error attempting to write file: " + strFull, ex);
				return false;
			}
			catch (UnauthorizedAccessException ex)
			{
				this.AppendLog("ERROR: Security permissions error attempting to write file: " + strFull, ex);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Writes the listing returned by GetString as a UTF-16 .code file beside the package. The
		/// same parse and error-list checks as in ExportTextFromWIN apply.
		/// </summary>
		private bool ExportWIN(string basePath, PackagedFile file)
		{
			Norvelio.SGS.WIN.Program prog = null;

			try
			{
				prog = new Norvelio.SGS.WIN.Program(file.GetOriginalBytes());
			}
			catch (ArgumentException ex)
			{
				this.AppendLog("ERROR: Invalid .WIN file format: " + file.FileName, ex);
				return false;
			}
			catch (IOException ex)
			{
				this.AppendLog("ERROR: I/O error attempting to extract file: " + file.FileName, ex);
				return false;
			}

			if (prog.Errors.Count > 0)
			{
				this.AppendLog("ERROR: Invalid .WIN file format: " + file.FileName, null);
				return false;
			}

			string strFileName = file.FileName.Substring(0, file.FileName.Length - 4) + ".code";
			this.AppendLog("Exporting .CODE file: " + strFileName, null);

			string strFull = Path.Combine(basePath, strFileName.Replace('\\', Path.DirectorySeparatorChar));

			if (!this.CreateDirectoryIfNeeded(strFull)) return false;

			try
			{
				File.WriteAllText(strFull, prog.GetString(), Encoding.Unicode);
			}
			catch (IOException ex)
			{
				this.AppendLog("ERROR: I/O error attempting to write file: " + strFull, ex);
				return false;
			}
			catch (SecurityException ex)
			{
				this.AppendLog("ERROR: Security permissions error attempting to write file: " + strFull, ex);
				return false;
			}
			catch (UnauthorizedAccessException ex)
			{
				this.AppendLog("ERROR: Security permissions error attempting to write file: " + strFull, ex);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Writes one stored file under the package's folder at its stored relative path,
		/// overwriting any existing file.
		/// </summary>
		private bool ExtractFile(string basePath, PackagedFile file)
		{
			if (file.Compressed && this.chkOptionDecompress.Checked)
			{
				this.AppendLog("Extracting and decompressing: " + file.FileName, null);
			}
			else
			{
				this.AppendLog("Extracting: " + file.FileName, null);
			}

			string strFull = Path.Combine(basePath, file.FileName.Replace('\\', Path.DirectorySeparatorChar));

			if (!this.CreateDirectoryIfNeeded(strFull)) return false;

			try
			{
				// With Decompress on, GetOriginalBytes is written for every entry, compressed or
				// not. The log line above mentions decompression only for entries marked
				// compressed.
				if (this.chkOptionDecompress.Checked)
				{
					File.WriteAllBytes(strFull, file.GetOriginalBytes());
				}
				else
				{
					File.WriteAllBytes(strFull, file.GetStoredBytes());
				}
			}
			catch (IOException ex)
			{
				this.AppendLog("ERROR: I/O error attempting to write file: " + strFull, ex);
				return false;
			}
			catch (SecurityException ex)
			{
				this.AppendLog("ERROR: Security permissions error attempting to write file: " + strFull, ex);
				return false;
			}
			catch (UnauthorizedAccessException ex)
			{
				this.AppendLog("ERROR: Security permissions error attempting to write file: " + strFull, ex);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Maps the combo box text to a Version by its leading number. For example, "10 -
		/// VIPER-GTB, ..." is cut at " - " to "10" and returns Version.GTB. Text without " - " is
		/// parsed whole, and anything that is not a number from 1 to 14 gives Version.Unrestricted.
		/// </summary>
		private Version GetVersion()
		{
			string strVersionNumber = this.cboVersion.Text;
			int iVersionCutoff = strVersionNumber.IndexOf(" - ", StringComparison.Ordinal);
			if (iVersionCutoff > 0) strVersionNumber = strVersionNumber.Substring(0, iVersionCutoff);

			int iVersionNumber = 0;
			if (!int.TryParse(strVersionNumber, NumberStyles.Integer, CultureInfo.InvariantCulture, out iVersionNumber))
				iVersionNumber = 0;

			switch (iVersionNumber)
			{
				case 1:
					return Version.V6;
				case 2:
					return Version.V8;
				case 3:
					return Version.V10;
				case 4:
					return Version.GTS;
				case 5:
					return Version.V12;
				case 6:
					return Version.F40;
				case 7:
					return Version.CTR;
				case 8:
					return Version.F50;
				case 9:
					return Version.M1International;
				case 10:
					return Version.GTB;
				case 11:
					return Version.Typing;
				case 12:
					return Version.M5;
				case 13:
					return Version.RSR;
				case 14:
					return Version.GTSLimitedEdition;
				default:
					return Version.Unrestricted;
			}
		}

		/// <summary>
		/// Runs one whole job for the chosen package file, writing all output into the folder that
		/// holds it.
		/// </summary>
		private void Process(string path)
		{
			// A blank entry separates this run's log from earlier runs.
			if (this.lstLog.Items.Count > 0)
			{
				this.AppendLog(string.Empty, null);
			}

			FileInfo fiPath = new FileInfo(path);
			if (!fiPath.Exists)
			{
				this.AppendLog("ERROR: File not found: " + path, null);
				return;
			}

			int iErrorCount = 0;
			Package dat = null;
			try
			{
				this.AppendLog("Opening package file: " + path, null);
				dat = new Package(path);
				System.Collections.ObjectModel.ReadOnlyCollection<PackagedFile> lstFiles = dat.Files;
				// The bar counts stored files and is advanced before each one is handled.
				this.progressBar.Maximum = lstFiles.Count;
				int iFile = 0;
				foreach (PackagedFile file in lstFiles)
				{
					iFile++;
					this.progressBar.Value = iFile;
					this.lblStatus.Text = string.Format(CultureInfo.CurrentCulture, "Processing file {0:D} of {1:D} ({2})", iFile, lstFiles.Count, file.FileName);

					// The extension keeps its dot. A name without a dot gets an empty extension
					// and is handled as an "other" file.
					string strExtension = string.Empty;
					int iDotIndex = file.FileName.LastIndexOf('.');
					if (iDotIndex >= 0)
					{
						strExtension = file.FileName.Substring(iDotIndex);
					}

					if (strExtension.Equals(".ANM", StringComparison.OrdinalIgnoreCase))
					{
						if (this.chkOptionExtractANM.Checked)
						{
							// A failed extraction ends the whole run, while failed exports below
							// are only counted and processing moves on.
							if (!this.ExtractFile(fiPath.DirectoryName, file))
							{
								iErrorCount++;
								break;
							}
						}

						if (this.chkOptionExportGraphics.Checked)
						{
							if (!this.ExportANM(fiPath.DirectoryName, file)) iErrorCount++;
						}
					}
					else if (strExtension.Equals(".PCM", StringComparison.OrdinalIgnoreCase))
					{
						if (this.chkOptionExtractPCM.Checked)
						{
							if (!this.ExtractFile(fiPath.DirectoryName, file))
							{
								iErrorCount++;
								break;
							}
						}

						if (this.chkOptionExportSound.Checked)
						{
							if (!this.ExportPCM(fiPath.DirectoryName, file)) iErrorCount++;
						}
					}
					else if (strExtension.Equals(".WIN", StringComparison.OrdinalIgnoreCase))
					{
						if (this.chkOptionExtractWIN.Checked)
						{
							if (!this.ExtractFile(fiPath.DirectoryName, file))
							{
								iErrorCount++;
								break;
							}
						}

						if (this.chkOptionExportCode.Checked)
						{
							if (!this.ExportWIN(fiPath.DirectoryName, file)) iErrorCount++;
						}
						if (this.chkOptionExportGameText.Checked)
						{
							if (!this.ExportTextFromWIN(fiPath.DirectoryName, file, this.chkOptionExportGameTextWithGraphicsChanges.Checked)) iErrorCount++;
						}
					}
					else
					{
						if (this.chkOptionExtractOther.Checked)
						{
							if (!this.ExtractFile(fiPath.DirectoryName, file))
							{
								iErrorCount++;
								break;
							}
						}

						// Attempt to export game text from text resource.
						if (this.chkOptionExportGameText.Checked)
						{
							// For a name without a dot, Substring would get a length of -1. Using
							// 0 gives an empty prefix that never matches "TEXT".
							if (iDotIndex < 0)
							{
								iDotIndex = 0;
							}

							// Only top-level names such as "TEXT.xx" pass this test, since a
							// folder prefix makes the name longer than seven characters.
							if (file.FileName.Length == 7 && file.FileName.Substring(0, iDotIndex).Equals("TEXT", StringComparison.OrdinalIgnoreCase))
							{
								if (!this.ExportTextFromStringResource(fiPath.DirectoryName, file)) iErrorCount++;
							}
						}
					}

					// Pumping messages here keeps the window repainting and lets a close request
					// set _cancel, which is checked right after.
					Application.DoEvents();
					if (this._cancel) break;
				}
			}
			catch (ArgumentException ex)
			{
				this.AppendLog("ERROR: Invalid file format: " + path, ex);
			}
			catch (IOException ex)
			{
				this.AppendLog("ERROR: I/O error attempting to read file: " + path, ex);
			}
			catch (SecurityException ex)
			{
				this.AppendLog("ERROR: Security permissions error attempting to read file: " + path, ex);
			}
			catch (UnauthorizedAccessException ex)
			{
				this.AppendLog("ERROR: Security permissions error attempting to read file: " + path, ex);
			}
			finally
			{
				// The package is disposed whether the loop finished, broke or threw; the closing
				// line is logged only if it was opened.
				if (dat != null)
				{
					this.AppendLog("Closing package file: " + path, null);
					dat.Dispose();
				}
			}

			// No summary is written after a cancel. The count includes failed exports and the
			// single extraction failure that ends the loop.
			if (!this._cancel)
			{
				if (iErrorCount == 0)
				{
					this.AppendLog("Processing completed sucessfully.", null);
				}
				else
				{
					if (iErrorCount == 1)
					{
						this.AppendLog("1 error occured during processing.", null);
					}
					else
					{
						this.AppendLog(iErrorCount.ToString("########0", CultureInfo.CurrentCulture) + " errors occured during processing.", null);
					}
				}
			}
		}
	}
}
