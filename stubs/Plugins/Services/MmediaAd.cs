// Stand-in for the Millennial Media ads plug-in: no ads are loaded or shown here.
public class MmediaAd
{
    public enum BannerAdType { AUTO_REFRESH }
    public enum AdLayout { LEFT }

    static readonly MmediaAd instance = new MmediaAd();

    public static MmediaAd Instance() { return instance; }

    public void LoadInterstitialAd(bool showWhenLoaded) { }

    public void LoadBannerAd(BannerAdType type, AdLayout layout, bool showWhenLoaded) { }

    public void DestroyBannerAd() { }
}
