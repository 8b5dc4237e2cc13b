/*
 * A list with one button per scene path from the loader config. Pressing a button loads that scene
 * with a DefaultFromEditorParameter.
 */
using System.IO;
using UnityEngine;

namespace Lorbetor
{
    public class SceneListUI : ListUI<global::LabeledButton, string>
    {
        #region Inspector

        [SerializeField] private SceneLoaderConfig m_ScenesConfig;

        #endregion // Inspector

        private void Awake()
        {
            this.Populate(m_ScenesConfig.scenePaths);
        }

        protected override void InitItem(global::LabeledButton inItem)
        {
        }

        protected override void UpdateItem(global::LabeledButton inItem, string inData)
        {
            // Listeners are cleared before adding, so a reused button loads only its current path.
            inItem.onClick.RemoveAllListeners();
            inItem.onClick.AddListener(() => OnSceneButton(inData));
            // The label shows only the file name. For example, a path ending in "Level1.unity"
            // shows "Level1".
            inItem.label.text = Path.GetFileNameWithoutExtension(inData);
        }

        protected override void ClearItem(global::LabeledButton inItem)
        {
            inItem.onClick.RemoveAllListeners();
        }

        private void OnSceneButton(string inScenePath)
        {
            SceneLoader.I.LoadScene(new DefaultFromEditorParameter(), inScenePath);
        }
    }
}
