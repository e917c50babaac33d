using System.Collections.Generic;
using System.Linq;

namespace JaldeMex.Omega.AppPreferences.AppSettings
{
	/// <summary>
	/// Admin mode: off until the Konami code (Up Up Down Down Left Right Left Right B A) is typed in
	/// the main window, which passes each key's name to KeyPressed.
	/// </summary>
	public sealed class KonamiCode
	{
		private static readonly string[] Sequence = { "Up", "Up", "Down", "Down", "Left", "Right", "Left", "Right", "B", "A" };
		private readonly List<string> typed = new List<string>();

		public static KonamiCode Instance { get; } = new KonamiCode();

		private KonamiCode()
		{
		}

		public bool IsAdmin { get; private set; }

		public bool ShowDatapoints { get; private set; }

		/// <summary>
		/// Keeps the last keys typed; when they are the sequence, admin mode and datapoints turn on.
		/// </summary>
		public void KeyPressed(string key)
		{
			typed.Add(key);
			if (typed.Count > Sequence.Length)
			{
				typed.RemoveAt(0);
			}
			if (typed.SequenceEqual(Sequence))
			{
				IsAdmin = true;
				ShowDatapoints = true;
			}
		}
	}
}
