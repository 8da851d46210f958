using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;
using MinoDex;
using MinoDex.Fish;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using static Player.SceneKit;

namespace Player
{
    /// <summary>
    /// The fish games' scenes, Fish5 and Fish10, as a lobby loads them from their bundles or as each
    /// starts on its own.
    /// </summary>
    public static class FishScenes
    {
        public static void Register()
        {
            Engine.RegisterScene("Fish5", () => Build(false, null));
            Engine.RegisterScene("Fish10", () => Build(true, null));
        }

        /// <summary>
        /// A game on its own (GameImpl's standalone path): with no lobby in the scene the data manager
        /// joins with its inspector ticket, which the Player fetches as a developer would, from the
        /// lobby service for the README's demo account (Login, then GameLogin for the game's code).
        /// </summary>
        public static void Standalone(string scene, string gameCode)
        {
            string ticket = GameTicket(gameCode);
            Engine.RegisterScene(scene, () => Build(scene == "Fish10", ticket));
        }

        public static string GameTicket(string gameCode)
        {
            using (var http = new HttpClient())
            {
                string token = Post(http, "MobileLobby/Login", new { LoginId = "demo01", Password = "pass1234", ClientType = 2, AppKey = "obvofen" }).GetProperty("Token").GetString();
                return Post(http, "MobileLobby/GameLogin", new { Token = token, Game = gameCode, Language = "en-us", TargetPlatform = 2 }).GetProperty("GameTicket").GetString();
            }
        }

        static JsonElement Post(HttpClient http, string path, object body)
        {
            var content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
            var response = http.PostAsync(StubHosts.Map("https://uat.lobby-service.example/" + path), content).Result;
            return JsonDocument.Parse(response.Content.ReadAsStringAsync().Result).RootElement;
        }

