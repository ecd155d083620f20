using System;
using System.IO;
using PelreLia.App.Config;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelreLia.Tests {
    /// <summary>
    /// One data folder for the whole run: Settings is a process-wide singleton that reads
    /// DataPath once.
    /// </summary>
    internal static class TestData {
        public static readonly string Dir = Init();

        private static string Init() {
            string dir = Path.Combine(Path.GetTempPath(), "pelrelia-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Settings.DataPath = dir;
            return dir;
        }

        public static string Sub(string name) {
            string path = Path.Combine(Dir, name);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
