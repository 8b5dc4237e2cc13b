/*
 * Samples the color under a ray for any number of open sessions, each addressed by a
 * SessionHandle. Callers open a session with a ray source and an optional fallback color source,
 * poll TryGetColorForSession and TryGetSlotNameForSession, and close it with EndSession. One
 * routine started in Awake loops forever. Each pass casts every session's ray, allocates a precise
 * collider for each hit entity and waits for end of frame. It then reads the color from that
 * collider's mesh, material or texture, or uses the fallback, and frees the colliders. Results are
 * written back into the shared session dictionary, which is all the public getters read.
 */
using Lorbetor.ColorSampling;
using Lorbetor.ColorSampling.Types;
using static Lorbetor.ColorSampling.RaySources;
using BeauRoutine;
using UnityEngine;
using System.Collections.Generic;
using BeauPools;
using static Lorbetor.ColorSampling.FallbackColors;
using Algebraic;
using Combinators;
using System;
using Lorbetor.Materials;

namespace Lorbetor {

    public class ColorSamplerJobManager : MonoBehaviour, IPreloader  {
        private Dictionary<SessionHandle, Session> m_Sessions = new Dictionary<SessionHandle, Session>();
        /// <summary>
        /// Shared instance, set by the first Awake that finds it empty and cleared in OnDestroy
        /// only by that same instance, so a second manager neither replaces nor clears the first.
        /// </summary>
        public static QuickOption<ColorSamplerJobManager> I { get; private set; }

        [SerializeField] private Texture2D m_EyedropperSprite;
        [SerializeField, HideInInspector] private Vector2 m_EyeDropperHotspot;

        public Texture2D EyedropperCursor {
            get { return m_EyedropperSprite; }
            set { m_EyedropperSprite = value; }
        }

        public Vector2 EyeDropperHotspot {
            get { return m_EyeDropperHotspot; }
            set { m_EyeDropperHotspot = value; }
        }

        #region Unity

        [SerializeField] private PrecisionColliderManager.Config m_ColliderConfig;
        [SerializeField] private MeshCollider m_MeshColliderPrefab;
        [SerializeField] private Transform m_InactivePoolTransform;
        [SerializeField] private Transform m_ActivePoolTransform;
        /// <summary>
        /// Largest RGB distance at which a sampled color is preferred over the fallback color; see
        /// ColorIsCloseEnough.
        /// </summary>
        [SerializeField] private float m_MaxColorDistance = 0.6f;

        [SerializeField] private Camera m_CameraPrefab = null;
        /// <summary>
        /// Number of cameras the pool is prewarmed with, and also the step count for the first half
        /// of preload progress.
        /// </summary>
        [SerializeField] private int m_CameraPoolInitialCapicity = 8;
        /// <summary>
        /// Maximum length of the coarse raycast for sessions that are not bound to an entity.
        /// </summary>
        [SerializeField] private float m_CastDistance = 200;

        private PrecisionColliderManager m_CollisionManager;
        private PixelColorSource m_PixelColorSource;
        
        private PrefabPool<Camera> m_CameraPool;

        private Routine m_SampleRoutine;

        private void Awake() {
            if (!I.TryGetValue(out var job) || job == null) {
                I = new QuickOption<ColorSamplerJobManager>(this);
            }

            m_CollisionManager = new PrecisionColliderManager(m_ColliderConfig, m_MeshColliderPrefab, m_InactivePoolTransform, m_ActivePoolTransform);
            m_PixelColorSource = new PixelColorSource();
            // Starts the pixel source's own update routine, hosted on this component.
            m_PixelColorSource.handle.Replace(this, m_PixelColorSource.UpdatePixel());
            m_CameraPool = new PrefabPool<Camera>(m_CameraPoolInitialCapicity, m_CameraPrefab, m_InactivePoolTransform, m_ActivePoolTransform, true, true);

            // The sampling loop allocates colliders from m_CollisionManager, so it is started only
            // after that manager exists.
            m_SampleRoutine.Replace(this, SampleRoutine());
        }

        private void OnDestroy() {
            if (I.TryGetValue(out var job) && job == this) {
                I = default;
            }
        }
        #endregion

