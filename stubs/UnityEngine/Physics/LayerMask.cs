// Stand-in of Unity's LayerMask for running Lorbetor off the engine: Unity's built-in layers, and the project's own layers numbered from 8 in the order they are first named.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		static private readonly string[] s_Names = new string[32];

		static LayerMask()
		{
			s_Names[0] = "Default";
			s_Names[1] = "TransparentFX";
			s_Names[2] = "Ignore Raycast";
			s_Names[4] = "Water";
			s_Names[5] = "UI";
		}

		[SerializeField] private int m_Mask;

		public int value { get { return m_Mask; } set { m_Mask = value; } }

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
				return -1;
			for (int i = 0; i < 32; i++)
				if (s_Names[i] == layerName)
					return i;
			// Unity gives -1 for a name not among the project's layers; here an unknown name
			// claims the first free layer from 8.
			for (int i = 8; i < 32; i++)
			{
				if (s_Names[i] == null)
				{
					s_Names[i] = layerName;
					return i;
				}
			}
			return -1;
		}

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string name in layerNames)
			{
				int layer = NameToLayer(name);
				if (layer != -1)
					mask |= 1 << layer;
			}
			return mask;
		}
	}
}
