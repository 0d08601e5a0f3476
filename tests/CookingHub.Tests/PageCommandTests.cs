/*
 * PageCommand.Parse: the shapes the page sends, and everything else turned away.
 */
using CookingHub.Core;
using Xunit;

namespace CookingHub.Tests;

/// <summary>
/// Parse turns a whole page message into a PageCommand record, or into null when the message fits
/// no shape.
/// </summary>
public class PageCommandTests
{
    /// <summary>
    /// Each body is sent after Prefix. "season" reads as Add, leading zeros are accepted ("007"
    /// gives 7), and diag keeps everything after its first bar, bars included.
    /// </summary>
    public static TheoryData<string, PageCommand> Shapes => new()
    {
        { "ready", new PageCommand.Ready() },
        { "noscript", new PageCommand.NoScript() },
        { "focus|1", new PageCommand.Focus(true) },
        { "focus|0", new PageCommand.Focus(false) },
        { "fill|12", new PageCommand.Fill(12) },
        { "fill|007", new PageCommand.Fill(7) },
        { "diag|a|b", new PageCommand.Note("a|b") },
        { "add|5", new PageCommand.Add(5) },
        { "season|5", new PageCommand.Add(5) },
        { "repeat", new PageCommand.Repeat() },
        { "queue|3", new PageCommand.Queue(3) },
        { "unqueue|3", new PageCommand.Unqueue(3) },
        { "topup", new PageCommand.TopUp() },
        { "swap|4", new PageCommand.Swap(4) },
    };

    /// <summary>
    /// Assert.Equal compares records by value, so the expected case and every field must match.
    /// </summary>
    [Theory]
    [MemberData(nameof(Shapes))]
    public void Parse_ReadsEveryShape(string body, PageCommand expected) =>
        Assert.Equal(expected, PageCommand.Parse(PageCommand.Prefix + body));

    /// <summary>
    /// Turned away: null or empty messages, another mod's prefix, an empty verb, a trailing bar,
    /// focus values other than 0 or 1, ids that are zero, signed, padded with a space, past the int
    /// range or followed by another field, extra fields, and unknown verbs.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("")]
    [InlineData("slmod|other|ready")]
    [InlineData("slmod|cookinghub|")]
    [InlineData("slmod|cookinghub|ready|")]
    [InlineData("slmod|cookinghub|focus|2")]
    [InlineData("slmod|cookinghub|focus|true")]
    [InlineData("slmod|cookinghub|fill|0")]
    [InlineData("slmod|cookinghub|fill|-3")]
    [InlineData("slmod|cookinghub|fill|+3")]
    [InlineData("slmod|cookinghub|fill| 3")]
    [InlineData("slmod|cookinghub|fill|99999999999")]
    [InlineData("slmod|cookinghub|fill|1|2")]
    [InlineData("slmod|cookinghub|repeat|1")]
    [InlineData("slmod|cookinghub|cook|1")]
    public void Parse_TurnsAwayWhatFitsNoShape(string? message) => Assert.Null(PageCommand.Parse(message));
}
