/*
 * Points YoutubeApi at a local YoutubeServer, reads a playlist's details and its items newer than
 * a week, and stops the server in finally so that a failed assert does not leave it running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Servers.Youtube;
using Xunit;
using Youtube;

namespace Welralin.Tests.FenveTec
{
    public class YoutubeTests
    {
        [Fact]
        public void PlaylistItemsNewerThanTheDateAreRead()
        {
            var server = new YoutubeServer();
            YoutubeApi.BaseAddress = new Uri(server.Start());
            try
            {
                PlayListDetails details = PlayListDetails.GetDetails("PLstandinMarketComments", "key").Result;
                Assert.Equal("Market comments", details.items[0].snippet.title);

                List<Item> items = PlayListItems.CollectAllItem("PLstandinMarketComments", "key", DateTime.Now.AddDays(-7)).Result;
                // The ids are sorted before comparing, so the order in which the items come back
                // does not matter.
                Assert.Equal(new[] { "mkt-0001", "mkt-0002", "mkt-0003" }, items.Select(i => i.snippet.resourceId.videoId).OrderBy(id => id));
                Assert.EndsWith("watch?v=mkt-0001", items.Single(i => i.snippet.resourceId.videoId == "mkt-0001").GenerateVideoUrl());

                // An unknown playlist id gives null details rather than an exception.
                Assert.Null(PlayListDetails.GetDetails("PLunknown", "key").Result);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
