/*
 * Test harness that gives each Converter its own temporary folder with Media and Settings
 * subfolders and copies of the built exe, its config and the dlls, starts the program there under
 * mono, and polls for the PNGs and log lines it writes. Static helpers build text boxes the way
 * the editor stores them and wrap them as base64 BinaryFormatter data, alone or after INI sections
 * between marker lines. Dispose kills a still running process before deleting the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using GarlaFen;
using Xunit;

// libgdiplus and fontconfig are not safe to use from several test threads at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarlaFen.Tests
{
    /// <summary>
    /// A user's folder with GarlaFen.exe in it, started with mono, and the files it reads and writes.
    /// </summary>
    public sealed class Converter : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps each run's files apart from every other run's.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "garlafen-" + Guid.NewGuid().ToString("N"));
        private Process objProcess;

        public Converter()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "Media"));
            Directory.CreateDirectory(Path.Combine(Folder, "Settings"));
            string strBin = AppDomain.CurrentDomain.BaseDirectory;
            // The exe* pattern also copies GarlaFen.exe.config, which the jobs fixture edits after
            // construction.
            foreach (string strFile in Directory.GetFiles(strBin, "GarlaFen.exe*").Concat(Directory.GetFiles(strBin, "*.dll")))
            {
                File.Copy(strFile, Path.Combine(Folder, Path.GetFileName(strFile)));
            }
        }

        public string Log
        {
            // Empty until the program first logs, so Contains checks fail instead of throwing.
            get { return File.Exists(Path.Combine(Folder, "GarlaFen.log")) ? File.ReadAllText(Path.Combine(Folder, "GarlaFen.log")) : string.Empty; }
        }

        public string Path2(string strName)
        {
            // Backslashes become slashes, so names written Windows-style still resolve on Unix.
            return Path.Combine(Folder, strName.Replace('\\', '/'));
        }

        public void Write(string strName, string strText)
        {
            File.WriteAllText(Path2(strName), strText);
        }

        public void Start(string strSeconds)
        {
            var objStart = new ProcessStartInfo("mono", "GarlaFen.exe " + strSeconds) { WorkingDirectory = Folder, UseShellExecute = false };
            // Makes mono resolve backslash paths and case mismatches in the file names the program
            // uses.
            objStart.EnvironmentVariables["MONO_IOMAP"] = "all";
            objProcess = Process.Start(objStart);
        }

        public bool WaitFor(Func<bool> blnDone, int intSeconds = 30)
        {
            // Checks, then sleeps 200 ms; at the limit it returns false rather than throwing, so
            // each caller picks its own failure message.
            for (var objWatch = Stopwatch.StartNew(); objWatch.Elapsed.TotalSeconds < intSeconds; Thread.Sleep(200))
            {
                if (blnDone())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The PNG, once written whole, read without holding the file.
        /// </summary>
        public Bitmap Png(string strName)
        {
            string strPath = Path2("Media/" + strName);
            Bitmap objPng = null;
            WaitFor(() =>
            {
                // Reading all bytes first and copying into a new Bitmap keeps no handle on the
                // file; a half-written PNG throws, is swallowed and tried again.
                try { using (var objStream = new MemoryStream(File.ReadAllBytes(strPath))) objPng = new Bitmap(Image.FromStream(objStream)); } catch (Exception) { }
                return objPng != null;
            });
            Assert.True(objPng != null, strName + " was not written; log: " + Log);
            return objPng;
        }

        public static bool HasColor(Bitmap objPng, Func<Color, bool> blnMatch)
        {
            // GetPixel over every pixel, column by column, stopping at the first match.
            for (int x = 0; x < objPng.Width; x++)
                for (int y = 0; y < objPng.Height; y++)
                    if (blnMatch(objPng.GetPixel(x, y))) return true;
            return false;
        }

        /// <summary>
        /// A text box as the editor writes it into .rtx and .var files.
        /// </summary>
        public static RichEdit50 Box(string strText, Rectangle objBounds)
        {
            // Black 20-point DejaVu Sans on a transparent background, so tests can find its text
            // as dark pixels.
            return new RichEdit50(true) { Text = strText, Bounds = objBounds, Font = new Font("DejaVu Sans", 20), ForeColor = Color.Black, BackColorTransparent = true };
        }

        public static string Blob(object objGraph)
        {
            using (var objStream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(objStream, objGraph);
                return Convert.ToBase64String(objStream.ToArray());
            }
        }

        public static string Embedded(string strSections, object objGraph)
        {
            // The blob sits on its own line between the two marker lines, each ended by CRLF.
            return strSections + "BORTBEMBED\r\n" + Blob(objGraph) + "\r\nEORTBEMBED\r\n";
        }

        public void Dispose()
        {
            // Waiting for exit releases the program's files before the recursive delete.
            if (objProcess != null && !objProcess.HasExited)
            {
                objProcess.Kill();
                objProcess.WaitForExit();
            }
            Directory.Delete(Folder, true);
        }
    }
}
