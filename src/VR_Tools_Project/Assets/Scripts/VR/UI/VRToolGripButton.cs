/*
 * Presents a left and a right VRToolButton as one grip button, with the handedness deciding which
 * side is shown and acted on. Setters and Set methods write to every active side, so with Both
 * they update the two buttons together. Getters read only one side: the right for Right, and the
 * left otherwise. OnDown, OnUp and OnCancel drive the highlight and raise the matching events only
 * when the button was actually highlighted.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

namespace Lorbetor
{
  public sealed class VRToolGripButton : MonoBehaviour
  {
    [SerializeField] private VRToolButton m_LeftButton = null;
    [SerializeField, FormerlySerializedAs("rightButton")] private VRToolButton m_RightButton = null;

    /// <summary>
    /// Starts as Both, so both sides receive writes until the handedness is set.
    /// </summary>
    private Handedness m_Handedness = Handedness.Both;

    public event Action onDown;
    public event Action onUp;
    public event Action onCancel;

    public VRToolButton HandedButton
    {
      get
      {
        // Left serves both Left and Both, so with Both this returns the left button.
        return m_Handedness != Handedness.Right ? m_LeftButton : m_RightButton;
      }
    }

    public VRToolIcon iconData
    {
      get
      {
        // Always reads the left button, whatever the handedness.
        return m_LeftButton.iconData;
      }
      set
      {
        if (m_Handedness != Handedness.Right)
        {
          m_LeftButton.iconData = value;
        }
        if (m_Handedness != Handedness.Left)
        {
          m_RightButton.iconData = value;
        }
      }
    }

    public bool isToggled
    {
      get
      {
        if (m_Handedness == Handedness.Right)
        {
          return m_RightButton.isToggled;
        }
        else
        {
          return m_LeftButton.isToggled;
        }
      }
      set
      {
        if (m_Handedness != Handedness.Right)
        {
          m_LeftButton.isToggled = value;
        }
        if (m_Handedness != Handedness.Left)
        {
          m_RightButton.isToggled = value;
        }
      }
    }

    public bool isHighlighted
    {
      get
      {
        if (m_Handedness == Handedness.Right)
        {
          return m_RightButton.isHighlighted;
        }
        else
        {
          return m_LeftButton.isHighlighted;
        }
      }
    }

    public bool isVisible
    {
      get
      {
        if (m_Handedness == Handedness.Right)
        {
          return m_RightButton.isVisible;
        }
        else
        {
          return m_LeftButton.isVisible;
        }
      }
    }

    public Handedness handedness
    {
      get
      {
        return m_Handedness;
      }
      set
      {
        // Only an actual change toggles the buttons' game objects: Left hides the right button,
        // Right hides the left, and Both shows both.
        if (m_Handedness != value)
        {
          m_Handedness = value;
          m_LeftButton.gameObject.SetActive(m_Handedness != Handedness.Right);
          m_RightButton.gameObject.SetActive(m_Handedness != Handedness.Left);
        }
      }
    }

    public void SetSprite(Sprite sprite)
    {
      if (m_Handedness != Handedness.Right)
      {
        m_LeftButton.icon.sprite = sprite;
      }
      if (m_Handedness != Handedness.Left)
      {
        m_RightButton.icon.sprite = sprite;
      }
    }

    public void SetShowLabel(bool show)
    {
      if (m_Handedness != Handedness.Right)
      {
        m_LeftButton.SetShowLabel(show);
      }
      if (m_Handedness != Handedness.Left)
      {
        m_RightButton.SetShowLabel(show);
      }
    }
    public void SetVisible(bool inVisible)
    {
      if (m_Handedness != Handedness.Right)
      {
        m_LeftButton.SetVisible(inVisible);
      }
      if (m_Handedness != Handedness.Left)
      {
        m_RightButton.SetVisible(inVisible);
      }
    }

    public void SetHighlighted(bool highlight)
    {
      if (m_Handedness != Handedness.Right)
      {
        m_LeftButton.SetHighlighted(highlight);
      }
      if (m_Handedness != Handedness.Left)
      {
        m_RightButton.SetHighlighted(highlight);
      }
    }

    public void OnDown()
    {
      SetHighlighted(true);

      // The highlight is read back after it is set, so onDown fires only if the handed button
      // reports itself highlighted.
      if (isHighlighted && onDown != null)
      {
        onDown();
      }
    }

    public void OnUp()
    {
      // Captured before the highlight is cleared, so onUp fires only for a press that was
      // highlighted.
      bool isHighlighted = this.isHighlighted;

      SetHighlighted(false);

      if (isHighlighted && onUp != null)
      {
        onUp();
      }
    }

    public void OnCancel()
    {
      // Same pattern as OnUp: onCancel fires only if the button was highlighted before being
      // cleared.
      bool isHighlighted = this.isHighlighted;

      SetHighlighted(false);

      if (isHighlighted && onCancel != null)
      {
        onCancel();
      }
    }
  }
}
