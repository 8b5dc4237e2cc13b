/*
 * Drives a leg part from keyboard input and wires its joints to live rigidbodies when its robot
 * unfreezes. UpdateRigidbodies flips a frozen flag for the matching robot. On unfreeze it caches
 * the base, thigh, shin and foot rigidbodies, adds a stiff spring from foot to base, connects the
 * hip, knee, ankle and toe joints, and staggers the step timer by the leg's index. On freeze it
 * undoes each of these steps. Update maps W, S and Left Control to animator triggers and bools.
 * The class is marked Obsolete.
 */
using UnityEngine;

namespace Lorbetor
{
    [System.Obsolete]
    public class LegPartIK : Part
    {
        public Part baseObj;
        public Part thighObj;
        public Part shinObj;
        public Part footObj;
        public Animator legAnimator;

        public Rigidbody basePart;
        public Transform spring1;
        public Transform spring2;

        /// <summary>
        /// These are filled on unfreeze and set back to null on freeze.
        /// </summary>
        Rigidbody m_basePart;
        Rigidbody m_thighPart;
        Rigidbody m_shinPart;
        Rigidbody m_footPart;

        public ConfigurableJoint boneHip;
        public ConfigurableJoint boneKnee;
        public ConfigurableJoint boneAnkle;
        public ConfigurableJoint boneToe;

        public float liftForce = 300;
        public float stepRate = 2;

        public float stepTimer;
        public float stepTimerOffset;

        public float drag = 10;

        public bool isWalking;
        public bool isReverse;

        /// <summary>
        /// Starts true, so the first matching UpdateRigidbodies call unfreezes the leg.
        /// </summary>
        private bool _isFrozen = true;

        Vector3 baseForce;
        Vector3 thighForce;
        Vector3 shinForce;
        Vector3 footForce;

        private BeauCast.Messenger m_Messenger;

        protected void Awake()
        {
            m_Messenger = BeauCast.Messenger.Require(this);
        }

        void UpdateRigidbodies(Robot inRobot)
        {
            if (inRobot == robot)
            {
                // Every matching call flips the state, so calls must alternate between unfreeze
                // and freeze.
                _isFrozen = !_isFrozen;
                if (_isFrozen == false)
                {
                    m_basePart = roBit.rigidbody;
                    m_thighPart = thighObj.roBit.rigidbody;
                    m_shinPart = shinObj.roBit.rigidbody;
                    m_footPart = footObj.roBit.rigidbody;

                    // A spring is added only if the foot has none yet, so repeated unfreezes never
                    // stack springs. Its anchor on the base body is spring1's local position, with
                    // spring 10000000, damper 1000 and maxDistance 6.
                    if (m_footPart && !m_footPart.GetComponent<SpringJoint>())
                    {
                        SpringJoint sj = m_footPart.gameObject.AddComponent<SpringJoint>();
                        sj.connectedBody = m_basePart;
                        sj.connectedAnchor = spring1.localPosition;
                        sj.spring = 10000000f;
                        sj.damper = 1000f;
                        sj.maxDistance = 6f;
                    }

                    boneHip.connectedBody = m_thighPart;
                    boneKnee.connectedBody = m_shinPart;
                    boneAnkle.connectedBody = m_footPart;
                    // The ankle and toe joints both connect to the foot body.
                    boneToe.connectedBody = m_footPart;

                    // The leg's index among the RoBit's legs sets its phase. With 4 legs, the one
                    // at i = 2 gets offset 0.5, and at stepRate 2 its stepTimer advances by 1.
                    LegPartIK[] allLegs = roBit.GetComponentsInChildren<LegPartIK>();
                    for (int i = 0; i < allLegs.Length; i++)
                    {
                        if (allLegs[i] == this)
                        {
                            stepTimerOffset = (float)i / (float)allLegs.Length;
                            stepTimer += stepTimerOffset * stepRate;
                        }
                    }
                }
                else
                {
                    // Removes the spring that was added on unfreeze.
                    if (m_footPart && m_footPart.GetComponent<SpringJoint>())
                    {
                        GameObject.Destroy(m_footPart.GetComponent<SpringJoint>());
                    }

                    m_basePart = null;
                    m_thighPart = null;
                    m_shinPart = null;
                    m_footPart = null;

                    boneHip.connectedBody = null;
                    boneKnee.connectedBody = null;
                    boneAnkle.connectedBody = null;
                    boneToe.connectedBody = null;

                    // Resetting the timer lets the next unfreeze apply the offset from zero.
                    stepTimer = 0;
                }
            }
        }

        void Update()
        {
            // Keys are checked in the order W, S, Left Control, so W wins when several are held.
            // Each trigger fires only while its bool is still false, so it fires once per hold,
            // not every frame.
            if (Input.GetKey(KeyCode.W))
            {
                isWalking = true;
                if (legAnimator.GetBool("isWalking") == false)
                {
                    legAnimator.SetTrigger("walk");
                    legAnimator.SetBool("isWalking", true);
                }
            }
            else if (Input.GetKey(KeyCode.S))
            {
                if (legAnimator.GetBool("isReverse") == false)
                {
                    legAnimator.SetTrigger("reverse");
                    legAnimator.SetBool("isReverse", true);
                }

                isWalking = true;
                isReverse = true;
            }
            else if (Input.GetKey(KeyCode.LeftControl))
            {
                if (legAnimator.GetBool("isCrouched") == false)
                {
                    legAnimator.SetTrigger("crouch");
                    legAnimator.SetBool("isCrouched", true);
                }

                isWalking = false;
                isReverse = false;
            }
            else
            {
                // With no key held, all three bools reset, so the next press fires its trigger
                // again.
                legAnimator.SetBool("isWalking", false);
                legAnimator.SetBool("isReverse", false);
                legAnimator.SetBool("isCrouched", false);

                isWalking = false;
                isReverse = false;
            }
        }

        void FixedUpdate()
        {
            // Nothing runs here while the leg is frozen.
            if (_isFrozen)
            {
                return;
            }
        }
    }
}
