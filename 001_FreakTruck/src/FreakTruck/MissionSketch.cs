/*
 * Sets each listed text field to the string for the game's current language. Each field carries
 * its own language-to-text table and falls back to a fixed entry when the current language has
 * none.
 */
using Alnolix.Unity.Core;
using System;
using UnityEngine;
using FreakTruck.UI;

namespace FreakTruck
{
	public class MissionSketch : BaseObject
	{
		public LocalizedTextField[] textFields;

		public void InitSketch()
		{
			SystemLanguage lang = GameManager.Language;
			foreach (LocalizedTextField textField in textFields)
			{
				textField.field.SetText(textField.GetLocalizedText(lang));
			}
		}

		[Serializable]
		public class LocalizedTextField
		{
			public FakeShadowedText field;
			[SerializeField]
			private LocalizedText[] texts = new LocalizedText[6] {new LocalizedText() {lang = SystemLanguage.Russian},
																  new LocalizedText() {lang = SystemLanguage.English},
																  new LocalizedText() {lang = SystemLanguage.German},
																  new LocalizedText() {lang = SystemLanguage.French},
																  new LocalizedText() {lang = SystemLanguage.Spanish},
																  new LocalizedText() {lang = SystemLanguage.Italian}};

			public string GetLocalizedText(SystemLanguage language)
			{
				foreach (LocalizedText text in texts)
				{
					if (language == text.lang)
					{
						return text.text;
					}
				}
				// No entry matched the language, so the text at index 1 is used. In the default
				// table that is English. An array with fewer than two entries throws here.
				return texts[1].text;
			}
		}

		[Serializable]
		public class LocalizedText
		{
			public SystemLanguage lang;
			public string text;
		}
	}
}
