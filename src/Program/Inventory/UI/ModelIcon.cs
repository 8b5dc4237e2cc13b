/*
 * Builds a display-only copy of a part for an inventory icon. Init instantiates the part prefab,
 * initializes it with the metadata, reads its bounds, strips components, and only then activates
 * the copy. SetProperties later picks its paint, and a flag records whether an icon cache has
 * checked the icon out.
 */
using UnityEngine;
using UnityEngine.UI;
using BeauRoutine;
using Lorbetor.Materials;

namespace Lorbetor
{
    public sealed class PartModelIcon : ModelIcon<PartMetadata>
    {
        private bool m_CheckedOut = false;

        public override void Init(PartMetadata inMeta, Transform inParent)
        {
            Part part = GameObject.Instantiate(inMeta.prefab, inParent);

            model = part.gameObject;
            // The copy stays inactive while it is initialized and stripped, so it is activated
            // only with the components that remain.
            model.SetActive(false);

            part.Init(0, inMeta);

            // Bounds are read now, because the singleton path below destroys the Part component.
            bounds = part.bounds;

            CleanComponents(model, inMeta.isSingleton);

            model.SetActive(true);
        }

        public override bool checkedOut { get { return m_CheckedOut; } }
        public override void OnCheckOut() { m_CheckedOut = true; }

        public override void SetProperties(IIconProperties inMeta)
        {
            // The paint is applied through Routine.StartCall rather than inline, and only when a
            // LorbetorMaterialRenderer exists somewhere in the model.
            Routine.StartCall(() =>
            {
                var renderer = model.GetComponentInChildren<Lorbetor.Materials.LorbetorMaterialRenderer>();
                if (renderer)
                {
                    // Parts that the paint theme manager says should inherit the spawn theme take
                    // its active definition. All other parts, and properties that are not
                    // PartMetadata, reset to their preset.
                    if (RobotManager.Exists && inMeta is PartMetadata && RobotManager.I.paintThemeManager.ShouldPartInheritSpawnTheme(inMeta as PartMetadata))
                    {
                        renderer.lorbetorMaterial.currentDefinition = RobotManager.I.paintThemeManager.ActiveSpawnPartTheme.definition;
                    }
                    else
                    {
                        renderer.ResetToPreset();
                    }
                }
            });
        }

        public override void OnReturn() { m_CheckedOut = false; }

        private void CleanComponents(GameObject inModel, bool inSingleton)
        {
            if (inSingleton)
            {
                DestroyComponent<SingletonPart>(inModel, false);
                DestroyComponent<Part>(inModel, false);
                DestroyComponent<UnityEngine.Rendering.Universal.UniversalAdditionalCameraData>(inModel);
                // The true argument includes inactive children, so every component in the
                // hierarchy is checked.
                Component[] components = inModel.GetComponentsInChildren<Component>(true);

                foreach (var item in components)
                {
                    if (!(item is Renderer))
                    {
                        if (!(item is MeshFilter))
                        {
                            if (!(item is Transform))
                            {
                                if (!(item is Canvas))
                                {
                                    if (!(item is CanvasRenderer))
                                    {
                                        if (!(item is Interactable))
                                        {
                                            if (!(item is Image))
                                            {
                                                if (!(item is RawImage))
                                                {
                                                    if (!(item is Text))
                                                    {
                                                        // Anything that is not a renderer, mesh filter,
                                                        // transform, canvas, UI graphic or Interactable is
                                                        // destroyed at once, leaving a visual shell.
                                                        GameObject.DestroyImmediate(item);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Singletons skip the general cleanup below.
                return;
            }

            CleanComponents(inModel);
            // Non-singleton icons also lose every SpriteRenderer after the shared cleanup.
            DestroyComponents<SpriteRenderer>(inModel, true);
        }
    }
}
