using Velopack;

namespace PdfTool.App;

/// <summary>
/// Own entry point, so that Velopack can handle its install, update and uninstall hooks before
/// WPF starts; otherwise the app starts normally.
/// </summary>
public static class Program
{
    [STAThread]
    public static void Main()
    {
        // Runs before any WPF code. During Velopack hooks the process may end here.
        VelopackApp.Build().Run();

        var app = new App();
        app.InitializeComponent();
        app.Run();
    }
}
