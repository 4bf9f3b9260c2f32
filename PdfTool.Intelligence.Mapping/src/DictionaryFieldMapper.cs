/*
 * Maps a detected form field to a profile field name with a confidence score by matching its label
 * and field name against a fixed table of Italian and English phrases. It also flags fields whose
 * text looks like a consent, declaration or signature. Each text is first normalized into
 * lowercase, accent-folded words separated by single spaces. TryMatch then picks the longest
 * matching phrase for each text, and MapToProfileField keeps the most confident result across the
 * texts. The consent flag is computed on its own, so a field can carry both a mapping and the
 * flag.
 */
using System.Text;
using System.Text.RegularExpressions;
using PdfTool.Domain.Forms;

namespace PdfTool.Intelligence.Mapping;

public sealed partial class DictionaryFieldMapper : IFieldMapper
{
    /// <summary>
    /// Keys must already be in normalized form (lowercase, no accents, single spaces) because
    /// lookups compare against Normalize output. A key containing a space is matched as a
    /// substring; any other key only as a whole word.
    /// </summary>
    private static readonly Dictionary<string, (string ProfileField, double Confidence)> Synonyms = new()
    {

        ["first name"] = ("FirstName", 0.95),
        ["last name"] = ("LastName", 0.95),

        ["nome e cognome"] = ("FullName", 0.90),
        ["nome completo"] = ("FullName", 0.90),
        ["full name"] = ("FullName", 0.90),

        ["codice fiscale"] = ("FiscalCode", 0.95),
        ["cod fiscale"] = ("FiscalCode", 0.90),
        ["tax code"] = ("FiscalCode", 0.90),
        ["fiscal code"] = ("FiscalCode", 0.90),

        ["data di nascita"] = ("BirthDate", 0.90),
        ["data nascita"] = ("BirthDate", 0.90),
        ["date of birth"] = ("BirthDate", 0.90),
        ["birth date"] = ("BirthDate", 0.85),

        ["indirizzo di residenza"] = ("Address", 0.90),

        ["postal code"] = ("PostalCode", 0.90),
        ["zip code"] = ("PostalCode", 0.85),

        ["indirizzo email"] = ("Email", 0.90),
        ["email address"] = ("Email", 0.90),
        ["posta elettronica"] = ("Email", 0.85),

        ["phone number"] = ("PhoneNumber", 0.90),
        ["recapito telefonico"] = ("PhoneNumber", 0.85),

        ["ragione sociale"] = ("CompanyName", 0.90),
        ["company name"] = ("CompanyName", 0.90),

        ["partita iva"] = ("VatNumber", 0.95),
        ["p iva"] = ("VatNumber", 0.85),
        ["vat number"] = ("VatNumber", 0.90),

        ["nome"] = ("FirstName", 0.95),
        ["cognome"] = ("LastName", 0.95),
        ["surname"] = ("LastName", 0.90),
        ["cf"] = ("FiscalCode", 0.65),

        ["indirizzo"] = ("Address", 0.85),
        ["address"] = ("Address", 0.85),
        ["via"] = ("Address", 0.60),

        ["citta"] = ("City", 0.90),
        ["city"] = ("City", 0.90),
        ["comune"] = ("City", 0.80),

        ["cap"] = ("PostalCode", 0.75),
        ["zip"] = ("PostalCode", 0.75),

        ["provincia"] = ("Province", 0.85),
        ["province"] = ("Province", 0.80),

        ["paese"] = ("Country", 0.75),
        ["nazione"] = ("Country", 0.80),
        ["country"] = ("Country", 0.85),

        ["email"] = ("Email", 0.95),
        ["mail"] = ("Email", 0.75),

        ["telefono"] = ("PhoneNumber", 0.90),
        ["phone"] = ("PhoneNumber", 0.85),
        ["cellulare"] = ("PhoneNumber", 0.85),
        ["mobile"] = ("PhoneNumber", 0.70),

        ["iban"] = ("Iban", 0.95),

        ["denominazione"] = ("CompanyName", 0.70),
        ["azienda"] = ("CompanyName", 0.75),

        ["iva"] = ("VatNumber", 0.75),
        ["vat"] = ("VatNumber", 0.80),

        ["nascita"] = ("BirthDate", 0.60)
    };

    /// <summary>
    /// Stems are matched as substrings of the normalized text, so "accett" also catches "accetto"
    /// and "accettazione", and "firma" catches "firmatario".
    /// </summary>
    private static readonly string[] ConsentKeywords =
    [
        "dichiar",
        "consenso",
        "acconsent",
        "accett",
        "firma",
        "signature",
        "declaration",
        "consent",
        "accept"
    ];

