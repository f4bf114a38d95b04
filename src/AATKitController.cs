/*
 * Drives ads through AATKitBinding as one instance kept across scene loads. Start reads the SDK
 * version, initializes once with this object's name, creates a fullscreen interstitial and a
 * rewarded-video placement, starts auto-reload on both, and schedules a repeating interstitial
 * timer. The SDK event methods set or clear a loaded flag for each placement by matching its name,
 * and showInsterstitial reads the interstitial flag. Callers set videoAction before
 * showRewardVideo, and OnUserEarnedIncentive applies that action through GameScript.
 */
using UnityEngine;

public class AATKitController : MonoBehaviour
{
	#region Singleton
	/// <summary>
	/// Returns the instance Awake stored, or null if no Awake has run yet.
	/// </summary>
	public static AATKitController i() //Get Instance
	{
		return _instance;
	}
	
	private void Awake()
	{
		// A copy made by loading its scene again goes at once, so the SDK is set up only once.
		if (_instance != null && _instance != this)
		{
			Destroy(gameObject);
			return;
		}
		if (!DontDestroyCalled)
		{
			DontDestroyCalled = true;
			DontDestroyOnLoad(this);
			_instance = this;
		}
	}	
	/// <summary>
	/// An instance field, so it starts false on every new object and only stops one object from
	/// re-registering itself.
	/// </summary>
	private bool DontDestroyCalled;
	#endregion
	
	
	// Replace these with YOUR Placement names with Sponsorpay support team
	const string interstitialId = "Santas_Interstitial_Android"; 
	const string videoRewardId = "SV_Reward_Video_Android"; // used SV test placement for video reward.
	private bool initialized = false;
	private static AATKitController _instance;
	
	// Ad state
	private bool _isInterstitialLoaded = false;
	public bool isInterstitialLoaded
	{get{ return _isInterstitialLoaded;}set{_isInterstitialLoaded = value;}}
	public enum Video_Actions	{AddOneStar, FinishTask, CompleteQuest , FinishTappableStatus,ReclaimToy, none};
	public Video_Actions videoAction = Video_Actions.none;
	
	#region Insterstitial
	/// <summary>
	/// Reschedules itself on every call, shown or not, so interstitial attempts repeat every
	/// nextAdDelay seconds: by default at 180s, 600s, 1020s and so on. The loaded flag is not
	/// cleared here but by the SDK events.
	/// </summary>
	public void showInsterstitial()
	{
		Debug.Log ("showInsterstitial: AATKitBinding");
		if (initialized)
		{
			if (isInterstitialLoaded)
			{
				AATKitBinding.ShowPlacement (interstitialId);
				Debug.Log ("showInsterstitial: Santas_Interstitial_Android");
			}
			else Debug.Log ("showInsterstitial: Insterstitial not loaded");
		}
		Invoke("showInsterstitial",nextAdDelay);
	}
	#endregion
	
	#region Rewared video
	private bool _isRewardedVideoLoaded = false;
	public bool isRewardedVideoLoaded
	{get{ return _isRewardedVideoLoaded;}set{_isRewardedVideoLoaded = value;}}
	
	
	/// <summary>
	/// Does not check isRewardedVideoLoaded; what the player gets depends on videoAction being set
	/// before this call.
	/// </summary>
	public void showRewardVideo(){
		Debug.Log ("showRewardVideo: SV_Reward_Video_Android");
		AATKitBinding.ShowPlacement (videoRewardId);
	
	}
	#endregion
	
