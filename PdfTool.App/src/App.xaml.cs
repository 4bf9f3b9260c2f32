/*
 * Starts the WPF application. OnStartup sets the UI language to the OS culture, sets up file
 * logging and global exception handlers, moves user data over, and loads settings and
 * localization. It then builds a dependency-injection container in ConfigureServices and resolves
 * the main window from that container. Apart from two transient use cases, every registration is a
 * singleton. The page factory also caches one view model per AppPage, so each page's view model is
 * created once. OnExit logs the exit and then disposes the container.
 */
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Markup;
using Microsoft.Extensions.DependencyInjection;
using PdfTool.App.Localization;
using PdfTool.App.Pages;
using PdfTool.App.Services;
using PdfTool.App.Shell;
using PdfTool.Application.Documents;
using PdfTool.Application.Merging;
using PdfTool.Application.Operations;
using PdfTool.Application.Splitting;
using PdfTool.Batch;
using PdfTool.Domain;
using PdfTool.Domain.Diagnostics;
using PdfTool.Domain.Conversion;
using PdfTool.Domain.Documents;
using PdfTool.Domain.Forms;
using PdfTool.Domain.Jobs;
using PdfTool.Domain.Optimization;
using PdfTool.Domain.Rendering;
using PdfTool.Domain.Updates;
using PdfTool.Domain.Watermarking;
using PdfTool.Infrastructure;
using PdfTool.Infrastructure.Logging;
using PdfTool.Infrastructure.Updates;
using PdfTool.Intelligence.Mapping;
using PdfTool.PdfEngine;
using PdfTool.PdfEngine.Forms;
using PdfTool.Rendering;
using PdfTool.Vault;
using Velopack;

namespace PdfTool.App;

public partial class App : System.Windows.Application
{
    /// <summary>
    /// This stays null until OnStartup builds the container. OnExit and the dispatcher handler
    /// reach it through ?., so they tolerate a startup that failed early.
    /// </summary>
    private ServiceProvider? _serviceProvider;
    /// <summary>
    /// This starts as NullAppLog, so OnExit can log even if startup stopped before the FileAppLog
    /// was assigned.
    /// </summary>
    private IAppLog _log = NullAppLog.Instance;

    protected override void OnStartup(StartupEventArgs e)
    {
        // Bindings format numbers and dates with the xml:lang language, which WPF does not take
        // from the operating system. Follow the OS culture instead.
        // Must run before any element is created, because elements created earlier keep the
        // default language. This override can be registered only once per type.
        FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
            new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

        base.OnStartup(e);

        // Logging first, so configuration errors are captured as well.
        var log = new FileAppLog();
        _log = log;
        // When ExceptionObject is not an Exception, the as cast yields null and only the message
        // is logged. This handler only records the error; the process still ends.
        AppDomain.CurrentDomain.UnhandledException += (_, args) => log.Error("app", "Unhandled exception, the app is closing.", args.ExceptionObject as Exception);
        System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (_, args) =>
        {
            log.Error("app", "Unobserved task exception.", args.Exception);
            // This marks the exception as observed once it has been logged.
            args.SetObserved();
        };
        log.Info("app", $"{ProductInfo.Name} {ProductInfo.Version} started · {Environment.OSVersion.VersionString} · .NET {Environment.Version} · {CultureInfo.CurrentUICulture.Name}/{CultureInfo.CurrentCulture.Name}");

        // Earlier versions stored the user data under a differently named folder. Carry it over once.
        UserDataMigration.Run(ProductInfo.LegacyUserDataFolder, ProductInfo.UserDataFolder, log);

        var settings = new JsonSettingsService();
        var localization = new LocalizationService(CultureInfo.CurrentUICulture);
        // The saved language from settings overrides the UI culture passed to the constructor.
        // Loc.Service is set before the container or any view exists, so static lookups in XAML
        // find it.
        localization.SetLanguage(settings.Current.Language);
        Loc.Service = localization;

        var services = new ServiceCollection();
        // The settings, localization and log instances created above are handed in. The container
        // then returns these same objects instead of building new ones.
        ConfigureServices(services, settings, localization, log);
        _serviceProvider = services.BuildServiceProvider();

        // The theme is applied before the main window is resolved and shown, so the window opens
        // with the right theme.
        _serviceProvider.GetRequiredService<IThemeService>().Apply(settings.Current.Theme);

        // Nothing may take the app down and discard an unsaved document – everything lands with a log
        // entry and a status message in the bar.
        DispatcherUnhandledException += (_, args) =>
        {
            // Setting Handled to true keeps the dispatcher loop running after a UI exception
            // instead of ending the app.
            args.Handled = true;
            log.Error("ui", "Unhandled exception in a UI event.", args.Exception);
            _serviceProvider?.GetRequiredService<IStatusService>().Show(_serviceProvider.GetRequiredService<UserMessages>().Unexpected(args.Exception));
        };

        var window = _serviceProvider.GetRequiredService<MainWindow>();
        MainWindow = window;
        window.Show();

        var about = _serviceProvider.GetRequiredService<AboutViewModel>();
        // This task is started and not awaited. If it faults and is never observed, the
        // UnobservedTaskException handler above logs it once the task is collected.
        _ = about.CheckAtStartupAsync();

        // Only the first argument ending in .pdf, ignoring case, is opened. For example, with
        // "a.txt b.PDF c.pdf" only b.PDF is opened and the others are ignored.
        var arg = e.Args.FirstOrDefault(a => a.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase));
        if (arg is not null)
        {
            // The file opens in the Organize page's view model, which is a singleton. The page
            // factory later returns that same instance, so the loaded document is already there.
            _ = _serviceProvider.GetRequiredService<OrganizeViewModel>().OpenPathAsync(arg);
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Logging happens before the container is disposed. The log instance was registered from
        // outside, so the container does not dispose it.
        _log.Info("app", $"Exit (code {e.ApplicationExitCode}).");
        // OnExit is synchronous, so wait for the asynchronous disposal here.
        _serviceProvider?.DisposeAsync().AsTask().GetAwaiter().GetResult();
        base.OnExit(e);
    }

