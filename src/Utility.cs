/*
 * Static helpers for a Unity game, all sharing state through DataMgr statics: flag template lists,
 * salts and IVs, mask constants, localised strings, icons and sounds. They cover several areas:
 * Android device and language lookups through JNI, per-pixel texture tinting, and flags packed
 * into one Int64 and composited from template textures. Also here are AES/DES string encryption,
 * MD5 hashing, text formatting for times, money and versions, and BinaryFormatter serialization.
 * The IMGUI helpers temporarily change the shared GUIStyle or GUI.matrix they are given and
 * restore it before returning. Those helpers must be called while an IMGUI event is being
 * processed.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;

public class Utility
{
	public static string FBAppKey = "YOUR_FB_APP_KEY";
	public static string FBAppSecret = "YOUR_FB_APP_SECRET";
	public static string QQAppKey = "YOUR_QQ_APP_KEY";
	public static string QQAppSecret = "YOUR_QQ_APP_SECRET";

	/// <summary>
	/// Builds a per-device id on Android. It tries TelephonyManager.getDeviceId, then
	/// Settings.Secure ANDROID_ID, then the wlan0 MAC address, and MD5-hashes whichever string it
	/// ends with. Every read repeats all the JNI calls.
	/// </summary>
	public static string deviceUniqueIdentifier {
		get {
			string deviceString = string.Empty;
			// With preferIMEI fixed at false, the condition below reduces to noTelephony.
			// ANDROID_ID is read only when getDeviceId throws, and a null or empty device id goes
			// straight to the MAC fallback.
			bool preferIMEI = false;
			AndroidJavaObject currentActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
			var TELEPHONY_SERVICE = new AndroidJavaClass("android.content.Context").GetStatic<string>("TELEPHONY_SERVICE");
			AndroidJavaObject telephonyManager = currentActivity.Call<AndroidJavaObject>("getSystemService", TELEPHONY_SERVICE);
			bool noTelephony = false;
			try {
				// A Java-side failure arrives as a managed exception and only sets the flag; an
				// empty result is handled by the later checks.
				deviceString = telephonyManager.Call<string>("getDeviceId");
			} catch (Exception) {
				noTelephony = true;
			}

			if ((noTelephony && !preferIMEI) || (!noTelephony && string.IsNullOrEmpty(deviceString) && preferIMEI)) {
				AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");
				var ANDROID_ID = secure.GetStatic<string>("ANDROID_ID");
				AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
				deviceString = secure.CallStatic<string>("getString", contentResolver, ANDROID_ID);
			}

			if (string.IsNullOrEmpty(deviceString)) {
				// Default kept when the address file can't be read, because the catch below is
				// empty.
				string mac = "00000000000000000000000000000000";
				try {
					StreamReader sr = new StreamReader("/sys/class/net/wlan0/address");
					mac = sr.ReadLine();
					sr.Close();
				} catch(Exception) {
				}
				// Colons are removed so only the hex digits of the address are hashed.
				deviceString = mac.Replace(":",string.Empty);
			}
			// The "x2" format pads each byte to two digits, so the id is always 32 lowercase hex
			// characters, unlike md5Encode below.
			byte[] b = new MD5CryptoServiceProvider().ComputeHash(System.Text.Encoding.Default.GetBytes(deviceString));
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < b.Length; i++) {
				sb.Append(b[i].ToString("x2"));
			}
			return sb.ToString();
		}
	}

	// 材质染色
	public static Texture2D createTexture(Texture2D originalTexture, Color col)
	{
		// Multiplies every pixel, alpha included, by col channel by channel into a new texture of
		// the same size. For example, (1, 0.5, 0.2, 1) tinted by (0.5, 0.5, 1, 1) gives (0.5,
		// 0.25, 0.2, 1). The index x + y*width follows Unity's row order, and every entry of
		// pixels is overwritten, so the new texture's initial contents never show.
		Texture2D ret = new Texture2D(originalTexture.width, originalTexture.height);

		Color32[] originalPixels = originalTexture.GetPixels32();
		Color32[] pixels = ret.GetPixels32();
		for(int x=0; x<ret.width; x++) {
			for(int y=0; y<ret.height; y++) {
				int index = x + y*ret.width;
				Color originalColor = originalPixels[index];
				pixels[index] = originalColor * col;
			}
		}
		ret.SetPixels32(pixels);
		ret.Apply();

		return ret;
	}

	/// <summary>
	/// Same per-pixel multiply, but the factor is the matching pixel of sourceTexture, which is
	/// read with the same index. sourceTexture therefore needs at least as many pixels as
	/// originalTexture.
	/// </summary>
	public static Texture2D createTexture(Texture2D originalTexture, Texture2D sourceTexture)
	{
		Texture2D ret = new Texture2D(originalTexture.width, originalTexture.height);

		Color32[] originalPixels = originalTexture.GetPixels32();
		Color32[] sourcePixels = sourceTexture.GetPixels32();
		Color32[] pixels = ret.GetPixels32();
		for(int x=0; x<ret.width; x++) {
			for(int y=0; y<ret.height; y++) {
				int index = x + y*ret.width;
				Color originalColor = originalPixels[index];
				Color sourceColor = sourcePixels[index];
				pixels[index] = originalColor * sourceColor;
			}
		}
		ret.SetPixels32(pixels);
		ret.Apply();

		return ret;
	}

	public static Texture2D createTexture(Texture2D originalTexture, Texture2D sourceTexture, Color col)
	{
		Texture2D ret = new Texture2D(originalTexture.width, originalTexture.height);

		Color32[] originalPixels = originalTexture.GetPixels32();
		// A null sourceTexture is allowed: the array stays null and every pixel takes the
		// tint-only branch below.
		Color32[] sourcePixels = sourceTexture != null ? sourceTexture.GetPixels32() : null;
		Color32[] pixels = ret.GetPixels32();
		for(int x=0; x<ret.width; x++) {
			for(int y=0; y<ret.height; y++) {
				int index = x + y*ret.width;
				Color originalColor = originalPixels[index];
				if(sourceTexture != null) {
					Color sourceColor = sourcePixels[index];
					pixels[index] = originalColor * sourceColor * col;
				} else {
					pixels[index] = originalColor * col;
				}
			}
		}
		ret.SetPixels32(pixels);
		ret.Apply();

		return ret;
	}

	/// <summary>
	/// Decodes a packed flag and composites shape, sigil and style layers into one texture. Each
	/// search stops at the first entry whose tmpl matches. If none matches, the variable is left at
	/// the list's last entry; only an empty list leaves it null.
	/// </summary>
	public static Texture2D flagTextureFromInt64(Int64 dat)
	{
		int shapeTmpl;
		int sigilTmpl;
		int styleTmpl;
		Color shapeCol;
		Color sigilCol;
		Color styleCol;

		Utility.flagFromInt64(dat, out shapeTmpl, out sigilTmpl, out styleTmpl, 
		                      out shapeCol, out sigilCol, out styleCol);

		FlagShape shape = null;
		FlagSigil sigil = null;
		FlagStyle style = null;

		for(int i=0; i<DataMgr.FlagShapes.Count; i++) {
			if((shape = DataMgr.FlagShapes[i]).tmpl == shapeTmpl) {
				break;
			}
		}

		for(int i=0; i<DataMgr.FlagSigils.Count; i++) {
			if((sigil = DataMgr.FlagSigils[i]).tmpl == sigilTmpl) {
				break;
			}
		}

		for(int i=0; i<DataMgr.FlagStyles.Count; i++) {
			if((style = DataMgr.FlagStyles[i]).tmpl == styleTmpl) {
				break;
			}
		}

		// Textures load lazily from Resources and are cached on the shared list entries, so later
		// flags with the same templates reuse them.
		if(shape.tex == null) {
			shape.tex = Resources.Load("flags2/flag_shape_" + shape.tmpl) as Texture2D;
		}

		if(sigil.tex == null) {
			sigil.tex = Resources.Load("flags2/flag_sigil_" + sigil.tmpl) as Texture2D;
		}

		if(style.tex == null) {
			style.tex = Resources.Load("flags2/flag_style_" + style.tmpl) as Texture2D;
		}

		// The output is square, sized by the shape's width. Because of that, texture.height equals
		// the width and can serve as the row stride in the indices below.
		Texture2D texture = new Texture2D(shape.tex.width, shape.tex.width);

		Color32[] shapePixels = shape.tex.GetPixels32();
		Color32[] stylePixels = style.tex.GetPixels32();
		Color32[] sigilPixels = sigil.tex.GetPixels32();
		Color32[] pixels = texture.GetPixels32();

		// Number of transparent padding rows at the bottom of the output. For example, a 64x48
		// shape gives 16, so output rows 0–15 are clear and output row 16 reads shape row 0. Sigil
		// and style are read with the same index, so they must match the shape's size.
		int stExtY = shape.tex.width - shape.tex.height;

		for(int x=0; x<texture.width; x++) {
			for(int y=0; y<texture.height; y++) {
				int pixIndex = x + y*texture.height;
				int extIndex = x + (y-stExtY)*texture.height;

				// The y < stExtY test comes first, so the negative extIndex of padding rows is
				// never used to read an array. Pixels outside the shape's opaque area stay clear.
				if(y < stExtY || shapePixels[extIndex].a <= 0) {
					pixels[pixIndex] = Color.clear;
					continue;
				}
				// Layers win in the order sigil, style, then the shape's own colour. Template 1,
				// stored as 0, means that layer is not drawn.
				if(sigilPixels[extIndex].a > 0 && sigil.tmpl > 1) {
					pixels[pixIndex] = sigilCol;
					continue;
				}
				if(stylePixels[extIndex].a > 0 && style.tmpl > 1) {
					pixels[pixIndex] = styleCol;
					continue;
				}
				pixels[pixIndex] = shapeCol;
			}
		}

		texture.SetPixels32(pixels);
		texture.Apply();

		return texture;
	}

	public static void flagFromInt64(Int64 dat, out int shapeTmpl, out int sigilTmpl, out int styleTmpl, 
	                                 out Color shapeCol, out Color sigilCol, out Color styleCol)
	{
		// Cast to unsigned so right shifts fill with zeros. Each left shift drops the higher
		// fields, and the right shift by 56 or 60 keeps an 8- or 4-bit field. Layout from the top:
		// bits 60–63 unused, shape 52–59, sigil 44–51, style 36–43 (each stored as template minus
		// one), then nine 4-bit channels from bit 32 down to bit 0 for shape rgb, sigil rgb and
		// style rgb.
		UInt64 val = (UInt64)dat;

		shapeTmpl = (int)(val << 4 >> 56) + 1;
		sigilTmpl = (int)(val << 12 >> 56) + 1;
		styleTmpl = (int)(val << 20 >> 56) + 1;

		// Alpha stays 1 from Color.white. Each 0–15 channel is scaled by 0.0667, so 15 decodes to
		// 1.0005 and 7 to 0.4669.
		shapeCol = sigilCol = styleCol = Color.white;
		shapeCol.r = (val << 28 >> 60) * 0.0667f;
		shapeCol.g = (val << 32 >> 60) * 0.0667f;
		shapeCol.b = (val << 36 >> 60) * 0.0667f;
		sigilCol.r = (val << 40 >> 60) * 0.0667f;
		sigilCol.g = (val << 44 >> 60) * 0.0667f;
		sigilCol.b = (val << 48 >> 60) * 0.0667f;
		styleCol.r = (val << 52 >> 60) * 0.0667f;
		styleCol.g = (val << 56 >> 60) * 0.0667f;
		styleCol.b = (val << 60 >> 60) * 0.0667f;
	}

	public static Int64 flagToInt64(int shapeTmpl, int sigilTmpl, int styleTmpl, Color shapeCol, Color sigilCol, Color styleCol)
	{
		// Packs into the layout flagFromInt64 reads. Templates must be 1–256 and channels within
		// [0,1], or they spill into neighbouring fields. Channels are truncated to 4 bits: 0.5*15
		// = 7.5 becomes 7 and decodes to 0.4669, so colours don't round-trip exactly.
		return 0L | ((long)(shapeTmpl-1) << 52) | ((long)(sigilTmpl-1) << 44) | ((long)(styleTmpl-1) << 36) |
			((long)(shapeCol.r*15) << 32) | ((long)(shapeCol.g*15) << 28) | ((long)(shapeCol.b*15) << 24) |
				((long)(sigilCol.r*15) << 20) | ((long)(sigilCol.g*15) << 16) | ((long)(sigilCol.b*15) << 12) |
				((long)(styleCol.r*15) << 8) | ((long)(styleCol.g*15) << 4) | ((long)(styleCol.b*15) << 0);
	}

	public static string securityEmail(string mail) {
		return mail;
	}
	
	/// <summary>
	/// AES-encrypts the UTF-8 text to Base64. Key and IV come from Rfc2898DeriveBytes over
	/// encryptKey with DataMgr.encryptBytes as salt. Any exception returns an empty string. A
	/// successful encryption of even empty text yields a padded block, so an empty return here
	/// always means failure.
	/// </summary>
	public static string EncryptString(string encryptString, string encryptKey)
	{
		try{
			Rfc2898DeriveBytes rgb = new Rfc2898DeriveBytes (encryptKey, DataMgr.encryptBytes);
			Aes aes = new AesManaged();
			// AesManaged defaults to a 256-bit key and a 128-bit block, so 32 key bytes are drawn
			// and then 16 IV bytes. Each GetBytes call continues the same derived stream, so
			// decryption must draw in this exact order.
			aes.Key = rgb.GetBytes (aes.KeySize / 8);
			aes.IV = rgb.GetBytes (aes.BlockSize / 8);

			var memoryStream = new MemoryStream ();

			var cryptoStream = new CryptoStream (memoryStream, aes.CreateEncryptor(), CryptoStreamMode.Write);

			var data = Encoding.UTF8.GetBytes (encryptString);
			cryptoStream.Write (data, 0, data.Length);
			// FlushFinalBlock writes the padded last block; the memory stream is complete only
			// after it.
			cryptoStream.FlushFinalBlock ();
			return Convert.ToBase64String (memoryStream.ToArray());

		} catch {
			return string.Empty;
		}
	}

	/// <summary>
	/// Mirror of EncryptString, with the same derivation order. Non-Base64 input or a padding error
	/// lands in the catch and returns an empty string, the same value an empty plaintext produces.
	/// </summary>
	public static string DecryptString(string decryptString, string decryptKey)
	{
		try{
			Rfc2898DeriveBytes rgb = new Rfc2898DeriveBytes (decryptKey, DataMgr.encryptBytes);
			Aes aes = new AesManaged();
			aes.Key = rgb.GetBytes (aes.KeySize / 8);
			aes.IV = rgb.GetBytes (aes.BlockSize / 8);
			var memoryStream = new MemoryStream ();

			var cryptoStream = new CryptoStream (memoryStream, 
				 aes.CreateDecryptor(),
				 CryptoStreamMode.Write
			);

			// decode the base64 and write the results to the stream
			var data = Convert.FromBase64String (decryptString);
			cryptoStream.Write(data, 0, data.Length);

			// flush to ensure everything is writen back to the memory stream
			cryptoStream.FlushFinalBlock();

			// store it so we can close the stream and return the string
			data = memoryStream.ToArray();

			return Encoding.UTF8.GetString(data,0,data.Length);
		} catch {
			return string.Empty;
		}
	}
	
	
	/// <summary>
	/// DES-encrypts with the first 8 characters of encryptKey as UTF-8 key bytes. A shorter key
	/// makes Substring throw, so an empty string comes back. Non-ASCII characters yield more than 8
	/// key bytes, which DES rejects. DataMgr.encryptBytes serves directly as the IV here, so it
	/// must be 8 bytes, while AES above uses it as a salt.
	/// </summary>
	public static string EncryptDES(string encryptString, string encryptKey)
	{
		try{
			byte[] rgbKey = Encoding.UTF8.GetBytes(encryptKey.Substring(0,8));
			byte[] rgbIV = DataMgr.encryptBytes;
			byte[] inputByteArray = Encoding.UTF8.GetBytes(encryptString);
			DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
			MemoryStream mStream = new MemoryStream();	
			CryptoStream cStream = new CryptoStream(mStream,dCSP.CreateEncryptor(rgbKey, rgbIV),CryptoStreamMode.Write);	
			
			cStream.Write(inputByteArray,0,inputByteArray.Length);
			cStream.FlushFinalBlock();	
			return Convert.ToBase64String(mStream.ToArray());
		} catch {
			return string.Empty;
		}
	}

	
	/// <summary>
	/// Needs the same 8-character key prefix and IV as EncryptDES. Every failure, Base64 or padding
	/// included, returns an empty string.
	/// </summary>
	public static string DecryptDES(string decryptString, string decryptKey)
	{
		try{
			byte[] rgbKey = Encoding.UTF8.GetBytes(decryptKey.Substring(0,8));
			byte[] rgbIV = DataMgr.encryptBytes;

			byte[] inputByteArray = Convert.FromBase64String(decryptString);
			DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
			MemoryStream mStream = new MemoryStream();
			CryptoStream cStream = new CryptoStream(mStream,dCSP.CreateDecryptor(rgbKey, rgbIV),CryptoStreamMode.Write);	
			
			cStream.Write(inputByteArray,0,inputByteArray.Length);
			cStream.FlushFinalBlock();	
			return Encoding.UTF8.GetString(mStream.ToArray());
		} catch {
			return string.Empty;
		}
	}


	// md5编码
	public static string md5Encode(string str)
	{
		// Hashes the UTF-8 bytes with MD5 and writes each byte as hex without zero padding: 0x0a
		// becomes "a" and 0xff becomes "ff". The result is 16 to 32 characters long and matches
		// only values produced by this same method.
		byte[] b = new MD5CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes(str));
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < b.Length; i++) {
			sb.Append(b[i].ToString("x"));
		}
		return sb.ToString();
	}

	public static string systemLanguage{
		get{
			// Reads Java's default Locale and names its language in US English, e.g. "English" or
			// "Chinese". Works only where the Android Java classes exist.
			AndroidJavaClass locale = new AndroidJavaClass("java/util/Locale");
			AndroidJavaObject localeO = locale.CallStatic<AndroidJavaObject>("getDefault");
			AndroidJavaObject us = locale.GetStatic<AndroidJavaObject>("US");
			return localeO.Call<string>("getDisplayLanguage",us);
		}
	}
	
	public static Color strToColor(string str)
	{
		Color col = Color.white;
		try {
			// Expects "r,g,b,a" floats such as "1,0.5,0,1", parsed with the current culture; parts
			// beyond four are ignored. With fewer parts, the code logs, then the index error is
			// caught and the channels parsed so far remain. For example, "1,0" gives r=1 and g=0,
			// while b and a keep white's 1.
			string[] cs = str.Split(","[0]);
			if(cs.Length < 4){
				Debug.Log("[strToColor] : " + str);
			}
			for(int i=0; i<4; i++) {
				col[i] = float.Parse(cs[i]);
			}
			return col;
		} catch {
			Debug.Log("[strToColor] error, str : " + str);
		}
		return col;
	}
	
	public static string secondToMinuteString(float second)
	{
		// Drops the fraction and pads both parts to two digits: 125.7 gives "02:05". Minutes never
		// wrap into hours, so 3725 gives "62:05".
		int seconds = (int)second;
		int minute = seconds / 60;
		seconds = seconds % 60;
		
		StringBuilder sb = new StringBuilder();
		if(minute < 10)
			sb.Append("0");
		sb.Append(minute.ToString());
		sb.Append(":");
		if(seconds < 10)
			sb.Append("0");
		sb.Append(seconds.ToString());
		
		return sb.ToString();
	}

	public static string countOrTimeString(int num, float day)
	{
		// A count below 1 and no positive duration mean unlimited. Both set gives the literal,
		// unlocalised "N/A". Otherwise whichever of the two is positive is shown.
		if(num < 1 && day <= 0)
			return DataMgr.localString("Unlimited");
		else if(num > 0 && day > 0)
			return "N/A";
		else if(num > 0)
			return numToString(num);
		else if(day > 0)
			return timeToString(day);
		return string.Empty;
	}
	
	public static string numToString(int num)
	{
		// Negative counts display as "1".
		if(num >= 0)
			return num.ToString();
		else
			return "1";
	}
	
	public static string timeToString(TimeSpan ts)
	{
		// Shows only the largest nonzero TimeSpan component, without rounding. One day and 23
		// hours gives "1" plus daystring; anything under a minute gives "<1" plus minstring.
		if(ts.Days > 0)
			return string.Format("{0}{1}", ts.Days, DataMgr.localString("daystring"));
		if(ts.Hours > 0)
			return string.Format("{0}{1}", ts.Hours, DataMgr.localString("hourstring"));
		if(ts.Minutes > 0)
			return string.Format("{0}{1}", ts.Minutes, DataMgr.localString("minstring"));
		return string.Format("<1{1}", ts.Minutes, DataMgr.localString("minstring"));
	}
	
	/// <summary>
	/// Like the overload above, except that under a minute showSeconds prints the seconds
	/// component: 45 s gives "45" plus secstring, and 0 s gives "0".
	/// </summary>
	public static string timeToString(TimeSpan ts, bool showSeconds)
	{
		if(ts.Days > 0)
			return string.Format("{0}{1}", ts.Days, DataMgr.localString("daystring"));
		if(ts.Hours > 0)
			return string.Format("{0}{1}", ts.Hours, DataMgr.localString("hourstring"));
		if(ts.Minutes > 0)
			return string.Format("{0}{1}", ts.Minutes, DataMgr.localString("minstring"));
		if(showSeconds)
			return string.Format("{0}{1}", ts.Seconds, DataMgr.localString("secstring"));	
		return string.Format("<1{1}", ts.Minutes, DataMgr.localString("minstring"));
	}
		
	public static string timeToString(float day)
	{
		// Fractional days go through TimeSpan.FromDays: 0.5 becomes 12 hours and shows "12" plus
		// hourstring.
		if(day <= 0)
			return DataMgr.localString("Unlimited");
		return timeToString(TimeSpan.FromDays(day));
	}
	
	public static string moneyToString(int money)
	{
		// Negative amounts show the localised N/A, zero shows the localised "free", and anything
		// else shows plain digits.
		string moneyStr = string.Empty;
		if(money < 0)
			moneyStr = DataMgr.localString("N/A");
		else if (money == 0) {
			moneyStr = DataMgr.localString("free");
		}else
			moneyStr =money.ToString();
		return moneyStr;
	}

	public static string numToStars(int lvl)
	{
		// One star per level; a level of 0 or below gives an empty string.
		string stars = string.Empty;
		for(int i=0; i<lvl; i++) {
			stars += "★";
		}
		return stars;
	}
	
	public static Rect screenRectToViewportRect(Rect rect)
	{
		// Converts GUI pixels (top-left origin) to 0–1 viewport units (bottom-left origin). Height
		// isn't subtracted, so y becomes the viewport position of the rect's top edge. On an
		// 800x600 screen, (200,150,400,300) becomes (0.25,0.75,0.5,0.5).
		rect.x = rect.x / Screen.width;
		rect.y = (Screen.height - rect.y) / Screen.height;
		rect.width = rect.width / Screen.width;
		rect.height = rect.height / Screen.height;
		return rect;
	}

	#region editor

	public static void saveTextureToFile(Texture2D tex)
	{
	}
	
	public static void screenShot()
	{
		// The name combines a yyMMddHHmmss timestamp, the screen resolution and DataMgr.lanName,
		// so captures at different sizes or languages get distinct names.
		string fileName = System.DateTime.Now.ToString("yyMMddHHmmss") + "_" + Screen.width + "x" + Screen.height + "_" + DataMgr.lanName;
		string filePath = string.Format("/Users/devuser/Pictures/UnityScreenshots/{1}.png", Application.dataPath, fileName);
		
		ScreenCapture.CaptureScreenshot(filePath);
		Debug.Log("ScreenShot Finished, Saved to " + filePath);
	}

	#endregion

	#region GUI

	public static void drawRotatedText(Rect rect, string text, GUIStyle style, Vector2 pivot, float angle)
	{
		// Rotation is applied to the whole GUI matrix around pivot in GUI coordinates. Restoring
		// the saved matrix keeps later GUI calls unrotated.
		Matrix4x4 backup = GUI.matrix;
		GUIUtility.RotateAroundPivot (angle, pivot);
		GUI.Label (rect, text, style);
		GUI.matrix = backup;
	}

	public static void drawRotatedTexture(Rect rect, Texture texture, Vector2 pivot, float angle, ScaleMode mode = ScaleMode.ScaleToFit)
	{
		// Same save, rotate, draw and restore sequence as drawRotatedText, for a texture.
		Matrix4x4 backup = GUI.matrix;
		GUIUtility.RotateAroundPivot (angle, pivot);
		GUI.DrawTexture (rect, texture, mode);
		GUI.matrix = backup;
	}

	#endregion

	#region MISC

	public static Slot findSlot(int tmpl)
	{
		// Linear search of the server's slots; returns the first slot with the matching tmpl, or
		// null.
		foreach(Slot slot in DataMgr.gameServer.slots) {
			if(slot.tmpl == tmpl) {
				return slot;
			}
		}
		return null;
	}

	#endregion

	#region IMGUI

	public static bool isMouseEvent()
	{
		// Reads Event.current, so the result is meaningful only while an IMGUI event is being
		// processed.
		return Event.current.type == EventType.MouseDown ||
			Event.current.type == EventType.MouseMove ||
				Event.current.type == EventType.MouseDrag ||
				Event.current.type == EventType.MouseUp ||
				Event.current.isMouse;
	}

	public static bool isKeyEvent()
	{
		return Event.current.type == EventType.KeyDown ||
			Event.current.type == EventType.KeyUp ||
				Event.current.isKey;
	}

	public static bool isDrawEvent()
	{
		return Event.current.type == EventType.Repaint;
	}

	public static bool isUsefulUIEvent()
	{
		// Layout and any other event types return false, which lets callers skip work for them.
		return isMouseEvent() || isKeyEvent() || isDrawEvent();
	}


	// 判断一个点在摄像机中的位置, pos是世界坐标
	public static bool inCamera(Camera ca, Vector3 pos)
	{
		// pos is in world coordinates; this overload allows no margin beyond the screen.
		return inCamera (ca, pos, 0, 0);
	}
	
	// 在屏幕内还可以支持偏移量
	public static bool inCamera(Camera ca, Vector3 pos, float offset)
	{
		return inCamera (ca, pos, offset, offset);
	}
	
	public static bool inCamera(Camera ca, Vector3 pos, float offsetx, float offsety)
	{
		// z < 0 rejects points behind the camera. The pixel bounds widen by the offsets: offset 50
		// on 800x600 accepts x from -50 to 850 and y from -50 to 650. Points exactly on a bound
		// count as inside.
		Vector3 sp = ca.WorldToScreenPoint (pos);
		if (sp.z < 0 || sp.x < -offsetx || sp.y < -offsety || sp.x > Screen.width + offsetx || sp.y > Screen.height + offsety) {
			return false;
		}
		return true;
	}

	public static bool inCamera(Camera ca, Vector3 pos, out Vector3 sp)
	{
		// No margin. sp is assigned even when the result is false, so callers can still use the
		// screen position.
		sp = ca.WorldToScreenPoint (pos);
		if (sp.z < 0 || sp.x < 0 || sp.y < 0 || sp.x > Screen.width || sp.y > Screen.height) {
			return false;
		}
		return true;
	}

	// 轮廓
	public static void outlineLabel(Rect rect, string str, GUIStyle style)
	{
		outlineLabel (rect.x, rect.y, rect.width, rect.height, ref str, style, Color.black);
	}
	
	public static void outlineLabel(Rect rect, string str, GUIStyle style, Color col)
	{
		outlineLabel (rect.x, rect.y, rect.width, rect.height, ref str, style, col);
	}
	
	public static void outlineLabel(float x, float y, float w, float h, ref string str, GUIStyle style, Color col)
	{
		// Draws four copies shifted one pixel diagonally in col, then the real label on top. style
		// is a shared object, so its text colour is changed temporarily and restored before the
		// final draw.
		Color backup = style.normal.textColor;
		
		style.normal.textColor = col;
		GUI.Label (new Rect (x + 1, y + 1, w, h), str, style);
		GUI.Label (new Rect (x - 1, y - 1, w, h), str, style);
		GUI.Label (new Rect (x + 1, y - 1, w, h), str, style);
		GUI.Label (new Rect (x - 1, y + 1, w, h), str, style);
		
		style.normal.textColor = backup;
		GUI.Label (new Rect (x, y, w, h), str, style);
	}
	
	// 阴影
	public static void shadowLabel(Rect rect, string str, GUIStyle style)
	{
		shadowLabel (rect.x, rect.y, rect.width, rect.height, str, style, Color.black);
	}
	
	public static void shadowLabel(Rect rect, string str, GUIStyle style, Color col)
	{
		shadowLabel (rect.x, rect.y, rect.width, rect.height, str, style, col);
	}
	
	public static void shadowLabel(float x, float y, float w, float h, string str, GUIStyle style, Color col)
	{
		// A single copy at +1,+1 in col forms the shadow; the style colour is restored for the
		// real label.
		Color backup = style.normal.textColor;
		
		style.normal.textColor = col;
		GUI.Label (new Rect (x + 1, y + 1, w, h), str, style);
		
		style.normal.textColor = backup;
		GUI.Label (new Rect (x, y, w, h), str, style);
	}
	
	public static bool soundButton(Rect rect, string str, GUIStyle style)
	{
		// Uses DataMgr.btnClickedSound as the default click sound.
		return soundButton (rect, str, style, DataMgr.btnClickedSound);
	}

	public static bool soundButton(Rect rect, string str, GUIStyle style, AudioSource audio)
	{
		// The sound plays only in the event where the button reports a click. Unity's bool
		// conversion also treats a destroyed AudioSource as absent.
		bool btn = GUI.Button (rect, str, style);
		
		if (btn && audio) {
			audio.Play ();
		}
		
		return btn;
	}

	// 轮廓按钮
	public static bool outlineButton(Rect rect, string str, GUIStyle style)
	{
		return outlineButton (rect.x, rect.y, rect.width, rect.height, str, style, Color.black);
	}

	public static bool outlineButton(Rect rect, string str, GUIStyle style, Color col)
	{
		return outlineButton (rect.x, rect.y, rect.width, rect.height, str, style, col);
	}

	public static bool outlineButton(float x, float y, float w, float h, string str, GUIStyle style, Color col, float outlineWidth = 1)
	{
		// The first button, with empty text, draws the background and decides the click result.
		// The outline labels are then drawn with the background cleared so it isn't repeated under
		// each copy. The last GUI.Button draws the text in its normal colour, and its result is
		// not used.
		bool b = GUI.Button (new Rect (x, y, w, h), string.Empty, style);
		Color backup = style.normal.textColor;
		Texture2D backuptex = style.normal.background;
		style.normal.textColor = col;
		style.normal.background = null;
		
		GUI.Label (new Rect (x + outlineWidth, y + outlineWidth, w, h), str, style);
		GUI.Label (new Rect (x - outlineWidth, y - outlineWidth, w, h), str, style);
		GUI.Label (new Rect (x + outlineWidth, y - outlineWidth, w, h), str, style);
		GUI.Label (new Rect (x - outlineWidth, y + outlineWidth, w, h), str, style);
		
		style.normal.textColor = backup;
		GUI.Button (new Rect (x, y, w, h), str, style);
		style.normal.background = backuptex;
		
		return b;
	}

	//带阴影的按钮
	public static bool shadowButton(Rect rect, string str, GUIStyle style)
	{
		return shadowButton (rect.x, rect.y, rect.width, rect.height, str, style, Color.black);
	}
	
	public static bool shadowButton(Rect rect, float size, string str, GUIStyle style)
	{
		return shadowButton (rect.x, rect.y, rect.width, rect.height, size, str, style, Color.black);
	}
	
	public static bool shadowButton(Rect rect, string str, GUIStyle style, Color col)
	{
		return shadowButton (rect.x, rect.y, rect.width, rect.height, str, style, col);
	}
	
	public static bool shadowButton(float x, float y, float w, float h, string str, GUIStyle style, Color col)
	{
		// The default shadow offset is one pixel.
		return shadowButton (x, y, w, h, 1, str, style, col);
	}
	
	public static bool shadowButton(float x, float y, float w, float h, float size, string str, GUIStyle style, Color col)
	{
		// Also clears the hover background, so hovering doesn't paint the background again under
		// the shadow and text labels. size is the shadow offset in pixels.
		bool b = GUI.Button (new Rect (x, y, w, h), string.Empty, style);
		Color backup = style.normal.textColor;
		Texture2D backuptex = style.normal.background;
		Texture2D backuptex2 = style.hover.background;
		style.normal.textColor = col;
		style.normal.background = null;
		style.hover.background = null;
		
		GUI.Label (new Rect (x + size, y + size, w, h), str, style);
		
		style.normal.textColor = backup;
		GUI.Label (new Rect (x, y, w, h), str, style);
		style.normal.background = backuptex;
		style.hover.background = backuptex2;
		
		return b;
	}
		
	public static Vector2 stringRenderSize(string str, GUIStyle s)
	{
		// Pixel width and height that style s needs to draw str.
		return s.CalcSize (new GUIContent (str));
	}
	
	public static void setGUIAlpha(float a)
	{
		// Only alpha changes. It stays on GUI.color for all later drawing until set again.
		Color c = GUI.color;
		c.a = a;
		GUI.color = c;
	}

	public static Rect bestRect(Rect r, Texture2D t)
	{
		return bestRect (r, t, GUIAlign.Center);
	}

	public static Rect bestRect(Rect r, Texture2D t, GUIAlign al)
	{
		// Shrinks r to the largest rect with the texture's aspect ratio that fits inside r, never
		// exceeding the texture's native size. For example, r 200x100 with t 100x100 gives
		// 100x100, and r 100x300 with t 400x200 gives 100x50. Center keeps r's centre; GUIAlign
		// values without a case return r unchanged.
		switch (al) {
		case GUIAlign.Center:{
			Vector2 v = r.center;
			if(r.width >= t.width){
				r.width = t.width;
				if(r.height >= t.height){
					r.height = t.height;
				}else{
					r.width = t.width * r.height / t.height;
				}
			}else{
				if(r.height >= t.height){
					r.height = t.height * r.width / t.width;
				}else{
					// Both sides are too small, so aspect ratios are compared by
					// cross-multiplying. If r is relatively taller than the texture, width limits
					// the fit; otherwise height does. For example, r 50x80 with t 100x100 gives
					// 50x50.
					if(r.height * t.width >= r.width * t.height){
						r.height = t.height * r.width / t.width;
					}else{
						r.width = t.width * r.height / t.height;
					}
				}
			}
			r.center = v;
		}break;
		case GUIAlign.Left:{
			Vector2 v = r.center;
			if(r.width >= t.width){
				r.width = t.width;
				if(r.height >= t.height){
					r.height = t.height;
				}else{
					r.width = t.width * r.height / t.height;
				}
			}else{
				if(r.height >= t.height){
					r.height = t.height * r.width / t.width;
				}else{
					if(r.height * t.width >= r.width * t.height){
						r.height = t.height * r.width / t.width;
					}else{
						r.width = t.width * r.height / t.height;
					}
				}
			}
			// Setting width keeps r.x, so re-centring on r.x + width/2 leaves the left edge in
			// place while the vertical centre stays.
			v.x = r.x + r.width / 2;
			r.center = v;
		}break;
		}
		return r;
	}

	public static bool bigButton(Rect r, string txt, GUIStyle style)
	{
		Texture2D backuptex = style.normal.background;
		Texture2D backuptex2 = style.hover.background;
		// The background button uses r. The text button is invisible and twice as wide and tall
		// around the same centre, so a 100x40 button gets a 200x80 hit area. A click on either
		// counts. Both backgrounds are restored afterwards.
		bool re = GUI.Button (r, string.Empty, style);
		style.normal.background = null;
		style.hover.background = null;

		Vector2 v = r.center;
		r.width *= 2;
		r.height *= 2;
		r.center = v;
		re |= GUI.Button (r, txt, style);

		style.normal.background = backuptex;
		style.hover.background = backuptex2;
		return re;
	}

	public static bool bigButton(Rect r, Rect br, string txt, GUIStyle style)
	{
		Texture2D backuptex = style.normal.background;
		Texture2D backuptex2 = style.hover.background;
		// Same as the overload above, but the text and its larger hit area use the given br
		// instead of a doubled r.
		bool re = GUI.Button (r, string.Empty, style);
		style.normal.background = null;
		style.hover.background = null;
		
		re |= GUI.Button (br, txt, style);
		
		style.normal.background = backuptex;
		style.hover.background = backuptex2;
		return re;
	}

	// 价格标签 [M][G]
	public static void priceLabel(Rect r, string str, GUIStyle s)
	{
		// [M] is drawn as DataMgr.miIcon and [G] as DataMgr.moneyIcon, each one fontSize wide. The
		// total width is the text without markers plus one fontSize per marker. That total drives
		// MiddleCenter and MiddleRight alignment; any other alignment starts at r.x.
		int miindex = str.IndexOf("[M]");
		int mindex = str.IndexOf("[G]");

		float x = stringRenderSize(str.Replace("[M]", string.Empty).Replace("[G]", string.Empty), s).x;
		if(miindex >= 0)
			x += s.fontSize;
		if(mindex >= 0)
			x += s.fontSize;
		
		float dx = r.x;
		if(s.alignment == TextAnchor.MiddleCenter)
		{
			dx = r.x + (r.width - x) * 0.5f;
		}
		else if(s.alignment == TextAnchor.MiddleRight)
		{
			dx = r.x + r.width - x;
		}

		// With both markers, [M] is assumed to come first. The order is text before [M], the M
		// icon, the rest of the text with [G] removed, then the G icon, so "10[M]20[G]" draws
		// "10", icon, "20", icon. The prefix is removed with Replace, which drops every occurrence
		// of that substring.
		if (miindex >= 0 && mindex >= 0) {
			Rect op = r;

			string sub = str.Substring(0, miindex);
			float sw = stringRenderSize(sub, s).x;
			op.x = dx;
			op.width = sw;
			GUI.Label(op, sub, s);
			dx += sw;

			op.x = dx;
			op.width = s.fontSize;
			GUI.DrawTexture(op, DataMgr.miIcon, ScaleMode.ScaleToFit);
			dx += op.width;

			sub = str.Replace(str.Substring(0, miindex + 3), string.Empty).Replace("[G]", string.Empty);

			sw = stringRenderSize(sub, s).x;
			op.x = dx;
			op.width = sw;
			GUI.Label(op, sub, s);
			dx += sw;

			op.x = dx;
			op.width = s.fontSize;
			GUI.DrawTexture(op, DataMgr.moneyIcon, ScaleMode.ScaleToFit);
		} else {
			// With a single marker, the marker is removed and its icon is drawn after all the text
			// wherever it stood: "[M]100" draws "100" and then the icon.
			if(miindex >= 0){
				Rect op = r;
				string sub = str.Replace("[M]", string.Empty);
				float sw = stringRenderSize(sub, s).x;
				op.x = dx;
				op.width = sw;
				GUI.Label(op, sub, s);
				dx += sw;
				
				op.x = dx;
				op.width = s.fontSize;
				GUI.DrawTexture(op, DataMgr.miIcon, ScaleMode.ScaleToFit);
			}else if (mindex >= 0){
				Rect op = r;
				string  sub = str.Replace("[G]", string.Empty);
				float sw = stringRenderSize(sub, s).x;
				op.x = dx;
				op.width = sw;
				GUI.Label(op, sub, s);
				dx += sw;

				op.x = dx;
				op.width = s.fontSize;
				GUI.DrawTexture(op, DataMgr.moneyIcon, ScaleMode.ScaleToFit);
			}else{
				GUI.Label(r, str, s);
			}
		}
	}
	// 价格按钮
	public static bool priceButton(Rect r, string str, GUIStyle s)
	{
		// The empty-text button supplies the background and the click. priceLabel then draws only
		// text and icons, because the backgrounds are cleared until it returns.
		bool re = GUI.Button (r, string.Empty, s);
		Texture2D backuptex = s.normal.background;
		Texture2D backuptex2 = s.hover.background;
		s.normal.background = null;
		s.hover.background = null;
		priceLabel (r, str, s);
		s.normal.background = backuptex;
		s.hover.background = backuptex2;
		return re;
	}

	// 图标按钮
	public static bool imageButton(Rect r, string s, GUIStyle st, Texture2D tex)
	{
		// tex is drawn over the whole rect after the button, scaled to fit. The click still comes
		// from the button.
		bool re = GUI.Button(r, s, st);
		GUI.DrawTexture(r, tex, ScaleMode.ScaleToFit);
		return re;
	}
	
	// 大图标按钮
	public static bool imageBigButton(Rect r, Rect br, string s, GUIStyle st, Texture2D tex)
	{
		// The icon is a fixed 28x28, centred in r whatever r's size.
		bool re = Utility.bigButton (r, br, s, st);
		Vector2 v = r.center;
		r.width = r.height = 28;
		r.center = v;
		GUI.DrawTexture (r, tex, ScaleMode.ScaleToFit);

		return re;
	}

	#endregion

	public static string urlEncode(string str)
	{
		// Percent-encodes every UTF-8 byte, letters and digits included, in lowercase hex: "A b"
		// becomes "%41%20%62".
		StringBuilder sb = new StringBuilder ();
		byte[] bs = System.Text.Encoding.UTF8.GetBytes (str);
		for (int i = 0; i < bs.Length; i++) {
			sb.Append("%" + bs[i].ToString("x2"));
		}
		return sb.ToString();
	}

	public static string buildCombineDetails(PropData p, Combine m)
	{
		// Builds Unity rich text: the name, stars, a reagent header, up to three reagent lines, a
		// quoted hint, then the target and its type-specific stats. m.items and m.nums are read at
		// indices 0–2, so both need at least three entries; null item slots are skipped.
		StringBuilder sb = new StringBuilder ();
		sb.AppendLine (string.Format ("<color=white><size={0}>{1}</size></color>", Rector.fontSize (22), p.localName));
		sb.AppendLine (string.Format ("<color=white><size={0}>{1}</size></color>", Rector.fontSize (20), Utility.numToStars (p.level)));
		sb.AppendLine (string.Empty);

		sb.AppendLine (string.Format ("<color=white><size={0}>{1}:</size></color>", Rector.fontSize (20), DataMgr.localString("Reagent")));
		sb.AppendLine (string.Empty);
		if (m.items [0] != null) {
			sb.AppendLine(string.Format("<color=white><size={0}>{1}{2} x{3}</size></color>", Rector.fontSize(14), m.items[0].localName, numToStars(m.items[0].level), m.nums[0]));
		}
		if (m.items [1] != null) {
			sb.AppendLine(string.Format("<color=white><size={0}>{1}{2} x{3}</size></color>", Rector.fontSize(14), m.items[1].localName, numToStars(m.items[1].level), m.nums[1]));
		}
		if (m.items [2] != null) {
			sb.AppendLine(string.Format("<color=white><size={0}>{1}{2} x{3}</size></color>", Rector.fontSize(14), m.items[2].localName, numToStars(m.items[2].level), m.nums[2]));
		}
		sb.AppendLine (string.Empty);
		sb.AppendLine (string.Format ("<color=yellow><size={0}>\"{1}\"</size></color>", Rector.fontSize (16), DataMgr.localString("usetoproduceanewprop")));
		sb.AppendLine (string.Format ("<color=white><size={0}>{1}{2}</size></color>", Rector.fontSize (18), m.target.localName, numToStars (m.target.level)));
		// Bullet stats appear only when their rate is positive, and the localised strings act as
		// format templates. The critical multiplier is critical_damage*0.1+1, so 5 shows as 1.5.
		if (m.target.type.Equals ("bullet")) {
			Bullet b = DataMgr.bullet(m.target.tmpl);
			if(b.critical_rate > 0){
				sb.AppendLine (string.Format ("<color=white><size={0}>\"{1}\"</size></color>", Rector.fontSize (14),
				             string.Format(DataMgr.localString("equip:{0}%chancecriticaldamage{1}"), b.critical_rate, b.critical_damage * 0.1f + 1)));
			}
			if(b.vempiric_rate > 0){
				sb.AppendLine (string.Format ("<color=white><size={0}>\"{1}\"</size></color>", Rector.fontSize (14),
				                              string.Format(DataMgr.localString("equip:{0}%chancevempirehp{1}"), b.vempiric_rate, b.vempiric_hp)));
			}
			if(b.penetration_rate > 0){
				sb.AppendLine (string.Format ("<color=white><size={0}>\"{1}\"</size></color>", Rector.fontSize (14),
				                              string.Format(DataMgr.localString("equip:{0}%chancepenetration{1}"), b.penetration_rate, b.penetration_armor)));
			}
			if(b.aura1_rate > 0){
				sb.AppendLine (string.Format ("<color=white><size={0}>\"{1}\"</size></color>", Rector.fontSize (14),
				                              string.Format(DataMgr.localString("equip:{0}%chanceaura{1}"), b.aura1_rate, DataMgr.aura(b.aura1_tmpl).name)));
			}
		} else if (m.target.type.Equals ("gem")) {
			// Each positive gem stat is written as "+N" followed by its localised label.
			Gem g = DataMgr.gem(m.target.tmpl);
			if(g.hp > 0){
				sb.AppendLine (string.Format ("<color=white><size={0}>+{1}{2}</size></color>", Rector.fontSize (14),
				                              g.hp, DataMgr.localString("HP")));
			}
			if(g.armor > 0){
				sb.AppendLine (string.Format ("<color=white><size={0}>+{1}{2}</size></color>", Rector.fontSize (14),
				                              g.armor, DataMgr.localString("Armor")));
			}
			if(g.damage > 0){
				sb.AppendLine (string.Format ("<color=white><size={0}>+{1}{2}</size></color>", Rector.fontSize (14),
				                              g.damage, DataMgr.localString("Damage")));
			}
		}
		return sb.ToString();
	}

	public static string buildBulletDetails(PropData p, Bullet m)
	{
		// Same bullet stat lines as in buildCombineDetails, at size 16 and without the reagent
		// section.
		StringBuilder sb = new StringBuilder ();
		sb.AppendLine (string.Format ("<color=white><size={0}>{1}</size></color>", Rector.fontSize (22), p.localName));
		sb.AppendLine (string.Format ("<color=white><size={0}>{1}</size></color>", Rector.fontSize (20), Utility.numToStars (p.level)));
		sb.AppendLine (string.Empty);

		if(m.critical_rate > 0){
			sb.AppendLine (string.Format ("<color=white><size={0}>\"{1}\"</size></color>", Rector.fontSize (16),
			                              string.Format(DataMgr.localString("equip:{0}%chancecriticaldamage{1}"), m.critical_rate, m.critical_damage * 0.1f + 1)));
		}
		if(m.vempiric_rate > 0){
			sb.AppendLine (string.Format ("<color=white><size={0}>\"{1}\"</size></color>", Rector.fontSize (16),
			                              string.Format(DataMgr.localString("equip:{0}%chancevempirehp{1}"), m.vempiric_rate, m.vempiric_hp)));
		}
		if(m.penetration_rate > 0){
			sb.AppendLine (string.Format ("<color=white><size={0}>\"{1}\"</size></color>", Rector.fontSize (16),
			                              string.Format(DataMgr.localString("equip:{0}%chancepenetration{1}"), m.penetration_rate, m.penetration_armor)));
		}
		if(m.aura1_rate > 0){
			sb.AppendLine (string.Format ("<color=white><size={0}>\"{1}\"</size></color>", Rector.fontSize (16),
			                              string.Format(DataMgr.localString("equip:{0}%chanceaura{1}"), m.aura1_rate, DataMgr.aura(m.aura1_tmpl).name)));
		}

		return sb.ToString();
	}

	public static string buildCardDetails(PropData p, Card m)
	{
		// Name, stars and the quoted localised description.
		StringBuilder sb = new StringBuilder ();
		sb.AppendLine (string.Format ("<color=white><size={0}>{1}</size></color>", Rector.fontSize (22), p.localName));
		sb.AppendLine (string.Format ("<color=white><size={0}>{1}</size></color>", Rector.fontSize (20), Utility.numToStars (p.level)));
		sb.AppendLine (string.Empty);

		sb.AppendLine (string.Format ("<color=white><size={0}>\"{1}\"</size></color>", Rector.fontSize (16), p.localDesc));

		return sb.ToString();
	}

	public static string buildVIPCardDetails(PropData p)
	{
		StringBuilder sb = new StringBuilder ();
		sb.AppendLine (string.Format ("<color=white><size={0}>{1}</size></color>", Rector.fontSize (22), p.localName));
		// The star count comes from tmpl minus 100, so tmpl 103 shows three stars and tmpl 100 or
		// below shows none.
		sb.AppendLine (string.Format ("<color=white><size={0}>{1}</size></color>", Rector.fontSize (20), Utility.numToStars (p.tmpl - 100)));
		sb.AppendLine (string.Empty);
		
		sb.AppendLine (string.Format ("<color=white><size={0}>\"{1}\"</size></color>", Rector.fontSize (16), p.localDesc));

		return sb.ToString();
	}
	
	public static string buildPropDetails(PropData p)
	{
		// Generic item text: name, level stars and the quoted description.
		StringBuilder sb = new StringBuilder ();
		sb.AppendLine (string.Format ("<color=white><size={0}>{1}</size></color>", Rector.fontSize (22), p.localName));
		sb.AppendLine (string.Format ("<color=white><size={0}>{1}</size></color>", Rector.fontSize (20), Utility.numToStars (p.level)));
		sb.AppendLine (string.Empty);
		sb.AppendLine (string.Format ("<color=white><size={0}>\"{1}\"</size></color>", Rector.fontSize (16), p.localDesc));
		return sb.ToString();
	}

	#region UNITY

	// 设置物体的激活状态同时设置子物体的状态
	public static void setGameObjectActive(GameObject go, bool active)
	{
		// Only direct children are set; grandchildren keep their own active flag.
		go.SetActive (active);
		for (int i=0; i<go.transform.childCount; ++i) {
			go.transform.GetChild (i).gameObject.SetActive (active);
		}
	}

	// 判断一个物体是否在一个碰撞体上面
	public static bool onGround(Collider ground, Vector3 pos, out Vector3 gp, float offset = 0f)
	{
		// Same test as the overload below, with the surface normal discarded.
		Vector3 gn;
		return onGround (ground, pos, out gp, out gn, offset);
	}
	
	public static bool onGround(Collider ground, Vector3 pos, out Vector3 gp, out Vector3 gn, float offset = 0f)
	{
		RaycastHit rch;
		// Casts only against this collider, downward from 100 units above pos with a range of
		// 1000. It therefore finds surfaces from pos.y+100 down to pos.y-900.
		if (ground.Raycast (new Ray (pos + 100 * Vector3.up, Vector3.down), out rch, 1000)) {
			gp = rch.point;
			gn = rch.normal;
			float disy = rch.point.y - pos.y;
			// Squares compare the absolute vertical gap with offset. For example, pos.y 5.2, hit
			// 5.0 and offset 0.5 give 0.04 <= 0.25, so true. The default offset 0 needs an exact
			// match.
			return disy * disy <= offset * offset;
		}
		// On a miss, gp is pos dropped to y = 0 and the normal points up.
		gp = new Vector3(pos.x, 0, pos.z);
		gn = Vector3.up;
		return false;
	}

	#endregion

	#region code

	// 二进制数据转对象
	public static object byteToObject(byte[] bs)
	{
		// Deserializes with BinaryFormatter. Any exception is logged through Log.err and null is
		// returned.
		try{
			MemoryStream newMs = new MemoryStream(bs);
			BinaryFormatter newBf = new BinaryFormatter();
			newMs.Position = 0;
			
			return newBf.Deserialize(newMs);
		} catch(Exception e) {
			Log.err("[byteToObject] error is " + e.ToString());
		}
		return null;
	}
	// 二进制数据转对象
	public static object byteToObject(byte[] bs, int index, int len)
	{
		// Reads only len bytes starting at index; positions in the stream are relative to that
		// segment.
		try{
			MemoryStream newMs = new MemoryStream(bs, index, len);
			BinaryFormatter newBf = new BinaryFormatter();
			newMs.Position = 0;
			
			return newBf.Deserialize(newMs);
		} catch(Exception e) {
			Log.err("[byteToObject] error is " + e.ToString());
		}
		return null;
	}
	// 对象转二进制数据
	public static byte[] objectToByte(object obj)
	{
		// Serializes with BinaryFormatter, which needs obj's types marked Serializable. Failures
		// are logged and return null.
		try{
			MemoryStream ms = new MemoryStream();
			BinaryFormatter bf = new BinaryFormatter();
			bf.Serialize(ms, obj);
			return ms.ToArray();
		}catch(Exception e){
			Log.err("[objectToByte] error is " + e.ToString());
		}
		return null;
	}
	#endregion
	
	// 浮点数转整数
	public static int floatToInt(float f)
	{
		// Truncates toward zero, but bumps up when the fraction is at least 0.99: 2.9999 gives 3
		// and 2.98 gives 2. Negative fractions never bump, so -2.999 gives -2.
		int i = (int)f;
		if(f - i >= 0.99f)
			++ i;
		return i;
	}
	
	/*
	* verCode字符串转整数
	*/
	public static int verCode(string version)
	{
		// Removes "cs" anywhere, then reads the dot-separated parts as base-100 digits: "1.2.3"
		// gives 10203 and "cs1.2" gives 102. Parts of 100 or more overlap the next digit, and a
		// non-numeric part throws from int.Parse.
		version = version.Replace("cs", string.Empty);

		string[] vs = version.Split(new char[]{'.'});
		int tc = 0;
		for(int i = 0; i < vs.Length; ++i) {
			tc += int.Parse(vs[i]) * (int)Math.Pow(100, vs.Length - i - 1);		
		}

		return tc;
	}

	/*
	* verCode int to string
	*/
	public static string verString(int verCode)
	{
		// Inverse of verCode for three-part codes. The code is left-padded to six digits and split
		// in pairs: 10203 becomes "010203", then "1.2.3".
		string raw = verCode.ToString();
		int num = 6 - raw.Length;
		for(int i=0;i<num;i++)
		{
			raw = string.Format("0{0}", raw);
		}
		int big = int.Parse(raw.Substring(0, 2));
		int mid = int.Parse(raw.Substring(2, 2));
		int little = int.Parse(raw.Substring(4, 2));
		return string.Format("{0}.{1}.{2}", big, mid, little);
	}
	
	// 数值伪装
	public static int maskValue(int value)
	{
		// Applies (value + intMaskValue1) * intMaskValue2 + intMaskValue3 and then a bitwise
		// complement. unmaskValue is exact only if this stays within int range and intMaskValue2
		// is nonzero.
		value = (value + DataMgr.intMaskValue1) * DataMgr.intMaskValue2 + DataMgr.intMaskValue3;
		return ~value;
	}
	// 数值伪装还原
	public static int unmaskValue(int mask)
	{
		// Undoes the steps in reverse order, starting with the complement that was applied last.
		mask = ~mask;
		mask = (mask - DataMgr.intMaskValue3) / DataMgr.intMaskValue2 - DataMgr.intMaskValue1;
		return mask;
	}
	
	// 数值伪装
	public static float maskValue(float value)
	{
		// The float form has no complement. Its round trip is approximate because of rounding,
		// which is why checkMaskedValue uses a tolerance.
		return (value + DataMgr.floatMaskValue1) * DataMgr.floatMaskValue2 + DataMgr.floatMaskValue3;
	}
	// 数值伪装还原
	public static float unmaskValue(float mask)
	{
		return (mask - DataMgr.floatMaskValue3) / DataMgr.floatMaskValue2 - DataMgr.floatMaskValue1;
	}

	public static bool checkMaskedValue(float value, float mask)
	{
		// Re-masks the plain value and accepts a difference below 0.01 in masked units.
		return Mathf.Abs (maskValue (value) - mask) < 0.01f;
	}
	
	public static bool checkMaskedValue(int value, int mask)
	{
		// Ints are compared exactly after re-masking.
		int t = maskValue (value);
		return t == mask ;
	}

	public static bool isValidEmail(string str)
	{
		return Regex.IsMatch(str,@"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");
	}

	// 去除非法字符串
	public static string trimAccountName(string str)
	{
		// Removes separators, quotes, brackets, commas and spaces, then keeps at most 10
		// characters. "ab cd;ef" becomes "abcdef" and "abcdefghijkl" becomes "abcdefghij"; tabs
		// and other characters are kept.
		str = str.Replace ("|", string.Empty);
		str = str.Replace(";", string.Empty);
		str = str.Replace(":", string.Empty);
		str = str.Replace("/", string.Empty);
		str = str.Replace("\\", string.Empty);
		str = str.Replace("\"", string.Empty);
		str = str.Replace("'", string.Empty);
		str = str.Replace("}", string.Empty);
		str = str.Replace("{", string.Empty);
		str = str.Replace("[", string.Empty);
		str = str.Replace("]", string.Empty);
		str = str.Replace("<", string.Empty);
		str = str.Replace(">", string.Empty);
		str = str.Replace(",", string.Empty);
		str = str.Replace(" ", string.Empty);
		str = str.Length > 10 ? str.Substring (0, 10) : str;
		return str;
	}

	public static string stringToUtf8Code(string str)
	{
		StringBuilder sb = new StringBuilder ();
		char[] cs = str.ToCharArray ();
		foreach(char c in cs) {
			int i = Convert.ToInt32(c);
			sb.Append(string.Format(@"\u{0}", Convert.ToString(i, 16)));
		}
		return sb.ToString ();
	}

	public static string utf8CodeToString(string str)
	{
		string charset = @"\u";
		// Splits on the characters '\' and 'u' separately, which hex digits never contain. Empty
		// entries are dropped, so the leading separator adds no part.
		string[] cs = str.Split(charset.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

		StringBuilder sb = new StringBuilder ();
		for(int i=0; i<cs.Length; i++) {
			int codePoint = int.Parse(cs[i], System.Globalization.NumberStyles.HexNumber);

			// A negative value only comes from eight hex digits with the top bit set, e.g.
			// "ffffffff" gives -1 and prints "?". Values up to 0xFFFF are cast directly, lone
			// surrogates included, and larger ones become a surrogate pair.
			if(codePoint < 0x0000 || codePoint > 0x10FFFF) {
				sb.Append("?");
			}else if(codePoint <= 0xFFFF) {
				sb.Append((char)codePoint);
			}else{
				sb.Append(char.ConvertFromUtf32(codePoint));
			}
			
		}
		return sb.ToString();
	}
}
