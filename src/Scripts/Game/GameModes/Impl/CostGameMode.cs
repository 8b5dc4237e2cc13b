/*
 * Budget game mode that scores a challenge by the total cost of the placed robots. Robot load and
 * edit messages on the host's messenger recompute the total. The nested State holds that total and
 * calls back into the base Update only when it changes. The score is a sigmoid of the cost, using
 * the parameters in the challenge's cost config.
 */
using System.Linq;
using BeauCast;
using BeauData;
using I2.Loc;
using TMPro;

namespace Lorbetor.GameModes
{
	public class CostGameMode : AbstractGameMode
	{
		private CostGameMode.State state;
		
		/// <summary>
		/// Puts a dollar sign before the cost, with group separators and no decimals in the current
		/// localization culture; under an English culture, 1234567 gives $1,234,567.
		/// </summary>
		public static string CostFormat(int cost) => $"${cost.ToString("N0", LocalizationManager.CurrentCulture)}";

		struct State : ICustomGameModeData, ISerializedObject, ISerializedVersion
		{
			private System.Action Update;
			int                   m_Cost;

			public State(System.Action update, int cost)
			{
				Update = update;
				m_Cost = cost;
			}

			public int cost
			{
				get => m_Cost;
				set
				{
					// Skipping equal values keeps OnUpdate from firing when an edit leaves the
					// total unchanged.
					if (m_Cost != value)
					{
						m_Cost = value;
						Update();
					}
				}
			}
			

			ushort ISerializedVersion.Version => 0;

			int ICustomGameModeData.Order() => cost;
			string ICustomGameModeData.DisplayText() => CostFormat(cost);

			void ISerializedObject.Serialize(Serializer ioSerializer)
			{
				ioSerializer.Serialize("cost", ref m_Cost);
			}
		}

		private CostModeConfig m_Config => m_Challenge.gameplaySettings.costModeConfig;
		
		/// <summary>
		/// State is a struct, so this returns a boxed copy; later cost changes don't appear in a
		/// value that was already taken.
		/// </summary>
		public override ICustomGameModeData customData => state;

		public CostGameMode(UnityEngine.MonoBehaviour host, ChallengeMetadata challenge, GameModeMetadata metadata) : base(host, challenge, metadata)
		{
			Messenger.Require(host)
				.Register<RobotManager.Message.EditArgs>(RobotManager.Message.RobotEdited, OnEdit)
				.Register<Robot>(RobotManager.Message.RobotLoaded, OnLoad);
			
			// The callback is the base Update, so later cost changes raise OnUpdate; the starting
			// total is set without firing it.
			state = new CostGameMode.State(Update, GetCost());
		}

		private void OnLoad(Robot loadedRobot)
		{
			SetCost();
		}

		private void OnEdit(RobotManager.Message.EditArgs arguments)
		{
			//trash edits we just recalculate
			if (arguments.HasEdits(Robot.EditMask.Trash))
			{
				float cost = 0f;
				//Because the robot still exists soft deleted
				if (BeauUtil.Singleton<RobotManager>.I && BeauUtil.Singleton<RobotManager>.I.robots != null) {
					foreach (var robot in BeauUtil.Singleton<RobotManager>.I.robots)
					{
						if (robot && !robot.isPlacing && robot != arguments.robot)
						{
							cost += robot.cost;
						}
					}
				}
				state.cost = (int)cost;
			}
			else
			{
				SetCost();
			}
		}
		
		private void SetCost()
		{
			state.cost = GetCost();
		}

		private int GetCost()
		{
			float cost = 0f;
			if (BeauUtil.Singleton<RobotManager>.I && BeauUtil.Singleton<RobotManager>.I.robots != null) {
				foreach (var robot in BeauUtil.Singleton<RobotManager>.I.robots)
				{
					if (robot && !robot.isPlacing)
					{
						cost += robot.cost;
					}
				}
			}
			// Robots still being placed are left out, and the float sum is truncated toward zero,
			// so costs of 12.7 and 3.6 give 16.
			return (int)cost;
		}


		public override float GetNormalizedScore()
		{
			return GameplaySettings.Sigmoid(m_Config.sigma, m_Config.lambda, state.cost);
		}

		public override void RenderValue(TMP_Text textRenderer)
		{
			textRenderer.SetText(CostFormat(state.cost));
		}
	}
}
