namespace PdfTool.Application.Operations;

// Identities the CLI's exit-code table is keyed on. These are part of the
// operations' contract, so the values are fixed — GUI and CLI agree by reading
// the same constants, never by matching message text.
public static class OperationErrorCodes
{
    /// <summary>
    /// Never change these strings, since the CLI's exit codes are keyed on them.
    /// </summary>
    public const string Cancelled = "cancelled";
    public const string InvalidInput = "invalid-input";
    public const string FileSystem = "file-system";
    public const string Engine = "engine";
}
