// Stand-in for the Unity engine (UnityEngine.SystemInfo): describes a plain Android phone; the unique id is
// derived from the data folder, so each data folder is one device.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string deviceModel => "Stand-in Android Phone";
		public static string deviceName => "stand-in";
		public static string operatingSystem => "Android OS 9 / API-28";
		public static string graphicsDeviceName => "Stand-in GPU";
		public static int systemMemorySize => 2048;
		public static int graphicsMemorySize => 512;
		public static string deviceUniqueIdentifier =>
			BitConverter.ToString(MD5.HashData(Encoding.UTF8.GetBytes(Application.persistentDataPath))).Replace("-", "").ToLowerInvariant();
	}
}
