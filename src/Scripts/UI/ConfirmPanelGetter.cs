/*
 * Makes this scene's panel instances reachable through static properties, so code such as
 * ClearBuildRobot can find a panel without a serialized reference. The first getter enabled claims
 * the current, warning, name and three-button slots. Any later getter only logs and leaves the
 * existing values in place. The paint theme slot works differently: it is always overwritten by
 * the getter enabled last.
 */
using UnityEngine;

namespace Lorbetor {
	public class ConfirmPanelGetter : MonoBehaviour {

		private static ConfirmPanel s_Current;

		[SerializeField] private ConfirmPanel m_WarningPanel;
		/// <summary>
		/// A public static field rather than a property, so any code can reassign it.
		/// </summary>
		public static ConfirmPanel warningPanel;
		public static ConfirmPanel current {
			get { return s_Current; }
		}

		[SerializeField] private ConfirmPanel               m_Panel;
		[SerializeField] private NameConfirmationPanel      m_NamePanel;
		public static NameConfirmationPanel currentNamePanel { get; private set; }

		[SerializeField] private ThreeButtonConfirmationPanel m_ThreeButtonPanel;
		public static ThreeButtonConfirmationPanel currentThreeButtonPanel { get; private set; }

		[SerializeField] private PaintThemeConfirmationPanel m_PaintThemePanel;
		public static PaintThemeConfirmationPanel currentPaintThemePanel { get; private set; }

		private void OnEnable() {
			if (s_Current == null) {
				s_Current = m_Panel;
			} else {
				Debug.Log("[ConfirmPanelGetter] Unable to set current panel because it is already set.");
			}

			if (warningPanel == null) {
				warningPanel = m_WarningPanel;
			} else {
				Debug.Log("[ConfirmPanelGetter] Unable to set warning panel because it is already set.");
			}

			if (currentNamePanel == null)
			{
				currentNamePanel = m_NamePanel;
			}
			else
			{
				Debug.Log("[ConfirmPanelGetter] Unable to set current panel because it is already set.");
			}

			if (currentThreeButtonPanel == null)
			{
				currentThreeButtonPanel = m_ThreeButtonPanel;
			}
			else
			{
				Debug.Log(string.Format("[{0}] Unable to set current panel because it is already set: {1}.", GetType(), currentThreeButtonPanel), this);
			}


			// A mismatch is only logged. The assignment below always happens.
			if (m_PaintThemePanel != currentPaintThemePanel) {
				Debug.Log(string.Format("[{0}] Overriding paint theme panel because it is already set.", GetType()));
			}
			currentPaintThemePanel = m_PaintThemePanel;
		}

		/// <summary>
		/// Only the current and name panels are released, and only while this getter still owns
		/// them. The warning, three-button and paint theme slots keep their values after disable.
		/// </summary>
		private void OnDisable() {
			if (s_Current == m_Panel) {
				s_Current = null;
			}

			if (currentNamePanel == m_NamePanel)
			{
				currentNamePanel = null;
			}
		}
	}
}
