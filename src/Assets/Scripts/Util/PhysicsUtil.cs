/*
 * Physics helpers: two shared fixed-size result buffers, layer masks built once from layer names,
 * and a scope struct for Physics.autoSyncTransforms.
 */
using System;
using BeauRoutine;
using UnityEngine;

public static class PhysicsUtil
{
    static public readonly Collider[] tempColliders = new Collider[2048];
    static public readonly RaycastHit[] tempRaycastHits = new RaycastHit[32];

    // Standard physics layermask.
    static public readonly int diageticPhysicsLayerMask = LayerMask.GetMask("Default", "Water", "Frozen", "FrozenRod", "Environment", "Glass");
    // Standard optics layermask.
    static public readonly int opticalLayerMask = LayerMask.GetMask("Default", "Water", "Frozen", "FrozenRod", "Environment");

    /// <summary>
    /// In a using block, the constructor saves the old setting before applying the new one and
    /// Dispose restores it, so nested scopes unwind in order.
    /// </summary>
    public struct AutoSyncScope : IDisposable
    {
        private readonly bool m_LastAutoSync;

        public AutoSyncScope(bool inbAutoSync)
        {
            m_LastAutoSync = Physics.autoSyncTransforms;
            Physics.autoSyncTransforms = inbAutoSync;
        }

        public void Dispose()
        {
            Physics.autoSyncTransforms = m_LastAutoSync;
        }
    }
}
