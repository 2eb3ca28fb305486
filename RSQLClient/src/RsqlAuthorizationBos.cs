namespace RSQLClient
{
    /// <summary>
    /// The token login of the Norsavan brand under the name its service provider uses; the data
    /// and the login message are those of RsqlAuthorizationNorsavan.
    /// </summary>
    public class RsqlAuthorizationBos : RsqlAuthorizationNorsavan
    {
    }
}
