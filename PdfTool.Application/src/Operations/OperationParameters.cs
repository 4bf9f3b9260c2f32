namespace PdfTool.Application.Operations;

// Keys into the request-payload bag, for the descriptive parameters every
// operation shares; whatever is specific to one operation is carried on the
// options type itself.
public static class OperationParameters
{
    // Where results are written.
    public const string OutputFolder = "OutputFolder";

    /// <summary>
    /// Key names are fixed strings; renaming one breaks any payload built with the old key.
    /// </summary>
    public const string OutputName = "OutputName";

    /// <summary>
    /// Holds the operation-specific options object rather than a plain value.
    /// </summary>
    public const string Options = "Options";
}
