/*
 * Base class for a scoring game mode. It keeps the host behaviour and the challenge, and turns a
 * subclass's normalized score into points. It raises OnUpdate when a subclass reports that its
 * value changed.
 */
using System;
using BeauCast;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Lorbetor.GameModes
{
	public abstract class AbstractGameMode : IGameModeData
	{
		protected MonoBehaviour     m_Host;
		protected ChallengeMetadata m_Challenge;


		public event Action OnUpdate;

		public GameModeMetadata metadata { get; private set; }

		public AbstractGameMode(MonoBehaviour host, ChallengeMetadata challenge, GameModeMetadata inMetadata)
		{
			m_Host     = host;
			m_Challenge = challenge;

			metadata = inMetadata;
		}

		/// <summary>
		/// Scales the normalized score by the metadata maximum and rounds it, so maxScore 1000 with
		/// a normalized 0.734 gives 734.
		/// </summary>
		public int Score() => Mathf.RoundToInt(metadata.maxScore * GetNormalizedScore());

		public abstract void                      RenderValue(TMP_Text  textRenderer);
		public abstract float                     GetNormalizedScore();
		public abstract ICustomGameModeData customData { get; }

		protected void Update()
		{
			OnUpdate?.Invoke();
		}
	}
}
