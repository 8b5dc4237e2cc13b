/*
 * Per-challenge tuning: a penalty limit, three bit thresholds kept in strictly ascending order,
 * speed and cost mode configs, and a decreasing sigmoid helper.
 */
using BeauUtil;
using Lorbetor.GameModes;

namespace Lorbetor {
    [System.Serializable]
    public class GameplaySettings {
        public int PenaltyCounterLimit = 10;
        public BitThresholds bitThresholds = new BitThresholds() { First = 2000, Mid = 4000, Last = 8000 };

        public SpeedModeConfig speedModeConfig;
        public CostModeConfig costModeConfig;

        /// <summary>
        /// Returns 1 - x^λ / (x^λ + σ^λ), which for positive σ and λ falls from 1 toward 0 and
        /// equals 0.5 at x = σ; with σ = 10, λ = 2 and x = 20 it gives 1 - 400/500 = 0.2.
        /// </summary>
        public static float Sigmoid(double sigma, double lambda, double inputValue) {
            var xPower = System.Math.Pow(inputValue, lambda);
            var fraction = xPower / (xPower + System.Math.Pow(sigma, lambda));
            return (float)(1 - fraction);
        }

        /// <summary>
        /// Sorts the three thresholds, then forces them strictly increasing: 8000, 2000, 4000
        /// becomes 2000, 4000, 8000, and 5, 5, 5 becomes 5, 6, 7. Values already in strict order
        /// are left untouched.
        /// </summary>
        public void ValidateBitThresholds() {
            var temp = bitThresholds;
            if (!(temp.First < temp.Mid && temp.Mid < temp.Last)) {
                // make sure the thresholds are in the correct order
                if (temp.First > temp.Mid) Ref.Swap(ref temp.First, ref temp.Mid);
                if (temp.First > temp.Last) Ref.Swap(ref temp.First, ref temp.Last);
                if (temp.Mid > temp.Last) Ref.Swap(ref temp.Mid, ref temp.Last);

                // make sure they are not the same value
                if (temp.First == temp.Mid) ++temp.Mid;
				if (temp.Mid >= temp.Last) temp.Last = temp.Mid + 1;

                // save it to the data back
                this.bitThresholds = temp;
            }
        }
    }
}
