/*
 * Counts the player's bits over every campaign challenge that has saved progress. A bit is earned
 * for each completed objective and for each of three score thresholds the high score reaches.
 * Alongside the earned count, it counts the bits already shown: collected objective bits, and the
 * thresholds the previous score reached.
 */
using Lorbetor.Progression;

namespace Lorbetor
{
    /// <summary>
    /// Counts the player's bits: one for each completed objective of the campaigns' challenges,
    /// and one for each score threshold that a challenge's high score has reached.
    /// </summary>
    static public class BitManager
    {
        /// <summary>
        /// Bits the player has earned.
        /// </summary>
        static public int BitTotal()
        {
            // The shown count is discarded; only the earned total is returned.
            int current;
            GetBitsSeenInChallengeSelect(out current);
            return current;
        }

        /// <summary>
        /// Returns the bits already shown on the challenge select screen (collected objective bits,
        /// and thresholds reached by the high score last shown); outCurrentBits gets the bits earned.
        /// </summary>
        static public int GetBitsSeenInChallengeSelect(out int outCurrentBits)
        {
            int seen = 0;
            int current = 0;

            ProgressionManager manager = ProgressionManager.I;
            ProgressionConfig config = manager.progressionConfig;
            if (config != null)
            {
                config.IterateCampaigns((campaign, challenge) =>
                {
                    ChallengeProgressData progress;
                    // Challenges without saved progress add nothing.
                    if (challenge == null || !manager.data.GetChallenge(campaign.id, challenge.id, out progress))
                        return;

                    foreach (ObjectiveProgressData objective in progress.objectives)
                    {
                        // Only completed objectives count, and only those can count as seen.
                        if (!objective.IsComplete)
                            continue;
                        ++current;
                        if (objective.bitCollected)
                            ++seen;
                    }

                    BitThresholds thresholds = challenge.gameplaySettings.bitThresholds;
                    current += ScoreBits(progress.highScore, thresholds);
                    // Earned uses the high score and seen uses prevScore, so the gap is the
                    // threshold bits not yet shown.
                    seen += ScoreBits(progress.prevScore, thresholds);
                });
            }

            outCurrentBits = current;
            return seen;
        }

        /// <summary>
        /// Each threshold is checked on its own. For example, thresholds 100, 200, 300 and a score
        /// of 250 give 2 bits.
        /// </summary>
        static private int ScoreBits(int inScore, BitThresholds inThresholds)
        {
            int bits = 0;
            if (inScore >= inThresholds.First)
                ++bits;
            if (inScore >= inThresholds.Mid)
                ++bits;
            if (inScore >= inThresholds.Last)
                ++bits;
            return bits;
        }
    }
}
