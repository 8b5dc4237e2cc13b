// Stand-in of Steamworks.NET for running Lorbetor off the engine: a Steam client that is not running, so the overlay opens nothing.
namespace Steamworks
{
	public enum EResult
	{
		k_EResultNone = 0, k_EResultOK = 1, k_EResultFail = 2, k_EResultNoConnection = 3, k_EResultAccessDenied = 15, k_EResultTimeout = 16,
		k_EResultServiceUnavailable = 20, k_EResultPending = 22, k_EResultLimitExceeded = 25, k_EResultFileNotFound = 9,
		k_EResultIPBanned = 105, k_EResultRegionLocked = 94, k_EResultParentalControlRestricted = 95, k_EResultGSOwnerDenied = 103
	}

	/// <summary>The client's API: it starts only where a Steam client runs, and none runs here.</summary>
	public static class SteamAPI
	{
		public static bool Init()
		{
			// Always false here, while Steamworks.NET's Init returns true where a Steam client is
			// running.
			return false;
		}
	}

	public struct CSteamID
	{
		public ulong m_SteamID;
	}

	/// <summary>The user logged in to the client: none, with no client running.</summary>
	public static class SteamUser
	{
		public static CSteamID GetSteamID()
		{
			return new CSteamID();
		}
	}

	public static class SteamFriends
	{
		public static string GetPersonaName()
		{
			return string.Empty;
		}

		public static void ActivateGameOverlayToWebPage(string pchURL)
		{
			UnityEngine.Debug.LogWarning("Steam is not running: cannot open " + pchURL);
		}
	}
}
