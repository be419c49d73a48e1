// Stand-in for the Google Mobile Ads Unity plugin (GoogleMobileAds.Api): only what src/AdmobManager.cs
// calls, with no network. A load completes inside LoadAd: it succeeds after MobileAds.Initialize with a
// non-empty ad unit id unless MobileAds.NoFill is set. Show plays a loaded ad through at once: opening,
// the reward (reward video only), closed. A banner opens when BannerView.Current.Click() taps it.
using System;

namespace GoogleMobileAds.Api
{
	public static class MobileAds
	{
		/// <summary>Set by a test or the start program: every load fails with "No fill".</summary>
		public static bool NoFill;
		public static string AppId { get; private set; }
		public static bool IsInitialized { get; private set; }

		public static void Initialize(string appId)
		{
			AppId = appId;
			IsInitialized = true;
		}
	}

	public class AdRequest
	{
		public class Builder
		{
			readonly AdRequest request = new AdRequest();

			public Builder AddTestDevice(string deviceId) => this;

			public AdRequest Build() => request;
		}
	}

	public class AdSize
	{
		public static readonly AdSize Banner = new AdSize();
	}

	public enum AdPosition
	{
		Bottom,
	}

	public class AdFailedToLoadEventArgs : EventArgs
	{
	}

	/// <summary>
	/// What the three kinds of ad share here (not a type of the real plugin).
	/// </summary>
	public abstract class AdBase
	{
		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdOpening;
		public string AdUnitId { get; protected set; }
		bool loaded;

		public bool IsLoaded() => loaded;

		protected void Load(AdRequest request)
		{
			if (request == null)
				throw new ArgumentNullException(nameof(request));
			loaded = MobileAds.IsInitialized && !string.IsNullOrEmpty(AdUnitId) && !MobileAds.NoFill;
			if (loaded)
				OnAdLoaded?.Invoke(this, EventArgs.Empty);
			else
				OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs());
		}

		/// <summary>Raises OnAdOpening; an interstitial or reward video is used up by it.</summary>
		protected bool Open(bool useUp)
		{
			if (!loaded)
				return false;
			loaded = !useUp;
			OnAdOpening?.Invoke(this, EventArgs.Empty);
			return true;
		}

		public virtual void Destroy() => loaded = false;
	}

	public class BannerView : AdBase
	{
		/// <summary>The newest banner not destroyed, for the start program or a test to tap.</summary>
		public static BannerView Current { get; private set; }
		public bool IsShown { get; private set; }

		public BannerView(string adUnitId, AdSize adSize, AdPosition position)
		{
			AdUnitId = adUnitId;
			Current = this;
		}

		public void LoadAd(AdRequest request) => Load(request);
		public void Show() => IsShown = true;
		public void Hide() => IsShown = false;

		public override void Destroy()
		{
			base.Destroy();
			IsShown = false;
			if (Current == this)
				Current = null;
		}

		/// <summary>The viewer taps the banner: a shown, loaded one raises OnAdOpening.</summary>
		public bool Click() => IsShown && Open(false);
	}

	public class InterstitialAd : AdBase
	{
		public event EventHandler<EventArgs> OnAdClosed;

		public InterstitialAd(string adUnitId)
		{
			AdUnitId = adUnitId;
		}

		public void LoadAd(AdRequest request) => Load(request);

		public void Show()
		{
			if (Open(true))
				OnAdClosed?.Invoke(this, EventArgs.Empty);
		}
	}

	public class RewardBasedVideoAd : AdBase
	{
		public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();
		public event EventHandler<EventArgs> OnAdRewarded;
		public event EventHandler<EventArgs> OnAdClosed;

		RewardBasedVideoAd()
		{
		}

		public void LoadAd(AdRequest request, string adUnitId)
		{
			AdUnitId = adUnitId;
			Load(request);
		}

		public void Show()
		{
			if (!Open(true))
				return;
			OnAdRewarded?.Invoke(this, EventArgs.Empty);
			OnAdClosed?.Invoke(this, EventArgs.Empty);
		}
	}
}
