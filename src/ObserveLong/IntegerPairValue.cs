/*
 * Wraps a MajorMinorVersion as a TypedValue and converts it to text and back. Format writes the
 * DestroyView prefix, the major number, the ReadFunction separator and the minor number, with both
 * numbers in invariant culture. TryParse reads "V|" followed by two integers split at the first
 * '|'.
 */
using System;
using System.Globalization;
using System.IO;
using JalraVan.Encryption.Internal.ClearDatabase;
using JalraVan.Encryption.Internal.DequeueInt16;
using JalraVan.Encryption.Internal.SupportMessage;

namespace JalraVan.Encryption.Internal.ObserveLong
{
    internal class IntegerPairValue : TypedValue
    {
        private MajorMinorVersion currentValue;
        
        internal IntegerPairValue(MajorMinorVersion value)
        {
            Value = value;
        }


        internal override WaitForSingle Kind => WaitForSingle.VerifyRecord;
        
        internal MajorMinorVersion Value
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
        

        internal static string Format(MajorMinorVersion value)
        {
            return NegotiateGrid.DestroyView() + value.Major.ToString(
                CultureInfo.InvariantCulture) + NegotiateGrid.ReadFunction() + value.Minor.ToString(
                CultureInfo.InvariantCulture);
        }

        internal override object BoxedValue => Value;

        internal override string Serialize()
        {
            return Format(Value);
        }

        /// <summary>
        /// Returns false with a default version when the text is null, too short or lacks "V|".
        /// Otherwise fewer than two parts throws, and so does a part that is not an integer.
        /// Argument and format errors both become InvalidDataException. Example: "V|3|14" gives
        /// major 3 and minor 14, while "V|3" throws.
        /// </summary>
        internal static bool TryParse(string text, out MajorMinorVersion result)
        {
            if (text != null && text.Length > 2 && text[0] == 'V' && text[
                1] == '|')
            {
                // With a limit of two, any further '|' stays in the second part, so "V|1|2|3"
                // fails when "2|3" is parsed as an integer.
                string[] parts = text.Substring(2).Split(new char[]{'|'}, 2);
                
                if (parts.Length != 2)
                {
                    throw new System.IO.InvalidDataException();
                }

                try
                {
                    result = new MajorMinorVersion(int.Parse(parts[0], NumberStyles.Integer,
                        CultureInfo.InvariantCulture), int.Parse(parts[1], NumberStyles.Integer,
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

            result = default(MajorMinorVersion);
            return false;
        }
    }
}