        #region IPreloader

        int IPreloader.preloadPriority => 0;

        /// <summary>
        /// Progress is reported through the returned future: the camera pool fills the first half
        /// and the collider pool the second.
        /// </summary>
        Future<bool> IPreloader.Preload(MonoBehaviour inHost) {
            return Future.CreateLinked<bool>(this.WarmPools, inHost);
        }

        private System.Collections.IEnumerator WarmPools(Future<bool> future) {
            // Each step calls Prewarm with a growing count; with a capacity of 8, step i = 3 calls
            // Prewarm(4) and reports 4 / 8 * 0.5 = 0.25.
            yield return Async.For(0, m_CameraPoolInitialCapicity, i => {
                m_CameraPool.Prewarm(i + 1);
                future.SetProgress((float)(i + 1) / m_CameraPoolInitialCapicity * 0.5f);
            });

            // The collider pool reports into the 0.5 to 1 range of the same future, which is then
            // completed with true.
            yield return m_CollisionManager.WarmPool(future, 0.5f, 1f);
            future.Complete(true);
        }
        #endregion

        #region Creating sessions

        public IPixelSource pixelSource { get { return m_PixelColorSource; } }

        /// <summary>
        /// Screen sessions cast the hand's mouse ray against its hover layers and fall back to a
        /// ScreenCheck over the shared pixel source.
        /// </summary>
        public SessionHandle CreateScreenSession(DesktopHand inHand) {
            var ray = MouseRay.Alloc(inHand);
            var fallback = ScreenCheck.Alloc(m_PixelColorSource);
            return CreateSession(ray, fallback, inHand.hoverLayerMask);
        }

        /// <summary>
        /// The camera's transform gives the ray and its culling mask gives the layers, while the
        /// camera itself backs the fallback color.
        /// </summary>
        public SessionHandle CreateCameraSession(Camera inCamera) {
            var ray = TransformRay.Alloc(inCamera.transform);
            var fallback = CameraSource.UseCamera(inCamera);
            return CreateSession(ray, fallback, inCamera.cullingMask);
        }

        /// <summary>
        /// With no camera supplied, the fallback is built from m_CameraPool and the same ray
        /// source, using the given layers.
        /// </summary>
        public SessionHandle CreateTransformSession(Transform inTransform, LayerMask layerMask) {
            var ray = TransformRay.Alloc(inTransform);
            var fallback = CameraSource.UsePool(m_CameraPool, ray, layerMask);
            return CreateSession(ray, fallback, layerMask);
        }

        /// <summary>
        /// Entity-bound sessions skip the coarse raycast and always test the given entity; they
        /// carry no fallback, so a miss leaves the color empty.
        /// </summary>
        public SessionHandle CreateSessionForSpecificEntity(IRenderedEntity inEntity, DesktopHand inHand) {
            var ray = MouseRay.Alloc(inHand);
            return CreateSession(ray, default, new QuickOption<IRenderedEntity>(inEntity), inHand.hoverLayerMask);
        }

        public SessionHandle CreateSessionForSpecificEntity(IRenderedEntity inEntity, Transform inTransform, LayerMask inLayerMask) {
            var ray = TransformRay.Alloc(inTransform);
            return CreateSession(ray, default, new QuickOption<IRenderedEntity>(inEntity), inLayerMask);
        }

        /// <summary>
        /// Attempts to get the sampled color for a session.
        /// </summary>
        public bool TryGetColorForSession(SessionHandle handle, out Color outColor) {
            Session tempSession;
            // Returns false both for an unknown handle and for a session whose color is still
            // empty, which is the case until its first sampling pass ends.
            if (m_Sessions.TryGetValue(handle, out tempSession)) {
                return tempSession.color.TryGetValue(out outColor);
            }

            outColor = default;
            return false;
        }

        public bool TryGetSlotNameForSession(SessionHandle handle, out string outSlot) {
            Session tempSession;
            // The slot name is set only when the hit lands on a Lorbetor material with color
            // slots; fallback colors and other renderers leave it empty.
            if (m_Sessions.TryGetValue(handle, out tempSession)) {
                return tempSession.slotName.TryGetValue(out outSlot);
            }

            outSlot = null;
            return false;
        }


