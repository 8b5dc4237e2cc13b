/*
 * Declares the signal bindings of a signal-driven part, plus an extension that points every
 * binding at one transmitter.
 */
using System.Collections.Generic;

namespace Lorbetor
{
	/// <summary>
	/// Data of a part driven by transmitter signals: which inputs send which signals.
	/// </summary>
	public interface IControllableData
	{
		ListProperty<SignalData> signals { get; }
	}

	static public class ControllableDataExt
	{
		/// <summary>
		/// Points every signal at the given transmitter.
		/// </summary>
		static public void RemapTransmitter(this IControllableData inData, TransmitterID inTransmitterID)
		{
			// Entries are copied into a new list with the transmitter id replaced. The list is set
			// back with SetRange only when at least one entry changed, so a list that is already
			// mapped is left untouched. A null or empty list returns at once.
			ListProperty<SignalData> signals = inData.signals;
			if (signals == null || signals.Count == 0)
				return;

			List<SignalData> remapped = new List<SignalData>(signals.Count);
			bool changed = false;
			for (int i = 0; i < signals.Count; ++i)
			{
				SignalData signal = signals[i];
				if (!signal.transmitterID.Equals(inTransmitterID))
				{
					signal.transmitterID = inTransmitterID;
					changed = true;
				}
				remapped.Add(signal);
			}

			if (changed)
				signals.SetRange(remapped);
		}
	}
}
