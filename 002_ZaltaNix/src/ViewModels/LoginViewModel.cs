/*
 * Runs a sign-in wizard that moves from region choice to email, then to either a password step or
 * an SSO step, depending on what the authentication service reports for the email's team.
 * PrimaryActionAsync performs the current step and sets the next state, and the Show flags and
 * CanContinue follow CurrentState so the view can swap panels. A finished sign-in raises
 * LoginSucceeded. SSO is split across calls: SsoStarted hands the view a URL, and the view later
 * passes the returned token to CompleteSsoAsync. Windows Hello flags start false and stay so until
 * CheckWindowsHelloAsync runs, so that call comes before any Hello sign-in or credential saving.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZaltaNix.Contracts;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Helpers;
using ZaltaNix.Models.Responses;
using ZaltaNix.Services;

namespace ZaltaNix.ViewModels;

public sealed partial class LoginViewModel : BaseViewModel
{
    private readonly IAuthenticationService _authService;
    private readonly ISettingsService _settings;
    private readonly IZaltaNixApi _api;
    private readonly WindowsHelloService _windowsHello;

    /// <summary>
    /// Back walks these states in reverse, but PasswordInput and SsoRequired both return to
    /// EmailInput because either can follow it.
    /// </summary>
    public enum LoginState
    {
        RegionSelection,
        EmailInput,
        PasswordInput,
        SsoRequired
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowRegionSelection))]
    [NotifyPropertyChangedFor(nameof(ShowEmailInput))]
    [NotifyPropertyChangedFor(nameof(ShowPasswordInput))]
    [NotifyPropertyChangedFor(nameof(ShowSsoRequired))]
    [NotifyPropertyChangedFor(nameof(CanContinue))]
    private LoginState _currentState = LoginState.RegionSelection;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanContinue))]
    private string _email = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanContinue))]
    private string _password = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanContinue))]
    [NotifyPropertyChangedFor(nameof(SelectedRegionDisplay))]
    private string _selectedRegion = "global";

    [ObservableProperty]
    private bool _saveWithWindowsHello;

    [ObservableProperty]
    private bool _windowsHelloAvailable;

    [ObservableProperty]
    private bool _windowsHelloCredentialsSaved;

    /// <summary>
    /// Any value other than "global", including an empty string, displays as "Europe".
    /// </summary>
    public string SelectedRegionDisplay => SelectedRegion == "global" ? "Global" : "Europe";

    public event EventHandler<string>? SsoStarted;
    public event EventHandler? LoginSucceeded;

    public bool ShowRegionSelection => CurrentState == LoginState.RegionSelection;
    public bool ShowEmailInput => CurrentState == LoginState.EmailInput;
    public bool ShowPasswordInput => CurrentState == LoginState.PasswordInput;
    public bool ShowSsoRequired => CurrentState == LoginState.SsoRequired;

    /// <summary>
    /// The email check only requires a non-blank value that contains '@', so "x@" passes and the
    /// server makes the real decision.
    /// </summary>
    public bool CanContinue => CurrentState switch
    {
        LoginState.RegionSelection => !string.IsNullOrEmpty(SelectedRegion),
        LoginState.EmailInput => !string.IsNullOrWhiteSpace(Email) && Email.Contains('@'),
        LoginState.PasswordInput => !string.IsNullOrWhiteSpace(Password),
        LoginState.SsoRequired => true,
        _ => false
    };

    public LoginViewModel(
        IAuthenticationService authService,
        ISettingsService settings,
        IZaltaNixApi api,
        WindowsHelloService windowsHello)
    {
        _authService = authService;
        _settings = settings;
        _api = api;
        _windowsHello = windowsHello;
        Title = "Login";
    }

    /// <summary>
    /// Until this runs, WindowsHelloCredentialsSaved is false, so LoginWithWindowsHelloAsync
    /// returns at once and neither sign-in path stores credentials.
    /// </summary>
    public async Task CheckWindowsHelloAsync()
    {
        WindowsHelloAvailable = await WindowsHelloService.IsAvailableAsync();
        WindowsHelloCredentialsSaved = _windowsHello.HasStoredCredentials();
    }

    [RelayCommand]
    private void SelectRegion(string region)
    {
        // The region is written to settings right away, so it persists even if the user never
        // presses Continue.
        SelectedRegion = region;
        _settings.Region = region;
    }

    [RelayCommand]
    private void Back()
    {
        ClearError();
        // The default arm leaves RegionSelection where it is, since there is no earlier step.
        CurrentState = CurrentState switch
        {
            LoginState.EmailInput => LoginState.RegionSelection,
            LoginState.PasswordInput => LoginState.EmailInput,
            LoginState.SsoRequired => LoginState.EmailInput,
            _ => CurrentState
        };
    }

    [RelayCommand]
    private async Task PrimaryActionAsync()
    {
        // Returning while busy keeps a second press from starting another request for the same
        // step.
        if (IsBusy) return;

        ClearError();
        SetBusy(true);

        try
        {
            // Each handler sets the next CurrentState itself. Exceptions that reach the catch
            // below are shown with an "Error:" prefix, and the finally block always clears busy.
            switch (CurrentState)
            {
                case LoginState.RegionSelection:
                    _settings.Region = SelectedRegion;
                    CurrentState = LoginState.EmailInput;
                    break;

                case LoginState.EmailInput:
                    await HandleEmailInputAsync();
                    break;

                case LoginState.PasswordInput:
                    await HandlePasswordInputAsync();
                    break;

                case LoginState.SsoRequired:
                    await InitiateSsoAsync();
                    break;
            }
        }
        catch (Exception ex)
        {
            SetError($"Error: {ex.Message}");
        }
        finally
        {
            SetBusy(false);
        }
    }

    [RelayCommand]
    private async Task LoginWithWindowsHelloAsync()
    {
        if (IsBusy || !WindowsHelloCredentialsSaved) return;
        SetBusy(true);
        ClearError();
        try
        {
            // Only the email and region are stored for Hello; no password is kept, so the sign-in
            // relies on the API token already held in settings.
            var credentials = _windowsHello.GetStoredCredentials();
            if (credentials == null)
            {
                SetError("No saved credentials found.");
                return;
            }

            // Region and email are applied only after the Hello check passes, so a failed check
            // leaves the form unchanged.
            var verified = await WindowsHelloService.AuthenticateAsync("Sign in to ZaltaNix");
            if (!verified)
            {
                SetError("Windows Hello verification failed.");
                return;
            }

            _settings.Region = credentials.Value.Region;
            Email = credentials.Value.Email;

            // On true, the user is signed in with no form input. On false, the user is sent to the
            // email step to sign in again.
            var valid = await _authService.ValidateTokenAsync();
            if (valid)
            {
                LoginSucceeded?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                // A rejected token signs out, as at start, so the sign-in that follows settles a
                // fresh startup check instead of the one this check just settled as false.
                await _authService.LogoutAsync();
                CurrentState = LoginState.EmailInput;
                SetError("Your session expired. Please sign in again.");
            }
        }
        catch (Exception ex)
        {
            SetError($"Windows Hello error: {ex.Message}");
        }
        finally
        {
            SetBusy(false);
        }
    }

    [RelayCommand]
    private void ResetPassword()
    {
        ClearError();
        SetError("Password reset functionality coming soon. Please contact support.");
    }

    private async Task InitiateSsoAsync()
    {
        var encodedEmail = Uri.EscapeDataString(Email);
        var ssoUrl = $"{_settings.ApiEndpoint}/login/workos/auth?is_app=1&email={encodedEmail}";
        // The subscriber opens this URL. The flow finishes only when the view later calls
        // CompleteSsoAsync with the token it receives.
        SsoStarted?.Invoke(this, ssoUrl);
        await Task.CompletedTask;
    }

    /// <summary>
    /// Unlike PrimaryActionAsync, this does not check IsBusy before starting.
    /// </summary>
    public async Task CompleteSsoAsync(string token)
    {
        SetBusy(true);
        ClearError();
        try
        {
            var response = await _api.LoginWithSsoTokenAsync(token);
            // A null response or an empty token counts as failure and leaves the stored token
            // untouched.
            if (response != null && !string.IsNullOrEmpty(response.ApiToken))
            {
                _settings.ApiToken = response.ApiToken;
                _settings.UserId = response.Id;
                // Saves the user row and team and confirms the session, as a password sign-in does.
                await _authService.ValidateTokenAsync();

                // SSO has no opt-in checkbox, so Hello is offered through
                // WindowsHelloEnableRequested instead of reading SaveWithWindowsHello.
                // LoginSucceeded fires right after raising it, whatever the user answers.
                if (WindowsHelloAvailable && !WindowsHelloCredentialsSaved)
                {
                    await OfferWindowsHelloAsync(response.Email, _settings.Region);
                }

                LoginSucceeded?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                SetError("SSO login failed. Please try again.");
            }
        }
        catch (Exception ex)
        {
            SetError($"SSO error: {ex.Message}");
        }
        finally
        {
            SetBusy(false);
        }
    }

    private async Task HandleEmailInputAsync()
    {
        try
        {
            var teamCheck = await _authService.CheckTeamDomainAsync(Email);
            // A null result, or a RequiresSSO that is not true, leads to the password step.
            CurrentState = teamCheck?.RequiresSSO == true
                ? LoginState.SsoRequired
                : LoginState.PasswordInput;
        }
        catch (Exception ex)
        {
            // The error is handled here, so CurrentState stays at EmailInput and the catch in
            // PrimaryActionAsync never sees it.
            SetError(UserFacingNetworkMessage.ForFailure(
                ex,
                "Could not verify your sign-in options. Check your connection and try again."));
        }
    }

    private async Task HandlePasswordInputAsync()
    {
        if (string.IsNullOrWhiteSpace(Password))
        {
            SetError("Please enter your password.");
            return;
        }

        // A null response or an empty token keeps the user on the password step with an error
        // message.
        var response = await _authService.LoginAsync(Email, Password);
        if (response == null || string.IsNullOrEmpty(response.ApiToken))
        {
            SetError("Login failed. Please check your credentials.");
            return;
        }

        // Save credentials for Windows Hello unlock when the user opted in
        if (WindowsHelloAvailable && !WindowsHelloCredentialsSaved && SaveWithWindowsHello)
        {
            // The save is skipped when credentials already exist, so an earlier saved region is
            // not overwritten.
            await _windowsHello.StoreCredentialsAsync(Email, _settings.Region);
            WindowsHelloCredentialsSaved = true;
        }

        LoginSucceeded?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Raised after an SSO login when Windows Hello is available and no
    /// credentials are saved yet. The view asks the user and calls
    /// <see cref="ConfirmEnableWindowsHelloAsync"/> on consent.
    /// </summary>
    public event EventHandler<(string Email, string Region)>? WindowsHelloEnableRequested;

    private Task OfferWindowsHelloAsync(string? email, string region)
    {
        WindowsHelloEnableRequested?.Invoke(this, (email!, region));
        return Task.CompletedTask;
    }

    /// <summary>
    /// The view calls this after the user agrees. Setting the flag stops later SSO sign-ins from
    /// offering Hello again.
    /// </summary>
    public async Task ConfirmEnableWindowsHelloAsync(string email, string region)
    {
        await _windowsHello.StoreCredentialsAsync(email, region);
        WindowsHelloCredentialsSaved = true;
    }
}
