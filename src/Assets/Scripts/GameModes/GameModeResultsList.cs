/*
 * Binds each game mode's results to a row and picks each row's "best" text from saved challenge
 * progress. Awake registers for the scene-parameter message and then broadcasts a request for it.
 * OnActivate stores the campaign and challenge, or clears both for sandbox, marks the list
 * initialized and runs any deferred work. A Populate call made before activation is queued in
 * taskList and replayed then, so rows are never built before the challenge context is known.
 */
using System;
using BeauCast;
using Lorbetor.Progression;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Algebraic;
using Object = UnityEngine.Object;

namespace Lorbetor.GameModes
{
	public class GameModeResultsList : ListUI<GameModeResultsItem, IGameModeData>
	{
		public int score { get; private set; }
		ChallengeMetadata m_ChallengeMetadata;
		Campaign m_Campaign;
		bool initialized = false;
		/// <summary>
		/// Deferred Populate calls. Each call made before activation adds one closure, and all of
		/// them run in order when OnActivate fires.
		/// </summary>
		Action taskList;

		private void Awake()
		{
			// Registration comes before the broadcast, so a reply sent back during the broadcast
			// is already handled.
			Messenger.Require(this).Register<Sum<ChallengeSceneParameter, SandboxSceneParameter>>
					(ChallengeManager.Message.SceneParameter, OnActivate)
				.Broadcast(ChallengeManager.Message.Cmd_RequestSceneParameter, Messenger.Require(this));
		}

		void OnActivate(Sum<ChallengeSceneParameter, SandboxSceneParameter> param)
		{
			// In sandbox both fields are nulled, which sends every row down the no-progress branch
			// in UpdateItem.
			param.Match(challenge =>
				{
					m_ChallengeMetadata = challenge.challenge;
					m_Campaign = challenge.campaign;
				},
				sandbox =>
				{
					m_Campaign = null;
					m_ChallengeMetadata = null;
				});
			initialized = true;
			taskList?.Invoke();

		}

		protected override void ClearItem(GameModeResultsItem inItem)
		{
			inItem.Clear();
		}

		protected override void InitItem(GameModeResultsItem inItem)
		{
			// do the item initailzation
			inItem.gameObject.SetActive(true);
		}

		/// <summary>
		/// With a campaign, a challenge and stored progress, the row looks for an extras entry
		/// whose key equals the mode's metadata key. If one is found, the row shows that entry's
		/// display text and highScore flag. With no matching entry, or no progress at all, the row
		/// shows the current value as the best and marks it a new record.
		/// </summary>
		protected override void UpdateItem(GameModeResultsItem inItem, IGameModeData newData)
		{
			// update each item
			
			if (m_Campaign != null && m_ChallengeMetadata != null &&
			    BeauUtil.Singleton<ProgressionManager>.I.data.GetChallenge(m_Campaign.id, m_ChallengeMetadata.id,
				    out ChallengeProgressData data))
			{
				// this is now a highscore challenge
				// see if there's an old score
				
				data.extras.FirstOrNone(a => a.key == (int)newData.metadata.key).Match(
					(oldData) =>
					{
						// check challenge data
						inItem.Init(newData, oldData.perModeData.DisplayText(), oldData.highScore);
						oldData.highScore = false;
					}, ()=>
					{
						inItem.Init(newData, newData.customData.DisplayText(), true);
					});
				
		
			}
			else
			{
				inItem.Init(newData, newData.customData.DisplayText(), true);
			}
		}


		public override void Populate(IEnumerable<IGameModeData> inDataList)
		{
			// Before OnActivate, the call only queues the same list for later.
			if (!initialized)
			{
				taskList += () =>
				{
					base.Populate(inDataList);
				};
				return;
			}
			
			base.Populate(inDataList);
		}
	}
}
