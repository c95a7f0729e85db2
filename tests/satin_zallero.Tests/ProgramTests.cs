/*
 * Runs the built satin_zallero.exe under mono the way the parent process does, with the document
 * file the reader should see named by ASRIL_DOCUMENT, and then checks the files the program
 * leaves. Each test gets its own temporary work folder, created in the constructor and deleted in
 * Dispose. WriteDocument writes the document lines and puts a face image beside them. Run starts
 * the program and waits for it to exit. ReadLines reads files back from the work folder. The tests
 * judge the program only by these files: the output file, the log and saved images.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace satin_zallero.Tests
{
    /// <summary>
    /// Starts the built satin_zallero.exe under mono, as the parent process does, and reads the
    /// files it leaves.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        // The program lowercases its arguments, so the folder's path is kept in lower case.
        readonly string workFolder = Path.Combine(Path.GetTempPath(), "satin_zallero_" + Guid.NewGuid().ToString("N"));

        // bin/<configuration>/net10.0 of this project; the program is built in the same configuration.
        static readonly DirectoryInfo testBin = new DirectoryInfo(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory));
        /// <summary>
        /// Five parents up from net10.0 are the configuration folder, bin, satin_zallero.Tests,
        /// tests and then the repository root.
        /// </summary>
        static readonly string repoRoot = testBin.Parent.Parent.Parent.Parent.Parent.FullName;

        public ProgramTests()
        {
            Directory.CreateDirectory(workFolder);
        }

        public void Dispose()
        {
            Directory.Delete(workFolder, true);
        }

        /// <summary>
        /// Copies face.png into the work folder because the reader resolves an image value against
        /// the document file's own folder, so "ImageFace=face.png" finds it there.
        /// </summary>
        string WriteDocument(params string[] lines)
        {
            File.Copy(Path.Combine(repoRoot, "stubs", "ASRIL", "face.png"), Path.Combine(workFolder, "face.png"));
            string document = Path.Combine(workFolder, "document.txt");
            File.WriteAllLines(document, lines);
            return document;
        }

        void Run(string document, params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono") { WorkingDirectory = workFolder };
            // The configuration is taken from the test's own bin path. A Debug test build, for
            // example, runs src/satin_zallero/bin/Debug/net461/satin_zallero.exe.
            start.ArgumentList.Add(Path.Combine(repoRoot, "src", "satin_zallero", "bin", testBin.Parent.Name, "net461", "satin_zallero.exe"));
            foreach (string arg in args) start.ArgumentList.Add(arg);
            // Drops any inherited value first, so a null document really means the reader throws
            // "No document on the reader".
            start.Environment.Remove("ASRIL_DOCUMENT");
            if (document != null) start.Environment["ASRIL_DOCUMENT"] = document;
            using (Process process = Process.Start(start))
            {
                // The exit code is not checked. Only the files written matter.
                process.WaitForExit();
            }
        }

        /// <summary>
        /// The path segments are joined under the work folder, so ("app", "log", "x.txt") reads
        /// app/log/x.txt there.
        /// </summary>
        string[] ReadLines(params string[] path)
        {
            return File.ReadAllLines(Path.Combine(workFolder, Path.Combine(path)));
        }

        [Fact]
        public void WritesFieldsAndSavesImages()
        {
            // "MiddleName=" sets an empty string and ExpiryDate is never set. The test expects
            // neither field to show up in the output, while PersonalNumber is expected to come out
            // as LicenseNumber.
            string document = WriteDocument("FirstName=Anna", "MiddleName=", "PersonalNumber=D1234567", "BirthDate=1990-04-17",
                "DocumentType=DL", "ImageFace=face.png", "ImageSignature=face.png");
            Directory.CreateDirectory(Path.Combine(workFolder, "images"));

            Run(document, "output=" + Path.Combine(workFolder, "out.txt"), "folder=" + Path.Combine(workFolder, "images"));

            string[] output = ReadLines("out.txt");
            Assert.Contains("FirstName=Anna", output);
            Assert.Contains("LicenseNumber=D1234567", output);
            Assert.Contains("BirthDate=1990-04-17", output);
            Assert.DoesNotContain(output, line => line.StartsWith("MiddleName=") || line.StartsWith("ExpiryDate="));
            Assert.DoesNotContain("Zallero-scan=FAIL", output);
            string[] images = Directory.GetFiles(Path.Combine(workFolder, "images")).Select(Path.GetFileName).ToArray();
            foreach (string kind in new[] { "Face", "Signature" })
            {
                // An image name is the DocumentType "DL", then the image kind, then fourteen
                // digits and .png. Each kind must show up exactly once, both in the output and in
                // the folder.
                Regex name = new Regex("^DL" + kind + @"\d{14}\.png$");
                Assert.Single(output, line => line.StartsWith("image-name=") && name.IsMatch(line.Substring("image-name=".Length)));
                Assert.Single(images, image => name.IsMatch(image));
            }
        }

        [Fact]
        public void ReportsFailedScan()
        {
            // No document means the scan fails. The failure must appear in both the output file
            // and the default log in the working directory.
            Run(null, "output=" + Path.Combine(workFolder, "out.txt"));

            Assert.Contains("Zallero-scan=FAIL", ReadLines("out.txt"));
            Assert.Contains(ReadLines("zallero-scan.txt"), line => line.Contains("Error: zallero-scan"));
        }

        [Fact]
        public void FallsBackWithoutOutputAndImageFolder()
        {
            string document = WriteDocument("DocumentType=DL", "ImageFace=face.png");
            string appFolder = Path.Combine(workFolder, "app");
            Directory.CreateDirectory(Path.Combine(appFolder, "log"));
            string pathArg = "path=" + appFolder;
            string folderArg = "folder=" + Path.Combine(workFolder, "missing");

            // Twenty stale lines stand in the default output file. The run must replace them
            // rather than append to them.
            File.WriteAllLines(Path.Combine(workFolder, "satin-zallero-output.txt"), Enumerable.Repeat("Stale=line from an earlier run", 20));

            Run(document, pathArg, folderArg);

            // With path= given, the log goes under <path>/log. Because the image folder doesn't
            // exist, images are expected in <path>/tmp instead.
            string[] log = ReadLines("app", "log", "zallero-scan.txt");
            // The log must carry the program's version string and echo each argument at the end of
            // a line.
            Assert.Contains(log, line => line.Contains("V1.0.0.4"));
            Assert.Contains(log, line => line.EndsWith(" " + pathArg));
            Assert.Contains(log, line => line.EndsWith(" " + folderArg));
            string[] output = ReadLines("satin-zallero-output.txt");
            Assert.Contains(output, line => line.StartsWith("image-name=DLFace"));
            Assert.DoesNotContain("Stale=line from an earlier run", output);
            Assert.Single(Directory.GetFiles(Path.Combine(appFolder, "tmp"), "DLFace*.png"));
        }

        [Fact]
        public void RunsOnWhenLogOrOutputCannotBeOpened()
        {
            string document = WriteDocument("FirstName=Anna");

            // A folder in the log file's place: the log can't be opened, the scan still runs.
            Directory.CreateDirectory(Path.Combine(workFolder, "zallero-scan.txt"));
            Run(document, "output=" + Path.Combine(workFolder, "out.txt"));
            Assert.Contains("FirstName=Anna", ReadLines("out.txt"));
            Directory.Delete(Path.Combine(workFolder, "zallero-scan.txt"));

            // An output file in a missing folder: the run is still logged to its end.
            Run(document, "output=" + Path.Combine(workFolder, "missing", "out.txt"));
            Assert.Contains(ReadLines("zallero-scan.txt"), line => line.Contains("Error: zallero-scan"));
        }
    }
}
