/*
 * Names the four channel indices of a four-way switch as the ints 0 to 3.
 */
namespace Lorbetor
{
    /// <summary>
    /// Signal channels of a four-way switch.
    /// </summary>
    static public class Channel
    {
        public const int A = 0;
        public const int B = 1;
        public const int C = 2;
        public const int D = 3;
    }
}
