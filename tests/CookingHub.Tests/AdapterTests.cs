/*
 * The adapters' own rules, through the loaded plugin and its Harmony hooks: these share the game
 * with the job tests, so they run in the same collection, one at a time.
 */
using CookingHub.Adapters;
using GameCore.HotUpdate.ReduxUI;

namespace CookingHub.Tests;

[Collection("game")]
public sealed class AdapterTests
{
    [Fact]
    public void BagRefresh_SendsOneRefreshForAHeldBatchAndNoneWhileTheScreenIsShut()
    {
        GameDriver.Open(GameDriver.Ids.WoodStoveId);
        var sent = Ac_Cooking_RefreshBag.Sent;
        using (BagRefresh.Hold())
        {
            BagRefresh.Ask();
            using (BagRefresh.Hold())
            {
                BagRefresh.Ask();
                // The game's own refresh is held back by the hook too.
                Ac_Cooking_RefreshBag.SendAction();
            }

            Assert.Equal(sent, Ac_Cooking_RefreshBag.Sent);
        }

        Assert.Equal(sent + 1, Ac_Cooking_RefreshBag.Sent);

        GameDriver.Host.Command("close");
        BagRefresh.Ask();
        Assert.Equal(sent + 1, Ac_Cooking_RefreshBag.Sent);
    }
}
