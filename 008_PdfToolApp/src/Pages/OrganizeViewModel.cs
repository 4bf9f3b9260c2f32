using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace PdfTool.App.Pages;

// PLACEHOLDER until the Organize page is written (issue 5).
public sealed partial class OrganizeViewModel : ObservableObject
{
    [RelayCommand]
    private Task OpenAsync() => Task.CompletedTask;

    public Task OpenPathAsync(string path) => Task.CompletedTask;
}
