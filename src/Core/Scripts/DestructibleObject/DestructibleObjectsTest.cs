/*
 * Lets a debug command set how many of this object's children are active. The command acts on the
 * first instance created.
 */
using UnityEngine;
using UnityEngine.Scripting;

namespace Lorbetor
{
	public class DestructibleObjectsTest : MonoBehaviour
	{
		static private DestructibleObjectsTest m_Current = null;

		private void Awake()
		{
			if(m_Current == null)
			{
				m_Current = this;
			}
		}

		private void OnDestroy()
		{
			if(m_Current == this)
			{
				m_Current = null;
			}
		}

		void SetCount(int inCount)
		{
			int count = 0;
			// Enables children in order. A count of 3 with five children leaves the first three
			// on; a count of zero or less turns them all off.
			foreach(object childObj in transform)
			{
				(childObj as Transform).gameObject.SetActive(count < inCount);
				count++;
			}
		}

		[Filament.Debugging.Command("destructible", "Set number of destructible objects"), Preserve]
		static void DebugSetCount(int count)
		{
			if(m_Current != null)
			{
				m_Current.SetCount(count);
			}
		}
	}

}
