/*
 * Switches every object in m_Groups on whenever this component is enabled, because
 * UpdateVRAvailable is always passed true.
 */
using UnityEngine;



namespace Lorbetor
{
	public class VRAvailableGroup : MonoBehaviour 
	{
		[SerializeField] GameObject[] m_Groups = null;

		private void OnEnable()
		{
			UpdateVRAvailable(true);
		}

		private void UpdateVRAvailable(bool inbVRAvailable)
		{
			foreach(var go in m_Groups)
			{
				go.SetActive(inbVRAvailable);
			}
		}
	}
}
