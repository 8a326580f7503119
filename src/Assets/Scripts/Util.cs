/*
 * Static helpers: font sizes scaled by screen height, the iOS major version, a cached Android
 * advertising ID, a store page link chosen by platform and build flags, an MD5 hex digest and a
 * random ID string. The class derives from MonoBehaviour, but every member is static, so nothing
 * needs an instance.
 */
using UnityEngine;
using System.Text;
using System.Security.Cryptography;

public class Util : MonoBehaviour {
	
	public enum FontSizeMode {
		Tiny,
		Small,			
		Medium,	
		Big,
		Bigger
	}
	
	public enum ResolutionCategoryModes {
		Small,			
		Medium,			
		Large,
		ExtraLarge
	}

	public static ResolutionCategoryModes ResolutionMode;
	private static bool resolutionSet;
	
	/// <summary>
	/// The resolution category is computed once, on the first call, and reused; later screen
	/// changes are ignored unless setResolutionMode is called. Each array holds one size per
	/// category in enum order, so a 900-pixel-high screen (Medium, index 1) with
	/// FontSizeMode.Medium gets 20.
	/// </summary>
	public static int getFontSize(FontSizeMode size) {
				if(!resolutionSet) {
			resolutionSet = true;
			setResolutionMode();
		}
		
		int[] tiny = new int[] {
			10,
			12,
			20,
			28
		};
		
		int[] small = new int[] {
			11,
			16,
			22,
			30
		};
		
		int[] medium = new int[] {
			14,
			20,
			24,
			36
		};
		
		int[] big = new int[] {
			16,
			20,
			30,
			44
		};
		
		int[] bigger = new int[] {
			18,
			24,
			46,
			48
		};
		
		if(size == FontSizeMode.Tiny) {
			return tiny[(int)ResolutionMode];
			
		} else if(size == FontSizeMode.Small) {
			return small[(int)ResolutionMode];
			
		}
		else if(size == FontSizeMode.Medium) {
			return medium[(int)ResolutionMode];
			
		}
		else if(size == FontSizeMode.Big) {
			return big[(int)ResolutionMode];
			
		}
		// Bigger, and any value not matched above, reads the last table.
		return bigger[(int)ResolutionMode];
	}
	
	public static void setResolutionMode() {
		// Thresholds on height alone: below 800 Small, below 960 Medium, below 1280 Large,
		// otherwise ExtraLarge.
		if(Screen.height < 800)
            ResolutionMode = ResolutionCategoryModes.Small;
        else if(Screen.height < 960)
            ResolutionMode = ResolutionCategoryModes.Medium;
        else if (Screen.height < 1280)
            ResolutionMode = ResolutionCategoryModes.Large;
		else {
            ResolutionMode = ResolutionCategoryModes.ExtraLarge;
		}
	}

	/// <summary>
	/// Returns -1 on every platform but iPhone. There the prefix is removed and only the first
	/// character is parsed, so "iPhone OS 7.1" gives 7; if that character is not a digit, TryParse
	/// leaves 0.
	/// </summary>
	public static float GetOSVersion() {
		float iOS_Version = -1;

		if(Application.platform == RuntimePlatform.IPhonePlayer) {
			string os = SystemInfo.operatingSystem.Replace("iPhone OS ", string.Empty);
			float.TryParse(os.Substring(0, 1), out iOS_Version);	

		}
		
		return iOS_Version;
	}
	
	
	private static string advertId = string.Empty;
	
	/// <summary>
	/// The ID is fetched through a Java class on the first call and kept in a static field; a null
	/// result leaves it empty, so the next call asks again.
	/// </summary>
	public static string GetAdvertisingId() {
		if(advertId == string.Empty) {
			AndroidJavaObject playerClass = new AndroidJavaObject("com.unity3d.ads.picture.DeviceInfo");
			string oid = playerClass.Call<string>("getAdvertisingTrackingId");
			if(oid != null)
				advertId = oid;
		}
		if(advertId == null)
			advertId = string.Empty;
		
		return advertId;
	}
	
	public static string GetRateLink() {
		
		
		string link = string.Empty;
		
		// On Android, store flags on LevelFactory are checked in order to pick the link, with the
		// default store link when none is set.
		if(Application.platform == RuntimePlatform.Android) {
			if(LevelFactory.IsForAmazon) {
				link = "amzn://apps/android?asin=YOUR_AMAZON_ASIN";	
			}
			
			else if(LevelFactory.IsForSamsung) {
				link = "samsungapps://ProductDetail/com.FruitBump";	
			}
			else if(LevelFactory.IsForNokia) {
				link = "http://store.ovi.com/content/YOUR_NOKIA_CONTENT_ID";	
			} else {
				link = "market://details?id=com.FruitBump";	
			}
		} 

	
		
		if(Application.platform == RuntimePlatform.IPhonePlayer) {

			// iOS returns at once, choosing the link form by whether GetOSVersion is 7 or above.
			if(GetOSVersion() >= 7f) {
				link = "itms-apps://itunes.apple.com/app/idYOUR_APPLE_APP_ID";
				return link;
			
			} else {
				link = "http://itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?id=YOUR_APPLE_APP_ID&pageNumber=0&sortOrdering=1&type=Purple+Software&mt=8";
				return link;				
			}
		}
		
		if(Application.platform == RuntimePlatform.WP8Player) {
			link = "http://windowsphone.com/s?appId=YOUR_WINDOWS_PHONE_APP_ID";
		}

		return link;
	}
	
	/// <summary>
	/// Hashes the UTF-8 bytes and writes each of the 16 hash bytes as two lowercase hex digits,
	/// padding single digits, e.g. 0x0A becomes "0a", for 32 characters in all.
	/// </summary>
	public static string MD5(string strToEncrypt)
    {
        System.Text.UTF8Encoding ue = new System.Text.UTF8Encoding();
        byte[] bytes = ue.GetBytes(strToEncrypt);

        // hash bytes
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] hashBytes = md5.ComputeHash(bytes);

        // Convert the hash bytes to a string (base 16)
        string hashString = "";

        for (int i = 0; i < hashBytes.Length; i++)
        {
            hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
        }
        return hashString.PadLeft(32, '0');
    }
	
	/// <summary>
	/// Builds the ID one character at a time, each picked uniformly from the fixed alphabet by
	/// Random.Range, whose integer upper bound is exclusive; a length of 0 or less returns an empty
	/// string.
	/// </summary>
	public static string GenerateUniqueId(int lenght) {
		string text = "0123456789abcdefghijklmnopqrstuvwxABCDEFGHIJKLMNOPQRSTUVWXYZ";
		
		string uniqueId = string.Empty;
		for(int i = 0; i< lenght; i++) {
			uniqueId += text.Substring(Random.Range(0, text.Length), 1);
		}

		return uniqueId;
	}
}
