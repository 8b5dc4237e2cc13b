/*
 * Writes the game's streaming assets to disk at start. Every manifest resource of the game
 * assembly whose name starts with "StreamingAssets/" is copied to the matching path under
 * Application.streamingAssetsPath, replacing any file there. It then writes the preview
 * placeholder only when it is missing. The two construct robots are rewritten every time:
 * Construct and Controlled build their RobotData before Serializer writes them.
 */
using System.IO;
using BeauData;
using UnityEngine;

namespace Lorbetor.Host
{
	/// <summary>
	/// The game's StreamingAssets folder, as a build installs it under the data path: the files shipped under
	/// src/Assets/StreamingAssets (the version file; the prebuilt robot TwoBlocks, two Blocks, in Robots, as the browser's
	/// Prebuilt button writes it; the repair challenges' robots in Robots/LorbetorRepair, as its LorbetorRepair button writes
	/// them), dated as the game's build at every start; the default robot preview (shown for a robot saved without one) is a
	/// blank placeholder; the constructs' robot files (Robots/Constructs, where their metadata points) are written as the
	/// editor saved them: a block and a beam, and a motor driven by a right hand transmitter.
	/// </summary>
	static public class StreamingAssets
	{
		static public void Install()
		{
			System.Reflection.Assembly game = typeof(Lorbetor.SceneLoader).Assembly;
			System.DateTime built = File.GetLastWriteTimeUtc(game.Location);
			foreach (string resource in game.GetManifestResourceNames())
			{
				if (!resource.StartsWith("StreamingAssets/"))
					continue;
				// Strips the prefix, so a resource named "StreamingAssets/Robots/A" lands at
				// streamingAssetsPath/Robots/A. CreateDirectory does nothing for folders that
				// already exist.
				string path = Path.Combine(Application.streamingAssetsPath, resource.Substring("StreamingAssets/".Length));
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				using (Stream file = File.Create(path))
					game.GetManifestResourceStream(resource).CopyTo(file);
				// Set only after the file is closed, since writing to the file would stamp it with
				// the current time.
				File.SetLastWriteTimeUtc(path, built);
			}

			string robots = Path.Combine(Application.streamingAssetsPath, "Robots");
			Directory.CreateDirectory(robots);
			string preview = Path.Combine(robots, "Default_robot_preview.png");
			// An existing preview file is never overwritten.
			if (!File.Exists(preview))
				File.WriteAllBytes(preview, new Texture2D(4, 4).EncodeToPNG());

			string constructs = Path.Combine(robots, "Constructs");
			Directory.CreateDirectory(constructs);
			// The block keeps size zero; the beam sits 2 units along X with size (3,1,1).
			Serializer.WriteFile(Construct(("Block", Vector3.zero, Vector3Int.zero), ("Beam", new Vector3(2, 0, 0), new Vector3Int(3, 1, 1))), Path.Combine(constructs, "Pair." + IOUtil.RobotExt));
			// The motor is part 0, so Controlled binds it to the right hand's Up input with signal
			// 0.
			Serializer.WriteFile(Controlled(Construct(("DCMotor", Vector3.zero, Vector3Int.one)), TransmitterID.Right1, HandInputCode.Up, 0), Path.Combine(constructs, "Motor." + IOUtil.RobotExt));
		}

		/// <summary>A construct's robot, placed by its first part's first snap zone: the given parts at their positions, resized to the given size (zero if not resizable).</summary>
		static private RobotData Construct(params (string id, Vector3 position, Vector3Int size)[] parts)
		{
			RobotData data = new RobotData();
			foreach (var part in parts)
				data.parts.Add(new PartData() { hashId = InventoryMetadata.HashOf(part.id), position = part.position, resizerSize = part.size });
			data.placePart = 0;
			data.placeSnapZone = 0;
			return data;
		}

		/// <summary>The construct with its first part bound to a transmitter's input, sending it the given signal, as the controls tab binds it.</summary>
		static private RobotData Controlled(RobotData inData, TransmitterID inTransmitter, HandInputCode inInput, int inSignal)
		{
			ControllableData controllable = new ControllableData();
			// The signal links the transmitter's input, stored as its int value, to the signal
			// value. It is then attached to part 0, which must exist or the indexing throws.
			controllable.signals.Add(new SignalData(inTransmitter, (int) inInput, inSignal));
			((PartData) inData.parts[0]).controllable = controllable;
			TransmitterData transmitter = new TransmitterData(inTransmitter, string.Empty, false);
			// The transmitter gets an action for the same input code that the part's signal uses.
			transmitter.actions.Add(new TransmitterActionData((int) inInput, string.Empty, false));
			inData.transmitters.Add(transmitter);
			return inData;
		}
	}
}