        /// <summary>
        /// Ends a session.
        /// </summary>
        public bool EndSession(SessionHandle handle) {
            Session tempSession;
            if (m_Sessions.TryGetValue(handle, out tempSession)) {
                // The session is removed before its config is disposed. A pass already waiting on
                // end of frame skips it afterwards, because it looks each handle up again.
                m_Sessions.Remove(handle);
                tempSession.config.Dispose();
				return true;
			}
			return false;
        }

        /// <summary>
        /// Wraps a single fallback source in an option for the full overload.
        /// </summary>
        private SessionHandle CreateSession(IRaySource raySource, IFallbackColor fallbackColor, int inLayerMask) {
            return CreateSession(raySource, new QuickOption<IFallbackColor>(fallbackColor), inLayerMask);
        }

        private SessionHandle CreateSession(IRaySource raySource, QuickOption<IFallbackColor> fallbackColor, int inLayerMask) {
            return CreateSession(raySource, fallbackColor, default, inLayerMask);
        }

        private SessionHandle CreateSession(IRaySource raySource, QuickOption<IFallbackColor> fallbackColor, QuickOption<IRenderedEntity> inEntityRef, int inLayerMask) {
            // Color and slot name start empty; the loop picks the session up on its next pass over
            // m_Sessions.
            var config = new SessionConfig() { raySource = raySource, fallbackColor = fallbackColor, directEntityReference = inEntityRef, layerMask = inLayerMask };
            var session = new Session() {
                config = config,
                color = default,
                slotName = default
            };

            var handle = SessionHandle.Create();
            m_Sessions[handle] = session;
            return handle;
        }

