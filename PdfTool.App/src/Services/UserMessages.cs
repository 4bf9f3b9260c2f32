using PdfTool.App.Localization;
using PdfTool.Application.Splitting;
using PdfTool.Domain.Diagnostics;

namespace PdfTool.App.Services;

/// <summary>
/// A message for the person: a title, an optional text and technical details, and the file or
/// folder it is about, which the banner offers to open.
/// </summary>
public sealed record UserMessage(
    MessageSeverity Severity,
    string Title,
    string? Text = null,
    string? Details = null,
    string? FilePath = null,
    string? FolderPath = null);

/// <summary>Builds the localized messages shared by every page; failures with an exception are logged.</summary>
public sealed class UserMessages(ILocalizationService loc, IAppLog log)
{
    public UserMessage Unexpected(Exception exception) =>
        new(MessageSeverity.Error, loc["Error_Unexpected_Title"], loc["Error_Unexpected_Text"], exception.Message);

    /// <summary>
    /// An operation that failed: <paramref name="error"/> is the engine's reason, else the
    /// exception's message is shown as the details.
    /// </summary>
    public UserMessage OperationFailed(string titleKey, string? error = null, Exception? exception = null)
    {
        if (exception is not null)
            log.Warning("ui", loc[titleKey], exception);
        return new(MessageSeverity.Error, loc[titleKey], loc["Error_Operation_Text"], error ?? exception?.Message);
    }

    public UserMessage OpenFailed(Exception exception)
    {
        log.Warning("ui", "A PDF could not be opened.", exception);
        return new(MessageSeverity.Error, loc["Error_Open_Title"], loc["Error_Open_Text"], exception.Message);
    }

    public string DescribePageSpec(PageSpecException exception) => exception.Error switch
    {
        PageSpecError.InvalidNumber => loc.Format("PageSpec_InvalidNumber", exception.Token),
        PageSpecError.OutOfRange => loc.Format("PageSpec_OutOfRange", exception.Token, exception.TotalPages),
        _ => loc["PageSpec_Empty"],
    };
}
