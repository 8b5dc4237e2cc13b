// Replacement of the maker's Cooking library (scene baking), written from how Lorbetor calls it: the ICookable contract and cooked scene paths.
using System;
using System.IO;

namespace Cooking
{
	[Flags]
	public enum CookFlags
	{
		None = 0,
	}

	/// <summary>
	/// A scene object that can bake its runtime state into the scene ahead of play.
	/// </summary>
	public interface ICookable
	{
		CookFlags CookOptions(int inLayer);
		int CookLayerMask();
		bool IsCooked(int inLayer);
		void Cook(int inLayer);
	}

	/// <summary>
	/// A cooked scene sits beside its source scene, with "_Cooked" after its name.
	/// </summary>
	static public class CookingUtil
	{
		private const string CookedSuffix = "_Cooked";

		static public bool IsCookedPath(string inPath)
		{
			if (string.IsNullOrEmpty(inPath))
				return false;
			return Path.GetFileNameWithoutExtension(inPath).EndsWith(CookedSuffix, StringComparison.Ordinal);
		}

		static public string GetCookedPath(string inPath)
		{
			if (string.IsNullOrEmpty(inPath) || IsCookedPath(inPath))
				return inPath;
			string ext = Path.GetExtension(inPath);
			return inPath.Substring(0, inPath.Length - ext.Length) + CookedSuffix + ext;
		}

		static public string GetUncookedPath(string inPath)
		{
			if (!IsCookedPath(inPath))
				return inPath;
			string ext = Path.GetExtension(inPath);
			string stem = inPath.Substring(0, inPath.Length - ext.Length);
			return stem.Substring(0, stem.Length - CookedSuffix.Length) + ext;
		}
	}
}
