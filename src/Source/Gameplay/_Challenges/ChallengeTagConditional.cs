/*
 * Marks a serialized field as tied to a ChallengeTag; a single field may carry several of these.
 */
using System;

namespace Lorbetor {
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class ChallengeTagConditional : Attribute {
        public ChallengeTag challengeType;
        public ChallengeTagConditional(ChallengeTag inChallengeType) {
            this.challengeType = inChallengeType;
        }
    }
}
