namespace Youtube
{
    /// <summary>
    /// The video a playlist item points to.
    /// </summary>
    public class ResourceId
    {
        public string videoId;
    }
}
