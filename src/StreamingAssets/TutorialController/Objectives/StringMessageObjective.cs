/*
 * Specializes the message-argument objective for string payloads and adds no behaviour of its own.
 */
using RuleScript;
using Lorbetor.LorbetorCode;
using Lorbetor;
using BeauData;
using BeauPools;
using BeauUtil;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Lorbetor.Settings;

namespace Lorbetor
{
    public class StringMessageObjective : MessageArgsObjective<string>
    {
    }
}
