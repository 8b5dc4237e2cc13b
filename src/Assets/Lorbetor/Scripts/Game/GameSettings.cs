using UnityEngine;

namespace Lorbetor {
	/// <summary>
	/// The player's settings, kept in PlayerPrefs.
	/// </summary>
	static public class GameSettings {
		/// <summary>
		/// If settings can be read and saved.
		/// </summary>
		static public bool available {
			get { return true; }
		}

		/// <summary>
		/// Resets every setting to its default.
		/// </summary>
		static public void ResetAll() {
			PlayerPrefs.DeleteAll();
			PlayerPrefs.Save();
		}
	}
}
