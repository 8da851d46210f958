/*
 * Checks the lobby web page inside the app: its music, loading page, errors, settings, links,
 * redirects to the web game, and logout. Each test calls page functions through the harness and
 * watches scenes, logs and components. Page, Popup and Loading find the web view, the popup
 * controller and a loading page, and OnDevice runs a test under a given culture; the other web
 * tests use these as well. The music test compares the tracks cached under the persistent data
 * path with the server's copies byte for byte.
 */
using System;
using System.Globalization;
using System.IO;
using ObvoFen;
using Player;
using UnityEngine;
using Xunit;

namespace Tests.Web
{
    public class LobbyPageTests
    {
        /// <summary>
        /// Unity returns null when no web view exists, so waits can poll this before the page is
        /// built.
        /// </summary>
        internal static UniWebView Page => UnityEngine.Object.FindObjectOfType<UniWebView>();

        internal static PopupPanelController Popup => UnityEngine.Object.FindObjectOfType<PopupPanelController>();

        internal static LoadingPageComponent Loading(int index = 0) => LobbyLoadingManager.Instance.loadingPages[index];

        /// <summary>
        /// Runs a test on a device whose culture is the given one.
        /// </summary>
        internal static void OnDevice(string culture, Action test)
        {
            // The culture is restored in finally, so a failing test does not leave later tests
            // formatting numbers under the device's culture.
            var before = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo(culture);
            try
            {
                test();
            }
            finally
            {
                CultureInfo.CurrentCulture = before;
            }
        }

