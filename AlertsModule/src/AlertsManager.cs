using AlertsModule.DataObjects;
using AlertsModule.Helpers;
using RSQLClient;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AlertsModule;

/// <summary>
/// The app's entry to the alerts cloud: owns the connection and runs each request through the
/// request providers. A refused request (WebException) goes to the exception helper and gives
/// null or false.
/// </summary>
public class AlertsManager
{
    public delegate void AlertDefinitionEvent(AlertDefinitionData Data);

    /// <summary>
    /// Raised after every add or modify reply: with the definition when the cloud accepted it,
    /// with null when it did not.
    /// </summary>
    public event AlertDefinitionEvent AddAlertHandler;
    public event AlertDefinitionEvent ModifyAlertHandler;

    private IExceptionHelper ExceptionHelper { get; }
    public AlertsConnection Connection { get; }

    public AlertsManager(RSQLProvider Provider,
                         IAlertsConnectionTokenProvider TokenProvider,
                         IExceptionHelper ExceptionHelper)
    {
        this.ExceptionHelper = ExceptionHelper;
        Connection = new AlertsConnection(Provider, TokenProvider, ExceptionHelper);
    }

    Task<T> Run<T>(Func<Task<T>> Request) => HandleExceptionHelper.WebExceptionIfOccurs(Request, ExceptionHelper);

    public Task<IEnumerable<AlertDefinitionData>> GetAlertsAsync(int Count = 0, int Offset = 0) =>
        Run(() => new AlertRequestProvider(Connection).GetAlertsAsync(Count, Offset));

    public Task<IEnumerable<AlertEventData>> GetAlertEventsAsync(int Count = 0, int Offset = 0) =>
        Run(() => new AlertRequestProvider(Connection).GetAlertEventsAsync(Count, Offset));

    public async Task<bool> AddAlertAsync(AlertDefinitionData Data)
    {
        bool done = await Run(() => new AlertRequestProvider(Connection).AddAlertAsync(Data));
        AddAlertHandler?.Invoke(done ? Data : null);
        return done;
    }

    public async Task<bool> ModifyAlertAsync(AlertDefinitionData Data)
    {
        bool done = await Run(() => new AlertRequestProvider(Connection).ModifyAlertAsync(Data));
        ModifyAlertHandler?.Invoke(done ? Data : null);
        return done;
    }

    public Task<bool> DeleteAlertAsync(int IdAlertDefinition) =>
        Run(() => new AlertRequestProvider(Connection).DeleteAlertAsync(IdAlertDefinition));

    public Task<CloudUserData> GetUserAsync() =>
        Run(() => new UserRequestProvider(Connection).GetUserAsync());

    public Task<bool> ModifyUserAsync(CloudUserData Data) =>
        Run(() => new UserRequestProvider(Connection).ModifyUserAsync(Data));

    public Task<bool> ModifyUserEmail(string Email) =>
        Run(() => new UserRequestProvider(Connection).ModifyUserEmail(Email));

    public Task<bool> ModifyUserPhoneno(string Phoneno) =>
        Run(() => new UserRequestProvider(Connection).ModifyUserPhoneno(Phoneno));

    public Task<bool> ConfirmUserPhoneno(string CodeFromSms) =>
        Run(() => new UserRequestProvider(Connection).ConfirmUserPhoneno(CodeFromSms));

    /// <summary>
    /// Asks for each chosen confirmation again; true when every request sent was accepted.
    /// </summary>
    public async Task<bool> ResendUserConfirm(bool Email, bool Phone)
    {
        bool done = true;
        if (Email)
            done = await Run(() => new UserRequestProvider(Connection).ResendUserEmailConfirm());
        if (Phone)
            done = await Run(() => new UserRequestProvider(Connection).ResendUserPhoneConfirm()) && done;
        return done;
    }

    public Task<bool> RegisterMobileWithToken(TokenData Token) =>
        Run(() => new TokenRequestProvider(Connection).RegisterMobileWithPushToken(Token));
}
