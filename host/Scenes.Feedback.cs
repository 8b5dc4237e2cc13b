/*
 * Adds the feedback layer over the desktop screen and the challenge screens once their main parts
 * exist. BuildScreenFeedback puts highlights on the player's camera and adds a fade, the bottom
 * bar's greying and an undo key label. It also adds four tints, each switched by an event relay
 * through persistent listeners, a width fit and sprite swap on the top bar, and a label that
 * follows the trash can. The top bar and the trash can are optional, and each is skipped when not
 * found. BuildChallengeFeedback fills in the results' robot view and particles and makes a video
 * player for each public field of Videos.
 */
using Coffee.UIExtensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Lorbetor.Host
{
	static public partial class Scenes
	{
		/// <summary>
		/// The desktop screen's feedback, as the editor wires it: the camera's highlight settings, the layer that badges fly in, the fade overlay, the bottom
		/// bar greyed while it can't be used, the tints that the live mode, the pause, the required objectives and the
		/// tutorial switch through their relays, the undo key's label, the top bar's width fit and its robot browser
		/// toggle's look and the label that follows the trash can.
		/// </summary>
		static public void BuildScreenFeedback(GameObject inRoot, DesktopUI inUI)
		{
			Transform screen = inUI.transform;
			// the player's camera draws the highlights of what is hovered, selected, frozen or invalid
			CameraHighlight highlight = inUI.transform.parent.GetComponentInChildren<Camera>(true).gameObject.AddComponent<CameraHighlight>();
			highlight.settings = StandIn.CreateAsset<HighlightSettings>((s) => { });
			UI<BadgeLayer>(screen, "BadgeLayer");
			UIFade fade = UI<UIFade>(screen, "Fade");
			StandIn.Set(fade, "m_Image", UI<Image>(fade.transform, "Image"));

			GameObject bar = inUI.bottomBar.gameObject;
			StandIn.Set(bar.AddComponent<CanvasGroupInteractableAlpha>(), "m_CanvasGroup", bar.GetComponent<CanvasGroup>() ?? bar.AddComponent<CanvasGroup>());
			HotKeyLabelWithImage undoKey = UI<HotKeyLabelWithImage>(bar.transform, "UndoKey");
			StandIn.Set(undoKey, "m_singleKeyImage", UI<Image>(undoKey.transform, "SingleKey"));
			StandIn.Set(undoKey, "m_wideKeyImage", UI<Image>(undoKey.transform, "WideKey"));
			StandIn.Set(undoKey, "m_TextTMP", UI<TextMeshProUGUI>(undoKey.transform, "Key"));
			// The undo key label shows Z.
			StandIn.Set(undoKey, "m_HotKey", HotKeyCode.Z);

			SetColor live = Tint(screen, "LiveTint");
			// Each tint is paired with a relay whose events call SetColorToAlt and
			// SetColorToDefault, added as persistent listeners rather than through a runtime
			// AddListener.
			LiveModeChanged liveRelay = live.gameObject.AddComponent<LiveModeChanged>();
			StandIn.AddPersistentListener(liveRelay.onLiveMode, live.SetColorToAlt);
			StandIn.AddPersistentListener(liveRelay.onEditMode, live.SetColorToDefault);
			SetColor paused = Tint(screen, "PausedTint");
			PausedChanged pausedRelay = paused.gameObject.AddComponent<PausedChanged>();
			StandIn.AddPersistentListener(pausedRelay.onPaused, paused.SetColorToAlt);
			StandIn.AddPersistentListener(pausedRelay.onUnpaused, paused.SetColorToDefault);
			SetColor complete = Tint(screen, "CompleteTint");
			// The complete tint has only a switch to alt; nothing here sets it back to its
			// default.
			StandIn.AddPersistentListener(complete.gameObject.AddComponent<RequiredObjectivesComplete>().onComplete, complete.SetColorToAlt);
			SetColor tutorial = Tint(screen, "TutorialTint");
			TutorialStartEnd tutorialRelay = tutorial.gameObject.AddComponent<TutorialStartEnd>();
			StandIn.AddPersistentListener(tutorialRelay.onStarted, tutorial.SetColorToAlt);
			StandIn.AddPersistentListener(tutorialRelay.onEnded, tutorial.SetColorToDefault);

			TopBarUI top = inUI.GetComponentInChildren<TopBarUI>(true);
			if (top != null)
			{
				WidthScaler width = top.gameObject.AddComponent<WidthScaler>();
				// Every Toggle under the top bar, inactive ones included, is handed to the width
				// scaler as a RectTransform.
				RectTransform[] toggles = System.Array.ConvertAll(top.GetComponentsInChildren<Toggle>(true), (t) => (RectTransform) t.transform);
				StandIn.Set(width, "m_Children", toggles);
				// BuildTopBar has already added the robot browser toggle; if it is missing, Find
				// returns null and the next line throws.
				Transform browser = top.transform.Find("RobotBrowserToggle");
				ToggleSpriteSwap swap = browser.gameObject.AddComponent<ToggleSpriteSwap>();
				StandIn.Set(swap, "m_sprite", browser.GetComponent<Image>() ?? browser.gameObject.AddComponent<Image>());
				// Both object lists are empty, so the swap changes only the sprite.
				StandIn.Set(swap, "m_onObjects", new GameObject[0]);
				StandIn.Set(swap, "m_offObjects", new GameObject[0]);
			}

			// Scenes without a TrashSlot get no trash label.
			TrashSlot trash = inRoot.GetComponentInChildren<TrashSlot>(true);
			if (trash != null)
				StandIn.Set(UI<FollowTarget>(screen, "TrashLabel"), "m_Target", trash.transform);
		}

		/// <summary>The challenge screens' feedback: the results' robot view and bit particles, and the tutorial's videos.</summary>
		static public void BuildChallengeFeedback(DesktopUI inUI)
		{
			Transform results = inUI.resultsUI.transform;
			UIRenderTexture view = UI<UIRenderTexture>(results, "RobotView");
			StandIn.Set(view, "m_RawImage", UI<RawImage>(view.transform, "Image"));
			StandIn.Set(view, "m_LayerCamera", Child<Camera>(view.gameObject, "LayerCamera"));
			SharedMatUIParticle particles = UI<SharedMatUIParticle>(results, "BitParticles");
			StandIn.Set(particles, "m_UIParticleSystems", new UIParticle[] { UI<UIParticle>(particles.transform, "Burst"), UI<UIParticle>(particles.transform, "Sparkle") });
			StandIn.Set(particles, "m_OriginalMaterial", new Material((Shader) null));

			Videos videos = UI<Videos>(inUI.tutorialUI.transform, "Videos");
			// GetFields with no flags returns only public fields, so each public field of Videos
			// gets a VideoPlayer object named after it and is set to that player; a field of a
			// type that cannot hold a VideoPlayer makes SetValue throw.
			foreach (System.Reflection.FieldInfo field in typeof(Videos).GetFields())
			{
				VideoPlayer player = UI<VideoPlayer>(videos.transform, field.Name);
				// Each player gets a VideoPlayerCtrl that drives it.
				StandIn.Set(player.gameObject.AddComponent<VideoPlayerCtrl>(), "m_Player", player);
				field.SetValue(videos, player);
			}
		}

		/// <summary>A graphic that a relay switches between its default and its other colour.</summary>
		static private SetColor Tint(Transform inParent, string inName)
		{
			SetColor tint = UI<SetColor>(inParent, inName);
			// clear until its relay switches it, as the editor saved it
			Image image = tint.gameObject.AddComponent<Image>();
			image.color = Color.clear;
			StandIn.Set(tint, "m_TargetGraphic", image);
			StandIn.Set(tint, "m_DefaultColor", Color.clear);
			// The other colour is white at alpha 0.2, a faint wash over the screen when the relay
			// switches to it.
			StandIn.Set(tint, "m_AltColor", new Color(1, 1, 1, 0.2f));
			return tint;
		}
	}
}
