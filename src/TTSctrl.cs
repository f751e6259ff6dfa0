/*
 * A user control that reads text from a host RichTextBox aloud, or saves it as a sound file, using
 * SpeechLib voices. Text2ArrayStr splits the text into runs of characters above 255 and runs at or
 * below 255, kept in alText. NextSegment speaks each run with the Chinese or English reading
 * voice. Each voice's EndStream, after an optional delay_timer pause, calls NextSegment again
 * until the list runs out and Stop resets the toolbar. FillPanel must be called first: it sets
 * rtbMain, runs the load step and moves the controls onto the host's panel. Saving walks the same
 * list but speaks each run synchronously into a wave file, which lame.exe can then turn into an
 * MP3.
 */
using System;

using System.IO;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using System.Data;
using System.Text;
using SpeechLib;
using AxMediaPlayer;			


namespace PowerSpeech
{
	public partial class TTSctrl : System.Windows.Forms.UserControl
	{
		private static string newline = Environment.NewLine;
		
		/// <summary>
		/// The MP3 encoder is expected next to the program's executable; Wave2MP3 runs it from
		/// here.
		/// </summary>
		private static string lame_exe = Application.StartupPath + @"\lame.exe";

		private System.Windows.Forms.ImageList ilTTS;
		private System.Windows.Forms.Panel plTTS;
		private System.Windows.Forms.TrackBar tbVolume;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.NumericUpDown nudEn;
		private System.Windows.Forms.NumericUpDown nudCh;
		private System.Windows.Forms.ToolBarButton separator1;
		private System.Windows.Forms.ToolBarButton tbbStartSpeak;
		private System.Windows.Forms.ToolBarButton tbbStopSpeak;
		private System.Windows.Forms.ToolBarButton separator2;
		private System.Windows.Forms.ToolBarButton tbbSave;
		private System.Windows.Forms.ToolBarButton separator4;
		private RichTextBox rtbMain = null;
		private StatusBar statusBar1 = null;
		private bool _bDebug = false;
		/// <summary>
		/// Image indexes in ilTTS for the start button. Start and speak share image 2, and the
		/// button swaps to image 3 while speaking so that the next click pauses.
		/// </summary>
		private const int tts_starting_ix = 2;
		private const int tts_speak_ix = 2;
		private const int tts_pause_ix = 3;
		private const int tts_stop_ix = 4;

		/// <summary>
		/// Drives the start button in tbTTS_ButtonClick: READY begins reading, SPEAKING pauses and
		/// PAUSE resumes.
		/// </summary>
		private enum ACT_STATE
		{
			SPEAKING,
			PAUSE,
			READY
		}
		private ACT_STATE tts_state = ACT_STATE.READY;
		/// <summary>
		/// Asynchronous speaking returns at once; the end of each run is reported through the
		/// voice's EndStream event.
		/// </summary>
		private SpeechLib.SpeechVoiceSpeakFlags spFlags = SpeechVoiceSpeakFlags.SVSFlagsAsync;
		/// <summary>
		/// The voice of the run now being spoken. new_voice_EndStream compares it with _chVoice to
		/// choose a delay, and the volume bar changes only this voice.
		/// </summary>
		private SpeechLib.SpVoice _curVoice = null;
		private SpeechLib.SpVoice _chVoice = null;
		private SpeechLib.SpVoice _enVoice = null;

