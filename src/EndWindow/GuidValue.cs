/*
 * Wraps a Guid as a TypedValue. Format writes the WriteRequest prefix followed by the Guid's
 * default string form, and TryParse reads text that begins with "G|".
 */
using System;

namespace JalraVan.Encryption.Internal.EndWindow
{
    internal class GuidValue : JalraVan.Encryption.Internal.DequeueInt16.TypedValue
    {
        private Guid currentValue;
        
        internal GuidValue(Guid value)
        {
            Value = value;
        }


        internal override JalraVan.Encryption.Internal.DequeueInt16.WaitForSingle Kind =>
            JalraVan.Encryption.Internal.DequeueInt16.WaitForSingle.WriteVariable;
        
        internal Guid Value
        {
            get => currentValue;
            set => currentValue = value;
        }
        

        internal static string Format(Guid value) =>
            JalraVan.Encryption.Internal.ClearDatabase.NegotiateGrid.WriteRequest() + value;
        
        internal override object BoxedValue => Value;

        internal override string Serialize() => Format(Value);

        /// <summary>
        /// Returns false with Guid.Empty when the text is null, shorter than three characters or
        /// not starting with "G|". After the prefix, Guid.Parse must accept the rest of the text,
        /// and its null or format errors become InvalidDataException, so "G|xyz" throws rather than
        /// returning false.
        /// </summary>
        internal static bool TryParse(string text, out Guid result)
        {
            if (text != null && text.Length > 2 && text[0] == 'G' && text[
                1] == '|')
            {
                try
                {
                    result = System.Guid.Parse(text.Substring(2));
                }
                catch(ArgumentNullException)
                {
                    throw new System.IO.InvalidDataException();
                }
                catch(FormatException)
                {
                    throw new System.IO.InvalidDataException();
                }
                
                return true;
            }

            result = Guid.Empty;
            return false;
        }
    }
}
