/*
 * Builds the main window of a text-to-speech editor: a rich text box in the middle, toolbar panels
 * above and below it, and a status strip with a clock. Four controller objects fill those panels
 * and do the real work, and the form mostly forwards menu clicks, editor keystrokes and key-ups
 * from a global keyboard listener to them. Load checks the licence, then InitPanels wires the
 * controllers, restores per-user settings from an XML DataSet and starts a one-second clock.
 * Closing copies controller settings back into the DataSet's first row and writes the file, so
 * SetUserDefault must have run before the form closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Data;
using System.Globalization;
using Microsoft.Win32;

namespace PowerSpeech
{
	public class frmPowerSpeech : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.StatusBar statusBar3;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.MenuItem miOpen;
		private System.Windows.Forms.Panel panel5;
		private System.Windows.Forms.RichTextBox rtbMain;
		private System.Windows.Forms.Splitter splitter2;
		private System.Windows.Forms.Panel panel6;
		private System.Windows.Forms.Panel panel7;
		private System.Windows.Forms.StatusBar sbTimer;
		private System.Windows.Forms.ImageList imagesTBStandard;
		private System.Windows.Forms.Panel plTTS;
		private System.Windows.Forms.Panel plFile;
		private System.Windows.Forms.Panel plMP;
		private System.Windows.Forms.ContextMenu cmRTF;
		private System.Windows.Forms.MenuItem miCut;
		private System.Windows.Forms.MenuItem miCopy;
		private System.Windows.Forms.MenuItem miPaste;
		private System.Windows.Forms.MenuItem miRead;
		private System.Windows.Forms.MenuItem miFile;
		private System.Windows.Forms.MenuItem miEdit;
		private System.Windows.Forms.MenuItem miUndo;
		private System.Windows.Forms.MenuItem miCut2;
		private System.Windows.Forms.MenuItem miCopy2;
		private System.Windows.Forms.MenuItem miPaste2;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem miRedo;
		private System.Windows.Forms.MenuItem miSelectAll;
		private System.Windows.Forms.MenuItem miUndo2;
		private System.Windows.Forms.MenuItem miRedo2;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem miSelectAll2;
		private System.Windows.Forms.MenuItem miNew;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem miSave;
		private System.Windows.Forms.MenuItem miSaveAs;
		private System.Windows.Forms.MenuItem miExit;
		private System.Windows.Forms.MenuItem miView;
		private System.Windows.Forms.MenuItem miVoice;
		private System.Windows.Forms.MenuItem miReadText;
		private System.Windows.Forms.MenuItem miSaveTextVoice;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem miHelp;
		private System.Windows.Forms.MenuItem miHTopic;
		private System.Windows.Forms.MenuItem miAbout;
		private System.Windows.Forms.MenuItem miSaveTextVoice2;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem miSelRead2;
		private System.Windows.Forms.MenuItem miIncTextSize;
		private System.Windows.Forms.MenuItem miDecTextSize;
		private System.Windows.Forms.MenuItem miTextColor;
		private System.Windows.Forms.MenuItem miBlack;
		private System.Windows.Forms.MenuItem miBlue;
		private System.Windows.Forms.MenuItem miRed;
		private System.Windows.Forms.MenuItem miGreen;
		private System.Windows.Forms.MenuItem miWhite;
		private System.Windows.Forms.MenuItem miBrown;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.Panel plFile_Select;
		private System.Windows.Forms.Panel plFile2;
		private System.Windows.Forms.Panel plSelect;
		private System.Windows.Forms.MenuItem menuItem9;
		private System.Windows.Forms.MenuItem miSelParag;
		private System.Windows.Forms.MenuItem miSelPrevParag;
		private System.Windows.Forms.MenuItem miSelNextParag;
		private System.Windows.Forms.MenuItem menuItem10;
		private System.Windows.Forms.MenuItem miSelRSentence;
		private System.Windows.Forms.MenuItem miSelRPrevSentence;
		private System.Windows.Forms.MenuItem miSelRNextSentence;
		private System.Windows.Forms.MenuItem miSelRParag;
		private System.Windows.Forms.MenuItem miSelRPrevParag;
		private System.Windows.Forms.MenuItem miSelRNextParag;
		private System.Windows.Forms.MenuItem miSelSentence;
		private System.Windows.Forms.MenuItem miSelPrevSentence;
		private System.Windows.Forms.MenuItem miSelNextSentence;
		private System.Windows.Forms.MenuItem menuItem11;
		private System.Windows.Forms.MenuItem miSelRSentence2;
		private System.Windows.Forms.MenuItem miSelRPrevSentence2;
		private System.Windows.Forms.MenuItem miSelRNextSentence2;
		private System.Windows.Forms.MenuItem miSelRParag2;
		private System.Windows.Forms.MenuItem miSelRPrevParag2;
		private System.Windows.Forms.MenuItem miSelRNextParag2;
		private System.Windows.Forms.MenuItem menuItem8;
		private System.Windows.Forms.MenuItem miSelSentence3;
		private System.Windows.Forms.MenuItem miSelPrevSentence3;
		private System.Windows.Forms.MenuItem miSelNextSentence3;
		private System.Windows.Forms.MenuItem miSelParag3;
		private System.Windows.Forms.MenuItem miSelPrevParag3;
		private System.Windows.Forms.MenuItem miSelNextParag3;
		private System.Windows.Forms.MenuItem miTools;
		private System.Windows.Forms.MenuItem miTradPhFont;
		private System.Windows.Forms.MenuItem miLicense;
		private System.Windows.Forms.MenuItem miMSSimpChinese;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Joins the lines of message boxes and of the phonetic-font instructions written into the
		/// editor.
		/// </summary>
		string newline = Environment.NewLine;
		/// <summary>
		/// Elapsed fires on a pool thread unless SynchronizingObject is set; InitPanels sets it to
		/// the form so the handler may touch controls.
		/// </summary>
		System.Timers.Timer timer1 = new System.Timers.Timer();

		/// <summary>
		/// Created with the form but inert until InitPanels calls FillPanel on each; file_ctrl and
		/// select_ctrl are later handed rtbMain and tts_ctrl, so all four act on the same editor
		/// and speech state.
		/// </summary>
		TTSctrl tts_ctrl = new TTSctrl();
		MPCtrl mp_ctrl = new MPCtrl();
		FileCtrl file_ctrl = new FileCtrl();
		SelectCtrl select_ctrl = new SelectCtrl();

		/// <summary>
		/// Starts as a bare name relative to the working directory; SetUserDefault prefixes the
		/// per-user application-data folder when APPDATA is set, and InClosing writes to whichever
		/// path results.
		/// </summary>
		string config_xml = "config.xml";
		DataSet dsConfig = new System.Data.DataSet("PowerSpeech");
		/// <summary>
		/// Null until SetUserDefault runs; InClosing dereferences it, and SetUserDefault guarantees
		/// it holds at least one row.
		/// </summary>
		DataTable dtConfig = null;
		/// <summary>
		/// Empty until SetUserDefault points it at the help document beside the executable;
		/// File.Exists on an empty path is false, so Help Topic does nothing before then.
		/// </summary>
		string menu_rtf = "";

		public frmPowerSpeech()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer components are released only on explicit disposal, not on the finalizer
			// path.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmPowerSpeech));
			this.mainMenu1 = new System.Windows.Forms.MainMenu(this.components);
			this.miFile = new System.Windows.Forms.MenuItem();
			this.miNew = new System.Windows.Forms.MenuItem();
			this.miOpen = new System.Windows.Forms.MenuItem();
			this.miSave = new System.Windows.Forms.MenuItem();
			this.miSaveAs = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.miExit = new System.Windows.Forms.MenuItem();
			this.miEdit = new System.Windows.Forms.MenuItem();
			this.miUndo = new System.Windows.Forms.MenuItem();
			this.miRedo = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.miCut2 = new System.Windows.Forms.MenuItem();
			this.miCopy2 = new System.Windows.Forms.MenuItem();
			this.miPaste2 = new System.Windows.Forms.MenuItem();
			this.miSelectAll = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItem9 = new System.Windows.Forms.MenuItem();
			this.miSelSentence = new System.Windows.Forms.MenuItem();
			this.miSelPrevSentence = new System.Windows.Forms.MenuItem();
			this.miSelNextSentence = new System.Windows.Forms.MenuItem();
			this.miSelParag = new System.Windows.Forms.MenuItem();
			this.miSelPrevParag = new System.Windows.Forms.MenuItem();
			this.miSelNextParag = new System.Windows.Forms.MenuItem();
			this.miView = new System.Windows.Forms.MenuItem();
			this.miIncTextSize = new System.Windows.Forms.MenuItem();
			this.miDecTextSize = new System.Windows.Forms.MenuItem();
			this.miVoice = new System.Windows.Forms.MenuItem();
			this.miReadText = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.miSaveTextVoice = new System.Windows.Forms.MenuItem();
			this.menuItem10 = new System.Windows.Forms.MenuItem();
			this.miSelRSentence = new System.Windows.Forms.MenuItem();
			this.miSelRPrevSentence = new System.Windows.Forms.MenuItem();
			this.miSelRNextSentence = new System.Windows.Forms.MenuItem();
			this.miSelRParag = new System.Windows.Forms.MenuItem();
			this.miSelRPrevParag = new System.Windows.Forms.MenuItem();
			this.miSelRNextParag = new System.Windows.Forms.MenuItem();
			this.miTools = new System.Windows.Forms.MenuItem();
			this.miTradPhFont = new System.Windows.Forms.MenuItem();
			this.miLicense = new System.Windows.Forms.MenuItem();
			this.miMSSimpChinese = new System.Windows.Forms.MenuItem();
			this.miHelp = new System.Windows.Forms.MenuItem();
			this.miHTopic = new System.Windows.Forms.MenuItem();
			this.miAbout = new System.Windows.Forms.MenuItem();
			this.panel1 = new System.Windows.Forms.Panel();
			this.statusBar3 = new System.Windows.Forms.StatusBar();
			this.sbTimer = new System.Windows.Forms.StatusBar();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.panel3 = new System.Windows.Forms.Panel();
			this.panel5 = new System.Windows.Forms.Panel();
			this.panel6 = new System.Windows.Forms.Panel();
			this.panel7 = new System.Windows.Forms.Panel();
			this.rtbMain = new System.Windows.Forms.RichTextBox();
			this.cmRTF = new System.Windows.Forms.ContextMenu();
			this.miUndo2 = new System.Windows.Forms.MenuItem();
			this.miRedo2 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.miCut = new System.Windows.Forms.MenuItem();
			this.miCopy = new System.Windows.Forms.MenuItem();
			this.miPaste = new System.Windows.Forms.MenuItem();
			this.miSelectAll2 = new System.Windows.Forms.MenuItem();
			this.menuItem11 = new System.Windows.Forms.MenuItem();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.miSelSentence3 = new System.Windows.Forms.MenuItem();
			this.miSelPrevSentence3 = new System.Windows.Forms.MenuItem();
			this.miSelNextSentence3 = new System.Windows.Forms.MenuItem();
			this.miSelParag3 = new System.Windows.Forms.MenuItem();
			this.miSelPrevParag3 = new System.Windows.Forms.MenuItem();
			this.miSelNextParag3 = new System.Windows.Forms.MenuItem();
			this.miSelRead2 = new System.Windows.Forms.MenuItem();
			this.miSelRSentence2 = new System.Windows.Forms.MenuItem();
			this.miSelRPrevSentence2 = new System.Windows.Forms.MenuItem();
			this.miSelRNextSentence2 = new System.Windows.Forms.MenuItem();
			this.miSelRParag2 = new System.Windows.Forms.MenuItem();
			this.miSelRPrevParag2 = new System.Windows.Forms.MenuItem();
			this.miSelRNextParag2 = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.miRead = new System.Windows.Forms.MenuItem();
			this.miSaveTextVoice2 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.miTextColor = new System.Windows.Forms.MenuItem();
			this.miBlack = new System.Windows.Forms.MenuItem();
			this.miBlue = new System.Windows.Forms.MenuItem();
			this.miRed = new System.Windows.Forms.MenuItem();
			this.miGreen = new System.Windows.Forms.MenuItem();
			this.miWhite = new System.Windows.Forms.MenuItem();
			this.miBrown = new System.Windows.Forms.MenuItem();
			this.plMP = new System.Windows.Forms.Panel();
			this.splitter2 = new System.Windows.Forms.Splitter();
			this.plFile = new System.Windows.Forms.Panel();
			this.plFile_Select = new System.Windows.Forms.Panel();
			this.plSelect = new System.Windows.Forms.Panel();
			this.plFile2 = new System.Windows.Forms.Panel();
			this.plTTS = new System.Windows.Forms.Panel();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.imagesTBStandard = new System.Windows.Forms.ImageList(this.components);
			this.panel1.SuspendLayout();
			this.panel3.SuspendLayout();
			this.panel5.SuspendLayout();
			this.panel6.SuspendLayout();
			this.panel7.SuspendLayout();
			this.plFile.SuspendLayout();
			this.plFile_Select.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.miFile,
																					  this.miEdit,
																					  this.miView,
																					  this.miVoice,
																					  this.miTools,
																					  this.miHelp});
			// 
			// miFile
			// 
			this.miFile.Index = 0;
			this.miFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				   this.miNew,
																				   this.miOpen,
																				   this.miSave,
																				   this.miSaveAs,
																				   this.menuItem1,
																				   this.miExit});
			this.miFile.Text = "File";
			// 
			// miNew
			// 
			this.miNew.Index = 0;
			this.miNew.Text = "New      Ctrl+N";
			this.miNew.Click += new System.EventHandler(this.miNew_Click);
			// 
			// miOpen
			// 
			this.miOpen.Index = 1;
			this.miOpen.Text = "Open    Ctrl+O";
			this.miOpen.Click += new System.EventHandler(this.miOpen_Click);
			// 
			// miSave
			// 
			this.miSave.Index = 2;
			this.miSave.Text = "Save    Ctrl+S";
			this.miSave.Click += new System.EventHandler(this.miSave_Click);
			// 
			// miSaveAs
			// 
			this.miSaveAs.Index = 3;
			this.miSaveAs.Text = "Save As...    Ctrl+U";
			this.miSaveAs.Click += new System.EventHandler(this.miSaveAs_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 4;
			this.menuItem1.Text = "-";
			// 
			// miExit
			// 
			this.miExit.Index = 5;
			this.miExit.Text = "Exit";
			this.miExit.Click += new System.EventHandler(this.miExit_Click);
			// 
			// miEdit
			// 
			this.miEdit.Index = 1;
			this.miEdit.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				   this.miUndo,
																				   this.miRedo,
																				   this.menuItem6,
																				   this.miCut2,
																				   this.miCopy2,
																				   this.miPaste2,
																				   this.miSelectAll,
																				   this.menuItem4,
																				   this.menuItem9});
			this.miEdit.Text = "Edit";
			// 
			// miUndo
			// 
			this.miUndo.Index = 0;
			this.miUndo.Text = "Undo    Ctrl+Z";
			this.miUndo.Click += new System.EventHandler(this.miUndo_Click);
			// 
			// miRedo
			// 
			this.miRedo.Index = 1;
			this.miRedo.Text = "Redo   Ctrl+Y";
			this.miRedo.Click += new System.EventHandler(this.miRedo_Click);
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 2;
			this.menuItem6.Text = "-";
			// 
			// miCut2
			// 
			this.miCut2.Index = 3;
			this.miCut2.Text = "Cut      Ctrl+X";
			this.miCut2.Click += new System.EventHandler(this.miCut_Click);
			// 
			// miCopy2
			// 
			this.miCopy2.Index = 4;
			this.miCopy2.Text = "Copy   Ctrl+C";
			this.miCopy2.Click += new System.EventHandler(this.miCopy_Click);
			// 
			// miPaste2
			// 
			this.miPaste2.Index = 5;
			this.miPaste2.Text = "Paste  Ctrl+V";
			this.miPaste2.Click += new System.EventHandler(this.miPaste_Click);
			// 
			// miSelectAll
			// 
			this.miSelectAll.Index = 6;
			this.miSelectAll.Text = "Select All  Ctrl+A";
			this.miSelectAll.Click += new System.EventHandler(this.miSelectAll_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 7;
			this.menuItem4.Text = "-";
			// 
			// menuItem9
			// 
			this.menuItem9.Index = 8;
			this.menuItem9.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.miSelSentence,
																					  this.miSelPrevSentence,
																					  this.miSelNextSentence,
																					  this.miSelParag,
																					  this.miSelPrevParag,
																					  this.miSelNextParag});
			this.menuItem9.Text = "Select";
			// 
			// miSelSentence
			// 
			this.miSelSentence.Index = 0;
			this.miSelSentence.Text = "Sentence";
			this.miSelSentence.Click += new System.EventHandler(this.miSelSentence_Click);
			// 
			// miSelPrevSentence
			// 
			this.miSelPrevSentence.Index = 1;
			this.miSelPrevSentence.Text = "Previous Sentence";
			this.miSelPrevSentence.Click += new System.EventHandler(this.miSelPrevSentence_Click);
			// 
			// miSelNextSentence
			// 
			this.miSelNextSentence.Index = 2;
			this.miSelNextSentence.Text = "Next Sentence";
			this.miSelNextSentence.Click += new System.EventHandler(this.miSelNextSentence_Click);
			// 
			// miSelParag
			// 
			this.miSelParag.Index = 3;
			this.miSelParag.Text = "Paragraph";
			this.miSelParag.Click += new System.EventHandler(this.miSelParag_Click);
			// 
			// miSelPrevParag
			// 
			this.miSelPrevParag.Index = 4;
			this.miSelPrevParag.Text = "Previous Paragraph";
			this.miSelPrevParag.Click += new System.EventHandler(this.miSelPrevParag_Click);
			// 
			// miSelNextParag
			// 
			this.miSelNextParag.Index = 5;
			this.miSelNextParag.Text = "Next Paragraph";
			this.miSelNextParag.Click += new System.EventHandler(this.miSelNextParag_Click);
			// 
			// miView
			// 
			this.miView.Index = 2;
			this.miView.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				   this.miIncTextSize,
																				   this.miDecTextSize});
			this.miView.Text = "View";
			// 
			// miIncTextSize
			// 
			this.miIncTextSize.Index = 0;
			this.miIncTextSize.Text = "Increase Text Size    Ctrl++";
			this.miIncTextSize.Click += new System.EventHandler(this.miIncTextSize_Click);
			// 
			// miDecTextSize
			// 
			this.miDecTextSize.Index = 1;
			this.miDecTextSize.Text = "Decrease Text Size  Ctrl+-";
			this.miDecTextSize.Click += new System.EventHandler(this.miDecTextSize_Click);
			// 
			// miVoice
			// 
			this.miVoice.Index = 3;
			this.miVoice.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					this.miReadText,
																					this.menuItem7,
																					this.miSaveTextVoice,
																					this.menuItem10});
			this.miVoice.Text = "Voice";
			// 
			// miReadText
			// 
			this.miReadText.Index = 0;
			this.miReadText.Text = "Read Text             F1";
			this.miReadText.Click += new System.EventHandler(this.miRead_Click);
			// 
			// menuItem7
			// 
			this.menuItem7.Index = 1;
			this.menuItem7.Text = "-";
			// 
			// miSaveTextVoice
			// 
			this.miSaveTextVoice.Index = 2;
			this.miSaveTextVoice.Text = "Save Text Voice    Atl + F1";
			this.miSaveTextVoice.Click += new System.EventHandler(this.miSaveTextVoice2_Click);
			// 
			// menuItem10
			// 
			this.menuItem10.Index = 3;
			this.menuItem10.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.miSelRSentence,
																					   this.miSelRPrevSentence,
																					   this.miSelRNextSentence,
																					   this.miSelRParag,
																					   this.miSelRPrevParag,
																					   this.miSelRNextParag});
			this.menuItem10.Text = "Select && Read";
			// 
			// miSelRSentence
			// 
			this.miSelRSentence.Index = 0;
			this.miSelRSentence.Text = "Sentence";
			this.miSelRSentence.Click += new System.EventHandler(this.miSelRSentence_Click);
			// 
			// miSelRPrevSentence
			// 
			this.miSelRPrevSentence.Index = 1;
			this.miSelRPrevSentence.Text = "Previous Sentence";
			this.miSelRPrevSentence.Click += new System.EventHandler(this.miSelRPrevSentence_Click);
			// 
			// miSelRNextSentence
			// 
			this.miSelRNextSentence.Index = 2;
			this.miSelRNextSentence.Text = "Next Sentence";
			this.miSelRNextSentence.Click += new System.EventHandler(this.miSelRNextSentence_Click);
			// 
			// miSelRParag
			// 
			this.miSelRParag.Index = 3;
			this.miSelRParag.Text = "Paragraph";
			this.miSelRParag.Click += new System.EventHandler(this.miSelRParag_Click);
			// 
			// miSelRPrevParag
			// 
			this.miSelRPrevParag.Index = 4;
			this.miSelRPrevParag.Text = "Previous Paragraph";
			this.miSelRPrevParag.Click += new System.EventHandler(this.miSelRPrevParag_Click);
			// 
			// miSelRNextParag
			// 
			this.miSelRNextParag.Index = 5;
			this.miSelRNextParag.Text = "Next Paragraph";
			this.miSelRNextParag.Click += new System.EventHandler(this.miSelRNextParag_Click);
			// 
			// miTools
			// 
			this.miTools.Index = 4;
			this.miTools.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					this.miTradPhFont,
																					this.miMSSimpChinese,
																					this.miLicense});
			this.miTools.Text = "Tools";
			// 
			// miTradPhFont
			// 
			this.miTradPhFont.Index = 0;
			this.miTradPhFont.Text = "Install Traditional Chinese phonetic fonts";
			this.miTradPhFont.Click += new System.EventHandler(this.miTradPhFont_Click);
			// 
			// miMSSimpChinese
			// 
			this.miMSSimpChinese.Index = 1;
			this.miMSSimpChinese.Text = "Install MS Simplified Chinese TTS";
			this.miMSSimpChinese.Click += new System.EventHandler(this.miMSSimpChinese_Click);
			// 
			// miLicense
			// 
			this.miLicense.Index = 2;
			this.miLicense.Text = "Enter License ID";
			this.miLicense.Click += new System.EventHandler(this.miLicense_Click);
			// 
			// miHelp
			// 
			this.miHelp.Index = 5;
			this.miHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				   this.miHTopic,
																				   this.miAbout});
			this.miHelp.Text = "&Help";
			// 
			// miHTopic
			// 
			this.miHTopic.Index = 0;
			this.miHTopic.Text = "Help Topic";
			this.miHTopic.Click += new System.EventHandler(this.miHTopic_Click);
			// 
			// miAbout
			// 
			this.miAbout.Index = 1;
			this.miAbout.Text = "About Power Speech";
			this.miAbout.Click += new System.EventHandler(this.miAbout_Click);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.statusBar3);
			this.panel1.Controls.Add(this.sbTimer);
			this.panel1.Controls.Add(this.statusBar1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 601);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(680, 24);
			this.panel1.TabIndex = 0;
			// 
			// statusBar3
			// 
			this.statusBar3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.statusBar3.Location = new System.Drawing.Point(112, 0);
			this.statusBar3.Name = "statusBar3";
			this.statusBar3.Size = new System.Drawing.Size(488, 24);
			this.statusBar3.SizingGrip = false;
			this.statusBar3.TabIndex = 2;
			// 
			// sbTimer
			// 
			this.sbTimer.Dock = System.Windows.Forms.DockStyle.Right;
			this.sbTimer.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.sbTimer.Location = new System.Drawing.Point(600, 0);
			this.sbTimer.Name = "sbTimer";
			this.sbTimer.Size = new System.Drawing.Size(80, 24);
			this.sbTimer.TabIndex = 1;
			// 
			// statusBar1
			// 
			this.statusBar1.Dock = System.Windows.Forms.DockStyle.Left;
			this.statusBar1.Location = new System.Drawing.Point(0, 0);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Size = new System.Drawing.Size(112, 24);
			this.statusBar1.SizingGrip = false;
			this.statusBar1.TabIndex = 0;
			// 
			// panel3
			// 
			this.panel3.Controls.Add(this.panel5);
			this.panel3.Controls.Add(this.plFile);
			this.panel3.Controls.Add(this.splitter1);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel3.Location = new System.Drawing.Point(0, 0);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(680, 601);
			this.panel3.TabIndex = 2;
			// 
			// panel5
			// 
			this.panel5.Controls.Add(this.panel6);
			this.panel5.Controls.Add(this.splitter2);
			this.panel5.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel5.Location = new System.Drawing.Point(0, 56);
			this.panel5.Name = "panel5";
			this.panel5.Size = new System.Drawing.Size(680, 542);
			this.panel5.TabIndex = 3;
			// 
			// panel6
			// 
			this.panel6.Controls.Add(this.panel7);
			this.panel6.Controls.Add(this.plMP);
			this.panel6.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel6.Location = new System.Drawing.Point(3, 0);
			this.panel6.Name = "panel6";
			this.panel6.Size = new System.Drawing.Size(677, 542);
			this.panel6.TabIndex = 4;
			// 
			// panel7
			// 
			this.panel7.Controls.Add(this.rtbMain);
			this.panel7.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel7.Location = new System.Drawing.Point(0, 0);
			this.panel7.Name = "panel7";
			this.panel7.Size = new System.Drawing.Size(677, 470);
			this.panel7.TabIndex = 2;
			// 
			// rtbMain
			// 
			this.rtbMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.rtbMain.BackColor = System.Drawing.Color.White;
			this.rtbMain.ContextMenu = this.cmRTF;
			this.rtbMain.DetectUrls = false;
			this.rtbMain.Location = new System.Drawing.Point(32, 24);
			this.rtbMain.Name = "rtbMain";
			this.rtbMain.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
			this.rtbMain.Size = new System.Drawing.Size(616, 416);
			this.rtbMain.TabIndex = 0;
			this.rtbMain.Text = "";
			this.rtbMain.KeyUp += new System.Windows.Forms.KeyEventHandler(this.rtbMain_KeyUp);
			// 
			// cmRTF
			// 
			this.cmRTF.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				  this.miUndo2,
																				  this.miRedo2,
																				  this.menuItem3,
																				  this.miCut,
																				  this.miCopy,
																				  this.miPaste,
																				  this.miSelectAll2,
																				  this.menuItem11,
																				  this.menuItem8,
																				  this.miSelRead2,
																				  this.menuItem5,
																				  this.miRead,
																				  this.miSaveTextVoice2,
																				  this.menuItem2,
																				  this.miTextColor});
			// 
			// miUndo2
			// 
			this.miUndo2.Index = 0;
			this.miUndo2.Text = "Undo      Ctrl+Z";
			this.miUndo2.Click += new System.EventHandler(this.miUndo_Click);
			// 
			// miRedo2
			// 
			this.miRedo2.Index = 1;
			this.miRedo2.Text = "Redo     Ctrl+Y";
			this.miRedo2.Click += new System.EventHandler(this.miRedo_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 2;
			this.menuItem3.Text = "-";
			// 
			// miCut
			// 
			this.miCut.Index = 3;
			this.miCut.Text = "Cut       Ctrl+X";
			this.miCut.Click += new System.EventHandler(this.miCut_Click);
			// 
			// miCopy
			// 
			this.miCopy.Index = 4;
			this.miCopy.Text = "Copy    Ctrl+C";
			this.miCopy.Click += new System.EventHandler(this.miCopy_Click);
			// 
			// miPaste
			// 
			this.miPaste.Index = 5;
			this.miPaste.Text = "Paste    Ctrl+V";
			this.miPaste.Click += new System.EventHandler(this.miPaste_Click);
			// 
			// miSelectAll2
			// 
			this.miSelectAll2.Index = 6;
			this.miSelectAll2.Text = "Select All    Ctrl+A";
			this.miSelectAll2.Click += new System.EventHandler(this.miSelectAll_Click);
			// 
			// menuItem11
			// 
			this.menuItem11.Index = 7;
			this.menuItem11.Text = "-";
			// 
			// menuItem8
			// 
			this.menuItem8.Index = 8;
			this.menuItem8.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.miSelSentence3,
																					  this.miSelPrevSentence3,
																					  this.miSelNextSentence3,
																					  this.miSelParag3,
																					  this.miSelPrevParag3,
																					  this.miSelNextParag3});
			this.menuItem8.Text = "Select";
			// 
			// miSelSentence3
			// 
			this.miSelSentence3.Index = 0;
			this.miSelSentence3.Text = "Sentence";
			this.miSelSentence3.Click += new System.EventHandler(this.miSelSentence_Click);
			// 
			// miSelPrevSentence3
			// 
			this.miSelPrevSentence3.Index = 1;
			this.miSelPrevSentence3.Text = "Previous Sentence";
			this.miSelPrevSentence3.Click += new System.EventHandler(this.miSelPrevSentence_Click);
			// 
			// miSelNextSentence3
			// 
			this.miSelNextSentence3.Index = 2;
			this.miSelNextSentence3.Text = "Next Sentence";
			this.miSelNextSentence3.Click += new System.EventHandler(this.miSelNextSentence_Click);
			// 
			// miSelParag3
			// 
			this.miSelParag3.Index = 3;
			this.miSelParag3.Text = "Paragraph";
			this.miSelParag3.Click += new System.EventHandler(this.miSelParag_Click);
			// 
			// miSelPrevParag3
			// 
			this.miSelPrevParag3.Index = 4;
			this.miSelPrevParag3.Text = "Previous Paragraph";
			this.miSelPrevParag3.Click += new System.EventHandler(this.miSelPrevParag_Click);
			// 
			// miSelNextParag3
			// 
			this.miSelNextParag3.Index = 5;
			this.miSelNextParag3.Text = "Next Paragraph";
			this.miSelNextParag3.Click += new System.EventHandler(this.miSelNextParag_Click);
			// 
			// miSelRead2
			// 
			this.miSelRead2.Index = 9;
			this.miSelRead2.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							this.miSelRSentence2,
																							this.miSelRPrevSentence2,
																							this.miSelRNextSentence2,
																							this.miSelRParag2,
																							this.miSelRPrevParag2,
																							this.miSelRNextParag2});
			this.miSelRead2.Text = "Select && Read";
			this.miSelRead2.Click += new System.EventHandler(this.miSelParagraph_Click);
			// 
			// miSelRSentence2
			// 
			this.miSelRSentence2.Index = 0;
			this.miSelRSentence2.Text = "Sentence                 F9";
			this.miSelRSentence2.Click += new System.EventHandler(this.miSelRSentence_Click);
			// 
			// miSelRPrevSentence2
			// 
			this.miSelRPrevSentence2.Index = 1;
			this.miSelRPrevSentence2.Text = "Previous Sentence    F5";
			this.miSelRPrevSentence2.Click += new System.EventHandler(this.miSelRPrevSentence_Click);
			// 
			// miSelRNextSentence2
			// 
			this.miSelRNextSentence2.Index = 2;
			this.miSelRNextSentence2.Text = "Next Sentence         F6";
			this.miSelRNextSentence2.Click += new System.EventHandler(this.miSelRNextSentence_Click);
			// 
			// miSelRParag2
			// 
			this.miSelRParag2.Index = 3;
			this.miSelRParag2.Text = "Paragraph               F10";
			this.miSelRParag2.Click += new System.EventHandler(this.miSelRParag_Click);
			// 
			// miSelRPrevParag2
			// 
			this.miSelRPrevParag2.Index = 4;
			this.miSelRPrevParag2.Text = "Previous Paragraph   F7";
			this.miSelRPrevParag2.Click += new System.EventHandler(this.miSelRPrevParag_Click);
			// 
			// miSelRNextParag2
			// 
			this.miSelRNextParag2.Index = 5;
			this.miSelRNextParag2.Text = "Next Paragraph        F8";
			this.miSelRNextParag2.Click += new System.EventHandler(this.miSelRNextParag_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 10;
			this.menuItem5.Text = "-";
			// 
			// miRead
			// 
			this.miRead.Index = 11;
			this.miRead.Text = "Read Text                   F1";
			this.miRead.Click += new System.EventHandler(this.miRead_Click);
			// 
			// miSaveTextVoice2
			// 
			this.miSaveTextVoice2.Index = 12;
			this.miSaveTextVoice2.Text = "Save Text Voice          Atl + F1";
			this.miSaveTextVoice2.Click += new System.EventHandler(this.miSaveTextVoice2_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 13;
			this.menuItem2.Text = "-";
			// 
			// miTextColor
			// 
			this.miTextColor.Index = 14;
			this.miTextColor.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						this.miBlack,
																						this.miBlue,
																						this.miRed,
																						this.miGreen,
																						this.miWhite,
																						this.miBrown});
			this.miTextColor.Text = "Text Color";
			// 
			// miBlack
			// 
			this.miBlack.Index = 0;
			this.miBlack.Text = "Black";
			this.miBlack.Click += new System.EventHandler(this.miColor_Click);
			// 
			// miBlue
			// 
			this.miBlue.Index = 1;
			this.miBlue.Text = "Blue";
			this.miBlue.Click += new System.EventHandler(this.miColor_Click);
			// 
			// miRed
			// 
			this.miRed.Index = 2;
			this.miRed.Text = "Red";
			this.miRed.Click += new System.EventHandler(this.miColor_Click);
			// 
			// miGreen
			// 
			this.miGreen.Index = 3;
			this.miGreen.Text = "Green";
			this.miGreen.Click += new System.EventHandler(this.miColor_Click);
			// 
			// miWhite
			// 
			this.miWhite.Index = 4;
			this.miWhite.Text = "White";
			this.miWhite.Click += new System.EventHandler(this.miColor_Click);
			// 
			// miBrown
			// 
			this.miBrown.Index = 5;
			this.miBrown.Text = "Brown";
			this.miBrown.Click += new System.EventHandler(this.miColor_Click);
			// 
			// plMP
			// 
			this.plMP.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.plMP.Location = new System.Drawing.Point(0, 470);
			this.plMP.Name = "plMP";
			this.plMP.Size = new System.Drawing.Size(677, 72);
			this.plMP.TabIndex = 0;
			// 
			// splitter2
			// 
			this.splitter2.Location = new System.Drawing.Point(0, 0);
			this.splitter2.Name = "splitter2";
			this.splitter2.Size = new System.Drawing.Size(3, 542);
			this.splitter2.TabIndex = 3;
			this.splitter2.TabStop = false;
			// 
			// plFile
			// 
			this.plFile.Controls.Add(this.plFile_Select);
			this.plFile.Controls.Add(this.plTTS);
			this.plFile.Dock = System.Windows.Forms.DockStyle.Top;
			this.plFile.Location = new System.Drawing.Point(0, 0);
			this.plFile.Name = "plFile";
			this.plFile.Size = new System.Drawing.Size(680, 56);
			this.plFile.TabIndex = 2;
			// 
			// plFile_Select
			// 
			this.plFile_Select.Controls.Add(this.plSelect);
			this.plFile_Select.Controls.Add(this.plFile2);
			this.plFile_Select.Dock = System.Windows.Forms.DockStyle.Top;
			this.plFile_Select.Location = new System.Drawing.Point(0, 0);
			this.plFile_Select.Name = "plFile_Select";
			this.plFile_Select.Size = new System.Drawing.Size(680, 28);
			this.plFile_Select.TabIndex = 8;
			// 
			// plSelect
			// 
			this.plSelect.Dock = System.Windows.Forms.DockStyle.Fill;
			this.plSelect.Location = new System.Drawing.Point(224, 0);
			this.plSelect.Name = "plSelect";
			this.plSelect.Size = new System.Drawing.Size(456, 28);
			this.plSelect.TabIndex = 1;
			// 
			// plFile2
			// 
			this.plFile2.Dock = System.Windows.Forms.DockStyle.Left;
			this.plFile2.Location = new System.Drawing.Point(0, 0);
			this.plFile2.Name = "plFile2";
			this.plFile2.Size = new System.Drawing.Size(224, 28);
			this.plFile2.TabIndex = 0;
			// 
			// plTTS
			// 
			this.plTTS.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.plTTS.Location = new System.Drawing.Point(0, 28);
			this.plTTS.Name = "plTTS";
			this.plTTS.Size = new System.Drawing.Size(680, 28);
			this.plTTS.TabIndex = 7;
			// 
			// splitter1
			// 
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.splitter1.Location = new System.Drawing.Point(0, 598);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(680, 3);
			this.splitter1.TabIndex = 1;
			this.splitter1.TabStop = false;
			// 
			// imagesTBStandard
			// 
			this.imagesTBStandard.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imagesTBStandard.ImageStream")));
			this.imagesTBStandard.TransparentColor = System.Drawing.Color.Silver;
			this.imagesTBStandard.Images.SetKeyName(0, "");
			this.imagesTBStandard.Images.SetKeyName(1, "");
			this.imagesTBStandard.Images.SetKeyName(2, "");
			this.imagesTBStandard.Images.SetKeyName(3, "");
			this.imagesTBStandard.Images.SetKeyName(4, "");
			this.imagesTBStandard.Images.SetKeyName(5, "");
			this.imagesTBStandard.Images.SetKeyName(6, "");
			this.imagesTBStandard.Images.SetKeyName(7, "");
			this.imagesTBStandard.Images.SetKeyName(8, "");
			this.imagesTBStandard.Images.SetKeyName(9, "");
			this.imagesTBStandard.Images.SetKeyName(10, "");
			this.imagesTBStandard.Images.SetKeyName(11, "");
			this.imagesTBStandard.Images.SetKeyName(12, "");
			this.imagesTBStandard.Images.SetKeyName(13, "");
			this.imagesTBStandard.Images.SetKeyName(14, "");
			this.imagesTBStandard.Images.SetKeyName(15, "");
			this.imagesTBStandard.Images.SetKeyName(16, "");
			// 
			// frmPowerSpeech
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(680, 625);
			this.Controls.Add(this.panel3);
			this.Controls.Add(this.panel1);
			this.Menu = this.mainMenu1;
			this.Name = "frmPowerSpeech";
			this.Text = "Power Speech";
			this.Load += new System.EventHandler(this.frmPowerSpeech_Load);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmPowerSpeech_Closing);
			this.panel1.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.panel5.ResumeLayout(false);
			this.panel6.ResumeLayout(false);
			this.panel7.ResumeLayout(false);
			this.plFile.ResumeLayout(false);
			this.plFile_Select.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Runs the message loop on this STA thread until the form closes; Windows Forms and
			// the clipboard calls made for F12 need STA.
			Application.Run(new frmPowerSpeech());
		}

		private void frmPowerSpeech_Load(object sender, System.EventArgs e)
		{
            frmLicense dlgLicense = new frmLicense();
            if (!dlgLicense.ValidLicense())
            {
                // Startup stops here unless the licence is already valid or the dialog returns OK.
                // Exit runs before any panel or timer is set up. The dialog is disposed first, or
                // Mono's finalizers dispose it and the message box it owned in an order that fails.
                if (dlgLicense.ShowDialog() != DialogResult.OK)
                {
                    dlgLicense.Dispose();
                    System.Environment.Exit(0);
                }
            }
			// Reached only with a valid licence, so otherwise no controller, settings file or
			// timer is ever set up.
			InitPanels();
		}

		private void InitPanels()
		{
			// Docking replaces the designer's anchored layout so the editor fills panel7;
			// HideSelection false keeps sentence and paragraph selections visible while toolbar
			// buttons hold focus.
			rtbMain.Dock = DockStyle.Fill;
			rtbMain.HideSelection = false;
			rtbMain.Select();
			rtbMain.BringToFront();

			// tts_ctrl gets its panel before file_ctrl and select_ctrl, which are both handed it.
			tts_ctrl.FillPanel(plTTS,rtbMain,statusBar3);
			tts_ctrl.cur_fname = "Document.rtf";
			mp_ctrl.FillPanel(plMP);	
			file_ctrl.Parent = this;
			file_ctrl.FillPanel(plFile2,rtbMain,mp_ctrl,tts_ctrl);

			select_ctrl.Parent = this;
			select_ctrl.FillPanel(plSelect,rtbMain,tts_ctrl);

			// Settings are applied only after every controller has its panel, and this call may
			// load the help document into rtbMain.
			SetUserDefault();
			
		
			// Interval 1000 gives one tick per second for the clock, and SynchronizingObject
			// marshals each tick onto the UI thread.
			timer1.Enabled=true;
			timer1.SynchronizingObject=this;
			timer1.Interval = 1000;
			timer1.Elapsed+=new System.Timers.ElapsedEventHandler(timer1_Elapsed);
			timer1.Start();
			// A static event, so the handler stays attached for the life of the process; each
			// further call of InitPanels would add another subscription.
			KeyboardListener.s_KeyEventHandler += new System.EventHandler (KeyboardListener_s_KeyEventHandler);


            rtbMain.Click += new System.EventHandler(rtbMain_Click);
		}
		void SetUserDefault()
		{
		
			// Each folder level is created in turn because the next one lives inside it; without
			// APPDATA the config file stays in the working directory.
			string app_path = Environment.GetEnvironmentVariable("APPDATA");
			if (app_path != null)
			{
				app_path += "\\Norralio";
				if (!Directory.Exists(app_path))
					Directory.CreateDirectory(app_path);
				string user_path = app_path + "\\PowerSpeech";
				if (!Directory.Exists(user_path))
					Directory.CreateDirectory(user_path);
				config_xml = user_path + "\\" + config_xml;
			}
			// ReadXml merges into dsConfig; if the file has no UserConfig table, all loaded tables
			// are discarded and an empty one replaces them.
			if (File.Exists(config_xml))
				dsConfig.ReadXml(config_xml);

			if (!dsConfig.Tables.Contains("UserConfig"))
			{
				dtConfig = new DataTable("UserConfig");
				dsConfig.Tables.Clear();
				dsConfig.Tables.Add(dtConfig);
			}
			else
				dtConfig = dsConfig.Tables["UserConfig"];
			// Keeping one row is the invariant: controllers read it here and InClosing writes
			// Rows[0], which would throw on an empty table.
			if (dtConfig.Rows.Count == 0)
				dtConfig.Rows.Add(dtConfig.NewRow());
			tts_ctrl.SetUserLastUse(dtConfig);
			select_ctrl.SetUserLastUse(dtConfig);

			// USERPROFILE falls back to "c:", and "My Documents" falls back to the profile itself;
			// with neither present, the document folders are created directly under c:.
			string profile_path = Environment.GetEnvironmentVariable("USERPROFILE");
			if (profile_path == null)
				profile_path = "c:";
			string doc_path = profile_path + "\\My Documents";
			if (!Directory.Exists(doc_path))
				doc_path = profile_path;
			string pub_path = doc_path + "\\Norralio";
			if (!Directory.Exists(pub_path))
				Directory.CreateDirectory(pub_path);
			string mydoc_path = pub_path + "\\PowerSpeech";
			menu_rtf = Application.StartupPath + "\\Power Speech menu.rtf";

			// The help document is shown only when the per-user document folder is first created,
			// which makes it a first-run display; later starts skip it.
			if (!Directory.Exists(mydoc_path))
			{
				Directory.CreateDirectory(mydoc_path);
				
				if (File.Exists(menu_rtf))
					file_ctrl.ReadRTF(rtbMain,menu_rtf,".rtf");
			}
		}
		private void miOpen_Click(object sender, System.EventArgs e)
		{
			file_ctrl.OpenFile(this,null);
		}

		private void timer1_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// The "T" pattern with invariant info gives a long time such as 14:05:09 whatever the
			// user's culture.
			sbTimer.Text = DateTime.Now.ToString("T",DateTimeFormatInfo.InvariantInfo);

			tts_ctrl.SetTime();


		}
		private void AltCommand(KeyEventArgs e)
		{
			// Alt plus an arrow only moves the selection; unlike F5 to F8 it does not read it.
			if (e.KeyCode == Keys.Up)   // Up
				select_ctrl.SelectPrevParagraph();
			else if (e.KeyCode == Keys.Down)  // Down
				select_ctrl.SelectNextParagraph();
			else if (e.KeyCode == Keys.Left)  // Left
				select_ctrl.SelectPrevSentence();
			else if (e.KeyCode == Keys.Right) // Right
				select_ctrl.SelectNextSentence();
			else if (e.KeyCode == Keys.F1)
				tts_ctrl.SaveVoice();
		}
		private void CtrlCommand(KeyEventArgs e)
		{
			// Oemplus and OemMinus are main-keyboard keys, so keypad plus and minus do not zoom.
			if (e.KeyCode == Keys.Oemplus) // +
				select_ctrl.ZoomIn();
			else if (e.KeyCode == Keys.OemMinus) // -
				select_ctrl.ZoomOut();
			else if (e.KeyCode == Keys.N)  // N
				file_ctrl.NewRTF();
			else if (e.KeyCode == Keys.O)  // O
				file_ctrl.OpenFile(this,null);
			else if (e.KeyCode == Keys.S)	// S
				file_ctrl.Save();
			else if (e.KeyCode == Keys.U)	//U
				file_ctrl.SaveAs();
		}
		private void rtbMain_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Modifiers must equal exactly Control or Alt; combinations such as Ctrl+Shift fall
			// through to the function-key branches, so Ctrl+Shift+F5 still reads the previous
			// sentence.
			if (e.Modifiers == Keys.Control)
			{
				CtrlCommand(e);
			}
			else if (e.Modifiers == Keys.Alt)
			{
				AltCommand(e);
			}
			else if (e.KeyCode == Keys.F1)
				tts_ctrl.ReadText();

			else if (e.KeyCode == Keys.F2)  // select sentence
			{
				// Passes the caret position so the sentence around it is selected.
				select_ctrl.SelectSentence(rtbMain.SelectionStart);
			}
			else if (e.KeyCode == Keys.F4)  // select paragraph 
			{
				select_ctrl.SelectParagraph();
			}
			else if (e.KeyCode == Keys.F5)  // previous sentence
			{
				select_ctrl.SelectReadPrevSentence();
			}
			else if (e.KeyCode == Keys.F6)  // next sentence
			{
				select_ctrl.SelectReadNextSentence();
			}
			else if (e.KeyCode == Keys.F7)  // previous paragraph
			{
				select_ctrl.SelectReadPrevParagraph();
			}
			else if (e.KeyCode == Keys.F8)  // next paragraph
			{
				select_ctrl.SelectReadNextParagraph();
			}
			else if (e.KeyCode == Keys.F9)  // select one setence and read it
			{
				select_ctrl.SelectReadSentence();
			}
			else if (e.KeyCode == Keys.F10)  // select one paragraph and read it
			{
				select_ctrl.SelectReadParagraph();
			}
		}

		/// <summary>
		/// Cut, copy, paste, undo, redo and select-all handlers are shared by the main menu and the
		/// editor's context menu, which wire the same methods.
		/// </summary>
		private void miCut_Click(object sender, System.EventArgs e)
		{
			rtbMain.Cut();
		}

		private void miCopy_Click(object sender, System.EventArgs e)
		{
			rtbMain.Copy();
		}

		private void miPaste_Click(object sender, System.EventArgs e)
		{
			rtbMain.Paste();
		}

		private void miRead_Click(object sender, System.EventArgs e)
		{
			tts_ctrl.ReadText();
		}

		private void miUndo_Click(object sender, System.EventArgs e)
		{
			rtbMain.Undo();
		}

		private void miRedo_Click(object sender, System.EventArgs e)
		{
			rtbMain.Redo();
		}

		private void miSelectAll_Click(object sender, System.EventArgs e)
		{
			rtbMain.SelectAll();
		}

		private void miNew_Click(object sender, System.EventArgs e)
		{
			file_ctrl.NewRTF();
		}

		private void miSaveAs_Click(object sender, System.EventArgs e)
		{
			file_ctrl.SaveAs();
		}

		private void miSave_Click(object sender, System.EventArgs e)
		{
			file_ctrl.Save();
		}
		/// <summary>
		/// Controllers copy their state into the single row, then the whole DataSet is written as
		/// XML over the previous file.
		/// </summary>
		void InClosing()
		{
			tts_ctrl.GetUserLastUse(dtConfig.Rows[0]);
			select_ctrl.GetUserLastUse(dtConfig.Rows[0]);
			dsConfig.WriteXml(config_xml);
		}

		private void miExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void miSaveTextVoice2_Click(object sender, System.EventArgs e)
		{
			tts_ctrl.SaveVoice();
		}

		private void frmPowerSpeech_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Closing is never cancelled, so settings are saved on every close.
			InClosing();

		}

		private void KeyboardListener_s_KeyEventHandler (object sender, System.EventArgs e)
		{ 
			KeyboardListener.UniversalKeyEventArgs key_args = (KeyboardListener.UniversalKeyEventArgs)e;
			// Only key-up messages act, so a held key triggers once instead of once per repeated
			// key-down.
			if (key_args.m_Msg != (uint)KeyboardListener.Message.WM_KEYUP)
				return;
			if (key_args.KeyCode == Keys.F12)
			{
				// F12 reads the clipboard aloud even when another application has focus. With no
				// Unicode text on the clipboard there is nothing to read.
				System.Windows.Forms.IDataObject iData = Clipboard.GetDataObject();
				if (iData == null) return;
	
				// Get the data in unicode and read it aloud
				string szClipboardData =(string)iData.GetData(DataFormats.UnicodeText);
				if (szClipboardData == null || szClipboardData.Length == 0) return;

				tts_ctrl.Speech(szClipboardData);
			}
			else if (key_args.KeyCode == Keys.F9)
			{
				// F9 stops any speech in progress.
				tts_ctrl.StopSpeech();
			}

		} 
		
		/// <summary>
		/// Bound to the Select &amp;&amp; Read parent item of the context menu.
		/// </summary>
		private void miSelParagraph_Click(object sender, System.EventArgs e)
		{
			select_ctrl.SelectParagraph();
		}

		private void rtbMain_Click(object sender, System.EventArgs e)
		{
		}

		private void miIncTextSize_Click(object sender, System.EventArgs e)
		{
			select_ctrl.ZoomIn();
		}

		private void miDecTextSize_Click(object sender, System.EventArgs e)
		{
			select_ctrl.ZoomOut();
		}

		private void miColor_Click(object sender, System.EventArgs e)
		{
			MenuItem mi = (MenuItem)sender;
			// Each colour item's Text is a known colour name, so FromName maps for example "Brown"
			// to Color.Brown; renaming an item changes the colour it applies.
			this.rtbMain.SelectionColor = Color.FromName(mi.Text);
		}

		/// <summary>
		/// Menu versions of F2, F4 and the Alt-arrow keys.
		/// </summary>
		private void miSelSentence_Click(object sender, System.EventArgs e)
		{
			select_ctrl.SelectSentence(rtbMain.SelectionStart);
		}

		private void miSelPrevSentence_Click(object sender, System.EventArgs e)
		{
			select_ctrl.SelectPrevSentence();
		}

		private void miSelNextSentence_Click(object sender, System.EventArgs e)
		{
			select_ctrl.SelectNextSentence();
		}

		private void miSelParag_Click(object sender, System.EventArgs e)
		{
			select_ctrl.SelectParagraph();
		}

		private void miSelPrevParag_Click(object sender, System.EventArgs e)
		{
			select_ctrl.SelectPrevParagraph();
		}

		private void miSelNextParag_Click(object sender, System.EventArgs e)
		{
			select_ctrl.SelectNextParagraph();
		}

		/// <summary>
		/// Menu versions of F9, F5, F6, F10, F7 and F8, selecting and then reading.
		/// </summary>
		private void miSelRSentence_Click(object sender, System.EventArgs e)
		{
			select_ctrl.SelectReadSentence();
		}

		private void miSelRPrevSentence_Click(object sender, System.EventArgs e)
		{
			select_ctrl.SelectReadPrevSentence();
		}

		private void miSelRNextSentence_Click(object sender, System.EventArgs e)
		{
			select_ctrl.SelectReadNextSentence();
		}

		private void miSelRParag_Click(object sender, System.EventArgs e)
		{
			select_ctrl.SelectReadParagraph();
		}

		private void miSelRPrevParag_Click(object sender, System.EventArgs e)
		{
			select_ctrl.SelectReadPrevParagraph();
		}

		private void miSelRNextParag_Click(object sender, System.EventArgs e)
		{
			select_ctrl.SelectReadNextParagraph();
		}

		private void miMSSimpChinese_Click(object sender, System.EventArgs e)
		{
			// Looks first for the setup in a LangPack folder beside the executable.
			string exe_path = Application.StartupPath + "\\LangPack\\setup.exe";
			bool file_miss = true;
			if (!File.Exists(exe_path))
			{
				int k = exe_path.IndexOf("\\Norralio");
				// A marker at position 0 counts as not found, and the sibling setup is used only
				// if that file exists.
				if (k > 0)
				{
					// k+10 keeps the marker and the backslash after it. For example,
					// "C:\P\Norralio\PS\LangPack\setup.exe" has k = 4, so the prefix is
					// "C:\P\Norralio\" and the sibling path becomes
					// "C:\P\Norralio\MS-TTS\LangPack\setup.exe".
					string exe_path2 = exe_path.Substring(0,k+10) + "MS-TTS\\LangPack\\setup.exe";
					if (File.Exists(exe_path2))
					{
						exe_path = exe_path2;
						file_miss = false;
					}
				}
				if (file_miss)
				{
					MessageBox.Show("Cannot find the setup file to install MS Simplified Chinese TTS Engineer." + newline 
								+ "You can goto Microsoft download web site and search Simplified Chinese to download the latest version.");
					return ;
				}
			}


			// The installer is launched only after OK; Cancel or closing the box returns without
			// starting it.
			if (MessageBox.Show("You are about to install Microsoft Simplified Chinese TTS Engineer." + newline 
							+ "Please note that Japanese Engine has been removed from this package." + newline
							+ "    In Microsoft Speech SDK 5.1 Language Pack - InstallShield Wizard of" + " 'Custom Setup' window" + newline 
							+ "    Select '  X  This feature will not be available.' for Japanese engine" + newline
							+ "    If you need this feature, please visit Microsoft download web site to download the full package and install it." + newline
							+ "Please click OK to proceed or Cancel to quit.", "Install MS Simplified Chinese", MessageBoxButtons.OKCancel) != DialogResult.OK)
			{
				return;
			}
			else
			{
				System.Diagnostics.Process.Start(exe_path);
				return;
			}
		}

		private void miTradPhFont_Click(object sender, System.EventArgs e)
		{
			string str = "Please follow these steps to install Chinese Phonetic zhuyin fonts (the Ruby characters)." + newline + "" + newline 
						+ "1. Download the file at " + newline 
						+ "     http://www.norralio.example/PowerSpeech/phonetic_fonts.exe " + newline 
						+ newline 
						+ "2. run (double click it) phonetic_fonts.exe to install the fonts (totally five sets)" + newline 
						+ "";
			// Assigning Text replaces the whole document, including unsaved edits, with plain-text
			// instructions.
			rtbMain.SelectionLength = 0;
			rtbMain.Text = str;
		}

		private void miHTopic_Click(object sender, System.EventArgs e)
		{
			// Reloads the same help document shown on first run.
			if (File.Exists(menu_rtf))
				file_ctrl.ReadRTF(rtbMain,menu_rtf,".rtf");
		}

		private void miAbout_Click(object sender, System.EventArgs e)
		{
			MessageBox.Show("Power Speech v1.0 from norralio.example");
		}

		private void miLicense_Click(object sender, System.EventArgs e)
		{
			// The dialog's result is ignored.
			frmLicense dlg = new frmLicense();
			dlg.ShowDialog();
		}
	}
}
