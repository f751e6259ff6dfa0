// Stand-in for the SAPI 5 speech automation library (SpeechLib), which this Linux machine lacks.
// There is no sound device here, so live speech is events only: an asynchronous Speak queues the
// text, and a System.Windows.Forms.Timer owned by the voice raises Word for each word, one per
// tick, and then EndStream on the WinForms message loop of the thread that made the voice.
// A synchronous Speak into an SpFileStreamClass runs espeak-ng and appends the samples it
// produces to that stream, which writes a 22050 Hz, 16-bit, mono PCM WAV file.
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace SpeechLib
{
	public enum SpeechVoiceSpeakFlags
	{
		SVSFDefault = 0,
		SVSFlagsAsync = 1,
		SVSFPurgeBeforeSpeak = 2
	}

	public enum SpeechStreamFileMode
	{
		SSFMCreateForWrite = 3
	}

	public delegate void _ISpeechVoiceEvents_WordEventHandler(int StreamNumber, object StreamPosition, int CharacterPosition, int Length);
	public delegate void _ISpeechVoiceEvents_EndStreamEventHandler(int StreamNumber, object StreamPosition);

	/// <summary>
	/// An installed voice. EspeakVoice is the espeak-ng voice used for file output.
	/// </summary>
	public class SpObjectToken
	{
		private string name;
		private string language;
		internal string EspeakVoice;

		internal SpObjectToken(string name, string language, string espeak_voice)
		{
			this.name = name;
			this.language = language;
			EspeakVoice = espeak_voice;
		}

		/// <summary>
		/// Gives "Name" or "Language" (a hex LCID such as "409"), and null for any other attribute.
		/// </summary>
		public string GetAttribute(string AttributeName)
		{
			if (AttributeName == "Name") return name;
			if (AttributeName == "Language") return language;
			return null;
		}
	}

	public interface ISpeechObjectTokens
	{
		int Count { get; }
		SpObjectToken Item(int Index);
	}

	internal class ObjectTokens : ISpeechObjectTokens
	{
		private SpObjectToken[] tokens;

		internal ObjectTokens(SpObjectToken[] tokens)
		{
			this.tokens = tokens;
		}

		public int Count
		{
			get { return tokens.Length; }
		}

		public SpObjectToken Item(int Index)
		{
			return tokens[Index];
		}
	}

	public interface ISpeechBaseStream
	{
	}

	public interface SpFileStream : ISpeechBaseStream
	{
		void Open(string FileName, SpeechStreamFileMode FileMode, bool DoEvents);
		int Write(object Buffer);
		void Close();
	}

	/// <summary>
	/// Writes a 22050 Hz, 16-bit, mono PCM WAV file. The header is written on Close, once the data
	/// size is known.
	/// </summary>
	public class SpFileStreamClass : SpFileStream
	{
		private FileStream file = null;
		private int data_len = 0;

		public void Open(string FileName, SpeechStreamFileMode FileMode, bool DoEvents)
		{
			file = new FileStream(FileName, System.IO.FileMode.Create, FileAccess.Write);
			file.Write(new byte[44], 0, 44);
			data_len = 0;
		}

		/// <summary>
		/// Appends a short[] as little-endian 16-bit samples or a byte[] as is, and returns the
		/// number of bytes written.
		/// </summary>
		public int Write(object Buffer)
		{
			byte[] bytes = Buffer as byte[];
			short[] samples = Buffer as short[];
			if (samples != null)
			{
				bytes = new byte[samples.Length * 2];
				for (int ix = 0; ix < samples.Length; ix++)
				{
					bytes[ix * 2] = (byte)samples[ix];
					bytes[ix * 2 + 1] = (byte)(samples[ix] >> 8);
				}
			}
			file.Write(bytes, 0, bytes.Length);
			data_len += bytes.Length;
			return bytes.Length;
		}

		public void Close()
		{
			file.Seek(0, SeekOrigin.Begin);
			BinaryWriter bw = new BinaryWriter(file);
			bw.Write(Encoding.ASCII.GetBytes("RIFF"));
			bw.Write(36 + data_len);
			bw.Write(Encoding.ASCII.GetBytes("WAVE"));
			bw.Write(Encoding.ASCII.GetBytes("fmt "));
			bw.Write(16);
			bw.Write((short)1);
			bw.Write((short)1);
			bw.Write(22050);
			bw.Write(22050 * 2);
			bw.Write((short)2);
			bw.Write((short)16);
			bw.Write(Encoding.ASCII.GetBytes("data"));
			bw.Write(data_len);
			bw.Close();
			file = null;
		}
	}

	public interface SpVoice
	{
		ISpeechObjectTokens GetVoices(string RequiredAttributes, string OptionalAttributes);
		SpObjectToken Voice { get; set; }
		int Rate { get; set; }
		int Volume { get; set; }
		ISpeechBaseStream AudioOutputStream { get; set; }
		int Speak(string Text, SpeechVoiceSpeakFlags Flags);
		void Pause();
		void Resume();
		event _ISpeechVoiceEvents_WordEventHandler Word;
		event _ISpeechVoiceEvents_EndStreamEventHandler EndStream;
	}

	public class SpVoiceClass : SpVoice
	{
		private static SpObjectToken[] installed = new SpObjectToken[]
		{
			new SpObjectToken("eSpeak English", "409", "en"),
			new SpObjectToken("Microsoft Simplified Chinese", "804", "cmn")
		};

		/// <summary>
		/// A text queued by an asynchronous Speak, with the start and length of each of its words.
		/// </summary>
		private class Utterance
		{
			public int Number;
			public string Text;
			public ArrayList Starts = new ArrayList();
			public ArrayList Lengths = new ArrayList();
			public int Next = 0;
		}

		private SpObjectToken voice = installed[0];
		private int rate = 0;
		private int volume = 100;
		private ISpeechBaseStream output = null;
		private int stream_count = 0;
		private Queue queue = new Queue();
		private Utterance current = null;
		private bool paused = false;
		private Timer timer = new Timer();

		public event _ISpeechVoiceEvents_WordEventHandler Word;
		public event _ISpeechVoiceEvents_EndStreamEventHandler EndStream;

		public SpVoiceClass()
		{
			timer.Tick += new EventHandler(timer_Tick);
		}

		/// <summary>
		/// Lists every installed voice. The attribute filters are not applied.
		/// </summary>
		public ISpeechObjectTokens GetVoices(string RequiredAttributes, string OptionalAttributes)
		{
			return new ObjectTokens(installed);
		}

		public SpObjectToken Voice
		{
			get { return voice; }
			set { voice = value; }
		}

		public int Rate
		{
			get { return rate; }
			set { rate = value; }
		}

		public int Volume
		{
			get { return volume; }
			set { volume = value; }
		}

		public ISpeechBaseStream AudioOutputStream
		{
			get { return output; }
			set { output = value; }
		}

		/// <summary>
		/// With SVSFPurgeBeforeSpeak, first drops the queued and current texts without an
		/// EndStream. A null text then queues nothing and gives 0. An asynchronous text is queued
		/// and spoken through the timer. A synchronous text is spoken by espeak-ng into the output
		/// file stream if there is one, and is otherwise silent. Returns the stream number.
		/// </summary>
		public int Speak(string Text, SpeechVoiceSpeakFlags Flags)
		{
			if ((Flags & SpeechVoiceSpeakFlags.SVSFPurgeBeforeSpeak) != 0)
			{
				queue.Clear();
				current = null;
				timer.Stop();
			}
			if (Text == null) return 0;

			stream_count++;
			if ((Flags & SpeechVoiceSpeakFlags.SVSFlagsAsync) != 0)
			{
				queue.Enqueue(Split(stream_count, Text));
				if (!paused) timer.Start();
			}
			else
			{
				SpFileStream file = output as SpFileStream;
				if (file != null) SpeakToFile(file, Text);
			}
			return stream_count;
		}

		public void Pause()
		{
			paused = true;
			timer.Stop();
		}

		public void Resume()
		{
			paused = false;
			if (current != null || queue.Count > 0) timer.Start();
		}

		/// <summary>
		/// Words are runs of non-space chars, except that each CJK char U+3400..U+9FFF is a word
		/// of its own. Example: "Hi 你好" gives (0,2), (3,1), (4,1).
		/// </summary>
		private static Utterance Split(int number, string text)
		{
			Utterance u = new Utterance();
			u.Number = number;
			u.Text = text;
			int ix = 0;
			while (ix < text.Length)
			{
				if (char.IsWhiteSpace(text[ix]))
				{
					ix++;
				}
				else if (IsCJK(text[ix]))
				{
					u.Starts.Add(ix);
					u.Lengths.Add(1);
					ix++;
				}
				else
				{
					int start = ix;
					while (ix < text.Length && !char.IsWhiteSpace(text[ix]) && !IsCJK(text[ix])) ix++;
					u.Starts.Add(start);
					u.Lengths.Add(ix - start);
				}
			}
			return u;
		}

		private static bool IsCJK(char ch)
		{
			return ch >= '\u3400' && ch <= '\u9FFF';
		}

		/// <summary>
		/// 200 ms at Rate 0, 5% shorter per step of Rate, kept within 10..2000 ms.
		/// </summary>
		private int TickInterval()
		{
			double ms = 200 * Math.Pow(0.95, rate);
			if (ms < 10) ms = 10;
			if (ms > 2000) ms = 2000;
			return (int)ms;
		}

		/// <summary>
		/// One step of speech: the next word of the current text, or its EndStream once all words
		/// are done. The state is advanced before an event is raised, since the handlers may call
		/// Speak on this voice.
		/// </summary>
		private void timer_Tick(object sender, EventArgs e)
		{
			if (current == null)
			{
				if (queue.Count == 0)
				{
					timer.Stop();
					return;
				}
				current = (Utterance)queue.Dequeue();
			}
			int interval = TickInterval();
			if (timer.Interval != interval) timer.Interval = interval;

			Utterance u = current;
			if (u.Next < u.Starts.Count)
			{
				int start = (int)u.Starts[u.Next];
				int length = (int)u.Lengths[u.Next];
				u.Next++;
				// StreamPosition is given as the char offset, as there is no audio stream.
				if (Word != null) Word(u.Number, start, start, length);
				return;
			}

			current = null;
			if (queue.Count == 0) timer.Stop();
			if (EndStream != null) EndStream(u.Number, u.Text.Length);
		}

		/// <summary>
		/// Has espeak-ng speak the text into a temp WAV file, then appends its samples to the
		/// stream. Rate maps to 175 + 10*Rate words per minute (80..450), Volume to the amplitude.
		/// </summary>
		private void SpeakToFile(SpFileStream file, string text)
		{
			string txt_name = Path.GetTempFileName();
			string wav_name = txt_name + ".wav";
			File.WriteAllText(txt_name, text, new UTF8Encoding(false));

			int speed = 175 + 10 * rate;
			if (speed < 80) speed = 80;
			if (speed > 450) speed = 450;

			ProcessStartInfo psi = new ProcessStartInfo();
			psi.FileName = "espeak-ng";
			psi.Arguments = "-v " + voice.EspeakVoice + " -s " + speed + " -a " + volume +
				" -w \"" + wav_name + "\" -f \"" + txt_name + "\"";
			psi.UseShellExecute = false;
			Process p = Process.Start(psi);
			p.WaitForExit();
			p.Close();

			file.Write(ReadWaveData(wav_name));
			File.Delete(txt_name);
			File.Delete(wav_name);
		}

		/// <summary>
		/// Returns the bytes of the "data" chunk of a WAV file, or none if it has no such chunk.
		/// </summary>
		private static byte[] ReadWaveData(string wav_name)
		{
			byte[] wav = File.ReadAllBytes(wav_name);
			int pos = 12;
			while (pos + 8 <= wav.Length)
			{
				string id = Encoding.ASCII.GetString(wav, pos, 4);
				int size = wav[pos + 4] | (wav[pos + 5] << 8) | (wav[pos + 6] << 16) | (wav[pos + 7] << 24);
				pos += 8;
				if (id == "data")
				{
					if (size < 0 || size > wav.Length - pos) size = wav.Length - pos;
					byte[] data = new byte[size];
					Array.Copy(wav, pos, data, 0, size);
					return data;
				}
				pos += size + (size & 1);
			}
			return new byte[0];
		}
	}
}
