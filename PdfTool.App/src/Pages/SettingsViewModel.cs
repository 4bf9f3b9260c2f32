/*
 * Backs the settings page by holding four selectable sections, a language list and the theme
 * choice, and passing each change on to the theme, localization and settings services. On
 * navigation it opens a section according to the navigation service's requested name, then loads
 * the profile. Language and theme changes are applied at once and stored in settings through
 * record `with` updates.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PdfTool.App.Localization;
using PdfTool.App.Services;

namespace PdfTool.App.Pages;

public sealed partial class SettingsViewModel : ObservableObject, INavigationAware
{
    /// <summary>
    /// Compared against `_navigation.Section` in `OnNavigatedTo` to open a specific pane directly.
    /// </summary>
    public const string ProfileSection = "profile";

    public const string AboutSection = "about";

    private readonly ISettingsService _settings;

    private readonly IThemeService _theme;

    private readonly ILocalizationService _loc;

    private readonly NavigationService _navigation;

    /// <summary>
    /// A selection change raises notifications for the four `Is*` flags, so views bound to them
    /// update together.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsAppearance), nameof(IsLanguage), nameof(IsProfile), nameof(IsAbout))]
    private LocalizedEntry<SettingsSection> _selectedSection;

    [ObservableProperty]
    private LocalizedEntry<string> _selectedLanguage;

    private ThemePreference _themePreference;

    public SettingsViewModel(ISettingsService settings, IThemeService theme, ILocalizationService loc, NavigationService navigation, ProfileViewModel profile, AboutViewModel about)
    {
        _settings = settings;
        _theme = theme;
        _loc = loc;
        _navigation = navigation;
        Profile = profile;
        About = about;
        Sections =
        [
            new LocalizedEntry<SettingsSection>(SettingsSection.Appearance, () => loc["Settings_Appearance"], loc, "Icon.Theme"),
            new LocalizedEntry<SettingsSection>(SettingsSection.Language, () => loc["Settings_Language"], loc, "Icon.Language"),
            new LocalizedEntry<SettingsSection>(SettingsSection.Profile, () => loc["Settings_Profile"], loc, "Icon.Person"),
            new LocalizedEntry<SettingsSection>(SettingsSection.About, () => loc["Settings_About"], loc, "Icon.Info"),
        ];
        // Assigning the field rather than the property keeps `OnSelectedSectionChanged` from
        // running during construction.
        _selectedSection = Sections[0];

        var langs = new List<LocalizedEntry<string>>
        {
            new(null, () => loc.Format("Settings_Language_System", loc.SystemLanguage.DisplayName), loc),
        };
        langs.AddRange(SupportedLanguages.All.Select(l => new LocalizedEntry<string>(l.Code, () => l.DisplayName, loc)));
        Languages = langs;
        // A null preference matches the system entry as well, and any unmatched code falls back to
        // index 0.
        _selectedLanguage = Languages.FirstOrDefault(l => l.Value == loc.LanguagePreference) ?? Languages[0];

        // Set through the field so the `Theme` setter's apply and update steps don't run at
        // startup.
        _themePreference = settings.Current.Theme;
    }

    public IReadOnlyList<LocalizedEntry<SettingsSection>> Sections { get; }

    public IReadOnlyList<LocalizedEntry<string>> Languages { get; }

    public ProfileViewModel Profile { get; }

    public AboutViewModel About { get; }

    public bool IsAppearance => SelectedSection.Value == SettingsSection.Appearance;

    public bool IsLanguage => SelectedSection.Value == SettingsSection.Language;

    public bool IsProfile => SelectedSection.Value == SettingsSection.Profile;

    public bool IsAbout => SelectedSection.Value == SettingsSection.About;

    public ThemePreference Theme
    {
        get => _themePreference;
        set
        {
            // `SetProperty` returns false for an unchanged value, so reassigning the same theme
            // neither reapplies nor rewrites settings.
            if (SetProperty(ref _themePreference, value))
            {
                _theme.Apply(value);
                _settings.Update(s => s with { Theme = value });
            }
        }
    }

    public void OnNavigatedTo()
    {
        // Any other section name leaves the current selection unchanged.
        if (_navigation.Section == ProfileSection)
        {
            SelectedSection = Sections.First(s => s.Value == SettingsSection.Profile);
        }
        else if (_navigation.Section == AboutSection)
        {
            SelectedSection = Sections.First(s => s.Value == SettingsSection.About);
        }

        Profile.LoadAsync();
    }

    partial void OnSelectedSectionChanged(LocalizedEntry<SettingsSection> value)
    {
        if (value.Value == SettingsSection.Profile)
        {
            Profile.LoadAsync();
        }

    }

    partial void OnSelectedLanguageChanged(LocalizedEntry<string> value)
    {
        // A null selection changes neither the language nor the settings.
        if (value is null)
        {
            return;
        }

        // For the system entry this passes null.
        _loc.SetLanguage(value.Value);
        _settings.Update(s => s with { Language = value.Value });
    }
}
