using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor.Host
{
	/// <summary>The main menu's own pieces: the debug scene list.</summary>
	static internal class MenuExtras
	{
		/// <summary>The technical scene list: a button for each scene of the build (SceneLoaderConfig) that loads it.</summary>
		static public SceneListUI BuildSceneList(Transform canvas)
		{
			RectTransform go = Menu.UI(canvas, "SceneList");
			RectTransform content = Menu.UI(go, "Content");
			global::LabeledButton template = Menu.UI<global::LabeledButton>(content, "SceneButton");
			StandIn.Set(template, "m_Label", Menu.UI<Text>(template.transform, "Label"));
			SceneListUI list = go.gameObject.AddComponent<SceneListUI>();
			StandIn.Set(list, "m_ItemTemplate", template);
			StandIn.Set(list, "m_ScenesConfig", Resources.Load<SceneLoaderConfig>("Singletons/SceneLoaderConfig"));
			return list;
		}
	}
}
