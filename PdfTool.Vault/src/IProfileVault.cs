using System.Threading;
using System.Threading.Tasks;

namespace PdfTool.Vault;

/// <summary>
/// Contratto del deposito unico sicuro (Secure Vault) per i dati anagrafici
/// dell'utente. Le implementazioni decidono dove e come custodire i dati.
/// </summary>
public interface IProfileVault
{
    /// <summary>True se nel deposito esiste gia' un profilo cifrato.</summary>
    bool HasProfile { get; }

    /// <summary>Carica il profilo dal deposito sicuro; null se non esiste.</summary>
    Task<PersonalProfile?> LoadProfileAsync(CancellationToken ct = default);

    /// <summary>Cifra e salva il profilo nel deposito sicuro (sovrascrive).</summary>
    Task SaveProfileAsync(PersonalProfile profile, CancellationToken ct = default);

    /// <summary>Elimina il profilo dal deposito. Operazione idempotente.</summary>
    Task DeleteProfileAsync(CancellationToken ct = default);
}
