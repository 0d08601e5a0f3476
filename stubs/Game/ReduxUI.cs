/*
 * Stand-in for the game's web UI (GameCore.HotUpdate.ReduxUI): the UI system that opens the cooking
 * screen on a stove, the screen's state (which follows that stove live), the web UI layer with its
 * web view and keyboard, and the screen's bag refresh action. The game's own start button arrives
 * as a message from the page and starts the open stove.
 */
using System.Runtime.CompilerServices;
using GameCore.HotUpdate.Battle.Logic;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes;
using Vuplex.WebView;
using Vuplex.WebView.Internal;

namespace GameCore.HotUpdate.ReduxUI
{
    /// <summary>The game's UI: which screens are open, and the web layer they are drawn in.</summary>
    public sealed class ReduxUISystem : BaseSingleton<ReduxUISystem>
    {
        /// <summary>The message the game's own start button posts.</summary>
        public const string StartMessage = "game|cooking|start";

        private State_Web_Cooking? _cooking;
        private WebUILayer? _layer;

        public bool IsUIActive(Il2CppSystem.Type type) => _cooking is not null && type == Il2CppType.Of<WebUI_Cooking>();

        public UIState? GetStateByUI(Il2CppSystem.Type type) => IsUIActive(type) ? _cooking : null;

        public WebUILayer GetWebUILayer() => _layer ??= new WebUILayer(OnWebMessage);

        /// <summary>Opens the cooking screen on a stove; each open is a new state.</summary>
        public void OpenCooking(long furnitureId) => _cooking = new State_Web_Cooking(furnitureId);

        public void CloseCooking() => _cooking = null;

        /// <summary>A message the page posted that is the game's own: its start button starts the open stove.</summary>
        public void OnWebMessage(string message)
        {
            if (message == StartMessage && _cooking is { } state
                && BattleLogicWorld.Instance._AgentManager.GetAgent(state.CurrentFurnitureId)?.GetAgentComponent<CookingComponent>() is { } cooking)
            {
                cooking.StartAsForecast();
            }
        }
    }

    /// <summary>The layer the web UI is drawn in.</summary>
    public sealed class WebUILayer(Action<string> onMessage) : Il2CppObjectBase
    {
        public CanvasWebViewPrefab? canvasWebViewPrefab = new(new BaseWebView(onMessage));

        public bool IsKeyboardEnabled { get; private set; }

        public void SetKeyboardEnabled(bool enabled)
        {
            IsKeyboardEnabled = enabled;
            Console.WriteLine($"[keyboard] the web UI layer's keyboard is {(enabled ? "on" : "off")}");
        }
    }

    /// <summary>The cooking screen, as a UI type.</summary>
    public sealed class WebUI_Cooking : Il2CppObjectBase
    {
    }

    public abstract class UIState : Il2CppObjectBase
    {
    }

    /// <summary>A value the screen holds.</summary>
    public sealed class ReactiveValue<T>(T value)
    {
        public T Value { get; } = value;
    }

    /// <summary>The cooking screen's state, read live from the stove it was opened on.</summary>
    public sealed class State_Web_Cooking(long furnitureId) : UIState
    {
        public long CurrentFurnitureId { get; } = furnitureId;

        private CookingComponent? Cooking => BattleLogicWorld.Instance._AgentManager.GetAgent(CurrentFurnitureId)?.GetAgentComponent<CookingComponent>();

        public int CookFurnitureId => Cooking?.CookFurnitureId ?? 0;

        /// <summary>The pot's bag is the stove's own.</summary>
        public ReactiveValue<long>? WorkbenchOwnerId => Cooking is null ? null : new(CurrentFurnitureId);

        /// <summary>Where the pot's food goes back to: the role's bag.</summary>
        public ReactiveValue<long>? BagOwnerId => BattleLogicWorld.Instance._AgentManager.GetLeadingRole() is { } role ? new(role.InstanceId) : null;

        public ReactiveValue<int>? MaxFoodCount => Cooking is { } cooking ? new(cooking.MaxFoodCount) : null;

        public ReactiveValue<bool>? HotPotMode => Cooking?.Row is { } row ? new(row.CookMode == 1) : null;

        public ReactiveValue<bool>? IsCooking => Cooking is { } cooking ? new(cooking.IsCooking) : null;

        public ReactiveValue<string>? PredictionListJson => Cooking is { } cooking ? new(cooking.PredictionJson()) : null;
    }

    /// <summary>The cooking screen's "read the bag again" action.</summary>
    public static class Ac_Cooking_RefreshBag
    {
        /// <summary>How many refreshes reached the screen.</summary>
        public static int Sent { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SendAction() => Sent++;
    }
}
