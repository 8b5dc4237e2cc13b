/*
 * Pooled holder for a Renderer reference. Taking it from the pool reactivates its GameObject; the
 * other pool hooks do nothing.
 */
using BeauPools;
using UnityEngine;

namespace Lorbetor {
    public class PoolableRenderer : MonoBehaviour, IPooledObject<PoolableRenderer> {
        public Renderer renderer;

        void IPooledObject<PoolableRenderer>.OnAlloc() {
            gameObject.SetActive(true);
        }

        void IPooledObject<PoolableRenderer>.OnConstruct(IPool<PoolableRenderer> inPool) {

        }

        void IPooledObject<PoolableRenderer>.OnDestruct() {

        }

        void IPooledObject<PoolableRenderer>.OnFree() {

        }
    }
}
