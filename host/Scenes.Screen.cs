using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Lorbetor.Host
{
	/// <summary>
	/// Where the desktop screen's pieces sit on the screen, as the editor anchors them.
	/// </summary>
	static public partial class Scenes
	{
		/// <summary>Width of the tab panels down the screen's left side (the inventory, paint, properties, controls).</summary>
		public const float DesktopPanelWidth = 400;
		/// <summary>Height of the top bar (the tabs) and of the bottom bar (the tools, play and undo).</summary>
		public const float DesktopBarHeight = 100;

		/// <summary>
		/// Anchors the desktop screen's panels: the tab panels down the left side, the bars along the top and bottom, the
		/// camera and power readouts at the top right of the build view, the objectives, tutorial and unlock notes down its
		/// right side, the transmitter panel at its bottom right, the transmitter bar along its bottom, the script console at its bottom left
		/// and the script preview beside the tab panels, the command tips from the screen's bottom left corner; the tints and the fade cover the whole screen and let the pointer through.
		/// </summary>
		static public void LayOutDesktopScreen(DesktopUI inUI)
		{
			foreach (Transform child in inUI.transform)
			{
				RectTransform rect = child as RectTransform;
				switch (child.name)
				{
					case "PartsUI": case "ConstructsUI": case "PaintTab": case "PropertiesTab":
						Anchor(rect, new Vector2(0, 0), new Vector2(0, 1), new Vector2(0, DesktopBarHeight), new Vector2(DesktopPanelWidth, -DesktopBarHeight));
						break;
					case "TopBar":
						Anchor(rect, new Vector2(0, 1), new Vector2(1, 1), new Vector2(0, -DesktopBarHeight), Vector2.zero);
						break;
					case "BottomBar":
						Anchor(rect, new Vector2(0, 0), new Vector2(1, 0), Vector2.zero, new Vector2(0, DesktopBarHeight));
						break;
					case "CameraMode": case "CameraFocus": case "Power":
						Corner(rect, new Vector2(1, 1), new Vector2(-60 - 110 * (child.name == "CameraMode" ? 0 : child.name == "CameraFocus" ? 1 : 2), -DesktopBarHeight - 60));
						break;
					case "Objectives": case "Tutorial": case "Unlock":
						Corner(rect, new Vector2(1, 0.5f), new Vector2(-60, child.name == "Objectives" ? 220 : child.name == "Tutorial" ? 0 : -220));
						break;
					case "CommandTips":
						Corner(rect, Vector2.zero, Vector2.zero);
						break;
					case "TransmitterBar":
						Anchor(rect, Vector2.zero, new Vector2(1, 0), new Vector2(DesktopPanelWidth, DesktopBarHeight), new Vector2(0, DesktopBarHeight + 80));
						break;
					case "Console":
						Corner(rect, Vector2.zero, new Vector2(DesktopPanelWidth + 200, DesktopBarHeight + 200));
						break;
					case "ScriptPreview":
						Corner(rect, new Vector2(0, 0.5f), new Vector2(DesktopPanelWidth + 80, 0));
						break;
					case "ControlsPanel":
						Corner(rect, new Vector2(1, 0), new Vector2(-60, DesktopBarHeight + 60));
						break;
					case "Fade": case "LiveTint": case "PausedTint": case "CompleteTint": case "TutorialTint":
						Anchor(rect, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
						foreach (Graphic tint in child.GetComponentsInChildren<Graphic>(true))
							tint.raycastTarget = false;
						break;
				}
			}
		}

		/// <summary>A screen-space overlay canvas on the object: its rect is the screen, in pixels; its GraphicRaycaster finds its graphics under the pointer.</summary>
		static public RectTransform ScreenCanvas(GameObject inGO)
		{
			RectTransform screen = inGO.GetComponent<RectTransform>();
			if (screen == null)
				screen = inGO.AddComponent<RectTransform>();
			screen.sizeDelta = new Vector2(Screen.width, Screen.height);
			screen.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0);
			inGO.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
			inGO.AddComponent<GraphicRaycaster>();
			return screen;
		}

		/// <summary>
		/// The editor's defaults for what the pointer finds under the root: a control with no graphic of its own gets an image
		/// (its target graphic, which takes the pointer); an image or a text on an object that takes no pointer event is a
		/// label or a decoration, and lets the pointer through.
		/// </summary>
		static public void PointerTargets(Transform inRoot)
		{
			foreach (Selectable control in inRoot.GetComponentsInChildren<Selectable>(true))
			{
				if (control.GetComponent<Graphic>() != null)
					continue;
				Image image = control.gameObject.AddComponent<Image>();
				if (control.targetGraphic == null)
					control.targetGraphic = image;
			}
			foreach (Graphic graphic in inRoot.GetComponentsInChildren<Graphic>(true))
				if (graphic.GetComponent<IEventSystemHandler>() == null)
					graphic.raycastTarget = false;
		}

		/// <summary>Places the parent's named children in a line: each of the given size, the first one's middle at the offset from the anchor, the next one a step further.</summary>
		static public void Line(Transform inParent, Vector2 inAnchor, Vector2 inFirst, Vector2 inStep, Vector2 inSize, params string[] inNames)
		{
			for (int i = 0; i < inNames.Length; i++)
			{
				RectTransform rect = (RectTransform) inParent.Find(inNames[i]);
				if (rect == null)
					continue;
				rect.sizeDelta = inSize;
				Corner(rect, inAnchor, inFirst + inStep * i);
			}
		}

		/// <summary>A list whose items its grid lays out: cells of the given size from its upper left corner, rows as wide as it holds.</summary>
		static public GridLayoutGroup Grid(Transform inList, Vector2 inCell, float inSpacing)
		{
			GridLayoutGroup grid = inList.gameObject.AddComponent<GridLayoutGroup>();
			grid.cellSize = inCell;
			grid.spacing = new Vector2(inSpacing, inSpacing);
			return grid;
		}

		/// <summary>A rect of the given size at the given offset from an anchor point.</summary>
		static public RectTransform Place(Transform inRect, Vector2 inAnchor, Vector2 inPosition, Vector2 inSize)
		{
			RectTransform rect = (RectTransform) inRect;
			rect.sizeDelta = inSize;
			return Corner(rect, inAnchor, inPosition);
		}

		/// <summary>A rect that fills its parent, less the given margin.</summary>
		static public RectTransform Fill(Transform inRect, float inMargin = 0)
		{
			Anchor((RectTransform) inRect, Vector2.zero, Vector2.one, Vector2.one * inMargin, -Vector2.one * inMargin);
			return (RectTransform) inRect;
		}

		/// <summary>A rect stretched between the anchors, its edges the given offsets from them.</summary>
		static public RectTransform Anchor(RectTransform inRect, Vector2 inMin, Vector2 inMax, Vector2 inOffsetMin, Vector2 inOffsetMax)
		{
			inRect.anchorMin = inMin;
			inRect.anchorMax = inMax;
			inRect.offsetMin = inOffsetMin;
			inRect.offsetMax = inOffsetMax;
			return inRect;
		}

		/// <summary>A rect of its own size at the given offset from an anchor point.</summary>
		static private RectTransform Corner(RectTransform inRect, Vector2 inAnchor, Vector2 inPosition)
		{
			inRect.anchorMin = inRect.anchorMax = inAnchor;
			inRect.anchoredPosition = inPosition;
			return inRect;
		}
	}
}
