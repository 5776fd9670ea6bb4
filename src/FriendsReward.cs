/*
 * Pairs a friends count with its GameRes reward.
 */
using System;

[Serializable]
public class FriendsReward
{
    public int friends_count;
    public GameRes reward;
}
