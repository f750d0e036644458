/*
 * Wraps a list of strings as a TypedValue and converts it to and from one piece of text. Serialize
 * and Format go through Write, which uses separate NegotiateGrid markers for a null list, a null
 * item and an empty item, and rewrites items before appending them. TryParse checks for the "RSE|"
 * prefix and then passes the whole text, prefix included, to Read. Read runs the ReadList state
 * machine and rejects any characters left over. When reading, a null list ("RSE|.N|") is kept
 * apart from an empty list ("RSE|.|").
 */
using System;
using System.Collections.Generic;
using JalraVan.Encryption.Internal.ClearDatabase;
using JalraVan.Encryption.Internal.DequeueInt16;


namespace JalraVan.Encryption.Internal.CypherIEnumerable
{
    internal class StringListValue : TypedValue
    {
        private List<string> currentValue;
        
        internal StringListValue(List<string> value)
        {
            Value = value;
        }


        internal override WaitForSingle Kind => WaitForSingle.EliminateString;
        
        internal List<string> Value
        {
            get => currentValue;
            set => currentValue = value;
        }
        

        internal static string Format(IEnumerable<string> values)
        {
            return Write(values);
        }

        internal override object BoxedValue => Value;

        internal override string Serialize()
        {
            return Format(Value);
        }

        internal static bool TryParse(string text, out List<string> result)
        {
            if (text != null && text.Length > 4 && text[0] == 'R' && text[
                1] == 'S' && text[2] == 'E' && text[3] == '|')
            {
                try
                {
                    IEnumerable<string> items = Read(text);
                    // Read returns null only for the null-list form; any other result is
                    // read-only, so it is copied into a new mutable List.
                    result = items == null ? null : new List<string>(items);
                }
                catch(System.IO.IOException)
                {
                    throw new System.IO.InvalidDataException();
                }

                return true;
            }

            result = null;
            return false;
        }

        /// <summary>
        /// Appends the InterpretProcedure prefix and then one of two endings. A null list gets the
        /// DequeueApplication marker. Otherwise each item is followed by the ReadFunction
        /// separator, and the ActivateTimeSpan closer comes last.
        /// </summary>
        private static string Write(IEnumerable<string> values)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            
            builder.Append(NegotiateGrid.InterpretProcedure());
            
            if(values == null)
            {
                builder.Append(NegotiateGrid.DequeueApplication());
            }
            else
            {
                // A null item becomes InitiateMemoryStream and an empty item becomes DecryptSource
                // alone. An item starting with ObserveError or ReadFunction gets DecryptSource in
                // front of it. In every non-empty item, each occurrence of ReadFunction is
                // replaced by AssertMenu.
                foreach(string item in values)
                {
                    if(item == null)
                    {
                        builder.Append(NegotiateGrid.InitiateMemoryStream());
                    }
                    else if(item.Length == 0)
                    {
                        builder.Append(NegotiateGrid.DecryptSource());
                    }
                    else if(item.StartsWith(NegotiateGrid.ObserveError(), StringComparison.Ordinal) || item.StartsWith(
                        NegotiateGrid.ReadFunction(), StringComparison.Ordinal))
                    {
                        builder.Append(NegotiateGrid.DecryptSource())
                            .Append(item.Replace(NegotiateGrid.ReadFunction(), NegotiateGrid.AssertMenu()));
                    }
                    else
                    {
                        builder.Append(item.Replace(NegotiateGrid.ReadFunction(), NegotiateGrid.AssertMenu()));
                    }
                    
                    builder.Append(NegotiateGrid.ReadFunction());
                }
                
                builder.Append(NegotiateGrid.ActivateTimeSpan());
            }

            return builder.ToString();
        }

        /// <summary>
        /// Reads through a StringReader so that ReadList can take one character at a time. After
        /// the list's final '|', any further character throws InvalidDataException, so "RSE|.|x" is
        /// rejected.
        /// </summary>
        private static IEnumerable<string> Read(string text)
        {
            if(text == null)
            {
                throw new System.IO.InvalidDataException();
            }
            
            using(System.IO.StringReader reader = new System.IO.StringReader(text))
            {
                IEnumerable<string> items = ReadList(reader);
                
                if(reader.Peek() != -1)
                {
                    throw new System.IO.InvalidDataException();
                }

                return items;
            }
        }

