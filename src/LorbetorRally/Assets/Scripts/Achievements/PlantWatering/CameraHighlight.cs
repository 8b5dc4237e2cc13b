/*
 * Keeps a static stack of enabled highlights that have settings, and the last one added supplies
 * currentSettings. Every change to the stack raises onCurrentSettingsChanged so that listeners
 * reapply their look. It runs in edit mode too.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Lorbetor {
	[ExecuteAlways]
	public class CameraHighlight : MonoBehaviour {
		/// <summary> List of active highlights </summary>
		static List<CameraHighlight> s_Highlights = new List<CameraHighlight>();
		static public event Action onCurrentSettingsChanged;

		[SerializeField] private HighlightSettings m_Settings;

		static public HighlightSettings currentSettings {
			get {
				// The last entry wins, and an empty stack gives null.
				return s_Highlights.Count <= 0
					? null : s_Highlights[s_Highlights.Count - 1].m_Settings;
			}
		}
		public HighlightSettings settings {
			get { return m_Settings; }
			set {
				if (m_Settings != value) {
					// Removing and then re-adding moves this highlight to the top, which makes its
					// new settings the current ones.
					bool wasActive = s_Highlights.Remove(this);

					m_Settings = value;
					bool isActiveAndHasSettings = isActiveAndEnabled && m_Settings;
					if (isActiveAndHasSettings) {
						s_Highlights.Add(this);
					} 
			
					// The event is raised only when the stack actually changed.
					if ((wasActive || isActiveAndHasSettings) && onCurrentSettingsChanged != null) {
						onCurrentSettingsChanged();
					}
				}
			}
		}


		private void OnEnable() {
			if (m_Settings != null) {
				s_Highlights.Add(this);
				if (onCurrentSettingsChanged != null) {
					onCurrentSettingsChanged();
				}
			} else {
				Debug.Log("[CameraHighlight] No settings on enable camera highlight.");
			}
		}

		private void OnDisable() {
			if (s_Highlights.Remove(this) && onCurrentSettingsChanged != null) {
				onCurrentSettingsChanged();
			}
		}
	}
}
