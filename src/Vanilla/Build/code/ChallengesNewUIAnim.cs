/*
 * Animates a challenges panel that lists titles as text bullets, keeping it collapsed to
 * m_stretchScale while hidden. Each show resizes a pool of bullet texts cloned from the first
 * entry, fills the bullets with the titles and then scales the panel in.
 */
using BeauPools;
using BeauRoutine;
using BeauUtil;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Beaudio;

public class ChallengesNewUIAnim : MonoBehaviour
{
	[SerializeField]List<TMP_Text> m_BulletTemplates = null;
	Routine m_animRoutine;
	RectTransform m_rt;
	RectTransform rt
	{
		get
		{
			if (m_rt == null)
			{
				m_rt = GetComponent<RectTransform>();
			}

			return m_rt;
		}
	}

	/// <summary>
	/// Zero Y scale flattens the panel while X stays 20% wider, and show and hide tween between
	/// this and Vector3.one.
	/// </summary>
	Vector3 m_stretchScale = new Vector3(1.2f, 0f, 1f);

	void Awake()
	{
		HideMenuInstant();
	}

	/// <summary>
	/// Resetting here means the next enable starts collapsed.
	/// </summary>
	void OnDisable()
	{
		HideMenuInstant();
	}

	[ContextMenu("Hide")]
	public void HideMenu()
	{
		m_animRoutine.Replace(this, HideMenuAnim());
	}

	[ContextMenu("Show")]
	void ShowMenu()
	{
		HideMenuInstant();
		m_animRoutine.Replace(this, ShowMenuAnim(new List<string>()));
	}

	public void ShowMenu(IEnumerable<string> titles) {
		HideMenuInstant();
		m_animRoutine.Replace(this, ShowMenuAnim(titles));
	}

	private void HideMenuInstant()
	{
		rt.localScale = m_stretchScale;
	}

	IEnumerator ShowMenuAnim(IEnumerable<string> titles)
	{
		HideMenuInstant();

		var template = m_BulletTemplates[0];

		// Needs at least one entry in m_BulletTemplates, and the pool only grows. For example, 2
		// bullets and 4 titles clone two more, each placed last so sibling order matches title
		// order. Titles is enumerated several times, so it must give the same sequence each time.
		while (m_BulletTemplates.Count < titles.Count())
		{
			var newBullet = Instantiate(template, template.transform.parent);
			newBullet.transform.SetAsLastSibling();
			m_BulletTemplates.Add(newBullet);
		}

		foreach (TMP_Text bullet in m_BulletTemplates.Skip(titles.Count()))
		{
			bullet.gameObject.SetActive(false);
		}

		foreach(string title in titles.Zip(m_BulletTemplates, (string title, TMP_Text bullet) => bullet.text = title)) {
			 
		}

		foreach(var (title, bullet) in titles.Zip(m_BulletTemplates, (a, b) => (a, b))) {
			bullet.text = title;
			bullet.gameObject.SetActive(true);
		}

		yield return Routine.WaitSeconds(0.1f);

		yield return rt.ScaleTo(Vector3.one, 0.23f, Axis.XYZ).Ease(Curve.BackOut);

		AudioEngine.PostEvent(-1448735012, null, 0);
	}

	IEnumerator HideMenuAnim()
	{
		yield return rt.ScaleTo(m_stretchScale, 0.2f, Axis.XYZ).Ease(Curve.BackIn);
	}
}
