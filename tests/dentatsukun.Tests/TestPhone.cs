// Test helper: the stand-in phone (stubs/Phone) as the tests drive it, on a data folder of the
// tests' own. Every test that drives the phone goes in the "phone" collection: the phone, its
// main loop and AppConfig are one per process.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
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

        /// <summary>Drops the loaded AppConfig singleton, so the next getInstance reads the stored files.</summary>
        public static void ResetConfig() =>
            typeof(AppConfig).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, Activator.CreateInstance(typeof(AppConfig), true));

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
}
