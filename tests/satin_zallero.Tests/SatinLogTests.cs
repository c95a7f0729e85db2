/*
 * Checks satin_log from satin_support. Each writeLog call must add one line starting with a
 * yyyy-MM-dd HH:mm:ss timestamp. A second object on the same file must append rather than
 * truncate. A log whose folder is missing must throw DirectoryNotFoundException from its
 * constructor, and its finalizer must still run without ending the process.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using satin_support;
using Xunit;

namespace satin_zallero.Tests
{
    public class SatinLogTests : IDisposable
    {
        readonly string logFile = Path.Combine(Path.GetTempPath(), "satin_log_" + Guid.NewGuid().ToString("N") + ".txt");

        public void Dispose()
        {
            File.Delete(logFile);
        }

        // The object keeps the file open, so it is read back with FileShare.ReadWrite.
        string[] ReadLog()
        {
            using (StreamReader reader = new StreamReader(new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                // RemoveEmptyEntries drops the empty piece after the final newline, so one written
                // line reads back as one element.
                return reader.ReadToEnd().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        [Fact]
        public void WriteLogAddsTimestampedLine()
        {
            string timestamp = @"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2} ";

            new satin_log(logFile).writeLog("first line");
            string[] created = ReadLog();
            Assert.Single(created);
            Assert.Matches(timestamp + "first line$", created[0]);

            // The first object is never disposed. The second one opens the same file anyway, and
            // its line must come after the first line, which stays unchanged.
            new satin_log(logFile).writeLog("second line");
            string[] appended = ReadLog();
            Assert.Equal(2, appended.Length);
            Assert.Equal(created[0], appended[0]);
            Assert.Matches(timestamp + "second line$", appended[1]);
        }

        /// <summary>
        /// Because this method is not inlined, no reference to the half-built log outlives this
        /// frame, so the later GC.Collect can finalize it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void OpenLogInMissingFolder()
        {
            Assert.Throws<DirectoryNotFoundException>(() => new satin_log(Path.Combine(Path.GetTempPath(), "satin_missing_" + Guid.NewGuid().ToString("N"), "log.txt")));
        }

        // A log that failed to open is finalized without taking the process down.
        [Fact]
        public void FinalizesLogThatFailedToOpen()
        {
            OpenLogInMissingFolder();
            // The collection is forced and the test waits for pending finalizers, so the finalizer
            // runs during this test. An exception on the finalizer thread would end the test
            // process.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
