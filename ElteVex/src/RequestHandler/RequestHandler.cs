namespace ElteVex.RequestHandler
{
    public static class RequestHandler
    {
        /// <summary>
        /// A new, empty request (GET unless Method is set).
        /// </summary>
        public static RequestHandlerQuery GetCompatibleQuery()
        {
            return new RequestHandlerQuery();
        }
    }
}
