/*
 * Tests the app-update flow that starts from the epic-start scene, using a server config that
 * advertises a newer version than the running app. The update popup appears before the lobby
 * status request starts. Tapping UPDATE downloads the apk into the persistent data path and logs
 * the Android installer call. The theory makes either the size request or the download fail once,
 * then restores the real URL and expects the flow to still reach the installer.
 */
using System;
using System.IO;
using ObvoFen;
using Player;
using UnityEngine;
using Xunit;

namespace Tests.Web
{
    public class UpdateTests
    {
        [Fact]
        public void A_newer_version_downloads_the_apk_and_hands_it_to_the_installer()
        {
            using (var app = new Harness("server-config-update.json").Start(ObvoFenScenes.Register, "epic-start"))
            {
                // Waiting on the button label confirms the popup is shown before its texts are
                // checked.
                app.Until(() => app.Shows("btnOkay: UPDATE"), "the update popup");
                Assert.True(app.Shows("txtErrorTitle: A new update is available, download now!"));
                Assert.True(app.Shows("txtErrorMessage: Latest App Version: 2.0.25.60 Current App Version: 2.0.24.56"));
                Assert.False(app.Logged("Start request: LobbyServiceStatus"));
                Assert.False(app.Shows("btnInstall"));
                app.Do("tap btnOkay");
                // The installer receives the directory and the file name separately, and the file
                // name is built from the newer version.
                string install = "[Android] com.valbetia.utility.AppUpdater.install(file://" + Application.persistentDataPath + "/, obvofen-2.0.25.60.apk)";
                app.Until(() => app.Logged(install), "the installer");
                // The downloaded file must match, byte for byte, the apk bundled with the tests
                // under data.
                Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data", "app.apk")),
                    File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "obvofen-2.0.25.60.apk")));
                app.Until(() => app.Shows("btnInstall"), "the install button");
                Assert.True(app.Shows("txtProgress: Current Progress: 100% Downloaded:  0.0MB / 0.0MB"));
                app.Logs.Clear();
                // With the logs cleared, tapping Install must log the installer call again right
                // away, and the scene stays epic-start.
                app.Do("tap btnInstall");
                Assert.True(app.Logged(install));
                Assert.Equal("epic-start", app.Scene);
            }
        }

        /// <summary>
        /// Runs once with the size request failing and once with the apk download failing.
        /// </summary>
        [Theory]
        [InlineData("size")]
        [InlineData("download")]
        public void After_a_failed_size_request_or_apk_download_the_apk_still_reaches_the_installer(string failing)
        {
            using (var app = new Harness("server-config-update.json").Start(ObvoFenScenes.Register, "epic-start"))
            {
                app.Until(() => app.Shows("btnOkay: UPDATE"), "the update popup");
                var info = LobbyPropertiesManager.Instance.serverInfo;
                // The real URL is kept here so it can be restored after the forced failure.
                string downloadUrl = info.downloadUrl;
                info.downloadUrl = "http://127.0.0.1:1/";   // nothing answers there
                if (failing == "size")
                {
                    // In the size case, the popup is reopened while the URL cannot be reached. Its
                    // marker text shows it came back before the real URL is restored.
                    UnityEngine.Object.FindObjectOfType<LobbyAppUpdateController>().ShowUpdatePopup("again");
                    app.Until(() => app.Shows("txtErrorMessage: again"), "the update popup after the failed size request");
                    info.downloadUrl = downloadUrl;
                }
                app.Do("tap btnOkay");
                if (failing == "download")
                {
                    // In the download case, the failed download shows a RETRY popup, and the URL
                    // is restored before retrying.
                    app.Until(() => app.Shows("btnOkay: RETRY"), "the download error popup");
                    info.downloadUrl = downloadUrl;
                    app.Do("tap btnOkay");
                }
                // The installer call is matched only by its prefix, since the path is already
                // checked in the test above.
                app.Until(() => app.Logged("AppUpdater.install(") && app.Shows("btnInstall"), "the installer and the install button");
            }
        }
    }
}
