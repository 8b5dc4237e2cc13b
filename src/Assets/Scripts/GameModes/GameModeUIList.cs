/*
 * Keeps the HUD list in step with the game-mode manager. OnEnable gets the manager through
 * AbstractGameModeManager.Access and populates from its display data. OnDisable empties the list
 * with Populate(null), but only when rows exist.
 */
using UnityEngine;

namespace Lorbetor.GameModes
{
	public class GameModeUIList : ListUI<GameModeUIItem, IGameModeData>
	{
	
		protected override void ClearItem(GameModeUIItem inItem)
		{
			inItem.CleanUp();
		}

		protected override void InitItem(GameModeUIItem inItem)
		{

		}

		protected override void UpdateItem(GameModeUIItem inItem, IGameModeData inData)
		{
			inItem.Setup(inData);
			// Each row subscribes a refresh to its data's OnUpdate. It also puts the matching
			// unsubscribe on OnCleanUp, which ClearItem triggers, so a released row stops
			// following its old data.
			System.Action listener = () => { inItem.Refresh(inData); };
			inData.OnUpdate += listener;
			inItem.OnCleanUp += () => { inData.OnUpdate -= listener; };

		}

		private void OnEnable()
		{
			AbstractGameModeManager.Access(Init);
		}

		void Init(AbstractGameModeManager manager)
		{
			Populate(manager.GetDisplayData());
		}

		private void OnDisable()
		{
			if (items.Count > 0)
			{
				Populate(null);
			}
		}
	}
}
