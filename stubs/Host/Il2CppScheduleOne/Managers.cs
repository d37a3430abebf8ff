// Stand-in for the game's money, clock and rank managers: cash and bank balance with the bank's
// transaction record, the day clock that runs one game minute per real second, and the player's rank.
using System.Collections.Generic;
using Il2CppScheduleOne.DevUtilities;
using UnityEngine;

namespace Il2CppScheduleOne.Money
{
    public class MoneyManager : NetworkSingleton<MoneyManager>
    {
        public class Transaction
        {
            public string Name, Note;
            public float UnitAmount, Quantity;
            public float Total => UnitAmount * Quantity;
        }
        public float cashBalance { get; set; }
        public float onlineBalance { get; set; }
        public readonly List<Transaction> Transactions = new List<Transaction>();

        public void CreateOnlineTransaction(string transactionName, float unitAmount, float quantity, string transactionNote)
        {
            var t = new Transaction { Name = transactionName, UnitAmount = unitAmount, Quantity = quantity, Note = transactionNote };
            Transactions.Add(t);
            onlineBalance += t.Total;
        }
        // Cash can not go below zero.
        public void ChangeCashBalance(float change, bool visualizeChange = true, bool playCashSound = false) => cashBalance = Mathf.Max(0f, cashBalance + change);
    }
}

namespace Il2CppScheduleOne.GameTime
{
    public enum EDay { Monday, Tuesday, Wednesday, Thursday, Friday, Saturday, Sunday }

    public class TimeManager : NetworkSingleton<TimeManager>
    {
        public int CurrentTime = 700;      // HHMM
        public int ElapsedDays;
        public float MinutesPerSecond = 1f;
        float progress;

        public int DailyMinSum => GetMinSumFrom24HourTime(CurrentTime);
        public EDay CurrentDay => (EDay)(ElapsedDays % 7);
        public void SetTime(int hhmm) { CurrentTime = Get24HourTimeFromMinSum(GetMinSumFrom24HourTime(hhmm)); progress = 0f; }

        void Update()
        {
            progress += Time.deltaTime * MinutesPerSecond;
            while (progress >= 1f) { progress -= 1f; AdvanceMinute(); }
        }
        void AdvanceMinute()
        {
            int m = DailyMinSum + 1;
            if (m >= 1440) { m = 0; ElapsedDays++; }
            CurrentTime = Get24HourTimeFromMinSum(m);
        }

        public static int GetMinSumFrom24HourTime(int hhmm) => ((hhmm / 100 * 60 + hhmm % 100) % 1440 + 1440) % 1440;
        public static int Get24HourTimeFromMinSum(int minSum) { minSum = (minSum % 1440 + 1440) % 1440; return minSum / 60 * 100 + minSum % 60; }
        public static string Get12HourTime(float hhmm, bool appendDesignator = true)
        {
            int t = Mathf.RoundToInt(hhmm), h = t / 100 % 24, m = t % 100, h12 = h % 12 == 0 ? 12 : h % 12;
            return h12 + ":" + m.ToString("00") + (appendDesignator ? (h < 12 ? " AM" : " PM") : "");
        }
    }
}

namespace Il2CppScheduleOne.Levelling
{
    public enum ERank { Newcomer, Hoodlum, Runner, Boss, Kingpin }

    public class LevelManager : NetworkSingleton<LevelManager>
    {
        public ERank Rank;
        public int Tier = 1, XP;
        public int XPPerTier = 200;
        // Five tiers make a rank; the top rank keeps counting tiers.
        public void AddXP(int xp)
        {
            XP += xp;
            while (XP >= XPPerTier) { XP -= XPPerTier; if (++Tier > 5 && Rank < ERank.Kingpin) { Tier = 1; Rank++; } }
        }
    }
}
