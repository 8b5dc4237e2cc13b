/*
 * On Awake, turns off physics collisions between every pair of the listed colliders, each
 * unordered pair exactly once.
 */
using UnityEngine;

public class IgnoreCollisionList : MonoBehaviour
{
    [SerializeField] Collider[] m_Colliders = null;

    void Awake()
    {
        for(int i = 0; i < m_Colliders.Length - 1; ++i) {
            for(int o = i + 1; o < m_Colliders.Length; ++o) {
                Physics.IgnoreCollision(m_Colliders[i], m_Colliders[o]);
            }
        }
    }
}
