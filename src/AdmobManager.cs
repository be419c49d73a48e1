/*
 * Wraps the Google Mobile Ads SDK for one bottom banner, two interstitial slots and one
 * rewarded-video slot, reached through the lazily found Instance singleton. The first access to
 * Instance runs InitAds, which reads unit ids from BaseParam, initializes the SDK and starts a
 * load in every slot. Load failures reach shared handlers that match the sender to its slot and
 * flag it, and Update reloads a flagged slot after three seconds of unscaled time.
 * ShowInterstitial and ShowReward are coroutines that wait for a loaded slot, show it and wait for
 * its close flag, while per-slot times feed the elapsed-time queries.
 */
using UnityEngine;
using System.Collections;
using GoogleMobileAds.Api;
using System;

[DefaultExecutionOrder(-100)]
public class AdmobManager : BaseAds
{
	private static AdmobManager _instance = null;
	/// <summary>
	/// Finding the object, keeping it across scene loads and running InitAds happen together on the
	/// first access, so a caller that gets the instance through this property gets an initialized
	/// manager.
	/// </summary>
	public static AdmobManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<AdmobManager>();
				
				DontDestroyOnLoad(_instance.gameObject);
				_instance.InitAds();
			}
			
			return _instance;
		}
	}

	void Awake()
	{
		// Reading Instance here is what triggers initialization for the first manager found; any
		// other copy removes only this component, leaving its GameObject in place.
		if (Instance != null && Instance != this)
		{
			Destroy(this);
		}
	}

	// admob
	private string appId;
	private string adBannerUnitId;
	private string adInterstitialUnitId;
	private string adRewardUnitId;

	private bool boolBannerShow = false;
	private BannerView bannerView;
	private const int MAX_INTERSTITIAL = 2;
	/// <summary>
	/// The arrays below are indexed by slot, so index i of each interstitial array describes
	/// interstitialAds[i], and the reward arrays work the same way with MAX_REWARD.
	/// </summary>
	private InterstitialAd[] interstitialAds = new InterstitialAd[MAX_INTERSTITIAL];
	private const int MAX_REWARD = 1;
	private RewardBasedVideoAd[] rewardAds = new RewardBasedVideoAd[MAX_REWARD];

	/// <summary>
	/// Holds the callback given to the latest ShowReward for the slot, so the shared close and
	/// reward handlers can reach it.
	/// </summary>
	private AdsRewardCallback[] rewardAdsCallback = new AdsRewardCallback[MAX_REWARD];

	private bool[] isInterstitialClosed = new bool[MAX_INTERSTITIAL];
	private bool[] isRewardClosed = new bool[MAX_REWARD];
	private bool[] isRewarded = new bool[MAX_REWARD];

	private bool isBannerLoadFailed = false;
	private bool[] isInterstitialLoadFailed = new bool[MAX_INTERSTITIAL];
	private bool[] isRewardLoadFailed = new bool[MAX_REWARD];
	private const float RELOAD_INTERVAL = 3.0f;

	private float[] interstitialReloadCnt = new float[MAX_INTERSTITIAL];
	private float[] rewardReloadCnt = new float[MAX_REWARD];
	/// <summary>
	/// A negative time means never, and the GetTimeElpased methods then report a full day, 86400
	/// seconds.
	/// </summary>
	private float bannerLastClickTime = -1.0f;
	private float[] interstitialLastWatchTime = new float[MAX_INTERSTITIAL];
	private float[] rewardLastWatchTime = new float[MAX_REWARD];
	
	// init
	protected override void InitAds()
	{
		// Must run first: it sets isBoolUseAds, and each Reload method returns at once while that
		// flag is false.
		base.InitAds();

		appId = BaseParam.Instance.GetString("ADMOB_ANDROID_APP_ID");
		adBannerUnitId = BaseParam.Instance.GetString("ADMOB_ANDROID_BANNER_ID");
		adInterstitialUnitId = BaseParam.Instance.GetString("ADMOB_ANDROID_INTERSTITIAL_ID");
		adRewardUnitId = BaseParam.Instance.GetString("ADMOB_ANDROID_REWARD_ID");

		MobileAds.Initialize(appId);

		ReloadBanner();
		// for
		for (int i = 0; i < MAX_INTERSTITIAL; ++ i)
			ReloadInterstitial (ref interstitialAds [i]);
		// ^ for

		// for
		for (int i = 0; i < MAX_REWARD; ++i)
			ReloadReward (ref rewardAds [i]);
		// ^ for

		bannerLastClickTime = -1.0f;
		boolBannerShow = false;

		for (int i = 0; i < MAX_INTERSTITIAL; ++i)
			interstitialLastWatchTime [i] = -1.0f;

		for (int i = 0; i < MAX_REWARD; ++i)
			rewardLastWatchTime [i] = -1.0f;
	}

	protected virtual void Update()
	{
		if (_instance == null)
			return;
		// A frame lasting a second or more skips the whole retry pass, so one long gap does not
		// count toward the reload delay.
		if (Time.unscaledDeltaTime >= 1.0f)
			return;

		for (int i = 0; i < MAX_INTERSTITIAL; ++i)
		{
			if (isInterstitialLoadFailed [i])
			{
				// Example: at about 0.0167 s per frame the counter passes 3.0 after roughly 180
				// frames; the slot is then rebuilt and its flag cleared, so a new failure starts
				// the wait again.
				if (interstitialReloadCnt [i] >= RELOAD_INTERVAL)
				{
					ReloadInterstitial (ref interstitialAds [i]);
					interstitialReloadCnt [i] = 0.0f;
					isInterstitialLoadFailed [i] = false;
				}
				else
				{
					interstitialReloadCnt [i] += Time.unscaledDeltaTime;
				}
			}
		}
		
		// for
		for (int i = 0; i < MAX_REWARD; ++i)
		{
			if(isRewardLoadFailed[i])
			{
				if(rewardReloadCnt[i] >= RELOAD_INTERVAL)
				{
					ReloadReward(ref rewardAds[i]);
					rewardReloadCnt[i] = 0.0f;
					isRewardLoadFailed[i] = false;
				}
				else
				{
					rewardReloadCnt[i] += Time.unscaledDeltaTime;
				}
			}
		}
		// ^ for
	}

	// show banner
	public void ShowBanner()
	{
		// A missing or failed banner is rebuilt before showing, and the new one may still be
		// loading.
		if (bannerView == null || isBannerLoadFailed)
			ReloadBanner();
		if (bannerView != null)
		{
			// The banner is made visible only once the seconds since its last click reach the
			// ADMOB_BANNER_CLICK_INTERVAL parameter, yet boolBannerShow is set either way, so
			// IsBannerShow reports the request rather than visibility.
			if(GetTimeElpasedClickBanner() >= BaseParam.Instance.GetInt("ADMOB_BANNER_CLICK_INTERVAL"))
				bannerView.Show();
			boolBannerShow = true;
		}
	}
	
	// show interstitial
	public override IEnumerator ShowInterstitial(AdsInterstitialCallback callback = null, bool isSaveLastTime = true)
	{
		#region check interstitialAds loaded			-			wait
		var isLoaded = false;
		int id = -1;

		// Polls every half second of real time, unaffected by Time.timeScale, and takes the
		// lowest-index loaded slot; the coroutine keeps waiting for as long as nothing loads.
		while (!isLoaded)
		{
			// for
			for (int i = 0; i < MAX_INTERSTITIAL; ++ i)
			{
				if (interstitialAds [i] == null)
					continue;
				if (interstitialAds [i].IsLoaded())
				{
					isLoaded = true;
					id = i;
					break;
				}
			}
			// ^ for
			if (!isLoaded)
				yield return new WaitForSecondsRealtime(0.5f);
		}
		#endregion						- interstitialAds loaded

		if (isLoaded)
		{
			isInterstitialClosed [id] = false;
			// The handler is attached to this ad object, and ReloadInterstitial then puts a new
			// object in the slot. When isSaveLastTime is false the watch time is left unchanged,
			// so GetTimeElpasedInterstitial ignores this showing.
			interstitialAds[id].OnAdClosed += (object sender, EventArgs args) =>
			{
				isInterstitialClosed [id] = true;
				if (isSaveLastTime)
				{
					interstitialLastWatchTime [id] = Time.realtimeSinceStartup;
				}
				ReloadInterstitial (ref interstitialAds [id]);

				if (callback != null)
				{
					callback(this, InterstitialResponseCode.Closed);
				}
			};

			if (callback != null)
				callback(this, InterstitialResponseCode.Begin);

			// Begin reaches the caller one frame before Show is called.
			yield return null;

			interstitialAds [id].Show();
		}

		// The coroutine ends only after the close handler sets this slot's flag.
		while (!(isInterstitialClosed[id]))
		{
			yield return null;
		}
	}

	// show reward
	public override IEnumerator ShowReward(AdsRewardCallback callback = null)
	{
		#region check rewardAds loaded			-			wait
		var isLoaded = false;
		int id = -1;
		
		while (!isLoaded)
		{
			// for
			for (int i = 0; i < MAX_REWARD; ++ i)
			{
				if (rewardAds [i] == null)
					continue;
				if (rewardAds [i].IsLoaded())
				{
					isLoaded = true;
					id = i;
					break;
				}
			}
			// ^ for
			if (!isLoaded)
				yield return new WaitForSecondsRealtime(0.5f);
		}
		#endregion						- rewardAds loaded

		// Stored before showing so the close and reward handlers, which serve every slot, can
		// deliver Closed and Rewarded to this caller.
		rewardAdsCallback[id] = callback;

		if (isLoaded)
		{
			isRewardClosed [id] = false;
			isRewarded[id] = false;

			if (callback != null)
				callback(this, RewardResponseCode.Begin);

			yield return null;

			rewardAds [id].Show ();
		}

		while (!(isRewardClosed[id]))
		{
			yield return null;
		}
		
		// The last value yielded is whether the reward event fired, so a caller stepping the
		// enumerator can read it from Current.
		yield return isRewarded[id];
	}

	// hide banner
	public void HideBanner()
	{
		boolBannerShow = false;
		if (bannerView != null)
			bannerView.Hide();
	}

	// destroy banner
	private void DestroyBanner()
	{
		if (bannerView != null)
		{
			bannerView.Destroy();
		}
		bannerView = null;
	}

	// reload banner
	private void ReloadBanner()
	{
		if (!isBoolUseAds)
			return;

		// banner
		if (bannerView != null)
		{
			bannerView.Hide();
			bannerView.Destroy();
		}
		// A fresh banner replaces the old one on every reload; handlers are attached before LoadAd.
		bannerView = new BannerView(adBannerUnitId, AdSize.Banner, AdPosition.Bottom);
		isBannerLoadFailed = false;
		// Called when an ad request has successfully loaded.
		bannerView.OnAdLoaded += HandleAdLoaded;
		// Called when an ad request failed to load.
		bannerView.OnAdFailedToLoad += HandleAdFailedToLoad;
		// Called when an ad is clicked.
		bannerView.OnAdOpening += HandleBannerAdOpening;
		bannerView.LoadAd(CreateAdRequest());
	}

	private void ReloadInterstitial(ref InterstitialAd ad)
	{
		if (!isBoolUseAds)
		{
			return;
		}

		// - interstitialAds
		// destroy interstitialAds
		if (ad != null)
		{
			ad.Destroy();
		}

		// recreate interstitialAds
		ad = new InterstitialAd(adInterstitialUnitId);
		// Only load events are wired here; the new object carries no OnAdClosed handler until
		// ShowInterstitial adds one.
		ad.OnAdLoaded += HandleAdLoaded;
		ad.OnAdFailedToLoad += HandleAdFailedToLoad;

		// load interstitialAds
		ad.LoadAd (CreateAdRequest());
		// ^ - interstitialAds
	}

	void HandleBannerAdOpening (object sender, EventArgs e)
	{
		// Recording the click time starts the interval that ShowBanner checks before making the
		// banner visible again.
		bannerLastClickTime = Time.realtimeSinceStartup;
		HideBanner();
	}

	private void ReloadReward(ref RewardBasedVideoAd ad)
	{
		if (!isBoolUseAds)
			return;

		// - rewardAds
		if (ad == null)
		{
			// Handlers are attached only when the slot is empty, so later reloads reuse the same
			// object without adding handlers twice.
			ad = RewardBasedVideoAd.Instance;
			ad.OnAdLoaded += HandleAdLoaded;
			ad.OnAdClosed += HandleRewardOnAdClosed;
			ad.OnAdRewarded += HandleRewardOnAdRewarded;
			ad.OnAdFailedToLoad += HandleAdFailedToLoad;
		}
		ad.LoadAd (CreateAdRequest(), adRewardUnitId);
	}

	private AdRequest CreateAdRequest()
	{
		var builder = new AdRequest.Builder();
		var testDeviceIds = new string[]
		{
			"EB32D0062E282793E2E7E03C3EA4DDAF",
			"DFEA32F7D8ABBF1DE30F0BA83B72ABDA",
			"5FAC672128A230AD7B98184BD788889C",
			"6928279F1146A80483CC2CD6FD468A7A",
		};
		foreach(var testDeviceId in testDeviceIds)
		{
			builder.AddTestDevice(testDeviceId);
		}
		return builder.Build();
	}

	private void HandleAdFailedToLoad(object sender, AdFailedToLoadEventArgs e)
	{
		// The sender is matched to its slot with Equals, and the counter is reset so Update waits
		// the full RELOAD_INTERVAL before retrying.
		if (sender is InterstitialAd)
		{
			InterstitialAd ad = sender as InterstitialAd;
			for (int i = 0; i < MAX_INTERSTITIAL; ++ i)
			{
				if (interstitialAds [i] == null)
					continue;
				if (interstitialAds [i].Equals (ad))
				{
					isInterstitialLoadFailed [i] = true;
					interstitialReloadCnt [i] = 0.0f;
					break;
				}
			}
		}
		else if (sender is RewardBasedVideoAd)
		{
			RewardBasedVideoAd ad = sender as RewardBasedVideoAd;
			for (int i = 0; i < MAX_REWARD; ++ i)
			{
				if (rewardAds [i] == null)
					continue;
				if (rewardAds [i].Equals (ad))
				{
					isRewardLoadFailed [i] = true;
					rewardReloadCnt [i] = 0.0f;
				}
			}
		}
		// A failed banner is loaded again at the next ShowBanner.
		else if (sender == bannerView)
		{
			isBannerLoadFailed = true;
		}
	}

	private void HandleAdLoaded(object sender, EventArgs args)
	{
	}

	private void HandleRewardOnAdClosed(object sender, EventArgs args)
	{
		// Setting the closed flag lets the waiting ShowReward finish; Closed is sent before the
		// reload starts the next load.
		RewardBasedVideoAd ad = sender as RewardBasedVideoAd;
		for (int i = 0; i < MAX_REWARD; ++i)
		{
			if (rewardAds [i] == null)
				continue;
			if (rewardAds [i].Equals (ad))
			{
				isRewardClosed[i] = true;
				if (rewardAdsCallback [i] != null)
				{
					rewardAdsCallback [i] (this, RewardResponseCode.Closed);
				}
				ReloadReward (ref rewardAds [i]);
				break;
			}
		}
	}

	private void HandleRewardOnAdRewarded(object sender, EventArgs args)
	{
		RewardBasedVideoAd ad = sender as RewardBasedVideoAd;
		for (int i = 0; i < MAX_REWARD; ++i)
		{
			if (rewardAds [i] == null)
				continue;
			if (rewardAds [i].Equals (ad))
			{
				isRewarded[i] = true;
				// The watch time is recorded when the reward event fires, not on close, so
				// GetTimeElpasedReward counts from the last granted reward.
				rewardLastWatchTime [i] = Time.realtimeSinceStartup;

				if (rewardAdsCallback [i] != null)
				{
					rewardAdsCallback [i] (this, RewardResponseCode.Rewarded);
				}
				break;
			}
		}
	}

	public override float GetTimeElpasedInterstitial()
	{
		// Returns the smallest elapsed time among slots with a recorded watch: watches at 100 s
		// and 250 s with now at 300 s give 200 and 50, so 50.
		float e = -1.0f;
		for (int i = 0; i < MAX_INTERSTITIAL; ++i)
		{
			if (interstitialLastWatchTime [i] >= 0.0f)
			{
				var t = Time.realtimeSinceStartup - interstitialLastWatchTime [i];
				e = e >= 0.0f ? Math.Min(e, t) : t;
			}
		}
		if (e == -1.0f)
			return 24 * 60 * 60;
		return e;
	}

	public override float GetTimeElpasedReward()
	{
		float e = -1.0f;
		for (int i = 0; i < MAX_REWARD; ++ i)
		{
			if (rewardLastWatchTime [i] >= 0.0f)
			{
				var t = Time.realtimeSinceStartup - rewardLastWatchTime [i];
				e = e >= 0.0f ? Math.Min(e, t) : t;
			}
		}
		if (e == -1.0f)
			return 24 * 60 * 60;
		return e;
	}

	public float GetTimeElpasedClickBanner()
	{
		// Same shape with a single time, so the result is now minus the last click, or 86400 if
		// the banner was never clicked.
		float e = -1.0f;
		if (bannerLastClickTime >= 0.0f)
		{
			var t = Time.realtimeSinceStartup - bannerLastClickTime;
			e = e >= 0.0f ? Math.Min(e, t) : t;
		}
		if (e == -1.0f)
			return 24 * 60 * 60;
		return e;
	}

	public bool IsBannerShow()
	{
		return boolBannerShow;
	}

	/// <summary>
	/// True as soon as any slot holds a loaded ad, the same condition ShowInterstitial waits for.
	/// </summary>
	public bool IsLoadedInterstitial()
	{
		for (int i = 0; i < MAX_INTERSTITIAL; ++i)
		{
			if (interstitialAds [i] == null)
				continue;
			if (interstitialAds [i].IsLoaded())
				return true;
		}
		return false;
	}

	public bool IsLoadedReward()
	{
		for (int i = 0; i < MAX_REWARD; ++i)
		{
			if (rewardAds [i] == null)
				continue;
			if (rewardAds [i].IsLoaded())
				return true;
		}
		return false;
	}
}
