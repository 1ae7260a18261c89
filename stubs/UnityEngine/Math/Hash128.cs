// Stands in for UnityEngine.Hash128 (Unity engine): a 128-bit hash value, working replacement.
using System;
using System.Text;

namespace UnityEngine
{
    [Serializable]
    public struct Hash128 : IEquatable<Hash128>
    {
        ulong u64_0;
        ulong u64_1;

        // Reads up to 32 hex digits; the text stops at the first character that is not one.
        public static Hash128 Parse(string hashString)
        {
            Hash128 h = new Hash128();
            if (hashString == null) return h;
            int n = Math.Min(32, hashString.Length);
            for (int i = 0; i < n; i++)
            {
                int d = HexDigit(hashString[i]);
                if (d < 0) break;
                int shift = 60 - 4 * (i % 16);
                if (i < 16) h.u64_0 |= (ulong)d << shift;
                else h.u64_1 |= (ulong)d << shift;
            }
            return h;
        }

        static int HexDigit(char c)
        {
            if (c >= '0' && c <= '9') return c - '0';
            if (c >= 'a' && c <= 'f') return c - 'a' + 10;
            if (c >= 'A' && c <= 'F') return c - 'A' + 10;
            return -1;
        }

        public static bool operator ==(Hash128 a, Hash128 b) { return a.u64_0 == b.u64_0 && a.u64_1 == b.u64_1; }
        public static bool operator !=(Hash128 a, Hash128 b) { return !(a == b); }

        public bool Equals(Hash128 other) { return this == other; }
        public override bool Equals(object obj) { return obj is Hash128 && Equals((Hash128)obj); }
        public override int GetHashCode() { return u64_0.GetHashCode() ^ (u64_1.GetHashCode() << 1); }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(32);
            sb.Append(u64_0.ToString("x16"));
            sb.Append(u64_1.ToString("x16"));
            return sb.ToString();
        }
    }
}
