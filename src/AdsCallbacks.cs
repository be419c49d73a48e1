/// <summary>
/// What BaseAds.ShowInterstitial and ShowReward report to their caller, as callback(this, code).
/// </summary>
public delegate void AdsInterstitialCallback(BaseAds sender, BaseAds.InterstitialResponseCode code);

public delegate void AdsRewardCallback(BaseAds sender, BaseAds.RewardResponseCode code);
