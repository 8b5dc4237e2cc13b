/*
 * Animates a menu camera and its text. On first start, or when the scene loader reports Finished,
 * the camera slides in from the right. After the slide, the title text fades in, then the click
 * text. Only then do hover zooms work. m_CamPos, captured in Start, is the home position that
 * every move returns to. The slide and both zooms share m_CamRoutine, so starting one replaces any
 * move still running.
 */
using BeauCast;
using BeauRoutine;
using BeauUtil;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor {
	public class CampaignCam : MonoBehaviour {

		[SerializeField] private Camera     m_Cam;
		[SerializeField] private Text       m_TitleText;
		[SerializeField] private Text       m_ClickText;
		[SerializeField] private ScrollRect m_ScrollRect;

		private Color       m_TitleColor;
		private Color       m_ClickColor;
		private Vector3     m_CamPos;
		private Routine     m_CamRoutine;
		private Routine     m_TextRoutine;
		private bool        m_isReady;
		private Messenger   m_Messenger;

		private void Awake() {
			m_Messenger = Messenger.Require(this);
			m_Messenger.Register(SceneLoader.Message.Finished, OnLoadFinish);
		}

		private void Start() { 
			// The authored colours are saved before their alpha is zeroed, so FadeInText can
			// restore the exact original colours.
			m_TitleColor    = m_TitleText.color;
			m_ClickColor    = m_ClickText.color;

			Color titleColor = m_TitleText.color;
			Color clickColor = m_ClickText.color;
			// make Texts transparent
			titleColor.a = 0.0f;
			clickColor.a = 0.0f;
			m_TitleText.color = titleColor;
			m_ClickText.color = clickColor;

			// The camera's home position is recorded here, before any slide has moved it.
			m_CamPos        = m_Cam.transform.position;

			// check if this is from the opening menu or returning from main menu
			if (Singleton<SceneLoader>.I.loadingIndex == -1) {
				m_CamRoutine.Replace(this, SlideInHouse());
			}
		}

		private void OnLoadFinish() {
			m_CamRoutine.Replace(this, SlideInHouse());
		}

		// mouse enter the Campaign button
		public void ZoomCamIn() {
			// Zoom requests are ignored until SlideInHouse has finished and set m_isReady.
			if (m_isReady) {
				m_CamRoutine.Replace(this, ZoomIn());
			}
		}

		// mouse exit the Campaign button
		public void ZoomCamOut() {
			if (m_isReady) {
				m_CamRoutine.Replace(this, ZoomOut());
			}
		}

		/// <summary>
		/// Stops both the camera routine and the text routine.
		/// </summary>
		public void Dispose() {
			m_CamRoutine.Dispose();
			m_TextRoutine.Dispose();
		}

		public void OpenList() {
			m_ScrollRect.verticalNormalizedPosition = 3.0f;
		}

		private System.Collections.IEnumerator FadeInText() {
			// The two fades run one after the other, 0.5 s each, so the full text reveal takes 1
			// s.
			yield return m_TitleText.ColorTo(m_TitleColor, 0.5f, ColorUpdate.FullColor);
			yield return m_ClickText.ColorTo(m_ClickColor, 0.5f, ColorUpdate.FullColor);
		}

		// slide into the house from the right side of the camera
		private System.Collections.IEnumerator SlideInHouse() {
			// set offscreen position and slide in
			m_Cam.transform.position = m_Cam.transform.position + Vector3.right * 25.0f;
			yield return m_Cam.transform.MoveTo(m_CamPos, 1.2f, Axis.XYZ).Ease(Curve.CubeIn);

			// Readiness is set only after the slide finishes, so hovering during the slide-in does
			// nothing.
			m_isReady = true;
			m_TextRoutine.Replace(this, FadeInText());
		}

		private System.Collections.IEnumerator ZoomIn() {
			// reset camera position and zoom in close to window
			m_Cam.transform.position = m_CamPos;
			yield return m_Cam.transform.MoveTo(m_Cam.transform.position + m_Cam.transform.forward * 1.3f, 0.8f, Axis.XYZ).Ease(Curve.QuadIn);
		}

		private System.Collections.IEnumerator ZoomOut() {
			// zoom out to original position
			yield return m_Cam.transform.MoveTo(m_CamPos, 0.8f, Axis.XYZ).Ease(Curve.QuadIn);
		}
	}
}
