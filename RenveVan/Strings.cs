/*
 * Strings collects fixed configuration strings: per-district API base addresses, per-district
 * password-reset pages, app-store links, a release-information address, and licence and app-secret
 * values.
 */
namespace RenveVan
{
    public static class Strings
    {
	    /// <summary>
	    /// Each API base ends with an empty route query value, so a route string appended to it
	    /// becomes that parameter.
	    /// </summary>
	    public const string ApiMd102 = "https://api-md102.example/index.php?eID=renvevan_api&route=";
	    
	    public const string ApiMd103 = "https://api-md103.example/index.php?eID=renvevan_api&route=";
	    
	    public const string ApiMd111 = "https://api-md111.example/index.php?eID=renvevan_api&route=";
	    
	    public const string ApiMd114 = "https://api-md114.example/index.php?eID=renvevan_api&route=";
	    
	    /// <summary>
	    /// The reset-page constants follow the same district suffixes as the API constants.
	    /// </summary>
	    public const string ResetMd102 = "https://portal-md102.example/redirects/reset_password.php";
	    
	    public const string ResetMd103 = "https://portal-md103.example/redirects/reset_password.php";
	    
	    public const string ResetMd111 = "https://portal-md111.example/redirects/reset_password.php";
	    
	    public const string ResetMd114 = "https://portal-md114.example/redirects/reset_password.php";

	    public const string UrlCausal = "https://www.maker.example/";
	    
	    public const string ReleaseInformation = "https://mobile.example/info.json";

	    public const string StoreIos = "https://itunes.apple.com/app/idYOUR_APP_STORE_ID?ls=1&mt=8";
	    
	    public const string StoreAndroid = "https://play.google.com/store/apps/details?id=YOUR_PACKAGE_ID";
	    
	    /// <summary>
	    /// The App Center secret is kept separately for Android and for iOS.
	    /// </summary>
	    public const string LicenseSyncfusionEssentialStudio = "YOUR_SYNCFUSION_LICENSE_KEY";
	    
	    public const string LicenseMicrosoftAppCenterAndroid = "YOUR_APPCENTER_ANDROID_APP_SECRET";
	    
	    public const string LicenseMicrosoftAppCenterIos = "YOUR_APPCENTER_IOS_APP_SECRET";
    }
}
