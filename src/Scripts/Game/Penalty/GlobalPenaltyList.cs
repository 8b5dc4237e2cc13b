/*
 * Asset that lists the penalty definition for each GlobalPenalty key; entries are looked up by key
 * when a global penalty is invoked.
 */
using UnityEngine;

namespace Lorbetor.Penalty
{
	[CreateAssetMenu(menuName = "Lorbetor/PenaltyList")]
	public class GlobalPenaltyList : ScriptableObject
	{
		#region Nested type: GlobalPenaltyData

		[System.Serializable]
		public struct GlobalPenaltyData
		{
			public GlobalPenalty key;
			public PenaltyData   data;
		}

		#endregion

		[SerializeField] private GlobalPenaltyData[] m_Data;

		public GlobalPenaltyData[] data => m_Data;
	}
}
