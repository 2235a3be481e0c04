// Stands in for NBidi's BidiCharacterType and UnicodeCharacterDataResolver: the Unicode bidi class of a char.
using System.Globalization;

namespace NBidi
{
    /// <summary>Unicode bidi classes (UAX #9) that the resolver hands out.</summary>
    public enum BidiCharacterType
    {
        /// <summary>
        /// This enum lacks the explicit embedding and override classes LRE, LRO, RLE, RLO and PDF
        /// that NBidi's own BidiCharacterType has, so U+202A to U+202E come out as BN from the
        /// resolver below.
        /// </summary>
        L, R, AL, EN, ES, ET, AN, CS, NSM, BN, B, S, WS, ON
    }

    public static class UnicodeCharacterDataResolver
    {
        /// <summary>The bidi class of a UTF-16 code unit, from its ranges and Unicode category.
        /// Explicit embeddings/isolates are not supported and read as BN (ignored).</summary>
        public static BidiCharacterType GetBidiCharacterType(char c)
        {
            switch (c)
            {
                case '\n': case '\r': case '\u001C': case '\u001D': case '\u001E': case '\u0085': case '\u2029':
                    return BidiCharacterType.B;
                case '\t': case '\u000B': case '\u001F':
                    return BidiCharacterType.S;
                case ' ': case '\u000C': case '\u1680': case '\u2028': case '\u205F': case '\u3000':
                    return BidiCharacterType.WS;
                case '+': case '-': case '\u207A': case '\u207B': case '\u208A': case '\u208B': case '\u2212':
                case '\uFB29': case '\uFE62': case '\uFE63': case '\uFF0B': case '\uFF0D':
                    return BidiCharacterType.ES;
                case '#': case '%': case '\u00B0': case '\u00B1': case '\u0609': case '\u060A': case '\u066A':
                case '\u2213': case '\uFE5F': case '\uFE69': case '\uFE6A': case '\uFF03': case '\uFF05':
                    return BidiCharacterType.ET;
                case ',': case '.': case '/': case ':': case '\u00A0': case '\u060C': case '\u202F': case '\u2044':
                case '\uFE50': case '\uFE52': case '\uFE55': case '\uFF0C': case '\uFF0E': case '\uFF0F': case '\uFF1A':
                    return BidiCharacterType.CS;
                case '\u066B': case '\u066C': case '\u06DD':
                    return BidiCharacterType.AN;
                case '\u00B2': case '\u00B3': case '\u00B9':
                    return BidiCharacterType.EN;
                case '\u200E':
                    return BidiCharacterType.L;
                case '\u200F':
                    return BidiCharacterType.R;
                case '\u061C':
                    return BidiCharacterType.AL;
                case '\u00AD': case '\uFEFF':
                    return BidiCharacterType.BN;
                case '\uFD3E': case '\uFD3F':
                    return BidiCharacterType.ON;
            }
            if (c >= '0' && c <= '9') return BidiCharacterType.EN;
            if (c >= '\u06F0' && c <= '\u06F9') return BidiCharacterType.EN;
            if ((c >= '\u2070' && c <= '\u2079') || (c >= '\u2080' && c <= '\u2089') || (c >= '\uFF10' && c <= '\uFF19'))
                return BidiCharacterType.EN;
            if ((c >= '\u0660' && c <= '\u0669') || (c >= '\u0600' && c <= '\u0605') || c == '\u08E2')
                return BidiCharacterType.AN;
            if (c >= '\u2000' && c <= '\u200A') return BidiCharacterType.WS;
            if ((c >= '\u200B' && c <= '\u200D') || (c >= '\u202A' && c <= '\u202E') || (c >= '\u2060' && c <= '\u206F'))
                return BidiCharacterType.BN;
            if (c >= '\u2030' && c <= '\u2034') return BidiCharacterType.ET;

            UnicodeCategory cat = CharUnicodeInfo.GetUnicodeCategory(c);
            switch (cat)
            {
                case UnicodeCategory.NonSpacingMark:
                case UnicodeCategory.EnclosingMark:
                    return BidiCharacterType.NSM;
                case UnicodeCategory.Control:
                    return BidiCharacterType.BN;
                case UnicodeCategory.CurrencySymbol:
                    return BidiCharacterType.ET;
                case UnicodeCategory.Surrogate:
                    return BidiCharacterType.L;
            }

            // Right-to-left scripts: Hebrew, Syriac/Thaana/Arabic, NKo, Samaritan, Mandaic and their presentation forms.
            if ((c >= '\u0590' && c <= '\u05FF') || (c >= '\u07C0' && c <= '\u085F') || (c >= '\uFB1D' && c <= '\uFB4F'))
                return BidiCharacterType.R;
            if ((c >= '\u0600' && c <= '\u07BF') || (c >= '\u0860' && c <= '\u08FF') ||
                (c >= '\uFB50' && c <= '\uFDFF') || (c >= '\uFE70' && c <= '\uFEFE'))
                return BidiCharacterType.AL;

            switch (cat)
            {
                case UnicodeCategory.Format:
                    return BidiCharacterType.BN;
                case UnicodeCategory.SpaceSeparator:
                    return BidiCharacterType.WS;
                case UnicodeCategory.LineSeparator:
                    return BidiCharacterType.WS;
                case UnicodeCategory.ParagraphSeparator:
                    return BidiCharacterType.B;
                case UnicodeCategory.ConnectorPunctuation:
                case UnicodeCategory.DashPunctuation:
                case UnicodeCategory.OpenPunctuation:
                case UnicodeCategory.ClosePunctuation:
                case UnicodeCategory.InitialQuotePunctuation:
                case UnicodeCategory.FinalQuotePunctuation:
                case UnicodeCategory.OtherPunctuation:
                case UnicodeCategory.MathSymbol:
                case UnicodeCategory.ModifierSymbol:
                case UnicodeCategory.OtherSymbol:
                case UnicodeCategory.OtherNumber:
                    return BidiCharacterType.ON;
                default:
                    return BidiCharacterType.L;
            }
        }
    }
}
