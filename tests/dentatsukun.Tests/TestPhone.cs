// Test helper: the stand-in phone (stubs/Phone) as the tests drive it, on a data folder of the
// tests' own. Every test that drives the phone goes in the "phone" collection: the phone, its
// main loop and AppConfig are one per process.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using dentatsukun.Datas;
using dentatsukun.Resx;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Phone;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace dentatsukun.Tests
{
    [CollectionDefinition("phone", DisableParallelization = true)]
    public class PhoneCollection
    {
    }

    static class TestPhone
    {
        static readonly string DataDir = Path.Combine(Path.GetTempPath(), "dentatsukun-tests-" + Environment.ProcessId);

        // IsolatedStorage fixes its root folder at its first use in a process, so the phone's
        // settings are applied when the test assembly loads, before any test runs.
        [ModuleInitializer]
        internal static void SetUp()
        {
            Environment.SetEnvironmentVariable("PHONE_DATA_DIR", DataDir);
            new StandInPhone();
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(DataDir, true);
        }

        /// <summary>A phone as after installing the app: empty data folder, no AppConfig loaded.</summary>
        public static StandInPhone Fresh()
        {
            foreach (var dir in Directory.GetDirectories(DataDir)) Directory.Delete(dir, true);
            foreach (var file in Directory.GetFiles(DataDir)) File.Delete(file);
            Directory.CreateDirectory(Path.Combine(DataDir, "Documents"));
            ResetConfig();
            return new StandInPhone();
        }

        /// <summary>
        /// The app's process as started again: the AppConfig singleton is dropped, so the next
        /// getInstance reads the stored files, and so are the server clients ApiClient keeps.
        /// </summary>
        public static void ResetConfig()
        {
            typeof(AppConfig).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, Activator.CreateInstance(typeof(AppConfig), true));
            ((IDictionary)typeof(ApiClient).GetField("_inctances", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        }

        /// <summary>Runs the step and returns what the device stand-in printed meanwhile ([browser] ..., [open file] ...).</summary>
        public static string Printed(Action step)
        {
            var console = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(printed);
            try { step(); } finally { Console.SetOut(console); }
            return printed.ToString();
        }

        /// <summary>The number of the first screen line of that kind ("Button") whose text contains the text.</summary>
        public static int Find(string screen, string kind, string text)
        {
            foreach (Match line in Regex.Matches(screen, @"^\[(\d+)\]\*? (\w+): (.*)$", RegexOptions.Multiline))
            {
                if (line.Groups[2].Value == kind && line.Groups[3].Value.Contains(text)) return int.Parse(line.Groups[1].Value);
            }
            throw new Xunit.Sdk.XunitException($"no {kind} \"{text}\" on the screen:\n{screen}");
        }
    }

    /// <summary>
    /// The stand-in server started in-process with the README's sample data, and a fresh phone on
    /// which the user has registered an account of it through LoginPage, the scanner and
    /// InitialSettingPage, so that it shows HomePage.
    /// </summary>
    sealed class AppSession : IDisposable
    {
        public readonly WebApplication Server = global::Server.ServerApp.Start(Path.Combine(AppContext.BaseDirectory, "sample-data.json"), 0);
        public readonly global::Server.Store Store;
        public readonly StandInPhone Phone = TestPhone.Fresh();
        public string Screen;

        public AppSession(string uid = "u1234567", string password = "1234", string relation = "母")
        {
            Store = Server.Services.GetRequiredService<global::Server.Store>();
            Screen = Phone.Start();
            Register(uid, password, relation);
        }

        /// <summary>Registers the account from the login page that the phone shows.</summary>
        public void Register(string uid, string password, string relation)
        {
            Scan(uid);
            Type("Entry", AppResources.Input_Initial_Password, password);
            Screen = Phone.Pick(TestPhone.Find(Screen, "Picker", ""), relation);
            Tap("Button", AppResources.Regist);
        }

        /// <summary>Taps Login on the login page and gives the scanner the account's registration text.</summary>
        public string Scan(string uid)
        {
            Tap("Button", AppResources.Login);
            return Type("Entry", "QR code", "{\"access_regserver\":{\"server_address\":\"" + Store.BaseAddress + "\",\"uid\":\"" + uid + "\",\"did\":\"\"}}");
        }

        public string Tap(string kind, string text) => Screen = Phone.Tap(TestPhone.Find(Screen, kind, text));

        public string Type(string kind, string text, string typed) => Screen = Phone.Type(TestPhone.Find(Screen, kind, text), typed);

        public string Answer(string button) => Screen = Phone.Answer(button);

        /// <summary>Taps the line of that kind whose whole text is the text (a calendar day may carry its mark after it).</summary>
        public string TapExactly(string kind, string text)
        {
            var line = Regex.Match(Screen, $@"^\[(\d+)\]\* {kind}: {Regex.Escape(text)}( \[.*)?$", RegexOptions.Multiline);
            Assert.True(line.Success, $"no {kind} \"{text}\" on the screen:\n{Screen}");
            return Screen = Phone.Tap(int.Parse(line.Groups[1].Value));
        }

        /// <summary>The app started again on the same phone.</summary>
        public string Restart()
        {
            TestPhone.ResetConfig();
            return Screen = Phone.Start();
        }

        public void Dispose() => Server.DisposeAsync().AsTask().Wait();
    }
}
