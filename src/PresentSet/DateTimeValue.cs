/*
 * Wraps a DateTimeOffset as a TypedValue. Format writes the ParseParser prefix and then the value
 * in the FinalizeLicense format string under invariant culture. TryParse reads "D|" followed by
 * text in that same format.
 */
using System;
using System.Globalization;
using System.IO;
using JalraVan.Encryption.Internal.ClearDatabase;


namespace JalraVan.Encryption.Internal.PresentSet
{
    internal class DateTimeValue : JalraVan.Encryption.Internal.DequeueInt16.TypedValue
    {
        private DateTimeOffset currentValue;
        
        internal DateTimeValue(DateTimeOffset value)
        {
            Value = value;
        }


        internal override JalraVan.Encryption.Internal.DequeueInt16.WaitForSingle Kind =>
            JalraVan.Encryption.Internal.DequeueInt16.WaitForSingle.WriteWindow;
        
        internal DateTimeOffset Value
        {
            get => currentValue;
            set => currentValue = value;
        }
        

        internal static string Format(DateTimeOffset value) =>
            JalraVan.Encryption.Internal.ClearDatabase.NegotiateGrid.ParseParser() + value
                .ToString(JalraVan.Encryption.Internal.ClearDatabase.NegotiateGrid.FinalizeLicense(),
                    System.Globalization.CultureInfo.InvariantCulture);
        
        internal override object BoxedValue => Value;

        internal override string Serialize() => Format(Value);

        /// <summary>
        /// Returns false with DateTimeOffset.MinValue when the text is null, shorter than three
        /// characters or not starting with "D|". A date-range text such as "DR|..." fails the
        /// second-character check and returns false here. After the prefix, ParseExact must match
        /// the FinalizeLicense format exactly, and argument or format errors become
        /// InvalidDataException.
        /// </summary>
        internal static bool TryParse(string text, out DateTimeOffset result)
        {
            if (text != null && text.Length > 2 && text[0] == 'D' &&
                text[1] == '|')
            {
                try
                {
                    result = System.DateTimeOffset.ParseExact(text.Substring(2),
                        JalraVan.Encryption.Internal.ClearDatabase.NegotiateGrid.FinalizeLicense(),
                        System.Globalization.CultureInfo.InvariantCulture);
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

            result = DateTimeOffset.MinValue;
            return false;
        }
    }
}
