using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace PowerSpeech.Tests
{
	/// <summary>
	/// The program as frmPowerSpeech joins it, started behind the licence check: the form's Load,
	/// which holds the check, is not raised, and InitPanels, the rest of the start, runs instead.
	/// Menus, keys and toolbar buttons reach the program through its own handlers.
	/// </summary>
	class ProgramDriver : frmPowerSpeech
	{
		public RichTextBox rtb;
		public TTSctrl tts;
		public MPCtrl mp;

		protected override void OnLoad(EventArgs e)
		{
		}

		public ProgramDriver()
		{
			Show();
			Call(this, "InitPanels");
			rtb = (RichTextBox)Get(this, "rtbMain");
			tts = (TTSctrl)Get(this, "tts_ctrl");
			mp = (MPCtrl)Get(this, "mp_ctrl");
			Pump(50);
		}

		/// <summary>
		/// Closes the window as the user does, then stops the program's clock timers and drops
		/// its F12/F9 handler, which would otherwise outlive this test.
		/// </summary>
		public void Quit()
		{
			if (Visible) Close();
			((System.Timers.Timer)Get(this, "timer1")).Stop();
			((System.Timers.Timer)Get(Get(this, "select_ctrl"), "timer1")).Stop();
			typeof(KeyboardListener).GetField("s_KeyEventHandler", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			Dispose();
		}

		public void Menu(string name)
		{
			((MenuItem)Get(this, name)).PerformClick();
		}

		public void Key(Keys key_data)
		{
			Call(rtb, "OnKeyUp", new KeyEventArgs(key_data));
		}

		public void Button(object ctrl, string toolbar, string button)
		{
			Call(Get(ctrl, toolbar), "OnButtonClick", new ToolBarButtonClickEventArgs((ToolBarButton)Get(ctrl, button)));
		}

		public static object Get(object obj, string name)
		{
			for (Type t = obj.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo fi = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
				if (fi != null) return fi.GetValue(obj);
			}
			throw new MissingFieldException(obj.GetType().Name, name);
		}

		public static object Call(object obj, string name, params object[] args)
		{
			for (Type t = obj.GetType(); t != null; t = t.BaseType)
			{
				MethodInfo mi = t.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (mi != null) return mi.Invoke(obj, args);
			}
			throw new MissingMethodException(obj.GetType().Name, name);
		}

		public static void Pump(int ms)
		{
			PumpUntil(delegate { return false; }, ms);
		}

		/// <summary>
		/// Runs the message loop until cond holds or ms pass; gives whether cond held.
		/// </summary>
		public static bool PumpUntil(Func<bool> cond, int ms)
		{
			DateTime end = DateTime.Now.AddMilliseconds(ms);
			while (DateTime.Now < end)
			{
				Application.DoEvents();
				if (cond()) return true;
				Thread.Sleep(10);
			}
			return cond();
		}
	}

	/// <summary>
	/// Answers the modal windows the program opens, as a user would: a message box is noted and
	/// answered with Answer; a file dialog takes the next name of Files and is confirmed; any
	/// other dialog is noted and handed to Other.
	/// </summary>
	static class Dialogs
	{
		public static List<string> Shown = new List<string>();
		public static Queue<string> Files = new Queue<string>();
		public static DialogResult Answer = DialogResult.OK;
		public static Action<Form> Other = null;
		static System.Windows.Forms.Timer timer = null;
		static Form file_dialog = null;
		static DateTime typed;

		public static void Reset()
		{
			Shown.Clear();
			Files.Clear();
			Answer = DialogResult.OK;
			Other = null;
			file_dialog = null;
			if (timer != null) return;
			timer = new System.Windows.Forms.Timer();
			timer.Interval = 50;
			timer.Tick += new EventHandler(timer_Tick);
			timer.Start();
		}

		static void timer_Tick(object sender, EventArgs e)
		{
			if (file_dialog != null && !file_dialog.Visible)
			{
				Files.Dequeue();
				file_dialog = null;
			}
			List<Form> forms = new List<Form>();
			foreach (Form f in Application.OpenForms) if (f.Modal && f.Visible) forms.Add(f);
			foreach (Form f in forms)
			{
				FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
				if (text != null)
				{
					Shown.Add((string)text.GetValue(f));
					f.DialogResult = Answer;
				}
				else if (f.GetType().Name == "DialogForm")
				{
					// The dialog may still reset its name box as it opens, so the name is typed
					// again every half second until the dialog has closed.
					if (Files.Count == 0 || (f == file_dialog && DateTime.Now < typed.AddMilliseconds(500))) continue;
					if (f != file_dialog) Shown.Add(f.Text);
					file_dialog = f;
					typed = DateTime.Now;
					string name = Files.Peek();
					foreach (Control c in f.Controls)
					{
						ComboBox cb = c as ComboBox;
						if (cb != null && cb.DropDownStyle == ComboBoxStyle.DropDown) cb.Text = name;
						if (c is Button && (c.Text == "Open" || c.Text == "Save")) Later(f, (Button)c);
					}
				}
				else if (Other != null)
				{
					Shown.Add(f.Text);
					Other(f);
				}
			}
		}

		/// <summary>
		/// Clicks after this tick, so that a window the click opens is answered too.
		/// </summary>
		public static void Later(Form f, Button b)
		{
			f.BeginInvoke((MethodInvoker)delegate { b.PerformClick(); });
		}
	}
}
