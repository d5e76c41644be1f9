/*
 * The base utilities the synchronization reads device XML with: Guid parsing in the forms the
 * device may send, and the resource state letters n, m, d and back.
 */
using System;
using ValmeVel.Barcode.Base.Utilities;
using Xunit;

namespace Server.Base.Tests
{
    /// <summary>
    /// Tests GuidHelper.TryParse and the mapping between resource state numbers and letters.
    /// </summary>
    public class UtilitiesTests
    {
        /// <summary>
        /// All five accepted spellings of one Guid parse to the same value: bare 32 digits,
        /// hyphenated, in braces, in parentheses, and the hex struct form.
        /// </summary>
        [Theory]
        [InlineData("0f8fad5bd9cb469fa16570867728950e")]
        [InlineData("0f8fad5b-d9cb-469f-a165-70867728950e")]
        [InlineData("{0f8fad5b-d9cb-469f-a165-70867728950e}")]
        [InlineData("(0f8fad5b-d9cb-469f-a165-70867728950e)")]
        [InlineData("{0x0f8fad5b,0xd9cb,0x469f,{0xa1,0x65,0x70,0x86,0x77,0x28,0x95,0x0e}}")]
        public void GuidHelperParsesTheGuidForms(string input)
        {
            Guid result;
            Assert.True(GuidHelper.TryParse(input, out result));
            Assert.Equal(new Guid("0f8fad5b-d9cb-469f-a165-70867728950e"), result);
        }

        /// <summary>
        /// Each of these fails: null, empty, one digit short, non-hex text, and a brace closed by a
        /// parenthesis. On failure the out value is Guid.Empty.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("")]
        [InlineData("0f8fad5b-d9cb-469f-a165-70867728950")]
        [InlineData("not a guid at all")]
        [InlineData("{0f8fad5b-d9cb-469f-a165-70867728950e)")]
        public void GuidHelperRefusesOtherText(string input)
        {
            Guid result;
            Assert.False(GuidHelper.TryParse(input, out result));
            Assert.Equal(Guid.Empty, result);
        }

        [Fact]
        public void ResourceStatesRoundTrip()
        {
            // States 0 to 3 each map to a letter and back to the same number.
            for (int state = 0; state < 4; state++)
                Assert.Equal(state, ResourceStateSerializer.StringToByte(ResourceStateSerializer.IntToString(state)));
            Assert.Equal("m", ResourceStateSerializer.IntToString(2));
            // Letters are case-sensitive: "N" is refused. 4 is beyond the last state and throws.
            Assert.Throws<ApplicationException>(() => ResourceStateSerializer.StringToByte("N"));
            Assert.Throws<ApplicationException>(() => ResourceStateSerializer.IntToString(4));
        }
    }
}
