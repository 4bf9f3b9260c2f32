using PdfTool.Domain.Diagnostics;

namespace PdfTool.Infrastructure;

/// <summary>
/// Picks user data up from the folder the application used before the rename to
/// Plico. Otherwise an update arriving as a new product would start from zero.
/// </summary>
public static class UserDataMigration
{
    /// <summary>
    /// Files that belong to the user. Logs, the update cache and the data-protection
    /// keys are left behind: they are regenerated, and copying the keys would leave
    /// the old folder able to decrypt the saved API keys.
    /// </summary>
    public static IReadOnlyList<string> Files { get; } =
        ["settings.json", "batch-presets.json", "vault.dat"];

    /// <summary>
    /// Copies any file of the user's data that is missing from <paramref name="currentFolder"/>
    /// out of <paramref name="legacyFolder"/>, and returns what was copied. A file that
    /// already exists in the new folder is never overwritten.
    /// </summary>
    /// <param name="legacyFolder">The folder used before the rename.</param>
    /// <param name="currentFolder">The folder in use now.</param>
    /// <param name="log">Records what was moved, and what could not be.</param>
    public static IReadOnlyList<string> Run(string legacyFolder, string currentFolder, IAppLog log)
    {
        var migrated = new List<string>();
        // With no legacy folder there is nothing to move, and the empty list keeps the summary
        // line out of the log.
        if (!Directory.Exists(legacyFolder)) return migrated;

        foreach (var name in Files)
        {
            var from = Path.Combine(legacyFolder, name);
            var to = Path.Combine(currentFolder, name);
            // A file missing from the old folder, or already present in the new one, is skipped,
            // so running this again after a partial move only finishes what is left.
            if (!File.Exists(from) || File.Exists(to)) continue;
            try
            {
                // Created only once there is something to move, so an empty legacy folder never
                // creates the new one.
                Directory.CreateDirectory(currentFolder);
                // A move, not a copy: the old folder loses the file, so a second run cannot bring
                // back stale data over later changes.
                File.Move(from, to);
                migrated.Add(name);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // One failed file is logged and the loop goes on with the rest; it is left in the
                // old folder for the next run.
                log.Warning("migration", $"Could not move {name} to the new data folder.", ex);
            }
        }

        if (migrated.Count > 0)
            log.Info("migration", $"Moved {string.Join(", ", migrated)} from the folder used before the rename.");
        return migrated;
    }
}
