/*
 * Penalty definition whose Guid is stored as a string for serialization and parsed lazily the
 * first time id is read.
 */
using System;
using UnityEngine;

namespace Lorbetor.Penalty
{
	[Serializable]
	public struct PenaltyData
	{
		public float              maxMagnitude;
		public PenaltyDisplayData displayData;
		[ReadOnly] public string m_SerializedId;
		Guid                     m_Id;

		public Guid id
		{
			get
			{
				// The parsed value is cached in this struct copy; when parsing fails, m_Id stays
				// default, so each later access retries and logs again.
				if (m_Id == default(Guid))
				{
					if (!string.IsNullOrEmpty(m_SerializedId))
					{
						try
						{
							m_Id = new Guid(m_SerializedId);
						}
						catch (Exception e)
						{
							Debug.LogWarning(e.Message);
						}
					}
					else
					{
						Debug.LogWarning("[PenaltyData] Penalty Data has not been given an id");
						// This generated id is not written to m_SerializedId, so it is not saved
						// with the data.
						m_Id = Guid.NewGuid();
					}
				}

				return m_Id;
			}
		}

		/// <summary>
		///     Validates the given Id, returning false if it's already
		///     valid.
		///     This also forces a GUID to be set.
		/// </summary>
		public bool ValidateGuid()
		{
			if (string.IsNullOrEmpty(m_SerializedId))
			{
				m_Id               = Guid.NewGuid();
				m_SerializedId = m_Id.ToString();

				return true;
			}

			return false;
		}
	}
}
