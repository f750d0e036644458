/*
 * Wraps a ValidityPeriod as a TypedValue. Format writes the DecryptActivation prefix, NotBefore,
 * the ReadFunction separator and NotAfter, with both dates in the FinalizeLicense format under
 * invariant culture. TryParse reads "DR|" followed by two dates split at the first '|'.
 */
using System;
using System.Globalization;
using System.IO;
using JalraVan.Encryption.Internal.ClearDatabase;
using JalraVan.Encryption.Internal.DequeueInt16;
using JalraVan.Encryption.Internal.ObserveLong;


namespace JalraVan.Encryption.Internal.SignStorage
{
    internal class DateRangeValue : TypedValue
    {
        private ValidityPeriod currentValue;
        
        internal DateRangeValue(ValidityPeriod value)
        {
            Value = value;
        }


        internal override WaitForSingle Kind => WaitForSingle.SignGrid;
        
        internal ValidityPeriod Value
        {
            get => currentValue;
            set => currentValue = value;
        }
        

        internal static string Format(ValidityPeriod value) => NegotiateGrid.DecryptActivation() +
                                                            value.NotBefore.ToString(
                                                                NegotiateGrid.FinalizeLicense(),
                                                                CultureInfo.InvariantCulture) +
                                                            NegotiateGrid.ReadFunction() +
                                                            value.NotAfter.ToString(
                                                                NegotiateGrid.FinalizeLicense(),
                                                                CultureInfo.InvariantCulture);

        internal override object BoxedValue => Value;

        internal override string Serialize() => Format(Value);

        /// <summary>
        /// Returns false with a default period when the text is null, too short or lacks "DR|".
        /// Otherwise the rest must split into two parts, and each part must match the
        /// FinalizeLicense format exactly through ParseExact. Any ArgumentException or
        /// FormatException raised in the try, including one from the ValidityPeriod constructor,
        /// becomes InvalidDataException, so callers see one exception type for malformed input.
        /// </summary>
        internal static bool TryParse(string text, out ValidityPeriod result)
        {
            // "DR|" by itself passes this check, then splits into a single empty part and throws
            // InvalidDataException instead of returning false.
            if (text != null && text.Length > 2 && text[0] == 'D' && text[1] ==
                'R' && text[2] == '|')
            {
                string[] parts = text.Substring(3).Split(new char[]{'|'}, 2);
                
                if (parts.Length != 2)
                {
                    throw new System.IO.InvalidDataException();
                }

                try
                {
                    // The two parts go to the ValidityPeriod constructor in text order.
                    result = new ValidityPeriod(DateTimeOffset.ParseExact(parts[0],
                        NegotiateGrid.FinalizeLicense(),
                        CultureInfo.InvariantCulture), DateTimeOffset.ParseExact(parts[1],
                        NegotiateGrid.FinalizeLicense(),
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

            result = default(ValidityPeriod);
            return false;
        }
    }
}
