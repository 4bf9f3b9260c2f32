/*
 * Tests the infrastructure services, each in its own temporary folder. The profile vault is
 * checked through a full cycle of save, overwrite, load and delete. The file log is given an
 * injected clock, so its day-named files and its retention can be checked. The test also checks
 * the one-way move of user files from a legacy folder and an update service built with no feed.
 */
using PdfTool.Domain.Diagnostics;
using PdfTool.Infrastructure;
using PdfTool.Infrastructure.Logging;
using PdfTool.Infrastructure.Updates;
using PdfTool.Vault;

namespace PdfTool.Tests;

public class InfrastructureTests
{
    private readonly string _folder = TestFiles.NewFolder();

    [Fact]
    public async Task Vault_saves_encrypted_loads_overwrites_and_deletes()
    {
        // The data subfolder does not exist yet, so the first save has to create it.
        var path = Path.Combine(_folder, "data", "vault.dat");
        var vault = new DpapiProfileVault(path);

        await vault.SaveProfileAsync(new PersonalProfile(FirstName: "Anna"));
        // The second save replaces the first, and a load must return the whole second profile.
        await vault.SaveProfileAsync(new PersonalProfile(FirstName: "Anna", City: "Torino"));

        // A plain-text search of the file finds no city, so the profile is not stored as readable
        // text.
        Assert.DoesNotContain("Torino", File.ReadAllText(path));
        Assert.Equal(new PersonalProfile(FirstName: "Anna", City: "Torino"), await vault.LoadProfileAsync());
        await vault.DeleteProfileAsync();
        // After deletion, the load returns null rather than throwing.
        Assert.False(vault.HasProfile);
        Assert.Null(await vault.LoadProfileAsync());
    }

    [Fact]
    public void File_log_writes_a_dated_line_and_deletes_logs_past_retention()
    {
        // The log reads its time from this delegate, so file names and retention are measured
        // against this fixed moment.
        var now = new DateTime(2025, 3, 20, 10, 30, 0);
        // The dated logs are 19 and 10 days old, and notes.log is 19 days old. Only the 19-day
        // dated file is expected to go, so retention cuts off between 10 and 19 days and touches
        // only files with the log's name pattern.
        foreach (var (name, written) in new[] { ("plico-2025-03-01.log", 19), ("plico-2025-03-10.log", 10), ("notes.log", 19) })
        {
            var file = Path.Combine(_folder, name);
            File.WriteAllText(file, "");
            File.SetLastWriteTime(file, now.AddDays(-written));
        }

        new FileAppLog(_folder, () => now).Info("test", "hello");

        Assert.Equal(["notes.log", "plico-2025-03-10.log", "plico-2025-03-20.log"],
            Directory.GetFiles(_folder).Select(Path.GetFileName).Order());
        // A line holds the date, the time to the millisecond, the level, the category in brackets
        // and the message, and ends with a newline.
        Assert.Equal("2025-03-20 10:30:00.000 INFO [test] hello" + Environment.NewLine,
            File.ReadAllText(Path.Combine(_folder, "plico-2025-03-20.log")));
    }

    [Fact]
    public void Migration_moves_missing_user_files_and_never_overwrites()
    {
        var legacy = Directory.CreateDirectory(Path.Combine(_folder, "PdfTool")).FullName;
        var current = Directory.CreateDirectory(Path.Combine(_folder, "PlicoData")).FullName;
        File.WriteAllText(Path.Combine(legacy, "settings.json"), "old settings");
        File.WriteAllText(Path.Combine(legacy, "vault.dat"), "old vault");
        File.WriteAllText(Path.Combine(current, "vault.dat"), "new vault");

        // Both folders hold vault.dat, but only the legacy folder has settings.json.
        var moved = UserDataMigration.Run(legacy, current, NullAppLog.Instance);

        // The result lists only the files that were actually moved.
        Assert.Equal(["settings.json"], moved);
        Assert.Equal("old settings", File.ReadAllText(Path.Combine(current, "settings.json")));
        Assert.False(File.Exists(Path.Combine(legacy, "settings.json")));
        // The file that already existed in the current folder keeps its own content.
        Assert.Equal("new vault", File.ReadAllText(Path.Combine(current, "vault.dat")));
    }

    [Fact]
    public async Task Update_service_without_a_feed_is_unsupported_and_finds_nothing()
    {
        // With a null feed the service reports itself unsupported, and a check returns no update
        // instead of failing.
        var updates = new VelopackUpdateService(null, NullAppLog.Instance);

        Assert.False(updates.IsSupported);
        Assert.False((await updates.CheckForUpdatesAsync(default)).UpdateAvailable);
    }
}
