/*
 * A pressable course button. A collision, or a Course_Keycard entering its trigger when
 * needsKeycard is set, starts pressedButton. That routine lights the button, waits, fires
 * buttonEvent, then either flips an animator bool or moves an elevator between two floors.
 * Afterwards it re-arms the button unless triggersOnce is set. isPressed blocks new presses while
 * the routine runs. Public methods toggle an audio source, particles and a cycling set of objects,
 * and leaving live mode resets all of them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using BeauRoutine;
using BeauCast;

namespace Lorbetor
{
	[System.Obsolete]
	public class Course_Button : MonoBehaviour
	{
		public UnityEvent buttonEvent;
		public Course_Elevator elevatorBase;
		public int floor, otherFloor;

		public Animator animator;
		public string animBool;
		public Material matOn, matOff;

		public bool needsKeycard, mustBeRobot;
		public bool triggersOnce;
		public float pressedDelay = 1;
		private bool isPressed;
		private Routine buttonRoutine;

		private Messenger m_Messenger;

		// Optional Audio source for changing clips to play when toggling
		public AudioSource toggleAudioSource;
		public ParticleSystem toggleParticles;
		private bool m_particlesOn;
		// Optional GameObject array to toggle states between
		public GameObject[] toggleGameobjectState;
		private int m_currentGameobjectState;

		// Start is called before the first frame update
		void Start()
		{
			m_Messenger = Messenger.Require(this);
			m_Messenger.Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);
		}

		private void OnCollisionEnter(Collision col)
		{
			// Keycard buttons ignore collisions and react only in OnTriggerEnter.
			if (isPressed == false && needsKeycard == false)
			{
				if (mustBeRobot)
				{
					// With mustBeRobot set, only colliders under a RoBit component can press the
					// button.
					if (col.gameObject.GetComponentInParent<RoBit>())
					{
						isPressed = true;
						buttonRoutine.Replace(this, pressedButton());
					}
				} else
				{
					isPressed = true;
					buttonRoutine.Replace(this, pressedButton());
				}
			}
		}
		private void OnTriggerEnter(Collider col)
		{
			if (isPressed == false && needsKeycard == true && col.GetComponent<Course_Keycard>())
			{
				isPressed = true;
				buttonRoutine.Replace(this, pressedButton());
			}
		}
		IEnumerator pressedButton()
		{
			if (GetComponent<Renderer>())
			{
				GetComponent<Renderer>().material = matOn;
			}
			// Yielding a number makes the routine wait that many seconds before it fires the
			// event.
			yield return pressedDelay;
			buttonEvent.Invoke();

			if (animator != null)
			{
				// Elevator open/close
				animator.SetBool(animBool, !animator.GetBool(animBool));
			}
			else if (elevatorBase != null)
			{
				// Sends the elevator to whichever of floor or otherFloor it is not on.
				// currentFloor is updated before the move starts.
				if (elevatorBase.currentFloor == floor)
				{
					elevatorBase.currentFloor = otherFloor;
					yield return elevatorBase.transform.MoveToWithSpeed(elevatorBase.floors[otherFloor].position, 20f, Axis.XYZ).Ease(Curve.QuadOut);
				}
				else
				{
					elevatorBase.currentFloor = floor;
					yield return elevatorBase.transform.MoveToWithSpeed(elevatorBase.floors[floor].position, 20f, Axis.XYZ).Ease(Curve.QuadOut);
				}
			}
			yield return 2;
			if (GetComponent<Renderer>())
			{
				GetComponent<Renderer>().material = matOff;
			}
			// With triggersOnce set, the button stays pressed until ResetButton is called.
			if (!triggersOnce)
			{
				isPressed = false;
			}
		}
		public void ResetButton()
		{
			buttonRoutine.Stop();
			if (GetComponent<Renderer>())
			{
				GetComponent<Renderer>().material = matOff;
			}
			isPressed = false;
		}
		private void OnLiveModeChanged(bool inLive)
		{
			if (!inLive)
			{
				ResetButton();
				if (toggleAudioSource)
				{
					toggleAudioSource.Stop();
				}
				if (toggleParticles)
				{
					m_particlesOn = false;
					toggleParticles.Stop();
					toggleParticles.Clear();
				}
				// ResetObjectState needs at least one entry, so it is only called when the array
				// has one.
				if (toggleGameobjectState.Length >= 1)
				{
					ResetObjectState();
				}
			}
		}

		public void ToggleAudioSource() 
		{
			if (toggleAudioSource.isPlaying)
			{
				toggleAudioSource.Pause();
			}
			else if (!toggleAudioSource.isPlaying && toggleAudioSource.time > 0)
			{
				toggleAudioSource.UnPause();
			}
			else if (!toggleAudioSource.isPlaying)
			{
				toggleAudioSource.Play();
			}
		}
		public void ToggleParticles()
		{
			if (m_particlesOn)
			{
				m_particlesOn = false;
				toggleParticles.Stop();
			}
			else
			{
				m_particlesOn = true;
				toggleParticles.Play();
			}
		}

		public void ToggleGameobject(GameObject g)
		{
			g.SetActive(!g.activeSelf);
		}

		public void ToggleObjectState()
		{
			for (int i = 0; i <= toggleGameobjectState.Length - 1; i++)
			{
				toggleGameobjectState[i].SetActive(false);
			}
			// Advances the state and wraps round: with three objects, state 2 goes back to 0. This
			// method expects a non-empty array.
			if (m_currentGameobjectState == toggleGameobjectState.Length -1)
			{
				m_currentGameobjectState = 0;
			}
			else
			{
				m_currentGameobjectState += 1;
			}
			toggleGameobjectState[m_currentGameobjectState].SetActive(true);
		}
		public void ResetObjectState()
		{
			for (int i = 0; i <= toggleGameobjectState.Length - 1; i++)
			{
				toggleGameobjectState[i].SetActive(false);
			}
			m_currentGameobjectState = 0;
			toggleGameobjectState[0].SetActive(true);
		}
	}
}
