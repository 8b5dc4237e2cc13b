/*
 * Samples a colour from this object's camera through ColorSamplerJobManager once a scene parameter
 * message arrives. The message handler starts TestRoutine. That routine waits for the manager and
 * opens a camera session. Then, every frame, it clears the inspector readouts and stores the
 * session's colour in usedColor, or clear when no colour is available.
 */
using System.Collections;
using System.Collections.Generic;
using BeauCast;
using BeauRoutine;
using Lorbetor.ColorSampling;
using Lorbetor.ColorSampling.Types;
using UnityEngine;

namespace Lorbetor
{
	public class ColorSampleCamera : MonoBehaviour
	{
#pragma warning disable 0649

		[SerializeField, ReadOnly] private Prop hitProp;
		[SerializeField, ReadOnly] private Part hitPart;
		[SerializeField, ReadOnly] private Color hitColor;
		[SerializeField, ReadOnly] private Color fallbackColor;
		[SerializeField, ReadOnly] private Color usedColor;
		[SerializeField, ReadOnly] private bool usedFoundColor;
		[SerializeField, ReadOnly] private string debugString;
#pragma warning restore 0649

		private Camera thisCamera;

		// Start is called before the first frame update
		void Start()
		{
			thisCamera = GetComponent<Camera>();

			// Each message starts a new routine with its own session, and no handle is kept to
			// stop earlier ones.
			Messenger.Require(this).Register<Algebraic.Sum<ChallengeSceneParameter, SandboxSceneParameter>>(ChallengeManager.Message.SceneParameter, (_) =>
			{
				Routine.Start(this, TestRoutine());
			});
		}

		private IEnumerator TestRoutine()
		{
			ColorSamplerJobManager manager;
			// Yields one frame at a time until ColorSamplerJobManager.I hands back a manager.
			while (!ColorSamplerJobManager.I.TryGetValue(out manager))
			{
				yield return null;
			}

			SessionHandle handle = manager.CreateCameraSession(thisCamera);
			while(true)
			{
				hitPart = null;
				hitProp = null;
				hitColor = Color.clear;
				fallbackColor = Color.clear;
				usedFoundColor = false;
				debugString = "";

				if (!manager.TryGetColorForSession(handle, out usedColor))
				{
					usedColor = Color.clear;
				}
				yield return null;
			}
		}
	}
}