    private static void ConfigureServices(ServiceCollection services, ISettingsService settings, ILocalizationService localization, IAppLog log)
    {
        // The container returns this instance to every consumer and does not dispose it, because
        // the container did not create it.
        services.AddSingleton<IAppLog>(log);
        services.AddSingleton<IPdfDocumentFactory, PdfDocumentFactory>();
        services.AddSingleton<IPdfRenderer, PdfRenderer>();
        services.AddSingleton<IThumbnailProvider, ThumbnailProvider>();
        services.AddSingleton<IImagesToPdfConverter, ImagesToPdfConverter>();
        services.AddSingleton<IPdfToImagesExporter, PdfToImagesExporter>();
        services.AddSingleton<ITextWatermarkApplier, TextWatermarkApplier>();
        services.AddSingleton<IHeaderFooterStamper, HeaderFooterStamper>();
        services.AddSingleton<IPdfCompressor, PdfCompressor>();
        services.AddSingleton<IFormDetector, AcroFormDetector>();
        services.AddSingleton<IFormFillWriter, AcroFormFillWriter>();
        services.AddSingleton<IFieldMapper, DictionaryFieldMapper>();
        // The DPAPI-protected vault lives in the per-user data folder.
        services.AddSingleton<IProfileVault>(_ => new DpapiProfileVault(
            Path.Combine(PdfTool.Domain.ProductInfo.UserDataFolder, "vault.dat")));
        services.AddSingleton<DocumentWorkspaceService>();
        services.AddTransient<MergeDocumentsUseCase>();
        services.AddTransient<SplitDocumentUseCase>();
        // JobEngine is registered once under its concrete type, and IJobEngine forwards to it.
        // This way both lookups give the same instance instead of two separate engines.
        services.AddSingleton<PdfTool.Batch.JobEngine>(_ => new PdfTool.Batch.JobEngine());
        services.AddSingleton<IJobEngine>(sp => sp.GetRequiredService<PdfTool.Batch.JobEngine>());

        services.AddSingleton<CompressOperation>();
        services.AddSingleton<WatermarkOperation>();
        services.AddSingleton<HeaderFooterOperation>();
        services.AddSingleton<RemoveMetadataOperation>();
        services.AddSingleton<ExportImagesOperation>();
        services.AddSingleton<SplitEveryNOperation>();
        services.AddSingleton<BatchOperations>();

        services.AddSingleton<IBatchPresetStore>(_ => new JsonBatchPresetStore());

        services.AddSingleton(settings);
        services.AddSingleton(localization);
        // The ThemeService is registered as its own instance; IThemeService forwards to the same instance.
        services.AddSingleton<ThemeService>();
        services.AddSingleton<IThemeService>(sp => sp.GetRequiredService<ThemeService>());
        services.AddSingleton<IStatusService, StatusService>();
        services.AddSingleton<IDialogService, DialogService>();
        services.AddSingleton<UserMessages>();
        services.AddSingleton<NavigationService>();
        services.AddSingleton<IShellLauncher, ShellLauncher>();
        // ICloseGuard resolves to the ShellViewModel singleton registered below, not to a separate
        // object.
        services.AddSingleton<ICloseGuard>(sp => sp.GetRequiredService<ShellViewModel>());

        // The update feed address is read from the assembly.
        services.AddSingleton<IUpdateService>(sp =>
            new VelopackUpdateService(VelopackUpdateService.ConfiguredFeedUrl(typeof(App).Assembly), sp.GetRequiredService<IAppLog>()));

        services.AddSingleton<ShellViewModel>();
        services.AddSingleton<MainWindow>();
        services.AddSingleton<HomeViewModel>();
        services.AddSingleton<OrganizeViewModel>();
        services.AddSingleton<MergeViewModel>();
        services.AddSingleton<CompressViewModel>();
        services.AddSingleton<SmartFillViewModel>();
        services.AddSingleton<ProfileViewModel>();
        services.AddSingleton<SettingsViewModel>();
        services.AddSingleton<AboutViewModel>();
        services.AddSingleton<SplitViewModel>();
        services.AddSingleton<ImagesToPdfViewModel>();
        services.AddSingleton<PdfToImagesViewModel>();
        services.AddSingleton<ConvertViewModel>();
        services.AddSingleton<BatchViewModel>();
        // The method group serves as the factory. The registered service type, StampViewModel, is
        // taken from the method's return type.
        services.AddSingleton(CreateStampPage);

        // The factory is a singleton, so its page cache lives for the whole application.
        services.AddSingleton(CreatePageFactory);
    }

