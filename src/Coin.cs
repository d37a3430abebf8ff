/*
 * Simulates one coin's price path. Each Step takes a normal draw, scaled by DailyVol over SqrtDay,
 * and mixes it with a shared market draw weighted by Beta, plus trend, event drift and a pull
 * toward Anchor. It then appends the new price to Pts, which Price and ChangePct read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CryptoMod
{
    public class Coin
    {
        public readonly string Name, Symbol;
        public readonly string GeckoId;
        public readonly float FallbackPrice, DailyVol, Beta, EventSens;
        public readonly bool Stable;
        public readonly Color Accent;
        public float Anchor;
        public float Owned, Invested;
        public float Trend;
        public float EventDrift;
        public int EventTicks;
        public readonly List<float> Pts = new List<float>();
        public float VolBoost = 1f;
        public int VolBoostTicks;

        internal const float SqrtDay = 37.94733f;

        public Coin(string name, string symbol, string geckoId, float price, float dailyVol, float beta, float eventSens, Color accent, bool stable = false)
        {
            Name = name; Symbol = symbol; GeckoId = geckoId;
            FallbackPrice = price; DailyVol = dailyVol; Beta = beta;
            EventSens = eventSens; Accent = accent; Stable = stable;
            Anchor = price;
        }

        public float Price { get { return Pts.Count > 0 ? Pts[Pts.Count - 1] : Anchor; } }
        /// <summary>
        /// Floor for new prices: 2% of Anchor but at least 1e-9, which keeps prices positive for
        /// the logs in Step.
        /// </summary>
        public float MinPrice { get { return Mathf.Max(1e-9f, Anchor * 0.02f); } }

        public static float Gauss()
        {
            // Random.value may return 1, which makes u1 zero; the Max keeps Log finite before the
            // Box–Muller transform.
            float u1 = 1f - UnityEngine.Random.value;
            float u2 = UnityEngine.Random.value;
            return Mathf.Sqrt(-2f * Mathf.Log(Mathf.Max(u1, 1e-7f))) * Mathf.Cos(2f * Mathf.PI * u2);
        }

        public void Step(float marketZ)
        {
            float p = Pts.Count > 0 ? Pts[Pts.Count - 1] : Anchor;
            float vol = DailyVol / SqrtDay * (VolBoostTicks > 0 ? VolBoost : 1f);
            if (VolBoostTicks > 0) VolBoostTicks--;
            float z;
            if (Stable) { z = Gauss() * vol - Mathf.Log(p / Anchor) * 0.02f; }
            else
            {
                Trend = Trend * 0.995f + Gauss() * vol * 0.006f;
                float meanRev = -Mathf.Log(p / Anchor) * 0.00008f;
                float drift = 0f;
                if (EventTicks > 0) { drift = EventDrift; EventTicks--; }
                // Keeps the total variance at vol squared while |Beta| is at most 1; for example,
                // Beta 0.6 gives idio 0.8.
                float idio = Mathf.Sqrt(Mathf.Max(0f, 1f - Beta * Beta));
                z = vol * (Beta * marketZ + idio * Gauss()) + Trend + meanRev + drift;
                Anchor *= Mathf.Exp(Mathf.Log(p / Anchor) * 0.00002f);
            }
            z = Mathf.Clamp(z, -0.15f, 0.15f);
            p = Mathf.Max(MinPrice, p * (1f + z));
            Pts.Add(p);
            // Trims in blocks: adding point 20761 drops the oldest 600 points, leaving 20161.
            if (Pts.Count > 20760) Pts.RemoveRange(0, 600);
        }

        public float ChangePct(int ago)
        {
            int n = Pts.Count;
            if (n < 2) return 0f;
            // Clamps to the first point; Pts [100, 110] with ago 5 reads 100 and returns 10.
            float prev = Pts[Mathf.Max(0, n - 1 - ago)];
            return prev > 0f ? (Pts[n - 1] - prev) / prev * 100f : 0f;
        }
    }
}
