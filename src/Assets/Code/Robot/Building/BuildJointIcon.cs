/*
 * Draws a joint's icon on three sprite renderers that always share one color and alpha, and fills
 * the joint's tooltip. The alpha that gets drawn is the base color's alpha times a display alpha,
 * which is either the alpha set by the caller or, while pulsing, a looping tween; stopping the
 * pulse restores the caller's value. BuildJoint drives it through UpdateColor, UpdateIcons,
 * UpdateTooltip, isVisible and isPulsing, with sprites, colors, names and warnings read from
 * BuildJointResources. The structs after the class hold display data per type, relationship and
 * state.
 */
using System;
using UnityEngine;
using BeauUtil;
using BeauRoutine;
using BeauRoutine.Extensions;
using System.Text;
using BeauPools;
namespace Lorbetor {
	public class BuildJointIcon : MonoBehaviour {
		[SerializeField] private SpriteRenderer m_IconRenderer;
		[SerializeField] private SpriteRenderer m_SecondaryIconRenderer1;
		[SerializeField] private SpriteRenderer m_SecondaryIconRenderer2;
		[SerializeField] private Tooltip m_Tooltip;
		[SerializeField] private BuildJointResources m_Resources;

		private Color m_Color = Color.white;
		private float m_Alpha = 1.0f;

		private float m_DisplayAlpha = 1.0f;
		private bool m_Visible = true;
		private Routine m_PulseRoutine;

		public BuildJointResources resources { get { return m_Resources; } }

		/// <summary>
		/// Updates the display color with the given joint state, hover state and selected state.
		/// </summary>
		public void UpdateColor(IBuildJoint inJoint, bool inHovered, bool inSelected) {
			// Hover takes priority over selection, which takes priority over the state color;
			// non-Normal or selected joints are forced to full alpha so the proximity fade can't
			// dim them.
			color = inHovered ? m_Resources.highlightColor : (inSelected ? Color.white : m_Resources.GetJointColor(inJoint.state, inJoint.relationship));

			// if the state is not normal or the joint is selected
			if (inJoint.state != BuildJoint.State.Normal || inSelected) {
				alpha = 1.0f;
			}
		}

		/// <summary>
		/// Updates the icons with the given joint state.
		/// </summary>
		public void UpdateIcons(IBuildJoint inJoint) {
			// The resources pick both sprites from relationship, type and state; both secondary
			// renderers get the same sprite.
			m_Resources.GetJointIcons(inJoint.relationship, inJoint.jointType, inJoint.state, out var primary, out var sec);
			SetSprites(primary, sec);
		}

		/// <summary>
		/// Updates the tooltip with the given joint state.
		/// </summary>
		public void UpdateTooltip(IBuildJoint inJoint) {
			// The preset title is used only for an Unknown type that has a preset.
			string jointName = (inJoint.jointType == JointType.Unknown && inJoint.preset != null) ? inJoint.preset.title : m_Resources.GetJointName(inJoint.jointType);

			// With a relationship the title has two lines: the relationship name, then the joint
			// name in parentheses.
			if (inJoint.relationship == JointRelationship.Null) {
				m_Tooltip.title = jointName;
			} else {
				using (var pooledString = PooledStringBuilder.Create()) {
					StringBuilder str = pooledString.Builder;
					str.AppendLine(m_Resources.GetJointRelationshipName(inJoint.relationship));
					str.AppendFormat("({0})", jointName);
					m_Tooltip.title = pooledString.ToString();
				}
			}

			switch(inJoint.relationship) {
				case JointRelationship.Free:
				case JointRelationship.Side: {
					// this is a connection point, set the hot key

					// if on desktop and using the joint tool, show hot key descriptions
					if (Platform.mode == PlatformMode.Desktop && PlayerManager.desktopPlayer && PlayerManager.desktopPlayer.tool?.toolType == DesktopTool.ToolType.Joint) {
						var hotKeyMgr = Singleton<HotKeyManager>.I;
						using (var pooledString = PooledStringBuilder.Create()) {
							StringBuilder str = pooledString.Builder;
							str.Append(m_Resources.hotKeyText);
							str.AppendLine();
							str.AppendFormat(m_Resources.prevHotKeyText, hotKeyMgr.GetKeyName(HotKeyCode.PenUp));
							str.AppendLine();
							str.AppendFormat(m_Resources.nextHotKeyText, hotKeyMgr.GetKeyName(HotKeyCode.PenDown));
							str.AppendLine();
							str.AppendFormat(m_Resources.disconnectHotKeyText, hotKeyMgr.GetKeyName(HotKeyCode.Leave));
							m_Tooltip.description = pooledString.ToString();
						}
					} else {
						// otherwise, no hot key description
						m_Tooltip.description = null;
					}

					break;
				}

				default: {
					// this is not a connection point, remove description
					m_Tooltip.description = null;
					break;
				}
			}

			m_Tooltip.warning = m_Resources.GetJointStateWarning(inJoint.jointType, inJoint.state);
			// A tooltip with a warning uses its own open delay.
			m_Tooltip.openDelay = m_Tooltip.warning == null ? m_Resources.tooltipDelay : m_Resources.tooltipWarningDelay;
		}

