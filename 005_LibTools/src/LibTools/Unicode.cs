using System;
using System.Globalization;

namespace LibTools {
    /// <summary>
    /// Fonctions d'encodage des units de recherches.
    /// </summary>
    public sealed class Unicode {
        public Unicode() { }

        /// <summary>
        /// Convert symbol or punctuation to unicode
        /// </summary>
        /// <param name="data">The sting to be processed</param>
        /// <returns>The Processed string, empty string if "data" is empty</returns>
        public static String ConvertSymbolToUnicode(String data) {
            String rtn = String.Empty;

            for (int i = 0; i < data.Length; i++) {
                // Only currency, math and other-punctuation characters are escaped; letters,
                // digits and dash or bracket punctuation are copied as they are.
                if (Char.GetUnicodeCategory(data[i]) == UnicodeCategory.CurrencySymbol ||
                    Char.GetUnicodeCategory(data[i]) == UnicodeCategory.MathSymbol ||
                    Char.GetUnicodeCategory(data[i]) == UnicodeCategory.OtherPunctuation) {
                    //On convertit le symbole en unicode
                    rtn += "\\u";
                    String tmp = Convert.ToString((int)data[i], 16);
                    for (int j = 0; j < 4 - tmp.Length; j++) {
                        rtn += '0';
                    }                    
                    rtn += tmp;
                }
                else {
                    // Appending strings in a loop copies the whole result on every char, so the
                    // cost grows with the square of the input length.
                    rtn += data[i];
                }
            }
            return rtn;
        }
    }

}
