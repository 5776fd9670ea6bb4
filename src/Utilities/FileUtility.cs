using System;
using System.IO;
using UnityEngine;

namespace Utilities
{
	public static class FileUtility
	{
		// True when the file at path can be opened for writing (it is created in an existing folder if needed).
		public static bool IsFileWritable(string path)
		{
			if (string.IsNullOrEmpty(path))
				return false;
			bool existed = File.Exists(path);
			try
			{
				using (new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
				{
				}
				if (!existed)
					File.Delete(path);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		// The file's place in the application's persistent data folder.
		public static string GetPersistentFile(string filename)
		{
			return Path.Combine(Application.persistentDataPath, filename.TrimStart('/'));
		}
	}
}