        /// <summary>
        /// Works as a state machine over single characters. States 0 to 3 require "RSE|", and state
        /// 10 starts an item. State 20 follows a '.' and chooses between end of list, null item,
        /// null list or content. State 30 collects content, and state 31 follows a '|' inside
        /// content. Input is accepted only when it ends through state 20 or state 22.
        /// </summary>
        private static IEnumerable<string> ReadList(System.IO.TextReader reader)
        {
            int state = 0;
            System.Text.StringBuilder current = null;
            
            List<string> items = new List<string>();
            
            // finished stops the loop, and isNullList records the 'N' form, which must carry no
            // items.
            bool finished = false, isNullList = false;

            while(!finished)
            {
                // Every state needs one more character, so text that stops partway through a list
                // throws here instead of returning a partial list.
                if(reader.Peek() == -1)
                {
                    throw new System.IO.InvalidDataException();
                }

                char ch = (char)reader.Read();

                switch(state)
                {
                    case 0:
                        if(ch == 'R')
                        {
                            state = 1;
                        }
                        else
                        {
                            throw new System.IO.InvalidDataException();
                        }

                        break;

                    case 1:
                        if(ch == 'S')
                        {
                            state = 2;
                        }
                        else
                        {
                            throw new System.IO.InvalidDataException();
                        }

                        break;

                    case 2:
                        if(ch == 'E')
                        {
                            state = 3;
                        }
                        else
                        {
                            throw new System.IO.InvalidDataException();
                        }

                        break;

                    case 3:
                        if(ch == '|')
                        {
                            state = 10;
                        }
                        else
                        {
                            throw new System.IO.InvalidDataException();
                        }

                        break;
                    
                    // Each item start gets a fresh builder. A '|' right at an item boundary is an
                    // error. A '.' leads to state 20, and any other character becomes the first
                    // character of the content.
                    case 10:
                        current = new System.Text.StringBuilder();

                        if(ch == '.')
                        {
                            state = 20;
                        }
                        else if(ch == '|')
                        {
                            throw new System.IO.InvalidDataException();
                        }
                        else
                        {
                            current.Append(ch);
                            state = 30;
                        }

                        break;

                    // ".|" ends the list, ".n|" is a null item and ".N|" is a null list. A second
                    // '.' switches to content without appending anything, which is how an empty
                    // item is read: "RSE|..|.|" gives one empty string.
                    case 20:
                        if(ch == '.')
                        {
                            state = 30;
                        }
                        else if(ch == '|')
                        {
                            finished = true;
                        }
                        else if(ch == 'n')
                        {
                            state = 21;
                        }
                        else if(ch == 'N')
                        {
                            isNullList = true;
                            state = 22;
                        }
                        else
                        {
                            throw new System.IO.InvalidDataException();
                        }

                        break;

                    // After 'n' only '|' may follow; it adds a null entry and starts the next
                    // item, so "RSE|.n|.|" reads as a single null item.
                    case 21:
                        if(ch == '|')
                        {
                            items.Add(null);
                            current = new System.Text.StringBuilder();
                            state = 10;
                        }
                        else
                        {
                            throw new System.IO.InvalidDataException();
                        }

                        break;

                    // 'N' must be followed directly by '|', which ends the list.
                    case 22:
                        if(ch == '|')
                        {
                            finished = true;
                        }
                        else
                        {
                            throw new System.IO.InvalidDataException();
                        }

                        break;

                    // Content runs until a '|'. That '|' either ends the item or, if doubled,
                    // belongs to it.
                    case 30:
                        if(ch == '|')
                        {
                            state = 31;
                        }
                        else
                        {
                            current.Append(ch);
                            state = 30;
                        }

                        break;

                    // A second '|' adds the ReadFunction text to the item and stays in content. A
                    // '.' ends the item and goes to state 20. Any other character ends the item
                    // and starts the next one with that character. Example: "RSE|a|b|.|" gives
                    // ["a","b"], while "RSE|a||b|.|" gives one item: "a", then the ReadFunction
                    // text, then "b".
                    case 31:
                        if(ch == '|')
                        {
                            current = current.Append(NegotiateGrid.ReadFunction());
                            state = 30;
                        }
                        else if(ch == '.')
                        {
                            items.Add(current.ToString());
                            current = new System.Text.StringBuilder();
                            state = 20;
                        }
                        else
                        {
                            items.Add(current.ToString());
                            current = new System.Text.StringBuilder();
                            current.Append(ch);
                            state = 30;
                        }

                        break;

                    default:
                        throw new System.IO.InvalidDataException();
                }
            }

            // In the 'N' form the list must have no items and null is returned; otherwise the
            // items come back as a read-only view.
            return isNullList ? (items.Count == 0 ? null : throw new System.IO.InvalidDataException()) : (IEnumerable<string>)items
                .AsReadOnly();
        }
    }
}