    /// <summary>
    /// Returns the profile field with its confidence, a consent-only result with a null field and
    /// zero confidence, or MappingResult.None when neither applies.
    /// </summary>
    public MappingResult MapToProfileField(DetectedFormField field)
    {
        // Blank texts are dropped and an identical label and name are kept once, so an unlabeled
        // field is matched on its name alone and a field with neither yields no candidates.
        var candidates = new[] { field.Label, field.FieldName }
            .Where(static text => !string.IsNullOrWhiteSpace(text))
            .Select(static text => text!)
            .Distinct()
            .ToList();

        var consentKeywordMatch = candidates
            .Select(Normalize)
            .Any(normalized => ConsentKeywords.Any(keyword =>
                normalized.Contains(keyword, StringComparison.Ordinal)));

        (string Field, double Confidence)? best = null;
        foreach (var candidate in candidates)
        {
            var normalized = Normalize(candidate);
            var match = TryMatch(normalized);
            if (match is null)
            {
                continue;
            }

            // The strict comparison means a tie keeps the earlier candidate, so the label wins
            // over the field name at equal confidence.
            if (best is null || match.Value.Confidence > best.Value.Confidence)
            {
                best = match;
            }
        }

        if (best is { } value)
        {
            return new MappingResult(value.Field, value.Confidence, consentKeywordMatch);
        }

        return consentKeywordMatch
            ? new MappingResult(null, 0, true)
            : MappingResult.None;
    }

    private static (string Field, double Confidence)? TryMatch(string normalizedText)
    {
        // Single-word keys are checked against these tokens so that "cap" does not match inside
        // "capitale".
        var textTokens = normalizedText.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        (string Field, double Confidence, string Keyword)? best = null;
        foreach (var (keyword, mapping) in Synonyms)
        {
            // For example, "data di nascita" matches the phrase key "data di nascita" (0.90) and
            // also the token key "nascita" (0.60).
            var isMatch = keyword.Contains(' ')
                ? normalizedText.Contains(keyword, StringComparison.Ordinal)
                : textTokens.Contains(keyword, StringComparer.Ordinal);
            if (!isMatch)
            {
                continue;
            }

            // The longest key wins, not the most confident one, so in the example above "data di
            // nascita" beats "nascita" and yields BirthDate at 0.90. Among keys of equal length,
            // whichever was met first is kept.
            if (best is null || keyword.Length > best.Value.Keyword.Length)
            {
                best = (mapping.ProfileField, mapping.Confidence, keyword);
            }
        }

        return best is null ? null : (best.Value.Field, best.Value.Confidence);
    }

    /// <summary>
    /// For example, "Codice_Fiscale" gives "codice fiscale", "dataNascita" gives "data nascita",
    /// and "Città:" gives "citta".
    /// </summary>
    private static string Normalize(string value)
    {
        // Split camelCase boundaries (e.g. "nuovaEmail" -> "nuova Email") so keywords still
        // match inside identifier-style field names after the delimiter characters are removed.
        var expanded = CamelCaseBoundary().Replace(value.Trim(), " ");
        var sb = new StringBuilder(expanded.Length);
        foreach (var ch in expanded)
        {
            // Only the listed accented vowels are folded, in either case, so "città" and "CITTÀ"
            // reach the "citta" key.
            var c = char.ToLowerInvariant(ch) switch
            {
                'à' or 'á' => 'a',
                'è' or 'é' => 'e',
                'ì' or 'í' => 'i',
                'ò' or 'ó' => 'o',
                'ù' or 'ú' => 'u',
                _ => ch
            };
            // Punctuation, underscores and other separators become spaces. The letter is
            // lowercased here because the default arm of the switch returns the original
            // character.
            sb.Append(char.IsLetterOrDigit(c) ? char.ToLowerInvariant(c) : ' ');
        }

        // Collapsing and trimming leaves single spaces between words, which the phrase keys rely
        // on.
        return CollapseWhitespace().Replace(sb.ToString(), " ").Trim();
    }

    /// <summary>
    /// A boundary exists only where an ASCII lowercase letter or digit is followed by an ASCII
    /// uppercase letter, so an all-caps name such as "CODICEFISCALE" stays one word.
    /// </summary>
    [GeneratedRegex(@"(?<=[a-z0-9])(?=[A-Z])")]
    private static partial Regex CamelCaseBoundary();

    [GeneratedRegex(@"\s+")]
    private static partial Regex CollapseWhitespace();
}
