/*
 * Collects every png under streamingAssets/WebUI/Res on a thread-pool task, each as a path
 * relative to WebUI. It builds an IconIndex from them and pairs it with a note for the log.
 */
using System.IO;
using CookingHub.Core;
using UnityEngine;

namespace CookingHub.Adapters;

/// <summary>
/// Finds the game's WebUI icons at start, instead of probing for each click: the icon
/// list feeds the open panel, a click must not read the disk more than a file check and
/// a cache lookup.
/// </summary>
internal static class WebIcons
{
    /// <summary>
    /// The icon list and a note about it, scanned on a background thread.
    /// </summary>
    public static Task<(IconIndex Icons, string Note)> StartScan()
    {
        // Resolved before Task.Run and passed in, so Scan itself uses no Unity API.
        var webUi = Path.Combine(Application.streamingAssetsPath, "WebUI");
        return Task.Run(() => Scan(webUi));
    }

    private static (IconIndex Icons, string Note) Scan(string webUi)
    {
        var res = Path.Combine(webUi, "Res");

        try
        {
            var files = Directory.EnumerateFiles(res, "*.png", SearchOption.AllDirectories)
                .Select(file => Path.GetRelativePath(webUi, file)).ToList();
            // For example WebUI/Res/food/rice.png is listed as Res/food/rice.png, with the
            // platform's separator.
            return (IconIndex.Build(files), $"{files.Count} web icons found under {res}");
        }
        catch (Exception ex)
        {
            // An install without the web UI folder is expected, so this is a note and not
            // a warning.
            return (IconIndex.Empty, "no web icons, foods and dishes will show letters instead: " + ex.Message);
        }
    }
}
