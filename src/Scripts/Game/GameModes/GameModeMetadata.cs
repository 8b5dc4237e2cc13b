/*
 * Serializable description of one game mode: its key, the highest score it can award, a localized
 * title and an icon, all read through read-only properties.
 */
using UnityEngine;

namespace Lorbetor.GameModes
{
	[System.Serializable]
	public struct GameModeMetadata
	{
		public enum GameModeKey
		{
			Invalid,
			Time,
			Budget
		}

		[SerializeField] GameModeKey       m_Key;
		[SerializeField] int             m_MaxScore;
		[SerializeField] I2.Loc.LocalizedString m_Title;
		[SerializeField] Sprite          m_Icon;

		public GameModeMetadata(GameModeKey key, int maxScore)
		{
			m_Key      = key;
			m_MaxScore = maxScore;
			m_Title = default;
			m_Icon = null;
		}

		public GameModeKey key     => m_Key;
		public int       maxScore => m_MaxScore;

		public string title
		{
			get
			{
				// When no localized title is assigned, the getter returns placeholder text instead
				// of failing.
				if (m_Title == null)
				{
					return "Missing Title";
				}

				return m_Title.ToString();
			}
		}

		public Sprite icon => m_Icon;
	}
}
