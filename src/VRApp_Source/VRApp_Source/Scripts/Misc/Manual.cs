/*
 * Shows and hides a grabbable panel through SetVisible, animating it between a tablet toggle and a
 * tablet anchor. Opening marks the toggle on, starts the panel at 0.1 scale on the toggle, grows
 * it onto the anchor over 0.2s and then re-enables grabbing. Closing detaches it from hands, runs
 * the ITrashable pre-trash step, shrinks it back toward the toggle and finishes in Trash, which
 * deactivates it and restores the parent recorded in Awake. m_IsOpen follows the object's active
 * state through OnEnable and OnDisable.
 */
using System.Collections;
using Beaudio;
using BeauRoutine;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
	public class Manual : MonoBehaviour, ITrashable
	{
		[SerializeField]
		private Grabbable m_Grabbable;
		[SerializeField]
		private Shrinkable m_Shrinkable;
		[SerializeField]
		private Transform m_TabletAnchor;
		[SerializeField]
		private Toggle m_TabletToggle;
		[SerializeField]
		private AudioEventID m_OpenMenu = AudioEventID.Null;
		[SerializeField]
		private AudioEventID m_CloseMenu = AudioEventID.Null;


		private bool m_IsOpen = true;
		
		private Transform m_PreTrashParent;
		private Routine m_PanelAnim;

		private void Awake()
		{
			m_PreTrashParent = transform.parent;
			
			gameObject.SetActive(m_TabletToggle.isOn);
		}

		private void OnEnable()
		{
			m_IsOpen = true;
			m_PanelAnim.Stop();
		}

		private void OnDisable()
		{
			m_IsOpen = false;
		}

		private IEnumerator ClosePanel()
		{
			// Run code before trashing
			m_Grabbable.DetachFromHands();
			((ITrashable)this).OnWillTrash();

			// Wait till end of frame before trashing
			yield return new WaitForEndOfFrame();
			
			// Animate UI out
			yield return Routine.Combine(
				transform.ScaleTo(0.1f, 0.2f).Ease(Curve.CubeIn),
				transform.TransformTo(m_TabletToggle.transform, 0.2f).Ease(Curve.CubeOut)
			);

			((ITrashable)this).Trash();
		}

		private IEnumerator OpenPanel()
		{
			m_TabletToggle.SetIsOnWithoutNotify(true);
			transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
			transform.SetPositionAndRotation(m_TabletToggle.transform.position, m_TabletToggle.transform.rotation);
			
			// Bring in panel
			yield return Routine.Combine(
				transform.ScaleTo(1, 0.2f).Ease(Curve.CubeOut),
				transform.TransformTo(m_TabletAnchor, 0.2f).Ease(Curve.CubeOut)
			);

			m_Grabbable.enabled = true;
		}

		public void SetVisible(bool inIsVisible)
		{
			// Calls that ask for the current state do nothing, so a running open or close
			// animation is not restarted.
			if (m_IsOpen == inIsVisible)
			{
				return;
			}

			m_IsOpen = inIsVisible;

			if (m_IsOpen)
			{
				// Grabbing stays off in both branches until the open animation finishes or Trash
				// runs.
				m_Grabbable.enabled = false;

				AudioEngine.PostEvent(m_OpenMenu).OverridePosition(transform.position);

				gameObject.SetActive(true);
				m_PanelAnim.Replace(this, OpenPanel());
			}
			else
			{
				m_Grabbable.enabled = false;
				AudioEngine.PostEvent(m_CloseMenu).OverridePosition(transform.position);
				
				// Replace stops any open animation still running, so the close starts from
				// wherever the panel currently is.
				m_PanelAnim.Replace(this, ClosePanel());
			}
		}
		
		#region ITrashable

		bool ITrashable.isTrashable
		{
			get { return true; }
		}

		Vector3 ITrashable.trashAnchor
		{
			get { return Vector3.zero; }
		}

		void ITrashable.OnWillTrash()
		{
			m_TabletToggle.SetIsOnWithoutNotify(false);
			m_Grabbable.enabled = false;
		}

		/// <summary>
		/// Undoes the close: grabbing, the original parent and the Shrinkable are restored so the
		/// next open starts from a clean state.
		/// </summary>
		void ITrashable.Trash()
		{
			gameObject.SetActive(false);
			transform.parent = m_PreTrashParent;
			m_Grabbable.enabled = true;
			
			m_Shrinkable.Clear();
			m_Shrinkable.enabled = true;
		}
		#endregion
	}

}
