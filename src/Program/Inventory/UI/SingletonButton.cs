/*
 * Inventory button for a part that exists at most once per type. It tracks that one instance,
 * hiding the button while the part is out and showing it again when the part is trashed, and it
 * reuses the same instance on each later Spawn. Spawn and trash messages also let it adopt an
 * instance spawned elsewhere. It stops listening to those messages when a scene is about to load.
 */
using System;

using UnityEngine;
using UnityEngine.Events;

namespace Lorbetor
{
    public class SingletonButton : PartButton
    {
        #region Attributes

        private SingletonPart m_Singleton = null;
        private BeauCast.Messenger m_Messenger = null;
        #endregion

        public override void Init(PartMetadata inInfo, PlatformMode inMode, Action<PartButton> onClick)
        {
            base.Init(inInfo, inMode, onClick);

            m_Messenger = BeauCast.Messenger.Require(this);
            m_Messenger.Register(SceneLoader.Message.WillLoad, OnWillLoadScene);
            m_Messenger.Register(SingletonPart.Message.Spawn, OnSingletonSpawn);
            m_Messenger.Register(SingletonPart.Message.Trash, OnSingletonTrash);
        }

        protected override void Start()
        {
            base.Start();

            if (Application.isPlaying)
            {
                m_Singleton = SingletonPart.GetActive((m_Metadata).partType);
                // The button is hidden when a matching singleton is already active in the scene.
                gameObject.SetActive(m_Singleton == null || !m_Singleton.gameObject.activeSelf);
            }
        }

        private void OnWillLoadScene()
        {
            m_Messenger.Deregister(SingletonPart.Message.Spawn, OnSingletonSpawn);
            m_Messenger.Deregister(SingletonPart.Message.Trash, OnSingletonTrash);
        }

        #region Implementation

        public override Part Spawn(Hand inHand)
        {
            // Nothing spawns while the icon is hidden.
            if (m_Metadata.prefab && inHand && icon.gameObject.activeSelf)
            {
                bool createdAPart = false;
                Vector3 pos = icon.transform.position;
                Quaternion rot = Quaternion.Euler(m_Metadata.iconRotation) * transform.rotation;

                if (!m_Singleton)
                {
                    Part inPart = GameObject.Instantiate(m_Metadata.prefab, pos, rot);
                    inPart.cachedTransform.localScale = m_Metadata.prefab.cachedTransform.localScale;
                    inPart.Init(0, m_Metadata);
                    // A new instance is not marked as created, so OnSpawn below runs only for a
                    // reused instance.
                    m_Singleton = inPart.GetComponent<SingletonPart>();
                }
                else
                {
                    m_Singleton.transform.SetPositionAndRotation(icon.transform.position, rot);
                    m_Singleton.transform.localScale = m_Metadata.prefab.cachedTransform.localScale;
                    m_Singleton.gameObject.SetActive(true);
                    // Re-initializing with its existing runtime id keeps the reused part's
                    // identity, while a fresh instance gets 0.
                    m_Singleton.part.Init(m_Singleton.part.runtimeId, m_Metadata);

                    createdAPart = true;
                }

                m_Singleton.grabbable.AttachToHand(inHand);
                if (createdAPart)
                {
                    m_Singleton.OnSpawn();
                }

                return m_Singleton.part;
            }

            return null;
        }

        private void OnSingletonSpawn(SingletonPart inPart)
        {
            // A singleton of this type that was spawned elsewhere is adopted and initialized with
            // runtime id 0.
            if (m_Singleton == null && inPart.partType == m_Metadata.partType)
            {
                Debug.Log("singleton not spawned by tablet singleton button");
                m_Singleton = inPart;
                m_Singleton.part.Init(0, m_Metadata);
            }

            if (inPart == m_Singleton)
            {
                // Forwards the part under PartButton's Spawn message, then hides the button.
                m_Messenger.Broadcast(PartButton.Message.Spawn, m_Singleton.part);
                gameObject.SetActive(false);
            }
        }

        private void OnSingletonTrash(SingletonPart inPart)
        {
            if (m_Singleton == null && inPart.partType == m_Metadata.partType)
            {
                // Trashing likewise adopts an untracked instance of this type, then shows the
                // button so the part can be spawned again.
                m_Singleton = inPart;
            }

            if (inPart == m_Singleton)
            {
                gameObject.SetActive(true);
            }
        }

        #endregion
    }
}
