/*
 * Wraps Unity Ads for a single rewarded-video placement. Initialize must run first: showing checks
 * Advertisement.isInitialized and only logs a warning if it is not set. Callers can poll
 * IsRewardedVideoAvailable and pass a callback that receives the ShowResult.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;

public class AdsController : MonoBehaviour, IController
{
	[SerializeField] 
	private bool _testMode;
	
	private const string GameId = "YOUR_UNITY_ADS_GAME_ID";

	/// <summary>
	/// Maps each placement enum value to the placement id string passed to Unity Ads.
	/// </summary>
	private readonly Dictionary<PlacementName, string> _placements;

	public AdsController()
	{
		_testMode = true;
		_placements = new Dictionary<PlacementName, string>
		{
			{PlacementName.RewardedVideo, "rewardedVideo"}
		};
	}

	/// <summary>
	/// &amp;&amp; binds tighter than ||, so in test mode this reports available without asking the
	/// SDK.
	/// </summary>
	public bool IsRewardedVideoAvailable => _testMode || Advertisement.isInitialized && Advertisement.IsReady(_placements[PlacementName.RewardedVideo]);
	
	public void ShowRewardedVideo(Action<ShowResult> callback)
	{
		if (Advertisement.isInitialized)
		{
			ShowOptions options = new ShowOptions { resultCallback = callback };
			Advertisement.Show(_placements[PlacementName.RewardedVideo], options);
		}
		else
		{
			Debug.LogWarning("Unity Ads are not initialized.");
		}
	}

	#region Controller inheritance.
	
	public void Initialize() { Advertisement.Initialize(GameId, _testMode); }
	public void OnLevelLoad() {	/*Nothing to do.*/ }
	public void EnableController() { /*Nothing to do.*/ }
	public void DisableController() { /*Nothing to do.*/ }
	public Type ControllerType => typeof(AdsController);
	
	#endregion
	
	public enum PlacementName
	{
		RewardedVideo
	}
}
