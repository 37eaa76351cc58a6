// Stand-in for the company server's live channel: the ASP.NET SignalR 2 endpoint at /signalr
// that the app's SignalRClient and ChatGroupVM reach with Microsoft.AspNet.SignalR.Client 2.4.2.
// It speaks that client's protocol over the longPolling transport (negotiate, connect, start,
// poll, reconnect, send, abort, ping); the client's automatic transport choice falls back to it
// because webSockets are not offered and serverSentEvents is refused. One hub, "ChatHub":
//   app -> server: Typing(chatId, state, sendTo)   1 = typing, 2 = stopped; sendTo -1 = a group
//                  QRLogin(code)                   logs the web session shown as that QR code in
//   server -> app: addMessage(message)             a new chat message for this user
//                  deleteMessage(message)          a message of this user's chats was deleted
//                  typing(fromUserId, chatId, state)
// The user of a connection is found from the "token" query value the app sends on every request.
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObreRelServer.SignalR
{
    public static class SignalRServer
    {
        /// <summary>Set by the server: the user id of an access token, or null when unknown.</summary>
        public static Func<string, int?> UserOfToken { get; set; } = token => null;

        /// <summary>Set by the server: the user ids of a chat (a group's members), used to pass
        /// on the typing state in group chats.</summary>
        public static Func<int, IEnumerable<int>> UsersOfChat { get; set; } = chatId => Enumerable.Empty<int>();

        /// <summary>Web sessions logged in through QRLogin: QR code text → user id.</summary>
        public static readonly ConcurrentDictionary<string, int> WebSessions = new ConcurrentDictionary<string, int>();

        const string HubName = "ChatHub";
        // How long a poll waits for messages, and how long a connection may go without polling
        // before it counts as gone (the client is told 30 s in DisconnectTimeout).
        static readonly TimeSpan PollWait = TimeSpan.FromSeconds(20);
        static readonly TimeSpan GoneAfter = TimeSpan.FromSeconds(40);

        static readonly ConcurrentDictionary<string, Connection> connections = new ConcurrentDictionary<string, Connection>();
        static long lastMessageId;
        static Timer sweeper;

        class Connection
        {
            public string Id;
            public int? User;
            public readonly List<KeyValuePair<long, JToken>> Pending = new List<KeyValuePair<long, JToken>>();
            public TaskCompletionSource<bool> Waiter = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            public DateTime LastSeen = DateTime.UtcNow;
            public int Polls;
        }

        public static void Map(WebApplication app)
        {
            app.Map("/signalr/{action}", (RequestDelegate)Handle);
            sweeper = sweeper ?? new Timer(_ => Sweep(), null, GoneAfter, GoneAfter);
        }

        /// <summary>Pushes a new chat message (the same object the REST reply carries) to the
        /// open connections of these users.</summary>
        public static void NewMessage(IEnumerable<int> toUserIds, object message)
        {
            Send(toUserIds, "addMessage", message);
        }

        /// <summary>Tells these users' open connections that a message was deleted.</summary>
        public static void MessageDeleted(IEnumerable<int> toUserIds, object message)
        {
            Send(toUserIds, "deleteMessage", message);
        }

        /// <summary>True while the user has an open connection.</summary>
        public static bool IsOnline(int userId)
        {
            return connections.Values.Any(c => c.User == userId);
        }

        /// <summary>Calls a client method of the hub on every open connection of these users.</summary>
        public static void Send(IEnumerable<int> userIds, string method, params object[] args)
        {
            var users = new HashSet<int>(userIds);
            var invocation = new JObject
            {
                ["H"] = HubName,
                ["M"] = method,
                ["A"] = JArray.FromObject(args)
            };
            foreach (var connection in connections.Values.Where(c => c.User.HasValue && users.Contains(c.User.Value)))
            {
                Enqueue(connection, invocation);
            }
        }

        static void Enqueue(Connection connection, JToken message)
        {
            lock (connection)
            {
                connection.Pending.Add(new KeyValuePair<long, JToken>(Interlocked.Increment(ref lastMessageId), message));
                connection.Waiter.TrySetResult(true);
            }
        }

        static async Task Handle(HttpContext ctx)
        {
            var action = (string)ctx.Request.RouteValues["action"];
            var query = ctx.Request.Query;
            switch (action)
            {
                case "negotiate":
                    {
                        var id = Guid.NewGuid().ToString("N");
                        connections[id] = new Connection { Id = id, User = UserOf(ctx) };
                        await Json(ctx, new JObject
                        {
                            ["Url"] = "/signalr",
                            ["ConnectionToken"] = id,
                            ["ConnectionId"] = id,
                            ["KeepAliveTimeout"] = 20.0,
                            ["DisconnectTimeout"] = 30.0,
                            ["ConnectionTimeout"] = 110.0,
                            ["TryWebSockets"] = false,
                            // The client accepts only its own protocol version back.
                            ["ProtocolVersion"] = (string)query["clientProtocol"] ?? "1.5",
                            ["TransportConnectTimeout"] = 5.0,
                            ["LongPollDelay"] = 0.0
                        });
                        return;
                    }
                case "ping":
                    await Json(ctx, new JObject { ["Response"] = "pong" });
                    return;
            }

            if ((string)query["transport"] != "longPolling")
            {
                ctx.Response.StatusCode = StatusCodes.Status400BadRequest;
                await ctx.Response.WriteAsync("Only the longPolling transport is served.");
                return;
            }

            var connection = Find(ctx);
            switch (action)
            {
                case "connect":
                    // The first request of longPolling: answered at once with the init flag.
                    await Json(ctx, new JObject { ["C"] = "0", ["S"] = 1, ["M"] = new JArray() });
                    return;
                case "start":
                    await Json(ctx, new JObject { ["Response"] = "started" });
                    return;
                case "poll":
                case "reconnect":
                    await Poll(ctx, connection);
                    return;
                case "send":
                    {
                        // The client posts "data=<invocation>" without a form content type.
                        var body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
                        var invocation = JObject.Parse((string)QueryHelpers.ParseQuery(body)["data"]);
                        var reply = new JObject { ["I"] = invocation["I"] };
                        try
                        {
                            Invoke(connection, (string)invocation["M"], (JArray)invocation["A"] ?? new JArray());
                        }
                        catch (Exception ex)
                        {
                            reply["E"] = ex.Message;
                        }
                        await Json(ctx, reply);
                        return;
                    }
                case "abort":
                    connections.TryRemove(connection.Id, out _);
                    lock (connection)
                    {
                        connection.Waiter.TrySetResult(false);
                    }
                    ctx.Response.StatusCode = StatusCodes.Status200OK;
                    return;
            }
            ctx.Response.StatusCode = StatusCodes.Status404NotFound;
        }

        static async Task Poll(HttpContext ctx, Connection connection)
        {
            long.TryParse((string)ctx.Request.Query["messageId"], out var seen);
            Task waiter;
            lock (connection)
            {
                connection.Polls++;
                connection.LastSeen = DateTime.UtcNow;
                connection.Pending.RemoveAll(m => m.Key <= seen);
                if (connection.Pending.Count == 0 && connection.Waiter.Task.IsCompleted)
                {
                    connection.Waiter = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                }
                waiter = connection.Waiter.Task;
            }
            try
            {
                await Task.WhenAny(waiter, Task.Delay(PollWait, ctx.RequestAborted));
            }
            catch (OperationCanceledException)
            {
            }
            JArray messages;
            string cursor;
            lock (connection)
            {
                connection.Polls--;
                connection.LastSeen = DateTime.UtcNow;
                messages = new JArray(connection.Pending.Select(m => m.Value));
                cursor = Cursor(connection, seen);
            }
            if (ctx.RequestAborted.IsCancellationRequested)
            {
                return;
            }
            await Json(ctx, new JObject { ["C"] = cursor, ["M"] = messages });
        }

        static string Cursor(Connection connection, long seen)
        {
            lock (connection)
            {
                return (connection.Pending.Count == 0 ? seen : connection.Pending[connection.Pending.Count - 1].Key).ToString();
            }
        }

        static void Invoke(Connection connection, string method, JArray args)
        {
            switch (method.ToLowerInvariant())
            {
                case "typing":
                    {
                        if (connection.User == null)
                        {
                            return;
                        }
                        int chatId = (int)args[0], state = (int)args[1];
                        int sendTo = args.Count > 2 ? (int)args[2] : -1;
                        var to = sendTo > 0 ? new[] { sendTo } : UsersOfChat(chatId);
                        Send(to.Where(u => u != connection.User.Value), "typing", connection.User.Value, chatId, state);
                        return;
                    }
                case "qrlogin":
                    {
                        var code = (string)args[0];
                        if (connection.User == null)
                        {
                            throw new InvalidOperationException("Unknown user.");
                        }
                        WebSessions[code] = connection.User.Value;
                        Console.WriteLine($"[web] session {code} logged in as user {connection.User.Value}");
                        return;
                    }
            }
            throw new InvalidOperationException("'" + method + "' is not a method of " + HubName + ".");
        }

        /// <summary>The connection named by the request's token; after a server restart the
        /// client's token is unknown, so it is taken up again as a new connection.</summary>
        static Connection Find(HttpContext ctx)
        {
            var id = (string)ctx.Request.Query["connectionToken"] ?? "";
            var connection = connections.GetOrAdd(id, key => new Connection { Id = key });
            connection.User = UserOf(ctx) ?? connection.User;
            connection.LastSeen = DateTime.UtcNow;
            return connection;
        }

        static int? UserOf(HttpContext ctx)
        {
            var token = (string)ctx.Request.Query["token"];
            return string.IsNullOrEmpty(token) ? null : UserOfToken(token);
        }

        static void Sweep()
        {
            foreach (var connection in connections.Values)
            {
                lock (connection)
                {
                    if (connection.Polls == 0 && DateTime.UtcNow - connection.LastSeen > GoneAfter)
                    {
                        connections.TryRemove(connection.Id, out _);
                    }
                }
            }
        }

        static Task Json(HttpContext ctx, JToken body)
        {
            ctx.Response.ContentType = "application/json; charset=UTF-8";
            return ctx.Response.WriteAsync(body.ToString(Formatting.None));
        }
    }
}
