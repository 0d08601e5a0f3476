/*
 * Works out a dish's expected stats by adding each output item's Gives, scaled by that output's
 * chance, and rounding each total once at the end. Outputs are looked up in the cookbook's items.
 */
using System;
using System.Collections.Generic;

namespace CookingHub.Core
{
    /// <summary>
    /// The stats a dish is expected to give: each output's <c>Gives</c>,
    /// weighted by that output's chance. Without chances, only the normal
    /// tier counts.
    /// </summary>
    public static class DishGives
    {
        public const int Stats = 5;
        private const int NormalTier = 1;

        public static int[] Expected(Cookbook book, Recipe recipe,
                                     IReadOnlyList<double> chances)
        {
            var sum = new double[Stats];
            for (var index = 0; index < recipe.Outputs.Count; index++)
            {
                // With no chances, or with fewer chances than outputs, only the output at index 1
                // counts, at full weight. With four outputs and null chances, only Outputs[1]
                // contributes.
                var chance = chances != null && index < chances.Count
                    ? chances[index]
                    : (index == NormalTier ? 1.0 : 0);
                // Outputs with zero chance, an unknown item id or no Gives add nothing.
                if (chance == 0 || !book.Items.TryGetValue(recipe.Outputs[index], out var item)
                    || item.Gives == null) continue;

                // Rounding per taste would drift past the dish's own totals.
                for (var stat = 0; stat < Stats && stat < item.Gives.Count; stat++)
                    sum[stat] += chance * item.Gives[stat];
            }
            // For chances 0.5 and 0.5 on Gives of 1 and 2, the total 1.5 rounds away from zero to
            // 2. Stats beyond a short Gives list stay 0.
            return Array.ConvertAll(sum, total => (int)Math.Round(total, MidpointRounding.AwayFromZero));
        }
    }
}
