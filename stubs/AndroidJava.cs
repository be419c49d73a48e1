// Stand-in for Unity's Android bridge (AndroidJavaClass, AndroidJavaObject) and the device behind it:
// only the Java members src/AndroidUtil.cs and src/BaseAds.cs call, answered from AndroidDevice, whose
// values the start program or a test sets. Any other class or member throws NotSupportedException.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	/// <summary>
	/// The device the bridge answers for. Set it before the first read: AndroidUtil caches what it reads.
	/// </summary>
	public static class AndroidDevice
	{
		public static int SDK_INT = 28;
		public static int targetSdkVersion = 28;
		/// <summary>Full names, such as "android.permission.WRITE_EXTERNAL_STORAGE".</summary>
		public static HashSet<string> grantedPermissions = new HashSet<string>();
		/// <summary>What Environment.getExternalStorageState says: "mounted", "mounted_ro", "removed"...</summary>
		public static string externalStorageState = "mounted";
		public static string android_id = "0123456789abcdef";
		/// <summary>Holds data/files, data/cache, external/files and external/cache, made when asked for.</summary>
		public static string baseFolder = Path.Combine(Path.GetTempPath(), "android-device", Application.identifier);
	}

	public class AndroidJavaObject : IDisposable
	{
		readonly string className;
		readonly string path;
		bool disposed;

		public AndroidJavaObject(string className)
		{
			this.className = className;
		}

		AndroidJavaObject(string className, string path) : this(className)
		{
			this.path = path;
		}

		public T Get<T>(string fieldName) => (T)Answer(fieldName, null, false);
		public T GetStatic<T>(string fieldName) => (T)Answer(fieldName, null, true);
		public T Call<T>(string methodName, params object[] args) => (T)Answer(methodName, args, false);
		public T CallStatic<T>(string methodName, params object[] args) => (T)Answer(methodName, args, true);
		public void Dispose() => disposed = true;

		static AndroidJavaObject Folder(string area, string name)
		{
			var dir = Path.GetFullPath(Path.Combine(AndroidDevice.baseFolder, area, name));
			Directory.CreateDirectory(dir);
			return new AndroidJavaObject("java.io.File", dir);
		}

		// Static members are keyed Class::member, instance ones Class.member.
		object Answer(string member, object[] args, bool isStatic)
		{
			if (disposed)
				throw new ObjectDisposedException(className);
			bool mounted = AndroidDevice.externalStorageState == "mounted";
			int Granted(bool ownPackage) => ownPackage && AndroidDevice.grantedPermissions.Contains((string)args[0]) ? 0 : -1;
			var key = className + (isStatic ? "::" : ".") + member;
			switch (key)
			{
				case "android.os.Build$VERSION::SDK_INT": return AndroidDevice.SDK_INT;
				case "com.unity3d.player.UnityPlayer::currentActivity": return new AndroidJavaObject("android.app.Activity");
				case "android.app.Activity.getApplicationInfo": return new AndroidJavaObject("android.content.pm.ApplicationInfo");
				case "android.content.pm.ApplicationInfo.targetSdkVersion": return AndroidDevice.targetSdkVersion;
				// Activity.checkSelfPermission came with API 23.
				case "android.app.Activity.checkSelfPermission" when AndroidDevice.SDK_INT >= 23: return Granted(true);
				case "android.app.Activity.getPackageManager": return new AndroidJavaObject("android.content.pm.PackageManager");
				case "android.content.pm.PackageManager.checkPermission": return Granted((string)args[1] == Application.identifier);
				case "android.app.Activity.getFilesDir": return Folder("data", "files");
				case "android.app.Activity.getCacheDir": return Folder("data", "cache");
				// As on Android, the external folders are null while that storage is not mounted.
				case "android.app.Activity.getExternalFilesDir": return mounted ? Folder("external", "files") : null;
				case "android.app.Activity.getExternalCacheDir": return mounted ? Folder("external", "cache") : null;
				case "java.io.File.getAbsolutePath": return path;
				case "android.os.Environment::getExternalStorageState": return AndroidDevice.externalStorageState;
				case "android.app.Activity.getContentResolver": return new AndroidJavaObject("android.content.ContentResolver");
				case "android.provider.Settings$Secure::getString": return (string)args[1] == "android_id" ? AndroidDevice.android_id : null;
				default: throw new NotSupportedException(key + " is not on the stand-in device (API " + AndroidDevice.SDK_INT + ")");
			}
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}
