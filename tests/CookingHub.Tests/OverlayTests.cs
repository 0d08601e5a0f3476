/*
 * OverlayDelta: book rows already sent go out as their bare ids.
 */
using CookingHub.Core;
using Xunit;

namespace CookingHub.Tests;

public class OverlayTests
{
    private const string First = """{"show":true,"book":[{"id":3,"n":"a"},{"id":4,"n":"b"},{"id":5,"n":"c"}]}""";

    [Fact]
    public void Next_FoldsRowsSentWithTheSameText()
    {
        var delta = new OverlayDelta();
        delta.Sent(delta.Next(First));

        var patch = delta.Next("""{"show":true,"book":[{"id":3,"n":"a"},{"id":4,"n":"B"},{"id":3,"n":"a"},{"n":"x"},{"id":5,"n":"c"}],"id":3}""");

        // A row repeating an id seen earlier in the same overlay, and rows without an id, go in full.
        Assert.Equal("""{"show":true,"book":[3,{"id":4,"n":"B"},{"id":3,"n":"a"},{"n":"x"},5],"id":3}""", patch.Json);
    }

    [Theory]
    [InlineData("sent", true)]        // the same overlay again is nothing to send
    [InlineData("not sent", false)]   // a patch not marked sent is no baseline
    [InlineData("forgotten", false)]  // after Forget the next overlay goes in full
    public void Next_ComparesWithTheOverlayLastMarkedSent(string how, bool isNothing)
    {
        var delta = new OverlayDelta();
        var patch = delta.Next(First);
        if (how != "not sent") delta.Sent(patch);
        if (how == "forgotten") delta.Forget();

        var again = delta.Next(First);

        Assert.Equal(isNothing ? null : First, again?.Json);
    }
}
