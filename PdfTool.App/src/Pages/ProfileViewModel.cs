using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PdfTool.App.Localization;
using PdfTool.App.Services;
using PdfTool.Vault;

namespace PdfTool.App.Pages;

/// <summary>ViewModel for editing the personal profile reused for form autofill.</summary>
public sealed partial class ProfileViewModel(
    IProfileVault vault,
    IDialogService dialogs,
    ILocalizationService loc,
    UserMessages messages) : ObservableObject
{
    private readonly IProfileVault _vault = vault;
    private readonly IDialogService _dialogs = dialogs;
    private readonly ILocalizationService _loc = loc;
    private readonly UserMessages _messages = messages;

    /// <summary>Gets or sets a value indicating whether a profile is stored.</summary>
    [ObservableProperty]
    public partial bool HasProfile { get; set; }

    /// <summary>Gets or sets the outcome message shown to the user.</summary>
    [ObservableProperty]
    public partial UserMessage? Result { get; set; }

    /// <summary>Gets or sets the first name value.</summary>
    [ObservableProperty]
    public partial string FirstName { get; set; }

    /// <summary>Gets or sets the last name value.</summary>
    [ObservableProperty]
    public partial string LastName { get; set; }

    /// <summary>Gets or sets the birth date value.</summary>
    [ObservableProperty]
    public partial string BirthDate { get; set; }

    /// <summary>Gets or sets the fiscal code value.</summary>
    [ObservableProperty]
    public partial string FiscalCode { get; set; }

    /// <summary>Gets or sets the address value.</summary>
    [ObservableProperty]
    public partial string Address { get; set; }

    /// <summary>Gets or sets the city value.</summary>
    [ObservableProperty]
    public partial string City { get; set; }

    /// <summary>Gets or sets the postal code value.</summary>
    [ObservableProperty]
    public partial string PostalCode { get; set; }

    /// <summary>Gets or sets the province value.</summary>
    [ObservableProperty]
    public partial string Province { get; set; }

    /// <summary>Gets or sets the country value.</summary>
    [ObservableProperty]
    public partial string Country { get; set; }

    /// <summary>Gets or sets the email value.</summary>
    [ObservableProperty]
    public partial string Email { get; set; }

    /// <summary>Gets or sets the phone number value.</summary>
    [ObservableProperty]
    public partial string PhoneNumber { get; set; }

    /// <summary>Gets or sets the IBAN value.</summary>
    [ObservableProperty]
    public partial string Iban { get; set; }

    /// <summary>Gets or sets the company name value.</summary>
    [ObservableProperty]
    public partial string CompanyName { get; set; }

    /// <summary>Gets or sets the VAT number value.</summary>
    [ObservableProperty]
    public partial string VatNumber { get; set; }

    /// <summary>Loads the stored profile, falling back to an empty one.</summary>
    public async Task LoadAsync()
    {
        // Read before loading, so after a failed load HasProfile can still report a stored profile
        // while the fields show empty.
        HasProfile = _vault.HasProfile;
        PersonalProfile profile;
        try
        {
            // A null result means nothing is stored; Empty keeps Fill from receiving null.
            profile = await _vault.LoadProfileAsync() ?? PersonalProfile.Empty;
        }
        catch (Exception ex)
        {
            Result = _messages.OperationFailed("Profile_Load_Failed", null, ex);
            // Clearing to Empty on failure keeps fields from a previous load from staying on
            // screen.
            profile = PersonalProfile.Empty;
        }

        Fill(profile);
    }

    /// <summary>
    /// Overwrites all fourteen fields; a field added to PersonalProfile must also be added here and
    /// in SaveAsync.
    /// </summary>
    private void Fill(PersonalProfile profile)
    {
        FirstName = profile.FirstName;
        LastName = profile.LastName;
        BirthDate = profile.BirthDate;
        FiscalCode = profile.FiscalCode;
        Address = profile.Address;
        City = profile.City;
        PostalCode = profile.PostalCode;
        Province = profile.Province;
        Country = profile.Country;
        Email = profile.Email;
        PhoneNumber = profile.PhoneNumber;
        Iban = profile.Iban;
        CompanyName = profile.CompanyName;
        VatNumber = profile.VatNumber;
    }

    /// <summary>
    /// The toolkit generates SaveCommand, which stays disabled while a save is still running.
    /// </summary>
    [RelayCommand]
    private async Task SaveAsync()
    {
        // Arguments are matched to PersonalProfile by position and are all strings, so a swapped
        // pair still compiles and silently stores values in the wrong fields.
        var profile = new PersonalProfile(
            FirstName, LastName, BirthDate, FiscalCode, Address, City, PostalCode,
            Province, Country, Email, PhoneNumber, Iban, CompanyName, VatNumber);
        try
        {
            await _vault.SaveProfileAsync(profile);
            // Set only after the vault write succeeds; on failure HasProfile keeps its previous
            // value.
            HasProfile = true;
            Result = new UserMessage(MessageSeverity.Success, _loc["Profile_Saved"], null);
        }
        catch (Exception ex)
        {
            Result = _messages.OperationFailed("Profile_Save_Failed", null, ex);
        }
    }

    [RelayCommand]
    private async Task DeleteAsync()
    {
        // Declining leaves the profile, the fields and Result untouched.
        if (!_dialogs.ConfirmDeleteProfile())
        {
            return;
        }

        try
        {
            await _vault.DeleteProfileAsync();
            // Flag and fields are cleared only after a successful delete; on failure the form
            // keeps what the user sees.
            HasProfile = false;
            Fill(PersonalProfile.Empty);
            Result = new UserMessage(MessageSeverity.Info, _loc["Profile_Deleted"], _loc["Profile_Deleted_Text"]);
        }
        catch (Exception ex)
        {
            Result = _messages.OperationFailed("Profile_Delete_Failed", null, ex);
        }
    }

    [RelayCommand]
    private void DismissResult() => Result = null;
}
