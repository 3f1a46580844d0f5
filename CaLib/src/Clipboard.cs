using System;
using System.Windows.Forms;

namespace CaLib.User
{
	/// <summary>
	/// Carries one string, set at construction and exposed read-only through Text.
	/// </summary>
	public class ClipboardEventArgs: EventArgs
	{
		private string text;

		public string Text
		{
			get {return text;}
		}

		public ClipboardEventArgs(string str)
		{
            text = str;
		}
	}

	/// <summary>
	/// Handler signature that receives that string.
	/// </summary>
	public delegate void cbEventHandler(object sender, ClipboardEventArgs ev);
}
