/*
 * Builds a tree of badge nodes in which a badge set on any node travels up toward the root until
 * it reaches a node that is being seen, where it is displayed. A node counts as seen while it is
 * enabled, or while its toggle is on and some child is seen. Changes to that state, to parent
 * links or to personal badges call MarkAncestryDirtyAndUpdate, which marks the path to the root
 * dirty and recomputes from the root down. The computed sets reach UpdateBadgeUI, which shows or
 * hides one animation per badge bit on a deferred call. It borrows NotificationBadge instances
 * from the manager's pool and returns them after they hide.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Algebraic;
using BeauPools;
using BeauRoutine;
using BeauUtil;
using BeauUtil.Tags;
using UnityEngine;
using UnityEngine.UI;
using FilamentDebugging = Filament.Debugging;
using Random = System.Random;

namespace Lorbetor
{
    public class BadgeNode : MonoBehaviour
    {
        private const byte k_BadgeIdCount = 5;

        /// <summary>
        /// Shared by every node's path getter and cleared at the start of each call.
        /// </summary>
        private static StringBuilder s_PathBuilder = new StringBuilder();

        [SerializeField] private string m_Id = null;
        [SerializeField] private bool m_SerializeRegistration = true;
        /// <summary>
        /// The badges last sent to the UI, including non-propagating ones, recorded before the
        /// toggle and Featured suppression is applied.
        /// </summary>
        private BadgeID m_ShowingBadges = BadgeID.None;
        /// <summary>
        /// Badges set on this node itself through SetBadge.
        /// </summary>
        private BadgeID m_PersonalBadges = BadgeID.None;
        private BadgeID m_NonPropogatingBadges = BadgeID.None;
        /// <summary>
        /// Bits whose propagated value must be recomputed. A clear bit lets
        /// CaclulatePropogatedBadges return the cached value.
        /// </summary>
        private BadgeID m_DirtyBadges = BadgeID.None;
        private BadgeID m_CachedBadgesToPropogate = BadgeID.None;
        /// <summary>
        /// The number of registered children whose BeingSeen is true.
        /// </summary>
        private int m_ChildrenBeingSeen = 0;

        private IBadgedItem m_BadgedItem;
        private bool m_BeingSeen = false;

        public string id
        {
            get => m_Id;
            set
            {
                if (m_Id != value)
                {
                    m_Id = value;
                }
            }
        }

        public bool serializeRegistration => m_SerializeRegistration;

        /// <summary>
        /// When the count leaves zero while this node's toggle is on, the node becomes seen and
        /// re-sends its showing badges upward. When the count returns to zero, BeingSeen is reset
        /// to whether the node is active and enabled. Because BeingSeen changes the parent's count,
        /// one change can cascade up the tree.
        /// </summary>
        private int ChildrenBeingSeen
        {
            get => m_ChildrenBeingSeen;
            set
            {
                if (m_ChildrenBeingSeen != value)
                {
                    if (m_ChildrenBeingSeen == 0)
                    {
                        if (badgedItem != null)
                        {
                            if (badgedItem.isToggle.Match(a => a.isOn, false))
                            {
                                BeingSeen = true;
                                MarkAncestryDirtyAndUpdate(m_ShowingBadges);
                            }
                        }
                    }
                    m_ChildrenBeingSeen = value;
                    if (m_ChildrenBeingSeen == 0)
                    {
                        BeingSeen = isActiveAndEnabled;
                    }
                }
            }
        }

        public BadgeNodeManager manager { get; private set; }
        /// <summary>
        /// Moves the toggle listener from the old item to the new one, so HandleToggleTab hears
        /// only the current toggle. Assigning the same item again still leaves exactly one
        /// listener.
        /// </summary>
        public IBadgedItem badgedItem
        {
            get => m_BadgedItem;
            set
            {
                if (m_BadgedItem != null)
                {
                    m_BadgedItem.isToggle.Match(tog =>
                    {
                        tog.onValueChanged.RemoveListener(HandleToggleTab);
                    }, Combinators.C.Nop);
                }
                m_BadgedItem = value;
                if (m_BadgedItem != null)
                {
                    m_BadgedItem.isToggle.Match(tog =>
                    {
                        tog.onValueChanged.AddListener(HandleToggleTab);
                    }, Combinators.C.Nop);
                }
            }
        }

        /// <summary>
        /// Any change marks every badge dirty, recomputes this node, pushes the result toward the
        /// root, and then adjusts the parent's seen-children count. While a node is seen, it
        /// absorbs the badges of its subtree instead of passing them on.
        /// </summary>
        private bool BeingSeen
        {
            get => m_BeingSeen;
            set
            {
                if (value != m_BeingSeen)
                {
                    m_BeingSeen = value;
                    m_DirtyBadges = BadgeID.All;
                    // The argument is computed first with every bit dirty, so this node's own
                    // display is refreshed before its ancestors are.
                    MarkAncestryDirtyAndUpdate(CaclulatePropogatedBadges());
                    if (m_Parent)
                    {
                        if (m_BeingSeen)
                        {
                            m_Parent.ChildrenBeingSeen++;
                        }
                        else
                        {
                            m_Parent.ChildrenBeingSeen--;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes with the bits currently showing, so turning the toggle on hides them and
        /// turning it off shows them again. If nothing is showing, the filter is empty and nothing
        /// recomputes.
        /// </summary>
        private void HandleToggleTab(bool inVal)
        {
            MarkAncestryDirtyAndUpdate(m_ShowingBadges);
        }

        [SerializeField] private BadgeNode m_Parent = null;

        /// <summary>
        /// Registers again even when the value is unchanged if this node is not yet registered;
        /// Awake and MarkAncestryDirtyAndUpdate rely on this to attach a serialized parent.
        /// Otherwise the node leaves its old parent before joining the new one.
        /// </summary>
        public BadgeNode parent
        {
            get => m_Parent;
            set
            {
                if (!m_RegisteredToParent || value != m_Parent)
                {
                    if (m_Parent && m_RegisteredToParent)
                    {
                        m_Parent.DeRegisterToParent(this);
                    }
                    m_Parent = value;
                    if (m_Parent)
                    {
                        m_Parent.RegisterToParent(this);
                    }
                }
            }
        }

        internal void SetManager(BadgeNodeManager inManager)
        {
            manager = inManager;
        }

        private List<BadgeNode> m_Children = new List<BadgeNode>();
        private bool m_RegisteredToParent = false;

        /// <summary>
        /// Adds the child, counts it if it is seen, and sends its current badges to the ancestors
        /// so they appear without waiting for another change.
        /// </summary>
        private void RegisterToParent(BadgeNode inChild)
        {
            inChild.m_RegisteredToParent = true;
            m_Children.Add(inChild);
            if (inChild.m_BeingSeen)
            {
                ChildrenBeingSeen++;
            }
            MarkAncestryDirtyAndUpdate(inChild.CaclulatePropogatedBadges());
        }

        /// <summary>
        /// The reverse of RegisterToParent. The recompute that follows runs without the child, so
        /// ancestors drop badges that only that child supplied.
        /// </summary>
        private void DeRegisterToParent(BadgeNode inChild)
        {
            inChild.m_RegisteredToParent = false;
            m_Children.Remove(inChild);
            if (inChild.m_BeingSeen)
            {
                ChildrenBeingSeen--;
            }
            MarkAncestryDirtyAndUpdate(inChild.CaclulatePropogatedBadges());
        }

        /// <summary>
        /// Turns off the Image on each assigned optional badge. Pooled badges are left untouched.
        /// </summary>
        public void DisableOptionalAnimations()
        {
            if (m_OptionalNewBadge != null)
            {
                Image image = m_OptionalNewBadge.gameObject.GetComponent<Image>();
                if (image != null) image.enabled = false;
            }
            if (m_OptionalGiftBadge != null)
            {
                Image image = m_OptionalGiftBadge.gameObject.GetComponent<Image>();
                if (image != null) image.enabled = false;
            }
            if (m_OptionalFeaturedBadge != null)
            {
                Image image = m_OptionalFeaturedBadge.gameObject.GetComponent<Image>();
                if (image != null) image.enabled = false;
            }
        }

        /// <summary>
        /// Per-badge record holding the animation in use and its running hide routine, if any.
        /// </summary>
        private sealed class BadgeHandle
        {
            public BadgeAnim badge;
            public Routine hideRoutine;
        }
        /// <summary>
        /// One handle per badge bit that is currently shown or hiding. An entry is removed only
        /// after its hide finishes.
        /// </summary>
        private Dictionary<BadgeID, BadgeHandle> m_Badges = new Dictionary<BadgeID, BadgeHandle>();

        [SerializeField]
        private BadgeAnim m_OptionalNewBadge = null;
        [SerializeField]
        private BadgeAnim m_OptionalGiftBadge = null;
        [SerializeField]
        private BadgeAnim m_OptionalFeaturedBadge = null;

        /// <summary>
        /// Joins the ids from the root down with '/'. For a root 'menu', a child 'store' and this
        /// id 'gifts', the builder first appends 'gifts'. It then inserts '/' and 'store' at the
        /// front, then '/' and 'menu', giving 'menu/store/gifts'.
        /// </summary>
        public string path
        {
            get
            {
                s_PathBuilder.Clear();
                s_PathBuilder.Append(m_Id);
                for (var p = m_Parent; p != null; p = p.m_Parent)
                {
                    s_PathBuilder.Insert(0, '/');
                    s_PathBuilder.Insert(0, p.m_Id);
                }
                return s_PathBuilder.ToString();
            }
        }

        /// <summary>
        /// Clears the collection and fills it from this node upward, so the root ends up last.
        /// </summary>
        public void GetPathToRoot(ICollection<BadgeNode> parents)
        {
            parents.Clear();
            for (var p = this; p; p = p.m_Parent)
            {
                parents.Add(p);
            }
        }

        void Awake()
        {
            // A parent set in the inspector is not registered yet. Assigning it through the
            // property registers this node as its child.
            if (m_Parent)
            {
                parent = m_Parent;
            }
        }

        #region Unity Events

        private void OnEnable()
        {
            BeingSeen = true;
        }

        private void OnDisable()
        {
            var b = m_BadgedItem;
            // The node stays seen only while its toggle is on and some child is seen. A missing
            // item, a non-toggle item or an off toggle makes it unseen.
            if (b == null || b.isToggle.Match(a => !a.isOn || m_ChildrenBeingSeen == 0, a => true))
            {
                BeingSeen = false;
            }
        }

        #endregion // Unity Events

        /// <summary>
        /// Waits for the hide animation, then returns pooled NotificationBadge instances to the
        /// manager. SimpleBadgeAnim instances belong to the node and are kept. The handle is
        /// removed last, so the next show of this bit creates a new handle.
        /// </summary>
        private IEnumerator HideBadgeRoutine(BadgeID inId, BadgeAnim inBadge)
        {
            var hideRoutine = inBadge.Hide();
            yield return hideRoutine.Wait();
            switch (inBadge)
            {
                case NotificationBadge notifBadge:
                    manager.RecycleCallToActionBadge(notifBadge);
                    break;
                case SimpleBadgeAnim _:
                    break;
                default:
                    Debug.LogWarning($"[BadgeNode] Unhandled badge animation cleanup: {inBadge} of type {inBadge.GetType()}");
                    break;
            }
            m_Badges.Remove(inId);
        }

        private void UpdateBadgeUI(BadgeID inBadges)
        {
            // For example, inBadges of New | Featured with Gift set as non-propagating gives New |
            // Featured | Gift. Featured then removes New, so Featured and Gift show and New hides.
            var badgesToShow = inBadges | m_NonPropogatingBadges;
            m_ShowingBadges = badgesToShow;
            if (badgedItem != null)
            {
                // While this node's toggle is on, every badge is hidden, but m_ShowingBadges still
                // records them for when the toggle turns off.
                if (badgedItem.isToggle.Match(tog => tog.isOn, false))
                {
                    badgesToShow = BadgeID.None;
                }
            }
            if ((badgesToShow & BadgeID.Featured) != BadgeID.None)
            {
                badgesToShow &= ~BadgeID.New;
            }
            m_DirtyBadges = BadgeID.None;
            // Drawing is deferred to a routine call, so the node may be destroyed by the time it
            // runs. The null checks use Unity's destroyed-object comparison.
            Routine.StartCall(() =>
            {
                if (this == null || gameObject == null)
                {
                    return;
                }
                ForEachBadge(badgesToShow, id =>
                {
                    // Badges are shown only while the node is active and enabled, but unset badges
                    // are still hidden when it is not.
                    if (isActiveAndEnabled)
                    {
                        // The first show of a bit creates its handle. CallToAction always borrows
                        // from the manager's pool. Featured, New and Gift use the node's optional
                        // animation when one is assigned and a pooled badge otherwise. Any other
                        // bit gets a handle with no badge.
                        if (!m_Badges.TryGetValue(id, out var handle))
                        {
                            BadgeAnim reusableBadge;
                            switch (id)
                            {
                                case BadgeID.CallToAction:
                                    reusableBadge = manager.GetCallToActionBadge(transform, transform.parent);
                                    break;
                                case BadgeID.Featured:
                                    if (m_OptionalFeaturedBadge != null)
                                    {
                                        reusableBadge = m_OptionalFeaturedBadge;
                                    }
                                    else
                                    {
                                        reusableBadge = manager.GetCallToActionBadge(transform, transform.parent);
                                    }
                                    break;
                                case BadgeID.New:
                                    if (m_OptionalNewBadge != null)
                                    {
                                        reusableBadge = m_OptionalNewBadge;
                                    }
                                    else
                                    {
                                        reusableBadge = manager.GetCallToActionBadge(transform, transform.parent);
                                    }
                                    break;
                                case BadgeID.Gift:
                                    if (m_OptionalGiftBadge != null)
                                    {
                                        reusableBadge = m_OptionalGiftBadge;
                                    }
                                    else
                                    {
                                        reusableBadge = manager.GetCallToActionBadge(transform, transform.parent);
                                    }
                                    break;
                                case BadgeID.All:
                                    reusableBadge = null;
                                    Debug.LogWarning("[BadgeNode] BadgeID ALL set to true.");
                                    break;
                                default:
                                    reusableBadge = null;
                                    break;
                            }
                            handle = new BadgeHandle()
                            {
                                badge = reusableBadge
                            };
                            m_Badges[id] = handle;
                        }
                        // Stopping a pending hide lets a badge that was being hidden come back
                        // without being recycled.
                        handle.hideRoutine.Stop();
                        handle.badge?.Show((RectTransform)transform);
                    }
                }, id =>
                {
                    // Starts a hide only when none is already running. The hide also runs while
                    // the node is disabled, so pooled badges are still returned if the node is
                    // turned off.
                    if (m_Badges.TryGetValue(id, out var handle) && handle.badge != null && !handle.hideRoutine.Exists())
                    {
                        handle.hideRoutine.Replace(this, HideBadgeRoutine(id, handle.badge)).ExecuteWhileDisabled();
                    }
                });
            });
        }

        #region BadgeID

        public void SetBadge(BadgeID inBadges, bool value)
        {
            // Sets or clears only the given bits, then recomputes the path to the root for just
            // those bits.
            m_PersonalBadges = value ? (m_PersonalBadges | inBadges) : (m_PersonalBadges & ~(inBadges));
            MarkAncestryDirtyAndUpdate(inBadges);
        }

        public void SetNonPropogatingBadge(BadgeID inBadges, bool value)
        {
            m_NonPropogatingBadges = (value ? (m_NonPropogatingBadges | inBadges) : (m_NonPropogatingBadges & ~(inBadges)));
            // Non-propagating badges redraw this node alone from its last showing set and never
            // reach the ancestors.
            UpdateBadgeUI(m_ShowingBadges);
        }

        /// <summary>
        /// When none of the filter bits are dirty, this returns the cached value. Otherwise it ORs
        /// the children's results with this node's personal badges for the filter and keeps showing
        /// whatever lies outside the filter. A seen node displays the set itself and passes None
        /// upward; an unseen node passes the set up. For example, with filter New and a child
        /// returning New, a seen node shows New and returns None, while an unseen one returns New.
        /// </summary>
        BadgeID CaclulatePropogatedBadges(BadgeID filter = BadgeID.All)
        {
            if ((m_DirtyBadges & filter) == BadgeID.None)
            {
                return m_CachedBadgesToPropogate;
            }

            // The bits outside the filter. Their dirty flags and cached values survive this pass.
            var cleanBadges = (BadgeID)(((byte)BadgeID.All & ~((byte)filter)) & (byte)BadgeID.All);

            m_DirtyBadges &= cleanBadges;
            // Children are visited with the same filter. Those not marked dirty return their
            // cache, so only the changed branch recomputes.
            var sentBadge = m_Children.Select(a => a.CaclulatePropogatedBadges(filter)).Aggregate(BadgeID.None, (acc, id) => acc | id);
            sentBadge |= (m_PersonalBadges & filter);
            var msgPropogated = sentBadge;

            if (BeingSeen)
            {
                UpdateBadgeUI(sentBadge | (m_ShowingBadges & cleanBadges));
                msgPropogated = BadgeID.None;
            }
            else
            {
                UpdateBadgeUI(m_ShowingBadges & cleanBadges);
            }

            m_CachedBadgesToPropogate &= cleanBadges;
            m_CachedBadgesToPropogate |= msgPropogated;
            return msgPropogated;
        }

        /// <summary>
        /// Marks every node from this one to the root dirty for the given bits. It then re-asserts
        /// each parent link so unregistered nodes join the tree, and recomputes from the root,
        /// which is last in the list. The pooled list is released when the using block ends.
        /// </summary>
        void MarkAncestryDirtyAndUpdate(BadgeID inDirty)
        {
            using (PooledList<BadgeNode> path = PooledList<BadgeNode>.Create())
            {
                GetPathToRoot(path);
                path.ForEach(node =>
                {
                    node.m_DirtyBadges |= inDirty;
                });
                path.ForEach(node => node.parent = node.m_Parent);
                if (path.Any())
                {
                    path.Last().CaclulatePropogatedBadges(inDirty);
                }
            }
        }

        #endregion // BadgeID

        #region Badge Helpers

        private bool BadgeIsSet(BadgeID inId, BadgeID badgeFlag)
        {
            return (inId & badgeFlag) != BadgeID.None;
        }

        /// <summary>
        /// Counts set bits by clearing the lowest one on each pass. For example, 0110 becomes 0100
        /// and then 0000, a count of 2, so the result is false.
        /// </summary>
        private bool BadgeIsSingle(BadgeID inId)
        {
            int count = 0;
            while (inId != BadgeID.None)
            {
                inId = inId & (inId - 1);
                count++;
            }
            return count == 1;
        }

        /// <summary>
        /// Visits each single-bit value 1 &lt;&lt; i for i below the number of declared BadgeID
        /// values. It calls the first action for set bits and the second for clear ones, so every
        /// bit in that range is either shown or hidden.
        /// </summary>
        private void ForEachBadge(BadgeID inId, Action<BadgeID> inForSetBadge, Action<BadgeID> inForUnSetBadge)
        {
            var numIds = Enum.GetValues(typeof(BadgeID)).Length;
            for (byte i = 0; i < numIds; i++)
            {
                var badge = (BadgeID)(1 << i);
                if (BadgeIsSet(inId, badge))
                {
                    inForSetBadge.Invoke(badge);
                }
                else
                {
                    inForUnSetBadge.Invoke(badge);
                }
            }
        }

        #endregion // Badge Helpers
    }
}
