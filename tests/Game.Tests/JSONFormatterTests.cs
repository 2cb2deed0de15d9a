/*
 * Checks that nested brackets indent four spaces per level, spaces after colons and commas go, and
 * quoted commas and braces pass through unchanged.
 */
using Xunit;

public class JSONFormatterTests
{
    [Fact]
    public void NestedBracketsIndentAndQuotedTextPassesThrough()
    {
        string formatted = new JSONFormatter("{\"a\": [1, 2], \"b\": \"x, {y}\"}").Format();

        Assert.Equal(string.Join(System.Environment.NewLine,
            "{",
            "    \"a\":[",
            "        1,",
            "        2",
            "    ],",
            "    \"b\":\"x, {y}\"",
            "}",
            ""), formatted);
    }
}
