/*
 * Declares ExtraChallengeManager, a class with no members.
 */
using System;
using BeauUtil;
using Lorbetor.Progression;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Lorbetor.ExtraChallenge
{
	public class ExtraChallengeManager
	{
		
	}
}
