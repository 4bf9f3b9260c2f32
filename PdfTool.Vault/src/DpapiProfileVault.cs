using System;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace PdfTool.Vault;

/// <summary>
/// Deposito sicuro locale cifrato con Windows DPAPI (ProtectedData). La
/// chiave e' legata all'account Windows corrente e non e' esportabile al di
/// fuori di quell'utente: nessuna master-password da ricordare, nessuna rete.
/// </summary>
public sealed class DpapiProfileVault : IProfileVault
{
    private readonly string _vaultFilePath;

    /// <param name="vaultFilePath">
    /// Percorso del file cifrato. Default: %LOCALAPPDATA%\PlicoData\vault.dat.
    /// </param>
    public DpapiProfileVault(string? vaultFilePath = null)
    {
        _vaultFilePath = vaultFilePath ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "PlicoData", "vault.dat");
    }

    /// <summary>
    /// Only checks that the file exists; loading it can still fail.
    /// </summary>
    public bool HasProfile => File.Exists(_vaultFilePath);

    public async Task<PersonalProfile?> LoadProfileAsync(CancellationToken ct = default)
    {
        if (!File.Exists(_vaultFilePath))
        {
            return null;
        }

        byte[] encryptedBytes = await File.ReadAllBytesAsync(_vaultFilePath, ct);
        // Decryption works only under the same Windows account that saved the file; another user's
        // file or altered bytes throw rather than yield null.
        byte[] plainBytes = ProtectedData.Unprotect(
            encryptedBytes, optionalEntropy: null, DataProtectionScope.CurrentUser);
        // A stored JSON null also comes back as null.
        return JsonSerializer.Deserialize<PersonalProfile>(plainBytes);
    }

    public async Task SaveProfileAsync(PersonalProfile profile, CancellationToken ct = default)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_vaultFilePath)!);

        byte[] jsonBytes = JsonSerializer.SerializeToUtf8Bytes(profile);
        byte[] encryptedBytes = ProtectedData.Protect(
            jsonBytes, optionalEntropy: null, DataProtectionScope.CurrentUser);

        // Scrittura atomica: file temporaneo + rename, per non lasciare mai
        // un vault parzialmente scritto in caso di interruzione.
        string tempPath = _vaultFilePath + ".tmp";
        // A .tmp left over by an interrupted save is simply overwritten.
        await File.WriteAllBytesAsync(tempPath, encryptedBytes, ct);
        // File.Replace needs an existing destination, so the first save moves the temp file into
        // place instead.
        if (File.Exists(_vaultFilePath))
        {
            File.Replace(tempPath, _vaultFilePath, destinationBackupFileName: null);
        }
        else
        {
            File.Move(tempPath, _vaultFilePath);
        }
    }

    public Task DeleteProfileAsync(CancellationToken ct = default)
    {
        if (File.Exists(_vaultFilePath))
        {
            File.Delete(_vaultFilePath);
        }

        return Task.CompletedTask;
    }
}
