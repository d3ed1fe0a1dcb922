using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Interfaces.SignalR.Events;

namespace OBRIVIA.Backend.Controllers.Frontend
{
    /// <summary>
    /// The events that 010 OBRIVIA.SignalR.Events posts to the FrontendEndpoint, handed on to the
    /// clients of this program's hub (/signalr) through its own ObriVia.SignalR.Events. The events
    /// and the online users are JSON as System.Text.Json writes and reads them there.
    /// </summary>
    [ApiController]
    [Route("api/frontend/[controller]/[action]")]
    public class EventsController : ObriviaController
    {
        [HttpPost]
        public async Task<IActionResult> FireGenericUserEvent(string userName)
        {
            ObriVia.SignalR.Events.FireGenericUserEvent(await JsonSerializer.DeserializeAsync<EventHelper>(Request.Body), userName);
            return Ok();
        }

        [HttpPost]
        public async Task<IActionResult> FireGenericUserIDEvent(string userId)
        {
            ObriVia.SignalR.Events.FireGenericUserIDEvent(await JsonSerializer.DeserializeAsync<EventHelper>(Request.Body), userId);
            return Ok();
        }

        [HttpPost]
        public async Task<IActionResult> FireGenericAllUserEvent()
        {
            ObriVia.SignalR.Events.FireGenericAllUserEvent(await JsonSerializer.DeserializeAsync<EventHelper>(Request.Body));
            return Ok();
        }

        [HttpGet]
        public ContentResult GetOnlineUsers() =>
            Content(JsonSerializer.Serialize(ObriVia.SignalR.Events.OnlineUsers), "application/json");
    }
}
