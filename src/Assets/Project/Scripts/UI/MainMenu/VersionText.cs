/*
 * Shows the contents of a text file from StreamingAssets in a text field. The file is read with
 * UnityWebRequest, which can also read StreamingAssets on platforms where that folder is not a
 * plain directory. The text stays empty when no path is set or the request reports an error.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

namespace Lorbetor
{
    public class VersionText : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text m_Text = null;
        [SerializeField]
        private StreamingAssetPath m_VersionFile = default(StreamingAssetPath);

        private IEnumerator Start()
        {
            // Cleared first so the scene's placeholder text never shows while waiting or after a
            // failed read.
            m_Text.text = string.Empty;
            if (!string.IsNullOrEmpty(m_VersionFile.relativePath))
            {
                UnityWebRequest request = UnityWebRequest.Get(m_VersionFile.fullPath);
                yield return request.SendWebRequest();

                if (string.IsNullOrEmpty(request.error))
                {
                    m_Text.text = request.downloadHandler.text;
                }
            }
        }
    }
}