        static void Build(bool fish10, string ticket)
        {
            // The lobby bridge and the connection to the table, each on its own object.
            var gameImpl = Add<GameImpl>("GameImpl");
            var data = Add("FishDataManager");
            var dataManager = fish10 ? (FishDataManager)data.AddComponent<MinoDex.Fish10.FishDataManager>() : data.AddComponent<MinoDex.Fish5.FishDataManager>();
            dataManager.ticket = ticket;
            dataManager.gameImpl = gameImpl;

            // Prefabs, dormant under an inactive holder that goes with the scene.
            var prefabs = Add("FishPrefabs");
            prefabs.SetActive(false);
            var group = Prefab("Group", prefabs.transform);
            group.AddComponent<MinoDex.Fish10.GroupBehavior>().specialAnim = new Animator[0];
            Add("Body", group.transform).AddComponent<Animator>();
            // Small fish 1-5, big fish 16-20, the drill, laser and bomb fish; each with its lock marker, its stun
            // overlay and, as special effect 0, the mark of a stun fish.
            var fishPrefabs = new List<GameObject>();
            foreach (int type in new[] { 1, 2, 3, 4, 5, 16, 17, 18, 19, 20, 201, 202, 203 })
            {
                var fish = Prefab("Fish" + type, prefabs.transform);
                var behavior = fish.AddComponent<MinoDex.Fish5.FishBehavior>();
                Set(behavior, "fishType", type);
                behavior.marker = Label(Add("marker", fish.transform), "Locked");
                behavior.stunEffect = Label(Add("stunEffect", fish.transform), "Stunned");
                behavior.specialEffectObj = new[] { Label(Add("stunFish", fish.transform), "Stun fish") };
                var body = Add("Body", fish.transform);
                body.tag = "Fish";
                body.AddComponent<SpriteRenderer>().sprite = Sprite("fish-" + type);
                body.AddComponent<Collider2D>();
                fishPrefabs.Add(fish);
            }

            var background = Add("Background").AddComponent<Fish_BackgroundBehavior>();
            var maps = new GameObject[3];
            for (int i = 0; i < maps.Length; i++)
            {
                maps[i] = Add("Map" + i, background.transform);
                maps[i].AddComponent<Image>().sprite = Sprite("map-" + i);
                maps[i].SetActive(false);
            }
            Set(background, "backgrounds", maps);

            var canvas = Add("FishCanvas").transform;
            var pool = Add("PoolView").AddComponent<PoolView>();
            pool.fishHolder = Add("FishHolder", pool.transform);
            pool.groupPrefab = group;
            pool.fishPrefabs = fishPrefabs.ToArray();
            pool.payoutText = new[] { Label(Prefab("Payout", prefabs.transform), ""), Label(Prefab("OtherPayout", prefabs.transform), "") };
            pool.coin = new[] { Art(Prefab("Coin", prefabs.transform)), Art(Prefab("OtherCoin", prefabs.transform)) };
            pool.coinBurst = Art(Prefab("CoinBurst", prefabs.transform));
            pool.waitObj = Label(Add("waitObj", canvas), "Please wait");
            // Seat n's gun and player, texts named after their fields.
            for (int seat = 1; seat <= 4; seat++)
            {
                pool.gunList.Add(Add<GunView>("Gun" + seat, canvas));
                pool.userList.Add(Add<UserView>("User" + seat, canvas));
            }

            // The play area: fish count as targets while their colliders overlap it.
            var area = Add("GameArea");
            area.AddComponent<Collider2D>().size = new Vector2(16, 9);
            pool.gameArea = area.AddComponent<MinoDex.Fish10.Fish_GameAreaBehavior>();
            Set(pool.gameArea, "poolView", pool);

            Component frame = fish10 ? Add<MinoDex.Fish10.FrameView>("FrameView", canvas) : Add<MinoDex.Fish5.FrameView>("FrameView", canvas);

            var error = Add("ErrorView", canvas);
            error.SetActive(false);
            var errorView = error.AddComponent<MinoDex.Fish10.Fish_ErrorView>();
            var exit = Label(Add("exitButton", error.transform), "Close");
            exit.AddComponent<Button>();
            Set(errorView, "exitButton", exit);
            Set(errorView, "errorMessage", Label(Add("errorMessage", error.transform), ""));

            var reconnect = Label(Add("reconnectObj", canvas), "Reconnecting");
            reconnect.SetActive(false);

            // The player's buttons: the gun's (bet, weapon, a shot at the nearest fish), the way back to the lobby and
            // the settings.
            Tap("shootButton", canvas, () => pool.ShootNearest(false));
            Tap("lobbyButton", canvas, gameImpl.BackToOneS);
            Tap("musicButton", canvas, () => gameImpl.SetMusicValume(gameImpl.musicVolume > 0 ? 0 : 1));
            Tap("sfxButton", canvas, () => gameImpl.SetSfxValume(gameImpl.sfxVolume > 0 ? 0 : 1));
            Tap("englishButton", canvas, () => gameImpl.SetLanguage(0));
            Tap("chineseButton", canvas, () => gameImpl.SetLanguage(1));

            // The controller registers with the data manager only under an object named "Game".
            var controllerObj = Add("FishGameController", Add("Game").transform);
            Component controller;
            if (fish10)
            {
                var fish10Controller = controllerObj.AddComponent<MinoDex.Fish10.FishGameController>();
                Tap("betUpButton", canvas, () => fish10Controller.PlayerChangeBetAmount(1));
                Tap("betDownButton", canvas, () => fish10Controller.PlayerChangeBetAmount(-1));
                Tap("weaponButton", canvas, fish10Controller.PlayerChangeWeapon);
                controller = fish10Controller;
            }
            else
            {
                var fish5Controller = controllerObj.AddComponent<MinoDex.Fish5.FishGameController>();
                Tap("betUpButton", canvas, () => fish5Controller.PlayerChangeBetAmount(1));
                Tap("betDownButton", canvas, () => fish5Controller.PlayerChangeBetAmount(-1));
                Tap("weaponButton", canvas, fish5Controller.PlayerChangeWeapon);
                Tap("slashButton", canvas, () => pool.ShootNearest(true));
                controller = fish5Controller;
                var changeMap = Label(Add("changeMapMessage", canvas), "The map changes soon");
                changeMap.SetActive(false);
                Set(controller, "changeMapMessage", changeMap);
                var music = Add<FishMusicController>("Music");
                music.gameImpl = gameImpl;
                Set(music, "switchClip", Clip("map-switch", 2f));
                Set(music, "tracks", new[] { Clip("sea-1", 90f), Clip("sea-2", 90f) });
            }
            Set(controller, "pv", pool);
            Set(controller, "fv", frame);
            Set(controller, "ev", errorView);
            Set(controller, "reconnectObj", reconnect);
        }

        static GameObject Label(GameObject go, string text)
        {
            go.AddComponent<Text>().text = text;
            return go;
        }

        static void Tap(string name, Transform parent, UnityEngine.Events.UnityAction action)
        {
            Add(name, parent).AddComponent<Button>().onClick.AddListener(action);
        }

        static GameObject Art(GameObject go)
        {
            go.AddComponent<SpriteRenderer>().sprite = Sprite(go.name.ToLowerInvariant());
            return go;
        }

        // An inspector field, public or private, set as the scene file would.
        static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
