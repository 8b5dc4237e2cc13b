/*
 * Base class for script components that sit beside an RSEntity on the same GameObject and expose
 * that entity through both the runtime and the data interfaces. Awake caches the entity reference.
 * The lifecycle hooks are empty virtuals, except that StartExecuting and StopExecuting toggle the
 * m_IsExecuting flag, so overrides should call the base.
 */
using System;
using BeauUtil;
using BeauUtil.Variables;
using RuleScript.Data;
using RuleScript.Runtime;
using UnityEngine;

namespace Lorbetor.Scripting
{
    [RequireComponent(typeof(RSEntity))]
    public abstract class RSComponent : MonoBehaviour, IRSRuntimeComponent, IRSComponent, ICacheRefs
    {
        #region State

        /// <summary>
        /// Serialized but hidden, so a reference found by CacheRefs in the editor is saved with the
        /// object, and Awake still re-checks it at runtime.
        /// </summary>
        [SerializeField, HideInEditor]
        private RSEntity m_Entity;

        [NonSerialized]
        protected bool m_IsExecuting;

        #endregion // State

        #region Interfaces

        public RSEntity Entity
        {
            get { return m_Entity; }
        }

        IRSRuntimeEntity IRSRuntimeComponent.Entity
        {
            get { return m_Entity; }
        }

        IRSEntity IRSComponent.Entity
        {
            get { return m_Entity; }
        }

        public virtual int Priority
        {
            get { return 0; }
        }

        public virtual void OnPreInitialize()
        {
        }

        public virtual void OnInitialized()
        {
        }

        public virtual void StartExecuting()
        {
            m_IsExecuting = true;
        }

        public virtual void StopExecuting()
        {
            m_IsExecuting = false;
        }

        public virtual void OnDestroyed()
        {
        }

        #endregion // Interfaces

        protected virtual void Awake()
        {
            CacheRefs();
        }

        protected virtual void OnDestroy()
        {
        }

        protected bool IsInvalid()
        {
            // !this is true once the Unity object has been destroyed, so a destroyed component, a
            // missing entity and an invalid entity all count as invalid.
            return !this || Entity == null || Entity.IsInvalid();
        }

        void ICacheRefs.CacheRefs()
        {
            CacheRefs();
        }

        protected virtual void CacheRefs()
        {
            RSEntity prevEntity = m_Entity;
            RSEntity currEntity = GetComponent<RSEntity>();

            // The entity is only replaced, and asked to cache its own references, when
            // GetComponent finds a different one from the stored reference.
            if (prevEntity != currEntity)
            {
                m_Entity = currEntity;
                if (m_Entity)
                {
                    ((ICacheRefs)m_Entity).CacheRefs();
                }
            }
        }
    }
}
