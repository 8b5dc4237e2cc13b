/*
 * A desktop tool that, while active, watches each frame for a left click on a paintable part and
 * paints it according to the mode held by the robot manager's paint theme manager. Start shows the
 * current mode on the hand, subscribes to mode changes and launches the click routine, and End
 * undoes all three. Each click is wrapped between TryPrepareBuildEdit and TryCommitBuildEdit.
 * Paint dispatches on the active mode, and the vertex brush first reads the clicked color slot
 * from the mesh's vertex colors.
 */
using System.Collections;
using BeauCast;
using BeauRoutine;
using BeauUtil;
using Lorbetor.Materials;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Desktop paint tool: clicking a part paints it as the paint theme manager's active mode says.
    /// Painting a part of a group paints the whole group. Each paint is an undoable edit.
    /// </summary>
    public class PaintTool : DesktopTool
    {
        /// <summary>
        /// What a click paints. The order is the order of the mode toggles.
        /// </summary>
        public enum PaintMode
        {
            /// <summary>
            /// The roller's paint theme over the whole part.
            /// </summary>
            ThemeRoller,

            /// <summary>
            /// The active color over every custom color slot.
            /// </summary>
            VertexFill,

            /// <summary>
            /// The active color over the color slot clicked.
            /// </summary>
            VertexBrush,

            /// <summary>
            /// The texture brush's pattern over the part.
            /// </summary>
            TextureBrush,
        }

        /// <summary>
        /// Runs PaintRoutine on the hand. Replace in Start drops any earlier run, and End stops it.
        /// </summary>
        private Routine m_Routine;
        /// <summary>
        /// Created on the first Start and then kept, so later Starts only register again.
        /// </summary>
        private Messenger m_Messenger;

        #region DesktopTool

        public override ToolType toolType { get { return ToolType.Paint; } }

        public override bool canEnd { get { return true; } }

        public override void Start(DesktopHand inHand)
        {
            base.Start(inHand);

            PaintThemeManager manager = m_RobotMgr.paintThemeManager;
            m_Hand.PaintModeActivated(manager.activePaintToolMode, manager);

            if (m_Messenger == null)
                m_Messenger = Messenger.Require(inHand);
            m_Messenger.Register<PaintMode>(PaintThemeManager.Message.OnPaintModeChange, OnPaintModeChanged);

            m_Routine.Replace(inHand, PaintRoutine());
        }

        public override void End()
        {
            m_Routine.Stop();
            // Deregistering mirrors the Register in Start. Without it, a later mode change would
            // call back into this ended tool.
            if (m_Messenger != null)
                m_Messenger.Deregister<PaintMode>(PaintThemeManager.Message.OnPaintModeChange, OnPaintModeChanged);
            if (m_Hand)
                m_Hand.PaintToolModeDeactivated();
            base.End();
        }

        #endregion // DesktopTool

        private void OnPaintModeChanged(PaintMode inMode)
        {
            if (m_Hand)
                m_Hand.PaintModeActivated(inMode, m_RobotMgr.paintThemeManager);
        }

        private IEnumerator PaintRoutine()
        {
            while (true)
            {
                // The yield comes first, so the frame that Start ran in is never checked, and each
                // later frame handles at most one click.
                yield return null;

                // Only a fresh left press counts, and only while the hand's hover state is Normal.
                // Holding the button down does not repaint.
                if (m_Hand.hoverState != DesktopHand.HoverState.Normal || !Input.GetMouseButtonDown(0))
                    continue;

                Part part = m_Hand.hoveringInteractable ? m_Hand.hoveringInteractable.GetComponent<Part>() : null;
                if (part == null || !PaintThemeManager.IsPartPaintable(part))
                    continue;

                // Prepare and commit bracket the paint so that each click forms one build edit.
                // They run even when Paint changes nothing.
                m_RobotMgr.TryPrepareBuildEdit();
                Paint(part);
                m_RobotMgr.TryCommitBuildEdit();
            }
        }

        /// <summary>
        /// Paints the part in the active mode. Returns if its paint changed.
        /// </summary>
        public bool Paint(Part inPart)
        {
            PaintThemeManager manager = m_RobotMgr.paintThemeManager;
            bool toGroup = inPart.group != null;

            switch (manager.activePaintToolMode)
            {
                case PaintMode.ThemeRoller:
                    return PaintThemeManager.AssignTheme(inPart, manager.ActivePaintToolRollerTheme, true, toGroup);

                case PaintMode.VertexFill:
                    return manager.AssignOverrideFillColor(inPart, toGroup);

                // The brush needs a color slot under the mouse. With no slot found, it returns
                // false and paints nothing.
                case PaintMode.VertexBrush:
                    {
                        string slotName;
                        if (!TryGetClickedSlot(inPart, out slotName))
                            return false;
                        return manager.AssignOverrideColorBySlot(inPart, slotName, toGroup);
                    }

                case PaintMode.TextureBrush:
                    return manager.AssignMaterialOverride(inPart, manager.ActiveTextureBrushPatternId, toGroup);

                default:
                    return false;
            }
        }

        /// <summary>
        /// The color slot under the mouse: parts mark each vertex with its slot in the red channel.
        /// </summary>
        private bool TryGetClickedSlot(Part inPart, out string outSlotName)
        {
            outSlotName = null;

            RaycastHit hit;
            if (!m_Hand.GetClosestRaycastHit(out hit))
                return false;

            MeshCollider meshCollider = hit.collider as MeshCollider;
            Mesh mesh = meshCollider ? meshCollider.sharedMesh : null;
            if (mesh == null || hit.triangleIndex < 0)
                return false;

            int[] triangles = mesh.triangles;
            Color[] colors = mesh.colors;
            // Each triangle takes three entries in the triangles array, so triangle 5 starts at
            // index 15. Only the color of that first vertex is read.
            int triangle = hit.triangleIndex * 3;
            // Indices outside the arrays, such as a mesh with fewer colors than vertices, yield no
            // slot instead of throwing.
            if (triangle >= triangles.Length || triangles[triangle] >= colors.Length)
                return false;

            // Red is turned into a slot number: red 1 gives slot 0, red 0.7 gives (1 - 0.7) * 10 =
            // 3, and red 0 gives 10. The slot must then fall within the color slots of the part
            // material's current definition.
            int slot = Mathf.RoundToInt((1 - colors[triangles[triangle]].r) * 10);
            LorbetorMaterial material = inPart.material;
            if (material == null || material.currentDefinition == null || slot < 0 || slot >= material.currentDefinition.colorSlots.Length)
                return false;

            outSlotName = LorbetorMaterial.SlotName(slot);
            return true;
        }
    }
}
