/*
 * Drives the panel page in the game's web view only by executing JavaScript. Run looks the view up
 * again on every call and reports whether the script was handed over. Install sends the embedded
 * page script, KeepInstalled probes for it every two seconds, and Call wraps calls to the script's
 * functions. A probe or call that finds the script missing posts a noscript message back, which
 * reaches the mod through PageMessages.
 */
using CookingHub.Core;
using ExiledToolkit;
using GameCore.HotUpdate.ReduxUI;
using Vuplex.WebView;

namespace CookingHub.Adapters;

/// <summary>
/// Loads the panel's web page into the game's own web view and checks every couple of
/// seconds that it is still there: pages do not survive a trip to the main menu or an
/// F5 reload. The only way into the web view is calling into it; answers come back
/// through PageMessages's queue.
/// </summary>
internal sealed class WebPage(Action<string> log)
{
    private const float CheckSeconds = 2f;
    private const string ScriptResource = "CookingHub.page.js";

    /// <summary>
    /// Posted back to the mod when the page's script is missing, so it can be installed
    /// again.
    /// </summary>
    private const string NoScriptReply = "window.vuplex&&window.vuplex.postMessage('slmod|cookinghub|noscript')";

    private readonly Action<string> _log = log;

    private string? _script;
    /// <summary>
    /// Starts at zero, so the first KeepInstalled checks at once.
    /// </summary>
    private float _nextCheckAt;
    private bool _hasReportedRunFailure;

    /// <summary>
    /// The word language the page is known to show in, or none while unknown, such as
    /// right after a page is loaded and its script has not been asked yet.
    /// </summary>
    private bool? _wordsAreChinese;

    /// <summary>Checks the page is still installed, as often as the reload interval allows.</summary>
    public void KeepInstalled(float now)
    {
        if (now < _nextCheckAt)
        {
            return;
        }

        // Example: a check at 10.3 sets the next one to 12.3, and calls before then return early.
        _nextCheckAt = now + CheckSeconds;
        // When the script's global exists, || stops there and nothing is posted back.
        Run("window.__slcookinghub||" + NoScriptReply);
    }

    public void Install()
    {
        // Cleared first, so the next Call resends the words even if the script does not arrive.
        _wordsAreChinese = null;
        // Script() throws when the resource is not embedded, and that is not caught here.
        if (Run(Script()))
        {
            _log("page script sent to the web UI");
        }
    }

    /// <summary>Forget which language the page was shown in.</summary>
    public void ForgetWords() => _wordsAreChinese = null;

    public void Status(string text, ToastKind kind)
    {
        // Escaped through JsText.Literal, while the catalog and overlay JSON below are inserted as
        // written.
        Call("status(" + JsText.Literal(text) + ")");
        Toast(text, kind);
    }

    /// <summary>
    /// A short note on the game's own toast stack, which the panel has no space for; the
    /// game arranges it, shows it and stacks several. Empty text shows nothing.
    /// </summary>
    public void Toast(string text, ToastKind kind)
    {
        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        if (Toasts.Show(new ToastRequest(Texts.ToastSource.Pick(GameLanguage.IsChinese()), text)
            {
                Kind = kind,
            }).IsNone)
        {
            _log("a toast was not shown: " + text);
        }
    }

    public bool Catalog(string catalogJson)
    {
        return Call("catalog(" + catalogJson + ")");
    }

    public bool Cooking(string overlayJson)
    {
        return Call("cooking(" + overlayJson + ")");
    }

    /// <summary>
    /// Calls into the page's script, first switching its words when the game's language
    /// changed; without the script, asks for it to be installed.
    /// </summary>
    private bool Call(string expression)
    {
        // Example: the words were last delivered as English and the game is now Chinese, so
        // PageWords.Script(true) is prefixed; once delivered, later calls skip it until the
        // language changes. While the language is unknown, the comparison always differs.
        var isChinese = GameLanguage.IsChinese();
        var switchWords = _wordsAreChinese == isChinese ? "" : PageWords.Script(isChinese);
        // The word switch runs before the ternary, which calls the script when its global exists
        // and otherwise posts the noscript reply.
        var delivered = Run(switchWords + "window.__slcookinghub?window.__slcookinghub." + expression
            + ':' + NoScriptReply);
        // Delivered means ExecuteJavaScript did not throw, not that the page ran the call.
        if (delivered)
        {
            _wordsAreChinese = isChinese;
        }

        return delivered;
    }

    /// <summary>Returns whether the script reached the web view, so the words can follow it.</summary>
    private bool Run(string javaScript)
    {
        // Fetched every time rather than kept, so a rebuilt web view is used as soon as it exists.
        if (GameSingleton.Existing<ReduxUISystem>()?.GetWebUILayer()?.canvasWebViewPrefab?.WebView is not { } view)
        {
            // Not built yet, or about to be destroyed: the next check finds the new
            // one.
            return false;
        }

        try
        {
            view.ExecuteJavaScript(javaScript, null);
            return true;
        }
        catch (Exception ex)
        {
            // Reported once, so a dead web view does not flood the log every check.
            if (!_hasReportedRunFailure)
            {
                _log("could not run script in the web UI (reported once): " + ex.Message);
            }

            _hasReportedRunFailure = true;
            return false;
        }
    }

    private string Script()
    {
        if (_script is not null)
        {
            return _script;
        }

        using var stream = typeof(WebPage).Assembly.GetManifestResourceStream(ScriptResource)
            ?? throw new InvalidOperationException(ScriptResource + " is not embedded");
        using var reader = new StreamReader(stream);
        // The assignment caches the text, so the resource is read once per instance.
        return _script = reader.ReadToEnd();
    }
}
