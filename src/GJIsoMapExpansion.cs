/*
 * Describes a rectangular map area by id, origin and size, with a default size of 20x20. It
 * converts to and from three formats: a string-keyed dictionary, a compact binary record and a
 * colon-separated text code. The dictionary and binary forms write width and height only when they
 * differ from the default, while the text code always carries all five fields.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using NorteNia.Utilities;
using UnityEngine;

[System.Serializable]
public class GJIsoMapExpansion
{
    const int DEFAULT_WIDTH = 20;
    const int DEFAULT_HEIGHT = 20;

    public int id;
    public int x;
    public int y;
    public int width = DEFAULT_WIDTH;
    public int height = DEFAULT_HEIGHT;

    [System.NonSerialized]
    public bool debug_visible = false;

    public GJIsoMapExpansion() { }

    public GJIsoMapExpansion(Dictionary<string, object> table)
    {
        id = table.GetInt("id");
        x = table.GetInt("x");
        y = table.GetInt("y");
        // Missing w or h keys leave the default values in place.
        width = table.GetInt("w", width);
        height = table.GetInt("h", height);
    }

    public GJIsoMapExpansion(BinaryReader reader)
    {
        id = reader.ReadInt32();
        x = reader.ReadInt32();
        y = reader.ReadInt32();
        // Bit 1 marks a stored width and bit 2 a stored height, each stored as one byte; the read
        // order must match ToBinary.
        byte flags = reader.ReadByte();
        if ((flags & 1) != 0)
            width = (int)reader.ReadByte();
        if ((flags & 2) != 0)
            height = (int)reader.ReadByte();
    }

    public Dictionary<string, object> ToEncode()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("id", id);
        dict.Add("x", x);
        dict.Add("y", y);
        if (width != DEFAULT_WIDTH)
            dict.Add("w", width);
        if (height != DEFAULT_HEIGHT)
            dict.Add("h", height);
        return dict;
    }

    public void ToBinary(BinaryWriter writer)
    {
        writer.Write(id);
        writer.Write(x);
        writer.Write(y);

        // A width of 30 with the default height gives flags 1 followed by a single byte 30; sizes
        // are written as one byte each, so only values 0..255 round-trip.
        byte flags = 0;
        if (width != DEFAULT_WIDTH) flags |= 1;
        if (height != DEFAULT_HEIGHT) flags |= 2;
        writer.Write(flags);
        if (width != DEFAULT_WIDTH)
            writer.Write((byte)width);
        if (height != DEFAULT_HEIGHT)
            writer.Write((byte)height);
    }

    /// <summary>
    /// Id 3 at (10,20) with the default size gives "3:10:20:20:20".
    /// </summary>
    public void ToGJCode(StringBuilder sb)
    {
        sb.Append(id);
        sb.Append(":");
        sb.Append(x);
        sb.Append(":");
        sb.Append(y);
        sb.Append(":");
        sb.Append(width);
        sb.Append(":");
        sb.Append(height);
    }

    public static GJIsoMapExpansion FromGJCode(string input)
    {
        GJIsoMapExpansion e = new GJIsoMapExpansion();
        // Expects at least five numeric fields; int.Parse throws on non-numeric text, and a string
        // with fewer fields throws on indexing.
        string[] parts = input.Split(':');
        e.id = int.Parse(parts[0]);
        e.x = int.Parse(parts[1]);
        e.y = int.Parse(parts[2]);
        e.width = int.Parse(parts[3]);
        e.height = int.Parse(parts[4]);
        return e;
    }

    public static GJIsoMapExpansion FindExpansionUnderXY(List<GJIsoMapExpansion> active_expansions, int x, int y)
    {
        foreach (var e in active_expansions)
        {
            // Bounds are half-open; with overlapping areas, the first one in list order is
            // returned.
            if (x >= e.x && y >= e.y && x < e.x + e.width && y < e.y + e.height)
            {
                return e;
            }
        }

        return null;
    }

    public static bool IsPointOnExpansion(List<GJIsoMapExpansion> active_expansions, int x, int y)
    {
        return FindExpansionUnderXY(active_expansions, x, y) != null;
    }
}
