// Stand-in for the company backend the ObreRel app talks to (the real server is not part of the
// project). Started with: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
// State lives in memory; what a real server sends by SMS is printed on the console.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using ObreRelServer.SignalR;

namespace ObreRelServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var app = ServerHost.Create(args);
            app.Run();
        }
    }

    public static class ServerHost
    {
        /// <summary>Builds the web application (default address http://127.0.0.1:5080, --urls overrides).</summary>
        public static WebApplication Create(string[] args, Store store = null)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            store = store ?? new Store();

            app.MapMethods("/api/{**path}", new[] { "GET", "POST" }, (HttpContext ctx, string path) => Api.Handle(ctx, store, "api/" + path));
            app.MapGet("/Uploads/{**path}", (string path) =>
            {
                var file = store.GetFile("/" + path);
                return file == null ? Results.NotFound() : Results.File(file, Api.ContentType(path));
            });

            // The live channel (/signalr): who a token is, who is in a chat, and the pushes of chat messages.
            SignalRServer.UserOfToken = token => { lock (store.Lock) return store.UserByToken(token)?.Id; };
            SignalRServer.UsersOfChat = chatId => { lock (store.Lock) return store.Chats.FirstOrDefault(c => c.Id == chatId)?.Members.ToList() ?? new List<int>(); };
            Api.MessageAdded = (m, c) => SignalRServer.NewMessage(c.Members.Where(u => u != m.From).ToList(), Api.MessageRow(store, m));
            Api.MessageChanged = (m, c) => { if (m.Deleted) SignalRServer.MessageDeleted(c.Members.ToList(), Api.MessageRow(store, m)); };
            SignalRServer.Map(app);
            return app;
        }
    }
}
