/*
 * Provides the base for inventory icon models: subclasses build the model in Init and strip its
 * gameplay components with CleanComponents. SetPlatformMode then puts the renderers on a UI layer
 * with probes and shadows off.
 */
using BeauData;
using BeauPools;
using BeauUtil;
using Lorbetor;
using Lorbetor.Definitions;
using UnityEngine;
using UnityEngine.UI;
using Lorbetor.Materials;

namespace Lorbetor {
    public abstract class ModelIcon<MetadataT> : IModelIcon where MetadataT : InventoryMetadata {
        public Bounds bounds { get; protected set; }
        public GameObject model {
            get; protected set;
        }

        public abstract bool checkedOut { get; }
        public abstract void OnCheckOut();
        public abstract void OnReturn();

        /// <summary>
        /// Includes inactive children. When destroyGameObject is true, each match takes its whole
        /// GameObject with it; otherwise only the component is removed. Iterating from the end
        /// handles entries that come later in the list first.
        /// </summary>
        protected void DestroyComponents<T>(GameObject inModel, bool destroyGameObject = true) {
            using (PooledList<T> components = PooledList<T>.Create()) {
                inModel.GetComponentsInChildren<T>(true, components);
                if (destroyGameObject) {
                    for (int i = components.Count - 1; i >= 0; i--) {
                        GameObject.DestroyImmediate((components[i] as Component).gameObject);
                    }
                } else {
                    for (int i = components.Count - 1; i >= 0; i--) {
                        GameObject.DestroyImmediate(components[i] as Component);
                    }
                }
            }
        }

        /// <summary>
        /// Removes every MonoBehaviour on the model and its children that is not a T, including
        /// inactive ones.
        /// </summary>
        protected void DestroyBehavioursExcept<T>(GameObject inModel, bool destroyGameObject = true) {
            using (PooledList<MonoBehaviour> behaviours = PooledList<MonoBehaviour>.Create()) {
                inModel.GetComponentsInChildren<MonoBehaviour>(true, behaviours);
                if (destroyGameObject) {
                    for (int i = behaviours.Count - 1; i >= 0; i--) {
                        if (!(behaviours[i] is T)) {
                            GameObject.DestroyImmediate(behaviours[i].gameObject);
                        }
                    }
                } else {
                    for (int i = behaviours.Count - 1; i >= 0; i--) {
                        if (!(behaviours[i] is T)) {
                            GameObject.DestroyImmediate(behaviours[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acts only on the first match found, and does nothing when there is none.
        /// </summary>
        protected void DestroyComponent<T>(GameObject inModel, bool destroyGameObject = true) {
            var component = inModel.GetComponentInChildren<T>(true) as Component;
            if (component) {
                if (destroyGameObject) {
                    GameObject.DestroyImmediate(component.gameObject);
                } else {
                    GameObject.DestroyImmediate(component);
                }
            }
        }

        public abstract void Init(MetadataT inMeta, Transform inParent);

        /// <summary>
        /// Joint and ConstantForce depend on Rigidbody in Unity, so they are removed before it. The
        /// final call strips all remaining MonoBehaviours except LorbetorMaterialRenderer while
        /// keeping their GameObjects.
        /// </summary>
        protected virtual void CleanComponents(GameObject inModel) {
            DestroyComponents<SnapZone>(inModel);
            DestroyComponents<SnapVolume>(inModel);
            DestroyComponents<Part>(inModel, false);
            DestroyComponents<Freezable>(inModel, false);
            DestroyComponent<SpriteRadialFill>(inModel);
            DestroyComponents<AttachGrabbable>(inModel, false);
            DestroyComponents<Throwable>(inModel, false);
            DestroyComponents<Highlightable>(inModel, false);
            DestroyComponents<Joint>(inModel, false);
            DestroyComponents<ConstantForce>(inModel);
            DestroyComponents<Collider>(inModel, false);
            DestroyComponents<CollisionSound>(inModel, false);
            DestroyComponents<Rigidbody>(inModel, false);
            DestroyComponents<Interactable>(inModel, false);
            DestroyComponents<Light>(inModel);
            DestroyComponents<ParticleSystem>(inModel);
            DestroyComponents<XRayRod>(inModel);
            DestroyBehavioursExcept<LorbetorMaterialRenderer>(inModel, false);
        }

        /// <summary>
        /// Requires model to be set by Init first. Only active renderers are gathered, and only
        /// each renderer's own GameObject changes layer.
        /// </summary>
        public void SetPlatformMode(PlatformMode inMode) {
            using (var list = PooledList<Renderer>.Create()) {
                model.GetComponentsInChildren<Renderer>(list);
                if (inMode == PlatformMode.Desktop) {
                    int layer = LayerMask.NameToLayer("DesktopUI");
                    for (int i = 0; i < list.Count; i++) {
                        list[i].lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
                        list[i].reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
                        list[i].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                        list[i].receiveShadows = false;
                        list[i].gameObject.layer = layer;
                    }
                } else {
                    int layer = LayerMask.NameToLayer("Gizmo");
                    for (int i = 0; i < list.Count; i++) {
                        list[i].lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
                        list[i].reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
                        list[i].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                        list[i].receiveShadows = false;
                        list[i].gameObject.layer = layer;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing by default; subclasses override it to apply properties.
        /// </summary>
        public virtual void  SetProperties(IIconProperties inMetadata) {
        }
    }
}
