/*
 * Scales a scrolling challenges panel between a flat, stretched scale and full size. Its
 * ScrollRect is disabled while the panel hides and is enabled only after the show tween finishes.
 */
using UnityEngine;
using BeauRoutine;
using UnityEngine.UI;

public class ChallengesUIAnim : MonoBehaviour
{
	Routine m_animRoutine;
	Vector3 m_stretchScale = new Vector3(1.2f, 0f, 1f);
	RectTransform m_rt;

	[SerializeField] ScrollRect m_Scroll;

	void Awake()
	{
		m_rt = GetComponent<RectTransform>();
	}

	void OnDisable()
	{
	}

	[ContextMenu("Hide")]
	public void HideMenu()
	{
		m_animRoutine.Replace(this, HideMenuAnim());
	}

	[ContextMenu("Show")]
	public void ShowMenu()
	{
		HideMenuInstant();
		m_animRoutine.Replace(this, ShowMenuAnim());
	}

	void HideMenuInstant()
	{
		// m_rt is assigned only in Awake, so this skips calls that come before it.
		if (m_rt != null)
		{
			m_rt.localScale = m_stretchScale;
		}
	}

	System.Collections.IEnumerator ShowMenuAnim()
	{
		HideMenuInstant();

		yield return m_rt.ScaleTo(Vector3.one, 0.23f, Axis.XYZ).Ease(Curve.BackOut);

		m_Scroll.enabled = true;
	}

	System.Collections.IEnumerator HideMenuAnim()
	{
		m_Scroll.enabled = false;

		yield return m_rt.ScaleTo(m_stretchScale, 0.2f, Axis.XYZ).Ease(Curve.BackIn);
	}
}
