// Stand-in of TextMesh Pro's text components for running Lorbetor off the engine: the text is kept (SetText formats its arguments as TMP does); nothing is drawn.
using System;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic, ILayoutElement
	{
		[SerializeField] protected string m_text = string.Empty;
		[SerializeField] protected float m_fontSize = 36f;

		public virtual string text
		{
			get { return m_text; }
			set
			{
				string v = value ?? string.Empty;
				if (m_text == v)
					return;
				m_text = v;
				SetVerticesDirty();
			}
		}

		public float fontSize { get { return m_fontSize; } set { m_fontSize = value; SetVerticesDirty(); } }

		public void SetText(string sourceText) { text = sourceText; }
		public void SetText(string sourceText, float arg0) { text = Format(sourceText, arg0, 0f, 0f); }
		public void SetText(string sourceText, float arg0, float arg1) { text = Format(sourceText, arg0, arg1, 0f); }
		public void SetText(string sourceText, float arg0, float arg1, float arg2) { text = Format(sourceText, arg0, arg1, arg2); }
		public void SetText(StringBuilder sourceText) { text = sourceText != null ? sourceText.ToString() : string.Empty; }

		public void SetCharArray(char[] sourceText) { text = sourceText != null ? new string(sourceText) : string.Empty; }
		public void SetCharArray(char[] sourceText, int start, int length) { text = sourceText != null ? new string(sourceText, start, length) : string.Empty; }

		/// <summary>TMP's argument format: {i} writes argument i, {i:d} with d decimals.</summary>
		static private string Format(string inSource, float inArg0, float inArg1, float inArg2)
		{
			if (inSource == null)
				return string.Empty;
			StringBuilder sb = new StringBuilder(inSource.Length + 8);
			for (int i = 0; i < inSource.Length; i++)
			{
				char c = inSource[i];
				int close = c == '{' ? inSource.IndexOf('}', i) : -1;
				if (close < 0)
				{
					sb.Append(c);
					continue;
				}
				string spec = inSource.Substring(i + 1, close - i - 1);
				string indexPart = spec, decimalsPart = null;
				int colon = spec.IndexOf(':');
				if (colon >= 0)
				{
					indexPart = spec.Substring(0, colon);
					decimalsPart = spec.Substring(colon + 1);
				}
				int index, decimals = 0;
				if (!int.TryParse(indexPart, out index) || index < 0 || index > 2 || (decimalsPart != null && !int.TryParse(decimalsPart, out decimals)))
				{
					sb.Append(c);
					continue;
				}
				float arg = index == 0 ? inArg0 : index == 1 ? inArg1 : inArg2;
				if (decimalsPart != null)
					sb.Append(arg.ToString("F" + decimals, CultureInfo.InvariantCulture));
				else
					sb.Append(((float)Math.Round(arg, 0, MidpointRounding.AwayFromZero)).ToString("0", CultureInfo.InvariantCulture));
				i = close;
			}
			return sb.ToString();
		}

		/// <summary>The mesh is not built off the engine.</summary>
		public void ForceMeshUpdate() { }
		public void ForceMeshUpdate(bool ignoreActiveState, bool forceTextReparsing) { }

		// Layout off the engine: a character is taken as half the font size wide, a line as the font size high.
		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual float minWidth { get { return 0f; } }
		public virtual float preferredWidth
		{
			get
			{
				int longest = 0;
				// Rich text tags such as <b> count as characters here, while TMP parses them and
				// draws none of them; so "a\nbcd" at size 36 gives 3 × 36 × 0.5 = 54 wide and 2 ×
				// 36 = 72 high.
				foreach (string line in m_text.Split('\n'))
					longest = Mathf.Max(longest, line.Length);
				return longest * m_fontSize * 0.5f;
			}
		}
		public virtual float flexibleWidth { get { return -1f; } }
		public virtual float minHeight { get { return 0f; } }
		public virtual float preferredHeight { get { return m_text.Length == 0 ? 0f : m_text.Split('\n').Length * m_fontSize; } }
		public virtual float flexibleHeight { get { return -1f; } }
		public virtual int layoutPriority { get { return 0; } }
	}

	public class TextMeshProUGUI : TMP_Text { }

	public class TextMeshPro : TMP_Text { }
}
namespace TMPro.Examples { internal static class NamespaceMarker { } }
