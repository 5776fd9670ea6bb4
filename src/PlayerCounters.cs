/*
 * Holds two integer counters and converts them to and from three formats: a dictionary with short
 * keys, a binary stream that starts with a bitmask, and comma-separated text. Each format has its
 * own pair of methods, and data written by one pair can be read back only by the matching pair.
 * Counters that are zero are left out of the dictionary and binary forms, so NeedSave is true
 * exactly when either form would carry a value.
 */
using UnityEngine;
using NorteNia.Utilities;
using System.Collections.Generic;
using System.Text;

[System.Serializable]
public class PlayerCounters 
{
    public int     total_food_spent;
    public int     total_exp_bought;

    public PlayerCounters()
	{
	} //constructor

    public bool NeedSave()
    {
        return (total_exp_bought != 0 || total_food_spent != 0);
    }

    public System.Collections.Generic.Dictionary<string, object> ToEncode()
    {
        System.Collections.Generic.Dictionary<string, object> _resultTable = new System.Collections.Generic.Dictionary<string, object>();

        if (total_food_spent != 0)
            _resultTable.Add("tfs", total_food_spent);

        if (total_exp_bought != 0)
            _resultTable.Add("teb", total_exp_bought);

        return _resultTable;
    } //ToEncode

	public void ToBinary(System.IO.BinaryWriter writer)
	{
        byte writeMask = 0;

        // Bit 0 marks food and bit 1 marks exp. The values follow the mask in the same order
        // FromBinary reads them. Example: food 5, exp 0 gives mask 1 and then a single Int32 of 5,
        // five bytes in all.
        if (total_food_spent != 0)
            writeMask |= (1 << 0);

        if (total_exp_bought != 0)
            writeMask |= (1 << 1);
        

        writer.Write(writeMask);

        if (total_food_spent != 0)
            writer.Write(total_food_spent);

        if (total_exp_bought != 0)
            writer.Write(total_exp_bought);
	} //ToBinary

    public void FromBinary(System.IO.BinaryReader reader)
    {
        byte readMask = reader.ReadByte();

        // A field whose bit is clear keeps its current value rather than being reset to zero.
        if ((readMask & (1 << 0)) != 0)
            total_food_spent = reader.ReadInt32();

        if ((readMask & (1 << 1)) != 0)
            total_exp_bought = reader.ReadInt32();
    } //FromBinary

    public void ToDecode(System.Collections.Generic.Dictionary<string, object> table)
    {
        if (table != null)
        {
            total_food_spent = table.GetInt("tfs", total_food_spent);
            total_exp_bought = table.GetInt("teb", total_exp_bought);
        }
    } //ToDecode
    public void ToGJCode(StringBuilder sb)
    {
        // Leaves a trailing comma. Example: 3 and 7 give "3,7,", which FromGJCode splits into
        // three parts, so the length check still passes.
        sb.Append(total_food_spent);
        sb.Append(",");
        sb.Append(total_exp_bought);
        sb.Append(",");
    }
    public void FromGJCode(string inp)
    {
        string[] arr = inp.Split(',');

        // With fewer than two parts the fields stay unchanged. A non-numeric part makes int.Parse
        // throw instead.
        if (arr.Length < 2)
        {
            Debug.LogError("PlayerCounters.FromGJCode error: " + inp);
            return;
        }

        total_food_spent = int.Parse(arr[0]);
        total_exp_bought = int.Parse(arr[1]);
    }
} //class PlayerCounters
