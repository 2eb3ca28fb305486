/*
 * Holds a thumbnail's url in one public field, without checks.
 */
namespace Youtube
{
    public class Thumbnail
    {
        public string url;
    }
}
