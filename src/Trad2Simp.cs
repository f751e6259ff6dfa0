using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SimpleTTS
{
	/// <summary>
	/// Turns Traditional Chinese text into Simplified Chinese, one character at a time. The
	/// pairs come from the embedded Trad2Simp.txt, a Traditional and its Simplified character
	/// on each line; every other character is left as it is.
	/// </summary>
	public class Trad2Simp
	{
		static Dictionary<char, char> _t2s = null;

		public Trad2Simp()
		{
			if (_t2s != null) return;
			_t2s = new Dictionary<char, char>(4096);
			Stream st = typeof(Trad2Simp).Assembly.GetManifestResourceStream("SimpleTTS.Trad2Simp.txt");
			StreamReader sr = new StreamReader(st, Encoding.UTF8);
			string line;
			while ((line = sr.ReadLine()) != null)
			{
				if (line.Length == 2) _t2s[line[0]] = line[1];
			}
			sr.Close();
		}

		public string Trad2Simpl(string text)
		{
			StringBuilder sb = new StringBuilder(text);
			char simp;
			for (int ix = 0; ix < sb.Length; ix++)
			{
				if (_t2s.TryGetValue(sb[ix], out simp)) sb[ix] = simp;
			}
			return sb.ToString();
		}
	}
}
