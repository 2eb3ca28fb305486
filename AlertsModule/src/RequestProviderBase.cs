/*
 * Base class for request providers. It creates an AlertsRequestFactory bound to the connection and
 * turns items into JSON request bodies with Newtonsoft JObjects. It sends the requests and
 * deserializes response streams through JsonHelper. A subclass builds a request with
 * RequestFactory, optionally writes a body, then reads a single item or a sequence from the
 * response.
 */
using AlertsModule.DataObjects;
using AlertsModule.Factories;
using AlertsModule.Helpers;
using Newtonsoft.Json.Linq;
using ElteVex.RequestHandler;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace AlertsModule;

public abstract class RequestProviderBase
{
    /// <summary>
    /// Response Status value that subclasses treat as success.
    /// </summary>
    protected const int _alertStatusOk = 1;

    protected IAlertsConnection    Connection     { get; }
    protected AlertsRequestFactory RequestFactory { get; }

    public RequestProviderBase(IAlertsConnection Connection)
    {
        this.Connection     = Connection;
        this.RequestFactory = new AlertsRequestFactory(this.Connection);
    }

    protected bool WriteItemToRequest<T>(RequestHandlerQuery Request, 
                                         T Item, 
                                         string Label)
    {
        // The item is wrapped under one label; with label "a" the body becomes {"a": {…item
        // properties…}}.
        var json = new JObject(new JProperty(Label, JObject.FromObject(Item)));
        return WriteItem(Request, json);
    }

    protected bool WriteItemToRequest<T>(RequestHandlerQuery Request, 
                                         T Item, 
                                         IEnumerable<string> Labels)
    {
        // Used when the item must sit under several nested labels, in the order given.
        var json = PrepareJObjectNesting(Labels, Item);
        return WriteItem(Request, json);
    }

    protected bool WriteItem(RequestHandlerQuery Request, JObject Object)
    {
        // Marks the body as JSON and stores the object's text as the content; the method always
        // returns true.
        Request.Type = RequestHandlerQuery.ContentType.Json;
        Request.Content = Object.ToString();

        return true;
    }

    protected async Task<T> ItemFromRequestAsync<T>(RequestHandlerQuery Request)
    {
        // The response and its stream are disposed once deserialization has finished;
        // ConfigureAwait(false) lets the continuation run off the calling context.
        using (var response = await Request.GetResponseAsync().ConfigureAwait(false))
        {
            using (var stream = response.GetResponseStream())
            {
                return JsonHelper.ItemFromStream<T>(stream);
            }
        }
    }

    protected async Task<IEnumerable<T>> EnumerableFromRequestAsync<T>(RequestHandlerQuery Request)
    {
        using (var response = await Request.GetResponseAsync())
        using (var stream = response.GetResponseStream())
        {
            // Returns the sequence JsonHelper builds from the stream before the stream and
            // response are disposed.
            return JsonHelper.EnumerableFromStream<T>(stream);
        }
    }

    protected JObject PrepareJObjectNesting<T>(IEnumerable<string> Labels, T Item)
    {
        var subLabels = Labels.Skip(1);
        // Recurses on the labels after the first until one label is left, which wraps the item.
        // For labels ["a","b"] the result is {"a": {"b": {…item…}}}, and for ["a"] it is {"a":
        // {…item…}}.
        return subLabels.Count() > 0 ? new JObject(new JProperty(Labels.FirstOrDefault(), PrepareJObjectNesting(subLabels, Item)))
                                     : new JObject(new JProperty(Labels.FirstOrDefault(), JObject.FromObject(Item)));
    }

}