        private System.Collections.IEnumerator SampleRoutine() {
            // Scratch collections are reused across passes and cleared at the end of each one.
            // sessionRays keeps every session's ray, so the precise cast after the wait uses the
            // same ray as the coarse one.
            var sessionsWithHits = new List<(SessionHandle session, IRenderedEntity entity)>();
            var sessionsNeedingFallbacks = new List<SessionHandle>();
            var sessionRays = new Dictionary<SessionHandle, Ray>();

            // RaycastNonAlloc returns at most 32 hits into this buffer; any further hits are not
            // reported.
            RaycastHit[] raycastResultsTemp = new RaycastHit[32];
            while (true) {
                foreach (var (sessionHandle, session) in m_Sessions) {
                    var ray = session.config.raySource.GetRay();
                    sessionRays[sessionHandle] = ray;

                    // Sessions bound to an entity skip the physics cast and go straight to the
                    // precise test.
                    if (session.config.directEntityReference.TryGetValue(out var entity)) {
                        sessionsWithHits.Add((sessionHandle, entity));
                    } else {
                        // RaycastNonAlloc does not order its results, so the loop below keeps the
                        // nearest hit itself.
                        int hits = Physics.RaycastNonAlloc(ray, raycastResultsTemp, m_CastDistance, session.config.layerMask);
                        float closestHit = float.PositiveInfinity;
                        IRenderedEntity closestHitEntity = null;
                        // Only colliders that belong to a Part or a prop can become the nearest
                        // hit, so a nearer collider of any other kind does not hide a farther part
                        // or prop.
                        for (int i = 0; i < hits; i++) {
                            var hit = raycastResultsTemp[i];
                            if (hit.distance < closestHit) {
                                // Parts are checked before props, and continue skips the prop
                                // lookup once a part has matched.
                                if (Part.TryGetPartFromCollider(raycastResultsTemp[i].collider, out var part)) {
                                    closestHitEntity = part;
                                    closestHit = hit.distance;
                                    continue;
                                }

                                if (Playspace.propManager.GetPropWithCollider(raycastResultsTemp[i].collider, out var prop)) {
                                    closestHitEntity = prop;
                                    closestHit = hit.distance;
                                }
                            }
                        }

                        if (closestHitEntity != null) {
                            sessionsWithHits.Add((sessionHandle, closestHitEntity));
                        } else {
                            // Nothing sampleable was hit, so this session will take its fallback
                            // color after the wait.
                            sessionsNeedingFallbacks.Add(sessionHandle);
                        }
                    }
                }

                foreach (var (sessionHandle, entity) in sessionsWithHits) {
                    // Each hit entity gets a precise collider here. The cast after the
                    // end-of-frame wait tests it, and FreeCollidersForEndOfFrame releases it at
                    // the end of the pass.
                    m_CollisionManager.AllocateColliderForEntity(entity);
                }

                // Everything below runs at end of frame, and sessions may have been ended
                // meanwhile, hence the TryGetValue checks.
                yield return Routine.WaitForEndOfFrame();

                foreach (var session in sessionsNeedingFallbacks) {
                    if (m_Sessions.TryGetValue(session, out var sessionData)) {
                        // The color becomes the fallback's color when both the fallback and its
                        // color exist, and is empty otherwise; the slot name is always cleared.
                        sessionData.color = sessionData.config.fallbackColor.TryGetValue(out var fallbackColor) ? fallbackColor.GetColor().TryGetValue(out var inColor) ? new QuickOption<Color>(inColor) : default : default;
                        sessionData.slotName = default;
                        m_Sessions[session] = sessionData;
                    }
                }
                sessionsNeedingFallbacks.Clear();

                foreach (var (sessionHandle, entity) in sessionsWithHits) {
                    if (m_Sessions.TryGetValue(sessionHandle, out var sessionData)) {
                        // Precise cast against the collider allocated for this entity, using the
                        // ray saved before the wait.
                        if (m_CollisionManager.RayCastForEntity(sessionRays[sessionHandle], new RenderedEntityId(entity), out var hitData)) {
                            if (TryGetColorFromHit(hitData, out var sampledColor, out var slotName)) {
                                // When the fallback also yields a color, the sampled color wins
                                // only if it lies within m_MaxColorDistance of it; otherwise the
                                // fallback color is kept.
                                if (sessionData.config.fallbackColor.TryGetValue(out var fallback) && fallback.GetColor().TryGetValue(out var originalColor)) {
                                    var color = ColorIsCloseEnough(originalColor, sampledColor) ? sampledColor : originalColor;
                                    sessionData.color = new QuickOption<Color>(color);
                                } else {
                                    sessionData.color = new QuickOption<Color>(sampledColor);
                                }
                                sessionData.slotName = slotName;
                            } else {
                                // The entity was hit but no color could be derived, so both values
                                // are cleared instead of using the fallback.
                                sessionData.color = default;
                                sessionData.slotName = default;
                            }
                        } else { // we didn't hit the actual entity, so fall back.
                            sessionData.color = sessionData.config.fallbackColor.TryGetValue(out var fallbackColor) ? fallbackColor.GetColor().TryGetValue(out var inColor) ? new QuickOption<Color>(inColor) : default : default;
                            sessionData.slotName = default;
                        }
                        m_Sessions[sessionHandle] = sessionData;
                    }
                }

                // Clearing here keeps one pass from carrying stale entries into the next, and all
                // colliders allocated in this pass are freed together.
                sessionsWithHits.Clear();
                sessionRays.Clear();
                m_CollisionManager.FreeCollidersForEndOfFrame();
            }
        }

        /// <summary>
        /// Maps a vertex's red channel to a color slot with index = round((1 - r) * 10): r = 1
        /// gives slot 0, r = 0.7 gives slot 3 and r = 0 gives slot 10. An index outside colorSlots
        /// fails, for example r = 1.2 gives -2.
        /// </summary>
        static bool TryConvertLorbetorRendererHitToColor(LorbetorMaterial material, Color inRawVertexColor, out Color outColor, out string outSlot) {
            
            var index = Mathf.RoundToInt((1 - inRawVertexColor.r) * 10);
            if (index >= 0 && index < material.currentDefinition.colorSlots.Length) {
                outSlot = $"Color {index}";
                bool foundOverride = false;
                // An override whose name equals the slot name, such as Color 3, takes precedence
                // over the definition's slot color.
                for(int i = 0; i < material.ColorOverrides.Length; ++i) {
                    if (material.ColorOverrides[i].name == outSlot) {
                        outColor = material.ColorOverrides[i].color;
                        return true;
                    }
                }

                if (!foundOverride) {
                    outColor = material.currentDefinition.colorSlots[index].Color;
                    return true;
                }
            }

            outColor = default;
            outSlot = null;
            return false;
        }

