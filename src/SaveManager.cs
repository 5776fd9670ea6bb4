using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;

/// <summary>
/// Keeps the player's save in two files under the given folder, written in turn, so that a broken write
/// leaves the previous save. A save is binary (Player.ToBinary, ".bin") or text (JSON or GJCode, ".txt").
/// PlayerPrefs "lastSavePathes" holds the path of every slot that holds the latest save (joined by ":|:").
/// </summary>
public class SaveManager
{
	private const string SLOT_NAME = "player_save_";
	private const string LAST_SAVE_PATHES = "lastSavePathes";
	private static readonly string[] Slots = { "a", "b" };

	private readonly string folder;
	private readonly object fileLock = new object();
	private int nextSlot;
	private byte[] lastData;

	public SaveManager(string folder)
	{
		this.folder = folder;
		// The slot after the latest save is written next.
		string last = PlayerPrefs.GetString(LAST_SAVE_PATHES, string.Empty);
		if (last.Contains(SLOT_NAME + Slots[0] + "."))
			nextSlot = 1;
	}

	public void SaveToFile(byte[] data, bool sync)
	{
		Save(data, ".bin", sync);
	}

	public void SaveToFile(string data, bool sync)
	{
		Save(Encoding.UTF8.GetBytes(data ?? string.Empty), ".txt", sync);
	}

	// Every save found, by path: byte[] for binary saves, string for text saves; null when there is none.
	public Dictionary<string, object> GetSave()
	{
		var saves = new Dictionary<string, object>();
		lock (fileLock)
		{
			foreach (string slot in Slots)
			{
				string bin = SlotPath(slot, ".bin"), txt = SlotPath(slot, ".txt");
				if (File.Exists(bin))
					saves[bin] = File.ReadAllBytes(bin);
				if (File.Exists(txt))
					saves[txt] = File.ReadAllText(txt, Encoding.UTF8);
			}
		}
		return saves.Count > 0 ? saves : null;
	}

	private string SlotPath(string slot, string ext)
	{
		return Path.Combine(folder, SLOT_NAME + slot + ext);
	}

	private void Save(byte[] data, string ext, bool sync)
	{
		string slot = Slots[nextSlot];
		nextSlot = (nextSlot + 1) % Slots.Length;
		string path = SlotPath(slot, ext);
		string other = SlotPath(slot, ext == ".bin" ? ".txt" : ".bin");
		// The same save written into the other slot too (a save both local and for the server) adds its path.
		string last = PlayerPrefs.GetString(LAST_SAVE_PATHES, string.Empty);
		bool same = lastData != null && data.AsSpan().SequenceEqual(lastData);
		PlayerPrefs.SetString(LAST_SAVE_PATHES, !same ? path : last.Contains(path) ? last : last + ":|:" + path);
		lastData = data;
		if (sync)
			Write(path, other, data);
		else
			ThreadPool.QueueUserWorkItem(_ => Write(path, other, data));
	}

	private void Write(string path, string other, byte[] data)
	{
		lock (fileLock)
		{
			try
			{
				Directory.CreateDirectory(folder);
				File.WriteAllBytes(path, data);
				if (File.Exists(other))
					File.Delete(other);
			}
			catch (Exception e)
			{
				Debug.LogError("SaveManager: can't write " + path + ": " + e.Message);
			}
		}
	}
}
