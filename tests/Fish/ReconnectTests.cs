using System.Linq;
using MinoDex.Fish;
using UnityEngine;
using Xunit;

namespace Tests.Fish
{
    public class ReconnectTests
    {
        [Fact]
        public void A_dropped_table_shows_the_reconnect_object_and_the_lobby_ticket_joins_again()
        {
            using (var app = TableTests.Table(gameTime: 30))
            {
                TableTests.Join(app, "obvofen", "Fish10");
                int first = app.Server.Fish.PlayerIds.Single();
                app.Server.Fish.Drop(first);
                app.Until(() => app.Shows("reconnectObj: Reconnecting"), "the reconnect object");
                app.Until(() => !app.Shows("reconnectObj") && app.Shows("nameText: Player2"), "the table again");
                Assert.True(app.Logged("New Ticket Arrive") && app.Server.Fish.PlayerIds.Single() == 2);
            }
        }

        // The sample lobby only logs a ticket request; a game on its own has no lobby to ask.
        [Theory]
        [InlineData("sample")]
        [InlineData("standalone")]
        public void Without_a_new_ticket_the_reconnect_object_stays(string lobby)
        {
            using (var app = TableTests.Table(gameTime: 30))
            {
                TableTests.Join(app, lobby, "Fish5");
                app.Server.Fish.Drop(app.Server.Fish.PlayerIds.Single());
                app.Until(() => app.Shows("reconnectObj: Reconnecting"), "the reconnect object");
                app.Frames(40);
                Assert.True(app.Shows("reconnectObj: Reconnecting") && app.Server.Fish.PlayerIds.Length == 0);
                Assert.Equal(lobby == "sample", app.Logged("Request Game Ticket"));
            }
        }

        [Fact]
        public void The_lobby_button_cleans_the_game_up_and_returns_to_the_lobby()
        {
            using (var app = TableTests.Table(gameTime: 30))
            {
                TableTests.Join(app, "obvofen", "Fish5");
                app.Do("tap lobbyButton");
                app.Until(() => app.Scene == "epic-webview-lobby" && app.Server.Fish.PlayerIds.Length == 0, "the lobby");
                Assert.True(app.Logged("Game Helper Clean Up") && Object.FindObjectOfType<GameImpl>() == null);
            }
        }
    }
}
