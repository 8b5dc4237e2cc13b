/*
 * Draws a two-point line between a start marker and an end marker, and switches its look between
 * an in-progress "assigning" state and a finished "assigned" state. In the assigned state, the
 * end-cap canvas shows a port number, or "-" when the number is null.
 */
using System.Security;
using BeauRoutine;
using Combinators;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BeauUtil;

namespace Lorbetor
{
	public class ScriptHubLinkRenderer : MonoBehaviour 
	{
		#region Inspector

		[SerializeField] 
		private LineRenderer m_LinkLine = null;

		[SerializeField]
		private GameObject m_StartPoint = null;

		[SerializeField] 
		private GameObject m_EndPoint = null;
		
		[SerializeField]
		private Material m_AssigningMaterial = null;

		[SerializeField] 
		private Material m_AssignedMaterial = null;

		[SerializeField]
		private TMP_Text m_EndCapPortNumber = null;

		[SerializeField]
		private Canvas m_EndPointUI = null;
		#endregion

		/// <summary>
		/// Reused buffer holding the start and end positions, so SetPoint can pass them to the line
		/// renderer without allocating a new array each call.
		/// </summary>
		private Vector3[] m_LinkPoints = new Vector3[] {Vector3.zero, Vector3.zero};
		
		public void SetAsAssignedState(System.UInt32? inPortNumber)
		{
			m_EndPointUI.enabled = true;
			// A null port number takes the else branch and shows "-".
			if (inPortNumber.TryGet(out var assignedNumber))
			{
				m_EndCapPortNumber.text = assignedNumber.ToString();
			}
			else
			{
				m_EndCapPortNumber.text = "-";
				m_EndCapPortNumber.ForceMeshUpdate();
			}

			m_LinkLine.material = m_AssignedMaterial;
		}

		public void SetAsAssigningState()
		{
			m_EndPointUI.enabled = false;
			m_LinkLine.material = m_AssigningMaterial;

			m_EndCapPortNumber.text = "";
		}

		public void SetPoint(Vector3 start, Vector3 end)
		{
			m_StartPoint.transform.position = start;
			m_EndPoint.transform.position = end;

			m_LinkPoints[0] = start;
			m_LinkPoints[1] = end;
			
			m_LinkLine.SetPositions(m_LinkPoints);
		}
	}
}
