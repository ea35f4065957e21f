/*
 * Shared definitions for the Command Server protocol: the command codes, the request and response
 * records exchanged with it, and the actions a matched blockable URL can choose.
 */
namespace BlockADCommon
{
	// -- command information for the Command Server

	public enum BlockADCommandType
	{
		/// <summary>
		/// Codes start at 1, so each later member takes the next integer, through bacShutdown as 9.
		/// </summary>
		bacGetHistory = 1,
		bacReloadConfig,
		bacGetStats,
		bacSendHistory,
		bacEnableDisable,
		bacRegisterToolbar,
		bacUnregisterToolbar,
		bacAllowAds,
		bacShutdown
	}


	public struct BlockADCommandRequest
	{
		public int							iRequestSize;
		public int							iCommand;
		public int							hwndData;
		public string						sRequestData;
	}


	public struct BlockADCommandResponse
	{
		public int							iResponseSize;
		public string						sResponseData;
	}

	public enum BlockableDownloadType
	{
		ContinueSearching		= 0,
		DoNotBlock				= 1,
		ReturnEmptyJScript		= 2,
		ReturnBlockedIFrameAd	= 3,
		Return404				= 4,
		ReplaceScript			= 5,
		ReplaceGIF				= 6,
		ReplaceJPG				= 7,
		ReplaceSWF				= 8,
		ReplaceBasedOnHeader	= 9,
		RedirectFromParameter	= 10
	}
}
