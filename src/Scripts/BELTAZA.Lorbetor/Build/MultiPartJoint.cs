/*
 * Joint components that link two parts without a snap-based `BuildJoint` of their own. The
 * abstract base supplies the shared `IBuildJoint` surface: joint type, preset, a relationship that
 * is always Any, and a `createsJoint` rule based on type and state. `MultiPartJoint` links two
 * fixed parts and drives a warning icon from its state. `MultiPartJointLink` fixes one part and
 * takes the other from whichever `BuildJoint` its snap zone reports, tracking it through the
 * zone's add and remove events.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Lorbetor
{
    public class MultiPartJoint : MultiPartJointBase
    {
        [SerializeField] private Part m_PartA;
        [SerializeField] private Part m_PartB;
        [Header("Icon"), SerializeField] private BuildJointIcon m_Icon;
        private BuildJoint.State m_State;

        public Part partA
        {
            get { return m_PartA; }
        }

        public Part partB
        {
            get { return m_PartB; }
        }

        /// <summary>
        /// The setter acts only on a real change. The icon is recolored, then shown and pulsing for
        /// every state except Normal and Splitting, and hidden for those two.
        /// </summary>
        public override BuildJoint.State state
        {
            get { return m_State; }
            set
            {
                if (m_State != value)
                {
                    m_State = value;
                    if ((object)m_Icon != null)
                    {
                        m_Icon.UpdateColor(this, false, false);
                        bool ison = m_State != BuildJoint.State.Normal && m_State != BuildJoint.State.Splitting;
                        m_Icon.isPulsing = ison;
                        m_Icon.gameObject.SetActive(ison);
                    }
                }
            }
        }

        /// <summary>
        /// Both part getters ignore `preferSubpart` and return the serialized parts.
        /// </summary>
        public override Part GetPartA(bool preferSubpart)
        {
            return m_PartA;
        }

        public override Part GetPartB(bool preferSubpart)
        {
            return m_PartB;
        }

        /// <summary>
        /// The icon starts hidden until a state change shows it. The tooltip is rebuilt from this
        /// joint each time it is about to open.
        /// </summary>
        private void Awake()
        {
            if ((object)m_Icon != null)
            {
                m_Icon.gameObject.SetActive(false);
                m_Icon.onTooltipWillOpen += () =>
                {
                    m_Icon.UpdateTooltip(this);
                };
            }
        }
    }

    public abstract class MultiPartJointBase : MonoBehaviour, IBuildJoint
    {
        [SerializeField] protected JointType m_JointType = JointType.Fixed;
        [SerializeField] private JointPreset m_Preset;

        public JointType jointType
        {
            get { return m_JointType; }
        }

        public JointPreset preset
        {
            get { return m_Preset; }
        }

        /// <summary>
        /// Multi-part joints never report a specific relationship.
        /// </summary>
        public JointRelationship relationship
        {
            get { return JointRelationship.Any; }
        }

        public abstract Part GetPartA(bool preferSubpart = true);
        public abstract Part GetPartB(bool preferSubpart = true);

        public virtual BuildJoint.State state
        {
            get;
            set;
        }

        public virtual bool createsJoint
        {
            // A physics joint is wanted only for concrete types (not None or Custom) in Normal or
            // Impeding state. Impeded, Splitting and other states produce none.
            get { return m_JointType != JointType.None && m_JointType != JointType.Custom && (state == BuildJoint.State.Normal || state == BuildJoint.State.Impeding); }
        }

        /// <summary>
        /// Holds the live physics joint; `ClearLiveJoint` destroys it and resets this to null.
        /// </summary>
        public ConfigurableJoint liveJoint
        {
            get;
            set;
        }

        /// <summary>
        /// Explicit interface implementation that routes `IBuildJoint.transform` to the component's
        /// own transform.
        /// </summary>
        Transform IBuildJoint.transform
        {
            get { return this.transform; }
        }
    }

    public class MultiPartJointLink : MultiPartJointBase
    {
        [SerializeField] private Part m_PartA;
        [SerializeField] private SnapZoneBase m_SnapZone;

        /// <summary>
        /// Not serialized: it exists only while the snap zone has a joint attached, and is set and
        /// cleared by the zone's events.
        /// </summary>
        [System.NonSerialized] private BuildJoint m_BuildJoint;

        public Part partA
        {
            get { return m_PartA; }
        }

        public SnapZoneBase snapZone
        {
            get { return m_SnapZone; }
        }

        public BuildJoint buildJoint
        {
            get { return m_BuildJoint; }
        }

        public override Part GetPartA(bool preferSubpart)
        {
            return m_PartA;
        }

        /// <summary>
        /// Returns the far side of the tracked joint, or null when no joint is tracked or its type
        /// is None. The reference comparison checks which end is this link's snap zone. If `snapA`
        /// is not the zone, part A is the other side; otherwise part B is.
        /// </summary>
        public override Part GetPartB(bool preferSubpart)
        {
            if (BeauUtil.UnityHelper.IsReferenceNull(m_BuildJoint) || m_BuildJoint.jointType == JointType.None)
                return null;

            if ((object)m_BuildJoint.snapA != (object)m_SnapZone)
                return m_BuildJoint.GetPartA(preferSubpart);
            else
                return m_BuildJoint.GetPartB(preferSubpart);
        }

        public override bool createsJoint
        {
            // Uses Unity's object truthiness, so a destroyed or missing build joint suppresses
            // joint creation regardless of type and state.
            get { return m_BuildJoint && base.createsJoint; }
        }

        /// <summary>
        /// Requires `m_SnapZone` to be assigned.
        /// </summary>
        private void Awake()
        {
            m_SnapZone.onJointAdded += OnSnap;
            m_SnapZone.onJointRemoved += OnSplit;
        }

        private void OnSnap(BuildJoint inJoint)
        {
            // Keeps the first joint reported; later joints on the same zone are ignored while one
            // is tracked.
            if (m_BuildJoint == null)
                m_BuildJoint = inJoint;
        }

        private void OnSplit(BuildJoint inJoint)
        {
            // Clears only when the removed joint is the tracked one, so removing some other joint
            // leaves the link intact.
            if (m_BuildJoint == inJoint)
            {
                m_BuildJoint = null;
            }
        }
    }
}
