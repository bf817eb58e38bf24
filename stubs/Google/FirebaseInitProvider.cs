// Stand-in for Firebase (Firebase.Provider.FirebaseInitProvider, with the Cloud Messaging client it starts): plays
// Firebase's part for the launched app. Created at process start as a content provider of the merged manifest, it
// finds the messaging service that the app declares ([Service] with an [IntentFilter] for
// com.google.firebase.MESSAGING_EVENT); then, off the main thread, it gives that service a device token once per
// install (OnNewToken; the token is kept in the app's data, so a relaunch keeps it and a fresh install gets a new
// one), and while the app runs it relays to the service (OnMessageReceived) the messages that the API stand-in has due
// for the token (GET {RENROREN_API}/test/push/{token}, polled; nothing is polled when RENROREN_API is not set). It
// sends no message of its own.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Firebase.Messaging;

namespace Firebase.Provider
{
    [ContentProvider(new[] { "com.google.firebase.firebaseinitprovider" })]
    public sealed class FirebaseInitProvider : ContentProvider
    {
        private const string MessagingEvent = "com.google.firebase.MESSAGING_EVENT";
        private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(200);

        public override bool OnCreate()
        {
            var serviceType = Device.AppAssembly.GetTypes().FirstOrDefault(type => typeof(FirebaseMessagingService).IsAssignableFrom(type)
                && type.GetCustomAttributes<IntentFilterAttribute>().Any(filter => filter.Actions.Contains(MessagingEvent)));
            if (serviceType == null)
            {
                return true;
            }

            var preferences = Context.GetSharedPreferences("com.google.android.gms.appid", FileCreationMode.Private);
            var token = preferences.GetString("token", null);
            var isNewToken = token == null;
            if (isNewToken)
            {
                token = Guid.NewGuid().ToString("N");
                preferences.Edit().PutString("token", token).Apply();
            }

            var application = Device.Application;
            var service = (FirebaseMessagingService)Activator.CreateInstance(serviceType);
            Task.Run(() => RunAsync(application, service, token, isNewToken));
            return true;
        }

        private static async Task RunAsync(Application application, FirebaseMessagingService service, string token, bool isNewToken)
        {
            if (isNewToken)
            {
                service.OnNewToken(token);
            }

            var api = Environment.GetEnvironmentVariable("RENROREN_API");
            if (string.IsNullOrEmpty(api))
            {
                return;
            }

            using (var client = new HttpClient { BaseAddress = new Uri(api) })
            {
                while (Device.Application == application)
                {
                    try
                    {
                        var due = JsonSerializer.Deserialize<List<Dictionary<string, string>>>(
                            await client.GetStringAsync("test/push/" + Uri.EscapeDataString(token)));
                        foreach (var data in due.TakeWhile(data => Device.Application == application))
                        {
                            service.OnMessageReceived(new RemoteMessage(data));
                        }
                    }
                    catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
                    {
                        // The API is not reachable now; Firebase keeps the messages and tries again.
                    }

                    await Task.Delay(PollInterval);
                }
            }
        }
    }
}
