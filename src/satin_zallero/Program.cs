// This .net 4.6.1 console application reads the zallero-scan, and writes the fields found in the particular zallero-scan to an output file.
// The calling parent process reads the output file.

using System;
using System.IO;
using System.Diagnostics;
using satin_support;
using ASRIL;
using System.Drawing;

namespace satin_zallero
{
    /// <summary>
    /// Program is the whole console tool. Main runs in fixed stages: parse arguments, open the log,
    /// log the command line, open the output file, run the scan, then write key=value lines and
    /// image files. Each stage has its own try/catch, so a failure is logged and the next stage
    /// still runs. A stage whose input is missing then fails in its turn.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Written into the log's first header line on every run, so each log entry can be matched
        /// to the build that produced it.
        /// </summary>
        public const string version = "V1.0.0.4";

        /// <summary>
        /// Main returns void, so the exit code does not signal success or failure. Results reach
        /// the calling process only through the output file, and through the Zallero-scan=FAIL line
        /// written when parsing or saving throws.
        /// </summary>
        static void Main(string[] args)
        {
            // These four strings start empty and stay empty when their argument is absent. Later
            // steps treat empty as "not given" through string.IsNullOrEmpty or
            // Directory.Exists("") being false.
            string outputFileName = "";
            string zalleroLogFile = "";
            string imageFolder = "";
            string Cpath = "";
            // The raw streams stay null if opening fails. That is why the final closes use ?. on
            // them.
            FileStream aLOG = null;
            FileStream aPIPE = null;

            // tw_LOG is set on both the success and the failure path of the log-opening block, so
            // it is never null after that block. tw_PIPE can stay null.
            TextWriter tw_LOG = null;
            TextWriter tw_PIPE = null;

            // Reused for every log line. Each write refreshes it, so the stamp shows when that
            // line was written.
            DateTime dtNow = DateTime.Now;

            // To hold all scend data
            ReaderInterface reader = null;
            // Stays null unless the scan call returns. Every field read below goes through
            // resultdata.Data.
            ReaderResult resultdata = null;

            try
            {
                // Arguments are read in order, so a repeated key such as two output= arguments
                // keeps the last one.
                foreach (string arg in args)
                {
                    // The whole argument is lowercased, value included. For example,
                    // output=C:\Out\Res.TXT gives the name c:\out\res.txt.
                    string lowerArg = arg.ToLower();
                    // Contains is used, not StartsWith, so the key can appear anywhere in the
                    // argument. The keys are tested in the order output=, path=, folder=, and only
                    // the first match is used.
                    if (lowerArg.Contains("output="))
                    {
                        // Only element 1 is kept, the text between the first and second '='. For
                        // example, output=c:\tmp\out.txt splits into "output" and
                        // "c:\tmp\out.txt". output= with nothing after it gives an empty name.
                        string[] splitArg = lowerArg.Split('=');
                        outputFileName = string.Copy(splitArg[1]);
                    }
                    else if (lowerArg.Contains("path="))
                    {
                        // Same split rule as output=. The value becomes Cpath, the base for both
                        // the log path and the image-folder fallback.
                        string[] inputArg = lowerArg.Split('=');
                        Cpath = string.Copy(inputArg[1]);
                        // The log always goes to a "log" subfolder of this path, e.g. path=c:\app
                        // gives c:\app\log\zallero-scan.txt. Cpath is also the parent of the
                        // image folder later.
                        zalleroLogFile = Path.Combine(Cpath, "log", "zallero-scan.txt");
                    }
                    else if (lowerArg.Contains("folder="))
                    {
                        // folder= is checked against the disk at parse time. The later image step
                        // checks it again.
                        string[] inputArg = lowerArg.Split('=');
                        imageFolder = string.Copy(inputArg[1]);
                        // A folder that does not exist is swapped for .\tmp here without creating
                        // it. If .\tmp is also missing, the image step later moves on to
                        // Cpath\tmp.
                        if (!Directory.Exists(imageFolder))
                        {
                            // Relative to the working directory, not to the executable's folder.
                            imageFolder = Path.Combine(".","tmp");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The log is not open yet, so argument errors can only go to the console.
                // Arguments parsed before the exception keep their values.
                Console.WriteLine("ERROR : Parse arguments - " + e.Message);
            }

            // Open the log file.
            // Verify the the log folder exists. Open the file in the bin\log folder !!!
            // If log file has been specified open/create the log file.
            try
            {
                // The log falls back in this order: <path>\log\zallero-scan.txt, then
                // .\log\zallero-scan.txt, then zallero-scan.txt in the working directory. No
                // folder is ever created. An existing file is appended to, otherwise a new one is
                // made. FileShare.ReadWrite lets other processes open the log while it is in use.
                if ((!string.IsNullOrEmpty(zalleroLogFile)))
                {
                    // For c:\app\log\zallero-scan.txt this gives c:\app\log, the folder tested
                    // next.
                    string sLogFolder = Path.GetDirectoryName(zalleroLogFile);
                    if (Directory.Exists(sLogFolder))
                    {
                        if ((File.Exists(zalleroLogFile)))
                        {
                            // Append mode requires write-only access, which is why this branch
                            // uses FileAccess.Write while the create branches use ReadWrite.
                            aLOG = new System.IO.FileStream(zalleroLogFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                        }
                        else
                        {
                            // FileMode.Create is used here even though File.Exists just returned
                            // false. It overwrites rather than throws if the file appears in
                            // between.
                            aLOG = new System.IO.FileStream(zalleroLogFile, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                        }
                    }
                    else
                    {
                        // Reached when path= was given but its log subfolder is missing.
                        sLogFolder = Path.Combine(".", "log");
                        if (Directory.Exists(sLogFolder))
                        {
                            string strLogFile = Path.Combine(sLogFolder, "zallero-scan.txt");
                            if (File.Exists(strLogFile))
                            {
                                aLOG = new System.IO.FileStream(strLogFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                            }
                            else
                            {
                                aLOG = new System.IO.FileStream(strLogFile, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                            }
                        }
                        else
                        {
                            string strLogFile = Path.Combine(".", "zallero-scan.txt");
                            if (File.Exists(strLogFile))
                            {
                                aLOG = new System.IO.FileStream(strLogFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                            }
                            else
                            {
                                aLOG = new System.IO.FileStream(strLogFile, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                                // The console message appears only when the log lands in the
                                // working directory and the file is new. Appending to an existing
                                // fallback file prints nothing.
                                Console.WriteLine("Log file Error. File created in : " + strLogFile);
                            }
                        }
                    }
                }
                else
                {
                    // Reached when no path= argument was given at all.
                    String strLogFile = Path.Combine(".","zallero-scan.txt");
                    if (File.Exists(strLogFile))
                    {
                        aLOG = new System.IO.FileStream(strLogFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    }
                    else
                    {
                        aLOG = new System.IO.FileStream(strLogFile, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                        Console.WriteLine("Log file Error. File created in : " + strLogFile);
                    }
                 }
                // Every later step writes through tw_LOG. If opening failed, the error goes only
                // to the console and tw_LOG writes nowhere.
                tw_LOG = new StreamWriter(aLOG);
            }
            catch (Exception e)
            {
                dtNow = DateTime.Now;
                // The console line names the configured log path, which may be empty when no path=
                // was passed. The message does not name the fallback path that failed.
                Console.WriteLine("{0} {1} :{2}", dtNow.ToString("yyyy-MM-dd HH\\:mm\\:ss"), zalleroLogFile, e.Message);
                tw_LOG = TextWriter.Null;
            }

            try
            {
                // Only the executable's file name starts the line. Each argument is appended after
                // a single space, so quotes around arguments with spaces are not kept.
                string commandLine = Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
                foreach (string arg in args)
                {
                    commandLine = commandLine + " " + arg;
                }
                dtNow = DateTime.Now;
                // This writes three kinds of header line, all with the same timestamp: version
                // plus command line, the full executable path, then each argument on its own line.
                tw_LOG.WriteLine("{0} {1} {2}", dtNow.ToString("yyyy-MM-dd HH\\:mm\\:ss"), version, commandLine);
                tw_LOG.WriteLine("{0} {1}", dtNow.ToString("yyyy-MM-dd HH\\:mm\\:ss"), Path.GetFullPath(Process.GetCurrentProcess().MainModule.FileName));
                foreach (string arg in args)
                    tw_LOG.WriteLine("{0} {1}", dtNow.ToString("yyyy-MM-dd HH\\:mm\\:ss"), arg);
            }
            catch (Exception e)
            {
                dtNow = DateTime.Now;
                // If a process query throws, the header may be partly written and the run
                // continues.
                tw_LOG.WriteLine("{0} {1}", dtNow.ToString("yyyy-MM-dd HH\\:mm\\:ss"), e.Message);
            }

            // Open the output pipe file.
            // The parent process is supposed to be able to read from this output file
            // Open the output pipe. The pipe is open as a stream
            try
            {
                // An explicit output= name is deleted first and then created with CreateNew, so
                // the file holds only this run's lines. FileStream(path, mode) shares the file for
                // reading only, so another process can read it while it is open.
                if (!string.IsNullOrEmpty(outputFileName))
                {
                    if (File.Exists(outputFileName)) File.Delete(outputFileName);
                    aPIPE = new FileStream(outputFileName, FileMode.CreateNew);
                }
                else
                {
                    // Without output=, results go to satin-zallero-output.txt in the working
                    // directory, and the log gets an "Unable to open" line with an empty name.
                    aPIPE = new FileStream("satin-zallero-output.txt", FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                    dtNow = DateTime.Now;
                    tw_LOG.WriteLine("{0} Unable to open :{1}", dtNow.ToString("yyyy-MM-dd HH\\:mm\\:ss"), outputFileName);
                }
                // StreamWriter buffers. Lines reach the file once the buffer fills and, at the
                // latest, at the Close at the end of Main. Nothing flushes earlier.
                tw_PIPE = new StreamWriter(aPIPE);
            }
            catch (Exception e)
            {
                dtNow = DateTime.Now;
                // If the output file cannot be opened, tw_PIPE stays null. The first field write
                // in the parsing block then throws, and the ?. on the FAIL line skips it, so the
                // caller gets no FAIL marker.
                tw_LOG.WriteLine("{0} {1}", dtNow.ToString("yyyy-MM-dd HH\\:mm\\:ss"), e.Message);
            }

            //*****
            // Extract data from the RFID zallero-scan
            //*****

            try
            {
                dtNow = DateTime.Now;
                // Logged before the reader is constructed, so a log ending here means construction
                // or scanning did not return.
                tw_LOG.WriteLine("{0} Starting zallero-scan", dtNow.ToString("yyyy-MM-dd HH\\:mm\\:ss"));
                // If the reader cannot be created or the scan throws, resultdata stays null. The
                // first field access below then throws, and the caller gets just a
                // Zallero-scan=FAIL line.
                reader = new ReaderInterface();
                // The three flags are passed as they stand. Every field read and image saved below
                // comes from this one result.
                resultdata = reader.Scan(false, true, true);
            }
            catch (Exception e)
            {
                dtNow = DateTime.Now;
                tw_LOG.WriteLine("{0} {1}", dtNow.ToString("yyyy-MM-dd HH\\:mm\\:ss"), e.Message);
            }

            // Fields and images share one try block, so an exception at any point stops all later
            // fields and images for this run.
            try
            {
                // Read each dcoument object.
                dtNow = DateTime.Now;
                // Each output line has the form Key=Value, with one line per field in a fixed
                // order. A field is written only when its value is non-empty, so absent keys mean
                // empty values, not errors.
                tw_LOG.WriteLine("{0} Parsing zallero-scan output", dtNow.ToString("yyyy-MM-dd HH\\:mm\\:ss"));
                if (!string.IsNullOrEmpty(resultdata.Data.FullName))
                    tw_PIPE.WriteLine("FullName=" + resultdata.Data.FullName);
                if (!string.IsNullOrEmpty(resultdata.Data.FirstName))
                    tw_PIPE.WriteLine("FirstName=" + resultdata.Data.FirstName);
                if (!string.IsNullOrEmpty(resultdata.Data.MiddleName))
                    tw_PIPE.WriteLine("MiddleName=" + resultdata.Data.MiddleName);
                if (!string.IsNullOrEmpty(resultdata.Data.LastName))
                    tw_PIPE.WriteLine("LastName=" + resultdata.Data.LastName);
                // Gender is written in whatever form its ToString produces.
                if (!string.IsNullOrEmpty(resultdata.Data.Gender.ToString()))
                    tw_PIPE.WriteLine("Gender=" + resultdata.Data.Gender.ToString());
                // A date counts as absent only when it equals DateTime.MinValue. BirthDate is
                // written as yyyy-MM-dd, for example 1990-03-07.
                if (!string.IsNullOrEmpty(resultdata.Data.BirthDate.ToString("yyyy-MM-dd")) && resultdata.Data.BirthDate != DateTime.MinValue)
                    tw_PIPE.WriteLine("BirthDate=" + resultdata.Data.BirthDate.ToString("yyyy-MM-dd"));
                if (!string.IsNullOrEmpty(resultdata.Data.IDNumber))
                    tw_PIPE.WriteLine("IDNumber=" + resultdata.Data.IDNumber);
                // ExpiryDate and IssueDate are concatenated without a format. They come out in the
                // current culture's default DateTime form with a time part, unlike BirthDate and
                // CalculatedIssueDate.
                if (!string.IsNullOrEmpty(resultdata.Data.ExpiryDate.ToString()) && resultdata.Data.ExpiryDate != DateTime.MinValue)
                    tw_PIPE.WriteLine("ExpiryDate=" + resultdata.Data.ExpiryDate);
                if (!string.IsNullOrEmpty(resultdata.Data.IssueDate.ToString()) && resultdata.Data.IssueDate != DateTime.MinValue)
                    tw_PIPE.WriteLine("IssueDate=" + resultdata.Data.IssueDate);
                if (!string.IsNullOrEmpty(resultdata.Data.Restrictions))
                    tw_PIPE.WriteLine("Restrictions=" + resultdata.Data.Restrictions);
                if (!string.IsNullOrEmpty(resultdata.Data.ISO_A3))
                    tw_PIPE.WriteLine("ISO_A3=" + resultdata.Data.ISO_A3);
                if (!string.IsNullOrEmpty(resultdata.Data.NationalityISO_A3))
                    tw_PIPE.WriteLine("NationalityISO_A3=" + resultdata.Data.NationalityISO_A3);
                if (!string.IsNullOrEmpty(resultdata.Data.Address))
                    tw_PIPE.WriteLine("Address=" + resultdata.Data.Address);
                if (!string.IsNullOrEmpty(resultdata.Data.City))
                    tw_PIPE.WriteLine("City=" + resultdata.Data.City);
                if (!string.IsNullOrEmpty(resultdata.Data.Zip))
                    tw_PIPE.WriteLine("Zip=" + resultdata.Data.Zip);
                if (!string.IsNullOrEmpty(resultdata.Data.County))
                    tw_PIPE.WriteLine("County=" + resultdata.Data.County);
                if (!string.IsNullOrEmpty(resultdata.Data.State))
                    tw_PIPE.WriteLine("State=" + resultdata.Data.State);
                // The value of PersonalNumber is written under the key LicenseNumber, so the key
                // and the property name differ.
                if (!string.IsNullOrEmpty(resultdata.Data.PersonalNumber))
                    tw_PIPE.WriteLine("LicenseNumber=" + resultdata.Data.PersonalNumber);
                if (!string.IsNullOrEmpty(resultdata.Data.PlaceOfBirth))
                    tw_PIPE.WriteLine("PlaceOfBirth=" + resultdata.Data.PlaceOfBirth);
                // Extended fields
                if (!string.IsNullOrEmpty(resultdata.Data.SocialSecurityNumber))
                    tw_PIPE.WriteLine("SocialSecurityNumber=" + resultdata.Data.SocialSecurityNumber);
                if (!string.IsNullOrEmpty(resultdata.Data.TaxNumber))
                    tw_PIPE.WriteLine("TaxNumber=" + resultdata.Data.TaxNumber);
                if (!string.IsNullOrEmpty(resultdata.Data.BloodGroup))
                    tw_PIPE.WriteLine("BloodGroup=" + resultdata.Data.BloodGroup);
                if (!string.IsNullOrEmpty(resultdata.Data.Categories))
                    tw_PIPE.WriteLine("Categories=" + resultdata.Data.Categories);
                if (!string.IsNullOrEmpty(resultdata.Data.Endorsements))
                    tw_PIPE.WriteLine("Endorsements=" + resultdata.Data.Endorsements);
                if (!string.IsNullOrEmpty(resultdata.Data.EyesColor))
                    tw_PIPE.WriteLine("EyesColor=" + resultdata.Data.EyesColor);
                if (!string.IsNullOrEmpty(resultdata.Data.MothersName))
                    tw_PIPE.WriteLine("MothersName=" + resultdata.Data.MothersName);
                if (!string.IsNullOrEmpty(resultdata.Data.FathersName))
                    tw_PIPE.WriteLine("FathersName=" + resultdata.Data.FathersName);
                if (!string.IsNullOrEmpty(resultdata.Data.HairColor))
                    tw_PIPE.WriteLine("HairColor=" + resultdata.Data.HairColor);
                if (!string.IsNullOrEmpty(resultdata.Data.Height))
                    tw_PIPE.WriteLine("Height=" + resultdata.Data.Height);
                if (!string.IsNullOrEmpty(resultdata.Data.Limitations))
                    tw_PIPE.WriteLine("Limitations=" + resultdata.Data.Limitations);
                if (!string.IsNullOrEmpty(resultdata.Data.MarriedStatus))
                    tw_PIPE.WriteLine("MarriedStatus=" + resultdata.Data.MarriedStatus);
                if (!string.IsNullOrEmpty(resultdata.Data.MembershipNumber))
                    tw_PIPE.WriteLine("MembershipNumber=" + resultdata.Data.MembershipNumber);
                if (!string.IsNullOrEmpty(resultdata.Data.Profession))
                    tw_PIPE.WriteLine("Profession=" + resultdata.Data.Profession);
                if (!string.IsNullOrEmpty(resultdata.Data.SurnameAtBirth))
                    tw_PIPE.WriteLine("SurnameAtBirth=" + resultdata.Data.SurnameAtBirth);
                if (!string.IsNullOrEmpty(resultdata.Data.Type))
                    tw_PIPE.WriteLine("Type=" + resultdata.Data.Type);
                if (!string.IsNullOrEmpty(resultdata.Data.Weight))
                    tw_PIPE.WriteLine("Weight=" + resultdata.Data.Weight);
                if (!string.IsNullOrEmpty(resultdata.Data.ISO_A2))
                    tw_PIPE.WriteLine("ISO_A2=" + resultdata.Data.ISO_A2);
                if (!string.IsNullOrEmpty(resultdata.Data.CountryName_EN))
                    tw_PIPE.WriteLine("CountryName_EN=" + resultdata.Data.CountryName_EN);
                if (!string.IsNullOrEmpty(resultdata.Data.CountryShort))
                    tw_PIPE.WriteLine("CountryShort=" + resultdata.Data.CountryShort);
                if (!string.IsNullOrEmpty(resultdata.Data.Country))
                    tw_PIPE.WriteLine("Country=" + resultdata.Data.Country);
                if (!string.IsNullOrEmpty(resultdata.Data.NationalityISO_A2))
                    tw_PIPE.WriteLine("NationalityISO_A2=" + resultdata.Data.NationalityISO_A2);
                if (!string.IsNullOrEmpty(resultdata.Data.NationalityShort))
                    tw_PIPE.WriteLine("NationalityShort=" + resultdata.Data.NationalityShort);
                if (!string.IsNullOrEmpty(resultdata.Data.Nationality))
                    tw_PIPE.WriteLine("Nationality=" + resultdata.Data.Nationality);
                if (!string.IsNullOrEmpty(resultdata.Data.Nationality_ENG))
                    tw_PIPE.WriteLine("Nationality_ENG=" + resultdata.Data.Nationality_ENG);
                if (!string.IsNullOrEmpty(resultdata.Data.YearOfBirth))
                    tw_PIPE.WriteLine("YearOfBirth=" + resultdata.Data.YearOfBirth);
                // Uses the same MinValue test and yyyy-MM-dd format as BirthDate.
                if (!string.IsNullOrEmpty(resultdata.Data.CalculatedIssueDate.ToString("yyyy-MM-dd")) && resultdata.Data.CalculatedIssueDate != DateTime.MinValue)
                    tw_PIPE.WriteLine("CalculatedIssueDate=" + resultdata.Data.CalculatedIssueDate.ToString("yyyy-MM-dd"));
                // The three MRZ lines are written separately, each only when non-empty, so a
                // two-line zone yields only MRZ1 and MRZ2.
                if (!string.IsNullOrEmpty(resultdata.Data.MRZ1))
                    tw_PIPE.WriteLine("MRZ1=" + resultdata.Data.MRZ1);
                if (!string.IsNullOrEmpty(resultdata.Data.MRZ2))
                    tw_PIPE.WriteLine("MRZ2=" + resultdata.Data.MRZ2);
                if (!string.IsNullOrEmpty(resultdata.Data.MRZ3))
                    tw_PIPE.WriteLine("MRZ3=" + resultdata.Data.MRZ3);

                dtNow = DateTime.Now;
                // Image files go to imageFolder. Only their file names go into the output file, so
                // the caller must know which folder was used.
                tw_LOG.WriteLine("{0} Checking zallero-scan images", dtNow.ToString("yyyy-MM-dd HH\\:mm\\:ss"));
                string imageFileName = "";
                // Fallback order: the given folder if it exists, then Cpath\tmp if Cpath exists,
                // otherwise .\tmp. The chosen tmp folder is created when missing. For example,
                // with no folder= and path=c:\app present, images go to c:\app\tmp.
                if (!Directory.Exists(imageFolder))
                {
                    if (Directory.Exists(Cpath))
                    {
                        imageFolder = Path.Combine(Cpath, "tmp");
                        if (!Directory.Exists(imageFolder)) Directory.CreateDirectory(imageFolder);
                    }
                    else
                    {
                        imageFolder = Path.Combine(".", "tmp");
                        if (!Directory.Exists(imageFolder)) Directory.CreateDirectory(imageFolder);
                    }
                }
                // Each image is saved only when present. Its name is DocumentType, then a fixed
                // suffix, then a 14-digit yyyyMMddHHmmss stamp, then .png. The suffixes differ, so
                // images saved in the same second do not collide.
                if (resultdata.Data.ImageDocumentBack != null)
                {
                    // The stamp is taken separately for each image, so images from one scan can
                    // carry stamps a second apart.
                    imageFileName = Path.Combine(imageFolder, resultdata.Data.DocumentType + "Back" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".png");
                    resultdata.Data.ImageDocumentBack.Save(imageFileName);
                    // Each saved image adds one image-name= line, so the key repeats, once per
                    // image, in the order Back, Front, Face, Signature, IR, UV, then ImageFront
                    // and ImageBack.
                    tw_PIPE.WriteLine("image-name=" + Path.GetFileName(imageFileName));
                }
                if (resultdata.Data.ImageDocumentFront != null)
                {
                    imageFileName = Path.Combine(imageFolder, resultdata.Data.DocumentType + "Front" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".png");
                    resultdata.Data.ImageDocumentFront.Save(imageFileName);
                    tw_PIPE.WriteLine("image-name=" + Path.GetFileName(imageFileName));
                }
                if (resultdata.Data.ImageFace != null)
                {
                    imageFileName = Path.Combine(imageFolder, resultdata.Data.DocumentType + "Face" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".png");
                    resultdata.Data.ImageFace.Save(imageFileName);
                    tw_PIPE.WriteLine("image-name=" + Path.GetFileName(imageFileName));
                }
                if (resultdata.Data.ImageSignature != null)
                {
                    imageFileName = Path.Combine(imageFolder, resultdata.Data.DocumentType + "Signature" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".png");
                    resultdata.Data.ImageSignature.Save(imageFileName);
                    tw_PIPE.WriteLine("image-name=" + Path.GetFileName(imageFileName));
                }
                if (resultdata.Data.ImageDocumentIRFront != null)
                {
                    imageFileName = Path.Combine(imageFolder, resultdata.Data.DocumentType + "DocumentIRFront" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".png");
                    resultdata.Data.ImageDocumentIRFront.Save(imageFileName);
                    tw_PIPE.WriteLine("image-name=" + Path.GetFileName(imageFileName));
                }
                if (resultdata.Data.ImageDocumentIRBack != null)
                {
                    imageFileName = Path.Combine(imageFolder, resultdata.Data.DocumentType + "DocumentIRBack" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".png");
                    resultdata.Data.ImageDocumentIRBack.Save(imageFileName);
                    tw_PIPE.WriteLine("image-name=" + Path.GetFileName(imageFileName));
                }
                if (resultdata.Data.ImageDocumentUVFront != null)
                {
                    imageFileName = Path.Combine(imageFolder, resultdata.Data.DocumentType + "DocumentUVFront" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".png");
                    resultdata.Data.ImageDocumentUVFront.Save(imageFileName);
                    tw_PIPE.WriteLine("image-name=" + Path.GetFileName(imageFileName));
                }
                if (resultdata.Data.ImageDocumentUVBack != null)
                {
                    imageFileName = Path.Combine(imageFolder, resultdata.Data.DocumentType + "DocumentUVBack" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".png");
                    resultdata.Data.ImageDocumentUVBack.Save(imageFileName);
                    tw_PIPE.WriteLine("image-name=" + Path.GetFileName(imageFileName));
                }
                if (resultdata.Data.ImageFront != null)
                {
                    imageFileName = Path.Combine(imageFolder, resultdata.Data.DocumentType + "ImageFront" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".png");
                    resultdata.Data.ImageFront.Save(imageFileName);
                    tw_PIPE.WriteLine("image-name=" + Path.GetFileName(imageFileName));
                }
                if (resultdata.Data.ImageBack != null)
                {
                    imageFileName = Path.Combine(imageFolder, resultdata.Data.DocumentType + "ImageBack" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".png");
                    resultdata.Data.ImageBack.Save(imageFileName);
                    tw_PIPE.WriteLine("image-name=" + Path.GetFileName(imageFileName));
                }

                dtNow = DateTime.Now;
                // Logged only when every field and image step above has finished without an
                // exception.
                tw_LOG.WriteLine("{0} zallero-scan completed", dtNow.ToString("yyyy-MM-dd HH\\:mm\\:ss"));
            }
            catch (Exception e)
            {
                // A failure after the output file is open appends Zallero-scan=FAIL after any
                // field and image-name lines already written. The caller must look for that line
                // rather than for missing fields.
                dtNow = DateTime.Now;
                // The message follows "zallero-scan" with no separator, giving lines like "Error:
                // zallero-scanObject reference not set...".
                tw_LOG.WriteLine("{0} Error: zallero-scan{1}", dtNow.ToString("yyyy-MM-dd HH\\:mm\\:ss"), e.Message);
                tw_PIPE?.WriteLine("Zallero-scan=FAIL");
            }

            // Writers are closed before their streams. Closing a StreamWriter also closes its
            // stream, so the later stream closes act on already-closed streams.
            tw_PIPE?.Close();
            // tw_LOG needs no null check here because both branches of the log-opening block
            // assign it.
            tw_LOG.Close();
            // aPIPE and aLOG are null when opening failed, hence the ?. on each.
            aPIPE?.Close();
            aLOG?.Close();
        }
    }
}
