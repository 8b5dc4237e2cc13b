/*
 * Base class for toolbars. Awake gets a messenger, lets the subclass build its items, and then
 * hooks floor and trash validation and tool toggles. SetInteractable pushes one flag to the tools,
 * the space and joint-mask UIs, and both badged buttons, whose validate delegate reads that same
 * flag.
 */
using System;
using BeauCast;
using BeauPools;
using BeauRoutine;
using BeauUtil;
using BeauUtil.Debugger;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Lorbetor
{
    public abstract class AbstractToolBarUI : MonoBehaviour
	{
        #region Inspector

        [SerializeField] protected EventToggleGroup m_ToggleGroup;

        [SerializeField] protected SpaceUI m_SpaceUI;
        [SerializeField] protected JointMaskUI m_JointMaskUI;

        [SerializeField] protected BadgedButtonItem m_FloorButton;
        [SerializeField] protected BadgedButtonItem m_TrashButton;

        #endregion // Inspector

        /// <summary>
        /// Starts true, so the buttons validate as usable until SetInteractable is called.
        /// </summary>
        [NonSerialized] bool m_Interactable = true;

        protected Messenger m_Messenger;

		protected abstract void InitItems();
		
		public void Awake()
		{
            m_Messenger = Messenger.Require(this);

			// InitItems runs after the messenger is set, so subclasses can use it there.
			InitItems();

            m_FloorButton.validate += ValidateItem;
            m_TrashButton.validate += ValidateItem;

            m_ToggleGroup.onToggleChanged.AddListener(OnToolToggle);
        }

        public void SetInteractable(bool inInteractable)
        {
            m_Interactable = inInteractable;

            SetToolsInteractable(inInteractable);
            m_SpaceUI.interactable = inInteractable;
            m_JointMaskUI.interactable = inInteractable;

            // This will rebuild the buttons accordingly
            m_FloorButton.ValidateItem();
            m_TrashButton.ValidateItem();
        }

        /// <summary>
        /// Ignores the item, so both buttons are valid exactly when the toolbar is interactable.
        /// </summary>
        protected bool ValidateItem(IBadgedItem inItem)
        {
            return m_Interactable;
        }

        protected abstract void OnToolToggle(Toggle inToggle);

        protected abstract void SetToolsInteractable(bool inInteractable);
    }
}
