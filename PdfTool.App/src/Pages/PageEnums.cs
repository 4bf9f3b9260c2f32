namespace PdfTool.App.Pages;

/// <summary>Processing state of a single file in a batch.</summary>
public enum BatchItemStatus
{
    /// <summary>
    /// Ready means added but not yet queued; Completed, Failed and Cancelled end an item's run.
    /// </summary>
    Ready,
    Queued,
    Processing,
    Completed,
    Failed,
    Cancelled
}

/// <summary>Output location shown next to an action: a concrete file for file outputs (PDF or ZIP
/// archive), a folder for batch outputs.</summary>
public enum OutputKind
{
    PdfFile,
    Folder
}

/// <summary>What the Convert page converts.</summary>
public enum ConvertTool
{
    ImagesToPdf,
    PdfToImages
}

/// <summary>How a form field was handled when filling it automatically.</summary>
public enum FieldStatus
{
    AutoFilled,
    ConfirmationRequired,
    InputRequired,
    Unrecognized
}

/// <summary>Sections of the Settings page.</summary>
public enum SettingsSection
{
    Appearance,
    Language,
    Profile,
    About
}

/// <summary>What the Stamp page applies: a flat watermark or header/footer text and page numbers.</summary>
public enum StampTool
{
    Watermark,
    HeaderFooter
}

/// <summary>How the Split page divides the document.</summary>
public enum SplitMode
{
    /// <summary>
    /// Ranges and ExtractPages work from page numbers the person enters; the others need at most a
    /// page count.
    /// </summary>
    Ranges,
    EveryNPages,
    OddPages,
    EvenPages,
    SinglePages,
    ExtractPages
}
