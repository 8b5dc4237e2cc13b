// Replacement of BeauUtil's ResourcePrefabAttribute, written from how Lorbetor calls it.
using System;

namespace BeauUtil
{
	/// <summary>Names the Resources object that a Singleton is created from.</summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
	public sealed class ResourcePrefabAttribute : Attribute
	{
		public readonly string Path;

		public ResourcePrefabAttribute(string inPath)
		{
			Path = inPath;
		}
	}
}
