/*
 * Checks LobbyServiceManager's request queue against the test server. Requests go out one at a
 * time in the order made, and a repeated request of a type is answered from a cache unless
 * forceReset is passed. A reply the resolver does not take drops the queued requests and is not
 * cached, and a failing request is tried three times before the queue is freed. Resolver records
 * each reply with its type and a note taken at answer time. App points the lobby and wallet
 * service URLs at the server, or the lobby URL at a given address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using ObvoFen;
using Xunit;

namespace Tests.Rules
{
    public class ServiceManagerTests
    {
        /// <summary>
        /// Records each reply as type, note, colon and response. Accept is handed back as taken.
        /// Note is called when the reply arrives, so a test can record what had already happened by
        /// then.
        /// </summary>
        sealed class Resolver : IServiceDataResolver
        {
            public readonly List<string> Replies = new List<string>();
            public bool Accept = true;
            public Func<string> Note = () => "";

            public void OnDataReceived(LobbyServiceAPI type, object response, out bool taken)
            {
                Replies.Add(type + Note() + ": " + response);
                taken = Accept;
            }
        }

        static Harness App(string lobbyServiceUrl = null)
        {
            var app = new Harness();
            // Without an address the lobby service falls back to the server's base URL; the
            // failing test passes an address it expects no answer from.
            LobbyPropertiesManager.Instance.serverInfo.lobbyServiceUrl = lobbyServiceUrl ?? app.Server.BaseUrl;
            LobbyPropertiesManager.Instance.serverInfo.walletServiceUrl = app.Server.BaseUrl + "Wallet/";
            return app;
        }

        static void Get(LobbyServiceAPI api, Resolver resolver, bool forceReset = false)
        {
            LobbyServiceManager.Instance.DoConnection(api, HTTPMethods.Get, resolver, forceReset, null);
        }

        [Fact]
        public void Requests_run_one_at_a_time_in_the_order_made()
        {
            using (var app = App())
            {
                var resolver = new Resolver();
                // The note reads the log when each reply comes in, so "bank waiting" on the first
                // reply proves the second request had not started before the first was answered.
                resolver.Note = () => app.Logged("Start request: GetWithdrawalBank") ? " (bank sent)" : " (bank waiting)";
                Get(LobbyServiceAPI.LobbyServiceStatus, resolver);
                Get(LobbyServiceAPI.GetWithdrawalBank, resolver);
                app.Until(() => resolver.Replies.Count == 2, "both replies");
                Assert.StartsWith("LobbyServiceStatus (bank waiting): {\"IsMaintenance\":\"false\"", resolver.Replies[0]);
                Assert.StartsWith("GetWithdrawalBank (bank sent): {\n  \"Bank\"", resolver.Replies[1]);
                // The status request is logged as started only once, so it was not sent again.
                Assert.Single(app.Logs, l => l.Contains("Start request: LobbyServiceStatus"));
            }
        }

        [Fact]
        public void Two_requests_of_one_type_made_together_are_both_sent_and_answered()
        {
            using (var app = App())
            {
                var resolver = new Resolver();
                // Both status requests force a reset, so neither can be served from the cache and
                // both are sent; the bank request behind them marks when all three have been
                // answered.
                Get(LobbyServiceAPI.LobbyServiceStatus, resolver, forceReset: true);
                Get(LobbyServiceAPI.LobbyServiceStatus, resolver, forceReset: true);
                Get(LobbyServiceAPI.GetWithdrawalBank, resolver);
                app.Until(() => resolver.Replies.Any(r => r.StartsWith("GetWithdrawalBank")), "the bank reply");
                Assert.Equal(3, resolver.Replies.Count);
                // Replies[1] is still a status reply, so both status requests were answered ahead
                // of the bank request.
                Assert.StartsWith("LobbyServiceStatus: {\"IsMaintenance\":\"false\"", resolver.Replies[1]);
            }
        }

        [Fact]
        public void A_repeated_request_is_answered_from_the_cache_unless_reset()
        {
            using (var app = App())
            {
                var resolver = new Resolver();
                Get(LobbyServiceAPI.LobbyServiceStatus, resolver);
                app.Until(() => resolver.Replies.Count == 1, "the first reply");
                Get(LobbyServiceAPI.LobbyServiceStatus, resolver);
                // The cached reply comes back before Get returns, with no frame passing, and
                // equals the first reply.
                Assert.Equal(2, resolver.Replies.Count);
                Assert.Equal(resolver.Replies[0], resolver.Replies[1]);
                Get(LobbyServiceAPI.LobbyServiceStatus, resolver, forceReset: true);
                // With forceReset there is no reply right away; it arrives on a later frame.
                Assert.Equal(2, resolver.Replies.Count);
                app.Until(() => resolver.Replies.Count == 3, "a fresh reply");
            }
        }

        [Fact]
        public void A_rejected_reply_drops_the_waiting_requests_and_is_not_cached()
        {
            using (var app = App())
            {
                var resolver = new Resolver { Accept = false };
                Get(LobbyServiceAPI.LobbyServiceStatus, resolver);
                Get(LobbyServiceAPI.GetWithdrawalBank, resolver);
                app.Until(() => resolver.Replies.Count == 1, "the first reply");
                // Ten more frames show that the bank request was dropped, not just slow.
                app.Frames(10);
                Assert.Single(resolver.Replies);
                resolver.Accept = true;
                Get(LobbyServiceAPI.LobbyServiceStatus, resolver);
                // The rejected reply was not cached, so this request is sent instead of being
                // answered at once.
                Assert.Single(resolver.Replies);
                app.Until(() => resolver.Replies.Count == 2, "a fresh reply");
            }
        }

        [Fact]
        public void A_failing_request_is_tried_three_times_then_the_queue_is_freed()
        {
            using (var app = App("http://127.0.0.1:1/"))
            {
                var resolver = new Resolver();
                Get(LobbyServiceAPI.LobbyServiceStatus, resolver);
                Get(LobbyServiceAPI.GetWithdrawalBank, resolver);
                app.Until(() => app.Logged("Request Finished with Error!"), "the last attempt to fail");
                app.Frames(10);
                // Three logged starts of the status request, and no start of the bank request,
                // show that retries stop after the third failure and the waiting request is
                // dropped with it.
                Assert.Equal(3, app.Logs.Count(l => l.Contains("Start request: LobbyServiceStatus")));
                Assert.False(app.Logged("Start request: GetWithdrawalBank"));
                Assert.Empty(resolver.Replies);
                // Pointing the lobby URL back at the server shows the queue still accepts requests
                // after the failures.
                LobbyPropertiesManager.Instance.serverInfo.lobbyServiceUrl = app.Server.BaseUrl;
                Get(LobbyServiceAPI.LobbyServiceStatus, resolver);
                app.Until(() => resolver.Replies.Count == 1, "a reply once the server answers");
            }
        }
    }
}
