// Replacement of BeauPools' DynamicPool<T>, written from how Lorbetor calls it.
using System;

namespace BeauPools
{
	/// <summary>Pool of plain objects made by a constructor delegate.</summary>
	public class DynamicPool<T> : PoolBase<T> where T : class
	{
		private readonly Pool.Constructor<T> m_Constructor;

		public DynamicPool(int inCapacity, Pool.Constructor<T> inConstructor, bool inbStrict = false)
			: base(inCapacity, inbStrict)
		{
			if (inConstructor == null)
				throw new ArgumentNullException("inConstructor");
			m_Constructor = inConstructor;
		}

		protected override T Construct()
		{
			return m_Constructor(this);
		}

		protected override void Destroy(T inObject)
		{
			// Unity objects (meshes, textures...) are released; plain objects are left to the GC.
			UnityEngine.Object unityObj = inObject as UnityEngine.Object;
			if (unityObj)
				UnityEngine.Object.Destroy(unityObj);
		}
	}
}
