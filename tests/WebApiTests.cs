/*
 * Calls the app's API clients directly against the local server, without launching the app
 * (launch: false), and checks the reply envelope: error and success flags, code, message and data.
 * The static ProductionLevel chooses the URL path that UpdateUrls builds, so the test that changes
 * it restores it in finally. Transport failures come back as error replies: a non-200 status gives
 * its status code and body, and an unreachable host gives code 2 with a message that depends on
 * TORVANIA_OFFLINE.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using TorvaNia.Configs;
using TorvaNia.RxWebApi;
using TorvaNia.Server;
using Xunit;

namespace TorvaNia.Tests
{
    /// <summary>
    /// The app's web API clients (WebApi) against the server replacement: the transport rules of
    /// BaseApi (envelope, status, unreachable server), the headers and the level's URL.
    /// </summary>
    public class WebApiTests : AppTest
    {
        public WebApiTests() : base(launch: false) { }

        /// <summary>
        /// Most recent request the server recorded for exactly this path.
        /// </summary>
        static RequestRecord Last(string path) => Server.Requests.Last(r => r.Path == path);

        [Fact]
        public async Task LoginRepliesAreParsedAndItsSessionTravelsAsHeader()
        {
            var api = new WebApi();

            // A wrong password gives an error reply with code -101, the server's message and no
            // data; success is false whenever error is true.
            var wrong = await api.Account.SubmitLogin(new SubmitLoginInfo { vcUsername = "jdoe", vcPassword = "Wrong2024" });
            Assert.True(wrong.error);
            Assert.False(wrong.success);
            Assert.Equal(-101, wrong.errorCode);
            Assert.Equal("The user name or password is incorrect.", wrong.errorMessage);
            Assert.Null(wrong.data);

            var login = await api.Account.SubmitLogin(new SubmitLoginInfo { vcUsername = "jdoe", vcPassword = "Refill2024" });
            Assert.True(login.success);
            Assert.False(login.error);
            Assert.NotEqual(Guid.Empty, login.data.idSessionToken);
            Assert.Equal(false, login.data.Settings["temporarypassword"]);

            // The session token goes out as a header, which the server records as SessionId.
            var session = await api.Account.VerifySession(login.data.idSessionToken);
            Assert.True(session.success);
            Assert.Equal(login.data.idSessionToken.ToString(), Last("Account/VerifySession").SessionId);

            // A token the server never issued fails with -122.
            var expired = await api.Account.VerifySession(Guid.NewGuid());
            Assert.True(expired.error);
            Assert.Equal(-122, expired.errorCode);
        }

        [Theory]
        [InlineData(ApiProductionLevel.Staging, "staging")]
        [InlineData(ApiProductionLevel.Debug, "debug")]
        [InlineData(ApiProductionLevel.Production, "production")]
        public async Task UpdateUrlsSendsTheNextCallToTheLevelsUrl(ApiProductionLevel level, string path)
        {
            var api = new WebApi();
            try
            {
                // The level's numeric value is sent as ProductionLevel and its lowercase name as
                // the path segment.
                WebApi.ProductionLevel = level;
                api.UpdateUrls();
                var features = await api.Company.GetFeatures();
                Assert.Equal(Server.Features, features.data);
                var record = Last("Company/GetFeatures");
                Assert.Equal(path, record.Level);
                Assert.Equal(((int)level).ToString(), record.ProductionLevel);
            }
            finally
            {
                WebApi.ProductionLevel = AppConfigs.ProductionLevel;
            }
        }

        [Fact]
        public async Task Non200StatusBecomesAnErrorWithTheStatusAndBody()
        {
            // A path without a level makes the server answer 404; the message joins the operation
            // name, "Failed:" and the reply body.
            var reply = await new Company("http://127.0.0.1:5080/nolevel/", new HttpClient()).GetFeatures();
            Assert.True(reply.error);
            Assert.Equal(404, reply.errorCode);
            Assert.StartsWith("Operation Company/GetFeaturesFailed: No such endpoint", reply.errorMessage);
        }

        [Theory]
        [InlineData(false, "Network connection issue, please ensure a network is available.")]
        [InlineData(true, "Network not available, please check your connection.")]
        public async Task UnreachableServerGivesTheConnectivityCode(bool offline, string message)
        {
            // Binding port 0 gets a free port; stopping the listener leaves nothing there, so the
            // connection is refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Environment.SetEnvironmentVariable("TORVANIA_OFFLINE", offline ? "1" : null);
            try
            {
                var reply = await new Company($"http://127.0.0.1:{port}/production/", new HttpClient()).GetBrand(new BrandInfo());
                Assert.True(reply.error);
                Assert.Equal(2, reply.errorCode);
                Assert.Equal(message, reply.errorMessage);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TORVANIA_OFFLINE", null);
            }
        }
    }
}
