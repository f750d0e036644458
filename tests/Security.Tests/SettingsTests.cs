/*
 * Tests for UserSettings: saving it to a stream and loading it back, the XML root and version
 * checks on load, and the text formats of its typed values. Load and Document build small XML
 * inputs by hand. Each test then asserts the exact exception or result for one rule: required keys
 * versus optional ones, a mismatched value kind, list escaping, and how each TryParse handles text
 * it does not accept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using JalraVan.Encryption.Internal.BuildRow;
using JalraVan.Encryption.Internal.ClearDatabase;
using JalraVan.Encryption.Internal.CypherIEnumerable;
using JalraVan.Encryption.Internal.EndWindow;
using JalraVan.Encryption.Internal.ObserveLong;
using JalraVan.Encryption.Internal.PresentSet;
using JalraVan.Encryption.Internal.PushAction;
using JalraVan.Encryption.Internal.SignStorage;
using JalraVan.Encryption.Internal.SupportMessage;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// UserSettings, which holds the licence payload, and the parse rules of its typed values.
    /// </summary>
    public class SettingsTests
    {
        /// <summary>
        /// Encodes the XML as UTF-8 and passes it to FromBytes, so these tests parse the same way
        /// as a loaded stream.
        /// </summary>
        private static UserSettings Load(string xml) => UserSettings.FromBytes(Encoding.UTF8.GetBytes(xml));

        /// <summary>
        /// Builds a root element whose version attribute is "1". AWrongRootOrVersionIsRejected
        /// shows that any other root name, or version "2", throws ArgumentException.
        /// </summary>
        private static string Document(string root, string entries) =>
            "<" + root + " " + NegotiateGrid.ReadMemoryStream() + "=\"1\">" + entries + "</" + root + ">";

        [Fact]
        public void SavedSettingsLoadBack()
        {
            // SecondText is set to null so the round trip must keep null distinct from a value.
            // ThirdText is never set and must also load as null.
            var settings = new UserSettings { FirstText = "first", SecondText = null };
            // NotBefore has a +2h offset so the test can show the offset survives saving.
            var period = new ValidityPeriod(new DateTimeOffset(2026, 1, 1, 0, 0, 0, TimeSpan.FromHours(2)), new DateTimeOffset(2027, 1, 1, 0, 0, 0, TimeSpan.Zero));
            settings.FirstOption = period;
            settings.SecondOption = new VersionRange(1, 0, 1, 9);
            // The items cover the separator inside a value, null, empty, a leading dot and a
            // leading separator, so escaping is checked in every position.
            var list = new List<string> { "a|b", null, "", ".dot", "|bar" };
            settings.SetCustomStringList("list", list);
            settings.SetCustomBoolean("flag", false);
            settings.SetCustomThirdOption("pair", new MajorMinorVersion(3, -4));
            byte[] xml;
            using (var stream = new MemoryStream())
            {
                settings.Save(stream);
                xml = stream.ToArray();
            }

            UserSettings loaded = UserSettings.FromBytes(xml);

            Assert.Equal(settings.PrimaryId, loaded.PrimaryId);
            Assert.Equal(settings.SecondaryId, loaded.SecondaryId);
            Assert.Equal(settings.CreationTime, loaded.CreationTime);
            Assert.Equal("first", loaded.FirstText);
            Assert.Null(loaded.SecondText);
            Assert.Null(loaded.ThirdText);
            Assert.Equal(period.NotBefore, loaded.FirstOption.Value.NotBefore);
            // DateTimeOffset equality compares only the instant, so the offset needs its own
            // assertion.
            Assert.Equal(period.NotBefore.Offset, loaded.FirstOption.Value.NotBefore.Offset);
            Assert.Equal(9, loaded.SecondOption.Value.Maximum.Minor);
            Assert.Equal(list, ((StringListValue)loaded.GetCustomValue("list")).Value);
            Assert.False(((NullableBooleanValue)loaded.GetCustomValue("flag")).Value);
            Assert.Equal(-4, ((IntegerPairValue)loaded.GetCustomValue("pair")).Value.Minor);
            // A custom key that was never stored returns null rather than throwing.
            Assert.Null(loaded.GetCustomValue("absent"));
        }

        [Fact]
        public void AKindThatDoesNotMatchIsRefused()
        {
            // The Guid-formatted text is stored under the key that FirstOption reads. Reading that
            // entry must throw rather than convert.
            UserSettings settings = Load(Document(NegotiateGrid.DebugUser(),
                "<" + NegotiateGrid.EndCache() + " " + NegotiateGrid.ComputeFunction() + "=\"" + NegotiateGrid.AssistLong() + "\">"
                + GuidValue.Format(Guid.NewGuid()) + "</" + NegotiateGrid.EndCache() + ">"));

            Assert.Throws<InvalidOperationException>(() => settings.FirstOption);
        }

        [Fact]
        public void ARequiredKeyMissingThrows()
        {
            // Loading an empty document succeeds. The checks happen only when a getter is read.
            UserSettings settings = Load(Document(NegotiateGrid.DebugUser(), ""));

            // PrimaryId is required, so it throws. FirstOption is optional and gives null.
            Assert.Throws<KeyNotFoundException>(() => settings.PrimaryId);
            Assert.Null(settings.FirstOption);
        }

        [Fact]
        public void AWrongRootOrVersionIsRejected()
        {
            Assert.Throws<ArgumentException>(() => Load(Document("Other", "")));
            Assert.Throws<ArgumentException>(() => Load("<" + NegotiateGrid.DebugUser() + " " + NegotiateGrid.ReadMemoryStream() + "=\"2\"></" + NegotiateGrid.DebugUser() + ">"));
        }

        [Fact]
        public void StringListEscapesSeparatorsAndMarksNulls()
        {
            string text = StringListValue.Format(new[] { "a|b", null, "", ".x" });
            // The expected text is compared character for character, so any change to the escaping
            // rules breaks this test.
            Assert.Equal("RSE|a||b|.n|..|...x|.|", text);
            Assert.True(StringListValue.TryParse(text, out List<string> items));
            Assert.Equal(new[] { "a|b", null, "", ".x" }, items);

            // A null list has its own marker, which is different from an empty list.
            Assert.Equal("RSE|.N|", StringListValue.Format(null));
            Assert.True(StringListValue.TryParse("RSE|.N|", out items));
            Assert.Null(items);

            // A bare prefix with no items returns false instead of throwing.
            Assert.False(StringListValue.TryParse("RSE|", out items));
            foreach (string malformed in new[] { "RSE|a", "RSE|a|.N|", "RSE||", "RSE|.|x", "RSE|.x|" })
            {
                // Each of these inputs carries the list prefix but has a bad item, a stray
                // character or no terminator, so parsing throws InvalidDataException.
                Assert.Throws<InvalidDataException>(() => StringListValue.TryParse(malformed, out items));
            }
        }

        [Theory]
        [InlineData("B?|1", true)]
        [InlineData("B?|0", false)]
        [InlineData("B?|n", null)]
        public void BooleanMarkers(string text, bool? expected)
        {
            Assert.True(NullableBooleanValue.TryParse(text, out bool? value));
            Assert.Equal(expected, value);
        }

        [Theory]
        [InlineData("S|n", null)]
        [InlineData("S|.", "")]
        [InlineData("S|.abc", "abc")]
        public void StringMarkers(string text, string expected)
        {
            Assert.True(NullableStringValue.TryParse(text, out string value));
            Assert.Equal(expected, value);
        }

        [Fact]
        public void MalformedTextAfterAKnownPrefixThrowsAndOtherTextIsNotTaken()
        {
            // In this first group, the text after a recognised prefix is malformed, so each parser
            // throws.
            Assert.Throws<InvalidDataException>(() => NullableBooleanValue.TryParse("B?|x", out _));
            Assert.Throws<InvalidDataException>(() => NullableStringValue.TryParse("S|x", out _));
            Assert.Throws<InvalidDataException>(() => GuidValue.TryParse("G|nope", out _));
            Assert.Throws<InvalidDataException>(() => DateTimeValue.TryParse("D|nope", out _));
            Assert.Throws<InvalidDataException>(() => DateRangeValue.TryParse("DR|x", out _));
            Assert.Throws<InvalidDataException>(() => IntegerPairValue.TryParse("V|1", out _));
            Assert.Throws<InvalidDataException>(() => IntegerPairRangeValue.TryParse("VR|1|2", out _));

            // In this second group, parsing returns false without throwing. This covers an
            // unexpected marker length, an empty string body, and text that carries a different
            // type's prefix, such as "DR|" given to DateTimeValue.
            Assert.False(NullableBooleanValue.TryParse("B?|11", out _));
            Assert.False(NullableStringValue.TryParse("S|", out _));
            Assert.False(DateTimeValue.TryParse("DR|x|y", out _));
            Assert.False(IntegerPairValue.TryParse("VR|1|2|3|4", out _));
        }
    }
}
