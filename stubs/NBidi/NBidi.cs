// Stands in for the NBidi library: Arabic/Persian letter joining and Unicode bidi reordering for display.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace NBidi
{
    public static class NBidi
    {
        /// <summary>Turns logical text into the left-to-right display order a plain glyph renderer draws:
        /// Arabic/Persian letters take their joined presentation forms, then each line is reordered by the
        /// Unicode bidi algorithm (one paragraph per line, no explicit embeddings) with mirrored brackets
        /// in right-to-left runs. Invisible format characters (ZWNJ, ZWJ, marks...) are dropped.</summary>
        public static string LogicalToVisual(string logical)
        {
            if (string.IsNullOrEmpty(logical))
                return logical;
            string[] lines = logical.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                bool cr = line.EndsWith("\r");
                if (cr)
                    line = line.Substring(0, line.Length - 1);
                lines[i] = ReorderLine(ArabicShaper.Shape(line)) + (cr ? "\r" : string.Empty);
            }
            return string.Join("\n", lines);
        }

        private static bool IsStrongOrNumber(BidiCharacterType t)
        {
            return t == BidiCharacterType.L || t == BidiCharacterType.R || t == BidiCharacterType.EN || t == BidiCharacterType.AN;
        }

        private static string ReorderLine(string line)
        {
            // X9: boundary neutrals take no part.
            var chars = new List<char>(line.Length);
            var original = new List<BidiCharacterType>(line.Length);
            foreach (char c in line)
            {
                var t = UnicodeCharacterDataResolver.GetBidiCharacterType(c);
                if (t == BidiCharacterType.BN)
                    continue;
                chars.Add(c);
                original.Add(t);
            }
            int n = chars.Count;
            if (n == 0)
                return string.Empty;

            // P2/P3: paragraph level from the first strong character.
            int paragraph = 0;
            foreach (var t in original)
            {
                if (t == BidiCharacterType.L) break;
                if (t == BidiCharacterType.R || t == BidiCharacterType.AL) { paragraph = 1; break; }
            }
            var sos = paragraph == 1 ? BidiCharacterType.R : BidiCharacterType.L;
            var types = original.ToArray();

            // W1: non-spacing marks take the type of what precedes them.
            for (int i = 0; i < n; i++)
                if (types[i] == BidiCharacterType.NSM)
                    types[i] = i == 0 ? sos : types[i - 1];
            // W2, W3: European numbers after Arabic letters are Arabic numbers; AL becomes R.
            var lastStrong = sos;
            for (int i = 0; i < n; i++)
            {
                var t = types[i];
                if (t == BidiCharacterType.L || t == BidiCharacterType.R || t == BidiCharacterType.AL)
                    lastStrong = t;
                else if (t == BidiCharacterType.EN && lastStrong == BidiCharacterType.AL)
                    types[i] = BidiCharacterType.AN;
            }
            for (int i = 0; i < n; i++)
                if (types[i] == BidiCharacterType.AL)
                    types[i] = BidiCharacterType.R;
            // W4: a single separator between two numbers of one kind joins them.
            for (int i = 1; i < n - 1; i++)
            {
                var prev = types[i - 1];
                var next = types[i + 1];
                if (types[i] == BidiCharacterType.ES && prev == BidiCharacterType.EN && next == BidiCharacterType.EN)
                    types[i] = BidiCharacterType.EN;
                else if (types[i] == BidiCharacterType.CS && prev == next && (prev == BidiCharacterType.EN || prev == BidiCharacterType.AN))
                    types[i] = prev;
            }
            // W5: terminators next to European numbers become European numbers.
            for (int i = 0; i < n; i++)
            {
                if (types[i] != BidiCharacterType.ET)
                    continue;
                int end = i;
                while (end < n && types[end] == BidiCharacterType.ET)
                    end++;
                bool nearNumber = (i > 0 && types[i - 1] == BidiCharacterType.EN) || (end < n && types[end] == BidiCharacterType.EN);
                if (nearNumber)
                    for (int j = i; j < end; j++)
                        types[j] = BidiCharacterType.EN;
                i = end - 1;
            }
            // W6: the remaining separators and terminators are neutral.
            for (int i = 0; i < n; i++)
                if (types[i] == BidiCharacterType.ES || types[i] == BidiCharacterType.ET || types[i] == BidiCharacterType.CS)
                    types[i] = BidiCharacterType.ON;
            // W7: European numbers in left-to-right context are L.
            lastStrong = sos;
            for (int i = 0; i < n; i++)
            {
                if (types[i] == BidiCharacterType.L || types[i] == BidiCharacterType.R)
                    lastStrong = types[i];
                else if (types[i] == BidiCharacterType.EN && lastStrong == BidiCharacterType.L)
                    types[i] = BidiCharacterType.L;
            }
            // N1/N2: neutrals between two like directions take it, otherwise the paragraph's.
            for (int i = 0; i < n; i++)
            {
                if (IsStrongOrNumber(types[i]))
                    continue;
                int end = i;
                while (end < n && !IsStrongOrNumber(types[end]))
                    end++;
                var before = i == 0 ? sos : Direction(types[i - 1]);
                var after = end == n ? sos : Direction(types[end]);
                var resolved = before == after ? before : sos;
                for (int j = i; j < end; j++)
                    types[j] = resolved;
                i = end - 1;
            }
            // I1/I2: implicit levels.
            var levels = new int[n];
            for (int i = 0; i < n; i++)
            {
                var t = types[i];
                if (paragraph == 0)
                    levels[i] = t == BidiCharacterType.R ? 1 : (t == BidiCharacterType.AN || t == BidiCharacterType.EN ? 2 : 0);
                else
                    levels[i] = t == BidiCharacterType.L || t == BidiCharacterType.AN || t == BidiCharacterType.EN ? 2 : 1;
            }
            // L1: separators and trailing whitespace go back to the paragraph level.
            bool trailing = true;
            for (int i = n - 1; i >= 0; i--)
            {
                var t = original[i];
                if (t == BidiCharacterType.S || t == BidiCharacterType.B)
                {
                    levels[i] = paragraph;
                    trailing = true;
                }
                else if (t == BidiCharacterType.WS && trailing)
                    levels[i] = paragraph;
                else
                    trailing = false;
            }
            // L2: reverse every run at or above each level, from the highest down to the lowest odd one.
            var output = chars.ToArray();
            var outLevels = (int[])levels.Clone();
            int max = 0;
            int minOdd = int.MaxValue;
            foreach (int l in levels)
            {
                if (l > max) max = l;
                if (l % 2 == 1 && l < minOdd) minOdd = l;
            }
            for (int level = max; level >= minOdd && level > 0; level--)
            {
                for (int i = 0; i < n; i++)
                {
                    if (outLevels[i] < level)
                        continue;
                    int end = i;
                    while (end < n && outLevels[end] >= level)
                        end++;
                    System.Array.Reverse(output, i, end - i);
                    System.Array.Reverse(outLevels, i, end - i);
                    i = end - 1;
                }
            }
            // L4: mirrored glyphs in right-to-left runs.
            var sb = new StringBuilder(n);
            for (int i = 0; i < n; i++)
                sb.Append(outLevels[i] % 2 == 1 ? Mirror(output[i]) : output[i]);
            return sb.ToString();
        }

        private static BidiCharacterType Direction(BidiCharacterType t)
        {
            return t == BidiCharacterType.L ? BidiCharacterType.L : BidiCharacterType.R;
        }

        private const string MirrorPairs = "()[]{}<>\u00AB\u00BB\u2039\u203A\u2045\u2046\u207D\u207E\u208D\u208E\u2264\u2265\uFD3E\uFD3F\uFF08\uFF09";

        private static char Mirror(char c)
        {
            int i = MirrorPairs.IndexOf(c);
            if (i < 0)
                return c;
            return MirrorPairs[i ^ 1];
        }
    }

    /// <summary>Arabic and Persian joining: each letter takes its isolated, final, initial or medial
    /// presentation form from its neighbours; lam followed by alef becomes one ligature.</summary>
    internal static class ArabicShaper
    {
        // Base letter, then its isolated, final (and for dual-joining letters initial, medial) forms.
        private static readonly string[] FormTable =
        {
            "\u0621\uFE80",
            "\u0622\uFE81\uFE82", "\u0623\uFE83\uFE84", "\u0624\uFE85\uFE86", "\u0625\uFE87\uFE88",
            "\u0626\uFE89\uFE8A\uFE8B\uFE8C", "\u0627\uFE8D\uFE8E", "\u0628\uFE8F\uFE90\uFE91\uFE92",
            "\u0629\uFE93\uFE94", "\u062A\uFE95\uFE96\uFE97\uFE98", "\u062B\uFE99\uFE9A\uFE9B\uFE9C",
            "\u062C\uFE9D\uFE9E\uFE9F\uFEA0", "\u062D\uFEA1\uFEA2\uFEA3\uFEA4", "\u062E\uFEA5\uFEA6\uFEA7\uFEA8",
            "\u062F\uFEA9\uFEAA", "\u0630\uFEAB\uFEAC", "\u0631\uFEAD\uFEAE", "\u0632\uFEAF\uFEB0",
            "\u0633\uFEB1\uFEB2\uFEB3\uFEB4", "\u0634\uFEB5\uFEB6\uFEB7\uFEB8", "\u0635\uFEB9\uFEBA\uFEBB\uFEBC",
            "\u0636\uFEBD\uFEBE\uFEBF\uFEC0", "\u0637\uFEC1\uFEC2\uFEC3\uFEC4", "\u0638\uFEC5\uFEC6\uFEC7\uFEC8",
            "\u0639\uFEC9\uFECA\uFECB\uFECC", "\u063A\uFECD\uFECE\uFECF\uFED0", "\u0641\uFED1\uFED2\uFED3\uFED4",
            "\u0642\uFED5\uFED6\uFED7\uFED8", "\u0643\uFED9\uFEDA\uFEDB\uFEDC", "\u0644\uFEDD\uFEDE\uFEDF\uFEE0",
            "\u0645\uFEE1\uFEE2\uFEE3\uFEE4", "\u0646\uFEE5\uFEE6\uFEE7\uFEE8", "\u0647\uFEE9\uFEEA\uFEEB\uFEEC",
            "\u0648\uFEED\uFEEE", "\u0649\uFEEF\uFEF0\uFBE8\uFBE9", "\u064A\uFEF1\uFEF2\uFEF3\uFEF4",
            // Persian letters: pe, che, zhe, keheh, gaf, farsi yeh, heh with yeh above.
            "\u067E\uFB56\uFB57\uFB58\uFB59", "\u0686\uFB7A\uFB7B\uFB7C\uFB7D", "\u0698\uFB8A\uFB8B",
            "\u06A9\uFB8E\uFB8F\uFB90\uFB91", "\u06AF\uFB92\uFB93\uFB94\uFB95", "\u06CC\uFBFC\uFBFD\uFBFE\uFBFF",
            "\u06C0\uFBA4\uFBA5",
        };

        // Alef that follows lam, then the ligature's isolated and final forms.
        private static readonly string[] LamAlefTable =
        {
            "\u0622\uFEF5\uFEF6", "\u0623\uFEF7\uFEF8", "\u0625\uFEF9\uFEFA", "\u0627\uFEFB\uFEFC",
        };

        private const char Lam = '\u0644';

        private static readonly Dictionary<char, string> Forms = new Dictionary<char, string>();
        private static readonly Dictionary<char, string> LamAlef = new Dictionary<char, string>();

        static ArabicShaper()
        {
            foreach (string entry in FormTable)
                Forms[entry[0]] = entry.Substring(1);
            foreach (string entry in LamAlefTable)
                LamAlef[entry[0]] = entry.Substring(1);
        }

        private enum Joining { None, Right, Dual, Causing, Transparent }

        private static Joining GetJoining(char c)
        {
            string forms;
            if (Forms.TryGetValue(c, out forms))
                return forms.Length == 4 ? Joining.Dual : (forms.Length == 2 ? Joining.Right : Joining.None);
            if (c == '\u0640' || c == '\u200D')
                return Joining.Causing;
            var cat = CharUnicodeInfo.GetUnicodeCategory(c);
            if (cat == UnicodeCategory.NonSpacingMark || cat == UnicodeCategory.EnclosingMark)
                return Joining.Transparent;
            return Joining.None;
        }

        /// <summary>Index of the nearest non-transparent char from start in the given step, or -1.</summary>
        private static int Neighbour(string s, int start, int step)
        {
            for (int i = start; i >= 0 && i < s.Length; i += step)
                if (GetJoining(s[i]) != Joining.Transparent)
                    return i;
            return -1;
        }

        public static string Shape(string s)
        {
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                string forms;
                if (!Forms.TryGetValue(c, out forms))
                {
                    sb.Append(c);
                    continue;
                }
                int prevIndex = Neighbour(s, i - 1, -1);
                var prev = prevIndex < 0 ? Joining.None : GetJoining(s[prevIndex]);
                bool joinsPrev = prev == Joining.Dual || prev == Joining.Causing;
                int nextIndex = Neighbour(s, i + 1, 1);
                var next = nextIndex < 0 ? Joining.None : GetJoining(s[nextIndex]);
                bool joinsNext = next == Joining.Dual || next == Joining.Right || next == Joining.Causing;

                string ligature;
                if (c == Lam && nextIndex >= 0 && LamAlef.TryGetValue(s[nextIndex], out ligature))
                {
                    sb.Append(joinsPrev ? ligature[1] : ligature[0]);
                    // Marks on the lam stay; the alef is part of the ligature.
                    sb.Append(s, i + 1, nextIndex - i - 1);
                    i = nextIndex;
                    continue;
                }

                var type = GetJoining(c);
                if (type == Joining.None)
                {
                    sb.Append(forms[0]);
                    continue;
                }
                bool connectsNext = type == Joining.Dual && joinsNext;
                if (joinsPrev)
                    sb.Append(connectsNext ? forms[3] : forms[1]);
                else
                    sb.Append(connectsNext ? forms[2] : forms[0]);
            }
            return sb.ToString();
        }
    }
}
