/*
 * Stand-in for the Stacking mod's unit moves (Stacking.UnitMoves), which the plugin finds by
 * reflection: one unit of a stack moves to another owner's bag and the rest stays behind. It works
 * on the game stand-in's bags through the game's own moves.
 */
using GameCore.HotUpdate.Battle.Logic;

namespace Stacking
{
    public static class UnitMoves
    {
        /// <summary>
        /// Moves one unit of a stack of two or more from one owner's bag to another's. The moved unit
        /// keeps the stack's id; the rest stays in the first bag under a new id, with the same spoil
        /// timer. False when it cannot: no such stack there, a single unit, or a bag that refuses it.
        /// </summary>
        public static bool? MoveOne(long itemId, long fromOwnerId, long toOwnerId)
        {
            var items = BattleLogicWorld.Instance._ItemManager;
            if (items.GetItemData(itemId) is not { ItemCount: > 1 } stack || stack.OwnerId != fromOwnerId
                || !items.TryQuickMoveItem(itemId, fromOwnerId, toOwnerId, true, true))
            {
                return false;
            }

            // The whole stack went; all but the unit it keeps is split off and stays behind.
            items.SplitItem(itemId, stack.ItemCount - 1)!.OwnerId = fromOwnerId;
            return true;
        }
    }
}
