/*
 * Gives audio events and parameters integer ids, computed once from their names when each static
 * class is first used. The nested classes only group names; every id comes from AudioHash.Of,
 * which lower-cases the name and folds it into a 32-bit FNV-1 hash, so a given name yields the
 * same id everywhere.
 */
namespace Lorbetor
{
    /// <summary>
    /// Ids of the game's audio events, hashed from their names.
    /// </summary>
    static public class GameAudio
    {
        static public class Show
        {
            static public class Challenge
            {
                static public readonly int TrapCompleted = AudioHash.Of("Play_Show_Challenge_TrapCompleted");
            }
        }

        static public class Local
        {
            static public class Gameplay
            {
                static public readonly int Destructible = AudioHash.Of("Play_Local_Gameplay_Destructible");
                static public readonly int ObjectCollision = AudioHash.Of("Play_Local_Gameplay_ObjectCollision");
            }
        }
    }

    /// <summary>
    /// Ids of the game's audio parameters, hashed from their names.
    /// </summary>
    static public class SoundParams
    {
        static public readonly int Impulse = AudioHash.Of("Impulse");
        static public readonly int Velocity = AudioHash.Of("Velocity");
    }

    /// <summary>
    /// Hashes audio event and parameter names into ids (32-bit FNV-1 of the lower-case name).
    /// </summary>
    static public class AudioHash
    {
        static public int Of(string inName)
        {
            unchecked
            {
                uint hash = 2166136261;
                // Lower-casing first makes ids ignore case, so "Impulse" and "impulse" hash alike.
                string lower = inName.ToLowerInvariant();
                for (int i = 0; i < lower.Length; i++)
                {
                    hash *= 16777619;
                    // The (byte) cast keeps only each char's low 8 bits; FNV-1 multiplies before
                    // xoring, and unchecked lets the multiply wrap modulo 2^32.
                    hash ^= (byte) lower[i];
                }
                return (int) hash;
            }
        }
    }
}
