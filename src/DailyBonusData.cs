/*
 * Daily login bonus table: daily_bonuses holds one OneDayBonusData per day of a DAY_IN_ROW-day
 * cycle, and the player's day and week streaks choose which entry to award.
 */
using System.Collections.Generic;
using System;


[Serializable]
public class DailyBonusData
{
    public static int DAY_IN_ROW = 5;
    public static int WEEK_IN_ROW = 4;

    public List<OneDayBonusData> daily_bonuses = new List<OneDayBonusData>();
    public List<GameRes> weeks_bonuses = new List<GameRes>();

    public List<string> week4_left_icon_ids = new List<string>();
    public List<GameRes> week4_mega_bonuses = new List<GameRes>();

    public int day_n
    {
        get
        {
            return MainGame.player.days_in_row;
        }
    }

    public int week_n
    {
        get
        {
            return MainGame.player.weeks_in_row;
        }
    }

    public int day_in_week
    {
        get
        {
            // Maps the streak to 1..DAY_IN_ROW rather than 0-based: day 7 gives 2, day 10 gives 5.
            int temp = day_n % DAY_IN_ROW;
            return temp == 0 ? DAY_IN_ROW : temp;
        }
    }

    public int week_in_list
    {
        get
        {
            int temp = week_n % WEEK_IN_ROW;
            return temp == 0 ? WEEK_IN_ROW : temp;
        }
    }

    public GameRes GetCurDayBonuses()
    {
        int temp_day = day_in_week;
        // A day beyond the list is clamped to its last entry; the index below is one less than the
        // day.
        if (temp_day > daily_bonuses.Count)
        {
            UnityEngine.Debug.Log("No prize for dat n = " + temp_day);
            temp_day = daily_bonuses.Count;
        }
        return daily_bonuses[temp_day - 1].GetBonus();
    }

    public GameRes GetThisWeekBonus()
    {
        // Integer division counts completed cycles: day 12 gives 11 / 5 = 2. That index picks from
        // the fifth day's bonuses_list, clamped to its last item, so daily_bonuses needs at least
        // five entries.
        int temp_day = (int)UnityEngine.Mathf.Floor((day_n - 1) / DAY_IN_ROW);
        if (temp_day >= daily_bonuses[4].bonuses_list.Count)
        {
            UnityEngine.Debug.Log("No prize for dat n = " + temp_day);
            temp_day = daily_bonuses[4].bonuses_list.Count - 1;
        }
        return daily_bonuses[4].bonuses_list[temp_day];
    }

    public void AddDayBonus(List<GameRes> list)
    {
        OneDayBonusData temp = new OneDayBonusData();
        temp.bonuses_list = list;
        daily_bonuses.Add(temp);
    }
}
