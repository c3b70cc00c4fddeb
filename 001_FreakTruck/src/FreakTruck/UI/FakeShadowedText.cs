using Alnolix.Unity.Core;
using Alnolix.Utils;
using TMPro;
using UnityEngine;

namespace FreakTruck.UI
{
	/// <summary>
	/// TextMesh Pro label that fakes a drop shadow: the main text is drawn over offset copies of
	/// itself that carry the shadow colour.
	/// </summary>
	public class FakeShadowedText : BaseObject
	{
		public TMP_Text generalText;
		public TMP_Text[] shadowTexts;
		/// <summary>
		/// Name of the text var in the "main" group shown once the locale texts are loaded; empty
		/// keeps the text set in the scene or by code.
		/// </summary>
		public string textVarName;

		public Color TextColor
		{
			get
			{
				return generalText.color;
			}
			set
			{
				generalText.color = value;
			}
		}

		/// <summary>
		/// Read from the first shadow (clear for a label without shadows); setting it colours every
		/// shadow.
		/// </summary>
		public Color ShadowColor
		{
			get
			{
				return shadowTexts.Length > 0 ? shadowTexts[0].color : Color.clear;
			}
			set
			{
				foreach (TMP_Text shadow in shadowTexts)
				{
					shadow.color = value;
				}
			}
		}

		/// <summary>
		/// Registered in Start rather than Awake: texts inside the GameManager prefab wake while
		/// GameManager.Current is still being created.
		/// </summary>
		protected override void Start()
		{
			base.Start();
			GameManager.Current.InitTextField(this);
		}

		/// <summary>
		/// Runs once the "main" locale texts are loaded. A var missing from the loaded file leaves
		/// the current text.
		/// </summary>
		public void InitTextField()
		{
			if (!string.IsNullOrEmpty(textVarName))
			{
				SetText(Variables.GetTextVar("main", textVarName, generalText.text));
			}
		}

		public void SetText(string text)
		{
			SetRichText(text, text);
		}

		/// <summary>
		/// The shadows get the text without markup, so colour tags in the rich text tint only the
		/// main text.
		/// </summary>
		public void SetRichText(string richText, string plainText)
		{
			generalText.text = richText;
			foreach (TMP_Text shadow in shadowTexts)
			{
				shadow.text = plainText;
			}
		}
	}
}
