// Stand-in for the Facebook SDK (a sign-in and analytics service): Init marks it initialized and calls
// back; events are written to the log.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
	public static class FB
	{
		public static bool IsInitialized { get; private set; }
		internal static void Reset() => IsInitialized = false;

		public static void Init(Action onInitComplete = null)
		{
			IsInitialized = true;
			onInitComplete?.Invoke();
		}

		public static void ActivateApp() { }

		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null) =>
			Debug.Log($"FB event: {logEvent}" + (parameters == null ? "" : " {" + string.Join(", ", parameters.Select(p => $"{p.Key}: {p.Value}")) + "}"));
	}
}