		/// <summary>
		/// Event for when the tooltip will open.
		/// </summary>
		public event Action onTooltipWillOpen {
			add { m_Tooltip.onWillOpen += value; }
			remove { m_Tooltip.onWillOpen -= value; }
		}

		/// <summary>
		/// If the icon is visible.
		/// </summary>
		public bool isVisible {
			get { return m_Visible; }
			set {
				// Only a real change touches the renderers.
				if (m_Visible != value) {
					m_Visible = value;

					m_IconRenderer.enabled = value;
					m_SecondaryIconRenderer1.enabled = value;
					m_SecondaryIconRenderer2.enabled = value;
				}
			}
		}

		/// <summary>
		/// Current color.
		/// </summary>
		public Color color {
			get { return m_Color; }
			private set {
				// Keeps the unscaled color, then applies the current display alpha. Example: a
				// base alpha of 1 with display alpha 0.75 draws at 0.75.
				Color c = m_Color = value;
				c.a *= m_DisplayAlpha;

				m_IconRenderer.color = c;
				m_SecondaryIconRenderer1.color = c;
				m_SecondaryIconRenderer2.color = c;
			}
		}

		/// <summary>
		/// Icon alpha.
		/// </summary>
		public float alpha {
			get { return m_Alpha; }
			set {
				m_Alpha = value;
				// While pulsing, the new alpha is only stored and is applied when the pulse stops.
				if (!m_PulseRoutine)
					SetDisplayAlpha(m_Alpha);
			}
		}

		/// <summary>
		/// If this joint is in a pulsing state.
		/// </summary>
		public bool isPulsing {
			get { return m_PulseRoutine.Exists(); }
			set {
				if (value) {
					// Replace restarts any running pulse; the tween moves the display alpha
					// between 1 and 0.1 over 0.5 seconds, back and forth in a loop.
					m_PulseRoutine.Replace(this, Tween.Float(1, 0.1f, SetDisplayAlpha, 0.5f).YoyoLoop(false));
				} else {
					m_PulseRoutine.Stop();
					SetDisplayAlpha(m_Alpha);
				}
			}
		}

		// Sets icon sprites.
		private void SetSprites(Sprite inPrimary, Sprite inSecondary) {
			m_IconRenderer.sprite = inPrimary;
			m_SecondaryIconRenderer1.sprite = inSecondary;
			m_SecondaryIconRenderer2.sprite = inSecondary;
		}

		// Sets the alpha, maintaining the color.
		private void SetDisplayAlpha(float inAlpha) {
			m_DisplayAlpha = inAlpha;
			// m_Color stays unscaled, so repeated calls don't compound the alpha.
			Color c = m_Color;
			c.a *= inAlpha;

			m_IconRenderer.color = c;
			m_SecondaryIconRenderer1.color = c;
			m_SecondaryIconRenderer2.color = c;
		}
	}

	/// <summary>
	/// Metadata for a joint type.
	/// </summary>
	[Serializable]
	public struct JointTypeMetadata {
		public JointType jointType;
		public Sprite toolIcon;
		public I2.Loc.LocalizedString locName;
		public I2.Loc.LocalizedString locImpededWarning;

		/// <summary>
		/// The LocalizedString fields convert to text in the current language through these
		/// getters.
		/// </summary>
		public string name { get { return locName; } }
		public string impededWarning { get { return locImpededWarning; } }
	}
	
	/// <summary>
	/// Color, icon map and split icon for each relationship.
	/// </summary>
	[Serializable]
	public struct JointRelationshipMetadata {
		public JointRelationship relationship;
		public I2.Loc.LocalizedString locName;
		public Color color;
		public JointIconMap[] icons;
		public Sprite splitIcon;

		public string name { get { return locName; } }
	}

	/// <summary>
	/// Color and localized warning for each joint state.
	/// </summary>
	[Serializable]
	public struct JointStateMetadata {
		public BuildJoint.State state;
		public Color color;
		public I2.Loc.LocalizedString locWarning;

		public string warning { get { return locWarning; } }
	}
}
