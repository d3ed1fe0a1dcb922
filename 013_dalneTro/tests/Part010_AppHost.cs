using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Moq;
using OBRIVIA.Backend.Controllers.Frontend;
using OBRIVIA.Interfaces.SignalR.Events;
using ObriVia.SignalR;
using Xunit;

namespace dalneTro.Tests
{
    /// <summary>
    /// 010's SignalR events: what OBRIVIA.SignalR.Events posts to the FrontendEndpoint reaches the
    /// clients of the program's hub (genericHub), here a hub context that records what it sends.
    /// </summary>
    [Collection("TestConfToken Collection")]
    public class Part010_AppHost
    {
        private readonly TestConfToken _fixture;

        public Part010_AppHost(TestConfToken fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void AnEventPostedToTheFrontendReachesTheHubsClients()
        {
            var all = new Mock<IClientProxy>();
            var hub = new Mock<IHubContext<genericHub>>();
            // Only Clients.All is set up, so an event sent to any other client set would not be
            // recorded.
            hub.Setup(h => h.Clients.All).Returns(all.Object);
            // The controller resolves the hub through the global provider. The finally puts the
            // fixture's provider back so other tests in the collection do not see the mock.
            OBRIVIA.ServiceProvider.Initialize(new ServiceCollection().AddSingleton(hub.Object).BuildServiceProvider());
            // ConnectedUsers is static and shared, so the entry is removed in the finally.
            genericHub.ConnectedUsers.Add("Part010", new ObriVia.SignalR.OnlineUser { Username = "Part010", ConnectionId = "Part010" });
            try
            {
                // The body as 010 writes it.
                var controller = new EventsController { ControllerContext = new ControllerContext { HttpContext = new DefaultHttpContext() } };
                controller.Request.Body = new MemoryStream(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new EventHelper(eEventClass.Push, eEventType.Notify) { masterIdentity = "Part010" })));
                // Wait blocks until the send has happened, so Verify sees it.
                controller.FireGenericAllUserEvent().Wait();
                // SendAsync is an extension method that Moq cannot intercept; it ends in
                // SendCoreAsync, which is what gets verified.
                all.Verify(c => c.SendCoreAsync(It.IsAny<string>(), It.Is<object[]>(a => ((EventHelper)a[0]).masterIdentity == "Part010" && ((EventHelper)a[0]).eventType.ToString() == "Notify"), default));

                // The online users as 010 reads them.
                var online = JsonSerializer.Deserialize<IDictionary<string, OBRIVIA.Interfaces.SignalR.Events.OnlineUser>>(controller.GetOnlineUsers().Content);
                Assert.Equal("Part010", online["Part010"].Username);
            }
            finally
            {
                genericHub.ConnectedUsers.Remove("Part010");
                OBRIVIA.ServiceProvider.Initialize(_fixture.ServiceProvider);
            }
        }
    }
}
