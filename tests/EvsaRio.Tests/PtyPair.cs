/*
 * Creates two linked pseudo-terminals with socat, which must be on the PATH, in a fresh temp
 * directory and exposes them as file paths A and B. The constructor returns only once both links
 * exist. Dispose kills socat and deletes the directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace EvsaRio.Tests
{
    /// <summary>
    /// Two joined serial ports, A and B, made by socat as a pty pair.
    /// </summary>
    public sealed class PtyPair : IDisposable
    {
        /// <summary>
        /// A GUID per instance keeps pairs made by tests running in parallel from sharing link
        /// paths.
        /// </summary>
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "evsario-" + Guid.NewGuid().ToString("N"));
        private readonly Process _socat;

        public PtyPair()
        {
            Directory.CreateDirectory(_directory);
            // raw and echo=0 make each end pass bytes through unchanged, without echoing them back
            // to the writer or translating line endings.
            _socat = Process.Start("socat", $"pty,raw,echo=0,link={A} pty,raw,echo=0,link={B}");
            var waited = Stopwatch.StartNew();
            // socat creates the links some time after it starts. Waiting for both, polling every
            // 20 ms for up to 10 s, ensures a port is never opened before it exists.
            while (!File.Exists(A) || !File.Exists(B))
            {
                if (waited.Elapsed > TimeSpan.FromSeconds(10))
                    throw new TimeoutException("socat made no pty pair");
                Thread.Sleep(20);
            }
        }

        public string A => Path.Combine(_directory, "a");
        public string B => Path.Combine(_directory, "b");

        public void Dispose()
        {
            // Waiting for socat to exit makes sure it is gone before the recursive delete removes
            // the links.
            _socat.Kill();
            _socat.WaitForExit();
            Directory.Delete(_directory, true);
        }
    }
}
