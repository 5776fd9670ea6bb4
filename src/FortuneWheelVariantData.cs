/*
 * Fortune wheel setup for a player level range: item ids plus a list of float chances.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class FortuneWheelVariantData
{
	public int lvl_min;
	public int lvl_max;
	public List<int> items = new List<int>();
	public List<float> chance = new List<float>();
}
