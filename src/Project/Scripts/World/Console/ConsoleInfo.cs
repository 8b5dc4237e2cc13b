/*
 * Keeps a static, ordered history of console prints and errors and broadcasts each new message to
 * the console view. ConsoleUI rebuilds its text from this history when filters change and empties
 * it on ClearData.
 */
using BeauCast;
using System;
using System.Collections.Generic;

namespace Lorbetor
{
    public static class ConsoleInfo
    {
        public enum MsgType
        { 
            Print,
            Error,
        }

        static List<(MsgType, String)> m_SavedMessages = new List<(MsgType, String)>();

        public static void SendMessage(string inMessage) {
            m_SavedMessages.Add((MsgType.Print, inMessage));
            Messenger.Root.Broadcast(ConsoleUI.Msg.PrintToConsole, inMessage);
        }
        public static void SendError(string inMessage)
        {
            m_SavedMessages.Add((MsgType.Error, inMessage));
            Messenger.Root.Broadcast(ConsoleUI.Msg.ErrorToConsole, inMessage);
        }
        public static void Clear() {
            m_SavedMessages.Clear();
        }
        public static List<(MsgType, String)> GetMessages() {
            // Returns the live list rather than a copy, so callers see later additions and clears.
            return m_SavedMessages;
        }
    }
}
