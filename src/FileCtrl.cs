/*
 * A Windows Forms control supplies a file toolbar (new, open, save, save as, undo, cut, copy,
 * paste) that acts on a RichTextBox handed to it later. FillPanel has to run before any other
 * member, because it moves the toolbar into the host panel and stores the text box, media player
 * control and speech control that the other methods dereference. Opening an .rtf or .txt file
 * loads the text and then looks for audio with the same base name, while opening an audio file
 * only hands it to the player. Every change of the current file name goes through UpdateCurFname,
 * which passes the name to the speech control and to the parent's title. GetPDFText converts a PDF
 * with an external program and loads the plain-text result.
 */
using System;
using System.Windows;
using System.Drawing;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Forms;

namespace PowerSpeech
{
	public class FileCtrl : UserControl
	{
		private System.Windows.Forms.ImageList ilFile;
		private System.Windows.Forms.ToolBarButton tbbOpen;
		private System.Windows.Forms.ToolBarButton tbbSave;
		private System.Windows.Forms.ToolBarButton tbbUndo;
		private System.Windows.Forms.ToolBarButton tbbCut;
		private System.Windows.Forms.ToolBarButton tbbCopy;
		private System.Windows.Forms.ToolBarButton tbbPaste;
		private System.Windows.Forms.ToolBar tbFile;
		private System.Windows.Forms.Panel plFile;
		private System.Windows.Forms.ToolBarButton tbbNew;
		private System.Windows.Forms.ToolBarButton tbbSaveAs;
		private System.ComponentModel.IContainer components;

		private RichTextBox rtbMain = null;
		private MPCtrl mp_ctrl = null;
		private TTSctrl tts_ctrl = null;
		/// <summary>
		/// Chosen path without its extension, set by OpenFile and used to find matching audio.
		/// </summary>
		private string base_fname = null;
		private string ext = "";
		/// <summary>
		/// Placeholder name; while cur_fname still equals it, Save prompts for a name instead of
		/// writing.
		/// </summary>
		private string default_fname = "Document.rtf";
		private string cur_fname = "";

		/// <summary>
		/// Converter expected in the application's startup folder; GetPDFText runs it.
		/// </summary>
		static string pdftotext_exe = Application.StartupPath +"\\\\"+"pdftotext.exe";