    private static StampViewModel CreateStampPage(IServiceProvider services)
    {
        // One PdfSource is created here and passed to both child view models, so watermark and
        // header/footer work on the same document. ActivatorUtilities fills the remaining
        // constructor parameters from the container.
        var source = ActivatorUtilities.CreateInstance<PdfSource>(services);
        return new StampViewModel(
            ActivatorUtilities.CreateInstance<WatermarkViewModel>(services, source),
            ActivatorUtilities.CreateInstance<HeaderFooterViewModel>(services, source),
            services.GetRequiredService<NavigationService>());
    }

    private static Func<AppPage, object> CreatePageFactory(IServiceProvider services)
    {
        var loc = services.GetRequiredService<ILocalizationService>();
        // The dictionary is captured by the returned lambda and kept for as long as the factory
        // lives.
        var cache = new Dictionary<AppPage, object>();
        return page =>
        {
            if (cache.TryGetValue(page, out var existing))
            {
                return existing;
            }

            // Any page without its own case gets a NotAvailableViewModel, built from the page's
            // NavigationCatalog entry.
            var viewModel = page switch
            {
                AppPage.Home => (object)services.GetRequiredService<HomeViewModel>(),
                AppPage.Organize => services.GetRequiredService<OrganizeViewModel>(),
                AppPage.Merge => services.GetRequiredService<MergeViewModel>(),
                AppPage.Compress => services.GetRequiredService<CompressViewModel>(),
                AppPage.SmartFill => services.GetRequiredService<SmartFillViewModel>(),
                AppPage.Settings => services.GetRequiredService<SettingsViewModel>(),
                AppPage.Split => services.GetRequiredService<SplitViewModel>(),
                AppPage.Convert => services.GetRequiredService<ConvertViewModel>(),
                AppPage.Stamp => services.GetRequiredService<StampViewModel>(),
                AppPage.Batch => services.GetRequiredService<BatchViewModel>(),
                _ => new NotAvailableViewModel(new ToolEntry(NavigationCatalog.Get(page), loc))
            };

            // Caching matters most for the NotAvailableViewModel, which does not come from the
            // container. Without the cache, each navigation to such a page would build a new one.
            cache[page] = viewModel;
            return viewModel;
        };
    }
}
