/*
 * Defines the shared shape of an ad provider component: the response codes passed to show
 * callbacks, the use-ads flag that InitAds turns on, abstract show coroutines and elapsed-time
 * queries, and helpers that derive a test device id from the device's Android ID.
 */
using System.Collections;
using UnityEngine;

[DefaultExecutionOrder(-97)]
public abstract class BaseAds : MonoBehaviour
{
	/// <summary>
	/// Public inspector flags that no script reads.
	/// </summary>
	public bool V;
	public bool D;
	public bool D2;

	public enum InterstitialResponseCode
	{
		Begin,
		Closed,
	}

	public enum RewardResponseCode
	{
		Begin,
		Closed,
		Rewarded,
	}

	protected bool isBoolUseAds;

	// init
	protected virtual void InitAds()
	{
		// Subclasses call this before loading, since their load methods return early while
		// isBoolUseAds is false.
		isBoolUseAds = true;
	}

	// is use ad
	public bool IsUseAds()
	{
		return isBoolUseAds;
	}
	
	// show interstitial
	public abstract IEnumerator ShowInterstitial(AdsInterstitialCallback callback = null, bool isSaveLastTime = true);
	
	// show reward
	public abstract IEnumerator ShowReward(AdsRewardCallback callback = null);

	protected static string GetTestDeviceId()
	{
		AndroidJavaClass uc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = uc.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
		AndroidJavaObject secure = new AndroidJavaObject("android.provider.Settings$Secure");
		string android_id = secure.CallStatic<string>("getString", contentResolver, "android_id");
		
		// The id is the upper-case MD5 hex digest of the ANDROID_ID secure setting.
		return Md5Sum(android_id).ToUpper();
	}
	
	protected static string Md5Sum(string strToEncrypt)
	{
		System.Text.UTF8Encoding ue = new System.Text.UTF8Encoding();
		byte[] bytes = ue.GetBytes(strToEncrypt);
		
		// hash bytes
		System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
		byte[] hashBytes = md5.ComputeHash(bytes);
		
		// Convert the hash bytes to a string (base 16)
		string hashString = string.Empty;

		for (int i=0; i < hashBytes.Length; i++)
		{
			// Each byte becomes two lowercase hex digits, e.g. 10 gives a, padded to 0a, so 16
			// hash bytes give 32 characters.
			hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
		}
		
		return hashString.PadLeft(32, '0');
	}

	// time elapsed interstitial last watch
	public abstract float GetTimeElpasedInterstitial();

	// time elpased reward last watch
	public abstract float GetTimeElpasedReward();
}