		private System.Windows.Forms.ToolBar tbTTS;
		private System.Windows.Forms.ToolTip tool_tip = new System.Windows.Forms.ToolTip();
		private System.Windows.Forms.NumericUpDown nudEnSpd;
		private string cur_filename = null;
		private System.Windows.Forms.ComboBox cbEnVoice;
		/// <summary>
		/// The traditional name is an alias that Load adds, mapped to the simplified voice's token;
		/// choosing it makes TradOrSimp convert text before speaking.
		/// </summary>
		private string _ms_trad_name = "Microsoft Traditional Chinese";
		private string _ms_simp_name = "Microsoft Simplified Chinese";
		private System.Windows.Forms.ComboBox cbChVoice;
		public bool hasSimpChVoice = false;
		private System.Windows.Forms.NumericUpDown nudChSpd;
		/// <summary>
		/// Maps each voice name shown in the two combo boxes to its SpObjectToken, and is also used
		/// to check restored names in SetUserLastUse.
		/// </summary>
		private SortedList _slName2Token = new SortedList(32);
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		public TTSctrl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// Made here so that components disposes it with the control.
			delay_timer = new System.Windows.Forms.Timer(components);
			delay_timer.Tick += new EventHandler(delay_timer_Tick);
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TTSctrl));
			this.ilTTS = new System.Windows.Forms.ImageList(this.components);
			this.plTTS = new System.Windows.Forms.Panel();
			this.nudChSpd = new System.Windows.Forms.NumericUpDown();
			this.cbChVoice = new System.Windows.Forms.ComboBox();
			this.nudEnSpd = new System.Windows.Forms.NumericUpDown();
			this.nudCh = new System.Windows.Forms.NumericUpDown();
			this.nudEn = new System.Windows.Forms.NumericUpDown();
			this.label1 = new System.Windows.Forms.Label();
			this.tbVolume = new System.Windows.Forms.TrackBar();
			this.cbEnVoice = new System.Windows.Forms.ComboBox();
			this.tbTTS = new System.Windows.Forms.ToolBar();
			this.separator1 = new System.Windows.Forms.ToolBarButton();
			this.tbbStartSpeak = new System.Windows.Forms.ToolBarButton();
			this.tbbStopSpeak = new System.Windows.Forms.ToolBarButton();
			this.separator2 = new System.Windows.Forms.ToolBarButton();
			this.tbbSave = new System.Windows.Forms.ToolBarButton();
			this.separator4 = new System.Windows.Forms.ToolBarButton();
			this.plTTS.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudChSpd)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudEnSpd)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudCh)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudEn)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.tbVolume)).BeginInit();
			this.SuspendLayout();
			// 
			// ilTTS
			// 
			this.ilTTS.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilTTS.ImageStream")));
			this.ilTTS.TransparentColor = System.Drawing.Color.Transparent;
			this.ilTTS.Images.SetKeyName(0, "");
			this.ilTTS.Images.SetKeyName(1, "");
			this.ilTTS.Images.SetKeyName(2, "");
			this.ilTTS.Images.SetKeyName(3, "");
			this.ilTTS.Images.SetKeyName(4, "");
			this.ilTTS.Images.SetKeyName(5, "");
			this.ilTTS.Images.SetKeyName(6, "");
			this.ilTTS.Images.SetKeyName(7, "");
			this.ilTTS.Images.SetKeyName(8, "");
			this.ilTTS.Images.SetKeyName(9, "");
			this.ilTTS.Images.SetKeyName(10, "");
			this.ilTTS.Images.SetKeyName(11, "");
			// 
			// plTTS
			// 
			this.plTTS.Controls.Add(this.nudChSpd);
			this.plTTS.Controls.Add(this.cbChVoice);
			this.plTTS.Controls.Add(this.nudEnSpd);
			this.plTTS.Controls.Add(this.nudCh);
			this.plTTS.Controls.Add(this.nudEn);
			this.plTTS.Controls.Add(this.label1);
			this.plTTS.Controls.Add(this.tbVolume);
			this.plTTS.Controls.Add(this.cbEnVoice);
			this.plTTS.Controls.Add(this.tbTTS);
			this.plTTS.Location = new System.Drawing.Point(24, 24);
			this.plTTS.Name = "plTTS";
			this.plTTS.Size = new System.Drawing.Size(637, 72);
			this.plTTS.TabIndex = 1;
			// 
			// nudChSpd
			// 
			this.nudChSpd.BackColor = System.Drawing.Color.PaleGreen;
			this.nudChSpd.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.nudChSpd.Location = new System.Drawing.Point(289, 5);
			this.nudChSpd.Maximum = new System.Decimal(new int[] {
																	 40,
																	 0,
																	 0,
																	 0});
			this.nudChSpd.Minimum = new System.Decimal(new int[] {
																	 30,
																	 0,
																	 0,
																	 -2147483648});
			this.nudChSpd.Name = "nudChSpd";
			this.nudChSpd.Size = new System.Drawing.Size(44, 23);
			this.nudChSpd.TabIndex = 10;
			this.nudChSpd.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.nudChSpd.Value = new System.Decimal(new int[] {
																   20,
																   0,
																   0,
																   -2147483648});
			// 
			// cbChVoice
			// 
			this.cbChVoice.Location = new System.Drawing.Point(332, 5);
			this.cbChVoice.Name = "cbChVoice";
			this.cbChVoice.Size = new System.Drawing.Size(152, 21);
			this.cbChVoice.TabIndex = 9;
			this.cbChVoice.SelectedIndexChanged += new System.EventHandler(this.cbChVoice_SelectedIndexChanged);
			// 
			// nudEnSpd
			// 
			this.nudEnSpd.BackColor = System.Drawing.Color.PaleGreen;
			this.nudEnSpd.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.nudEnSpd.Location = new System.Drawing.Point(99, 4);
			this.nudEnSpd.Maximum = new System.Decimal(new int[] {
																	 30,
																	 0,
																	 0,
																	 0});
			this.nudEnSpd.Minimum = new System.Decimal(new int[] {
																	 40,
																	 0,
																	 0,
																	 -2147483648});
			this.nudEnSpd.Name = "nudEnSpd";
			this.nudEnSpd.Size = new System.Drawing.Size(40, 23);
			this.nudEnSpd.TabIndex = 8;
			this.nudEnSpd.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.nudEnSpd.Value = new System.Decimal(new int[] {
																   5,
																   0,
																   0,
																   -2147483648});
			// 
			// nudCh
			// 
			this.nudCh.BackColor = System.Drawing.Color.Salmon;
			this.nudCh.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.nudCh.Location = new System.Drawing.Point(486, 5);
			this.nudCh.Maximum = new System.Decimal(new int[] {
																  60,
																  0,
																  0,
																  0});
			this.nudCh.Name = "nudCh";
			this.nudCh.Size = new System.Drawing.Size(40, 23);
			this.nudCh.TabIndex = 7;
			this.nudCh.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.nudCh.ValueChanged += new System.EventHandler(this.nudCh_ValueChanged);
			// 
			// nudEn
			// 
			this.nudEn.BackColor = System.Drawing.Color.Salmon;
			this.nudEn.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.nudEn.Location = new System.Drawing.Point(244, 4);
			this.nudEn.Maximum = new System.Decimal(new int[] {
																  60,
																  0,
																  0,
																  0});
			this.nudEn.Name = "nudEn";
			this.nudEn.Size = new System.Drawing.Size(40, 23);
			this.nudEn.TabIndex = 6;
			this.nudEn.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.nudEn.ValueChanged += new System.EventHandler(this.nudEn_ValueChanged);
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.Gold;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.Location = new System.Drawing.Point(529, 5);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(22, 23);
			this.label1.TabIndex = 4;
			this.label1.Text = "V.";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// tbVolume
			// 
			this.tbVolume.AutoSize = false;
			this.tbVolume.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(192)), ((System.Byte)(192)));
			this.tbVolume.Location = new System.Drawing.Point(550, 4);
			this.tbVolume.Maximum = 100;
			this.tbVolume.Name = "tbVolume";
			this.tbVolume.Size = new System.Drawing.Size(88, 24);
			this.tbVolume.TabIndex = 3;
			this.tbVolume.TickStyle = System.Windows.Forms.TickStyle.None;
			this.tbVolume.Value = 75;
			this.tbVolume.Scroll += new System.EventHandler(this.tbVolume_Scroll);
			// 
			// cbEnVoice
			// 
			this.cbEnVoice.Location = new System.Drawing.Point(139, 5);
			this.cbEnVoice.Name = "cbEnVoice";
			this.cbEnVoice.Size = new System.Drawing.Size(104, 21);
			this.cbEnVoice.TabIndex = 2;
			this.cbEnVoice.SelectedIndexChanged += new System.EventHandler(this.cbEnVoice_SelectedIndexChanged);
			// 
			// tbTTS
			// 
			this.tbTTS.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																					 this.separator1,
																					 this.tbbStartSpeak,
																					 this.tbbStopSpeak,
																					 this.separator2,
																					 this.tbbSave,
																					 this.separator4});
			this.tbTTS.ButtonSize = new System.Drawing.Size(23, 22);
			this.tbTTS.Dock = System.Windows.Forms.DockStyle.None;
			this.tbTTS.DropDownArrows = true;
			this.tbTTS.ImageList = this.ilTTS;
			this.tbTTS.Location = new System.Drawing.Point(3, 3);
			this.tbTTS.Name = "tbTTS";
			this.tbTTS.ShowToolTips = true;
			this.tbTTS.Size = new System.Drawing.Size(86, 28);
			this.tbTTS.TabIndex = 0;
			this.tbTTS.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.tbTTS_ButtonClick);
			// 
			// separator1
			// 
			this.separator1.Name = "separator1";
			this.separator1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.separator1.Tag = "separator1";
			// 
			// tbbStartSpeak
			// 
			this.tbbStartSpeak.ImageIndex = 2;
			this.tbbStartSpeak.Name = "tbbStartSpeak";
			this.tbbStartSpeak.Tag = "tbbStartSpeak";
			this.tbbStartSpeak.ToolTipText = "Start Speaking";
			// 
			// tbbStopSpeak
			// 
			this.tbbStopSpeak.Enabled = false;
			this.tbbStopSpeak.ImageIndex = 4;
			this.tbbStopSpeak.Name = "tbbStopSpeak";
			this.tbbStopSpeak.Tag = "tbbStopSpeak";
			this.tbbStopSpeak.ToolTipText = "Stop Speaking";
			// 
			// separator2
			// 
			this.separator2.Name = "separator2";
			this.separator2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.separator2.Tag = "separator2";
			// 
			// tbbSave
			// 
			this.tbbSave.ImageIndex = 8;
			this.tbbSave.Name = "tbbSave";
			this.tbbSave.Tag = "tbbSave";
			this.tbbSave.ToolTipText = "Save sound file";
			// 
			// separator4
			// 
			this.separator4.Name = "separator4";
			this.separator4.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.separator4.Tag = "separator4";
			// 
			// TTSctrl
			// 
			this.Controls.Add(this.plTTS);
			this.Name = "TTSctrl";
			this.Size = new System.Drawing.Size(664, 120);
			this.Load += new System.EventHandler(this.TTSctrl_Load);
			this.plTTS.ResumeLayout(false);
			this.plTTS.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudChSpd)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudEnSpd)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudCh)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudEn)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.tbVolume)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Load is called here directly because rtbMain must be set before it runs, since Load may
		/// write install steps into it. The status bar is only stored afterwards.
		/// </summary>
		public void FillPanel(Panel plTarget, RichTextBox rtbIn, StatusBar statusBarIn)
		{
			rtbMain = rtbIn;
			TTSctrl_Load(this, null);

			// The count is taken once because each move removes index 0 and shrinks the
			// collection; with 9 controls the loop runs exactly 9 times.
			int total_ctrl = plTTS.Controls.Count;
			while (total_ctrl > 0)
			{
				Control ctrl = plTTS.Controls[0];
				plTTS.Controls.Remove(ctrl);
				plTarget.Controls.Add(ctrl);
				total_ctrl--;
			}

			statusBar1 = statusBarIn;
		}

		/// <summary>
		/// Write-only. SaveVoice drops the last four characters to offer a default name, e.g.
		/// "story.txt" gives "story".
		/// </summary>
		public string cur_fname
		{
			set
			{
				cur_filename = value;
			}
		}

		/// <summary>
		/// Runs the encoder hidden with both paths quoted, then blocks until it exits, so the wave
		/// file is complete before it may be deleted.
		/// </summary>
		public static void Wave2MP3(string wave_file, string mp3_file, bool delete_wave_file)
		{
			System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
			psi.FileName = lame_exe;
			psi.Arguments = "\"" + wave_file + "\" \"" + mp3_file + "\"";
			psi.CreateNoWindow = true;
			psi.UseShellExecute = false;
			System.Diagnostics.Process task = System.Diagnostics.Process.Start(psi);
			
			task.WaitForExit();
			task.Close();

			if (delete_wave_file)
			{
				try
				{
					File.Delete(wave_file);
				}
				catch (Exception e)
				{
					// A failed delete is reported and not rethrown; the MP3 has already been
					// written by then.
					MessageBox.Show("Cannot delete the wave file. " + newline + wave_file + newline + e.ToString());
				}
			}
		}

		private void InstallMSLangPackInstruct()
		{
			string txt =
				"Please follow these steps to install Microsoft Simplified Chinese TTS engine." + newline +
				"" + newline +
				"1. Download the file at " + newline +
				"     http://downloads.example/PowerSpeech/speechsdk51LangPack.exe " + newline + newline +
				"2. run speechsdk51LangPack.exe to uncompress the file." + newline +
				"     click 'Unzip' button in WinZip Self-Extractor window" + newline + 
				newline +
				"3. Go to the uncompressed directory, the default is .\\LangPack, and run setup.exe (double click it)" + newline +
				newline +
				"4. Exit this program and rerun it again.";
			rtbMain.Text = txt;
		}

		/// <summary>
		/// Lists every installed voice. Voices whose Language attribute is "804" go to the Chinese
		/// box and all others to the English box. With no voices at all, the program exits.
		/// </summary>
		private void TTSctrl_Load(object sender, System.EventArgs e)
		{
			SpeechLib.SpVoice list_voice = new SpeechLib.SpVoiceClass();

			SpeechLib.ISpeechObjectTokens os = list_voice.GetVoices(null, null);
			if (os.Count == 0)
			{
				MessageBox.Show("Your system didnot install any voice." + newline +
					"Please install voices first before running this program." +
					"Click OK to terminate the program.");
				System.Environment.Exit(1);
			}
			for (int ix = 0; ix < os.Count; ix++)
			{
				SpObjectToken ot = os.Item(ix);
				string name = ot.GetAttribute("Name");
				string lang = ot.GetAttribute("Language");

				_slName2Token.Add(name, ot);

				if (lang == "804")
				{
					cbChVoice.Items.Add(name);
					if (name == _ms_simp_name)
					{
						// A second entry under the traditional name shares the simplified voice's
						// token.
						_slName2Token.Add(_ms_trad_name, ot);
						cbChVoice.Items.Add(_ms_trad_name);
						hasSimpChVoice = true;
					}
				}
				else cbEnVoice.Items.Add(name);

				// The first English voice is selected, even when a Chinese voice is listed first.
				if (cbEnVoice.SelectedItem == null && lang != "804") cbEnVoice.SelectedItem = name;
			}


			bool demo_version = false;
						
			// With no Chinese voice, the main text box shows install steps instead of selecting a
			// voice.
			if (cbChVoice.Items.Count == 0 || demo_version)
			{
				InstallMSLangPackInstruct();
			}
			else
			{
				cbChVoice.SelectedIndex = 0;
			}

			tool_tip.SetToolTip(this.nudEnSpd, "Set English TTS Speaking speed");
			tool_tip.SetToolTip(this.nudChSpd, "Set Chinese TTS Speaking speed");
			tool_tip.SetToolTip(this.tbVolume, "Set volume.");
			// Creates the English reading voice with its event handlers, so _curVoice is set
			// before any volume change.
			_curVoice = NewVoice(true, "ok");

		}

		void UpdateStatusBar1(string txt)
		{
			// Status text is written only in debug mode.
			if (_bDebug) statusBar1.Text = txt;
		}

		/// <summary>
		/// Scans back from the end for the last letter, digit or ideograph in '一'..'鿿' and returns
		/// the index just past it; for "Hi! " it checks ' ' and '!' and returns 2.
		/// </summary>
		int FindVoiceTextLen(string str)
		{
			int ix = str.Length - 1;
			while (ix > 0)
			{
				char p = str[ix];
				if (char.IsLetterOrDigit(p) ||
					(p >= '一' && p <= '鿿'))
				{
					ix++;
					break;
				}
				ix--;
			}

			if (_bDebug) UpdateStatusBar1("voice_len= " + ix);
			return ix;
		}

		int voice_len = 0;
		/// <summary>
		/// Reads the selection if there is one, else the whole text. adj_ix and select_len are set
		/// as side effects: NextSegment uses them to offset highlighting and to restore the
		/// selection at the end.
		/// </summary>
		string FindVoiceText()
		{
			string txt = null;
			select_len = rtbMain.SelectionLength;
			if (rtbMain.SelectionLength > 0)
			{
				adj_ix = rtbMain.SelectionStart;
				txt = rtbMain.SelectedText;
			}
			else
			{
				adj_ix = 0;
				txt = rtbMain.Text;
			}

			return txt;
		}
		SimpleTTS.Trad2Simp tr2si = new SimpleTTS.Trad2Simp();
		/// <summary>
		/// Only the traditional alias changes the text; any other selected name returns it
		/// unchanged.
		/// </summary>
		string TradOrSimp(string text)
		{
			string ch_name = Convert.ToString(cbChVoice.SelectedItem);
			if (ch_name == _ms_trad_name)text = tr2si.Trad2Simpl(text);
			else
				if (ch_name == "IQ Ruby")
			{
			}
			return text;
		}

		/// <summary>
		/// True when any character is neither whitespace nor '.'; "..." or " " gives false, and "
		/// a" gives true.
		/// </summary>
		private bool NeedDelay(string text)
		{
			for (int ix=0; ix<text.Length; ix++)
			{
				if (!char.IsWhiteSpace(text[ix]) &&
					text[ix] != '.')
				{
					return true;
				}
			}
			return false;
		}
		string _voice_text;
		/// <summary>
		/// NewVoice picks and tunes the voice by the text's first character. If the selected box
		/// has no voice, nothing is spoken and the state stays as it was.
		/// </summary>
		void Start(string text)
		{
			_voice_text = text;
			_curVoice = NewVoice(true, _voice_text);
			if (_curVoice.Voice == null) return;

			voice_len = FindVoiceTextLen(_voice_text);
			// Purges anything still queued on this voice before the new run starts.
			_curVoice.Speak(null, SpeechVoiceSpeakFlags.SVSFPurgeBeforeSpeak);
			_curVoice.Speak(_voice_text, spFlags);

			tts_state = ACT_STATE.SPEAKING;
			tbbStartSpeak.ImageIndex = tts_pause_ix;

			tbbStopSpeak.Enabled = true;
		}

		/// <summary>
		/// Offset of the current run within rtbMain; voice_Word adds it to the word position
		/// reported by the voice.
		/// </summary>
		int ix_start;

		ArrayList alText = new ArrayList(1024);
		/// <summary>
		/// ix_cur is the next run in alText to speak or save, and cur_pos is the character count of
		/// runs already spoken.
		/// </summary>
		int ix_cur = 0, cur_pos = 0;

		/// <summary>
		/// Example: "Hi. 你好 ok" becomes "Hi.", " ", "你好" and " ok". A '.' followed by whitespace
		/// closes an ASCII run, and each switch across 255 closes a run.
		/// </summary>
		void Text2ArrayStr(string text)
		{
			alText.Clear();
			ix_cur = 0;
			cur_pos = 0;

			StringBuilder sb = new StringBuilder(512);
			for (int ix=0; ix<text.Length; ix++)
			{
				char ch = text[ix];
				if (ch > 255)
				// chinese
				{
					sb.Length = 0;
					while (ix < text.Length)
					{
						if (text[ix] <= 255)
						{
							string str = sb.ToString();
							alText.Add(str);
							// Stepping back lets the outer loop's increment land on the character
							// that ended this run, so it starts the next run.
							ix--;
							break;
						}
						sb.Append(text[ix]);
						ix++;
					}
				}
				else
				{
					sb.Length = 0;
					while (ix < text.Length)
					{
						if (text[ix] > 255)
						{
							alText.Add(sb.ToString());
							ix--;
							break;
						}
						// handle long . char
						else if (text[ix] == '.' && ix + 1 < text.Length && char.IsWhiteSpace(text[ix+1]))
						{
							// The '.' stays in this run; the outer loop's increment moves to the
							// whitespace, which begins the next run.
							sb.Append(text[ix]);
							alText.Add(sb.ToString());
							break;
						}
						sb.Append(text[ix]);
						ix++;
					}
				}
			}

			// The last run is added only if it holds a letter, digit or ideograph, so trailing
			// spaces or punctuation alone are dropped.
			if (sb.Length > 0)
			{
				string str = sb.ToString();
				for (int ix=0; ix<str.Length; ix++)
				{
					char p = str[ix];
					if (char.IsLetterOrDigit(p) ||
						(p >= '一' && p <= '鿿'))
					{
						alText.Add(str);
						break;
					}
				}
			}
		}
		/// <summary>
		/// A null text means the selection or the whole box. Splitting resets ix_cur and cur_pos,
		/// so each call restarts from the first run.
		/// </summary>
		private void StartReading(string text)
		{
			if (text == null) text = FindVoiceText();
			Text2ArrayStr(text);
			NextSegment();
		}

		public void ReadText()
		{
			StartReading(null);
		}

		private void Pause()
		{
			// Only the current voice is paused; the state change makes a later end of stream wait
			// for Resume.
			_curVoice.Pause();
			tts_state = ACT_STATE.PAUSE;
			tbbStartSpeak.ImageIndex = tts_starting_ix;
		}
		private void Resume()
		{
			_curVoice.Resume();
			tts_state = ACT_STATE.SPEAKING;
			tbbStartSpeak.ImageIndex = tts_pause_ix;
			
			// Only a segment that ended while paused moves on here; otherwise its own end will.
			if (_bEndInPause) NextSegment();
		}

		/// <summary>
		/// While runs remain, Stop only skips them: the run being spoken finishes, and its
		/// EndStream reaches NextSegment, which calls Stop again with the list used up. That second
		/// call purges and resets the toolbar.
		/// </summary>
		private void Stop()
		{
			if (ix_cur != alText.Count)
			{
				ix_cur = alText.Count;
				return;
			}
			_curVoice.Speak(null, SpeechVoiceSpeakFlags.SVSFPurgeBeforeSpeak);
			tts_state = ACT_STATE.READY;
			tbbStartSpeak.ImageIndex = tts_starting_ix;
			this.tbbStopSpeak.Enabled = false;
			// Collapses the selection to its end so that no word highlight stays shown.
			rtbMain.Select(rtbMain.SelectionStart + rtbMain.SelectionLength, 0);
		}

		/// <summary>
		/// Both save voices write into one shared file stream, so English and Chinese runs land in
		/// text order in a single wave file.
		/// </summary>
		public void SaveVoice()
		{
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Title = "Save to a wave file";
			sfd.FileName = cur_filename.Substring(0, cur_filename.Length - 4);
			sfd.Filter = "MP3 files (*.mp3)|*.mp3|wav files (*.wav)|*.wav";
			
			if (sfd.ShowDialog() != DialogResult.OK) return;

			_sfd_fname = sfd.FileName;
			_tmp_fname = _sfd_fname;
			// An MP3 choice records to a wave file of the same name first, e.g. "a.mp3" records to
			// "a.wav".
			if (_tmp_fname.ToLower().EndsWith(".mp3")) _tmp_fname = _tmp_fname.Substring(0, _tmp_fname.Length - 4) + ".wav";

			if (_spFileStream == null) _spFileStream = new SpeechLib.SpFileStreamClass();
			_spFileStream.Open(_tmp_fname, SpeechStreamFileMode.SSFMCreateForWrite, false);

			if (_enVoice2 == null) _enVoice2 = new SpVoiceClass();
			_enVoice2.Voice = (SpObjectToken)_slName2Token[cbEnVoice.SelectedItem.ToString()];
			_enVoice2.Rate = (int)nudEnSpd.Value;
			_enVoice2.Volume = tbVolume.Value;
			_enVoice2.AudioOutputStream = _spFileStream;
			_enVoice2.Speak(null, SpeechVoiceSpeakFlags.SVSFPurgeBeforeSpeak);

			if (_chVoice2 == null) _chVoice2 = new SpVoiceClass();
			_chVoice2.Voice = cbChVoice.SelectedItem == null ? null : (SpObjectToken)_slName2Token[cbChVoice.SelectedItem.ToString()];
			_chVoice2.Rate = (int)nudChSpd.Value;
			_chVoice2.Volume = tbVolume.Value;
			_chVoice2.AudioOutputStream = _spFileStream;
			_chVoice2.Speak(null, SpeechVoiceSpeakFlags.SVSFPurgeBeforeSpeak);

			string txt = FindVoiceText();
			Text2ArrayStr(txt);
			NextSaveSegment();
		}

		/// <summary>
		/// Called after each run ends, directly or through delay_timer, and once at the start of
		/// reading. _bEndInPause is reset on every call that is not paused.
		/// </summary>
		void NextSegment()
		{
			// While paused, an end-of-stream does not advance to the next segment; Resume does.
			_bEndInPause = tts_state == ACT_STATE.PAUSE;
			if (_bEndInPause) return;

			if (ix_cur < alText.Count)
			{
				_bIdle = false;
				string txt = (string)alText[ix_cur++];
				UpdateStatusBar1("'" + txt + "'");

				// The first character decides the language, as in Text2ArrayStr, where every
				// character in a run falls on the same side of 255.
				if (txt[0] > 255)
				{
					txt = TradOrSimp(txt);
				}
				else
				{
					string cur_line = txt.Trim();
					// A line of the form "@#name." is not read aloud. It is replaced by spaces of
					// the same length, so cur_pos still matches rtbMain; "@#a.wav." gives the name
					// "a.wav".
					if (cur_line.StartsWith("@#") && cur_line[cur_line.Length-1] == '.')
					{
						string r_name = cur_line.Substring(2, cur_line.Length -3);
						if (File.Exists(r_name))
						{
						}
						txt = _blank_str.Substring(0, txt.Length);
					}
				}
				
				// With a selection starting at 10 and "Hi." already spoken, ix_start is 13.
				ix_start = adj_ix + cur_pos;
				Start(txt);
				cur_pos += txt.Length;
			}
			else
			{
				Stop();
				// A selection made before reading is restored once all runs are done.
				if (select_len > 0) rtbMain.Select(adj_ix, select_len);
				_bIdle = true;
			}
		}

		int adj_ix = 0;
		int select_len = 0;
		/// <summary>
		/// A run of spaces used to blank out "@#" lines without changing their length.
		/// </summary>
		string _blank_str = "                                                                                                                                                                                                        ";

		private void tbTTS_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if (e.Button == tbbStartSpeak)
			{
				if (tts_state == ACT_STATE.READY)
				{
					StartReading(null);
				}
				else if (tts_state == ACT_STATE.SPEAKING)
				{
					Pause();
				}
				else
				{
					Resume();
				}
			}
			else if (e.Button == tbbStopSpeak)
			{
				Stop();
			}
			else if (e.Button == tbbSave)
			{
				SaveVoice();
			}
		}
		
		private void voice_Word(int StreamNumber, object StreamPosition, int CharacterPosition, int Length)
		{
			// Highlights the word being spoken, shifted from run-relative to text-box position.
			rtbMain.Select(CharacterPosition + ix_start, Length);
		}

		private void cbEnVoice_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			string name = cbEnVoice.SelectedItem.ToString();
			// Before the English reading voice exists, nothing is changed here; NewVoice applies
			// the box's selection whenever it tunes a voice.
			if (name == null || name == "" || _enVoice == null) return;

			SpObjectToken ot = (SpObjectToken)_slName2Token[name];
			_enVoice.Voice = ot;
		}

		private void tbVolume_Scroll(object sender, System.EventArgs e)
		{
			// Other voices take the bar's value the next time NewVoice tunes them.
			_curVoice.Volume = tbVolume.Value;
		}

		public void Speech(string str)
		{
			// Builds a new voice for each call, with no events attached, so this speech never
			// moves the reading on.
			voi = NewVoice(false, str);
			if (str[0] > 255) str = TradOrSimp(str);
			voi.Speak(str, SpeechVoiceSpeakFlags.SVSFlagsAsync | SpeechVoiceSpeakFlags.SVSFPurgeBeforeSpeak);
		}

		public void StopSpeech()
		{
			// voi is null until the clipboard has been spoken once.
			if (voi != null) voi.Pause();
		}

		SpeechLib.SpVoice voi = null;

		/// <summary>
		/// Returns a voice for text, tuned to the Chinese boxes when its first char is above 255
		/// and to the English boxes otherwise, with the volume bar's volume. Voice stays null when
		/// that language's box has no voice selected. Reading (true) keeps one voice per language
		/// whose events drive the reading; the clipboard's speech (false) gets one of its own.
		/// </summary>
		SpeechLib.SpVoice NewVoice(bool reading, string text)
		{
			bool chinese = text[0] > 255;
			SpeechLib.SpVoice voice = reading ? (chinese ? _chVoice : _enVoice) : null;
			if (voice == null)
			{
				voice = new SpVoiceClass();
				if (reading)
				{
					// Handlers are attached only when a reading voice is first made; later calls
					// reuse the cached voice, so each event runs one handler.
					voice.Word += new _ISpeechVoiceEvents_WordEventHandler(voice_Word);
					voice.EndStream += new _ISpeechVoiceEvents_EndStreamEventHandler(new_voice_EndStream);
					if (chinese) _chVoice = voice;
					else _enVoice = voice;
				}
			}
			ComboBox cb = chinese ? cbChVoice : cbEnVoice;
			voice.Voice = cb.SelectedItem == null ? null : (SpObjectToken)_slName2Token[cb.SelectedItem.ToString()];
			voice.Rate = (int)(chinese ? nudChSpd.Value : nudEnSpd.Value);
			voice.Volume = tbVolume.Value;
			return voice;
		}

		/// <summary>
		/// Column names in the configuration table used to store and restore settings.
		/// </summary>
		string voice_rate = "voice_rate";
		string voice_volume = "voice_volume";
		string voice_name = "voice_name";

		string _chVoice_name = "ch_voide_name";
		string _chVoice_rate = "ch_voice_rate";

		/// <summary>
		/// Row 0 must exist. Missing columns are added with defaults, and saved voice names are
		/// used only if the voice is still installed; otherwise the row takes the current box text.
		/// </summary>
		public void SetUserLastUse(DataTable dtConfig)
		{
			if (!dtConfig.Columns.Contains(voice_rate)) dtConfig.Columns.Add(voice_rate);
			DataRow dr = dtConfig.Rows[0];
			if (dr[voice_rate] == DBNull.Value) dr[voice_rate] = "-5";
			nudEnSpd.Value = decimal.Parse(dr[voice_rate].ToString());

			if (!dtConfig.Columns.Contains(_chVoice_rate)) dtConfig.Columns.Add(_chVoice_rate);
			dr = dtConfig.Rows[0];
			if (dr[_chVoice_rate] == DBNull.Value) dr[_chVoice_rate] = "-20";
			nudChSpd.Value = decimal.Parse(dr[_chVoice_rate].ToString());

			if (!dtConfig.Columns.Contains(voice_name)) dtConfig.Columns.Add(voice_name);
			if (dr[voice_name] == DBNull.Value) dr[voice_name] = cbEnVoice.Text;
			if (_slName2Token.Contains(dr[voice_name])) cbEnVoice.Text = dr[voice_name].ToString();
			else dr[voice_name] = cbEnVoice.Text;

			if (!dtConfig.Columns.Contains(_chVoice_name)) dtConfig.Columns.Add(_chVoice_name);
			if (dr[_chVoice_name] == DBNull.Value) dr[_chVoice_name] = cbChVoice.Text;
			if (_slName2Token.Contains(dr[_chVoice_name])) cbChVoice.Text = dr[_chVoice_name].ToString();
			else dr[_chVoice_name] = cbChVoice.Text;

			if (!dtConfig.Columns.Contains(voice_volume)) dtConfig.Columns.Add(voice_volume);
			if (dr[voice_volume] == DBNull.Value) dr[voice_volume] = tbVolume.Value.ToString();
			else
			{
				try
				{
					// The stored volume is clamped to 0..100, so 130 gives 100; text that does not
					// parse gives 80.
					int volume = int.Parse(dr[voice_volume].ToString());
					if (volume > 100) tbVolume.Value = 100;
					else if (volume < 0) tbVolume.Value = 0;
					else tbVolume.Value = volume;
				}
				catch (Exception)
				{
					tbVolume.Value = 80;
				}
			}
		}

		bool _bRepeat = false;
		bool _bIdle = true;
		bool _bEndInPause = false;
		
		/// <summary>
		/// Every twentieth second, when _bRepeat is set and reading is idle, the whole text is read
		/// again; e.g. at second 40.
		/// </summary>
		public void SetTime()
		{
			int sec = DateTime.Now.Second;
			if (sec % 20 == 0)
			{
				if (sec == 0) UpdateStatusBar1("");
				UpdateStatusBar1("bRepeat=" + _bRepeat.ToString() + "  bIdle=" + _bIdle.ToString());
			}
			
			if (_bRepeat && _bIdle && sec % 20 == 0)
			{
				StartReading(null);
			}
		}

		public void GetUserLastUse(DataRow drConfig)
		{
			// The English box must have a selection; the Chinese name is stored only when one is
			// selected.
			drConfig[voice_name] = cbEnVoice.SelectedItem.ToString();
			drConfig[voice_rate] = nudEnSpd.Value.ToString();
			drConfig[voice_volume] = tbVolume.Value.ToString();

			if (cbChVoice.SelectedItem != null)
				drConfig[_chVoice_name] = cbChVoice.SelectedItem.ToString();

			drConfig[_chVoice_rate] = nudChSpd.Value.ToString();
		}


		private void new_voice_EndStream(int StreamNumber, object StreamPosition)
		{
			// Segments made only of whitespace and '.' get no pause. The Chinese delay applies
			// when the current voice is _chVoice, and the English delay applies otherwise. The
			// pause is kept by delay_timer, so the window still answers during it.
			int delay = 0;
			if (NeedDelay(_voice_text))
			{
				if (_curVoice == _chVoice) delay = _chDelay;
				else delay = _enDelay;
			}

			if (delay == 0) NextSegment();
			else
			{
				// The delay box value is in seconds, so 3 waits 3000 ms before the next run.
				delay_timer.Interval = delay * 1000;
				delay_timer.Start();
			}
		}

		System.Windows.Forms.Timer delay_timer;
		private void delay_timer_Tick(object sender, System.EventArgs e)
		{
			// Stopped first so that each delay moves the reading on by only one run.
			delay_timer.Stop();
			NextSegment();
		}

		#region save
		SpeechLib.SpFileStream _spFileStream = null;
		SpeechLib.SpVoice _chVoice2 = null;
		SpeechLib.SpVoice _enVoice2 = null;
		string _tmp_fname = null, _sfd_fname = null;
		public enum AudioFormat
		{
			WAVE,
			MP3,
			WAVEnMP3
		}

		/// <summary>
		/// Zero-valued samples; one copy is written per unit of the English or Chinese delay when
		/// saving.
		/// </summary>
		short[] _silence = new short[11025*2];


		/// <summary>
		/// The same runs as reading, spoken without events. Recursing once per run ends in closing
		/// the file, converting it when needed and reporting on the status bar.
		/// </summary>
		private void NextSaveSegment()
		{
			if (ix_cur < alText.Count)
			{
				string txt = (string)alText[ix_cur++];
				if (txt[0] < 256)
				{
					string cur_line = txt.Trim();
					if (cur_line.StartsWith("@#") && cur_line[cur_line.Length-1] == '.')
					{
						string r_name = cur_line.Substring(2, cur_line.Length -3);
						if (File.Exists(r_name))
						{
							FileStream fs = new FileStream(r_name, FileMode.Open, FileAccess.Read);
							BinaryReader br = new BinaryReader(fs);
							// The first 44 bytes are skipped and the rest of the file is written
							// straight into the output stream.
							br.ReadBytes(44);
							byte[] wave_data = br.ReadBytes((int)(br.BaseStream.Length-44));
							_spFileStream.Write(wave_data);
							br.Close();
							fs.Close();
						}
						txt = _blank_str.Substring(0, txt.Length);
					}
					// Default flags make Speak block until the run is written, so silence and the
					// next run follow it in order.
					_enVoice2.Speak(txt, SpeechVoiceSpeakFlags.SVSFDefault);
					if (NeedDelay(txt))
					{
						for (int ix = 0; ix < _enDelay; ix++)
							_spFileStream.Write(_silence);
					}
				}
				else
				{
					txt = TradOrSimp(txt);
					_chVoice2.Speak(txt, SpeechVoiceSpeakFlags.SVSFDefault);
					if (NeedDelay(txt))
					{
						for (int ix=0; ix<_chDelay; ix++)
							_spFileStream.Write(_silence);
					}
				}
				NextSaveSegment();
			}
			else
			{
				_spFileStream.Close();
				// The names differ only when MP3 was chosen; the temporary wave file is deleted
				// after conversion.
				if (_tmp_fname != _sfd_fname)
				{
					Cursor.Current = Cursors.WaitCursor;
					System.Threading.Thread.Sleep(1000);
					Wave2MP3(_tmp_fname, _sfd_fname, true);
					Cursor.Current = Cursors.IBeam;
				}
				statusBar1.Text = "Saved as " + _sfd_fname;
			}
		}
		/// <summary>
		/// Pause lengths, 0 to 60, set from nudEn and nudCh; 0 means no pause between runs.
		/// </summary>
		int _enDelay = 0, _chDelay = 0;
		private void nudEn_ValueChanged(object sender, System.EventArgs e)
		{
			_enDelay = (int)nudEn.Value;
		}

		private void nudCh_ValueChanged(object sender, System.EventArgs e)
		{
			_chDelay = (int)nudCh.Value;
		}
		#endregion

		private void cbChVoice_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			string name = cbChVoice.SelectedItem.ToString();
			if (name == null || name == "" || _chVoice == null) return;

			SpObjectToken ot = (SpObjectToken)_slName2Token[name];
			_chVoice.Voice = ot;
		}
	}
}
