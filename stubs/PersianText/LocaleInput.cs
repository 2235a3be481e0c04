// Stands in for the PersianText plug-in's LocaleInput: the character a key types in the current language.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PersianText
{
    public class LocaleInput
    {
        // The standard Persian keyboard (ISIRI 9147) over the US key positions, unshifted.
        private const string UsKeys = "qwertyuiop[]asdfghjkl;'zxcvbnm,";
        private const string FaKeys = "\u0636\u0635\u062B\u0642\u0641\u063A\u0639\u0647\u062E\u062D\u062C\u0686" +
                                      "\u0634\u0633\u06CC\u0628\u0644\u0627\u062A\u0646\u0645\u06A9\u06AF" +
                                      "\u0638\u0637\u0632\u0631\u0630\u062F\u067E\u0648";

        private static readonly Dictionary<char, char> FaLayout = new Dictionary<char, char>();

        static LocaleInput()
        {
            for (int i = 0; i < UsKeys.Length; i++)
                FaLayout[UsKeys[i]] = FaKeys[i];
        }

        /// <summary>The text a key-down event types: for the language named "Fa" the Persian letter on that
        /// key, otherwise the Latin letter; digits, space and the other printing keys type themselves
        /// (ASCII digits, as the text field's own digit path does); keys that print nothing give "".</summary>
        public string GetInputForCurrentLanguage(Enum language, Event inputEvent)
        {
            int code = (int)inputEvent.keyCode;
            if (code < 32 || code > 126)
                return string.Empty;
            char key = (char)code;
            if (language != null && language.ToString() == "Fa")
            {
                char persian;
                if (FaLayout.TryGetValue(key, out persian))
                    return persian.ToString();
            }
            return key.ToString();
        }
    }
}
