using Welralin.ZalviZa;
using Xunit;

namespace Welralin.Tests.ZalviZa
{
    public class AuthorizationSettingsTorneraTests
    {
        // EVRAREX and MULTI log in with user name and group only, whatever the case typed; every
        // other group, an empty one too, needs a password.
        [Theory]
        [InlineData("Multi", false)]
        [InlineData("evrarex", false)]
        [InlineData("DBANK", true)]
        [InlineData("", true)]
        public void NeedsPasswordDependsOnTheGroup(string group, bool needed)
        {
            Assert.Equal(needed, AuthorizationSettingsTornera.NeedsPassword(group));
        }
    }
}
