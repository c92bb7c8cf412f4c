// Stand-in for the app's back end: one route for each UserService and UpdateFeedService method the app calls.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ralnelia.Models;

namespace Server
{
    /// <summary>
    /// --urls URL (or ASPNETCORE_URLS), loopback only; --data DIR (or RALNELIA_SERVER_DATA), default this project's data/.
    /// Routes are api/{Service}/{Method}: GET with query parameters, POST with a JSON body; replies are JSON.
    /// </summary>
    public static class Program
    {
        private static WebApplication _app;
        private static Store _store;

        public static int Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            foreach (var url in (builder.Configuration["urls"] ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || !uri.IsLoopback)
                {
                    Console.Error.WriteLine($"Not a loopback URL: {url}");
                    return 1;
                }
            }
            var folder = builder.Configuration["data"] ?? Environment.GetEnvironmentVariable("RALNELIA_SERVER_DATA")
                ?? Path.Combine(typeof(Program).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "ProjectDir").Value, "data");
            _store = new Store(Path.GetFullPath(folder), Path.Combine(AppContext.BaseDirectory, "seed.json"));
            _app = builder.Build();
            MapUser();
            MapUpdateFeed();
            _app.MapGet("/files/{**path}", (string path) => ServeFile(path));
            _app.Run();
            return 0;
        }

        /// <summary>
        /// The parameters that the services post as small objects, named as the C# parameters.
        /// </summary>
        private class Args
        {
            public string UserName { get; set; }
            public string Password { get; set; }
            public string Email { get; set; }
            public string Image { get; set; }
            public string Extension { get; set; }
            public int PersonBallingExperieceId { get; set; }
            public long HighlightId { get; set; }
            public long ChallengeId { get; set; }
            public string BoostedBy { get; set; }
            public long HightlightId { get; set; }
            public long ChallengerId { get; set; }
            public string UserId { get; set; }
            public long MasterChallengeId { get; set; }
        }

        private static void MapUser()
        {
            Get("User", "GetServerSettings", (q, me) => _store.Settings, open: true);
            Post<SurveyItem>("User", "AddSurvey", (b, me) => _store.AddSurvey(me, b));
            Post<Args>("User", "ValidateUser", (b, me) => _store.SignIn(b.UserName, b.Password), open: true);
            Post<Args>("User", "RegisterUser", (b, me) => _store.Register(b.Email, b.Password), open: true);
            Post<Args>("User", "ForgotPassword", (b, me) => _store.ForgotPassword(b.Email, b.Password), open: true);
            _app.MapGet("/api/User/ResetPassword", (HttpContext context) =>
            {
                lock (_store)
                {
                    var reply = _store.ResetPassword(context.Request.Query["token"]);
                    _store.Save();
                    return Results.Text(reply);
                }
            });

            Get("User", "GetPerson", (q, me) => _store.GetPerson(Text(q, "userId") ?? me));
            Post<PersonItem>("User", "PersonUpSert", (b, me) => _store.PersonUpSert(me, b));
            Post<Args>("User", "PersonAvatarUpload", (b, me) => _store.PersonAvatarUpload(me, b.Image, b.Extension));
            Post<Args>("User", "PersonCardImageUpload", (b, me) => _store.PersonCardImageUpload(me, b.Image, b.Extension));
            Get("User", "GetLookupItems", (q, me) => _store.GetLookupItems(Text(q, "lookupType")), open: true);
            Post<PersonBallingExperienceItem>("User", "PersonBallingExperienceUpSert", (b, me) => _store.PersonBallingExperienceUpSert(me, b));
            Post<Args>("User", "PersonBallingExperienceDelete", (b, me) => _store.PersonBallingExperienceDelete(me, b.PersonBallingExperieceId));
            Get("User", "GetPersonBallingExperiences", (q, me) => _store.GetPersonBallingExperiences(Text(q, "mateUserId") ?? me));
            Get("User", "GetPersonBallingExperience", (q, me) => _store.GetPersonBallingExperience(Number(q, "personBallingExperienceId")));
            Post<NotifyAdminItem>("User", "SendEmailToAdmin", (b, me) => _store.SendEmailToAdmin(me, b));

            Get("User", "SearchRalneliaMates", (q, me) => Mates(q, me, "all"));
            Get("User", "GetPersonFollowers", (q, me) => Mates(q, me, "followers"));
            Get("User", "GetPersonFollowing", (q, me) => Mates(q, me, "following"));
            Post<RalneliaMateItem>("User", "AddRalneliaMate", (b, me) => _store.AddRalneliaMate(me, b.MateUserId));
            Post<RalneliaMateItem>("User", "RemoveRalneliaMate", (b, me) => _store.RemoveRalneliaMate(me, b.MateUserId));

            Get("User", "GetPersonHighlight", (q, me) => _store.GetPersonHighlight(Text(q, "mateUserId") ?? me, (int)Number(q, "pageSize"), (int)Number(q, "pageIndex")));
            Post<PersonHighlightItem>("User", "PersonHighlightUpSert", (b, me) => _store.PersonHighlightUpSert(me, b));
            Post<Args>("User", "PersonHighlightDelete", (b, me) => _store.PersonHighlightDelete(me, b.HighlightId));
            Post<PersonHighlightItem>("User", "PersonValidateHighlight", (b, me) => _store.PersonValidateHighlight(me));
            Post<PersonHighlightItem>("User", "PersonValidateChallenge", (b, me) => _store.PersonValidateChallenge(me, b));
            Post<PersonHighlightItem>("User", "PersonAcceptChallenge", (b, me) => _store.PersonAcceptChallenge(me, b));
            Post<PersonHighlightItem>("User", "PersonAcceptChallengeExisting", (b, me) => _store.PersonAcceptChallengeExisting(me, b));
            Post<Args>("User", "PersonBoostChallenge", (b, me) => _store.PersonBoostChallenge(me, b.ChallengeId));
            Post<Args>("User", "PersonVoteChallenge", (b, me) => _store.PersonVoteChallenge(me, b.ChallengeId, b.HightlightId, b.ChallengerId));
            Post<PersonHighlightItem>("User", "JoinMasterChallengeNew", (b, me) => _store.JoinMasterChallengeNew(me, b));
            Post<PersonHighlightItem>("User", "JoinMasterChallengeExisting", (b, me) => _store.JoinMasterChallengeExisting(me, b));
            Post<Args>("User", "MasterVoteChallenge", (b, me) => _store.MasterVoteChallenge(me, b.ChallengeId, b.MasterChallengeId));
        }

        private static void MapUpdateFeed()
        {
            Get("UpdateFeed", "GetUpdateFeedItems", (q, me) => Feed(q, me, "all"));
            Get("UpdateFeed", "GetMyUpdateFeedItems", (q, me) => Feed(q, me, "my"));
            Get("UpdateFeed", "GetMyMateUpdateFeedItems", (q, me) => Feed(q, me, "mates"));
            Get("UpdateFeed", "GetMasterChallengerItems", (q, me) => _store.GetMasterChallengerItems(Number(q, "masterChallengeId"), (int)Number(q, "pageSize"), (int)Number(q, "pageIndex"), Text(q, "keyword")));
            Post<CommentItem>("UpdateFeed", "AddComment", (b, me) => _store.AddComment(me, b));
            Get("UpdateFeed", "GetComments", (q, me) => _store.GetComments(Number(q, "updateId"), (int)Number(q, "pageSize"), (int)Number(q, "pageIndex")));
            Post<CommentItem>("UpdateFeed", "AddMasterComment", (b, me) => _store.AddMasterComment(me, b));
            Get("UpdateFeed", "GetMasterComments", (q, me) => _store.GetMasterComments(Number(q, "masterChallengeId"), (int)Number(q, "pageSize"), (int)Number(q, "pageIndex")));
        }

        private static object Mates(IQueryCollection q, string me, string list)
        {
            return _store.Mates(me, list, (int)Number(q, "pageSize"), (int)Number(q, "pageIndex"), Text(q, "keyword"), Text(q, "filterBy"));
        }

        private static object Feed(IQueryCollection q, string me, string scope)
        {
            return _store.GetUpdateFeedItems(me, scope, Text(q, "updateType"), (int)Number(q, "pageSize"), (int)Number(q, "pageIndex"), Text(q, "keyword"));
        }

        /// <summary>
        /// A query parameter, null when missing or empty.
        /// </summary>
        private static string Text(IQueryCollection q, string name)
        {
            var value = q[name].ToString();
            return value.Length == 0 ? null : value;
        }

        private static long Number(IQueryCollection q, string name)
        {
            return long.TryParse(q[name], out var value) ? value : 0;
        }

        private static void Get(string service, string method, Func<IQueryCollection, string, object> handler, bool open = false)
        {
            _app.MapGet($"/api/{service}/{method}", (HttpContext context) => Answer(context, open, false, me => handler(context.Request.Query, me)));
        }

        private static void Post<T>(string service, string method, Func<T, string, object> handler, bool open = false)
        {
            _app.MapPost($"/api/{service}/{method}", async (HttpContext context) =>
            {
                using var reader = new StreamReader(context.Request.Body);
                var body = JsonConvert.DeserializeObject<T>(await reader.ReadToEndAsync());
                return Answer(context, open, true, me => handler(body, me));
            });
        }

        /// <summary>
        /// Runs a route under the store's lock as the bearer token's user (401 when the route needs one and there is none),
        /// saves after a write, and answers JSON.
        /// </summary>
        private static IResult Answer(HttpContext context, bool open, bool write, Func<string, object> handler)
        {
            lock (_store)
            {
                var request = context.Request;
                _store.BaseUrl = $"{request.Scheme}://{request.Host}{request.PathBase}/";
                var me = _store.UserOf(request.Headers.Authorization.ToString());
                if (me == null && !open)
                {
                    return Results.Content(JsonConvert.SerializeObject("Please sign in."), "application/json", statusCode: StatusCodes.Status401Unauthorized);
                }
                var reply = handler(me);
                if (write)
                {
                    _store.Save();
                }
                return Results.Content(JsonConvert.SerializeObject(reply), "application/json");
            }
        }

        /// <summary>
        /// An uploaded image; "thumbnail" and empty segments are skipped, so a card's thumbnail URL and its full-size URL
        /// (the same one with "thumbnail" taken out) give the same file.
        /// </summary>
        private static IResult ServeFile(string path)
        {
            var segments = (path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries).Where(s => s != "thumbnail").ToArray();
            var file = Path.Combine(new[] { _store.Folder, "files" }.Concat(segments).ToArray());
            if (segments.Length == 0 || segments.Contains("..") || !File.Exists(file))
            {
                return Results.NotFound();
            }
            var types = new FileExtensionContentTypeProvider();
            return Results.File(file, types.TryGetContentType(file, out var type) ? type : "application/octet-stream");
        }
    }
}
