namespace ElteVex
{
    /// <summary>
    /// Picks the credentials sent to the quote server. A test (demo) user signs in with the demo
    /// account of its branding, "demo.&lt;branding in lower case&gt;" with password "demo"; anyone
    /// else keeps what was typed. The activation number is never changed.
    /// </summary>
    public static class LoginHelper
    {
        public const string DemoPassword = "demo";

        public static void GetLoginAndPassword(bool isTestUser, BrandingVersion brandingVersion, ref string login, ref string password, ref string activationNumber)
        {
            if (!isTestUser)
            {
                return;
            }
            login = "demo." + brandingVersion.ToString().ToLowerInvariant();
            password = DemoPassword;
        }
    }
}
