/*
 * Drives the whole program through its window, menus, keys and toolbar buttons and checks the
 * outcome in the editor, the player, saved files and recorded dialogs. SetUp gives each test a new
 * temporary profile by redirecting APPDATA and USERPROFILE before a ProgramDriver starts the
 * program, and TearDown quits it and deletes the folder. Tests queue paths in Dialogs.Files ahead
 * of the actions that ask for a file, read messages and titles from Dialogs.Shown, and reach
 * private controls by name through ProgramDriver.Get. Reading tests pump the message loop while
 * the SpeechLib voice's timer raises word events, sampling the editor's highlight as it changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;
using AxMediaPlayer;
using MediaPlayer;
using SpeechLib;

namespace PowerSpeech.Tests
{
	[TestFixture]
	public class JobTests
	{
		/// <summary>
		/// Restart and the settings test replace this with a new driver, and TearDown quits
		/// whichever one is current.
		/// </summary>
		ProgramDriver ps;
		/// <summary>
		/// Per-test profile folder; FilePath builds every test file's path under it, and TearDown
		/// deletes it recursively.
		/// </summary>
		string dir;

		[SetUp]
		public void SetUp()
		{
			// A fresh profile: config.xml and the documents folder live here.
			dir = Path.Combine(Path.GetTempPath(), "ps-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			// The program keeps its config under APPDATA, so a new folder inside dir makes each
			// test start as a first run; CreateDirectory returns the DirectoryInfo whose FullName
			// is used.
			Environment.SetEnvironmentVariable("APPDATA", Directory.CreateDirectory(FilePath("AppData")).FullName);
			Environment.SetEnvironmentVariable("USERPROFILE", dir);
			// Mono's file dialogs open on the desktop folder, which must exist.
			Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", dir);
			// Cleared before the program starts, so Dialogs.Shown and the queued files hold only
			// this test's entries.
			Dialogs.Reset();
			// Created only after the variables are set, so the program starts against this test's
			// profile.
			ps = new ProgramDriver();
		}

		[TearDown]
		public void TearDown()
		{
			// The program is shut down before its profile folder is deleted.
			ps.Quit();
			Directory.Delete(dir, true);
		}

		string FilePath(string name)
		{
			return Path.Combine(dir, name);
		}

		/// <summary>
		/// A 22050 Hz, 16-bit, mono WAV whose header gives seconds of sound, holding data (or
		/// nothing but the header).
		/// </summary>
		static void WriteWav(string path, double seconds, byte[] data)
		{
			// 44100 bytes per second, 22050 samples of 2 bytes each. With data null, 100 seconds
			// puts 4,410,000 in the size field while the file holds only the 44-byte header, which
			// is enough for the player, as it reads the length from the header alone.
			int len = (int)(seconds * 44100);
			BinaryWriter bw = new BinaryWriter(File.Create(path));
			bw.Write(Encoding.ASCII.GetBytes("RIFF")); bw.Write(36 + len);
			// WAVE and the fmt chunk id go out as one 8-byte run; the 16-byte fmt chunk holds PCM
			// tag 1, one channel, 22050 Hz, byte rate 44100, block align 2 and 16 bits.
			bw.Write(Encoding.ASCII.GetBytes("WAVEfmt ")); bw.Write(16);
			bw.Write((short)1); bw.Write((short)1); bw.Write(22050); bw.Write(44100);
			bw.Write((short)2); bw.Write((short)16);
			bw.Write(Encoding.ASCII.GetBytes("data")); bw.Write(len);
			if (data != null) bw.Write(data);
			bw.Close();
		}

		/// <summary>
		/// Puts text in the editor as typing does, which marks it modified.
		/// </summary>
		void Type(string text)
		{
			ps.rtb.Text = text;
			ps.rtb.Modified = true;
		}

		object Tts(string field)
		{
			return ProgramDriver.Get(ps.tts, field);
		}

		bool Reading()
		{
			// The stop button's Enabled state is taken as the sign that the editor's reading is in
			// progress.
			return ((ToolBarButton)Tts("tbbStopSpeak")).Enabled;
		}

		/// <summary>
		/// Notes the text highlighted now while reading, if it changed, and gives all noted.
		/// </summary>
		List<string> Heard(List<string> words)
		{
			string sel = ps.rtb.SelectedText;
			// words must not be empty, as its last entry is compared; a highlight equal to the
			// previous one is not added again, so a word read twice in a row is noted once.
			if (Reading() && sel.Length > 0 && sel != words[words.Count - 1]) words.Add(sel);
			return words;
		}

		/// <summary>
		/// Runs until the reading started by start ends, and gives each text highlighted.
		/// </summary>
		List<string> ReadAloud(Action start)
		{
			List<string> words = new List<string>();
			// The selection before start seeds the list so it is not counted as heard, and it is
			// dropped after the loop.
			words.Add(ps.rtb.SelectedText);
			start();
			// Samples the highlight on each pump until reading stops or 15 seconds pass; a timeout
			// is caught by the next assertion rather than by PumpUntil's result.
			ProgramDriver.PumpUntil(delegate { Heard(words); return !Reading(); }, 15000);
			words.RemoveAt(0);
			Assert.IsFalse(Reading(), "reading ended");
			Assert.AreEqual(2, ((ToolBarButton)Tts("tbbStartSpeak")).ImageIndex, "start button shows start");
			return words;
		}

		void Speeds(int en, int ch)
		{
			((NumericUpDown)Tts("nudEnSpd")).Value = en;
			((NumericUpDown)Tts("nudChSpd")).Value = ch;
		}

		[Test]
		public void Licence_StartDialogRefusesEveryIdAndToolsMenuOpensIt()
		{
			// LicenseServer.Confirm returns false for every ID, so no stored licence is valid and
			// OK always leads to the refusal message.
			Assert.IsFalse(new frmLicense().ValidLicense(), "no confirmed licence");
			int step = 0;
			// Called for each form the program shows: the first call types an ID and presses OK,
			// and once the refusal is recorded in Dialogs.Shown, a later call checks the dialog
			// stayed open and presses Cancel.
			Dialogs.Other = delegate(Form f)
			{
				if (step == 0)
				{
					((TextBox)ProgramDriver.Get(f, "tbLicenseID")).Text = "ABCD-1234";
					Dialogs.Later(f, (Button)ProgramDriver.Get(f, "btnOK"));
					step = 1;
				}
				else if (Dialogs.Shown.Exists(delegate(string s) { return s.Contains("not valid"); }))
				{
					Assert.IsTrue(f.Visible, "stays open after a refusal");
					Dialogs.Later(f, (Button)ProgramDriver.Get(f, "btnCancel"));
				}
			};
			ps.Menu("miLicense");
			StringAssert.Contains("ABCD-1234 is not valid", string.Join("|", Dialogs.Shown.ToArray()));
			// The dialog's title is the first entry, so forms are recorded as well as messages.
			Assert.AreEqual("Power Speech License", Dialogs.Shown[0]);
		}

		[Test]
		public void New_EmptiesEditorAndNamesDocument()
		{
			// Taller than the window, scrolled to its end, with its last lines selected.
			ps.rtb.Text = new StringBuilder().Insert(0, "some text\n", 80).ToString();
			ps.rtb.Select(ps.rtb.TextLength, 0);
			ps.rtb.ScrollToCaret();
			ps.rtb.Select(ps.rtb.TextLength - 20, 20);
			ProgramDriver.Pump(50);
			ps.Key(Keys.Control | Keys.N);
			Assert.AreEqual("", ps.rtb.Text);
			Assert.AreEqual("Power Speech - Document.rtf", ps.Text);
		}

		[Test]
		public void Open_DocumentKeepsZoomOpensItsRecordingAndSelectsRightAway()
		{
			File.WriteAllText(FilePath("talk.rtf"), @"{\rtf1\ansi First one. Second one.\par Next para.\par}");
			// Same base name as the document, so opening talk.rtf is expected to open this
			// recording in the player too.
			WriteWav(FilePath("talk.wav"), 100, null);
			// Set before the open, so the assertion below shows that loading a document keeps the
			// zoom.
			ps.rtb.ZoomFactor = 1.5f;
			Dialogs.Files.Enqueue(FilePath("talk.rtf"));
			ps.Menu("miOpen");
			StringAssert.StartsWith("First one. Second one.", ps.rtb.Text);
			Assert.AreEqual(1.5f, ps.rtb.ZoomFactor, 0.01);
			Assert.AreEqual("Power Speech - talk.rtf", ps.Text);
			AxMediaPlayer.AxMediaPlayer player = (AxMediaPlayer.AxMediaPlayer)ProgramDriver.Get(ps.mp, "mPlayer");
			Assert.AreEqual(MPPlayStateConstants.mpPlaying, player.PlayState, "talk.wav opened");
			// Offset 14 lies inside "Second" ("First one. " is 11 chars), and F2 selects that
			// whole sentence with no further input.
			ps.rtb.Select(14, 0);
			ps.Key(Keys.F2);
			Assert.AreEqual("Second one.", ps.rtb.SelectedText);
		}

		[Test]
		public void Open_MediaGoesToPlayerAndOtherExtensionsAreRefused()
		{
			WriteWav(FilePath("song.wav"), 100, null);
			File.WriteAllText(FilePath("notes.xyz"), "x");
			ps.rtb.Text = "kept";
			Dialogs.Files.Enqueue(FilePath("song.wav"));
			// A .wav goes to the player and leaves the editor's text as it was.
			ps.Key(Keys.Control | Keys.O);
			AxMediaPlayer.AxMediaPlayer player = (AxMediaPlayer.AxMediaPlayer)ProgramDriver.Get(ps.mp, "mPlayer");
			Assert.AreEqual(MPPlayStateConstants.mpPlaying, player.PlayState);
			Dialogs.Files.Enqueue(FilePath("notes.xyz"));
			ps.Menu("miOpen");
			Assert.Contains("did not catch the extension  .xyz", Dialogs.Shown);
			Assert.AreEqual("kept", ps.rtb.Text);
		}

		[Test]
		public void Save_DefaultNameAsksForPathThenWritesByExtension()
		{
			ps.Menu("miNew");
			ps.rtb.Text = "plain words";
			Dialogs.Files.Enqueue(FilePath("notes.txt"));
			ps.Key(Keys.Control | Keys.S);
			// Document.rtf is a new document's name, so the first save asks for a path; the later
			// Save reuses notes.txt without asking.
			Assert.AreEqual(1, Dialogs.Shown.Count, "asked for a path");
			Assert.AreEqual("plain words", File.ReadAllText(FilePath("notes.txt")));
			ps.rtb.Text = "more words";
			ps.Menu("miSave");
			Assert.AreEqual("more words", File.ReadAllText(FilePath("notes.txt")));
			Dialogs.Files.Enqueue(FilePath("notes.rtf"));
			// Ctrl+U takes the next queued path, and its .rtf extension makes the file RTF and
			// renames the window.
			ps.Key(Keys.Control | Keys.U);
			StringAssert.StartsWith(@"{\rtf", File.ReadAllText(FilePath("notes.rtf")));
			Assert.AreEqual("Power Speech - notes.rtf", ps.Text);
			// Any other extension is written too, as Save writes it.
			Dialogs.Files.Enqueue(FilePath("notes.doc"));
			ps.Menu("miSaveAs");
			StringAssert.Contains("more words", File.ReadAllText(FilePath("notes.doc")));
			Assert.AreEqual("Power Speech - notes.doc", ps.Text);
		}

		[Test]
		public void Edit_CutPasteCopyAndSelectAllFromMenus()
		{
			ps.rtb.Text = "hello";
			ps.Menu("miSelectAll");
			Assert.AreEqual("hello", ps.rtb.SelectedText);
			ps.Menu("miCut2");
			Assert.AreEqual("", ps.rtb.Text);
			ps.Menu("miPaste");
			// Both paste items paste, so the clipboard's "hello" appears twice.
			ps.Menu("miPaste2");
			StringAssert.StartsWith("hellohello", ps.rtb.Text);
			ps.rtb.Select(0, 2);
			ps.Menu("miCopy");
			// Copying "he" and pasting at offset 5 gives "hello" + "he" + "hello".
			ps.rtb.Select(5, 0);
			ps.Menu("miPaste");
			StringAssert.StartsWith("hellohehello", ps.rtb.Text);
		}

		[Test]
		public void Zoom_StepsStopsAtFloorAndDriftIsPutBack()
		{
			// The box's items are written with a dot, whatever the user's decimal separator.
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// German culture writes decimals with a comma; the box's "1.0" item must still be
			// found and the zoom read correctly.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				ComboBox box = (ComboBox)ProgramDriver.Get(ProgramDriver.Get(ps, "select_ctrl"), "cbZoomFactor");
				box.SelectedItem = "1.0";
				ps.Key(Keys.Control | Keys.Oemplus);
				Assert.AreEqual(1.1f, ps.rtb.ZoomFactor, 0.01);
				Assert.AreEqual("1.10", box.Text);
				// From 1.1, eight steps of 0.1 reach 0.3 and the remaining four leave it there.
				for (int ix = 0; ix < 12; ix++) ps.Menu("miDecTextSize");
				Assert.AreEqual(0.3f, ps.rtb.ZoomFactor, 0.01);
				// Set behind the box's back; within 3.5 s a timer must set it back to the box's
				// 0.3.
				ps.rtb.ZoomFactor = 2.0f;
				Assert.IsTrue(ProgramDriver.PumpUntil(delegate { return Math.Abs(ps.rtb.ZoomFactor - 0.3f) < 0.01; }, 3500), "timer puts the zoom back");
			}
			finally
			{
				// CurrentCulture belongs to the thread and would otherwise carry into later tests
				// run on it.
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Test]
		public void TextColor_ColoursTheSelection()
		{
			ps.rtb.Text = "red text";
			ps.rtb.Select(0, 3);
			ps.Menu("miRed");
			// Compared as ARGB because Color equality also compares the name, so Color.Red differs
			// from an unnamed colour of the same value.
			Assert.AreEqual(Color.Red.ToArgb(), ps.rtb.SelectionColor.ToArgb());
		}

		[Test]
		public void Select_SentencesAndParagraphsWithTheirEdges()
		{
			Type("One. Two? Three.\nPara two.\n\nPara three.");
			// Offset 6 lies inside "Two?" ("One. " is 5 chars).
			ps.rtb.Select(6, 0);
			ps.Key(Keys.F2);
			Assert.AreEqual("Two?", ps.rtb.SelectedText);
			ps.Key(Keys.Alt | Keys.Right);
			Assert.AreEqual("Three.", ps.rtb.SelectedText);
			ps.Menu("miSelPrevSentence");
			Assert.AreEqual("Two?", ps.rtb.SelectedText);
			ps.Key(Keys.F4);
			Assert.AreEqual("One. Two? Three.", ps.rtb.SelectedText);
			// Alt+Up from the first paragraph has nowhere to go and reports it.
			ps.Key(Keys.Alt | Keys.Up);
			Assert.Contains("No previous paragraph from current position.", Dialogs.Shown);
			ps.Key(Keys.Alt | Keys.Down);
			// The second Alt+Down passes over the empty line between "Para two." and "Para
			// three.".
			ps.Key(Keys.Alt | Keys.Down);
			Assert.AreEqual("Para three.", ps.rtb.SelectedText, "blank line skipped");
			ps.Key(Keys.Alt | Keys.Down);
			Assert.Contains("No more next paragraph from current position.", Dialogs.Shown);
		}

		[Test]
		public void ReadText_HighlightsEachWordOfEnglishAndChinese()
		{
			Speeds(20, 20);
			Type("Hello world. 你好 there");
			ps.rtb.Select(0, 0);
			List<string> words = ReadAloud(delegate { ps.Menu("miReadText"); });
			// One entry per word as the SpeechLib voice splits them: whitespace-separated runs
			// keeping their punctuation, and each CJK char on its own.
			CollectionAssert.AreEqual(new string[] { "Hello", "world.", "你", "好", "there" }, words);
		}

		[Test]
		public void ReadText_ReadsTheSelectionOnlyAndKeepsIt()
		{
			Speeds(20, 20);
			Type("Skip this. Read 中文 now. Not this.");
			// "Skip this. " is 11 chars and "Read 中文 now." is 12, so only that sentence is
			// selected, and it must be selected again once reading ends.
			ps.rtb.Select(11, 12);
			List<string> words = ReadAloud(delegate { ps.Key(Keys.F1); });
			CollectionAssert.AreEqual(new string[] { "Read", "中", "文", "now." }, words);
			Assert.AreEqual("Read 中文 now.", ps.rtb.SelectedText);
		}

		[Test]
		public void ReadText_ToolbarPausesResumesAndStops()
		{
			Speeds(0, 0);
			Type("one two three four. five six seven eight. nine ten eleven twelve.");
			ps.rtb.Select(0, 0);
			// Seeded with an empty entry so Heard has a last entry to compare with.
			List<string> words = new List<string>(new string[] { "" });
			ps.Button(ps.tts, "tbTTS", "tbbStartSpeak");
			Assert.IsTrue(ProgramDriver.PumpUntil(delegate { return Heard(words).Contains("one"); }, 2000));
			// A second press of the start button while reading pauses; 700 ms later nothing new
			// may be highlighted.
			ps.Button(ps.tts, "tbTTS", "tbbStartSpeak");
			ProgramDriver.Pump(700);
			CollectionAssert.AreEqual(new string[] { "", "one" }, Heard(words), "paused");
			ps.Button(ps.tts, "tbTTS", "tbbStartSpeak");
			Assert.IsTrue(ProgramDriver.PumpUntil(delegate { return Heard(words).Contains("six"); }, 3000), "resumed");
			// Resumed from "two", with no word skipped or repeated.
			CollectionAssert.AreEqual(new string[] { "", "one", "two", "three", "four.", "five", "six" }, words, "resumed where it paused");
			ps.Button(ps.tts, "tbTTS", "tbbStopSpeak");
			Assert.IsTrue(ProgramDriver.PumpUntil(delegate { Heard(words); return !Reading(); }, 3000), "stopped");
			// Stop lets the current segment run to "eight." and starts none after it.
			Assert.Contains("eight.", words, "the segment being read is finished");
			Assert.IsFalse(words.Contains("nine"), "nothing read after it");
		}

		[Test]
		public void ReadText_EachSegmentWaitsItsOwnDelayWhileTheWindowAnswers()
		{
			Speeds(20, 20);
			((NumericUpDown)Tts("nudEn")).Value = 3;
			ps.rtb.Text = "你好";
			ps.rtb.Select(0, 0);
			DateTime start = DateTime.Now;
			ReadAloud(delegate { ps.Menu("miReadText"); });
			Assert.Less((DateTime.Now - start).TotalSeconds, 2.5, "the Chinese segment waits the Chinese delay only");
			// Paused during the English delay, the reading waits for Resume and then goes on.
			Type("One. Two.");
			ps.rtb.Select(0, 0);
			List<string> words = new List<string>(new string[] { "" });
			ps.Key(Keys.F1);
			Assert.IsTrue(ProgramDriver.PumpUntil(delegate { return Heard(words).Contains("One."); }, 2000));
			start = DateTime.Now;
			ProgramDriver.Pump(300);
			ps.Button(ps.tts, "tbTTS", "tbbStartSpeak");
			// The pause press must return within 1.5 s, so the delay is waited out without
			// blocking the message loop.
			Assert.Less((DateTime.Now - start).TotalSeconds, 1.5, "the window answers during the delay");
			// 3.5 s is longer than the 3 s delay, so "Two." would have been reached had the pause
			// not held.
			ProgramDriver.Pump(3500);
			Assert.IsFalse(Heard(words).Contains("Two."), "paused");
			ps.Button(ps.tts, "tbTTS", "tbbStartSpeak");
			Assert.IsTrue(ProgramDriver.PumpUntil(delegate { Heard(words); return !Reading(); }, 5000), "resumed to the end");
			CollectionAssert.AreEqual(new string[] { "", "One.", "Two." }, words);
		}

		[Test]
		public void SelectRead_NextParagraphReadsOnlyWhenThereIsOne()
		{
			Speeds(20, 20);
			Type("First para.\nLast para.");
			// Offset 15 lies inside "Last para." ("First para.\n" is 12 chars), which has no
			// paragraph after it.
			ps.rtb.Select(15, 0);
			List<string> words = ReadAloud(delegate { ps.Key(Keys.F8); });
			Assert.Contains("No more next paragraph from current position.", Dialogs.Shown);
			Assert.AreEqual(0, words.Count, "nothing read");
			ps.rtb.Select(2, 0);
			words = ReadAloud(delegate { ps.Key(Keys.F8); });
			// The paragraph's selection is noted first, then each of its words as read.
			CollectionAssert.AreEqual(new string[] { "Last para.", "Last", "para." }, words);
		}

		[Test]
		public void SaveTextVoice_DelaysBecomeSilenceAndInsertedWaveIsCopied()
		{
			byte[] beep = new byte[2000];
			// Bytes ix*7+3, kept to their low 8 bits, give a run that can be searched for in the
			// saved file.
			for (int ix = 0; ix < beep.Length; ix++) beep[ix] = (byte)(ix * 7 + 3);
			WriteWav(FilePath("beep.wav"), beep.Length / 44100.0, beep);
			// The middle line names beep.wav after "@#", which the program copies into the saved
			// sound.
			ps.rtb.Text = "Hello there.\n@#" + FilePath("beep.wav") + ".\nBye now.";
			ps.rtb.Select(0, 0);
			Dialogs.Files.Enqueue(FilePath("plain.wav"));
			ps.Key(Keys.Alt | Keys.F1);
			((NumericUpDown)Tts("nudEn")).Value = 1;
			Dialogs.Files.Enqueue(FilePath("delayed.wav"));
			ps.Menu("miSaveTextVoice");
			byte[] plain = File.ReadAllBytes(FilePath("plain.wav"));
			byte[] delayed = File.ReadAllBytes(FilePath("delayed.wav"));
			// 2 × 44100 bytes is two seconds, one after each of the two spoken lines around the
			// inserted wave.
			Assert.AreEqual(2 * 44100, delayed.Length - plain.Length, "a second of silence after each spoken segment");
			// Code page 28591 (Latin-1) maps each byte to one char, so IndexOf finds the beep's
			// bytes; past offset 44 means after the header.
			string text = Encoding.GetEncoding(28591).GetString(plain);
			Assert.Greater(text.IndexOf(Encoding.GetEncoding(28591).GetString(beep)), 44, "beep.wav copied in");
			// The RIFF size field counts everything after the file's first 8 bytes.
			Assert.AreEqual(plain.Length - 8, BitConverter.ToInt32(plain, 4), "RIFF size");
		}

		[Test]
		public void SaveTextVoice_Mp3GoesThroughLame()
		{
			ps.rtb.Text = "Hello.";
			Dialogs.Files.Enqueue(FilePath("hello.mp3"));
			ps.Button(ps.tts, "tbTTS", "tbbSave");
			Assert.Greater(new FileInfo(FilePath("hello.mp3")).Length, 100);
			// The WAV made on the way to the MP3 must be removed.
			Assert.IsFalse(File.Exists(FilePath("hello.wav")), "the wave file is deleted");
		}

		[Test]
		public void Voices_TraditionalAliasReadsSimplifiedText()
		{
			ComboBox ch = (ComboBox)Tts("cbChVoice");
			// With the Traditional alias chosen, TradOrSimp turns traditional chars into
			// simplified ones and keeps the rest, such as the space; with the Simplified voice the
			// text comes back unchanged.
			ch.SelectedItem = "Microsoft Traditional Chinese";
			Assert.AreEqual("简体中文 语言", ProgramDriver.Call(ps.tts, "TradOrSimp", "簡體中文 語言"));
			ch.SelectedItem = "Microsoft Simplified Chinese";
			Assert.AreEqual("簡體中文", ProgramDriver.Call(ps.tts, "TradOrSimp", "簡體中文"));
		}

		/// <summary>
		/// Starts the program anew, on its first run, with these voices installed.
		/// </summary>
		void Restart(FieldInfo installed, SpObjectToken[] voices)
		{
			ps.Quit();
			// installed is the voice list of SpVoiceClass, private and static, so it is swapped by
			// reflection while no program runs.
			installed.SetValue(null, voices);
			// A new AppData folder per voice count gives each restart a first run with no saved
			// voices; it lies under dir, so TearDown removes it.
			Environment.SetEnvironmentVariable("APPDATA", Directory.CreateDirectory(FilePath("AppData" + voices.Length)).FullName);
			ps = new ProgramDriver();
		}

		[Test]
		public void Voices_EnglishBoxTakesAnEnglishVoiceAndSavingNeedsNoChineseVoice()
		{
			FieldInfo installed = typeof(SpVoiceClass).GetField("installed", BindingFlags.NonPublic | BindingFlags.Static);
			SpObjectToken[] voices = (SpObjectToken[])installed.GetValue(null);
			try
			{
				// The Chinese voice is listed first, yet the English box must pick the English
				// one.
				Restart(installed, new SpObjectToken[] { voices[1], voices[0] });
				Assert.AreEqual("eSpeak English", ((ComboBox)Tts("cbEnVoice")).SelectedItem, "a Chinese voice listed first");
				Restart(installed, new SpObjectToken[] { voices[0] });
				// With only the English voice, the program shows the Simplified Chinese install
				// steps, and saving must still work.
				StringAssert.StartsWith("Please follow these steps to install Microsoft Simplified Chinese", ps.rtb.Text);
				ps.rtb.Text = "Hello.";
				Dialogs.Files.Enqueue(FilePath("hello.wav"));
				ps.Menu("miSaveTextVoice");
				Assert.Greater(new FileInfo(FilePath("hello.wav")).Length, 1000, "saved with no Chinese voice");
			}
			finally
			{
				// The array is static and shared with every later test, so it is put back whatever
				// happens.
				installed.SetValue(null, voices);
			}
		}

		[Test]
		public void Settings_SavedOnExitAndRestoredAtStart()
		{
			Speeds(7, -3);
			((TrackBar)Tts("tbVolume")).Value = 40;
			((ComboBox)Tts("cbChVoice")).SelectedItem = "Microsoft Traditional Chinese";
			((ComboBox)ProgramDriver.Get(ProgramDriver.Get(ps, "select_ctrl"), "cbZoomFactor")).SelectedItem = "3.0";
			// Exiting through the menu saves the settings; the next ProgramDriver reads them from
			// the same APPDATA.
			ps.Menu("miExit");
			Assert.IsFalse(ps.Visible, "closed");
			ps.Quit();
			ps = new ProgramDriver();
			Assert.AreEqual(7, ((NumericUpDown)Tts("nudEnSpd")).Value);
			Assert.AreEqual(-3, ((NumericUpDown)Tts("nudChSpd")).Value);
			Assert.AreEqual(40, ((TrackBar)Tts("tbVolume")).Value);
			Assert.AreEqual("Microsoft Traditional Chinese", ((ComboBox)Tts("cbChVoice")).Text);
			Assert.AreEqual(3.0f, ps.rtb.ZoomFactor, 0.01);
		}

		[Test]
		public void Player_SeeksChangesSpeedAndRewindsAtTheEnd()
		{
			WriteWav(FilePath("long.wav"), 100, null);
			ps.mp.Open(FilePath("long.wav"));
			AxMediaPlayer.AxMediaPlayer player = (AxMediaPlayer.AxMediaPlayer)ProgramDriver.Get(ps.mp, "mPlayer");
			ps.Button(ps.mp, "tbMPC", "tbbFForward");
			ps.Button(ps.mp, "tbMPC", "tbbForward");
			Assert.AreEqual(65, player.CurrentPosition, 1.5);
			ps.Button(ps.mp, "tbMPC", "tbbFRewind");
			Assert.AreEqual(5, player.CurrentPosition, 1.5);
			ps.Button(ps.mp, "tbMPC", "tbbRewind");
			ps.Button(ps.mp, "tbMPC", "tbbRewind");
			// The position setter stops at 0, so a second rewind from the start stays there.
			Assert.AreEqual(0, player.CurrentPosition, 1.5);
			ps.Button(ps.mp, "tbMPC", "tbbFastPlay");
			Assert.AreEqual(1.02, player.Rate, 0.001);
			ComboBox speed = (ComboBox)ProgramDriver.Get(ps.mp, "cbSpeed");
			speed.SelectedItem = "0.5";
			for (int ix = 0; ix < 25; ix++) ps.Button(ps.mp, "tbMPC", "tbbSlowPlay");
			// 25 slow-play steps from 0.5 end at the 0.1 floor.
			Assert.AreEqual(0.1, player.Rate, 0.001, "never below 0.1");
			speed.SelectedItem = "2.0";
			// Rate is set to 1 directly, so the next assertion shows that opening a file reapplies
			// the box's 2.0.
			player.Rate = 1;
			WriteWav(FilePath("short.wav"), 1, null);
			ps.mp.Open(FilePath("short.wav"));
			Assert.AreEqual(2.0, player.Rate, 0.001, "speed reapplied on play");
			// At Rate 2 the player's first one-second tick runs the 1-second file to its end and
			// stops it; the program is then expected to rewind to 0.
			Assert.IsTrue(ProgramDriver.PumpUntil(delegate { return player.PlayState == MPPlayStateConstants.mpStopped; }, 3000));
			Assert.AreEqual(0, player.CurrentPosition, "rewound at the end");
		}

		void KeyUp(Keys key)
		{
			// Mono's Application keeps its message filters in a private static ArrayList named
			// message_filters; reading it lets the test hand a key-up straight to
			// KeyboardListener's filter without a real key press.
			System.Collections.ArrayList filters = (System.Collections.ArrayList)typeof(Application).GetField("message_filters",
				System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
			// WParam carries the key code, which the filter masks with Keys.KeyCode.
			Message m = Message.Create(ps.rtb.Handle, (int)KeyboardListener.Message.WM_KEYUP, (IntPtr)key, IntPtr.Zero);
			// Iterates a copy, so a filter added or removed while handling the message does not
			// break the loop.
			foreach (IMessageFilter f in filters.ToArray()) f.PreFilterMessage(ref m);
		}

		[Test]
		public void ClipboardKeys_F12ReadsClipboardAndF9StopsIt()
		{
			Clipboard.Clear();
			KeyUp(Keys.F9);
			KeyUp(Keys.F12);
			// With an empty clipboard, neither key creates the voice.
			Assert.IsNull(Tts("voi"), "nothing to read");
			Clipboard.SetText("Hello clipboard words");
			KeyUp(Keys.F12);
			SpVoice voi = (SpVoice)Tts("voi");
			List<int> words = new List<int>();
			// Subscribed after F12 and records each word's char offset; words are raised on later
			// timer ticks, so the first one is still caught.
			voi.Word += delegate(int n, object p, int pos, int len) { words.Add(pos); };
			Assert.IsTrue(ProgramDriver.PumpUntil(delegate { return words.Count == 1; }, 2000));
			KeyUp(Keys.F9);
			ProgramDriver.Pump(800);
			// Only the word at offset 0 was raised before F9 stopped the voice.
			CollectionAssert.AreEqual(new int[] { 0 }, words, "stopped after the first word");
			// F12 reads through the voi voice and leaves the editor's reading off.
			Assert.IsFalse(Reading(), "the editor's reading is not started");
		}

		[Test]
		public void Help_TopicLoadsMenuDocumentAndAboutSaysVersion()
		{
			// Checked before anything else, as the first run's start-up text.
			StringAssert.Contains("Power Speech menu", ps.rtb.Text, "first run shows it");
			ps.Menu("miNew");
			ps.Menu("miHTopic");
			StringAssert.Contains("Read Text    F1", ps.rtb.Text);
			ps.Menu("miAbout");
			Assert.Contains("Power Speech v1.0 from norralio.example", Dialogs.Shown);
		}

		[Test]
		public void Tools_InstructionsAndSimplifiedChineseSetup()
		{
			ps.Menu("miTradPhFont");
			StringAssert.StartsWith("Please follow these steps to install Chinese Phonetic", ps.rtb.Text);
			ps.Menu("miMSSimpChinese");
			StringAssert.StartsWith("Cannot find the setup file", Dialogs.Shown[0]);
			string lang_pack = Path.Combine(Application.StartupPath, "LangPack");
			Directory.CreateDirectory(lang_pack);
			File.WriteAllText(Path.Combine(lang_pack, "setup.exe"), "");
			try
			{
				// Cancel answers the install question, so nothing is run.
				Dialogs.Answer = DialogResult.Cancel;
				ps.Menu("miMSSimpChinese");
				StringAssert.StartsWith("You are about to install", Dialogs.Shown[1]);
			}
			finally
			{
				// LangPack lies beside the program, outside dir, so it is removed here.
				Directory.Delete(lang_pack, true);
			}
		}

		[Test]
		public void Clock_StatusBarShowsTheTime()
		{
			StatusBar clock = (StatusBar)ProgramDriver.Get(ps, "sbTimer");
			// The clock is updated on a timer, so the loop is pumped for up to 2.5 s for an
			// hh:mm:ss text.
			Assert.IsTrue(ProgramDriver.PumpUntil(delegate { return System.Text.RegularExpressions.Regex.IsMatch(clock.Text, @"^\d\d:\d\d:\d\d$"); }, 2500));
		}

		[Test]
		public void GetPDFText_LoadsThePdfsText()
		{
			string pdf = FilePath("doc.pdf");
			// A minimal one-page PDF whose content stream draws "Hello PDF" in Helvetica.
			File.WriteAllText(pdf, "%PDF-1.4\n1 0 obj<</Type/Catalog/Pages 2 0 R>>endobj\n"
				+ "2 0 obj<</Type/Pages/Kids[3 0 R]/Count 1>>endobj\n"
				+ "3 0 obj<</Type/Page/Parent 2 0 R/MediaBox[0 0 300 100]/Contents 4 0 R/Resources<</Font<</F1 5 0 R>>>>>>endobj\n"
				+ "4 0 obj<</Length 40>>stream\nBT /F1 12 Tf 10 50 Td (Hello PDF) Tj ET\nendstream endobj\n"
				+ "5 0 obj<</Type/Font/Subtype/Type1/BaseFont/Helvetica>>endobj\ntrailer<</Root 1 0 R>>\n%%EOF\n");
			FileCtrl.GetPDFText(ps.rtb, pdf);
			StringAssert.Contains("Hello PDF", ps.rtb.Text);
			// No doc.tmp may be left beside the PDF once its text is loaded.
			Assert.IsFalse(File.Exists(FilePath("doc.tmp")));
		}
	}
}
