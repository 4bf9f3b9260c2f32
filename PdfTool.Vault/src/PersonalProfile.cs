using System.Collections.Generic;

namespace PdfTool.Vault;

/// <summary>
/// Profilo anagrafico dell'utente, custodito nel Secure Vault. Ogni campo e'
/// facoltativo.
/// </summary>
public sealed record PersonalProfile(
    string? FirstName = null,
    string? LastName = null,
    string? BirthDate = null,
    string? FiscalCode = null,
    string? Address = null,
    string? City = null,
    string? PostalCode = null,
    string? Province = null,
    string? Country = null,
    string? Email = null,
    string? PhoneNumber = null,
    string? Iban = null,
    string? CompanyName = null,
    string? VatNumber = null)
{
    /// <summary>Profilo vuoto: nessun dato anagrafico custodito.</summary>
    public static PersonalProfile Empty { get; } = new();

    /// <summary>
    /// Trasforma il profilo in chiave (nome-placeholder -> valore) per
    /// riempire i placeholder del documento. I valori vuoti sono omessi.
    /// </summary>
    public IReadOnlyDictionary<string, string> ToFieldDictionary()
    {
        // Keys are matched case-sensitively.
        var map = new Dictionary<string, string>();
        Put("FirstName", FirstName);
        Put("LastName", LastName);
        // Added only when both parts have text, joined with one space and not trimmed: "A" and "B"
        // give "A B".
        if (!string.IsNullOrWhiteSpace(FirstName) && !string.IsNullOrWhiteSpace(LastName))
        {
            map["FullName"] = $"{FirstName} {LastName}";
        }

        Put("BirthDate", BirthDate);
        Put("FiscalCode", FiscalCode);
        Put("Address", Address);
        Put("City", City);
        Put("PostalCode", PostalCode);
        Put("Province", Province);
        Put("Country", Country);
        Put("Email", Email);
        Put("PhoneNumber", PhoneNumber);
        Put("Iban", Iban);
        Put("CompanyName", CompanyName);
        Put("VatNumber", VatNumber);

        return map;

        void Put(string key, string? value)
        {
            // Null, empty or whitespace-only values leave the key out entirely, so callers get no
            // entry rather than an empty string; non-blank values are kept untrimmed.
            if (!string.IsNullOrWhiteSpace(value))
            {
                map[key] = value;
            }
        }
    }
}
