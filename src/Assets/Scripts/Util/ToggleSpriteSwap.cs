/*
 * Mirrors a sibling Toggle's state: when on, it overrides the Image's sprite with the replacement
 * and activates the on objects while deactivating the off ones; when off, it clears the override
 * and reverses the objects.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleSpriteSwap : MonoBehaviour
{
    private Toggle               m_toggle          = null;
    [SerializeField] private Image                m_sprite           = null;
    [SerializeField] private Sprite               m_replacementSprite = null;
    [SerializeField] private GameObject[]         m_onObjects         = null;
    [SerializeField] private GameObject[]         m_offObjects        = null;

    // Start is called before the first frame update
    void Start()
    {
        // Requires a Toggle on the same GameObject.
        m_toggle = GetComponent<Toggle>();
        
        m_toggle.onValueChanged.AddListener(value => {
            UpdateSprite(value);
        });

        // Applies the initial state once, since the listener fires only on later changes.
        UpdateSprite(m_toggle.isOn);
    }

    void UpdateSprite(bool inValue)
    {
        if(inValue)
        {
            if(m_sprite)
                m_sprite.overrideSprite = m_replacementSprite;

            foreach(var obj in m_onObjects)
                obj.SetActive(true);

            foreach(var obj in m_offObjects)
                obj.SetActive(false);
        }
        else
        {
            if(m_sprite)
                m_sprite.overrideSprite = null;

            foreach(var obj in m_onObjects)
                obj.SetActive(false);

            foreach(var obj in m_offObjects)
                obj.SetActive(true);
        }
    }
}
