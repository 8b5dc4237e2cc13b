// Replacement of RuleScript's RSRuntimeEntityLink, written from how Lorbetor calls it.
using System;
using UnityEngine;

namespace RuleScript.Runtime
{
	/// <summary>
	/// A named link to an entity, kept in the scene.
	/// </summary>
	[Serializable]
	public class RSRuntimeEntityLink<T> where T : class
	{
		[SerializeField] private T m_Entity;
		[SerializeField] private string m_Name;

		public RSRuntimeEntityLink(T inEntity, string inName)
		{
			m_Entity = inEntity;
			m_Name = inName;
		}

		public T Entity { get { return m_Entity; } }
		public string Name { get { return m_Name; } }
	}
}
