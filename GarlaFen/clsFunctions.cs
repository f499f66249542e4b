namespace GarlaFen
{
    using System;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// The program's helpers: its log, file checks and conversions.
    /// </summary>
    public static class clsFunctions
    {
        private static string strLogFile = Application.StartupPath + "\\GarlaFen.log";

        /// <summary>
        /// Appends a time-stamped line to the log file beside the exe.
        /// </summary>
        public static void subSaveLog(string strMessage)
        {
            File.AppendAllText(strLogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + strMessage + Environment.NewLine);
        }

        /// <summary>
        /// True when the file can be opened for exclusive use.
        /// </summary>
        public static bool IsFileReady(string strFilename)
        {
            try
            {
                using (new FileStream(strFilename, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    return true;
                }
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Tells whether the file of that name with the other extension exists.
        /// </summary>
        public static bool blnOtherFileExists(string strFilename, string ext)
        {
            return File.Exists(Path.ChangeExtension(strFilename, ext));
        }

        public static decimal ToDecimal(this string strValue)
        {
            return Convert.ToDecimal(strValue);
        }
    }
}
