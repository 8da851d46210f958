/*
 * Shows that the two-key dictionary's indexer creates a missing inner dictionary on read, while
 * ContainsKey with both keys adds nothing.
 */
using Xunit;

namespace Tests.Library
{
    public class MultiKeyDictionaryTests
    {
        [Fact]
        public void Values_are_kept_under_two_keys()
        {
            var bets = new MultiKeyDictionary<int, string, int>();
            bets[1]["banker"] = 500;
            bets[1]["player"] = 200;
            bets[2]["tie"] = 50;
            Assert.Equal(500, bets[1]["banker"]);
            Assert.Equal(2, bets[1].Count);
            Assert.True(bets.ContainsKey(2, "tie"));
        }

        [Fact]
        public void Checking_two_keys_adds_nothing_but_reading_a_missing_first_key_adds_it()
        {
            var bets = new MultiKeyDictionary<int, string, int>();
            bets[1]["banker"] = 500;
            Assert.False(bets.ContainsKey(1, "player"));
            Assert.False(bets.ContainsKey(3, "banker"));
            Assert.Single(bets);
            // Reading bets[3] adds an empty inner dictionary for key 3, raising the count from one
            // to two.
            Assert.Empty(bets[3]);
            Assert.Equal(2, bets.Count);
        }
    }
}
