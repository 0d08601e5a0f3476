/*
 * Sends every plugin line to the BepInEx log, as an error when HookFailure.Is flags the message
 * and as info otherwise. While IsFileOn is set, it also appends each line with a local timestamp
 * to a file. That file is opened lazily in append mode and kept open between writes.
 */
using System;
using System.IO;
using BepInEx.Logging;
using CookingHub.Core;

namespace CookingHub.Adapters;

/// <summary>The log the plugin's lines go to: failures in the BepInEx log, and every line in a file of its own if asked.</summary>
internal sealed class CookLog(ManualLogSource bepinex, string path)
{
    /// <summary>
    /// Serialises file appends across threads; _file is only opened, written and closed under this
    /// lock.
    /// </summary>
    private readonly object _gate = new();
    private StreamWriter? _file;

    /// <summary>Whether every line goes to the file, not only the failures.</summary>
    public bool IsFileOn { get; set; }

    public void Write(string message)
    {
        try
        {
            if (HookFailure.Is(message))
            {
                bepinex.LogError(message);
            }
            else
            {
                bepinex.LogInfo(message);
            }
        }
        catch (Exception)
        {
            // the BepInEx log being unavailable is not worth losing the file lines
        }

        WriteFileOnly(message);
    }

    public void WriteFileOnly(string message)
    {
        if (!IsFileOn)
        {
            return;
        }

        lock (_gate)
        {
            AppendToFile($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}");
        }
    }

    private void AppendToFile(string line)
    {
        try
        {
            // The file opens on the first line written after start or after a failed write.
            _file ??= OpenFile();
            _file.WriteLine(line);
        }
        catch (Exception)
        {
            // Any failure while opening or writing drops that line and closes the writer, so the
            // next line tries to reopen the file.
            CloseFile();
        }
    }

    /// <summary>Opens the log file with <c>FileShare.ReadWrite</c>, so a tail can follow it while we hold it.</summary>
    private StreamWriter OpenFile()
    {
        var stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
        return new StreamWriter(stream) { AutoFlush = true };
    }

    private void CloseFile()
    {
        try
        {
            _file?.Dispose();
        }
        catch (Exception)
        {
            // nothing left to flush, and nothing useful to say about it
        }

        _file = null;
    }
}
