/*
 * Holds one weighted range and draws a uniform integer from it.
 */
using System;
using UnityEngine;
public class GameResVariation
{
    public float chance;
    public int max;
    public int min;
    public int item_id = -1;
    public GameResVariation()
	{
	}
	public int GetValue()
	{
        // Flooring Range(min, max + 0.999999) makes max reachable: min 5 and max 10 yield 5
        // through 10.
        int value = (int)Mathf.Floor(UnityEngine.Random.Range(min, max + 0.999999f));
        return value;
	}
    public ItemsCount GetItemIdValue()
    {
        int value = (int)Mathf.Floor(UnityEngine.Random.Range(min, max + 0.999999f));
        ItemsCount id2val = new ItemsCount(item_id,value);
        return id2val;
    }
}
