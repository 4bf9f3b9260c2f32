using CommunityToolkit.Mvvm.ComponentModel;

namespace PdfTool.App.Services;

/// <summary>
/// The status bar's message and activity. Activities nest: the latest one open is shown, and the
/// app is busy while any is open.
/// </summary>
public sealed partial class StatusService : ObservableObject, IStatusService
{
    private readonly List<string> _activities = [];

    [ObservableProperty] private UserMessage? _currentMessage;

    public string? ActivityText => _activities.LastOrDefault();

    public bool IsBusy => _activities.Count > 0;

    public void Show(UserMessage message) => CurrentMessage = message;

    public void Dismiss() => CurrentMessage = null;

    public IDisposable BeginActivity(string text)
    {
        _activities.Add(text);
        ActivitiesChanged();
        return new Activity(() =>
        {
            _activities.RemoveAt(_activities.LastIndexOf(text));
            ActivitiesChanged();
        });
    }

    private void ActivitiesChanged()
    {
        OnPropertyChanged(nameof(ActivityText));
        OnPropertyChanged(nameof(IsBusy));
    }

    /// <summary>Ends its activity once, however often it is disposed.</summary>
    private sealed class Activity(Action end) : IDisposable
    {
        private Action? _end = end;

        public void Dispose()
        {
            _end?.Invoke();
            _end = null;
        }
    }
}
