/*
 * Sends messages to the on-screen player log. A message is logged at once when a PlayerLogUI
 * exists and no delay is given; otherwise a real-time routine waits for the UI and for the delay.
 * Error and Warning wrap the text in colour tags before logging it.
 */
using System;
using System.Collections;
using BeauRoutine;
using Lorbetor.PlayerLogInternal;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace Lorbetor
{
    public static class PlayerLog
    {
        static public void Log(String inMessage)
        {
            Log(inMessage, 0);
        }

        static public void Log(String inMessage, float inDelay)
        {
            PlayerLogUI ui = PlayerLogUI.current;
            // Any nonzero delay, including a negative one, goes through the routine; a negative
            // delay then skips the wait.
            if (ui!=null && inDelay==0) {
                ui.Log(inMessage);                
            } else {
                Routine.Start(LogRoutine(inMessage, inDelay)).SetPhase(RoutinePhase.RealtimeUpdate);
            }
        }

        static private IEnumerator LogRoutine(String inMessage, float inDelay)
        {
            while (PlayerLogUI.current == null)
            {
                yield return Routine.WaitForThinkUpdate();
            }

            if (inDelay > 0)
            {
                yield return Routine.WaitRealSeconds(inDelay);
            } 
            
            // The UI is checked again because it may be gone once the delay has passed.
            while (PlayerLogUI.current==null) {
                yield return Routine.WaitForThinkUpdate();
            }

            PlayerLogUI.current.Log(inMessage); 
        }

        static public void Error(String inMessage)
        {
            Error(inMessage, 0f);
        }

        static public void Error(String inMessage, float inDelay)
        {
            Log("<color=red>" + inMessage + "</color>", inDelay);
        }

        static public void Warning(String inMessage)
        {
            Warning(inMessage, 0f);
        }

        static public void Warning(String inMessage, float inDelay)
        {
            // The warning text keeps a trailing space after the closing tag.
            Log("<color=orange>" + inMessage + "</color> ", inDelay);
        }
    }
}
