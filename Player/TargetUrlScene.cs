using StandIn;
using UnityEngine;
using static Player.SceneKit;

namespace Player
{
    /// <summary>
    /// The target-url program: TargetUrlController's web view screen (default URL and Go buttons,
    /// a URL field); its default URL is the web lobby page on the CDN host.
    /// </summary>
    public static class TargetUrlScene
    {
        public static void Register()
        {
            Engine.RegisterScene("target-url", Build);
        }

        static void Build()
        {
            var screen = Add("TargetUrl").AddComponent<TargetUrlController>();
            screen.webview = screen.GetComponent<UniWebView>();
            screen.defaultUrl = "https://cdn.lobby.example/web/lobby/index.html";
            Wire(screen);
        }
    }
}
