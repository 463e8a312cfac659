/*
 * Small string helpers: one turns a hex string into characters, and two left-pad an integer with
 * zeros to three or four digits, also leaving the result in the shared ergebnis property.
 */
using System;

namespace DALTEDOR
{
    public class Funktionen
    {
        public String ergebnis { get; set; }

        public Funktionen()
        {

        }
        /// <summary>
        /// Reads the string two hex digits at a time, e.g. "4142" gives code points 65 and 66, so
        /// "AB"; an odd trailing digit is ignored.
        /// </summary>
        public string HexStringToString(string HexString)
        {
            string strValue = "";
            for (int i = 0; i < HexString.Length / 2; i++)
            {
                var stringComponent = HexString.Substring(i * 2, 2);
                var intComponent = Convert.ToInt32(stringComponent, 16);
                strValue += Char.ConvertFromUtf32(intComponent);
            }
            return strValue;
        }
        /// <summary>
        /// Examples: 7 gives "007", 42 gives "042", and 1234 is returned unpadded.
        /// </summary>
        public String Dreistellig(int eingabe)
        {
            ergebnis = "";
            if (eingabe < 100) ergebnis += "0";
            if (eingabe < 10) ergebnis += "0";
            ergebnis += eingabe.ToString(); //als String
            return ergebnis;
        }
        public String Vierstellig(int eingabe)
        {
            ergebnis = "";
            if (eingabe < 1000) ergebnis += "0";
            if (eingabe < 100) ergebnis += "0";
            if (eingabe < 10) ergebnis += "0";
            ergebnis += eingabe.ToString(); //als String
            return ergebnis;
        }
    }

}
