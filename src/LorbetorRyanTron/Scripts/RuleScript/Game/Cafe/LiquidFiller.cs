/*
 * Pours liquid into any LiquidSpiller whose rigidbody enters this trigger volume. An entering
 * collider adds its spiller to a set, and each late update calls Fill on every member with this
 * component's colors and rate. Leaving the trigger removes the spiller and calls StopFill on it.
 * Leaving live mode or disabling the component stops and clears every spiller in the set.
 */
using System.Collections.Generic;
using UnityEngine;
using UpdateDispatching;

namespace Lorbetor.Scripting
{
  public class LiquidFiller : MonoBehaviour, ILateUpdateHandler {

    private UpdateContract m_UpdateContract;
    public Color m_FillColor = Color.white; // color of liquid filling the cup
    public Color m_TopColor = Color.white; // color of top of liquid filling the cup

    public float m_FillRate = .01f; // how quick should it fill

    private BeauCast.Messenger m_Messenger;

    /// <summary>
    /// The set holds each spiller once, so a spiller with several colliders inside is filled only
    /// once per frame. The first of its colliders to leave removes it.
    /// </summary>
    private HashSet<LiquidSpiller> objectsToFill = new HashSet<LiquidSpiller>();

    void Awake()
    {
      m_Messenger = BeauCast.Messenger.Require(this).Register<bool>(Playspace.Message.LiveModeChanged, OnLiveMode);
    }

    void OnLiveMode(bool inLive)
    {
      if(!inLive)
      {
        ResetFiller();
      }
    }

    void OnTriggerEnter(Collider col)
    {
      // Only colliders attached to a rigidbody count, and the spiller is looked up on that
      // rigidbody's object.
      if(col.attachedRigidbody)
      {
        var liquid = col.attachedRigidbody.GetComponent<LiquidSpiller>();
        if (liquid != null)
        {
          objectsToFill.Add(liquid);
        }
      }
    }

    void OnTriggerExit(Collider col)
    {
      if(col.attachedRigidbody)
      {
        var liquid = col.attachedRigidbody.GetComponent<LiquidSpiller>();
        if (liquid != null)
        {
          objectsToFill.Remove(liquid);
          liquid.StopFill();
        }
      }
    }

    void OnEnable()
    {
      m_UpdateContract.TryRegisterLateUpdate(this);
    }

    void OnDisable()
    {
      m_UpdateContract.TryDeregisterLateUpdate(this);
      ResetFiller();
    }

    public void OnLateUpdate()
    {
      foreach(var item in objectsToFill)
      {
        item.Fill(m_FillColor, m_TopColor, m_FillRate);
      }
    }

    private void ResetFiller()
    {
      foreach (var item in objectsToFill)
      {
        item.StopFill();
      }

      objectsToFill.Clear();
    }
  }
}
