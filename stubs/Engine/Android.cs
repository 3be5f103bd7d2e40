// Stand-in for Unity's Android interop (AndroidJavaClass, AndroidJavaObject) and the device behind
// it: an activity whose window service and configuration answer the display's rotation and the
// configured orientation, which the start may set.
using System;

namespace UnityEngine
{
	public static class AndroidDevice
	{
		// Surface.ROTATION_0..270 as 0..3; Configuration.ORIENTATION_PORTRAIT 1, LANDSCAPE 2.
		public static int rotation = 0;
		public static int orientation = 1;
	}

	public class AndroidJavaObject : IDisposable
	{
		protected readonly string _className;
		public AndroidJavaObject(string className) { _className = className; }

		public T Call<T>(string methodName, params object[] args)
		{
			object result;
			// Only these calls get an answer in this stub; any other method name throws, where
			// Unity would call the Java method itself.
			switch (_className + "." + methodName)
			{
				case "android.app.Activity.getSystemService": result = new AndroidJavaObject("android.view.WindowManager"); break;
				case "android.app.Activity.getResources": result = new AndroidJavaObject("android.content.res.Resources"); break;
				case "android.content.res.Resources.getConfiguration": result = new AndroidJavaObject("android.content.res.Configuration"); break;
				case "android.view.WindowManager.getDefaultDisplay": result = new AndroidJavaObject("android.view.Display"); break;
				case "android.view.Display.getRotation": result = AndroidDevice.rotation; break;
				default: throw new InvalidOperationException("No method " + methodName + " on " + _className);
			}
			return (T)result;
		}

		public T Get<T>(string fieldName)
		{
			if (_className == "android.content.res.Configuration" && fieldName == "orientation") return (T)(object)AndroidDevice.orientation;
			throw new InvalidOperationException("No field " + fieldName + " on " + _className);
		}

		public T GetStatic<T>(string fieldName)
		{
			if (_className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity") return (T)(object)new AndroidJavaObject("android.app.Activity");
			throw new InvalidOperationException("No static " + fieldName + " on " + _className);
		}

		/// <summary>
		/// Releases nothing in this stub, unlike Unity, whose Dispose frees the reference to the
		/// Java object.
		/// </summary>
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
