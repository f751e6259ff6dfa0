// Stand-in for the Windows Media Player 6.4 ActiveX control, as AxImp wraps it.
// It plays no sound (there is no sound device here); it only tracks the position
// of the opened file and shows it.
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace MediaPlayer
{
	public enum MPPlayStateConstants
	{
		mpStopped = 0,
		mpPaused = 1,
		mpPlaying = 2
	}
}

namespace AxMediaPlayer
{
	using MediaPlayer;

	public delegate void _MediaPlayerEvents_EndOfStreamEventHandler(object sender, _MediaPlayerEvents_EndOfStreamEvent e);
	public delegate void _MediaPlayerEvents_PlayStateChangeEventHandler(object sender, _MediaPlayerEvents_PlayStateChangeEvent e);

	public class _MediaPlayerEvents_EndOfStreamEvent
	{
		public int result;

		public _MediaPlayerEvents_EndOfStreamEvent(int result)
		{
			this.result = result;
		}
	}

	public class _MediaPlayerEvents_PlayStateChangeEvent
	{
		public int oldState;
		public int newState;

		public _MediaPlayerEvents_PlayStateChangeEvent(int oldState, int newState)
		{
			this.oldState = oldState;
			this.newState = newState;
		}
	}

	public class AxMediaPlayer : Control, System.ComponentModel.ISupportInitialize
	{
		private string fileName = "";
		private double length = -1; // seconds; below 0 when the end is not known
		private double position = 0;
		private double rate = 1.0;
		private MPPlayStateConstants playState = MPPlayStateConstants.mpStopped;
		private uint displayBackColor = 0;
		private bool showControls = true;
		private bool showStatusBar = false;
		private Timer timer = new Timer();

		public event _MediaPlayerEvents_EndOfStreamEventHandler EndOfStream;
		public event _MediaPlayerEvents_PlayStateChangeEventHandler PlayStateChange;

		public AxMediaPlayer()
		{
			timer.Interval = 1000;
			timer.Tick += new EventHandler(timer_Tick);
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		/// <summary>
		/// The length comes only from a WAV header here, so for an MP3 or any other format the
		/// position grows without end and EndOfStream is never raised, unlike the ActiveX control,
		/// which ends at the end of the media it plays.
		/// </summary>
		public void Open(string name)
		{
			fileName = name;
			length = ReadWavLength(name);
			position = 0;
			SetPlayState(MPPlayStateConstants.mpPlaying);
			timer.Start();
			Invalidate();
		}

		public double CurrentPosition
		{
			get { return position; }
			set
			{
				position = value;
				if (length >= 0 && position > length)
				{
					position = length;
				}
				if (position < 0)
				{
					position = 0;
				}
				Invalidate();
			}
		}

		public double Rate
		{
			get { return rate; }
			set
			{
				rate = value;
				Invalidate();
			}
		}

		public MPPlayStateConstants PlayState
		{
			get { return playState; }
		}

		public bool ShowControls
		{
			get { return showControls; }
			set { showControls = value; }
		}

		public bool ShowStatusBar
		{
			get { return showStatusBar; }
			set { showStatusBar = value; }
		}

		// An OLE colour, 0x00BBGGRR.
		public uint DisplayBackColor
		{
			get { return displayBackColor; }
			set
			{
				displayBackColor = value;
				Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Color back = ColorTranslator.FromOle((int)displayBackColor);
			Color fore = back.GetBrightness() < 0.5 ? Color.White : Color.Black;
			string end = length >= 0 ? length.ToString("F1") + " s" : "?";
			string text = Path.GetFileName(fileName) + "\n"
				+ position.ToString("F1") + " s / " + end + "\n"
				+ "rate " + rate.ToString("F2");
			using (SolidBrush backBrush = new SolidBrush(back))
			{
				e.Graphics.FillRectangle(backBrush, ClientRectangle);
			}
			using (SolidBrush foreBrush = new SolidBrush(fore))
			{
				e.Graphics.DrawString(text, Font, foreBrush, 4, 4);
			}
			base.OnPaint(e);
		}

		/// <summary>
		/// Each one-second tick moves the position on by Rate seconds of media: a 1-second WAV at
		/// Rate 2 is clamped to 1 on the first tick and ends there.
		/// </summary>
		private void timer_Tick(object sender, EventArgs e)
		{
			CurrentPosition = position + rate;
			if (length >= 0 && position >= length)
			{
				timer.Stop();
				MPPlayStateConstants old = playState;
				playState = MPPlayStateConstants.mpStopped;
				if (EndOfStream != null)
				{
					EndOfStream(this, new _MediaPlayerEvents_EndOfStreamEvent(0));
				}
				if (PlayStateChange != null)
				{
					PlayStateChange(this, new _MediaPlayerEvents_PlayStateChangeEvent((int)old, (int)playState));
				}
			}
		}

		private void SetPlayState(MPPlayStateConstants state)
		{
			MPPlayStateConstants old = playState;
			playState = state;
			if (PlayStateChange != null)
			{
				PlayStateChange(this, new _MediaPlayerEvents_PlayStateChangeEvent((int)old, (int)state));
			}
		}

		// Length in seconds from a WAV file's RIFF header: the data chunk's size over the
		// byte rate in the fmt chunk. Returns -1 for other formats or an unreadable header.
		private static double ReadWavLength(string name)
		{
			try
			{
				using (BinaryReader reader = new BinaryReader(File.OpenRead(name)))
				{
					if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF")
					{
						return -1;
					}
					reader.ReadUInt32();
					if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "WAVE")
					{
						return -1;
					}
					uint byteRate = 0;
					while (true)
					{
						string id = Encoding.ASCII.GetString(reader.ReadBytes(4));
						uint size = reader.ReadUInt32();
						if (id == "data")
						{
							if (byteRate == 0)
							{
								return -1;
							}
							return (double)size / byteRate;
						}
						long next = reader.BaseStream.Position + size + (size & 1);
						if (id == "fmt ")
						{
							reader.ReadUInt16(); // format tag
							reader.ReadUInt16(); // channels
							reader.ReadUInt32(); // sample rate
							byteRate = reader.ReadUInt32();
						}
						reader.BaseStream.Position = next;
					}
				}
			}
			catch (Exception)
			{
				return -1;
			}
		}
	}
}
