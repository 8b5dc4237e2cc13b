/*
 * Hands out 32-bit ids in sequence, skipping 0 when the counter wraps.
 */
namespace Lorbetor {
	/// <summary>
	/// Hands out runtime ids, one after the other. Id 0 means "no id" and is never handed out.
	/// </summary>
	public class IdGenerator {
		private uint m_LastId;

		/// <summary>
		/// Returns the next id.
		/// </summary>
		public uint NextId() {
			// At uint.MaxValue the increment wraps to 0, which is skipped, so the next id is 1.
			unchecked {
				if (++m_LastId == 0)
					++m_LastId;
			}
			return m_LastId;
		}

		/// <summary>
		/// Starts over from the first id.
		/// </summary>
		public void Reset() {
			m_LastId = 0;
		}
	}
}
