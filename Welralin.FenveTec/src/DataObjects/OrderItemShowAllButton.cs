/*
 * Defines an OrderItem subtype that adds no members of its own.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Welralin.FenveTec.DataObjects
{
    public class OrderItemShowAllButton : OrderItem
    {
    }
}
