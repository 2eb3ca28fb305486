/*
 * Sends create, modify, delete and read operations for alert definitions, and reads alert events,
 * through requests built by the inherited RequestFactory. Write operations put the definition into
 * the request body as JSON under the alert-definition label, send it, and report success only when
 * the response's Status equals _alertStatusOk. Read operations deserialize the response body
 * straight into data objects.
 */
using AlertsModule.DataObjects;
using AlertsModule.Factories;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AlertsModule;

public class AlertRequestProvider : RequestProviderBase
{
    public AlertRequestProvider(IAlertsConnection Connection) : base(Connection) { }

    public async Task<bool> ModifyAlertAsync(AlertDefinitionData ModifyAlert)
    {
        // The definition's Id, cast to int, selects which definition the request targets, and the
        // same object is then serialized as the body.
        var request = RequestFactory.ModifyAlertDefinition((int)ModifyAlert.Id);
        // WriteItemToRequest in the base class always returns true, so the response is always
        // requested and its Status decides the result.
        return WriteItemToRequest(request, ModifyAlert, AlertsRequestFactory.LabelAlertDefinition) &&
               ((await ItemFromRequestAsync<AlertResponseData>(request)).Status == _alertStatusOk);
    }
    public async Task<bool> DeleteAlertAsync(int IdAlertDefinition)
    {
        // Only negative ids are rejected, and no request is sent for them; zero goes to the server
        // like any other id.
        if (IdAlertDefinition < 0)
            return false;

        var request = RequestFactory.DeleteAlertDefinitonById(IdAlertDefinition);
        return (await ItemFromRequestAsync<AlertResponseData>(request)).Status == _alertStatusOk;
    }

    public async Task<bool> AddAlertAsync(AlertDefinitionData AddAlert)
    {
        var request = RequestFactory.CreateAlertDefinition();
        return WriteItemToRequest(request, AddAlert, AlertsRequestFactory.LabelAlertDefinition) &&
               ((await ItemFromRequestAsync<AlertResponseData>(request)).Status == _alertStatusOk);
    }

    /// <param name="Count">Number of requested Alerts records. "0" means all records.</param>
    public async Task<IEnumerable<AlertDefinitionData>> GetAlertsAsync(int Count = 0, int Offset = 0)
    {
        // A positive Count picks the paged request, e.g. Count 20 with Offset 40; Count 0 or below
        // uses the unpaged overload and Offset is then ignored.
        var request = Count > 0 ? RequestFactory.GetAlertDefinition(Count, Offset) : RequestFactory.GetAlertDefinition();
        return await EnumerableFromRequestAsync<AlertDefinitionData>(request);
    }

    public async Task<AlertDefinitionData> GetAlertByIdAsync(int AlertDefinitionId)
    {
        var request = RequestFactory.GetAlertDefinitionById(AlertDefinitionId);
        return await ItemFromRequestAsync<AlertDefinitionData>(request);
    }

    public async Task<IEnumerable<AlertEventData>> GetAlertEventsAsync(int Count = 0, int Offset = 0)
    {
        // Same paging rule as GetAlertsAsync: Offset only takes effect when Count is positive.
        var request = Count > 0 ? RequestFactory.GetAlertEvents(Count, Offset) : RequestFactory.GetAlertEvents();
        return await EnumerableFromRequestAsync<AlertEventData>(request);
    }
}
