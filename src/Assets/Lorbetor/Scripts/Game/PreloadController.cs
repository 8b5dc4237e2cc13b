/*
 * Runs a scene's IPreloader components one after another and tracks the combined progress and
 * state. The preloaders come from a serialized list when the scene is cooked. Otherwise they are
 * collected from the scene and sorted by descending preloadPriority. A scene opened directly
 * preloads itself from Awake. During a SceneLoader load, loadingIndex is not -1, so
 * SceneLoader.LoadRoutine calls Preload instead. SceneLoader.WaitForLoad polls `current` and
 * `state` to know when a directly opened scene is ready.
 */
using System.Collections;
using System.Collections.Generic;
using BeauUtil;
using BeauRoutine;
using Filament.Debugging;
using UnityEngine;
using UnityEngine.SceneManagement;
using Cooking;

namespace Lorbetor {
	public class PreloadController : MonoBehaviour, ICookable {
		public enum State {
			Unloaded,
			Loading,
			Loaded
		}
		/// <summary>
		/// Preloaders in the order they run on the cooked path, cast to IPreloader at preload time.
		/// </summary>
		[SerializeField, ReadOnly] private Component[] m_PreloadComps = new Component[0];

		[SerializeField, ReadOnly] private bool m_Cooked;

		[System.NonSerialized] private List<IPreloader> m_Preloaders = new List<IPreloader>();
		[System.NonSerialized] private State m_State;

		/// <summary>
		/// Current state of preloading
		/// </summary>
		public State state {
			get { return m_State; }
		}

		/// <summary>
		/// The current preload controller.
		/// </summary>
		static public PreloadController current { get; private set; }

		private void Awake() {
			// Runs only when no SceneLoader load is in progress and this controller has not
			// started, so a scene loaded by SceneLoader is not preloaded twice.
			if (SceneLoader.I.loadingIndex == -1 && m_State == State.Unloaded) {
				Preload();
			}
		}

		private void OnEnable() {
			// The first enabled controller claims `current`, and a later one does not replace it
			// while the first stays enabled.
			if (current == null) {
				current = this;
			}
		}

		private void OnDisable() {
			// Only the owner clears `current`, so disabling another controller leaves the
			// reference intact.
			if (current == this) {
				current = null;
			}
		}

		/// <summary>
		/// Preloads.
		/// </summary>
		public Future<bool> Preload() {
			m_State = State.Loading;

			if (m_Cooked) {
				for (int i = 0, preloaders = m_PreloadComps.Length; i < preloaders; i++) {
					m_Preloaders.Add((IPreloader)m_PreloadComps[i]);
				}
			} else {
				gameObject.scene.FindObjects(true, m_Preloaders);
				// Sorted with the higher priority first, so priority 200 runs before 102, 101, 99,
				// 1 and 0.
				m_Preloaders.Sort((a, b) => b.preloadPriority.CompareTo(a.preloadPriority));
			}

			return Future.CreateLinked<bool>(PreloadImpl, this);
		}

		private IEnumerator PreloadImpl(Future<bool> inFuture) {
			using (Profile.Time("Preload")) {
				float progress = 0f;
				// Each preloader owns an equal share of the total. With an empty list the loop
				// does not run and the future completes at once.
				float progressStep = 1f / m_Preloaders.Count;
				for (int i = 0; i < m_Preloaders.Count; ++i) {

					// Unity's overloaded bool conversion skips preloaders whose component has been
					// destroyed, but their share of progress is still added below.
					if (m_Preloaders[i] as Component) {
						Future<bool> loaderFuture = m_Preloaders[i].Preload(this);
						while (!loaderFuture.IsDone()) {
							yield return null;
							// For example, with 4 preloaders the step is 0.25. With 2 done
							// (progress 0.5) and the third at 0.5, the reported value is 0.5 + 0.5
							// * 0.25 = 0.625.
							inFuture.SetProgress(progress + loaderFuture.GetProgress() * progressStep);
						}
					}

					progress += progressStep;
					inFuture.SetProgress(progress);
				}
			}

			m_State = State.Loaded;

			inFuture.Complete(true);
		}

		CookFlags ICookable.CookOptions(int inLayer) {
			return 0;
		}

		int ICookable.CookLayerMask() {
			return 1;
		}

		bool ICookable.IsCooked(int inLayer) {
			return m_Cooked;
		}

		void ICookable.Cook(int inLayer) {
		}
	}
}