	private string version = "unknown";
	void Start ()
	{
		
		
		version = AATKitBinding.GetVersion();
		Debug.Log( "AATKitBinding version: " + version );

				// Initialize AATKit (Only ONCE per initialization)
		if( !initialized ) 
		{
			initialized = true;
			
			AATKitBinding.Init( name );
			
			// Create any placements here. Placements are strongly typed.
			AATKitBinding.CreatePlacement( interstitialId, AATKitBinding.PlacementSize.Fullscreen ); 
			AATKitBinding.CreatePlacement( videoRewardId, AATKitBinding.PlacementSize.Fullscreen );
			
			// Start a placement that Reloads itself every X amount of seconds.
			Debug.Log("interstitialId: Santas_Interstitial_Android");
			AATKitBinding.StartPlacementAutoReload( interstitialId ); 
			Debug.Log("videoRewardId: SV_Reward_Video_Android");
			AATKitBinding.StartPlacementAutoReload( videoRewardId );
		}
		
		
		// Must run before the Invoke below, which reads firstAdDelay at scheduling time; debug
		// mode gives a first attempt at 30s and then one every 60s.
		if (GLOBAL.DEBUGMODE) {
			firstAdDelay = 30f;
			nextAdDelay = 60f;
		}
		
		if(initialized) Invoke("showInsterstitial",firstAdDelay);
	}
	
	/// <summary>
	/// Delays in seconds for the first and each later interstitial attempt.
	/// </summary>
	private float firstAdDelay = 180f;
	private float nextAdDelay = 420f;
	private int testID = 519;
	
	#region event code
	/// <summary>
	/// Names other than the two placements are only logged.
	/// </summary>
	public void OnHaveAd( string placementName )
	{
		if (placementName == interstitialId) {
			isInterstitialLoaded = true;
		}else if(placementName == videoRewardId){
			isRewardedVideoLoaded = true;
		}
		Debug.Log( "onHaveAd event: " + placementName );
	}

	/// <summary>
	/// A cleared flag makes showInsterstitial skip the next show and just log.
	/// </summary>
	public void OnNoAd( string placementName )
	{
		if (placementName == interstitialId) {
			isInterstitialLoaded = false;
		}else if(placementName == videoRewardId){
			isRewardedVideoLoaded = false;
		}
	}
		

	public void OnPauseForAd( string placementName )
	{
		
		
	}

	public void OnResumeAfterAd( string placementName )
	{
		
		
	}

	/// <summary>
	/// Clears the flag when a show finds nothing to display.
	/// </summary>
	public void OnShowingEmpty( string placementName )
	{
		if (placementName == interstitialId) {
			isInterstitialLoaded = false;
		}else if(placementName == videoRewardId){
			isRewardedVideoLoaded = false;
		}
		Debug.Log( "onShowingEmpty event: " + placementName );
	}

	public void OnUserEarnedIncentive( string placementName )
	{
		Debug.Log( "OnUserEarnedIncentive event: " + placementName );	
		if (placementName == interstitialId) {
			isInterstitialLoaded = false;
		}else if (placementName == videoRewardId) {
			isRewardedVideoLoaded = false;
			// videoAction is not reset to none here, so a later reward repeats the same action
			// unless the caller changes it; none does nothing.
			switch (videoAction){
			case Video_Actions.AddOneStar:
				GameScript.i().m_SaveData.m_stars += 1;
				Debug.Log ("OnUserEarnedIncentive: m_SaveData.m_stars += 1");
				break;
			case Video_Actions.FinishTask:
				GameScript.i().village.menuRt.finishTask();
				Debug.Log ("OnUserEarnedIncentive: finishBuilding");
				break;
			case Video_Actions.CompleteQuest:
				GameScript.i().village.menuRt.completeQuest();
				Debug.Log ("OnUserEarnedIncentive: completeQuest");
				break;
			case Video_Actions.FinishTappableStatus:
				GameScript.i().village.menuRt.finishTappableStatus();
				Debug.Log ("OnUserEarnedIncentive: finishTappableStatus");
				break;
			case Video_Actions.ReclaimToy:
				GameScript.i().village.menuRt.reclaimToys(true);
				Debug.Log ("OnUserEarnedIncentive: reclaimToys");
				break;
			}
		}
		Debug.Log( "onUserEarnedIncentive event: " + placementName );
	}
	public void OnOrientationChange( string orientation )
	{
	
	}
	#endregion
}
