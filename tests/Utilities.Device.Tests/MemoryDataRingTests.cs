/*
 * Checks that GetDataSince keeps entries whose millisecond stamp is at or after the given time.
 * With since = now - 1000, "recent" (stamped exactly now - 1000) and "latest" come back in
 * insertion order, and "old" does not.
 */
using System;
using Xunit;

namespace Utilities.Device.Tests
{
    public class MemoryDataRingTests
    {
        [Fact]
        public void GetDataSinceReturnsTheEntriesStampedWithEpochMilliseconds()
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            var ring = new MemoryDataRing<string>(4);
            ring.InsertData(now - 2000, "old");
            ring.InsertData(now - 1000, "recent");
            ring.InsertData(now, "latest");

            Assert.Equal(new[] { "recent", "latest" }, ring.GetDataSince(now - 1000));
        }
    }
}
