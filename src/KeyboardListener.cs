using System;
using System.Windows.Forms;

namespace PowerSpeech
{
	/// <summary>
	/// Reports key messages to s_KeyEventHandler. A system-wide hook needs Windows, so this
	/// listens through a message filter and hears the keys while the program has the focus.
	/// The filter is installed when the class is first used.
	/// </summary>
	public class KeyboardListener
	{
		public enum Message
		{
			WM_KEYDOWN = 0x100,
			WM_KEYUP = 0x101,
			WM_SYSKEYDOWN = 0x104,
			WM_SYSKEYUP = 0x105
		}

		public class UniversalKeyEventArgs : KeyEventArgs
		{
			public readonly uint m_Msg;

			public UniversalKeyEventArgs(Keys keyData, uint msg) : base(keyData)
			{
				m_Msg = msg;
			}
		}

		public static event EventHandler s_KeyEventHandler;

		static KeyboardListener()
		{
			Application.AddMessageFilter(new KeyFilter());
		}

		class KeyFilter : IMessageFilter
		{
			public bool PreFilterMessage(ref System.Windows.Forms.Message m)
			{
				if (Enum.IsDefined(typeof(Message), m.Msg) && s_KeyEventHandler != null)
				{
					Keys key = (Keys)(int)m.WParam & Keys.KeyCode;
					s_KeyEventHandler(null, new UniversalKeyEventArgs(key | Control.ModifierKeys, (uint)m.Msg));
				}
				return false;
			}
		}
	}
}
