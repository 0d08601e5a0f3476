/*
 * Describes where a finished dish was put: Into carries the chosen storage, and Stays keeps the
 * dish where it was along with the reasons it was refused.
 */
using System.Collections.Generic;

namespace CookingHub.Core
{
    /// <summary>
    /// Where a dish ends up, or why it stayed where it was.
    /// </summary>
    public readonly record struct PutRank(int Level, int Specificity);

    public sealed record ReadyDish(long InstanceId, int ItemId, string Name, long StoveId);

    /// <summary>
    /// TagRank is null when there is no rank for this storage.
    /// </summary>
    public sealed record DishStorage(long OwnerId, string Name, PutRank? TagRank, bool HoldsSameItem);

    public abstract record Stored(ReadyDish Dish)
    {
        public sealed record Into(ReadyDish Dish, DishStorage Storage) : Stored(Dish);
        public sealed record Stays(ReadyDish Dish, IReadOnlyList<string> Refused) : Stored(Dish)
        {
            /// <summary>
            /// Builds a Stays with an empty Refused list instead of null.
            /// </summary>
            public Stays(ReadyDish dish) : this(dish, Array.Empty<string>()) { }
        }
    }
}
