/*
 * Wraps a VersionRange as a TypedValue. Format writes the DecryptParser prefix, then the minimum's
 * major and minor and the maximum's major and minor. Each number is in invariant culture, and the
 * numbers are separated by ReadFunction. TryParse reads "VR|" followed by four integers.
 */
using System;
using System.Globalization;
using System.IO;
using JalraVan.Encryption.Internal.BuildRow;
using JalraVan.Encryption.Internal.ClearDatabase;
using JalraVan.Encryption.Internal.DequeueInt16;


namespace JalraVan.Encryption.Internal.SupportMessage
{
    internal class IntegerPairRangeValue : TypedValue
    {
        private VersionRange currentValue;
        
        internal IntegerPairRangeValue(VersionRange value)
        {
            Value = value;
        }


        internal override WaitForSingle Kind => WaitForSingle.MinimizeDate;
        
        internal VersionRange Value
        {
            get
            {
                return currentValue;
            }
            set
            {
                currentValue = value;
            }
        }
        

        internal static string Format(VersionRange value)
        {
            return NegotiateGrid.DecryptParser() + value.Minimum.Major.ToString(
                CultureInfo.InvariantCulture) + NegotiateGrid.ReadFunction() + value.Minimum.Minor.ToString(CultureInfo.InvariantCulture) +
                   NegotiateGrid.ReadFunction() + value.Maximum.Major.ToString(
                       CultureInfo.InvariantCulture) + NegotiateGrid.ReadFunction() + value.Maximum.Minor.ToString(CultureInfo.InvariantCulture);
        }

        internal override object BoxedValue => Value;

        internal override string Serialize()
        {
            return Format(Value);
        }

        /// <summary>
        /// Returns false with a default range when the text is null, no longer than three
        /// characters or lacks "VR|", so "VR|" alone gives false. Otherwise the rest must split
        /// into four parts at '|', which go to the VersionRange constructor in text order. Missing
        /// parts, non-integers or an ArgumentException raised in the try all become
        /// InvalidDataException. Example: "VR|1|0|2|5" passes 1, 0, 2 and 5.
        /// </summary>
        internal static bool TryParse(string text, out VersionRange result)
        {
            if (text != null && text.Length > 3 && text[0] == 'V' &&
                text[1] == 'R' && text[2] == '|')
            {
                // A limit of four leaves any further '|' in the last part, where integer parsing
                // fails, so "VR|1|0|2|5|6" throws.
                string[] parts = text.Substring(3).Split(new char[]{'|'}, 4);
                
                if (parts.Length != 4)
                {
                    throw new System.IO.InvalidDataException();
                }

                try
                {
                    result = new VersionRange(int.Parse(parts[0], NumberStyles.Integer,
                        CultureInfo.InvariantCulture), int.Parse(parts[1], NumberStyles.Integer,
                        CultureInfo.InvariantCulture), int.Parse(parts[2], NumberStyles.Integer,
                        CultureInfo.InvariantCulture), int.Parse(parts[3], NumberStyles.Integer,
                        CultureInfo.InvariantCulture));
                }
                catch(ArgumentException)
                {
                    throw new System.IO.InvalidDataException();
                }
                catch(FormatException)
                {
                    throw new System.IO.InvalidDataException();
                }

                return true;
            }

            result = default(VersionRange);
            return false;
        }
    }
}
