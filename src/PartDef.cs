/*
 * Holds one part's definition as plain public fields with no behaviour; every field except
 * Efficiency starts at its type's default value.
 */
using UnityEngine;

namespace CryptoMod
{
    public class PartDef
    {
        public string Id;
        public string Name;
        public string Short;
        public string Blurb;
        public PartKind Kind;
        public int Tier;
        public float Price;
        public Algo Algo;
        public float Hash;
        public float EarnPerDay;
        public float Watts;
        public float Cooling;
        public float Boost;
        public Color Accent;
        public string Socket;
        public string Mem;
        public int Slots;
        /// <summary>
        /// Starts at 1 rather than zero, so a definition that never assigns it keeps the value 1.
        /// </summary>
        public float Efficiency = 1f;
    }
}
