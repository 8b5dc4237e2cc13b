/*
 * Builds the active game modes when the challenge scene parameter arrives, then runs any tasks
 * queued through Access before that point. Only campaign challenges get modes: one per campaign
 * score entry, with Budget becoming CostGameMode and Time becoming SpeedGameMode. Both are skipped
 * for Test challenges, and other keys are ignored.
 */
using System.Collections.Generic;
using Algebraic;
using BeauCast;

namespace Lorbetor.GameModes
{
	class GameModeManager : AbstractGameModeManager
	{
		private List<AbstractGameMode> m_ActiveModes = new List<AbstractGameMode>();

		System.Action<AbstractGameModeManager>  m_TaskList;
		bool                                m_Initialized;


		protected override void Awake()
		{
			base.Awake();
			Messenger.Require(this).Register<Sum<ChallengeSceneParameter, SandboxSceneParameter>>(ChallengeManager.Message.SceneParameter, Init);
		}

		public void Init(Sum<ChallengeSceneParameter, SandboxSceneParameter> sceneParameter)
		{
			// Set before the modes are built, so tasks that arrive from here on run at once
			// instead of waiting in m_TaskList.
			m_Initialized = true;
			var challenge = sceneParameter.Match(
				a => a.challenge,
				a => a.challengeMetadata);

			Campaign camp = sceneParameter.Match(a => a.campaign, _ => null);
			// A sandbox parameter has no campaign, so it ends with no active modes but still runs
			// the queued tasks.
			if (camp == null)
			{
				m_TaskList?.Invoke(this);
				return;
			}

			foreach (var data in (camp?.scoreData ?? default(CampaignScoreData)).GameModeMetadata)
			{
				if (data.key == GameModeMetadata.GameModeKey.Budget && challenge.challengeTag != ChallengeTag.Test)
				{
					m_ActiveModes.Add(new CostGameMode(this, challenge, data));
				}
				else if (data.key == GameModeMetadata.GameModeKey.Time && challenge.challengeTag != ChallengeTag.Test)
				{
					m_ActiveModes.Add(new SpeedGameMode(this, challenge, data));
				}

			}

			m_TaskList?.Invoke(this);
		}

		public override IEnumerable<IGameModeData> GetDisplayData() => m_ActiveModes;

		protected override void AccessImpl(System.Action<AbstractGameModeManager> task)
		{
			if (m_Initialized)
			{
				task(this);
			}
			else
			{
				m_TaskList += task;
			}
		}
	}
}
