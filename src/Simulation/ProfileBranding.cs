using System;
using System.Collections.Generic;
using System.Text;

namespace KitchenRivals.Simulation
{
    /// <summary>The sign the player paints: a palette key and a logo key (see RestaurantBranding).</summary>
    [Serializable]
    public class RestaurantBrandingState
    {
        public string colorKey;
        public string logoKey;
    }

    /// <summary>
    /// The brand palette, the logo list and the rules for restaurant names. Keys are what the save
    /// stores; an unknown or empty key falls back to the default, so old saves still read.
    /// </summary>
    public static class RestaurantBranding
    {
        public const int MaxNameLength = 24;
        private const string NamePunctuation = " '&-.!,";

        private static readonly string[] PaletteKeys =
        {
            "flame", "saffron", "basil", "mint", "ocean", "plum", "rose", "charcoal"
        };

        private static readonly UnityEngine.Color[] PaletteColors =
        {
            new UnityEngine.Color(0.906f, 0.298f, 0.235f),
            new UnityEngine.Color(0.957f, 0.698f, 0.141f),
            new UnityEngine.Color(0.271f, 0.627f, 0.286f),
            new UnityEngine.Color(0.286f, 0.780f, 0.651f),
            new UnityEngine.Color(0.184f, 0.451f, 0.812f),
            new UnityEngine.Color(0.545f, 0.298f, 0.718f),
            new UnityEngine.Color(0.918f, 0.424f, 0.596f),
            new UnityEngine.Color(0.227f, 0.243f, 0.271f),
        };

        /// <summary>The logo keys, in the order of RestaurantLogoCatalog's logos.</summary>
        public static readonly IReadOnlyList<string> LogoKeys = new[]
        {
            "logo1", "logo2", "logo3", "logo4", "logo5", "logo6"
        };

        private const string DefaultColorKey = "flame";
        private const string DefaultLogoKey = "logo2";

        public static int PaletteCount => PaletteKeys.Length;
        public static string PaletteKey(int index) => PaletteKeys[index];
        public static UnityEngine.Color PaletteColor(int index) => PaletteColors[index];

        public static int LogoCount => LogoKeys.Count;
        public static string LogoKey(int index) => LogoKeys[index];

        /// <summary>The logo's position in LogoKeys, or -1 for an unknown key.</summary>
        public static int LogoIndexOf(string logoKey)
        {
            for (int i = 0; i < LogoKeys.Count; i++)
            {
                if (LogoKeys[i] == logoKey) return i;
            }
            return -1;
        }

        /// <summary>Gives an older save its branding and puts both keys on a listed one; the name is left alone.</summary>
        public static void EnsureDefaults(RestaurantProfile profile)
        {
            if (profile == null) return;
            profile.branding ??= new RestaurantBrandingState();
            profile.branding.colorKey = NormalizeKey(profile.branding.colorKey);
            profile.branding.logoKey = NormalizeLogoKey(profile.branding.logoKey);
        }

        /// <summary>A palette key, or the default one when the key is not in the palette.</summary>
        public static string NormalizeKey(string key)
        {
            return Array.IndexOf(PaletteKeys, key) >= 0 ? key : DefaultColorKey;
        }

        public static string NormalizeLogoKey(string key)
        {
            return LogoIndexOf(key) >= 0 ? key : DefaultLogoKey;
        }

        /// <summary>The palette colour of the key; an unknown key gives the default colour.</summary>
        public static UnityEngine.Color Color(string key)
        {
            return PaletteColors[Array.IndexOf(PaletteKeys, NormalizeKey(key))];
        }

        /// <summary>Letters, digits, spaces and a little punctuation.</summary>
        public static bool IsNameCharacter(char character)
        {
            return char.IsLetterOrDigit(character) || NamePunctuation.IndexOf(character) >= 0;
        }

        /// <summary>Keeps only name characters, trims, and caps at 24 characters; may return "".</summary>
        public static string SanitizeName(string name)
        {
            if (name == null) return string.Empty;
            var kept = new StringBuilder(name.Length);
            foreach (char character in name)
            {
                if (IsNameCharacter(character)) kept.Append(character);
            }
            string result = kept.ToString().Trim();
            return result.Length > MaxNameLength ? result.Substring(0, MaxNameLength).TrimEnd() : result;
        }

        /// <summary>The initials of the first two words, upper case ("Blue Fig Bistro" gives "BF").</summary>
        public static string Monogram(string name)
        {
            var initials = new StringBuilder(2);
            foreach (string word in (name ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                foreach (char character in word)
                {
                    if (!char.IsLetterOrDigit(character)) continue;
                    initials.Append(char.ToUpperInvariant(character));
                    break;
                }
                if (initials.Length == 2) break;
            }
            return initials.ToString();
        }
    }
}
