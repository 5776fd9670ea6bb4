/*
 * One entry of a phase's friend-build list: a cri_price, which
 * CityObjectPhase.AddFriendToResDescription puts on the requirement entry, and a friend_type
 * defaulting to 1.
 */
using System;


[Serializable]
public class BuildByFriendData
{
    public int cri_price;
    public int friend_type = 1;
}
