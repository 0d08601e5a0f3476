/*
 * Stand-in for Exiled's Toolkit, another mod the plugin uses while it is installed: toasts written to
 * the console, settings that apply again whenever they change, and a remembered UI size per mod.
 */
using BepInEx.Configuration;

namespace ExiledToolkit
{
    public enum ToastKind
    {
        None,
        Success,
        Warning,
        Error,
    }

    public sealed record ToastRequest(string Source, string Text)
    {
        public ToastKind Kind { get; init; }
    }

    /// <summary>What a shown toast gives back; none when nothing was shown.</summary>
    public readonly record struct ToastHandle(bool IsNone);

    public static class Toasts
    {
        private static readonly List<ToastRequest> ShownList = new();

        /// <summary>Every toast shown so far, oldest first.</summary>
        public static IReadOnlyList<ToastRequest> Shown
        {
            get
            {
                lock (ShownList)
                {
                    return ShownList.ToArray();
                }
            }
        }

        public static ToastHandle Show(ToastRequest request)
        {
            if (string.IsNullOrEmpty(request.Text))
            {
                return new ToastHandle(true);
            }

            lock (ShownList)
            {
                ShownList.Add(request);
            }

            Console.WriteLine($"[toast {request.Kind}] {request.Source}: {request.Text}");
            return new ToastHandle(false);
        }
    }

    public static class LiveSettings
    {
        /// <summary>Applies now, and again each time one of the entries changes.</summary>
        public static void Watch(Action apply, params ConfigEntryBase[] entries)
        {
            apply();
            foreach (var entry in entries)
            {
                entry.SettingChanged += (_, _) => apply();
            }
        }
    }

    public static class ModUiSize
    {
        private static readonly Dictionary<string, int> Sizes = new();

        /// <summary>The size last asked for a mod, or null.</summary>
        public static int? Of(string mod) => Sizes.TryGetValue(mod, out var percent) ? percent : null;

        public static void Set(string mod, int percent)
        {
            Sizes[mod] = percent;
            Console.WriteLine($"[ui size] {mod}: {percent}%");
        }
    }
}
