// Stands in for the Honeti I18N asset: texts by key, one Lang/<lang>.txt file a language.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Honeti {

	public class I18N : MonoBehaviour {

		public static I18N instance;

		// file names without extension, "en" first
		public List<string> _availableLangs = new List<string>();
		// the language in use, kept for the whole run across scene loads
		private static string gameLang = "en";
		public string _gameLang { get { return gameLang; } set { gameLang = value; } }

		private Dictionary<string, Dictionary<string, string>> langValues = new Dictionary<string, Dictionary<string, string>>();

		void Awake () {
			instance = this;

			string mDir = Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "Lang");
			string[] mFiles = Directory.GetFiles (mDir, "*.txt");
			Array.Sort (mFiles, StringComparer.Ordinal);

			foreach (string mFile in mFiles) {
				string mLang = Path.GetFileNameWithoutExtension (mFile);
				Dictionary<string, string> mValues = new Dictionary<string, string>();
				// lines: ^key=value
				foreach (string mLine in File.ReadAllLines (mFile)) {
					int mPos = mLine.IndexOf ('=');
					if (mPos > 0) {
						mValues [mLine.Substring (0, mPos)] = mLine.Substring (mPos + 1);
					}
				}
				langValues [mLang] = mValues;
				if (mLang == "en") {
					_availableLangs.Insert (0, mLang);
				} else {
					_availableLangs.Add (mLang);
				}
			}
		}

		// the text of the key in _gameLang; a missing key gives the key
		public string getValue(string mKey) {
			Dictionary<string, string> mValues;
			string mValue;
			if (langValues.TryGetValue (_gameLang, out mValues) && mValues.TryGetValue (mKey, out mValue)) {
				return mValue;
			}
			return mKey;
		}
	}
}
