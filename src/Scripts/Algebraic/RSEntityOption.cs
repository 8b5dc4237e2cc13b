/*
 * Serializable optional list of scripted entities: TryGetValue always hands out the stored list
 * but returns true only when the flag marks it present.
 */
using System;
using System.Collections.Generic;
using Lorbetor.Scripting;
using UnityEngine;

namespace Algebraic
{
	/// <summary>
	/// The scripted entities a prop manages, if it manages any.
	/// </summary>
	[Serializable]
	public class RSEntityOption
	{
		[SerializeField] private bool m_IsSome;
		[SerializeField] private List<RSEntity> m_Entities;

		public bool TryGetValue(out List<RSEntity> outEntities)
		{
			outEntities = m_Entities;
			return m_IsSome;
		}
	}
}
