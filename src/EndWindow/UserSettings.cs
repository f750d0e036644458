/*
 * Holds a set of named settings as strings in a case-insensitive dictionary and converts them to
 * and from a small XML document. Fixed properties and the SetCustom methods turn typed values into
 * text with each value type's Format or Serialize. Getters read text back through ParseValue,
 * which picks a value kind by trying parsers in a fixed order, and GetTypedValue, which rejects a
 * kind that doesn't belong to the requested type. FromBytes wraps bytes in an XmlReader for
 * FromXml, which rebuilds the dictionary, while Save and WriteXml write it back in the same
 * element shape and a stable order. Custom settings share the dictionary with the fixed ones and
 * are told apart only by a key prefix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using JalraVan.Encryption.Internal.DequeueInt16;

namespace JalraVan.Encryption.Internal.EndWindow
{
    internal class UserSettings
    {
        /// <summary>
        /// Every setting as its formatted text, keyed with OrdinalIgnoreCase, so keys that differ
        /// only in letter case are one entry and a later write replaces the earlier text. The typed
        /// properties and the custom setters all store here, and WriteXml writes exactly these
        /// entries.
        /// </summary>
        private readonly Dictionary<string, string> Values;
        /// <summary>
        /// Required setting: the getter passes ThrowMissingKey as its fallback, so reading it while
        /// its key is absent, as after FromXml on data without it, throws KeyNotFoundException
        /// instead of returning an empty Guid.
        /// </summary>
        internal Guid PrimaryId
        {
            get
            {
                string key = ClearDatabase.NegotiateGrid.ConfirmCharacter();

                // Text stored under this key that parses to a kind other than the one GuidValue
                // requires makes GetTypedValue throw InvalidOperationException.
                GuidValue setting = GetTypedValue<GuidValue>(key, ThrowMissingKey<GuidValue>);
                return setting.Value;
            }
            set
            {
                string key = ClearDatabase.NegotiateGrid.ConfirmCharacter();

                Values[key] = GuidValue.Format(value);
            }
        }
        /// <summary>
        /// Required in the same way as PrimaryId, stored under its own key, and written second by
        /// WriteXml.
        /// </summary>
        internal Guid SecondaryId
        {
            get
            {
                string key = ClearDatabase.NegotiateGrid.IntroduceList();

                GuidValue setting = GetTypedValue<GuidValue>(key, ThrowMissingKey<GuidValue>);
                return setting.Value;
            }
            set
            {
                string key = ClearDatabase.NegotiateGrid.IntroduceList();

                Values[key] = GuidValue.Format(value);
            }
        }
        /// <summary>
        /// Required timestamp read back as a DateTimeValue; the constructor sets it to the local
        /// current time with its offset.
        /// </summary>
        internal DateTimeOffset CreationTime
        {
            get
            {
                string key = ClearDatabase.NegotiateGrid.ParseLicense();

                PresentSet.DateTimeValue setting = GetTypedValue<PresentSet.DateTimeValue>(key, ThrowMissingKey<PresentSet.DateTimeValue>);
                return setting.Value;
            }
            set
            {
                string key = ClearDatabase.NegotiateGrid.ParseLicense();

                Values[key] = PresentSet.DateTimeValue.Format(value);
            }
        }
        /// <summary>
        /// Optional text: a missing key yields null through DefaultValue. The setter writes an
        /// entry even for a null value, so unlike FirstOption it cannot remove the key.
        /// </summary>
        internal string FirstText
        {
            get
            {
                string key = ClearDatabase.NegotiateGrid.EnqueueAttachment();

                PushAction.NullableStringValue setting = GetTypedValue<PushAction.NullableStringValue>(key, DefaultValue<PushAction.NullableStringValue>);
                // setting is null only when the key is absent; present text of another kind throws
                // inside GetTypedValue instead of reaching here.
                return setting != null ? setting.Value : null;
            }
            set
            {
                string key = ClearDatabase.NegotiateGrid.EnqueueAttachment();

                Values[key] = PushAction.NullableStringValue.Format(value);
            }
        }
        /// <summary>
        /// Optional like FirstText, under its own key.
        /// </summary>
        internal string SecondText
        {
            get
            {
                string key = ClearDatabase.NegotiateGrid.MaximizeCache();

                PushAction.NullableStringValue setting = GetTypedValue<PushAction.NullableStringValue>(key, DefaultValue<PushAction.NullableStringValue>);
                return setting != null ? setting.Value : null;
            }
            set
            {
                string key = ClearDatabase.NegotiateGrid.MaximizeCache();

                Values[key] = PushAction.NullableStringValue.Format(value);
            }
        }
        /// <summary>
        /// Optional like FirstText, under its own key.
        /// </summary>
        internal string ThirdText
        {
            get
            {
                string key = ClearDatabase.NegotiateGrid.VerifyLicense();

                PushAction.NullableStringValue setting = GetTypedValue<PushAction.NullableStringValue>(key, DefaultValue<PushAction.NullableStringValue>);
                return setting != null ? setting.Value : null;
            }
            set
            {
                string key = ClearDatabase.NegotiateGrid.VerifyLicense();

                Values[key] = PushAction.NullableStringValue.Format(value);
            }
        }
        /// <summary>
        /// Optional range: the getter returns null when the key is absent, and assigning null
        /// deletes the entry, so null round-trips as a missing key rather than as stored text.
        /// </summary>
        internal ObserveLong.ValidityPeriod? FirstOption
        {
            get
            {
                string key = ClearDatabase.NegotiateGrid.AssistLong();

                SignStorage.DateRangeValue setting = GetTypedValue<SignStorage.DateRangeValue>(key, DefaultValue<SignStorage.DateRangeValue>);
                return setting?.Value;
            }
            set
            {
                string key = ClearDatabase.NegotiateGrid.AssistLong();

                // Removing instead of formatting leaves no entry for an empty value, so WriteXml
                // writes nothing for it.
                if (!value.HasValue)
                {
                    Values.Remove(key);
                    return;
                }

                Values[key] = SignStorage.DateRangeValue.Format(value.Value);
            }
        }
        /// <summary>
        /// Optional like FirstOption: absent key reads as null and assigning null removes the
        /// entry.
        /// </summary>
        internal BuildRow.VersionRange? SecondOption
        {
            get
            {
                string key = ClearDatabase.NegotiateGrid.VerifyIEnumerable();

                SupportMessage.IntegerPairRangeValue setting = GetTypedValue<SupportMessage.IntegerPairRangeValue>(key, DefaultValue<SupportMessage.IntegerPairRangeValue>);
                return setting?.Value;
            }
            set
            {
                string key = ClearDatabase.NegotiateGrid.VerifyIEnumerable();

                if (!value.HasValue)
                {
                    Values.Remove(key);
                    return;
                }

                Values[key] = SupportMessage.IntegerPairRangeValue.Format(value.Value);
            }
        }
        /// <summary>
        /// Adds a setting value to the settings.
        /// </summary>
        /// <param name="name">The name of the settings.</param>
        /// <param name="value">The value of the setting to add.</param>
        internal void SetCustomValue(string name, TypedValue value)
        {
            // Both arguments are checked because Serialize is called on value below; the other
            // SetCustom methods check only the name.
            if (name == null) throw new ArgumentNullException(ClearDatabase.NegotiateGrid.CompileMethod());
            if (value == null) throw new ArgumentNullException(ClearDatabase.NegotiateGrid.EvaluateDictionary());

            // Custom keys are the NegotiateGrid prefix plus the caller's name, so one name used
            // with two different SetCustom methods shares one entry and the last call wins;
            // GetCustomValue builds the same key to read it back.
            var key = ClearDatabase.NegotiateGrid.CypherSingle() + name;
            Values[key] = value.Serialize();
        }
        /// <summary>
        /// Adds a setting of type <see cref="T:System.Guid" /> to the settings.
        /// </summary>
        /// <param name="name">The name of the settings.</param>
        /// <param name="value">The value of the setting to add.</param>
        internal void SetCustomGuid(string name, Guid value)
        {
            if (name == null) throw new ArgumentNullException(ClearDatabase.NegotiateGrid.CompileMethod());

            var key = ClearDatabase.NegotiateGrid.CypherSingle() + name;
            Values[key] = GuidValue.Format(value);
        }
        /// <summary>
        /// Adds a setting of type <see cref="T:System.Nullable<System.Boolean>" /> to the user settings.
        /// </summary>
        /// <param name="name">The name of the settings.</param>
        /// <param name="value">The value of the setting to add.</param>
        internal void SetCustomBoolean(string name, bool? value)
        {
            if (name == null) throw new ArgumentNullException(ClearDatabase.NegotiateGrid.CompileMethod());

            var key = ClearDatabase.NegotiateGrid.CypherSingle() + name;
            // A null bool? is passed to Format as is, so the entry is written even when the value
            // is unset.
            Values[key] = ClearDatabase.NullableBooleanValue.Format(value);
        }
        /// <summary>
        /// Adds a setting of type <see cref="T:System.String" /> to the user settings.
        /// </summary>
        /// <param name="name">The name of the settings.</param>
        /// <param name="value">The value of the setting to add.</param>
        internal void SetCustomString(string name, string value)
        {
            if (name == null) throw new ArgumentNullException(ClearDatabase.NegotiateGrid.CompileMethod());

            var key = ClearDatabase.NegotiateGrid.CypherSingle() + name;
            Values[key] = PushAction.NullableStringValue.Format(value);
        }
        /// <summary>
        /// Adds a setting of type <see cref="T:System.Collections.Generic.List<System.String>" /> to the user settings.
        /// </summary>
        /// <param name="name">The name of the settings.</param>
        /// <param name="value">The value of the setting to add.</param>
        internal void SetCustomStringList(string name, List<string> value)
        {
            if (name == null) throw new ArgumentNullException(ClearDatabase.NegotiateGrid.CompileMethod());

            var key = ClearDatabase.NegotiateGrid.CypherSingle() + name;
            // No check is made on the list here; what Format does with a null list decides the
            // result.
            Values[key] = CypherIEnumerable.StringListValue.Format(value);
        }
        /// <summary>
        /// Adds a setting of type <see cref="T:System.DateTimeOffset" /> to the user settings.
        /// </summary>
        /// <param name="name">The name of the settings.</param>
        /// <param name="value">The value of the setting to add.</param>
        internal void SetCustomDateTimeOffset(string name, DateTimeOffset value)
        {
            if (name == null) throw new ArgumentNullException(ClearDatabase.NegotiateGrid.CompileMethod());

            var key = ClearDatabase.NegotiateGrid.CypherSingle() + name;
            Values[key] = PresentSet.DateTimeValue.Format(value);
        }
        /// <summary>
        /// Adds a setting of type <see cref="T:JalraVan.Encryption.Internal.ObserveLong.ValidityPeriod" /> to the user settings.
        /// </summary>
        /// <param name="name">The name of the settings.</param>
        /// <param name="value">The value of the setting to add.</param>
        internal void SetCustomFirstOption(string name, ObserveLong.ValidityPeriod value)
        {
            if (name == null) throw new ArgumentNullException(ClearDatabase.NegotiateGrid.CompileMethod());

            var key = ClearDatabase.NegotiateGrid.CypherSingle() + name;
            Values[key] = SignStorage.DateRangeValue.Format(value);
        }
        /// <summary>
        /// Adds a setting of type <see cref="T:JalraVan.Encryption.Internal.SupportMessage.MajorMinorVersion" /> to the user settings.
        /// </summary>
        /// <param name="name">The name of the settings.</param>
        /// <param name="value">The value of the setting to add.</param>
        internal void SetCustomThirdOption(string name, SupportMessage.MajorMinorVersion value)
        {
            if (name == null) throw new ArgumentNullException(ClearDatabase.NegotiateGrid.CompileMethod());

            var key = ClearDatabase.NegotiateGrid.CypherSingle() + name;
            Values[key] = ObserveLong.IntegerPairValue.Format(value);
        }
        /// <summary>
        /// Adds a setting of type <see cref="T:JalraVan.Encryption.Internal.BuildRow.VersionRange" /> to the settings.
        /// </summary>
        /// <param name="name">The name of the settings.</param>
        /// <param name="value">The value of the setting to add.</param>
        internal void SetCustomSecondOption(string name, BuildRow.VersionRange value)
        {
            if (name == null) throw new ArgumentNullException(ClearDatabase.NegotiateGrid.CompileMethod());

            var key = ClearDatabase.NegotiateGrid.CypherSingle() + name;
            Values[key] = SupportMessage.IntegerPairRangeValue.Format(value);
        }
        /// <summary>
        /// Private attribute that only stores its three constructor arguments for reading back
        /// through the properties; it is applied to the constructor below, and nothing in this
        /// class reads it.
        /// </summary>
        [AttributeUsageAttribute(AttributeTargets.All, Inherited = false, AllowMultiple = true)]
        private sealed class SuppressAttribute : Attribute
        {
            private readonly string category;
            private readonly string justification;
            private readonly string checkId;
            public SuppressAttribute(string category, string checkId, string justification)
            {
                this.category = category;
                this.checkId = checkId;
                this.justification = justification;
            }
            public string Category
            {
                get { return category; }
            }
            public string CheckId
            {
                get { return checkId; }
            }
            public string Justification
            {
                get { return justification; }
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="T:JalraVan.Encryption.Internal.EndWindow.UserSettings" /> class.
        /// </summary>
        [Suppress("ElveviaCop", "ElveviaCop0004:DoNotCallGuidNewGuid", "We may not have access to Core in this file")]
        internal UserSettings()
        {
            // Created first because the three setters below write into it.
            Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Each new instance starts with the three required entries, so their getters succeed
            // until FromXml clears them.
            PrimaryId = Guid.NewGuid();
            SecondaryId = Guid.NewGuid();
            CreationTime = DateTimeOffset.Now;
        }
        /// <summary>
        /// Creates a new <see cref="T:UserSettings" /> object from the specified XML data.
        /// </summary>
        /// <param name="data">The XML data.</param>
        /// <returns>The settings.</returns>
        internal static UserSettings FromBytes(byte[] data)
        {
            // A null array is rejected before any stream or reader is created.
            if (data == null) throw new ArgumentNullException(ClearDatabase.NegotiateGrid.EvaluateAttachment());

            UserSettings settings = null;

            using (var stream = new MemoryStream(data))
            {
                // DTDs are skipped rather than processed and no resolver is set, so parsing loads
                // no external resources.
                var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };

                using (XmlReader reader = XmlReader.Create(stream, readerSettings))
                {
                    // FromXml runs inside both using blocks, so reader and stream are disposed
                    // whether it returns or throws.
                    settings = FromXml(reader);
                }
            }
            return settings;
        }
        /// <summary>
        /// Creates a new <see cref="T:UserSettings" /> object from the specified range of XML data.
        /// </summary>
        /// <param name="data">The buffer holding the XML data.</param>
        /// <param name="offset">The offset of the XML data in the buffer.</param>
        /// <param name="count">The length of the XML data.</param>
        /// <returns>The settings.</returns>
        internal static UserSettings FromBytes(byte[] data, int offset, int count)
        {
            if (data == null) throw new ArgumentNullException(ClearDatabase.NegotiateGrid.EvaluateAttachment());

            UserSettings settings = null;

            // MemoryStream checks offset and count against the array and throws for a range
            // outside it before any parsing starts.
            using (var stream = new MemoryStream(data, offset, count))
            {
                var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };

                using (XmlReader reader = XmlReader.Create(stream, readerSettings))
                {
                    settings = FromXml(reader);
                }
            }
            return settings;
        }
        /// <summary>
        /// Creates a new <see cref="T:UserSettings" /> object from the specified XML reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns>The settings.</returns>
        internal static UserSettings FromXml(XmlReader reader)
        {
            // The constructor fills in new ids and a timestamp; clearing them right away means the
            // result holds only entries from the XML, so the required getters throw if the data
            // lacks them.
            var settings = new UserSettings();
            settings.Values.Clear();

            // Skips any declaration, comments and whitespace so the checks below see the root
            // element.
            reader.MoveToContent();

            // Element and attribute names must match exactly, since XML names are case-sensitive
            // even though the dictionary keys are not.
            if (!reader.IsStartElement(ClearDatabase.NegotiateGrid.DebugUser()))
            {
                throw new ArgumentException(ClearDatabase.NegotiateGrid.DequeueCache());
            }

            // Compared with !=, an ordinal match; a missing attribute returns null and fails too.
            if (reader.GetAttribute(ClearDatabase.NegotiateGrid.ReadMemoryStream()) != ClearDatabase.NegotiateGrid.ArrangeParameter())
            {
                throw new ArgumentException(ClearDatabase.NegotiateGrid.MinimizeSource());
            }

            // A self-closed root has no separate end tag for ReadEndElement, so it is rejected
            // here; a root with zero entries written as start and end tags still passes.
            if (reader.IsEmptyElement)
            {
                throw new ArgumentException(ClearDatabase.NegotiateGrid.FinishCache());
            }

            reader.ReadStartElement();
            reader.MoveToContent();

            // Reads consecutive child elements of one name; the loop stops at the first node that
            // isn't such a start element, which must then be the root's end tag.
            while (reader.IsStartElement(ClearDatabase.NegotiateGrid.EndCache()))
            {
                var name = reader.GetAttribute(ClearDatabase.NegotiateGrid.ComputeFunction());

                // A missing or empty name attribute aborts the whole parse; nothing partial is
                // returned.
                if (string.IsNullOrEmpty(name))
                {
                    throw new ArgumentException(ClearDatabase.NegotiateGrid.SendProcedure());
                }

                // ReadElementContentAsString returns the text and moves past the element's end
                // tag, throwing if the entry holds child elements; MoveToContent then skips
                // whitespace between entries.
                var value = reader.ReadElementContentAsString();
                reader.MoveToContent();

                // Indexer assignment means a repeated name, or one differing only in case, keeps
                // the last value instead of throwing.
                settings.Values[name] = value;
            }

            // Anything other than an end tag here means an element of another name or stray text
            // sat among the entries.
            if (reader.NodeType != XmlNodeType.EndElement)
            {
                throw new ArgumentException(ClearDatabase.NegotiateGrid.PopInt16());
            }

            // LocalName is compared, so any namespace prefix on the closing root is ignored.
            if (reader.LocalName != ClearDatabase.NegotiateGrid.DebugUser())
            {
                throw new ArgumentException(ClearDatabase.NegotiateGrid.ManageUser());
            }

            reader.ReadEndElement();

            return settings;
        }
        /// <summary>
        /// Writes without indentation or XML declaration; disposing the writer flushes it, while
        /// the stream stays open for the caller because CloseOutput keeps its default.
        /// </summary>
        internal void Save(Stream stream)
        {
            var writerSettings = new XmlWriterSettings { Indent = false, OmitXmlDeclaration = true };

            using (var writer = XmlWriter.Create(stream, writerSettings))
            {
                WriteXml(writer);
            }
        }
        /// <summary>
        /// Writes the shape FromXml reads: the root with its fixed attribute, then one child
        /// element per entry carrying the key as an attribute and the stored text as content, which
        /// the writer escapes.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(ClearDatabase.NegotiateGrid.DebugUser());
            writer.WriteAttributeString(ClearDatabase.NegotiateGrid.ReadMemoryStream(), ClearDatabase.NegotiateGrid.ArrangeParameter());

            // Gives an output independent of dictionary order: rank 0 for the PrimaryId key, 1 for
            // SecondaryId, 2 for other keys, 3 for keys longer than two characters starting with
            // lower-case "c_", then ties by key ignoring case. Keys P (PrimaryId's), "b", "A",
            // "c_x" come out as P, "A", "b", "c_x"; "C_x" ranks 2 because the character test is
            // case-sensitive.
            var sortedEntries = Values.OrderBy(entry =>
            {
                if (string.Equals(entry.Key, ClearDatabase.NegotiateGrid.ConfirmCharacter(), StringComparison.OrdinalIgnoreCase))
                {
                    return 0;
                }
                if (string.Equals(entry.Key, ClearDatabase.NegotiateGrid.IntroduceList(), StringComparison.OrdinalIgnoreCase))
                {
                    return 1;
                }
                if (entry.Key.Length > 2 && entry.Key[0] == 'c' && entry.Key[1] == '_')
                {
                    return 3;
                }
                return 2;
            }).ThenBy(entry => entry.Key, StringComparer.OrdinalIgnoreCase);

            foreach (var kvp in sortedEntries)
            {
                writer.WriteStartElement(ClearDatabase.NegotiateGrid.EndCache());
                writer.WriteAttributeString(ClearDatabase.NegotiateGrid.ComputeFunction(), kvp.Key);
                writer.WriteString(kvp.Value);
                writer.WriteEndElement();
            }
            // Closes the root element; disposing the writer in Save ends the document.
            writer.WriteEndElement();
        }
        /// <summary>
        /// Fallback for required settings: it never returns but throws KeyNotFoundException whose
        /// message puts the key between two fixed texts. The generic return type only lets it fit
        /// GetTypedValue's Func&lt;string, T&gt; parameter.
        /// </summary>
        private static T ThrowMissingKey<T>(string key)
            where T : TypedValue
        {
            throw new KeyNotFoundException(ClearDatabase.NegotiateGrid.ActivateDictionary() + key + ClearDatabase.NegotiateGrid.ManageDialog());
        }
        /// <summary>
        /// Fallback for optional settings: ignores the key and returns default(T), which the
        /// optional getters test with != null or ?. to report an absent value.
        /// </summary>
        private static T DefaultValue<T>(string key)
            where T : TypedValue
        {
            return default(T);
        }
        /// <summary>
        /// Returns the stored text unparsed, wrapped as a StringValue, or null when the key is
        /// absent, skipping ParseValue's kind detection.
        /// </summary>
        private StringValue FindRawValue(string key)
        {
            if (!Values.TryGetValue(key, out var text))
            {
                return null;
            }

            return new StringValue(text);
        }
        /// <summary>
        /// Returns null only for an absent key; present text always yields some TypedValue because
        /// ParseValue ends with a StringValue fallback.
        /// </summary>
        private TypedValue FindValue(string key)
        {
            if (!Values.TryGetValue(key, out var text))
            {
                return null;
            }

            return ParseValue(text);
        }
        /// <summary>
        /// Tries each value type's TryParse in a fixed order and returns the first that accepts the
        /// text. If text fits more than one format, the earlier parser decides its Kind, so
        /// reordering these checks changes which GetTypedValue calls succeed on data already
        /// stored. Text no parser accepts becomes a plain StringValue.
        /// </summary>
        private static TypedValue ParseValue(string text)
        {
            if (GuidValue.TryParse(text, out var guidValue))
            {
                return new GuidValue(guidValue);
            }

            if (ClearDatabase.NullableBooleanValue.TryParse(text, out var booleanValue))
            {
                return new ClearDatabase.NullableBooleanValue(booleanValue);
            }

            if (PushAction.NullableStringValue.TryParse(text, out var stringValue))
            {
                return new PushAction.NullableStringValue(stringValue);
            }

            if (CypherIEnumerable.StringListValue.TryParse(text, out var listValue))
            {
                return new CypherIEnumerable.StringListValue(listValue);
            }

            if (PresentSet.DateTimeValue.TryParse(text, out var dateValue))
            {
                return new PresentSet.DateTimeValue(dateValue);
            }

            if (SignStorage.DateRangeValue.TryParse(text, out var firstOptionValue))
            {
                return new SignStorage.DateRangeValue(firstOptionValue);
            }

            if (ObserveLong.IntegerPairValue.TryParse(text, out var thirdOptionValue))
            {
                return new ObserveLong.IntegerPairValue(thirdOptionValue);
            }

            if (SupportMessage.IntegerPairRangeValue.TryParse(text, out var secondOptionValue))
            {
                return new SupportMessage.IntegerPairRangeValue(secondOptionValue);
            }

            return new StringValue(text);
        }
        /// <summary>
        /// Shared reader behind the typed properties: an absent key goes to the caller's fallback,
        /// a StringValue request gets the raw text, and otherwise the parsed value's Kind must
        /// belong to T or InvalidOperationException is thrown. For example, FirstText over text
        /// that parses as a Guid lands in the case demanding GuidValue and throws.
        /// </summary>
        private T GetTypedValue<T>(string key, Func<string, T> fallback)
            where T : TypedValue
        {
            if (!Values.TryGetValue(key, out var text))
            {
                return fallback(key);
            }

            // Checked before parsing, so a StringValue request never fails on kind, whatever the
            // text looks like.
            if (typeof(T) == typeof(StringValue))
            {
                return (T)(object)new StringValue(text);
            }

            TypedValue value = FindValue(key);
            if (value == null)
            {
                return fallback(key);
            }

            // Each case pairs a Kind with the one wrapper type allowed for it; break leads to the
            // cast below, and any mismatch throws with the same message.
            switch (value.Kind)
            {
                case WaitForSingle.WriteWindow:
                    if (typeof(T) != typeof(PresentSet.DateTimeValue))
                    {
                        throw new InvalidOperationException(ClearDatabase.NegotiateGrid.FinishTime());
                    }

                    break;

                case WaitForSingle.SignGrid:
                    if (typeof(T) != typeof(SignStorage.DateRangeValue))
                    {
                        throw new InvalidOperationException(ClearDatabase.NegotiateGrid.FinishTime());
                    }

                    break;

                case WaitForSingle.WriteVariable:
                    if (typeof(T) != typeof(GuidValue))
                    {
                        throw new InvalidOperationException(ClearDatabase.NegotiateGrid.FinishTime());
                    }

                    break;

                case WaitForSingle.DestroyApplication:
                    if (typeof(T) != typeof(ClearDatabase.NullableBooleanValue))
                    {
                        throw new InvalidOperationException(ClearDatabase.NegotiateGrid.FinishTime());
                    }

                    break;

                case WaitForSingle.DequeueError:
                    if (typeof(T) != typeof(PushAction.NullableStringValue))
                    {
                        throw new InvalidOperationException(ClearDatabase.NegotiateGrid.FinishTime());
                    }

                    break;

                case WaitForSingle.EliminateString:
                    if (typeof(T) != typeof(CypherIEnumerable.StringListValue))
                    {
                        throw new InvalidOperationException(ClearDatabase.NegotiateGrid.FinishTime());
                    }

                    break;

                case WaitForSingle.VerifyRecord:
                    if (typeof(T) != typeof(ObserveLong.IntegerPairValue))
                    {
                        throw new InvalidOperationException(ClearDatabase.NegotiateGrid.FinishTime());
                    }

                    break;

                case WaitForSingle.MinimizeDate:
                    if (typeof(T) != typeof(SupportMessage.IntegerPairRangeValue))
                    {
                        throw new InvalidOperationException(ClearDatabase.NegotiateGrid.FinishTime());
                    }

                    break;

                // A value of this Kind is refused whatever T is.
                case WaitForSingle.CypherLayout:
                    throw new InvalidOperationException(ClearDatabase.NegotiateGrid.FinishTime());

                // Kinds not listed throw with a different message from the mismatch cases.
                default:
                    throw new InvalidOperationException(ClearDatabase.NegotiateGrid.SurveyIEnumerable());
            }

            return (T)(object)value;
        }
        /// <summary>
        /// Builds the same prefixed key as the SetCustom methods and parses its text; returns null
        /// when that name was never set.
        /// </summary>
        internal TypedValue GetCustomValue(string name)
        {
            string key = ClearDatabase.NegotiateGrid.CypherSingle() + name;

            return FindValue(key);
        }
        /// <summary>
        /// Same key as GetCustomValue, but the text comes back unparsed.
        /// </summary>
        internal StringValue GetCustomRawValue(string name)
        {
            string key = ClearDatabase.NegotiateGrid.CypherSingle() + name;

            return FindRawValue(key);
        }
        /// <summary>
        /// Lazily walks the keys and yields one pair for each key longer than two characters that
        /// starts with lower-case "c_"; the pair's key is the stored key itself, and its value is
        /// FindValue on the NegotiateGrid prefix plus the part after "c_", null when that rebuilt
        /// key has no entry. Since it iterates Values.Keys directly, changing the settings during
        /// enumeration makes the dictionary throw InvalidOperationException.
        /// </summary>
        internal IEnumerable<KeyValuePair<string, TypedValue>> CustomValues
        {
            get
            {
                foreach (string key in Values.Keys)
                {
                    if (key.Length > 2 && key[0] == 'c' && key[1] == '_')
                    {
                        string customKey = ClearDatabase.NegotiateGrid.CypherSingle() + key.Substring(2);

                        yield return new KeyValuePair<string, TypedValue>(key, FindValue(customKey));
                    }
                }
                yield break;
            }
        }
    }
}
