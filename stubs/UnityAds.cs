// Stand-in for Unity Ads (an ad service): no ad is shown; Show answers with the result the host sets,
// Finished unless set.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions { public Action<ShowResult> resultCallback; }

	public static class Advertisement
	{
		internal static ShowResult Result = ShowResult.Finished;
		public static bool isInitialized { get; private set; }
		internal static void Reset()
		{
			isInitialized = false;
			Result = ShowResult.Finished;
		}
		public static void Initialize(string gameId, bool testMode) => isInitialized = true;
		public static bool IsReady(string placementId) => isInitialized;
		public static void Show(string placementId, ShowOptions options) => options?.resultCallback?.Invoke(Result);
	}
}
