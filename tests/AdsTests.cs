/*
 * Tests AdmobManager's ad loading, showing and retry timing, and AndroidUtil's device answers.
 * Every ad test loads stage 1 through Ads, which sets MobileAds.NoFill first so that the loads
 * made during the stage load fail or succeed. Results are read through typed Play.Do commands and
 * through reflection on private fields and methods. Device rewrites the AndroidDevice values and
 * clears AndroidUtil's private static fields. Tests that change NoFill, android_id or device
 * settings restore them in finally blocks, because these values are static and shared by the tests
 * that run after them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using GoogleMobileAds.Api;
using UnityEngine;
using Xunit;
using Code = BaseAds.InterstitialResponseCode;
using Reward = BaseAds.RewardResponseCode;

public class AdsTests
{
	/// <summary>
	/// NoFill must be set before Play.Stage, because the stage load is what starts the first ad
	/// requests.
	/// </summary>
	static AdmobManager Ads(bool noFill = false)
	{
		MobileAds.NoFill = noFill;
		Play.Stage(1);
		return AdmobManager.Instance;
	}

	static void Device(int api, string storage, bool granted)
	{
		AndroidDevice.SDK_INT = api;
		AndroidDevice.externalStorageState = storage;
		AndroidDevice.grantedPermissions.Clear();
		if (granted)
			AndroidDevice.grantedPermissions.Add("android.permission.WRITE_EXTERNAL_STORAGE");
		// Puts the listed private statics back to empty: int fields to 0 and all others to null.
		// The assertions below see each new device setting only after this reset.
		foreach (var f in new[] { "_apiLevel", "_targetSdkVersion", "_internalFilesPath", "_internalCachePath", "_externalFilesPath", "_externalCachePath" })
		{
			var field = typeof(AndroidUtil).GetField(f, BindingFlags.NonPublic | BindingFlags.Static);
			field.SetValue(null, field.FieldType == typeof(int) ? 0 : null);
		}
	}

	[Fact]
	public void InstanceIsTheLayoutsObjectKeptAcrossLoadsWithItsAdsLoaded()
	{
		var ads = Ads();
		var banner = BannerView.Current;
		string Id(string kind) => BaseParam.Instance.GetString("ADMOB_ANDROID_" + kind + "_ID");
		Assert.Equal("AdmobManager", ads.name);
		Assert.Equal(Id("APP"), MobileAds.AppId);
		Assert.Equal(Id("BANNER"), banner.AdUnitId);
		Assert.True(banner.IsLoaded());
		// The two interstitial slots are a private array, so they are read by reflection.
		var slots = (InterstitialAd[])typeof(AdmobManager).GetField("interstitialAds", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ads);
		Assert.Equal(2, slots.Length);
		Assert.All(slots, ad => Assert.True(ad.IsLoaded() && ad.AdUnitId == Id("INTERSTITIAL")));
		Assert.Equal(Id("REWARD"), RewardBasedVideoAd.Instance.AdUnitId);
		Assert.True(ads.IsLoadedReward());
		Play.Do("boss 2");
		Assert.Same(ads, AdmobManager.Instance);
		// UnityEngine.Object converts to true only while the object is not destroyed, so this
		// shows the manager survived the scene change to boss 2.
		Assert.True(ads);
		Assert.Same(banner, BannerView.Current);
	}

	[Fact]
	public void BannerShowsAndHides()
	{
		Ads();
		Assert.Equal("banner shown: True", Play.Do("ad banner"));
		Assert.Equal("banner shown: False", Play.Do("ad hide"));
		// Hiding after the private DestroyBanner runs must still answer False rather than fail.
		typeof(AdmobManager).GetMethod("DestroyBanner", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(AdmobManager.Instance, null);
		Assert.Equal("banner shown: False", Play.Do("ad hide"));
	}

	[Fact]
	public void BannerStaysHiddenForTheClickIntervalAfterAClick()
	{
		Ads();
		Play.Do("ad banner");
		Assert.True(BannerView.Current.Click());
		Assert.False(BannerView.Current.IsShown);
		// Together with the next wait, this puts the end of the click interval after 59 seconds
		// and no later than 60.1 seconds from the click.
		Play.Do("wait 59");
		Assert.Equal("banner shown: False", Play.Do("ad banner"));
		Play.Do("wait 1.1");
		Assert.Equal("banner shown: True", Play.Do("ad banner"));
	}

	[Fact]
	public void InterstitialWaitsForALoadCallsBackAndTimesFromItsClose()
	{
		var codes = new List<Code>();
		try
		{
			var ads = Ads(true);
			ads.StartCoroutine(ads.ShowInterstitial((s, c) => codes.Add(c)));
			Play.Do("wait 1");
			Assert.Empty(codes);
			// With no interstitial closed yet, the elapsed time reads as one day in seconds: 24 *
			// 60 * 60 = 86400.
			Assert.Equal(24 * 60 * 60, ads.GetTimeElpasedInterstitial());
			MobileAds.NoFill = false;
			Play.Do("wait 3");
			Assert.Equal(new[] { Code.Begin, Code.Closed }, codes);
			var since = ads.GetTimeElpasedInterstitial();
			// The timer restarts at the close, so only a fraction of a second has passed. Two more
			// seconds then add 2 ± 0.01.
			Assert.InRange(since, 0.01f, 1);
			Play.Do("wait 2");
			Assert.InRange(ads.GetTimeElpasedInterstitial(), since + 1.99f, since + 2.01f);
		}
		finally
		{
			MobileAds.NoFill = false;
		}
	}

	[Fact]
	public void RewardCallsBackBeginRewardedClosedAndYieldsTrueLast()
	{
		var ads = Ads();
		var codes = new List<Reward>();
		// The coroutine is stepped by hand, with one engine frame per MoveNext, so its final
		// yielded value can be checked.
		var show = ads.ShowReward((s, c) => codes.Add(c));
		object last = null;
		while (show.MoveNext())
		{
			last = show.Current;
			EngineLoop.Step();
		}
		Assert.Equal(new[] { Reward.Begin, Reward.Rewarded, Reward.Closed }, codes);
		Assert.Equal(true, last);
	}

	[Fact]
	public void FailedLoadsAreTriedAgainAfterThreeSecondsAndTheBannerAtItsNextShow()
	{
		try
		{
			var ads = Ads(true);
			Assert.False(ads.IsLoadedInterstitial() || ads.IsLoadedReward() || BannerView.Current.IsLoaded());
			MobileAds.NoFill = false;
			// Failed loads retry three seconds later: at 2.9 s nothing is loaded, and by 3.1 s
			// both ads are. The banner reloads only when the next "ad banner" shows it.
			Play.Do("wait 2.9");
			Assert.False(ads.IsLoadedInterstitial() || ads.IsLoadedReward());
			Play.Do("wait 0.2");
			Assert.True(ads.IsLoadedInterstitial() && ads.IsLoadedReward());
			Play.Do("ad banner");
			Assert.True(BannerView.Current.IsLoaded());
		}
		finally
		{
			MobileAds.NoFill = false;
		}
	}

	[Fact]
	public void TestDeviceIdIsTheUpperCaseMd5OfAndroidIdWithLeadingZerosKept()
	{
		var old = AndroidDevice.android_id;
		try
		{
			AndroidDevice.android_id = "00000000000000f8";
			// Convert.ToHexString yields upper-case pairs and keeps leading zeros. This id's hash
			// starts with a zero byte, so a formatter that drops zeros would not match.
			var md5 = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(AndroidDevice.android_id)));
			Assert.StartsWith("00AB7CA48ED8511B0A", md5);
			Assert.Equal(md5, typeof(BaseAds).GetMethod("GetTestDeviceId", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null));
		}
		finally
		{
			AndroidDevice.android_id = old;
		}
	}

	[Fact]
	public void AndroidUtilAnswersFromTheDevice()
	{
		try
		{
			Device(28, "mounted", false);
			AndroidDevice.targetSdkVersion = 26;
			string Dir(string area, string name) => Path.GetFullPath(Path.Combine(AndroidDevice.baseFolder, area, name));
			// On API 28 both storage flags are True even though the write permission is not
			// granted.
			Assert.Equal("API 28, target SDK 26, storage readable True, writeable True, WRITE_EXTERNAL_STORAGE False"
				+ "\nfiles " + Dir("data", "files") + "\ncache " + Dir("data", "cache")
				+ "\nexternal files " + Dir("external", "files") + "\nexternal cache " + Dir("external", "cache"), Play.Do("android"));
		}
		finally
		{
			AndroidDevice.targetSdkVersion = 28;
			Device(28, "mounted", false);
		}
	}

	[Fact]
	public void OldDevicesNeedTheMountAndThePermissionForStorage()
	{
		try
		{
			// On API 18 a read-only mount gives readable but not writeable, even with the
			// permission granted.
			Device(18, "mounted_ro", true);
			Assert.True(AndroidUtil.checkSelfPermission(AndroidPermission.WRITE_EXTERNAL_STORAGE));
			Assert.True(AndroidUtil.readableExternalStorage);
			Assert.False(AndroidUtil.writeableExternalStorage);
			Device(18, "mounted", false);
			Assert.False(AndroidUtil.readableExternalStorage || AndroidUtil.writeableExternalStorage);
			Assert.Null(AndroidUtil.externalFilesPath);
			// Adding the permission without calling Device turns the path from null to a value.
			// This shows the earlier null result was not kept.
			AndroidDevice.grantedPermissions.Add("android.permission.WRITE_EXTERNAL_STORAGE");
			Assert.NotNull(AndroidUtil.externalFilesPath);
			Device(22, "removed", true);
			Assert.True(AndroidUtil.checkSelfPermission(AndroidPermission.WRITE_EXTERNAL_STORAGE));
		}
		finally
		{
			Device(28, "mounted", false);
		}
	}
}
