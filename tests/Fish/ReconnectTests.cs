/*
 * Covers a fish table whose connection drops or whose player leaves: whether a new lobby ticket
 * rejoins it, what stays on screen without one, and how the lobby button hands control back. Each
 * test drops or leaves through the stub server or a tap, then waits on scene names, shown texts
 * and log lines.
 */
using System.Linq;
using MinoDex.Fish;
using SampleP8Lobby;
using UnityEngine;
using Xunit;

namespace Tests.Fish
{
    public class ReconnectTests
    {
        [Fact]
        public void A_dropped_table_shows_the_reconnect_object_and_the_lobby_ticket_joins_again_with_the_credit()
        {
            using (var app = TableTests.Table(gameTime: 30))
            {
                // KillChance 0 keeps the credit at exactly one shot's cost, 1,000 less 1, so the
                // rejoined table can be checked for 999.00.
                app.Server.Fish.KillChance = 0;
                TableTests.Join(app, "obvofen", "Fish10");
                ActionTests.FishInPlay(app);
                app.Do("tap shootButton");
                app.Until(() => app.Shows("creditText: 999.00"), "the shot's cost");
                // Single requires one seated player; the drop closes its table connection from the
                // server side.
                app.Server.Fish.Drop(app.Server.Fish.PlayerIds.Single());
                app.Until(() => app.Shows("reconnectObj: Reconnecting"), "the reconnect object");
                // The rejoin shows as server player id 2, a new id after the dropped one, once the
                // reconnect object is gone.
                app.Until(() => !app.Shows("reconnectObj") && app.Server.Fish.PlayerIds.Contains(2), "the table again");
                app.Frames(5);
                // Seated must be 1, so no second demo01 seat is left over from the dropped
                // connection.
                Assert.True(app.Logged("New Ticket Arrive") && app.Shows("creditText: 999.00") && TableTests.Seated("demo01") == 1);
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
                // 40 frames are 2 s of game time in which a rejoin would have shown; the server
                // must still hold no players.
                app.Frames(40);
                Assert.True(app.Shows("reconnectObj: Reconnecting") && app.Server.Fish.PlayerIds.Length == 0);
                // The ticket-request log must appear when the lobby is sample and must not when
                // the game runs standalone.
                Assert.Equal(lobby == "sample", app.Logged("Request Game Ticket"));
            }
        }

        // The first table's GameImpl outlives its scene (DontDestroyOnLoad); the second table's buttons and music still reach its own.
        [Fact]
        public void A_second_table_from_the_sample_lobby_takes_its_settings_and_lobby_button_to_the_lobby()
        {
            // A 3 s game with a 1 s pause makes the next round, and its map-switch log, come soon
            // after the second table opens.
            using (var app = TableTests.Table(gameTime: 3, pauseTime: 1))
            {
                TableTests.Join(app, "sample", "Fish10");
                app.Do("tap lobbyButton");
                app.Until(() => app.Scene == "login-scene", "the lobby");
                // Choice 3 is the one Join uses for Fish5, so the second table is a different game
                // from the first.
                app.Do("pick selectGame 3");
                app.Do("tap btnLogin");
                app.Until(() => app.Scene == "Fish5" && app.Shows("nameText: demo01"), "the second table");
                app.Do("tap musicButton");
                // The music tap at the second table must reach the sample lobby's volume and leave
                // the standalone FishM preference unwritten.
                Assert.Equal(0f, Object.FindObjectOfType<SampleLobbyManager>().GetMusicVolume());
                Assert.False(PlayerPrefs.HasKey("FishM"));
                // Cleared under the same lock OnLogged takes, so the map-switch line waited for
                // next is logged at the second table.
                lock (app.Logs) app.Logs.Clear();
                TableTests.Play(app, () => app.Logged("map-switch at volume"), "round 2 at the second table");
                Assert.True(app.Logged("map-switch at volume 0"));
                app.Do("tap lobbyButton");
                app.Until(() => app.Scene == "login-scene", "the lobby again");
            }
        }

        [Fact]
        public void The_lobby_button_cleans_the_game_up_and_returns_to_the_lobby()
        {
            using (var app = TableTests.Table(gameTime: 30))
            {
                TableTests.Join(app, "obvofen", "Fish5");
                app.Do("tap lobbyButton");
                // Both the lobby scene and an empty server player list are required, so the seat
                // is freed as well as the scene changed.
                app.Until(() => app.Scene == "epic-webview-lobby" && app.Server.Fish.PlayerIds.Length == 0, "the lobby");
                Assert.True(app.Logged("Game Helper Clean Up") && Object.FindObjectOfType<GameImpl>() == null);
            }
        }
    }
}