        /// <summary>
        /// Converts UV to pixel indices by truncation: u = 0.5 on a 256 wide texture gives x = 128,
        /// while u = 1 gives x = 256 and is rejected. Null or non-readable textures fail.
        /// </summary>
        static bool TryGetTextureColor(Vector2 inCoord, Texture2D inTexture, out Color outColor) {
            if (inTexture != null && inTexture.isReadable) {
                var x = (int)(inCoord.x * inTexture.width);
                var y = (int)(inCoord.y * inTexture.height);

                if (x < inTexture.width && y < inTexture.height) {
                    outColor = inTexture.GetPixel(x, y);
                    return true;
                }
                outColor = default;
                return false;
            }
            outColor = default;
            return false;
        }

        /// <summary>
        /// Takes one of two paths. A hit on a Lorbetor material reads a slot color from the hit
        /// triangle's vertex color and tints it by the pattern texture. Any other renderer reads
        /// its sprite or main texture, then its _BaseColor or color property, and never fails.
        /// </summary>
        static bool TryGetColorFromHit(PrecisionColliderManager.HitData inHitData, out Color outColor, out QuickOption<string> outSlotName) {
            if (inHitData.materialOption.TryGetValue(out var material)) {
                var triangleIndex = inHitData.outHitInfo.triangleIndex;

                // Get the mesh and triangle data
                Mesh mesh = inHitData.hitCollider.sharedMesh;
                // triangles stores three vertex indices per triangle, so triangleIndex * 3 is the
                // first vertex of the hit triangle; only that vertex's color is used.
                if (triangleIndex * 3 < mesh.triangles.Length) {
                    int vertexId = mesh.triangles[triangleIndex * 3];

                    if (vertexId < mesh.colors.Length) {
                        if (TryConvertLorbetorRendererHitToColor(material, mesh.colors[vertexId], out outColor, out var slot)) {
                            // When the pattern has a readable Texture2D, the slot color is
                            // multiplied component-wise by the texel, alpha included.
                            if (material.currentPattern.mainTexture is Texture2D tempTex && TryGetTextureColor(inHitData.outHitInfo.textureCoord, tempTex, out var rgb)) {
                                outColor *= rgb;
                            }
                            outSlotName = new QuickOption<string>(slot);
                            return true;
                        } else {
                            outSlotName = default;
                            return false;
                        }
                    } else {
                        outColor = default;
                        outSlotName = default;
                        return false;
                    }
                } else {
                    outColor = default;
                    outSlotName = default;
                    return false;
                }
            } else {
                outSlotName = default;
                Texture2D tex;
                if (inHitData.renderer is SpriteRenderer sprRenderer) {
                    tex = sprRenderer.sprite.texture;
                } else if (inHitData.renderer.material?.mainTexture && inHitData.renderer.material.mainTexture is Texture2D t) {
                    tex = t;
                } else {
                    tex = null;
                }

                // A texture that cannot be sampled, because it is not readable or the UV is out of
                // range, also falls through to the material color.
                if (tex && TryGetTextureColor(inHitData.outHitInfo.textureCoord, tex, out outColor)) {
                    return true;
                }

                var rendererMaterial = inHitData.renderer.material;
                // _BaseColor is read when the shader defines it; otherwise the material's main
                // color is used.
                if (rendererMaterial.HasProperty("_BaseColor")) {
                    outColor = rendererMaterial.GetColor("_BaseColor");
                    return true;
                } else {
                    outColor = rendererMaterial.color;
                    return true;
                }
            }
        }

        /// <summary>
        /// Compares RGB only, since the casts drop alpha. Red (1,0,0) against (0.8,0.1,0) is about
        /// 0.22 apart and passes the 0.6 default; red against blue is about 1.41 apart and fails.
        /// </summary>
        bool ColorIsCloseEnough(Color c1, Color c2) {
            return Vector3.Distance((Vector3)(Vector4)c1, (Vector3)(Vector4)c2) < m_MaxColorDistance;
        }

        #endregion
    }
}