        [Fact]
        public void The_ready_page_starts_its_music_from_the_cdn_cached_with_a_fade_and_the_server_delay()
        {
            using (var app = Harness.InLobby())
            {
                var music = UnityEngine.Object.FindObjectOfType<LobbyAudioManager>().GetComponent<AudioSource>();
                app.Until(() => music.isPlaying, "the music");
                // The first clip and its start time are kept so the gap to the next track can be
                // measured.
                var first = music.clip;
                float started = Time.time;
                Assert.True(music.volume < 1, "the music fades in");
                app.Until(() => music.volume == 1, "the fade to the music volume");
                app.Until(() => !music.isPlaying, "the end of the first track");
                app.Until(() => music.isPlaying, "the next track", 30);
                // The next track must start no sooner than the first track's length plus 5
                // seconds, the server's BgmDelay.
                Assert.True(Time.time - started >= first.length + 5, "the next track waits the server's BgmDelay");
                // All three lobby tracks must be cached with the same bytes as the server copies.
                foreach (var name in new[] { "lobby1.mp3", "lobby2.mp3", "lobby3.mp3" })
                {
                    Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data", "bgm", name)),
                        File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "bgm", name)));
                }
            }
        }

        [Fact]
        public void A_track_missing_on_the_music_server_is_not_cached()
        {
            using (var app = Harness.InLobby())
            {
                string cached = Path.Combine(Application.persistentDataPath, "bgm", "missing.mp3");
                app.Logs.Clear();
                // getBgms is replaced so gameReady asks for a track the server does not have. The
                // wait ends on either the 404 or the file appearing, so a wrongly cached file
                // would be caught instead of the wait timing out.
                app.Do("page getBgms = function () { return 'missing.mp3'; }");
                app.Do("page gameReady()");
                app.Until(() => app.Logged("HTTP/1.1 404") || File.Exists(cached), "the music server's answer");
                Assert.False(File.Exists(cached));
            }
        }

        [Fact]
        public void Progress_from_the_page_brings_the_loading_page_back_until_ready()
        {
            using (var app = Harness.InLobby())
            {
                // The loading page first goes once the lobby is ready; page progress brings it
                // back within one frame, and gameReady sends it away again.
                app.Until(() => Loading().CG_Loading.alpha == 0, "the loading page to go");
                app.Do("page progress(0.5)");
                app.Frames(1);
                Assert.Equal(1, Loading().CG_Loading.alpha);
                app.Do("page gameReady()");
                app.Until(() => Loading().CG_Loading.alpha == 0, "the loading page to go again");
            }
        }

        [Fact]
        public void A_loading_error_offers_retry_which_reloads_the_page_and_hands_back_the_transfer_string()
        {
            using (var app = Harness.InLobby())
            {
                // The value set before the error must be handed to the reloaded page, which logs
                // it as setT with the same JSON.
                app.Do("page transfer({coins: 5})");
                app.Do("page loadingError()");
                app.Frames(10);
                Assert.True(app.Shows("txtErrorCode: 8001"));
                Assert.True(app.Shows("btnOkay: RETRY"));
                app.Logs.Clear();
                app.Do("tap btnOkay");
                app.Until(() => app.Logged("obvofen://gameReady"), "the reloaded page");
                Assert.True(app.Logged("[lobby page] setT {\"coins\":5}"));
                // No popup remains after the retry.
                Assert.Null(Popup);
            }
        }

        [Fact]
        public void Settings_from_the_page_turn_music_and_sounds_on_and_off_and_change_the_language()
        {
            using (var app = Harness.InLobby())
            {
                // settings takes music, sound and a language code; the second call flips both
                // volumes and changes the language.
                app.Do("page settings(0, 1, 'en-us')");
                app.Frames(2);
                Assert.Equal((0f, 1f, "en-us"), (LobbySettingManager.Instance.GetBgmVolume(), LobbySettingManager.Instance.GetSfxVolume(), LobbySettingManager.Instance.GetLanguageString()));
                app.Do("page settings(1, 0, 'zh-cn')");
                app.Frames(2);
                Assert.Equal((1f, 0f, "zh-cn"), (LobbySettingManager.Instance.GetBgmVolume(), LobbySettingManager.Instance.GetSfxVolume(), LobbySettingManager.Instance.GetLanguageString()));
            }
        }

        [Fact]
        public void An_error_code_shows_its_lobby_error_and_OK_goes_to_login()
        {
            using (var app = Harness.InLobby())
            {
                // The language is set to en-us first so that the error title and message can be
                // checked in English.
                app.Do("page settings(null, null, 'en-us')");
                app.Do("page error(4000)");
                app.Frames(10);
                Assert.True(app.Shows("txtErrorTitle: Session expired"));
                Assert.True(app.Shows("txtErrorMessage: Your session has expired. Please log in again."));
                app.Do("tap btnOkay");
                app.Until(() => app.Scene == "epic-login", "the login scene");
                app.Until(() => Popup == null, "the popup to close");
            }
        }

        /// <summary>
        /// An empty error and an unlisted code raise no popup; the lobby scene stays with its page
        /// visible at frame y 0.
        /// </summary>
        [Theory]
        [InlineData("error()")]
        [InlineData("error(123456)")]
        public void An_error_without_a_listed_code_only_shows_the_page(string js)
        {
            using (var app = Harness.InLobby())
            {
                app.Do("page " + js);
                app.Frames(20);
                Assert.Null(Popup);
                Assert.Equal(("epic-webview-lobby", true, 0f), (app.Scene, Page.Visible, Page.Frame.y));
            }
        }

        [Fact]
        public void Links_debug_text_and_copies_reach_the_device()
        {
            using (var app = Harness.InLobby())
            {
                // Each page call must reach the device side: the link opens through the app's URL
                // call, the debug text is logged under its tag, and the copy goes to the Android
                // clipboard helper.
                app.Do("page launchurl('https://example.org/promo?id=7')");
                app.Do("page debug('hello')");
                app.Do("page copy('ABC123')");
                app.Frames(2);
                Assert.True(app.Logged("[Application] OpenURL https://example.org/promo?id=7"));
                Assert.True(app.Logged("[CocosDebug] hello"));
                Assert.True(app.Logged("[Android] com.solbelix.clipboard.Helper.copyTextToClipboard(com.unity3d.player.UnityPlayer.currentActivity, ABC123)"));
            }
        }

        /// <summary>
        /// The first redirect argument sets portrait and the second the web arcade flag, seen as wa
        /// in the URL; an explicit null third argument turns portrait off again.
        /// </summary>
        [Theory]
        [InlineData("redirect(0, 0)", false, false)]
        [InlineData("redirect(1, 0)", true, false)]
        [InlineData("redirect(0, 1)", false, true)]
        [InlineData("redirect(1, 0, null)", false, false)]
        public void A_redirect_opens_the_web_game(string js, bool portrait, bool arcade)
        {
            using (var app = Harness.InLobby())
            {
                // The token is cut from the lobby URL so the game URL can be checked to carry the
                // same one.
                string token = Page.Url.Split("token=")[1].Split('&')[0];
                app.Do("page " + js);
                app.Until(() => app.Scene == "epic-webview-game" && Page.Url != null, "the game page");
                Assert.Equal(app.Server.BaseUrl + "web/game/index.html?token=" + token + "&wa=" + (arcade ? 1 : 0) + "&cid=2&lang=th-th&bgm=1&sfx=1", Page.Url);
                // Portrait goes with landscape autorotation being off, and landscape with it on.
                Assert.Equal((portrait, !portrait, arcade), (LobbyPropertiesManager.Instance.IsPortrait, Screen.autorotateToLandscapeLeft, LobbyPropertiesManager.Instance.IsWebArcade));
            }
        }

        [Fact]
        public void On_a_decimal_comma_device_progress_after_a_bad_error_code_brings_the_loading_page_back()
        {
            // Under fr-FR, a non-numeric error code must not stop later progress from bringing the
            // loading page back.
            OnDevice("fr-FR", () =>
            {
                using (var app = Harness.InLobby())
                {
                    app.Until(() => Loading().CG_Loading.alpha == 0, "the loading page to go");
                    app.Do("page error('x')");
                    app.Do("page progress(0.5)");
                    app.Frames(1);
                    Assert.Equal(1, Loading().CG_Loading.alpha);
                }
            });
        }

        [Fact]
        public void Logout_goes_back_to_login()
        {
            using (var app = Harness.InLobby())
            {
                app.Do("page logout()");
                app.Until(() => app.Scene == "epic-login", "the login scene");
            }
        }
    }
}
