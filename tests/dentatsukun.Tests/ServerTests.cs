// The stand-in server's sign-in rules, through the app's own ApiClient against the server
// started in-process on a free port with the tests' own data.
using System;
using System.IO;
using System.Reflection;
using dentatsukun.Datas;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace dentatsukun.Tests
{
    /// <summary>
    /// No collection is set here. xUnit makes a new instance for each test, so each test gets its
    /// own server, and Dispose stops it.
    /// </summary>
    public class ServerTests : IDisposable
    {
        /// <summary>
        /// Port 0 makes the server pick a free port.
        /// </summary>
        readonly WebApplication app = Server.ServerApp.Start(Path.Combine(AppContext.BaseDirectory, "data", "server-data.json"), 0);
        readonly Server.Store store;

        public ServerTests() => store = app.Services.GetRequiredService<Server.Store>();

        public void Dispose() => app.DisposeAsync().AsTask().Wait();

        /// <summary>
        /// GetInstance gives the client for this address and uid.
        /// </summary>
        ApiClient Api() => ApiClient.GetInstance(store.BaseAddress, "u0000001");

        [Fact]
        public void Login2WithTheRightPasswordGivesAToken()
        {
            var api = Api();
            // login1 gets the CSRF token that login2 then sends with the password.
            Assert.Equal("success", api.login1().Type);
            var result = api.login2("", "1111", "", "");
            Assert.Equal("success", result.Type);
            Assert.False(string.IsNullOrEmpty(result.auth_token));
            Assert.Contains(store.Data.registrations, r => r.uid == "u0000001" && r.auth_token == result.auth_token);
        }

        [Fact]
        public void Login2WithAWrongPasswordIsRefused()
        {
            var result = Api().login2("", "9999", "", "");
            Assert.Equal("fail", result.Type);
            Assert.Null(result.auth_token);
            // A refused password leaves no registration on the server.
            Assert.Empty(store.Data.registrations);
        }

        [Fact]
        public void ABadCsrfTokenIsRefused()
        {
            var api = Api();
            // The private _csrfToken is overwritten by reflection, so login1 sends a token that
            // the server rejects.
            typeof(ApiClient).GetField("_csrfToken", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(api, "bad");
            var result = api.login1();
            Assert.Equal("fail", result.Type);
            Assert.Contains("CSRF", result.Message);
        }
    }
}
