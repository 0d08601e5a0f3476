/*
 * Stand-in for the Unity engine: a component base whose Update the engine calls once a frame, found
 * by name as the engine finds it, and the streaming-assets folder. The host runs the frames.
 */
using System.Reflection;

namespace UnityEngine
{
    /// <summary>A script component on the game's frame.</summary>
    public class MonoBehaviour(IntPtr pointer) : Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase(pointer)
    {
    }

    /// <summary>The engine's frame list: every added component's Update runs once a frame.</summary>
    public static class Frames
    {
        private static readonly List<(MonoBehaviour Component, MethodInfo? Update)> Components = new();

        public static void Add(MonoBehaviour component)
        {
            var update = component.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            Components.Add((component, update));
        }

        /// <summary>Runs one frame.</summary>
        public static void Run()
        {
            foreach (var (component, update) in Components.ToArray())
            {
                update?.Invoke(component, null);
            }
        }
    }

    public static class Application
    {
        public static string streamingAssetsPath { get; set; } = Path.Combine(Environment.CurrentDirectory, "StreamingAssets");
    }
}
