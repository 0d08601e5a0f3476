/*
 * Declares the cooking-screen checks and catalog steps a kitchen watcher provides.
 */
namespace CookingHub.Adapters;

internal interface IKitchenWatch
{
    bool IsCookingScreenOpen();

    ulong ScreenStamp();

    void WarmCatalog();

    void AdvanceCatalog();
}
