using Xunit;

namespace Welralin.Tests.Host
{
    // The hosts run alone, after the other tests: the trading stand-in listens on the client's
    // fixed port, which the Tallelio tests' stand-in also takes.
    [CollectionDefinition("Host", DisableParallelization = true)]
    public class HostCollection
    {
    }
}
