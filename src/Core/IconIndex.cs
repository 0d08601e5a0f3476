/*
 * Finds the web icon for a config icon name. Build keys every scanned png by its file name without
 * folder or extension; Resolve looks up the last part of a config name the same way, ignoring case,
 * and gives back the scanned path written with '/', ready to be an image source on the page.
 */
namespace CookingHub.Core;

/// <summary>The scanned web icons, by file name.</summary>
public sealed class IconIndex
{
    /// <summary>Resolves nothing: the index before a scan settles, or when it fails.</summary>
    public static readonly IconIndex Empty = new(new Dictionary<string, string>());

    private readonly IReadOnlyDictionary<string, string> _paths;

    private IconIndex(IReadOnlyDictionary<string, string> paths)
    {
        _paths = paths;
    }

    /// <summary>
    /// Indexes paths relative to the web folder, such as <c>Res/food/rice.png</c> with either separator.
    /// When two files share a name, the first one listed is kept.
    /// </summary>
    public static IconIndex Build(IEnumerable<string> files)
    {
        var paths = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var file in files)
        {
            paths.TryAdd(Stem(file), file.Replace('\\', '/'));
        }

        return new IconIndex(paths);
    }

    /// <summary>
    /// The path of the icon whose file name matches the last part of a config name, such as
    /// <c>Res/food/Rice</c>, <c>UI\Icons\rice.png</c> or <c>rice</c>; null for a null name or no match.
    /// </summary>
    public string? Resolve(string? name) =>
        name is not null && _paths.TryGetValue(Stem(name), out var path) ? path : null;

    /// <summary>The last part of a path split on both separators, without its extension.</summary>
    private static string Stem(string path)
    {
        var file = path[(path.LastIndexOfAny(new[] { '/', '\\' }) + 1)..];
        var dot = file.LastIndexOf('.');
        return dot > 0 ? file[..dot] : file;
    }
}
