using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using Host;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using ralnelia.ViewModels.Base;
using ralnelia.Views;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ralnelia.Tests
{
    /// <summary>
    /// The back-end stand-in and, where the start command installed it, Azurite, each on a free
    /// loopback port with its data in a new folder; one for the whole test run.
    /// </summary>
    public sealed class Backend : IDisposable
    {
        readonly Process _server;
        readonly Process _azurite;
        readonly List<string> _output = new List<string>();
        readonly string _folder = Path.Combine(Path.GetTempPath(), "ralnelia-tests-" + Guid.NewGuid().ToString("N"));

        public Backend()
        {
            var root = FindRoot();
            var port = FreePort();
            Api = $"http://127.0.0.1:{port}/";
            _server = Start("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Server.dll")}\" --urls http://127.0.0.1:{port} --data \"{Path.Combine(_folder, "server")}\"", root);
            _server.OutputDataReceived += (sender, e) =>
            {
                lock (_output)
                {
                    _output.Add(e.Data);
                }
            };
            _server.BeginOutputReadLine();
            var azurite = Path.Combine(root, ".azurite", "node_modules", ".bin", "azurite-blob");
            if (File.Exists(azurite))
            {
                var blobPort = FreePort();
                _azurite = Start(azurite, $"--blobHost 127.0.0.1 --blobPort {blobPort} --location \"{Path.Combine(_folder, "azurite")}\" --silent --skipApiVersionCheck", root);
                Blob = "DefaultEndpointsProtocol=http;AccountName=devstoreaccount1;AccountKey=Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==;"
                    + $"BlobEndpoint=http://127.0.0.1:{blobPort}/devstoreaccount1;";
            }
            using var client = new HttpClient();
            for (var i = 0; i < 300; i++)
            {
                try
                {
                    client.GetAsync(Api + "api/User/GetServerSettings").Result.EnsureSuccessStatusCode();
                    return;
                }
                catch (AggregateException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("the back-end stand-in did not start");
        }

        public string Api { get; }

        /// <summary>Azurite's connection string, null when Azurite is not installed.</summary>
        public string Blob { get; }

        /// <summary>The back end's data file, saved after each write.</summary>
        public string Store => Path.Combine(_folder, "server", "store.json");

        /// <summary>The lines the back end has written to its console (the password reset links).</summary>
        public string[] Output
        {
            get
            {
                lock (_output)
                {
                    return _output.ToArray();
                }
            }
        }

        /// <summary>
        /// A phone with a new data folder (so nobody is signed in), started against this back end.
        /// </summary>
        public Phone NewPhone()
        {
            return NewPhone(Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// A phone on the data folder of that name: a second one on the same name is the first after a restart.
        /// </summary>
        public Phone NewPhone(string name)
        {
            return Phone.Start(new PhoneSettings { Api = Api, Blob = Blob, Data = Path.Combine(_folder, "phone-" + name) });
        }

        /// <summary>
        /// Registers a player with a complete profile straight at the back end; returns the email
        /// (the password is "secret1").
        /// </summary>
        public string NewPlayer(string firstName)
        {
            var email = firstName.ToLowerInvariant() + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            using var client = new HttpClient { BaseAddress = new Uri(Api + "api/User/") };
            Post(client, "RegisterUser", new { email, password = "secret1" });
            using var player = As(email, out _);
            Post(player, "PersonUpSert", new { FirstName = firstName, LastName = "Tester", PlayingStatus = "College", UserType = "Player" });
            return email;
        }

        /// <summary>A new phone on which the player has signed in through the login page.</summary>
        public Phone SignedIn(string email)
        {
            var phone = NewPhone();
            phone.Send($"type \"Email address\" {email}");
            phone.Send("type Password secret1");
            phone.Send("tap \"Sign In\"");
            return phone;
        }

        /// <summary>A client of the back end's api/User routes, signed in as the player.</summary>
        public HttpClient As(string email, out string userId)
        {
            var client = new HttpClient { BaseAddress = new Uri(Api + "api/User/") };
            var reply = JObject.Parse(Post(client, "ValidateUser", new { userName = email, password = "secret1" }));
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (string)reply["Token"]);
            userId = (string)reply["UserId"];
            return client;
        }

        public static string Post(HttpClient client, string route, object body)
        {
            var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return client.PostAsync(route, content).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Runs the action with the app's requests sent to a loopback port that nothing listens on.</summary>
        public void Unreachable(Action action)
        {
            var port = FreePort();
            GlobalSetting.Instance.BaseEndpoint = $"http://127.0.0.1:{port}/";
            try
            {
                action();
            }
            finally
            {
                GlobalSetting.Instance.BaseEndpoint = Api;
            }
        }

        /// <summary>Whether the view model of the page on top is busy.</summary>
        public static bool Busy(Phone phone)
        {
            return phone.Loop.Invoke(() =>
            {
                var main = Application.Current.MainPage;
                var navigation = (NavigationPage)(main is MainPage withMenu ? withMenu.Detail : main);
                return ((BaseViewModel)navigation.CurrentPage.BindingContext).IsBusy;
            });
        }

        /// <summary>The popup stacks (type names) that the action passed through.</summary>
        public static List<string> Popups(Action action)
        {
            var popups = new List<string>();
            void Record() => popups.Add(string.Join(",", PopupNavigation.Instance.PopupStack.Select(p => p.GetType().Name)));
            PopupNavigation.Changed += Record;
            try
            {
                action();
            }
            finally
            {
                PopupNavigation.Changed -= Record;
            }
            return popups;
        }

        public void Dispose()
        {
            foreach (var process in new[] { _server, _azurite })
            {
                if (process != null && !process.HasExited)
                {
                    process.Kill(true);
                }
            }
        }

        static Process Start(string file, string arguments, string folder)
        {
            return Process.Start(new ProcessStartInfo(file, arguments) { WorkingDirectory = folder, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false });
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static string FindRoot()
        {
            var folder = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "ralnelia.sln")))
            {
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            }
            return folder;
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<Backend>
    {
    }
}
