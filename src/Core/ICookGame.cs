/*
 * Declares the game operations the core cooking code calls: reading state, moving items between
 * owners, adding fuel and starting idle stoves.
 */
namespace CookingHub.Core;

public interface ICookGame
{
    bool IsLoaded();

    CookRead Read();

    bool MoveStack(long instanceId, long fromOwnerId, long toOwnerId);

    int MoveUnits(long instanceId, long fromOwnerId, long toOwnerId, int units);

    long? OriginOf(long instanceId);

    bool AddFuel(long furnitureId, long instanceId);

    IReadOnlyList<IdleStove> IdleStoves();

    bool Start(long furnitureId, IReadOnlyList<int> recipeIds);
}
