// Stand-in for the legacy Java library lorvilin/softtoken/SoftTokenAndroidNative behind 001_Lorvilin: reads the old app's tokens from the default SharedPreferences.
//
// The old app's entries, one set of keys per token index i (0, 1, 2, ...) in
// <DataDir>/shared_prefs/<packageName>_preferences.xml:
//   Desc{i}       the token's description (string)
//   Seed{i}       the secret, or its first part (string)
//   Seed2{i}      the rest of a long secret, which the old app split in two (string, optional)
//   SeedLength{i}, Hash{i}, Digits{i}, Counter{i}   kept by the old app, not read here
//   TokenType{i}  letters: P = push, U = unlock (any case, any order), e.g. "PU" (optional)
//   Period{i}     seconds, as stored (int or string; 30 when absent)
//   EnrolURL{i}   the enrolment address (string, optional)
// Values may be stored as any SharedPreferences type; they are read as text.
// GetLegacyTokenCount() = 1 + the highest i with a Seed{i} key, 0 when there is none. The old app
// kept fewer than 20 tokens, so a key "Seed2<r>" where Seed<r> also exists is the second part of
// token r, not the seed of token 2<r>.
// GetLegacyToken(i) = null when Seed{i} is absent, else
//   "user|display|secret|period|enrolUrl|push|unlock"
// with user = display = Desc{i}, secret = Seed{i} + Seed2{i}, period = Period{i} (or 30),
// enrolUrl = EnrolURL{i} (or empty), push and unlock "1" or "0" from TokenType{i}; the form
// 002_ObriMex's LegacyTokenParser reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.Preferences;

namespace lorvilin.softtoken.SoftTokenAndroidNative
{
    public class SoftTokenAndroidNative
    {
        readonly Context _context;

        public SoftTokenAndroidNative(Context context)
        {
            _context = context;
        }

        public int GetLegacyTokenCount()
        {
            var seeds = SeedIndexes(Entries());
            return seeds.Count == 0 ? 0 : seeds.Max() + 1;
        }

        public string GetLegacyToken(int index)
        {
            var entries = Entries();
            if (!SeedIndexes(entries).Contains(index))
            {
                return null;
            }

            var desc = Text(entries, "Desc", index) ?? "";
            var secret = Text(entries, "Seed", index) + (Text(entries, "Seed2", index) ?? "");
            var period = Text(entries, "Period", index) ?? "30";
            var enrolUrl = Text(entries, "EnrolURL", index) ?? "";
            var type = (Text(entries, "TokenType", index) ?? "").ToUpperInvariant();
            var push = type.Contains("P") ? "1" : "0";
            var unlock = type.Contains("U") ? "1" : "0";
            return string.Join("|", desc, desc, secret, period, enrolUrl, push, unlock);
        }

        public string GutenTag()
        {
            return "Guten Tag";
        }

        /// <summary>
        /// The token indexes found and the keys kept for them (never the secrets).
        /// </summary>
        public string ObtainDebug()
        {
            var entries = Entries();
            var seeds = SeedIndexes(entries).OrderBy(i => i).ToList();
            return $"SoftTokenAndroidNative: {seeds.Count} legacy token(s) at [{string.Join(", ", seeds)}]; keys: {string.Join(", ", entries.Keys.OrderBy(k => k, StringComparer.Ordinal))}";
        }

        IDictionary<string, object> Entries()
        {
            return PreferenceManager.GetDefaultSharedPreferences(_context).All;
        }

        static HashSet<int> SeedIndexes(IDictionary<string, object> entries)
        {
            var seeds = new HashSet<int>();
            foreach (var key in entries.Keys)
            {
                if (key.Length > 4 && key.StartsWith("Seed", StringComparison.Ordinal) && key.Skip(4).All(char.IsDigit)
                    && int.TryParse(key.Substring(4), NumberStyles.None, CultureInfo.InvariantCulture, out var index))
                {
                    var digits = key.Substring(4);
                    var secondPartOf = digits.Length > 1 && digits[0] == '2' ? "Seed" + digits.Substring(1) : null;
                    if (secondPartOf == null || !entries.ContainsKey(secondPartOf))
                    {
                        seeds.Add(index);
                    }
                }
            }

            return seeds;
        }

        static string Text(IDictionary<string, object> entries, string name, int index)
        {
            return entries.TryGetValue(name + index.ToString(CultureInfo.InvariantCulture), out var value)
                ? Convert.ToString(value, CultureInfo.InvariantCulture)
                : null;
        }
    }

    public class BuildConfig
    {
        public static readonly bool DEBUG = true;
    }
}
