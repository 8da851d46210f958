/*
 * Shared table setup and whole-round checks for the fish games. Table sets the stub fish server's
 * timings, Join reaches a seat through one of three entry paths, and Play polls with 40 ms of real
 * sleep per frame. Tests then watch groups swim and leave, the round's countdown, batches and map
 * changes, a second player joining and leaving, and each server error reaching the error view.
 * Frame steps are 50 ms of game time, while the server's timings count real seconds.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using MinoDex;
using MinoDex.Fish10;
using Player;
using UnityEngine;
using Xunit;

namespace Tests.Fish
{
    public class TableTests
    {
        // A short game: a 1 s parade, play until gameTime with a batch each second, then the pause.
        internal static Harness Table(int gameTime = 3, double pauseTime = 5)
        {
            var app = new Harness();
            var fish = app.Server.Fish;
            fish.SwitchTime = 1;
            fish.GameTime = gameTime;
            fish.BatchTime = 1;
            fish.GroupTime = 1.5;
            fish.PauseTime = pauseTime;
            return app;
        }

        internal static void Join(Harness app, string lobby, string game)
        {
            // Three entry paths: obvofen launches from the web lobby page with code 1005 or 1010,
            // sample logs in through the form with choice 3 or 4, and anything else loads the game
            // scene directly with its code.
            if (lobby == "obvofen")
            {
                app.Start(ObvoFenScenes.Register, "epic-start");
                app.LogIn("demo01");
                app.Do("page launch(" + (game == "Fish5" ? 1005 : 1010) + ")");
            }
            else if (lobby == "sample")
            {
                app.Start(SampleScenes.Register, "login-scene");
                app.Frames(2);
                app.Do("type playerid demo01");
                app.Do("type password pass1234");
                app.Do("pick selectGame " + (game == "Fish5" ? 3 : 4));
                app.Do("tap btnLogin");
            }
            else
            {
                app.Start(() => FishScenes.Standalone(game, game == "Fish5" ? "1005" : "1010"), game);
            }
            // A seat counts as taken once the game's scene is active and the player's name shows.
            app.Until(() => app.Scene == game && app.Shows("nameText: demo01"), "a seat at the table");
        }

        // The seats shown for a login id: each test player, the other too, joins as demo01.
        internal static int Seated(string loginId)
        {
            // Counts whole lines equal to the text, so a longer name such as demo010 does not
            // match; two players both named demo01 give 2.
            return Player.Program.Show().Split('\n').Count(line => line == "nameText: " + loginId);
        }

        // Frames paced to the table server, whose clock runs in real time.
        internal static void Play(Harness app, Func<bool> condition, string what)
        {
            app.Until(() =>
            {
                // This sleep comes on top of Until's own 1 ms per frame, so each poll of the
                // condition takes at least 40 ms of real time.
                Thread.Sleep(40);
                return condition();
            }, what);
        }

        static PoolView Pool => UnityEngine.Object.FindObjectOfType<PoolView>();
        static Fish_GameAreaBehavior Area => UnityEngine.Object.FindObjectOfType<Fish_GameAreaBehavior>();
        static GroupBehavior[] Groups => Pool.fishHolder.GetComponentsInChildren<GroupBehavior>(true);
        /// <summary>
        /// Fish10's FrameView is tried first and Fish5's otherwise; with neither in the scene the
        /// second lookup is null and reading curTime throws.
        /// </summary>
        static double Clock => UnityEngine.Object.FindObjectOfType<FrameView>()?.curTime ?? UnityEngine.Object.FindObjectOfType<MinoDex.Fish5.FrameView>().curTime;

        static float ToEnd(GroupBehavior group)
        {
            // Manhattan distance from the group's local position to its path end; e.g. end (10, 0)
            // and position (4, 3) give 6 + 3 = 9.
            Vector3 end = Pool.rc.GetPath(group.pathId).end, at = group.transform.localPosition;
            return Math.Abs(end.x - at.x) + Math.Abs(end.y - at.y);
        }

        [Theory]
        [InlineData("obvofen", "Fish5")]
        [InlineData("sample", "Fish10")]
        [InlineData("standalone", "Fish10")]
        public void A_player_joins_a_table_and_plays_a_round(string lobby, string game)
        {
            using (var app = Table())
            {
                Join(app, lobby, game);
                Assert.True(app.Shows("creditText: 1,000.00") && app.Shows("weaponText: NormalGun"));

                // The parade swims its paths through the game area and leaves it.
                var first = Groups.OrderBy(g => g.group.spawnTime).First();
                // The ids are copied out because the group object is destroyed before the last
                // check.
                int[] ids = first.group.targetInfo.Select(t => t.targetId).ToArray();
                float far = ToEnd(first);
                // Waits until one of its fish counts as a valid target and the group is nearer its
                // path end than when first measured.
                Play(app, () => ids.Any(Area.IsValidTarget) && ToEnd(first) < far, "the first fish to swim into the game area");
                Play(app, () => first == null, "the first group's time to end");
                // Once the group is gone, none of its ids may still be a valid target.
                Assert.DoesNotContain(ids, Area.IsValidTarget);

                // The clock counts down to the end of the round, then stops.
                Play(app, () => app.Shows("timeText: 0:02"), "the countdown");
                // A Clock of 3 is the end of the default 3 s game; five more frames must not
                // advance it, and no fish types may remain.
                Play(app, () => Clock >= 3, "the end of the round");
                double end = Clock;
                app.Frames(5);
                Assert.Equal(end, Clock);
                Assert.True(app.Shows("timeText: 0:00"));
                Assert.Empty(Area.GetFishType);
            }
        }

        [Fact]
        public void Round_two_opens_shooting_batches_follow_and_the_next_game_changes_the_map()
        {
            // A 2 s game with a 1 s pause turns games over fast enough to reach the next game's
            // map.
            using (var app = Table(2, 1))
            {
                Join(app, "standalone", "Fish10");
                // Right after joining, the table waits in its first round with map 0 shown.
                Assert.True(app.Shows("waitObj: Please wait") && app.Shows("Map0: [map-0]"));
                Play(app, () => Pool.canShoot && !app.Shows("waitObj"), "round 2");
                Play(app, () => Groups.Any(g => g.group.spawnTime >= 1), "the next batch");
                // Kept so that its destruction marks the pool being cleaned for the next game.
                var batch = Groups.First(g => g.group.spawnTime >= 1);

                // The next game cleans the pool; its parade keeps the map until its round 2.
                Play(app, () => batch == null && Groups.Length > 0, "the next game");
                Assert.True(app.Shows("waitObj: Please wait") && app.Shows("Map0: [map-0]"));
                Play(app, () => app.Shows("Map1: [map-1]"), "the next game's round 2");
                // Map0 must be gone once Map1 shows, so the maps do not stack.
                Assert.False(app.Shows("Map0"));
            }
        }

        [Fact]
        public void Fish5_shows_the_map_change_message_in_the_last_five_seconds()
        {
            using (var app = Table(gameTime: 6))
            {
                Join(app, "standalone", "Fish5");
                Assert.False(app.Shows("changeMapMessage"));
                Play(app, () => app.Shows("changeMapMessage: The map changes soon"), "the map-change message");
                // The message is due in the last five seconds of a 6 s game, so it must not show
                // before the clock reads 1.
                Assert.True(Clock >= 1);
            }
        }

        [Fact]
        public void A_player_joining_during_play_sees_the_fish_in_play_and_the_other_seat()
        {
            using (var app = Table(gameTime: 30))
            using (var other = new TcpClient("127.0.0.1", app.Server.FishPort))
            {
                var writer = new StreamWriter(other.GetStream()) { AutoFlush = true };
                writer.WriteLine("{\"type\":\"join\",\"ticket\":\"" + FishScenes.GameTicket("1010") + "\"}");
                // 1.5 s of real time takes the other player's table past the 1 s parade before
                // this player joins, so play is already under way.
                Thread.Sleep(1500);
                Join(app, "standalone", "Fish10");
                Assert.Equal(2, Seated("demo01"));
                Play(app, () => Pool.canShoot && Groups.Length > 0, "the fish in play");
                Assert.True(app.Shows("Map0: [map-0]"));

                // Closing the socket is how the other player leaves; its seat must then clear.
                other.Close();
                Play(app, () => Seated("demo01") == 1, "the other player to leave");
            }
        }

        [Theory]
        [InlineData("bad ticket", "An error occurred while joining the table. Please try again.")]
        [InlineData("sit error", "An error occurred while sitting the table. Please try again.")]
        [InlineData("kick", "You have been kicked out from the table.")]
        [InlineData("sit-in fail", "An error occurred while joining table. Please try again.")]
        [InlineData("table full", "Sit In Fail - Table Full")]
        public void A_table_error_shows_the_error_view(string error, string message)
        {
            using (var app = Table())
            {
                var fish = app.Server.Fish;
                // Seats 0 leaves no free seat, giving the table-full case; the other cases get 4.
                fish.Seats = error == "table full" ? 0 : 4;
                // A scene with neither lobby nor ticket joins with none.
                app.Start(error == "bad ticket" ? FishScenes.Register : () => FishScenes.Standalone("Fish10", "1010"), "Fish10");
                // These three errors happen after sitting, so the test first waits for the seat
                // and then has the server kick or send the error.
                if (error == "sit error" || error == "kick" || error == "sit-in fail")
                {
                    app.Until(() => app.Shows("nameText: demo01"), "a seat");
                    int id = fish.PlayerIds[0];
                    if (error == "kick")
                    {
                        fish.Kick(id);
                    }
                    else
                    {
                        // Sent raw to the client: sitError for "sit error", and sitFail with
                        // status 1 for "sit-in fail".
                        fish.Send(id, error == "sit error" ? "{\"type\":\"sitError\",\"message\":\"taken\"}" : "{\"type\":\"sitFail\",\"status\":1}");
                    }
                }
                app.Until(() => app.Shows("errorMessage: " + message), "the error view");
            }
        }

        [Fact]
        public void Closing_the_error_view_reloads_the_table()
        {
            using (var app = Table())
            {
                Join(app, "sample", "Fish5");
                var controller = UnityEngine.Object.FindObjectOfType<MinoDex.Fish5.FishGameController>();
                app.Server.Fish.Kick(app.Server.Fish.PlayerIds[0]);
                app.Until(() => app.Shows("errorMessage: You have been kicked out"), "the kick");
                Assert.Equal("tapped exitButton", app.Do("tap exitButton"));
                // The controller found before the kick must compare equal to null and a new one
                // must exist, so the scene was reloaded rather than kept.
                app.Until(() => controller == null && UnityEngine.Object.FindObjectOfType<MinoDex.Fish5.FishGameController>() != null, "the scene to reload");
                Assert.Equal("Fish5", app.Scene);
                // A second "IGame intialized" log shows the game was started again after the
                // reload.
                app.Until(() => app.Logs.Count(l => l.Contains("IGame intialized")) == 2, "the lobby to start the game again");
            }
        }
    }
}