		public FileCtrl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FileCtrl));
			this.plFile = new System.Windows.Forms.Panel();
			this.tbFile = new System.Windows.Forms.ToolBar();
			this.tbbNew = new System.Windows.Forms.ToolBarButton();
			this.tbbOpen = new System.Windows.Forms.ToolBarButton();
			this.tbbSave = new System.Windows.Forms.ToolBarButton();
			this.tbbUndo = new System.Windows.Forms.ToolBarButton();
			this.tbbCut = new System.Windows.Forms.ToolBarButton();
			this.tbbCopy = new System.Windows.Forms.ToolBarButton();
			this.tbbPaste = new System.Windows.Forms.ToolBarButton();
			this.ilFile = new System.Windows.Forms.ImageList(this.components);
			this.tbbSaveAs = new System.Windows.Forms.ToolBarButton();
			this.plFile.SuspendLayout();
			this.SuspendLayout();

			this.plFile.Controls.Add(this.tbFile);
			this.plFile.Location = new System.Drawing.Point(72, 16);
			this.plFile.Name = "plFile";
			this.plFile.Size = new System.Drawing.Size(448, 40);
			this.plFile.TabIndex = 0;
			this.tbFile.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																					   this.tbbNew,
																					   this.tbbOpen,
																					   this.tbbSave,
																					   this.tbbSaveAs,
																					   this.tbbUndo,
																					   this.tbbCut,
																					   this.tbbCopy,
																					   this.tbbPaste});
			this.tbFile.DropDownArrows = true;
			this.tbFile.ImageList = this.ilFile;
			this.tbFile.Location = new System.Drawing.Point(0, 0);
			this.tbFile.Name = "tbFile";
			this.tbFile.ShowToolTips = true;
			this.tbFile.Size = new System.Drawing.Size(448, 28);
			this.tbFile.TabIndex = 0;
			this.tbFile.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.tbFile_ButtonClick);
			this.tbbNew.ImageIndex = 0;
			this.tbbNew.Tag = "tbbNew";
			this.tbbNew.ToolTipText = "New Blank RTF";
			this.tbbOpen.ImageIndex = 1;
			this.tbbOpen.Tag = "tbbOpen";
			this.tbbOpen.ToolTipText = "Open a Document";
			this.tbbSave.ImageIndex = 2;
			this.tbbSave.Tag = "tbbSave";
			this.tbbSave.ToolTipText = "Save Current RTF";
			this.tbbUndo.ImageIndex = 3;
			this.tbbUndo.Tag = "tbbUndo";
			this.tbbUndo.ToolTipText = "Undo";
			this.tbbCut.ImageIndex = 4;
			this.tbbCut.Tag = "tbbCut";
			this.tbbCut.ToolTipText = "Cut";
			this.tbbCopy.ImageIndex = 5;
			this.tbbCopy.Tag = "tbbCopy";
			this.tbbCopy.ToolTipText = "Copy";
			this.tbbPaste.ImageIndex = 6;
			this.tbbPaste.Tag = "tbbPaste";
			this.tbbPaste.ToolTipText = "Paste";
			this.ilFile.ImageSize = new System.Drawing.Size(16, 16);
			this.ilFile.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilFile.ImageStream")));
			this.ilFile.TransparentColor = System.Drawing.Color.Silver;

			this.tbbSaveAs.ImageIndex = 7;
			this.tbbSaveAs.ToolTipText = "Save As";

			this.Controls.Add(this.plFile);
			this.Name = "FileCtrl";
			this.Size = new System.Drawing.Size(544, 112);
			this.plFile.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion
		public void FillPanel(Panel plTarget, RichTextBox rtb_source,
			MPCtrl mp_ctrl_in, TTSctrl tts_ctrl_in)
		{
			// The count is taken once and index 0 is moved on each pass, because removing a
			// control shifts the remaining ones down.
			int n = plFile.Controls.Count; 
			while(n > 0)
			{
				Control cc = plFile.Controls[0];
				plFile.Controls.Remove(cc);
				plTarget.Controls.Add(cc);
				n--;
			}

			rtbMain = rtb_source;
			mp_ctrl = mp_ctrl_in;
			tts_ctrl = tts_ctrl_in;
			// Starting at the placeholder name makes the first Save open the Save As dialog.
			UpdateCurFname(default_fname);
		}

		public void NewRTF()
		{
			// Mono's RichTextBox keeps the old selection while its text is replaced and then fails
			// when the scroll bar asks for it, so the selection is collapsed first.
			rtbMain.SelectionLength = 0;
			rtbMain.Clear();
			UpdateCurFname(default_fname);
		}

		private void tbFile_ButtonClick(object sender, 
			System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// Buttons are matched by reference, not by their Tag strings.
			if(e.Button == tbbNew)
			{
				NewRTF();
			}
			else if(e.Button == tbbOpen)
			{
				OpenFile(this, null);
			}
			else if(e.Button == tbbSave)
			{
				Save();
			}
			else if(e.Button == tbbSaveAs)
			{
				SaveAs();
			}
			else if(e.Button == tbbUndo)
			{
				rtbMain.Undo();
			}
			else if(e.Button == tbbCut)
			{
				rtbMain.Cut();
			}
			else if(e.Button == tbbCopy)
			{
				rtbMain.Copy();
			}
			else if(e.Button == tbbPaste)
			{
				rtbMain.Paste();
			}
		}

		/// <summary>
		/// Checks .mp3, then .wav, then .wma and opens only the first one found, so "C:\docs\talk"
		/// opens talk.mp3 even if talk.wav also exists. If none exists, the player is left as it
		/// was.
		/// </summary>
		private void CheckMP3(string basename)
		{
			string mp3_file = basename + ".mp3";
			string wav_file = basename + ".wav";
			string wma_file = basename + ".wma";

			if(File.Exists(mp3_file)) { mp_ctrl.Open(mp3_file); }
			else if(File.Exists(wav_file)) { mp_ctrl.Open(wav_file); }
			else if(File.Exists(wma_file)) { mp_ctrl.Open(wma_file); }
		}

		/// <summary>
		/// Expects a lowercase extension with its dot; any extension other than .txt or .rtf clears
		/// the box. The return value is always an empty string.
		/// </summary>
		public string ReadRTF(RichTextBox rtbIn, string in_file, string ext)
		{
			rtbIn.SelectionLength = 0;
			if(ext.Equals(".txt")) rtbIn.LoadFile(in_file, RichTextBoxStreamType.PlainText);
			else if(ext.Equals(".rtf")) rtbIn.LoadFile(in_file);
			else { rtbIn.Clear(); }
			// Mono's LoadFile leaves Modified false; .NET sets it, and SelectCtrl rebuilds its
			// sentence and paragraph lists only while it is set.
			rtbIn.Modified = true;
			UpdateCurFname(in_file);
			return "";
		}

		/// <summary>
		/// The title is set only when the control has a parent, and FileInfo.Name drops the folder,
		/// so "C:\docs\notes.rtf" shows as "Power Speech - notes.rtf".
		/// </summary>
		private void UpdateCurFname(string new_fname)
		{
			cur_fname = new_fname;
			tts_ctrl.cur_fname = cur_fname;
			if(this.Parent != null)
			{
				FileInfo fi = new FileInfo(cur_fname);
				this.Parent.Text = "Power Speech - " + fi.Name;
			}
		}

		public void SaveAs()
		{
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Title = "Save RTF or TXT file";
			sfd.FileName = cur_fname; 
			sfd.Filter = "Save as an RTF file (*.rtf)|*.rtf|Save as a TEXT file (*.txt)|*.txt";
			if(sfd.ShowDialog() == DialogResult.OK)
			{
				// Takes the last four characters, lowercased, so "Report.RTF" gives ".rtf".
				string ext = sfd.FileName.Substring(sfd.FileName.Length-4).ToLower();

				if( ext == ".rtf") rtbMain.SaveFile(sfd.FileName);
				else if( ext ==".txt") 
				{
					rtbMain.SaveFile(sfd.FileName, RichTextBoxStreamType.PlainText);
				}
				// Any other extension is written as Save writes it.
				else rtbMain.SaveFile(sfd.FileName);
				UpdateCurFname(sfd.FileName);
			} 
		}

		public void Save()
		{
			// After a Save As has set a real name, Save writes straight to it, choosing plain text
			// only for a .txt ending.
			if(cur_fname == default_fname) { SaveAs(); }
			else if(cur_fname.ToLower().EndsWith(".txt"))
			{
				rtbMain.SaveFile(cur_fname, RichTextBoxStreamType.PlainText);
			}
			else
			{
				rtbMain.SaveFile(cur_fname);
			}
		}

		public static string GetPDFText(RichTextBox rtbOut, string pdf_file)
		{
			ProcessStartInfo ps = new ProcessStartInfo();
			ps.CreateNoWindow = true;
			ps.UseShellExecute = false;
			ps.FileName = pdftotext_exe;
			// The temporary file goes beside the PDF with its last four characters replaced, so
			// "book.pdf" becomes "book.tmp". The method waits for the converter to exit before
			// loading that file, then deletes it, so the path it returns no longer exists.
			string tmp_file = pdf_file.Substring(0, pdf_file.Length-4) + ".tmp";
			ps.Arguments = "\"" + pdf_file + "\" \"" + tmp_file + "\"";
			Process p = Process.Start(ps);
			p.WaitForExit();
			p.Close();
			rtbOut.SelectionLength = 0;
			rtbOut.LoadFile(tmp_file, RichTextBoxStreamType.PlainText);
			File.Delete(tmp_file);
			return tmp_file;
		}

		public void OpenFile(object sender, EventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Title = "Open a Document/Media File";

			ofd.Filter = "RTF (*.rtf); TXT (*.txt)|*.rtf;*.txt|Rich Text Format (*.rtf)|*.rtf|Text file (*.txt)|*.txt|MP3 (*.mp3); WAVE (*.wav); WMA (*.wma)|*.mp3;*.wav;*.wma";
			// A cancelled dialog returns without changing any state.
			if(ofd.ShowDialog() != DialogResult.OK) { return; }
			FileInfo fi = new FileInfo(ofd.FileName);
			ext = fi.Extension.ToLower();
			// For "C:\x\talk.rtf", ext is ".rtf" and base_fname is "C:\x\talk".
			base_fname = ofd.FileName.Substring(0, ofd.FileName.Length - ext.Length);

			if (ext == ".txt-")
			{
				try
				{
					//Open the chosen file
					FileStream fs = new FileStream(ofd.FileName, 
						FileMode.Open, FileAccess.Read);
					//Read from the chosen file with the binary reader
					BinaryReader br = new BinaryReader(fs);
					//Append the characters of chosen file to the string builder
					StringBuilder sb = new StringBuilder();
					sb.Append(br.ReadChars((int)br.BaseStream.Length/2));
					//Convert the string builder to a string
					String strFile = sb.ToString();

					//Copy the chosen file to the rich textbox
					rtbMain.Text = strFile; 
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.ToString());
				}

			}
			else if(ext == ".rtf" || ext == ".txt")
			{
				// The zoom is saved before the load and put back afterwards, so the view keeps its
				// zoom across opening a document.
				float zoom_save = rtbMain.ZoomFactor;
				ReadRTF(rtbMain, ofd.FileName, ext);
				rtbMain.BringToFront();
				rtbMain.ZoomFactor = zoom_save;
				// The audio lookup runs only after the text has loaded.
				CheckMP3(base_fname);
			}
			else if(ext == ".wav" || ext == ".mp3" || ext == ".wma")
			{
				mp_ctrl.Open(ofd.FileName);
			}
			else { MessageBox.Show("did not catch the extension  " + ext); }
		}
	}
}
