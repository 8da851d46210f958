/*
 * Drives whole-table fish scenarios through the harness. Each test builds a table with Table,
 * joins it and waits with FishInPlay until shooting is open and fish are present. It then taps
 * buttons, writes raw lines from a second socket or pushes server messages, and waits on the shown
 * texts. Pool, InPlay and Locked look up live scene objects on each read, so a fish taken from
 * them compares equal to null once it is destroyed. Tests pin KillChance and StunChance at 0 or 1
 * before acting.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using MinoDex;
using MinoDex.Fish10;
using Player;
using UnityEngine;
using Xunit;
using FishBehavior = MinoDex.Fish5.FishBehavior;

namespace Tests.Fish
{
    public class ActionTests
    {
        // A long game whose fish are of the given kinds, take 4 s to cross and die at every hit.
        static Harness Table(params int[] kinds)
        {
            // Starts from TableTests.Table and overrides its timings: a half-second parade instead
            // of 1 s, and a 60 s game that leaves room for several shots.
            var app = TableTests.Table(gameTime: 60);
            app.Server.Fish.SwitchTime = 0.5;
            app.Server.Fish.GroupTime = 4;
            app.Server.Fish.KillChance = 1;
            app.Server.Fish.StunChance = 0;
            app.Server.Fish.TargetTypes = kinds;
            return app;
        }

        /// <summary>
        /// Each of these lookups reruns FindObjectOfType when read, so it reflects the scene as it
        /// is at that frame.
        /// </summary>
        static PoolView Pool => Object.FindObjectOfType<PoolView>();
        static Dictionary<int, FishBehavior> InPlay => Object.FindObjectOfType<Fish_GameAreaBehavior>().GetFishBehavior;
        /// <summary>
        /// Single throws unless exactly one fish shows its lock marker, so read this right after a
        /// shot, while the marker is on; the flash test sees it go off within 8 frames.
        /// </summary>
        static FishBehavior Locked => InPlay.Values.Single(f => f.marker.activeSelf);

        /// <summary>
        /// Distance in the screen plane: the cast to Vector2 drops z, so depth does not count; e.g.
        /// (3, 4, 1) and (0, 0, 5) are 5 apart.
        /// </summary>
        static float Apart(Component a, Component b) => ((Vector2)(a.transform.position - b.transform.position)).magnitude;

        internal static void FishInPlay(Harness app, int count = 1)
        {
            // Uses the real-time-paced Play because fish spawn on the server's clock; count raises
            // the bar when a test needs a second fish, as the stun test does.
            TableTests.Play(app, () => Pool.canShoot && InPlay.Count >= count, "fish in play");
        }

        [Theory]
        [InlineData("Fish10", "shootButton")]
        [InlineData("Fish5", "slashButton")]
        public void A_player_bets_changes_the_gun_and_shoots_a_big_fish(string game, string shot)
        {
            using (var app = Table(18))
            {
                TableTests.Join(app, "standalone", game);
                // One tap of betUpButton must show a bet of 2, and one tap of weaponButton the
                // next gun, which the two games name differently.
                app.Do("tap betUpButton");
                app.Do("tap weaponButton");
                app.Until(() => app.Shows("betText: 2") && app.Shows("weaponText: " + (game == "Fish5" ? "SpecialGun" : "Drill")), "the bet and gun");
                FishInPlay(app);
                // Asserting the reply makes the test fail at this line when the tap does not
                // answer with the expected text.
                Assert.Equal("tapped " + shot, app.Do("tap " + shot));

                // 1000 - 2 + 2 x 2 x 18; the big fish shakes the table and bursts coins.
                app.Until(() => app.Shows("creditText: 1,070.00"), "the kill");
                // Checked as soon as the credit changes, while the shake still offsets fishHolder;
                // by the time the payout text shows, the holder must be back at zero.
                Assert.NotEqual(Vector3.zero, Pool.fishHolder.transform.localPosition);
                // Assert.Single also fails on a second burst, so the one kill must burst coins
                // once.
                Assert.Single(SceneKit.Find("CoinBurst(Clone)"));
                app.Until(() => app.Shows("Payout(Clone): 72") && app.Shows("addCoinText: +72"), "the payout and the coin at the seat");
                Assert.Equal(Vector3.zero, Pool.fishHolder.transform.localPosition);
            }
        }

        [Fact]
        public void A_shot_locks_and_flashes_its_fish()
        {
            using (var app = Table(3))
            {
                // With KillChance 0 the fish survives, so its lock and flash can be watched
                // without it being destroyed.
                app.Server.Fish.KillChance = 0;
                TableTests.Join(app, "standalone", "Fish10");
                FishInPlay(app);
                app.Do("tap shootButton");
                var fish = Locked;
                var body = fish.GetComponentInChildren<SpriteRenderer>();
                // Frame counts add up at 50 ms each: after 2 frames (0.1 s) the body is tinted
                // red, by 8 (0.4 s) the lock marker is off, and by 16 (0.8 s) the tint is back to
                // white.
                app.Frames(2);
                Assert.Equal(new Color(1, 0.3f, 0.3f, 1), body.color);
                app.Frames(6);
                Assert.False(fish.marker.activeSelf);
                app.Frames(8);
                Assert.Equal(Color.white, body.color);
            }
        }

        [Fact]
        public void Another_players_bet_gun_move_and_shot_show_at_its_seat()
        {
            using (var app = Table(3))
            using (var other = new TcpClient("127.0.0.1", app.Server.FishPort))
            {
                TableTests.Join(app, "standalone", "Fish10");
                // AutoFlush sends each WriteLine at once, so the raw messages reach the server in
                // the order written.
                var writer = new StreamWriter(other.GetStream()) { AutoFlush = true };
                writer.WriteLine("{\"type\":\"join\",\"ticket\":\"" + FishScenes.GameTicket("1010") + "\"}");
                // Both players log in as demo01, so two matching nameText lines mean the second
                // seat is shown.
                app.Until(() => TableTests.Seated("demo01") == 2, "the other player");
                writer.WriteLine("{\"type\":\"bet\",\"betAmount\":5}");
                writer.WriteLine("{\"type\":\"gunType\",\"gun\":{\"gunType\":3}}");
                writer.WriteLine("{\"type\":\"gunMove\",\"move\":{\"angle\":30}}");
                var gun = Pool.gunList[1].gunObj.transform;
                // Quaternion.Equals compares exactly, so the gun must land on exactly 30 degrees
                // about z, not merely near it; the assertions expect gunList[1] to follow the raw
                // client's angles.
                app.Until(() => app.Shows("betText: 5") && app.Shows("weaponText: MachineGun") && gun.localRotation.Equals(Quaternion.Euler(0, 0, 30)), "the other gun");
                writer.WriteLine("{\"type\":\"gunShoot\",\"shoot\":{\"shootId\":1,\"angle\":-45}}");
                // 995.00 is the other seat's 1,000 less its bet of 5 for one shot; the same shot
                // turns its gun to -45 degrees.
                app.Until(() => app.Shows("creditText: 995.00") && gun.localRotation.Equals(Quaternion.Euler(0, 0, -45)), "the other shot");
            }
        }

        [Theory]
        [InlineData(201, "Drill")]
        [InlineData(202, "Laser")]
        public void A_drill_or_laser_fish_gives_its_weapon_whose_shot_kills(int kind, string weapon)
        {
            using (var app = Table(kind))
            {
                TableTests.Join(app, "standalone", "Fish5");
                FishInPlay(app);
                // With KillChance still 1, this shot kills the lone fish of the given kind and
                // grants the weapon named in the test data.
                app.Do("tap shootButton");
                app.Until(() => app.Shows("weaponText: " + weapon), "the weapon");

                // Shots of the gun no longer kill; the weapon's does, and its fish gives the weapon again.
                app.Server.Fish.KillChance = 0;
                FishInPlay(app);
                app.Do("tap shootButton");
                // Locked is read after the second tap; waiting for it to compare equal to null
                // waits for that fish's destruction, which at KillChance 0 has to come from the
                // weapon's shot.
                var fish = Locked;
                app.Until(() => fish == null, "the weapon's kill");
                Assert.True(app.Shows("weaponText: " + weapon));
            }
        }

        [Fact]
        public void A_bomb_fish_blows_up_the_fish_around_it()
        {
            using (var app = Table(203, 3))
            {
                TableTests.Join(app, "standalone", "Fish10");
                FishBehavior bomb = null, near = null;
                // The lambda reassigns bomb and near on every poll, so after the wait both hold
                // the pair found in the last frame; near passes the same 2-unit test as bomb.
                TableTests.Play(app, () =>
                {
                    bomb = InPlay.Values.FirstOrDefault(f => f.FishType == 203 && InPlay.Values.Any(n => n.FishType == 3 && Apart(n, f) < 2));
                    near = bomb == null ? null : InPlay.Values.First(n => n.FishType == 3 && Apart(n, bomb) < 2);
                    return Pool.canShoot && bomb != null;
                }, "a bomb beside a fish");
                // Calls the controller's hit handler directly with the bomb's target id instead of
                // tapping, so no aim at the bomb is needed.
                Object.FindObjectOfType<FishGameController>().UpdateHitedFishes(new[] { bomb.fish.targetId }, 1, 0);
                // Only the bomb's id was hit, so the neighbour being marked dead can come from the
                // blast alone.
                app.Until(() => bomb == null && near.isDeath && app.Shows("Payout(Clone): 6"), "the blast");
            }
        }

        [Fact]
        public void A_fish_of_special_type_six_to_nine_swims_and_dies_with_its_payout()
        {
            using (var app = Table(3))
            {
                TableTests.Join(app, "standalone", "Fish10");
                FishInPlay(app);
                int id = app.Server.Fish.PlayerIds[0];
                // One fish definition is reused: the batch spawns it with lifePoint 1, and the
                // death message sends the same text with lifePoint swapped to 0 by string Replace.
                string fish = "{\"targetId\":900,\"targetType\":3,\"lifePoint\":1,\"specialType\":7,\"payout\":30}";
                app.Server.Fish.Send(id, "{\"type\":\"batch\",\"game\":{\"curGameTime\":1,\"maxGameTime\":60,\"roundId\":1},"
                    + "\"fish\":[{\"pathId\":\"R_1\",\"spawnTime\":0,\"sustainTime\":60,\"targetInfo\":[" + fish + "]}]}");
                app.Server.Fish.Send(id, "{\"type\":\"fishDeath\",\"playerId\":" + id + ",\"weaponId\":1,\"credit\":1030,\"deathInfo\":[" + fish.Replace("\"lifePoint\":1", "\"lifePoint\":0") + "]}");
                // The death message's credit of 1030 is the starting 1,000 plus the payout of 30,
                // and the table must show it as 1,030.00.
                app.Until(() => app.Shows("Payout(Clone): 30") && app.Shows("addCoinText: +30") && app.Shows("creditText: 1,030.00"), "the kill");
            }
        }

        [Fact]
        public void A_stun_fish_holds_the_fish_in_play_for_ten_seconds()
        {
            using (var app = Table(3))
            {
                // Every hit stuns and groups last 20 s, so the watched fish stays in play well
                // past the ten-second check.
                app.Server.Fish.StunChance = 1;
                app.Server.Fish.GroupTime = 20;
                TableTests.Join(app, "standalone", "Fish5");
                FishInPlay(app, 2);
                app.Do("tap shootButton");
                // Two fish are in play; the one without the lock marker is the one not shot, and
                // it is watched for the stun.
                var other = InPlay.Values.First(f => !f.marker.activeSelf);
                app.Until(() => other.stunEffect.activeSelf, "the stun");
                // The position is taken once the stun shows; 100 frames of 50 ms are 5 s in which
                // it must not move.
                Vector3 at = other.transform.position;
                app.Frames(100);
                Assert.Equal(at, other.transform.position);
                Assert.True(other.stunEffect.activeSelf);
                // 101 more frames make 201 in all, 10.05 s after the recorded point, just past ten
                // seconds, when the effect must be off.
                app.Frames(101);
                Assert.False(other.stunEffect.activeSelf);
            }
        }

        [Theory]
        [InlineData("Fish5")]
        [InlineData("Fish10")]
        public void A_credit_below_ten_shows_the_buy_in_message(string game)
        {
            using (var app = Table(3))
            {
                // A start credit of 10 and one shot costing 1 leave 9.00, below the buy-in;
                // KillChance 0 keeps any payout from raising it back.
                app.Server.Fish.StartCredit = 10;
                app.Server.Fish.KillChance = 0;
                TableTests.Join(app, "standalone", game);
                FishInPlay(app);
                // Checked before the shot, so the message seen later comes from the shot's cost
                // and not from joining.
                Assert.False(app.Shows("errorMessage"));
                app.Do("tap shootButton");
                app.Until(() => app.Shows("creditText: 9.00") && app.Shows("errorMessage: Credit is Less that Minimun Buy In."), "the buy-in message");
            }
        }
    }
}
