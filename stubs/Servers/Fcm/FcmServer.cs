// Stand-in servers: Firebase Cloud Messaging, which the alerts cloud sends its pushes through. A
// data message for a registration token goes, a moment later and off the sender's thread, to the
// phone that holds the token: whoever listens to Delivered (the host hands it to the app's own
// messaging service).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Servers.Fcm
{
    public class FcmServer
    {
        // The registration token and the data message.
        public event Action<string, IDictionary<string, string>> Delivered;

        public void Send(string token, IDictionary<string, string> data)
        {
            Task.Run(() => Delivered?.Invoke(token, data));
        }
    }
}
