// Stand-in servers: the web application that the HTTP stand-ins (WAS, alerts cloud, playlists)
// are built on, listening on 127.0.0.1 on a free port, without logging.
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;

namespace Servers
{
    public static class LoopbackWeb
    {
        public static WebApplication Create()
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, 0));
            return builder.Build();
        }
    }
}
