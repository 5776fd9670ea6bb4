/*
 * Serializable container with a list of day numbers and a list of GameRes rewards.
 */
using System.Collections.Generic;
using System;


[Serializable]
public class DayReward
{
    public List<int> day_list = new List<int>();
    public List<GameRes> day_reward = new List<GameRes>();
}
