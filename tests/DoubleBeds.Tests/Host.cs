// Test helper: starts the mod as the host does (HostStart) in a fresh temp folder.
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DoubleBeds.Tests
{
    internal static class Host
    {
        public static string Root { get; private set; }

        public static Player Start(string player = "Ada")
        {
            Root = Path.Combine(Path.GetTempPath(), "doublebeds-tests", Guid.NewGuid().ToString("N"));
            return HostStart.Run(Root, player, typeof(DoubleBedsPlugin));
        }
    }
}
