/*
 * Declares how the core lists waiting dishes, finds their shelves and moves them.
 */
namespace CookingHub.Core;

public interface IDishGame
{
    IReadOnlyList<ReadyDish> WaitingDishes();

    IReadOnlyList<DishStorage> ShelvesFor(ReadyDish dish);

    bool Move(ReadyDish dish, long toOwnerId);
}
