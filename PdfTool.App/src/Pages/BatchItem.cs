using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using PdfTool.Domain.Jobs;

namespace PdfTool.App.Pages;

/// <summary>One file to convert in the batch — its path, status and reason.</summary>
public sealed partial class BatchItem : ObservableObject
{
    public BatchItem(string path)
    {
        Path = path;
        // For a root path such as "C:\" the directory name is null, which is why Folder is
        // nullable.
        FileName = System.IO.Path.GetFileName(path);
        Folder = System.IO.Path.GetDirectoryName(path);
    }

    public string Path { get; }
    public string FileName { get; }
    public string? Folder { get; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsActive))]
    [NotifyPropertyChangedFor(nameof(IsFinished))]
    private BatchItemStatus _status;

    [ObservableProperty] private double _percent;
    [ObservableProperty] private string? _errorText;
    [ObservableProperty] private string? _errorDetails;

    /// <summary>Where this file was sent once it converted — a file or a
    /// folder.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasOutput))]
    private string? _outputPath;

    /// <summary>Whether there is a result to show to the user — the output
    /// still has to be where the run said it was.</summary>
    public bool HasOutput =>
        OutputPath is { } path && (File.Exists(path) || Directory.Exists(path));

    /// <summary>The engine job running this file.</summary>
    public JobId? JobId { get; set; }

    /// <summary>
    /// Queued counts as active as well as Processing, so a queued file is never treated as finished.
    /// </summary>
    public bool IsActive => Status is BatchItemStatus.Queued or BatchItemStatus.Processing;

    public bool IsFinished => Status is BatchItemStatus.Completed or BatchItemStatus.Failed or BatchItemStatus.Cancelled;
}
