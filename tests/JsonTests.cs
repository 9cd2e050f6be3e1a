/*
 * Checks the JSON reader with one document covering every escape, nesting, numbers and literals,
 * and with malformed texts that must each raise FormatException.
 */
using System;
using Xunit;

namespace LanroFen.Tests
{
    public sealed class JsonTests
    {
        [Fact]
        public void ReadsEscapesNestingAndNumbers()
        {
            var j = Json.Parse(" {\"s\":\"a\\\"b\\\\c\\/d\\b\\f\\n\\r\\t\\u00e7\\u00C7\",\"a\":[1,-2.5e2,0.125,{\"x\":[]}],\"t\":true,\"f\":false,\"n\":null} ");
            Assert.Equal(JsonKind.Obj, j.Kind);
            Assert.Equal("a\"b\\c/d\b\f\n\r\tçÇ", j.Text("s"));
            Assert.Equal(new[] { 1, -250, 0.125 }, new[] { j["a"].Arr[0].Num, j["a"].Arr[1].Num, j["a"].Arr[2].Num });
            Assert.Equal(JsonKind.Arr, j["a"].Arr[3]["x"].Kind);
            Assert.Empty(j["a"].Arr[3]["x"].Arr);
            Assert.True(j["t"].Bool);
            Assert.Equal(JsonKind.Bool, j["f"].Kind);
            Assert.Equal(JsonKind.Null, j["n"].Kind);
        }

        /// <summary>
        /// Each case takes a different rejection path: empty text, unclosed object, missing colon,
        /// missing comma, trailing comma, unquoted key, open string, unknown escape, bad hex digit,
        /// cut-off literal, lone minus, raw newline and trailing text.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("{\"a\":1")]
        [InlineData("{\"a\" 1}")]
        [InlineData("[1 2]")]
        [InlineData("[1,]")]
        [InlineData("{a:1}")]
        [InlineData("\"abc")]
        [InlineData("\"\\x\"")]
        [InlineData("\"\\u12g4\"")]
        [InlineData("tru")]
        [InlineData("-")]
        [InlineData("\"a\nb\"")]
        [InlineData("{} x")]
        public void RejectsMalformedText(string text)
        {
            Assert.Throws<FormatException>(delegate { Json.Parse(text); });
        }
    }
}
