/*
 * Queries the running Android system through Unity's Java bridge: API level, target SDK, external
 * storage state, permission checks and the app's file and cache directories. Each Java call gets
 * the current activity through processActivity, runs a delegate on it and disposes the Java
 * wrappers afterward. API level, target SDK and paths are cached in static fields after the first
 * successful read, with 0 or null meaning not read yet.
 */
using UnityEngine;
using System;

public static class AndroidUtil
{
	const int VERSION_CODE_K = 19;
	const int VERSION_CODE_M = 23;
	const int PERMISSION_GRANTED = 0;
	
	public static int apiLevel
	{
		get
		{
			// A real SDK_INT is positive, so after the first read the Java call is not repeated.
			if (_apiLevel == 0)
			{
				using (var version = new AndroidJavaClass("android.os.Build$VERSION"))
				{
					_apiLevel = version.GetStatic<int>("SDK_INT");
				}
			}
			return _apiLevel;
		}
	}
	static int _apiLevel;

	public static int targetSdkVersion
	{
		get 
		{
			if (_targetSdkVersion == 0)
			{
				processActivity(delegate(AndroidJavaObject activity)
				{
					using (var applicationInfo = activity.Call<AndroidJavaObject>("getApplicationInfo")) {
						_targetSdkVersion = applicationInfo.Get<int>("targetSdkVersion");
					}
				});
			}
			return _targetSdkVersion;
		}
	}
	static int _targetSdkVersion;

	public static bool writeableExternalStorage
	{
		get
		{
			// From API 19 onward access is assumed without checking; older versions need a mounted
			// volume and the write permission.
			if (apiLevel >= VERSION_CODE_K)
				return true;
			
			if (getExternalStorageState() == "mounted")
			{
				if (checkSelfPermission(AndroidPermission.WRITE_EXTERNAL_STORAGE))
				{
					return true;
				}
			}

			return false;
		}
	}
	
	public static bool readableExternalStorage
	{
		get
		{
			if (apiLevel >= VERSION_CODE_K)
				return true;
			
			var state = getExternalStorageState();
			
			// Read access also accepts a read-only mount, and the read permission or the write one.
			if (state == "mounted" || state == "mounted_ro")
			{
				if (checkSelfPermission(AndroidPermission.READ_EXTERNAL_STORAGE) || checkSelfPermission(AndroidPermission.WRITE_EXTERNAL_STORAGE))
				{
					return true;
				}
			}
			
			return false;
		}
	}
	
	static string _internalCachePath = null;
	static string _externalFilesPath = null;
	static string _externalCachePath = null;
	
	public static string internalFilesPath
	{
		get
		{
			if (_internalFilesPath == null)
			{
				_internalFilesPath = getPath(delegate(AndroidJavaObject activity)
				                             {
					return activity.Call<AndroidJavaObject>("getFilesDir");
				});
			}
			return _internalFilesPath;
		}
	}
	static string _internalFilesPath = null;
	
	public static string internalCachePath
	{
		get
		{
			if (_internalCachePath == null)
			{
				_internalCachePath = getPath(delegate(AndroidJavaObject activity)
				                             {
					return activity.Call<AndroidJavaObject>("getCacheDir");
				});
			}
			return _internalCachePath;
		}
	}
	
	public static string externalFilesPath
	{
		get
		{
			// The path is fetched only while storage counts as writeable; otherwise null is
			// returned and the lookup is tried again on the next read.
			if (_externalFilesPath == null && writeableExternalStorage)
			{
				_externalFilesPath = getPath(delegate(AndroidJavaObject activity)
				                             {
					// Passing null asks for the app's root external files directory rather than a
					// typed subfolder.
					return activity.Call<AndroidJavaObject>("getExternalFilesDir", (null));
				});
			}
			return _externalFilesPath;
		}
	}
	
	public static string externalCachePath
	{
		get
		{
			if (_externalCachePath == null && writeableExternalStorage)
			{
				_externalCachePath = getPath(delegate(AndroidJavaObject activity)
				                             {
					return activity.Call<AndroidJavaObject>("getExternalCacheDir");
				});
			}
			return _externalCachePath;
		}
	}
	
	public static bool checkSelfPermission(AndroidPermission permission)
	{
		// Builds the full permission name from the enum name, e.g. WRITE_EXTERNAL_STORAGE becomes
		// android.permission.WRITE_EXTERNAL_STORAGE.
		return checkSelfPermission("android.permission." + permission.ToString());
	}
	
	public static bool checkSelfPermission(string permission)
	{
		bool result = false;
		// API 23 and later ask the activity; earlier versions ask the PackageManager about this
		// app's identifier. Either way only PERMISSION_GRANTED (0) counts, and result stays false
		// if the delegate never sets it.
		if (apiLevel >= VERSION_CODE_M)
		{
			processActivity(delegate(AndroidJavaObject activity)
			{
				result = (activity.Call<int>("checkSelfPermission", permission) == PERMISSION_GRANTED);
			});
		}
		else
		{
			processActivity(delegate(AndroidJavaObject activity) {
				using (var pm = activity.Call<AndroidJavaObject>("getPackageManager"))
				{
					result = (pm.Call<int>("checkPermission", permission, Application.identifier) == PERMISSION_GRANTED);
				}
			});
		}
		return result;
	}
	
	public static string getExternalStorageState()
	{
		using (var environment = new AndroidJavaClass("android.os.Environment"))
		{
			return environment.CallStatic<string>("getExternalStorageState");
		}
	}
	
	private static void processActivity(Action<AndroidJavaObject> func)
	{
		// Both wrappers are disposed once func returns, so func must finish its work with the
		// activity before returning.
		using (var player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using (var activity = player.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				func(activity);
			}
		}
	}
	
	private static string getPath(Func<AndroidJavaObject, AndroidJavaObject> func)
	{
		string path = null;
		
		processActivity(delegate(AndroidJavaObject activity)
		                {
			using (var file = func(activity)) 
			{
				// A null File from Java, such as an unavailable external directory, leaves the
				// path null.
				if (file != null)
				{
					path = file.Call<string>("getAbsolutePath");
				}
			}
		});
		
		return path;
	}
	
}
