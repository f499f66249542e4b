/*
 * Runs hidden behind a tray icon and turns files in the Media folder into PNG images. Each timer
 * tick and each change to Settings\Variables.txt runs one pass: subCreateMediaFileCollection fills
 * the shared cllMediaFileList from that file, then subCreateImageFiles looks for .var, .rtf and
 * .rtx files beside each listed .png name. Serialized RichEdit50 controls and RTF text are put in
 * cllRTB and drawn by subSaveImage, with #token# placeholders filled from Substitute.val. Weather,
 * RSS and finance .rtx files build segment controls into cllObjects, laid out left to right
 * through intStartingPoint, and subSaveWeatherImage or subSaveBitmap draws them.
 */
namespace GarlaFen
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Drawing.Drawing2D;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Diagnostics;
    using System.ComponentModel;
    using System.Collections;
    using System.Xml;
    using System.Xml.Linq;
    using System.Text.RegularExpressions;
    using System.Net;
    using GarlaFen.Properties;
    using System.Runtime.InteropServices;
    using DalreNor;

    public partial class frmMain : Form
    {

        public frmMain()
        {
            InitializeComponent();
            // Together with the designer's zero opacity and borderless style this keeps the window
            // from showing, so only the tray icon appears; pnlCanvas and the controls placed on it
            // are still used to size and measure text.
            this.Visible = false;
            ShowInTaskbar = false;

        }

        #region Instance Vars

        /// <summary>
        /// Timer period in milliseconds, shared statically. frmMain_Load sets it from the first
        /// command-line argument in seconds (30 gives 30000) or to 20000 when there is no argument,
        /// and RunClock_Tick copies it into RunClock.Interval after each pass.
        /// </summary>
        public static int intInterval;
        private bool blnStitch = false;
        private int intFilesToStitch = 0;
        /// <summary>
        /// Number of characters asked for in each StreamReader.Read call when DeSerializeRtx and
        /// DeSerializeVar pull a whole settings file into a StringBuilder.
        /// </summary>
        private const int ChunkSize = 1024;
        /// <summary>
        /// Crawltype used when parsing the xml data
        /// </summary>
        public enum CrawlType
        {
            /// <summary>
            /// Fallback kind: DeSerializeRtx picks RSSFeed, Weather or Finance only when the
            /// SETTINGS Type value matches exactly, letter case included, and Standard for anything
            /// else, including a missing key.
            /// </summary>
            Standard = 0,
            Weather = 1,
            RSSFeed = 2,
            Finance = 3
        };

        #region Collection Classes

        /// <summary>
        /// Names read from Variables.txt, keyed by their position so the keys run from 0 to Count -
        /// 1; subCreateImageFiles reads them back by that index. The list is refilled only when
        /// Variables.txt exists, so otherwise the previous pass's names are used again.
        /// </summary>
        public static clsCollection cllMediaFileList = new clsCollection();

        #endregion

        #region static files
        private static string strConfirmFile = Application.StartupPath + "\\Settings\\Confirm.txt";
        /// <summary>
        /// One media file name per line; subCreateMediaFileCollection rewrites it in lower case,
        /// and the FileSystemWatcher set up in frmMain_Load watches it.
        /// </summary>
        private static string strVariablesFile = Application.StartupPath + "\\Settings\\Variables.txt";
        /// <summary>
        /// Controls loaded for the current render. DeSerializeVar and DeSerializeRtx dispose its
        /// old contents and replace them, subSaveImage disposes each control it draws, and element
        /// 0 serves as the formatting template that subAddControl, subCreateRSSCrawl and
        /// subSaveWeatherImage read.
        /// </summary>
        private List<RichEdit50> cllRTB = new List<RichEdit50>();
        /// <summary>
        /// The bare list entry being processed, without the Media folder. It is used in error logs
        /// and, with .png removed, as the Substitute.val key for the #RSS Feed# token.
        /// </summary>
        private string strCurrentFilename = string.Empty;
        /// <summary>
        /// Last RSS text drawn for each output path; subSaveBitmap leaves the file as it is when
        /// the new feed text matches the stored text exactly.
        /// </summary>
        private Dictionary<string, string> cllLastRSSFeedText = new Dictionary<string, string>();
        /// <summary>
        /// Segments built by the weather, RSS and finance crawls, holding RichEdit50 and PictureBox
        /// instances. It is created in frmMain_Load, and DeSerializeRtx disposes and empties it
        /// after each crawl image is saved.
        /// </summary>
        public ArrayList cllObjects;

        /// <summary>
        /// Gets and sets the CrawlType used for converting the .svx file into an image file
        /// </summary>
        private CrawlType Type { get; set; }

        #endregion

        #region Folders
        private static string strSchedule = "";
        private static string strSchedulesFolder = Application.StartupPath + "\\Schedules";
        private static string strSetsFolder = Application.StartupPath + "\\Sets";
        /// <summary>
        /// Folder in which each name from Variables.txt is resolved; the entry news.png becomes
        /// Media\news.png under the startup path.
        /// </summary>
        private static string strMediaFolder = Path.Combine(Application.StartupPath, "Media");
        /// <summary>
        /// INI-style file read through IniFile. Its SUBSTITUTIONS section supplies the values for
        /// #token# placeholders and the RSS text keyed by file name.
        /// </summary>
        private static string strSubstituteValFile = Application.StartupPath + "\\Substitute.val";
        #endregion

        #region OutputFormViewProperties

        /// <summary>
        /// X position for the next crawl segment. Each crawl resets it to 2, and subAddControl
        /// moves it past each text box or icon it places.
        /// </summary>
        private int intStartingPoint = 2;
        /// <summary>
        /// Pixel size of the RSS text as measured by subCreateRSSCrawl. When Type is RSSFeed,
        /// subSaveBitmap uses these values for both the bitmap and the text box in place of the
        /// canvas size.
        /// </summary>
        private int RSSFeedWidth = 0;
        private int RSSFeedHeight = 0;

        #endregion

        #endregion

        #region Events

        /// <summary>
        /// Sets up the pass schedule and the settings watcher. No image work happens here; the
        /// first pass comes from the first timer tick.
        /// </summary>
        private void frmMain_Load(object sender, EventArgs e)
        {
            cllObjects = new ArrayList();
            // The 100 ms first interval makes the first pass run almost at once; RunClock_Tick
            // then switches the timer to intInterval.
            RunClock.Enabled = true;
            RunClock.Interval = 100;

            notifyIcon1.BalloonTipText = "Loading LorlaVan Converter...";
            notifyIcon1.ShowBalloonTip(10000);

            string[] sArgs = Environment.GetCommandLineArgs();
            if (sArgs.Count() > 1)
            {
                // A non-numeric argument makes Convert.ToInt32 throw here during Load, before the
                // watcher below is created.
                intInterval = 1000 * Convert.ToInt32(sArgs[1]);
                notifyIcon1.BalloonTipText = "LorlaVan Converter Timer: " + sArgs[1] + " secs";
                notifyIcon1.ShowBalloonTip(10000);               
            }
            else
            {
                // Default of 20000 ms, one pass every 20 seconds.
                intInterval = 10000 * 2;
            }

            string strSettingsFolder = Path.Combine(Application.StartupPath, "Settings");
            if (Directory.Exists(strSettingsFolder))
            {
                // The watcher reports only Variables.txt inside Settings and is added to
                // components, so the form's Dispose also disposes it. SynchronizingObject moves
                // Changed events onto the UI thread, which OnChanged needs because it resizes
                // pnlCanvas and creates controls. If the Settings folder is missing at load, only
                // the timer starts passes.
                FileSystemWatcher objWatcher = new FileSystemWatcher(strSettingsFolder, "Variables.txt");
                components.Add(objWatcher);
                objWatcher.SynchronizingObject = this;
                objWatcher.Changed += OnChanged;
                objWatcher.EnableRaisingEvents = true;
            }
           
        }
        
        /// <summary>
        /// Closing the form raises FormClosing, which hides the tray icon.
        /// </summary>
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Runs the same two steps as a timer tick, but outside the tick's logging try/catch. When
        /// subCreateMediaFileCollection writes Variables.txt in lower case, the file changes and
        /// can start one more pass; that pass finds no upper case and writes nothing.
        /// </summary>
        private void OnChanged(object source, FileSystemEventArgs e)
        {
            subCreateMediaFileCollection();
            subCreateImageFiles();
        }

        /// <summary>
        /// One processing pass; any exception is logged with its message and stack trace.
        /// </summary>
        private void RunClock_Tick(object sender, EventArgs e)
        {
            try
            {
                subCreateMediaFileCollection();
                subCreateImageFiles();
            }
            catch (Exception ex)
            {
                clsFunctions.subSaveLog("An error occurred in RunClock_Tick: " + ex.Message);
                clsFunctions.subSaveLog("The stack trace message: " + ex.StackTrace);
            }
            finally
            {
                // Runs whether the pass succeeds or fails, so after the first tick the 100 ms
                // start-up interval gives way to intInterval.
                RunClock.Interval = intInterval;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates the media file collection to be used to lookup a filename on the hard disk 
        /// to see if we should continue to process it or not, by matching it by name. 
        /// </summary>
        private void subCreateMediaFileCollection()
        {
            // When the file is missing nothing is cleared, so the image pass that follows uses the
            // names from the last successful read.
            if (File.Exists(strVariablesFile))
            {
                cllMediaFileList.Clear();
                bool blnFileReady = false;
                bool blnShouldWrite = false;
                string strFilename = "Dummy";

                // Polls clsFunctions.IsFileReady with no pause and no limit, so this thread blocks
                // until the file is reported ready.
                while (blnFileReady == false)
                {
                    blnFileReady = clsFunctions.IsFileReady(strVariablesFile);
                }

                using (StreamReader sr = new StreamReader(strVariablesFile))
                {

                    // Reads until ReadLine returns null; every line becomes an entry, a blank one
                    // included.
                    while (strFilename != null)
                    {
                        strFilename = sr.ReadLine();
                        if (strFilename != null)
                        {
                            // After one line with an upper-case letter has been seen, the later
                            // lines are not checked.
                            if (!blnShouldWrite)
                            {
                                blnShouldWrite = HasUpper(strFilename);
                            }

                            // Using the current Count as the key keeps the keys contiguous from 0,
                            // which matches the indexed loop in subCreateImageFiles.
                            cllMediaFileList.Add(cllMediaFileList.Count, strFilename);
                        }
                    }
                }

                // Rewrites the whole file with each entry in lower case, so News.PNG becomes
                // news.png. The list in memory keeps the original case, so this pass still looks
                // up the original names; later passes read the lower-case ones.
                if (blnShouldWrite)
                {
                    string strLowerCase = "";

                    // The file is opened again for writing, so readiness is polled again now that
                    // the reader above is closed.
                    blnFileReady = false;

                    if (File.Exists(strVariablesFile))
                    {
                        while (blnFileReady == false)
                        {
                            blnFileReady = clsFunctions.IsFileReady(strVariablesFile);
                        }
                    }

                    if (cllMediaFileList.Count > 0)
                    {
                        using (StreamWriter sw = new StreamWriter(strVariablesFile))
                        {
                            for (int i = 0; i < cllMediaFileList.Count; i++)
                            {
                                strLowerCase = cllMediaFileList[i];
                                sw.WriteLine(strLowerCase.ToLower());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when no character is upper case; an empty string gives true.
        /// </summary>
        private bool IsLower(string strValue)
        {
            for (int i = 0; i < strValue.Length; i++)
            {
                if (Char.IsUpper(strValue[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Stops at the first character that Char.IsUpper accepts, which covers any Unicode
        /// upper-case letter and not only A to Z; an empty string gives false.
        /// </summary>
        private bool HasUpper(string strValue)
        {
            foreach (char c in strValue)
            {
                if (Char.IsUpper(c))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// For each listed name, checks the sibling files in a fixed order. A .var file is rendered
        /// straight to the .png. Otherwise an .rtf file is converted, unless an .rtx file sits next
        /// to it. Then, on its own, an .rtx file is rendered. For Media\news.png with news.rtf and
        /// news.rtx, the .rtf step is skipped and only the .rtx rendering writes news.png.
        /// </summary>
        private void subCreateImageFiles()
        {
            string strFilename = "";
            string strRTFFilename = "";

            if (cllMediaFileList.Count > 0)
            {
                for (int i = 0; i < cllMediaFileList.Count; i++)
                {
                    strFilename = cllMediaFileList[i];
                    // Stored before the folder is added, so the field keeps the bare entry used
                    // for logging and for the #RSS Feed# lookup.
                    strCurrentFilename = strFilename;
                    strFilename = Path.Combine(strMediaFolder, strFilename);

                    if (clsFunctions.blnOtherFileExists(strFilename, ".var"))
                    {
                        DeSerializeVar(strFilename);
                        // DeSerializeVar has resized pnlCanvas and filled cllRTB, which
                        // subSaveImage reads. If the load threw, cllRTB is empty and the saved PNG
                        // has no text.
                        subSaveImage(strFilename);
                    }
                    else if (clsFunctions.blnOtherFileExists(strFilename, ".rtf"))
                    {
                        // The .rtf path comes from replacing text in the name, so the entry is
                        // expected to end in .png.
                        strRTFFilename = strFilename.Replace(".png", ".rtf");
                        if (!clsFunctions.blnOtherFileExists(strFilename, ".rtx"))
                        {
                            subConvertRTFText(strRTFFilename);
                        }
                    }

                    // Not chained to the checks above: when both a .var and an .rtx file exist,
                    // the .rtx rendering runs second and its output is the one left on disk.
                    if (clsFunctions.blnOtherFileExists(strFilename, ".rtx"))
                    {
                        DeSerializeRtx(strFilename);
                    }
                }
            }
        }

        /// <summary>
        /// Renders the single control DeSerializeRtx left at cllRTB[0]. Tokens are replaced inside
        /// the control, the control is sized to its text, and pnlCanvas is set to the same size so
        /// that subSaveImage makes a bitmap of exactly that size; the canvas size is restored
        /// afterwards. cllRTB must not be empty.
        /// </summary>
        private void subConvertRTXText(string strFilename)
        {
            RichEdit50 objRTB = cllRTB[0];

            // subConvertRTFVariables edits the control in place and returns it, so the cast gives
            // back the same instance.
            objRTB = (RichEdit50)subConvertRTFVariables(objRTB);

            Size finalSize = getCrawlSize(objRTB);

            objRTB.Width = finalSize.Width;
            objRTB.Height = finalSize.Height;

            Size objOrigSize = pnlCanvas.Size;

            pnlCanvas.Width = objRTB.Width;
            pnlCanvas.Height = objRTB.Height;
            // Selecting the first character makes subSaveImage take SelectionColor,
            // SelectionAlignment and SelectionFont from that character.
            objRTB.Select(0, 1);

            subSaveImage(strFilename);

            pnlCanvas.Width = objOrigSize.Width;
            pnlCanvas.Height = objOrigSize.Height;
        }

        /// <summary>
        /// Reads an .rtx file both as INI values and as raw text. A Standard file with no Location
        /// holds one base64 BinaryFormatter payload and is drawn through subConvertRTXText. Any
        /// other file carries its payload between the BORTBEMBED and EORTBEMBED markers and drives
        /// a weather, RSS or finance crawl, which uses the deserialized control only as a style
        /// template. Any exception, including a missing marker or bad base64, is logged under the
        /// list entry name.
        /// </summary>
        private void DeSerializeRtx(string strFilename)
        {
            try
            {              
                IniFile srtx = new IniFile(strFilename.Replace(".png",".rtx"));
                if (File.Exists(srtx.path))
                {
                    // Earlier controls are disposed before the new one is loaded, so the new
                    // template ends up at index 0.
                    if (cllRTB.Count > 0)
                    {
                        foreach (RichEdit50 objRTB in cllRTB)
                        {
                            objRTB.Dispose();
                        }
                        cllRTB.Clear();
                    }

                    string fileContent;
                    StringBuilder sb = new StringBuilder();
                    char[] chars = new char[ChunkSize];
                    // Starts at ChunkSize so the loop is entered; Read returns 0 at the end of the
                    // file, which ends the loop after appending nothing.
                    int bytesRead = ChunkSize;

                    using (var reader = new StreamReader(srtx.path))
                    {
                        while(bytesRead > 0)
                        {
                            bytesRead = reader.Read(chars, 0, ChunkSize);
                            sb.Append(chars, 0, bytesRead);
                         }

                        fileContent = sb.ToString();
                        RichEdit50 objRTB;
                        string strLocation = srtx.IniReadValue("PNLCANVAS", "Location");

                        string strMediaType = srtx.IniReadValue("SETTINGS", "Type");

                        switch (strMediaType)
                        {
                            case "RSSFeed":
                                Type = CrawlType.RSSFeed;
                                break;
                            case "Weather":
                                Type = CrawlType.Weather;
                                break;
                            case "Finance":
                                Type = CrawlType.Finance;
                                break;
                            default:
                                Type = CrawlType.Standard;
                                break;

                        }

                        // A Standard file without a PNLCANVAS Location takes the single-payload
                        // path. A Standard file that has a Location goes to the marker branch
                        // below, where no crawl method matches and only the cleanup runs.
                        if (string.IsNullOrEmpty(strLocation) && Type == CrawlType.Standard)
                        {
                            if (fileContent.Contains("Standard"))
                            {
                                //this is an old version with the binary at the end only,'Standard' is before the binary
                                fileContent = fileContent.Remove(0, fileContent.LastIndexOf("Standard\r\n") + "Standard\r\n".Length);
                            }
                            // Convert.FromBase64String skips white space such as a trailing line
                            // break, but any other non-base64 text left in the content throws
                            // FormatException.
                            byte[] b = Convert.FromBase64String(fileContent);

                            using (var streamseg = new MemoryStream(b))
                            {
                                var formatter = new BinaryFormatter();
                                // The binder maps the type names stored in the payload to types
                                // while the RichEdit50 is rebuilt.
                                formatter.Binder = new Version1ToVersion2DeserializationBinder();
                                objRTB = (RichEdit50)formatter.Deserialize(streamseg);

                                objRTB.SelectAll();
                                // Puts the control on pnlCanvas and into cllRTB, where
                                // subConvertRTXText expects it at index 0.
                                subAddRichEdit50(objRTB);

                            }

                            subConvertRTXText(strFilename);
                        }
                        else
                        {
                            // Takes the text from the start of BORTBEMBED up to, but not
                            // including, EORTBEMBED, then strips the opening marker, so
                            // ...BORTBEMBED<data>EORTBEMBED... yields <data>. If either marker is
                            // missing, IndexOf returns -1 and Substring throws into the catch
                            // below.
                            string strBinaryAtEnd = fileContent.Substring(fileContent.IndexOf("BORTBEMBED"), fileContent.IndexOf("EORTBEMBED") - fileContent.IndexOf("BORTBEMBED"));
                            strBinaryAtEnd = strBinaryAtEnd.Replace("BORTBEMBED", "");
                            strBinaryAtEnd = strBinaryAtEnd.Replace("EORTBEMBED", "");

                            byte[] bytes = Convert.FromBase64String(strBinaryAtEnd);
                            var streamBinaryAtEnd = new MemoryStream(bytes);
                            IFormatter binformatter = new BinaryFormatter();
                            binformatter.Binder = new Version1ToVersion2DeserializationBinder();

                            objRTB = (RichEdit50)binformatter.Deserialize(streamBinaryAtEnd);
                            // The template's text is replaced by the Location value. The crawl
                            // methods copy its RTF and formatting through subMatchProperties and
                            // then set their own text.
                            objRTB.Text = strLocation;

                            // Keeps the stored font when that family can be created by name;
                            // otherwise switches to Arial of the same size and style.
                            objRTB.Font = SetFontFinal(objRTB.Font.Name, objRTB.Font);

                            // Added to cllRTB but not placed on pnlCanvas, so the crawl methods
                            // find it at cllRTB[0] as their template.
                            cllRTB.Add(objRTB);
                            if (Type == CrawlType.Weather)
                            {
                                // Convert.ToBoolean accepts True or False in any letter case. An
                                // empty or other value throws FormatException, which the outer
                                // catch logs, and no image is written.
                                bool blnFahrenheit = Convert.ToBoolean(srtx.IniReadValue("PNLCANVAS", "Fahrenheit"));

                                // Fills cllObjects and pnlCanvas with segments, then draws them
                                // into the PNG.
                                subCreateWeatherCrawl(strLocation, blnFahrenheit);
                                subSaveWeatherImage(strFilename);
                            }
                            else if (Type == CrawlType.RSSFeed)
                            {
                                
                                bool blnTitle = Convert.ToBoolean(srtx.IniReadValue("RSSFEED", "Title"));
                                string strUrl = srtx.IniReadValue("RSSFEED", "Url");
                                string strTitleSeparator = srtx.IniReadValue("RSSFEED", "TitleSeparator");
                                bool blnDescription = Convert.ToBoolean(srtx.IniReadValue("RSSFEED", "Description"));
                                string strDescSeparator = srtx.IniReadValue("RSSFEED", "DescriptionSeparator");

                                // Builds one long text segment from the feed. subSaveBitmap draws
                                // it, or leaves the file as it is when the text matches the last
                                // text drawn for this path.
                                subCreateRSSCrawl(strUrl, blnTitle, strTitleSeparator, blnDescription, strDescSeparator);
                                subSaveBitmap(strFilename);
                            }
                            else if (Type == CrawlType.Finance)
                            {
                                string strUrl = srtx.IniReadValue("FINANCE", "Url");
                                // Each company adds a quote segment and, when its change is not
                                // zero, a coloured change segment; subSaveBitmap draws them at
                                // canvas size.
                                subCreateFinanceCrawl(strUrl, true);
                                subSaveBitmap(strFilename);
                            }

                            // Segments are disposed once the image is saved, which also takes them
                            // off pnlCanvas. Only entries whose exact type is RichEdit50 or
                            // PictureBox are disposed.
                            if (cllObjects.Count > 0)
                            {
                                foreach (object objDisp in cllObjects)
                                {
                                    if (objDisp.GetType() == typeof(RichEdit50))
                                    {
                                        RichEdit50 objRTB1 = objDisp as RichEdit50;
                                        objRTB1.Dispose();
                                    }
                                    else if (objDisp.GetType() == typeof(PictureBox))
                                    {
                                        PictureBox objPic = objDisp as PictureBox;
                                        objPic.Dispose();
                                    }
                                }
                                cllObjects.Clear();
                            }

                            streamBinaryAtEnd.Dispose();
                        }

                        objRTB.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // The log names the list entry, not the .rtx path.
                clsFunctions.subSaveLog("The following error occurred opening " + strCurrentFilename + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Loads a .var file: the canvas size, an optional zoom and, when RICHTEXTBOX QTY is
        /// positive, a base64 BinaryFormatter list of RichEdit50 controls between the BORTBEMBED
        /// and EORTBEMBED markers. The list replaces cllRTB, and each control is scaled back from
        /// its stored zoom and placed on pnlCanvas, ready for subSaveImage. The parameter holds the
        /// full path and hides the field of the same name inside this method.
        /// </summary>
        private void DeSerializeVar(string strCurrentFilename)
        {
            try
            {
                IniFile svar = new IniFile(strCurrentFilename.Replace(".png", ".var"));
                if (File.Exists(svar.path))
                {
                    // Width and Height must be integer text; a missing or non-numeric value throws
                    // and reaches the catch, which empties cllRTB.
                    pnlCanvas.Width = Convert.ToInt32(svar.IniReadValue("PNLCANVAS", "Width"));
                    pnlCanvas.Height = Convert.ToInt32(svar.IniReadValue("PNLCANVAS", "Height"));

                    // ZoomPercentage is a ratio, not a percent: an empty value means 1, and 1.5 is
                    // taken as 150 %.
                    double dZoom = string.IsNullOrEmpty(svar.IniReadValue("PNLCANVAS", "ZoomPercentage")) ? 1 : Convert.ToDouble(svar.IniReadValue("PNLCANVAS", "ZoomPercentage"));

                    // With a QTY of zero or less, only the canvas is resized, and cllRTB keeps its
                    // previous contents for the subSaveImage that follows.
                    if (Convert.ToInt32(svar.IniReadValue("RICHTEXTBOX", "QTY")) > 0)
                    {
                        List<RichEdit50> cllRTBAtEnd = new List<RichEdit50>();

                        char[] chars = new char[ChunkSize];

                        int bytesRead = ChunkSize;
                        string fileContent;

                        using (var reader = new StreamReader(svar.path))
                        {
                            StringBuilder sb = new StringBuilder();
                            while (bytesRead > 0)
                            {
                                bytesRead = reader.Read(chars, 0, ChunkSize);
                                sb.Append(chars, 0, bytesRead);
                            }

                            fileContent = sb.ToString();

                            string strBinaryAtEnd = fileContent.Substring(fileContent.IndexOf("BORTBEMBED"), fileContent.IndexOf("EORTBEMBED") - fileContent.IndexOf("BORTBEMBED"));
                            strBinaryAtEnd = strBinaryAtEnd.Replace("BORTBEMBED", "");
                            strBinaryAtEnd = strBinaryAtEnd.Replace("EORTBEMBED", "");

                            byte[] bytes = Convert.FromBase64String(strBinaryAtEnd);

                            using (var streamseg = new MemoryStream(bytes))
                            {
                                IFormatter binformatter = new BinaryFormatter();
                                binformatter.Binder = new Version1ToVersion2DeserializationBinder();

                                cllRTBAtEnd = (List<RichEdit50>)binformatter.Deserialize(streamseg);

                            }
                            // The old controls are disposed only after the new list has
                            // deserialized, so a bad payload leaves them in place until the catch
                            // clears the list.
                            if (cllRTB.Count > 0)
                            {
                                foreach (RichEdit50 objRTB in cllRTB)
                                {
                                    objRTB.Dispose();
                                }
                                cllRTB.Clear();
                            }

                            foreach (RichEdit50 objRTB in cllRTBAtEnd)
                            {
                                // Scale multiplies location and size by 100 / (zoom × 100). A zoom
                                // of 2 gives 0.5, which halves each control and undoes the zoom it
                                // was saved at.
                                objRTB.Scale((float)100 / (float)(dZoom * 100));
                                subAddRichEdit50(objRTB);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Clears without disposing. subCreateImageFiles still calls subSaveImage next,
                // which then writes an image with no text.
                cllRTB.Clear();
                clsFunctions.subSaveLog("The following error occurred opening " + strCurrentFilename + ": " + ex.Message);
            }
        }

        /// <summary>
        /// subSaveImage draws each cllRTB entry at its Left and Top, which are coordinates within
        /// pnlCanvas, so the control goes into both collections.
        /// </summary>
        private void subAddRichEdit50(RichEdit50 objRTB)
        {
            pnlCanvas.Controls.Add(objRTB);
            cllRTB.Add(objRTB);
            objRTB.Show();
        }

        /// <summary>
        /// Draws each control in cllRTB into a bitmap the size of pnlCanvas and writes it as PNG to
        /// strFilename. The text is drawn with GDI+ using the control's font, colours, alignment,
        /// gradient and effect, not captured from the control. Each drawn control and each empty
        /// one is disposed here, except gradient controls, which leave the loop early. cllRTB
        /// itself is not cleared, so callers reload it before the next render.
        /// </summary>
        private void subSaveImage(string strFilename)
        {
            Image img = new Bitmap(pnlCanvas.Width, pnlCanvas.Height);
            Bitmap bitmap = new Bitmap(img);
            if (img.HorizontalResolution > 0) // libgdiplus (Mono) gives a new bitmap no resolution
                bitmap.SetResolution(img.HorizontalResolution, img.VerticalResolution);

            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.DrawImage(img, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
                foreach (RichEdit50 objRTB in cllRTB)
                {
                    if (objRTB.Text.Length == 0)
                    {
                        objRTB.Dispose();
                        continue;
                    }

                    string strSavedText = objRTB.Text;

                    // The foreground colour is the selection colour, which depends on the current
                    // selection; the RTF and RTX paths select the first character beforehand.
                    SolidBrush objForeBrush = new SolidBrush(objRTB.SelectionColor);

                    try
                    {

                        // When an .rtf file sits beside the output, the text was already replaced
                        // inside the control, and the whole bitmap is cleared to the selection
                        // back colour unless that colour is black. subConvertRTFText turns a white
                        // background into black, so a white .rtf gets no background fill here.
                        // Without an .rtf file, the #token# placeholders are replaced now.
                        if (File.Exists(strFilename.Replace(".png", ".rtf")))
                        {
                            if (objRTB.SelectionBackColor != System.Drawing.Color.Black)
                            {
                                g.Clear(objRTB.SelectionBackColor);
                            }
                        }
                        else
                        {
                            strSavedText = strConvertText(objRTB.Text);
                        }

                        StringFormat objFormat = new StringFormat();
                        try
                        {
                            // SetTabStops(0, ...) puts the first tab stop 30 units from the start
                            // and each of the next three 30 units further on.
                            float[] arrF = new float[] { 30, 30, 30, 30 };
                            objFormat.SetTabStops(0, arrF);

                            try
                            {
                                // Any failure while reading the alignment is ignored, and the
                                // format keeps its default near alignment.
                                if (objRTB.SelectionAlignment == HorizontalAlignment.Center)
                                {
                                    objFormat.Alignment = StringAlignment.Center;
                                }
                                else if (objRTB.SelectionAlignment == HorizontalAlignment.Left)
                                {
                                    objFormat.Alignment = StringAlignment.Near;
                                }
                                else if (objRTB.SelectionAlignment == HorizontalAlignment.Right)
                                {
                                    objFormat.Alignment = StringAlignment.Far;
                                }
                            }
                            catch (Exception exex)
                            { }

                            // The layout box is made wider by the control's height and taller by
                            // its vertical margin. A 200 × 30 control with margins of 3 gives a
                            // 230 × 36 box, so DrawString has room past the control's own bounds.
                            RectangleF objRect = new RectangleF(objRTB.Left, objRTB.Top, objRTB.Width + objRTB.Height, objRTB.Height + objRTB.Margin.Vertical);

                            g.SmoothingMode = SmoothingMode.AntiAlias;
                            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

                            // For an opaque control, the text area as measured with the control's
                            // Font is filled with PanelBackColor, which is also copied into
                            // SelectionBackColor.
                            if (!objRTB.BackColorTransparent)
                            {
                                SizeF objMeasureSize = g.MeasureString(strSavedText, objRTB.Font);

                                objRTB.SelectionBackColor = objRTB.PanelBackColor;
                                SolidBrush objBrushTransparent = new SolidBrush(objRTB.SelectionBackColor);

                                g.FillRectangle(objBrushTransparent, new Rectangle(objRTB.Left, objRTB.Top, (int)objMeasureSize.Width, (int)objMeasureSize.Height));

                                objBrushTransparent.Dispose();

                            }
                            // Gradient text uses a 0° brush for a horizontal gradient and 90° for
                            // a vertical one, spanning the control's width and one line of
                            // SelectionFont height. The continue still runs the enclosing finally
                            // blocks but skips the Dispose at the end of the loop body.
                            if (objRTB.Gradient > 0)
                            {
                                int gradAngle = 0;
                                if (objRTB.Gradient == RichEdit50.GradientStyle.Vertical) gradAngle = 90;

                                LinearGradientBrush brush = new LinearGradientBrush(new RectangleF(objRTB.Left, objRTB.Top, objRTB.Bounds.Width, objRTB.SelectionFont.Height), objRTB.GradientColor1, objRTB.GradientColor2, gradAngle, false);
                                try
                                {
                                    g.DrawString(strSavedText, objRTB.Font, brush, objRect, objFormat);
                                }
                                finally { brush.Dispose(); }
                                continue;
                            }

                            else if (objRTB.Effect == RichEdit50.TextEffect.None)
                            {
                                // With no effect, Transparent controls draw with Font and the
                                // selection-colour brush, and others with SelectionFont, so
                                // mixed-size text uses the size at the selection.
                                if (objRTB.Transparent)
                                {
                                    g.DrawString(strSavedText, objRTB.Font, objForeBrush, objRect, objFormat);
                                }
                                else
                                {
                                    SolidBrush objBrush = new SolidBrush(objRTB.SelectionColor);
                                    try
                                    {
                                        g.DrawString(strSavedText, objRTB.SelectionFont, objBrush, objRect, objFormat);
                                    }
                                    finally { objBrush.Dispose(); }
                                }

                            }
                            else if (objRTB.Effect == RichEdit50.TextEffect.Edge)
                            {
                                GraphicsPath objGPath = new GraphicsPath();
                                try
                                {
                                    // Converts the point size to the pixel em size that
                                    // GraphicsPath.AddString expects: 12 pt at 96 dpi gives 96 ×
                                    // 12 / 72 = 16.
                                    float emSize = g.DpiY * objRTB.SelectionFont.Size / 72;

                                    objGPath.AddString(strSavedText, objRTB.SelectionFont.FontFamily, (int)objRTB.SelectionFont.Style, emSize, objRect, objFormat);
                                    // The 2-pixel outline is stroked first and the fill is drawn
                                    // over it, so the fill covers the inner half of the stroke.
                                    Pen objPen = new Pen(objRTB.EffectColor, 2);
                                    try
                                    {
                                        g.DrawPath(objPen, objGPath);
                                    }
                                    finally { objPen.Dispose(); }
                                    g.FillPath(objForeBrush, objGPath);
                                }
                                finally { objGPath.Dispose(); }
                            }
                            else if (objRTB.Effect == RichEdit50.TextEffect.Shadow)
                            {
                                // A shift of 2 pixels right and 2 down. The shadow is drawn in
                                // EffectColor through it, then ResetTransform puts the foreground
                                // back at the original position, on top of the shadow.
                                Matrix myMatrix = new Matrix(1, 0, 0, 1, 2, 2);
                                try
                                {
                                    g.Transform = myMatrix;
                                }
                                finally { myMatrix.Dispose(); }
                                SolidBrush objShadowBrush = new SolidBrush(objRTB.EffectColor);
                                try
                                {
                                    g.DrawString(strSavedText, objRTB.Font, objShadowBrush, objRect, objFormat);
                                }
                                finally { objShadowBrush.Dispose(); }
                                g.ResetTransform();
                                g.DrawString(strSavedText, objRTB.Font, objForeBrush, objRect, objFormat);

                            }
                        }
                        finally { objFormat.Dispose(); }
                    }
                    finally { objForeBrush.Dispose(); }

                    objRTB.Dispose();

                }
            }

            // The PNG is encoded into memory and written with File.WriteAllBytes, replacing any
            // existing file. A null name skips the write, but both bitmaps are still disposed.
            using (MemoryStream ms = new MemoryStream())
            {
                if (strFilename != null)
                {
                    bitmap.Save(ms, ImageFormat.Png);
                    byte[] array = ms.ToArray();
                    File.WriteAllBytes(strFilename, array);
                }

                bitmap.Dispose();
                img.Dispose();
            }
        }

        /// <summary>
        /// Loads an .rtf file into a new RichEdit50 and replaces #token# placeholders inside the
        /// control so its formatting stays. It then sizes the control and pnlCanvas to the text and
        /// renders it through subSaveImage to the .png of the same name. During that call the
        /// control is the only cllRTB entry; afterwards the canvas size is restored, cllRTB is
        /// emptied, and the finally disposes the control even if loading fails.
        /// </summary>
        private void subConvertRTFText(string strRTFFilename)
        {
            RichEdit50 objRTBOrig = new RichEdit50(false);
            try
            {


                objRTBOrig.LoadFile(strRTFFilename);
                Color objBackColor = objRTBOrig.SelectionBackColor;

                // A white background at the first selection is replaced by black across the whole
                // text, and subSaveImage treats black as no background fill.
                if (objBackColor == Color.White)
                {
                    objRTBOrig.SelectAll();
                    objRTBOrig.SelectionBackColor = Color.Black;
                }

                objRTBOrig = (RichEdit50)subConvertRTFVariables(objRTBOrig);
                Size finalSize = getCrawlSize(objRTBOrig);

                objRTBOrig.Width = finalSize.Width;
                objRTBOrig.Height = finalSize.Height;

                Size objOrigSize = pnlCanvas.Size;

                pnlCanvas.Width = objRTBOrig.Width;
                pnlCanvas.Height = objRTBOrig.Height;

                cllRTB.Clear();
                cllRTB.Add(objRTBOrig);

                objRTBOrig.Select(0, 1);

                subSaveImage(strRTFFilename.Replace(".rtf", ".png"));

                pnlCanvas.Width = objOrigSize.Width;
                pnlCanvas.Height = objOrigSize.Height;
                cllRTB.Clear();
            }
            finally { objRTBOrig.Dispose(); }
        }

        /// <summary>
        /// Finds the largest font size by selecting each character in turn. Text in 12 pt and 20 pt
        /// gives 20 and a height of Convert.ToInt32(20 × 1.75) = 35. The width comes from
        /// MeasureString on the whole text with SelectionFont, which after the loop is the last
        /// character's font. The control itself is resized and its Size returned; the selection is
        /// left on the last character, and empty text gives a height of 0.
        /// </summary>
        private Size getCrawlSize(RichEdit50 objRTB)
        {
            objRTB.Select(0, objRTB.Text.Length);
            double fHeight = 0;
            for (int counter = 0; counter < objRTB.TextLength; counter++)
            {
                objRTB.SelectionStart = counter;
                objRTB.SelectionLength = 1;
                if (fHeight < objRTB.SelectionFont.Size)
                {
                    fHeight = objRTB.SelectionFont.Size;
                }
            }

            // The form's Graphics supplies the screen resolution for the measurement, and the
            // result is cut down to whole pixels.
            using (Graphics g = this.CreateGraphics())
            {
                SizeF objTextSize = g.MeasureString(objRTB.Text, objRTB.SelectionFont);
                objRTB.Width = (int)objTextSize.Width;
            }
            objRTB.Height = Convert.ToInt32(fHeight * 1.75);

            Size objSize = objRTB.Size;

            return objSize;
        }

        /// <summary>
        /// Replaces each #...# span in the control's text with the value from strConvertVariable by
        /// selecting the span and assigning SelectedText, so the new text takes the formatting at
        /// that spot. The scan restarts at fPos + 1 each time, so after an unknown token its
        /// closing # is tried as a new opener. In "#foo# and #17#", "#foo#" and "# and #" come back
        /// unchanged, and then "#17#" is replaced. A leading # is found because the first search
        /// starts at 0 while sPos is still 0.
        /// </summary>
        private RichTextBox subConvertRTFVariables(RichTextBox objRTB)
        {
            string strText = objRTB.Text;
            int fPos = 0;
            int sPos = 0;
            while (fPos > -1 && objRTB.Text.Contains("#"))
            {
                strText = objRTB.Text;

                fPos = strText.IndexOf("#", strText.StartsWith("#") && sPos == 0 ? fPos : fPos + 1);

                if (fPos == -1) { break; }

                sPos = strText.IndexOf("#", fPos + 1);

                if (sPos == -1) { break; }

                string strConvert = strText.Substring(fPos, sPos - fPos + 1);

                objRTB.Select(fPos, strConvert.Length);
                objRTB.SelectedText = strConvertVariable(strConvert);
            }

            return objRTB;
        }

        /// <summary>
        /// Same scan as subConvertRTFVariables, but on a plain string. String.Replace swaps every
        /// copy of the matched token at once, so "#17# to #17#" gets the day value in both places
        /// in one step.
        /// </summary>
        private string strConvertText(string strToConvert)
        {

            string strOrigText = strToConvert;

            int fPos = 0, sPos = 0;

            while (fPos > -1 && strOrigText.Contains("#"))
            {
                fPos = strOrigText.IndexOf("#", strOrigText.StartsWith("#") && sPos == 0 ? fPos : fPos + 1);

                if (fPos == -1) { break; }

                sPos = strOrigText.IndexOf("#", fPos + 1);

                if (sPos == -1) { break; }

                string strConvert = strOrigText.Substring(fPos, sPos - fPos + 1);

                    strOrigText = strOrigText.Replace(strConvert, strConvertVariable(strConvert));            
            }

            return strOrigText;
        }

        /// <summary>
        /// Maps an exact, case-sensitive token to a Substitute.val key. Tokens not in the list, and
        /// text that does not start with #, come back unchanged. Unit suffixes are added even when
        /// the lookup is empty: "#Wind Speed MPH#" with value 12 gives "12 MPH", and with no value
        /// " MPH".
        /// </summary>
        private string strConvertVariable(string strToConvert)
        {
            string strVariable = strToConvert;

            if (strToConvert.StartsWith("#"))
            {
                switch (strToConvert)
                {
                    case "#MM/DD/YYYY#":
                        strVariable = strGetSubstitute("Full Date (MM/DD/YYYY)");
                        break;
                    case "#2003#":
                        strVariable = strGetSubstitute("Full Year (2003)");
                        break;

                    case "#03#":
                        strVariable = strGetSubstitute("Short Year (03)");
                        break;
                    case "#08#":
                        strVariable = strGetSubstitute("Month Number (8)");
                        break;
                    case "#Aug#":
                        strVariable = strGetSubstitute("Month (Aug)");
                        break;

                    case "#August#":
                        strVariable = strGetSubstitute("Month (August)");
                        break;

                    case "#17#":
                        strVariable = strGetSubstitute("Day Of Month (17)");
                        break;

                    case "#Tue#":
                        strVariable = strGetSubstitute("Short Day Of Week (Tue)");
                        break;

                    case "#Tuesday#":
                        strVariable = strGetSubstitute("Long Day Of Week (Tuesday)");
                        break;

                    case "#12 Hour#":
                        strVariable = strGetSubstitute("12 Hour");
                        break;

                    case "#24 Hour#":
                        strVariable = strGetSubstitute("24 Hour");
                        break;

                    case "#Long 24 Hour Clock#":
                        strVariable = strGetSubstitute("Long 24 Hour Clock");
                        break;

                    case "#Short 24 Hour Clock#":
                        strVariable = strGetSubstitute("Short 24 Hour Clock");
                        break;

                    case "#Long 12 Hour Clock#":
                        strVariable = strGetSubstitute("Long 12 Hour Clock");
                        break;

                    case "#Short 12 Hour Clock#":
                        strVariable = strGetSubstitute("Short 12 Hour Clock");
                        break;

                    case "#Visibility Kilometers#":
                        strVariable = strGetSubstitute("Visibility Kilometers");
                        strVariable += " km";
                        break;

                    case "#Visibility Miles#":
                        strVariable = strGetSubstitute("Visibility Miles");
                        strVariable += " miles";
                        break;

                    case "#Barometer Metric#":
                        strVariable = strGetSubstitute("Barometer MetrickPa");
                        break;

                    case "#Barometer US#":
                        strVariable = strGetSubstitute("Barometer US");
                        strVariable += " PSI";
                        break;

                    case "#Temperature Celsius#":
                        strVariable = strGetSubstitute("Temperature Celsius");
                        strVariable += "°";
                        break;

                    case "#Temperature Fahrenheit#":
                        strVariable = strGetSubstitute("Temperature Fahrenheit");
                        strVariable += "°";
                        break;

                    case "#Dewpoint Metric#":
                        strVariable = strGetSubstitute("Dewpoint Metric");
                        strVariable += "°";
                        break;

                    case "#Dewpoint US#":
                        strVariable = strGetSubstitute("Dewpoint US");
                        strVariable += "°";
                        break;

                    case "#Wind Speed MPH#":
                        strVariable = strGetSubstitute("Wind Speed MPH");
                        strVariable += " MPH";
                        break;

                    case "#Wind Speed Knots#":
                        strVariable = strGetSubstitute("Wind Speed Knots");
                        strVariable += " kn";
                        break;

                    case "#Wind Gusts MPH#":
                        strVariable = strGetSubstitute("Wind Gusts MPH");
                        strVariable +=  " MPH";
                        break;

                    case "#Wind Gusts Knots#":
                        strVariable = strGetSubstitute("Wind Gusts Knots");
                        strVariable += " kn";
                        break;

                    case "#Wind Direction Degrees#":
                        strVariable = strGetSubstitute("Wind Direction Degrees");
                        strVariable += "°";
                        break;

                    case "#Wind Direction Compass#":
                        strVariable = strGetSubstitute("Wind Direction Compass");
                        break;

                    // The feed text is looked up by strCurrentFilename, so it depends on which
                    // list entry the pass is handling.
                    case "#RSS Feed#":
                        strVariable = strRSSFeedText(strCurrentFilename);
                        break;

                    default:
                        break;

                }
            }

            return strVariable;
        }

        /// <summary>
        /// Returns an empty string without reading when Substitute.val does not exist.
        /// </summary>
        private string strGetSubstitute(string strSubstitute)
        {
            string strReturn = string.Empty;

            IniFile subsVal = new IniFile(strSubstituteValFile);
            if (File.Exists(subsVal.path))
            {
                strReturn = subsVal.IniReadValue("SUBSTITUTIONS", strSubstitute);
            }
            return strReturn;
        }

        /// <summary>
        /// The key is the list entry with .png removed, so news.png reads key news in
        /// SUBSTITUTIONS. Unlike strGetSubstitute, it does not check that the file exists.
        /// </summary>
        private string strRSSFeedText(string strFilename)
        {
            IniFile subsVal = new IniFile(strSubstituteValFile);
            string strReturn = subsVal.IniReadValue("SUBSTITUTIONS", strFilename.Replace(".png", string.Empty));

            return strReturn;
        }

        /// <summary>
        /// Hides the tray icon before the form closes, so the icon is removed from the notification
        /// area.
        /// </summary>
        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            notifyIcon1.Visible = false;
        }

        /// <summary>
        /// Lays out a one-row weather crawl on pnlCanvas: the current condition with its icon, a
        /// line with temperature, humidity and wind, then a condition line and a high/low line for
        /// each forecast day. Each piece goes through subAddControl, which adds it at
        /// intStartingPoint and puts it in cllObjects for subSaveWeatherImage. The layout state is
        /// reset first; controls removed by Controls.Clear are not disposed here.
        /// </summary>
        private void subCreateWeatherCrawl(string strLocation, bool blnFahrenheit)
        {
            intStartingPoint = 2;
            pnlCanvas.Controls.Clear();
            pnlCanvas.BackgroundImage = null;
            cllObjects.Clear();

            //Information for current
            Conditions cnd = clsWeather.GetCurrentConditions(strLocation);

            if (cnd != null)
            {
                this.pnlCanvas.Refresh();
                string strCurrents = "Current weather conditions for " + cnd.City + ":  " + cnd.Condition;
                // The current temperature uses the provider's Fahrenheit or Celsius field as
                // given, while the forecast below converts from Fahrenheit itself.
                string strCurrents2 = (blnFahrenheit ? cnd.TempF + "°F   " : cnd.TempC + "°C   ") + cnd.Humidity + "   " + cnd.Wind;

                subAddControl(strCurrents, cnd.Icon);

                subAddControl(strCurrents2, string.Empty);

                List<Conditions> cllForecast = clsWeather.GetForecast(strLocation);

                foreach (Conditions objForecastDay in cllForecast)
                {
                    string strCond = strFullDayName(objForecastDay.DayOfWeek) + ":  " + objForecastDay.Condition;
                    // Celsius uses integer arithmetic that truncates toward zero: 75 °F gives (43
                    // × 5) / 9 = 23, and 20 °F gives -60 / 9 = -6. A non-integer High or Low makes
                    // int.Parse throw into DeSerializeRtx's catch.
                    string strTemp = "High: " + (blnFahrenheit ? objForecastDay.High : ((int.Parse(objForecastDay.High) - 32) * 5 / 9).ToString()) + "° Low: " + (blnFahrenheit ? objForecastDay.Low : ((int.Parse(objForecastDay.Low) - 32) * 5 / 9).ToString()) + "°";


                    subAddControl(strCond, objForecastDay.Icon);
                    subAddControl(strTemp, string.Empty);
                }

            }
            else
            {
                // cllObjects stays empty, so subSaveWeatherImage then saves a canvas-size image
                // that shows only the background.
                clsFunctions.subSaveLog("There was an error retrieving weather information for " + strLocation + ".Location Not Found");
            }

        }

        /// <summary>
        /// Expands a three-letter day name. An abbreviation outside Mon to Sun gives an empty
        /// string, so the line starts with ":  ".
        /// </summary>
        private string strFullDayName(string strAbbrev)
        {
            string strFullDayName = "";
            switch (strAbbrev)
            {
                case "Mon":
                    strFullDayName = strAbbrev + "day";
                    break;
                case "Tue":
                    strFullDayName = "Tuesday";
                    break;
                case "Wed":
                    strFullDayName = "Wednesday";
                    break;
                case "Thu":
                    strFullDayName = "Thursday";
                    break;
                case "Fri":
                    strFullDayName = strAbbrev + "day";
                    break;
                case "Sat":
                    strFullDayName = "Saturday";
                    break;
                case "Sun":
                    strFullDayName = strAbbrev + "day";
                    break;
            }

            return strFullDayName;
        }

        /// <summary>
        /// Adds a segment at intStartingPoint: a RichEdit50 copied from the cllRTB[0] template and
        /// sized to its measured text, and, if strURL is set, an icon. The canvas width follows the
        /// right edge of the last segment. cllRTB must not be empty when strText is set.
        /// </summary>
        private void subAddControl(string strText, string strURL, string strColor = "")
        {
            SizeF objSize = new SizeF();
            if (!string.IsNullOrEmpty(strText))
            {
                RichEdit50 objExisting = cllRTB[0];
                RichEdit50 objRTB = subMatchProperties(objExisting);
                objRTB.Multiline = false;
                objRTB.Text = strText;
                objRTB.Location = new Point(intStartingPoint, 2);
                objRTB.BorderStyle = BorderStyle.None;
                objRTB.AutoSize = true;
                //Get the size of the text
                using (Graphics g = objRTB.CreateGraphics())
                {
                    // Measured with the template's font, before any colour-specific font change
                    // below, so the width is that of the text as it was first set.
                    objSize = g.MeasureString(objRTB.Text, objExisting.Font);
                }

                objRTB.AutoSize = false;

                // The width adds the measured height as spare room on the right, so 180 × 22
                // measured gives a 202 × 22 box; an icon added next sits inside that room.
                objRTB.Width = (int)objSize.Width + (int)objSize.Height;
                objRTB.Height = (int)Math.Ceiling(objSize.Height);

                if (!string.IsNullOrEmpty(strColor))
                {
                    // Color.FromName takes known colour names. Red also turns a minus into ▼ and
                    // Green a plus into ▲, and every coloured segment switches to Arial of the
                    // same size.
                    objRTB.ForeColor = Color.FromName(strColor);
                    if (strColor == "Red")
                    {
                        objRTB.Text = objRTB.Text.Replace("-", "▼");
                    }
                    else if (strColor == "Green")
                    {
                        objRTB.Text = objRTB.Text.Replace("+", "▲");
                    }

                                       
                    objRTB.Font = new Font("Arial", objRTB.Font.Size);
                   
                }

                pnlCanvas.Controls.Add(objRTB);

                intStartingPoint = objRTB.Right;
                pnlCanvas.Width = intStartingPoint;
                // The canvas is as tall as the last text segment added.
                pnlCanvas.Height = objRTB.Height;

                cllObjects.Add(objRTB);
            }

            if (!string.IsNullOrEmpty(strURL))
            {
                PictureBox objNewPic = new PictureBox();
                objNewPic.WaitOnLoad = true; // else Mono loads it at once, holding a connection this thread then waits for
                objNewPic.ImageLocation = strURL;
                objNewPic.SizeMode = PictureBoxSizeMode.StretchImage;
                objNewPic.Tag = strURL;
                // The icon is a square as tall as the measured text; with no text, objSize is
                // empty and the icon is 0 × 0.
                objNewPic.Height = (int)Math.Ceiling(objSize.Height);
                objNewPic.Width = objNewPic.Height;
                // Placed inside the spare room of the box before it: a box ending at x 204 and a
                // 22-pixel icon give x 182, and the next segment then starts at 204 + 22 = 226.
                objNewPic.Location = new Point(intStartingPoint - objNewPic.Height, 2);

                pnlCanvas.Controls.Add(objNewPic);

                intStartingPoint = objNewPic.Right + objNewPic.Height;
                pnlCanvas.Width = intStartingPoint;

                cllObjects.Add(objNewPic);
            }


        }

        /// <summary>
        /// Creates a new RichEdit50 that carries the template's RTF and formatting; calling
        /// SelectAll first makes the Selection* properties read across the whole template text. On
        /// an exception the message is logged and the partly set copy is returned.
        /// </summary>
        private RichEdit50 subMatchProperties(RichEdit50 objRTB)
        {
            RichEdit50 objReturn = new RichEdit50(true);
            
            try
            {
                objRTB.SelectAll();
                objReturn.Rtf = objRTB.Rtf;
                objReturn.Effect = objRTB.Effect;
                objReturn.EffectColor = objRTB.EffectColor;
                objReturn.BackColorTransparent = objRTB.BackColorTransparent;
                objReturn.BackColor = objRTB.BackColor;
                objReturn.SelectionBackColor = objRTB.PanelBackColor;
                objReturn.PanelBackColor = objRTB.PanelBackColor;
                objReturn.SelectionAlignment = objRTB.SelectionAlignment;
                objReturn.SelectionFont = objRTB.SelectionFont;
                objReturn.Font = objRTB.Font;
                objReturn.ForeColor = objRTB.ForeColor;
                objReturn.SelectionColor = objRTB.SelectionColor;
            }


            catch (Exception ex)
            {
                clsFunctions.subSaveLog("An error occurred in subMatchProperties " + ex.Message);
            }

            return objReturn;
        }

        /// <summary>
        /// Draws the weather segments in cllObjects into a bitmap the size of pnlCanvas. Text uses
        /// the font, colours, alignment and effect of the template at cllRTB[0] rather than each
        /// segment's own, and icons are drawn at their PictureBox position and size. The template
        /// is disposed at the end but stays in cllRTB.
        /// </summary>
        private void subSaveWeatherImage(string strFilename)
        {

            var height = pnlCanvas.Height;


            Image img = new Bitmap(pnlCanvas.Width, height);
            Bitmap bitmap = new Bitmap(img);
            // Needs a template at cllRTB[0]; DeSerializeRtx adds it before any crawl.
            RichEdit50 objOrigrtb = cllRTB[0];

            using (Graphics g = Graphics.FromImage(bitmap))
            {
                // A transparent template gives a transparent background; otherwise the whole image
                // takes the template's selection back colour.
                if (objOrigrtb.BackColorTransparent)
                {
                    g.Clear(Color.Transparent);
                }
                else
                {
                    g.Clear(objOrigrtb.SelectionBackColor);
                }

                g.DrawImage(img, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

                // Entries are matched by exact type, and text segments and pictures are drawn in
                // the order they were added.
                foreach (object objDisp in cllObjects)
                {
                    if (objDisp.GetType() == typeof(RichEdit50))
                    {
                        RichEdit50 objNewRTB = objDisp as RichEdit50;
                        if (objNewRTB.Text.Length == 0)
                        {
                            continue;
                        }

                        string strSavedText = objNewRTB.Text;

                        SolidBrush objForeBrush = new SolidBrush(objOrigrtb.ForeColor);
                        try
                        {
                            StringFormat objFormat = new StringFormat();

                            try
                            {
                                // A scale of 100 makes the divisions below equal 1, so the fill
                                // box is the segment's bounds moved 6 pixels left: (204, 2, 150,
                                // 22) becomes (198, 2, 150, 22).
                                float printScale = 100;

                                float[] arrF = new float[] { 30, 30, 30, 30 };
                                objFormat.SetTabStops(0, arrF);

                                try
                                {
                                    if (objOrigrtb.SelectionAlignment == HorizontalAlignment.Center)
                                    {
                                        objFormat.Alignment = StringAlignment.Center;
                                    }
                                    else if (objOrigrtb.SelectionAlignment == HorizontalAlignment.Left)
                                    {
                                        objFormat.Alignment = StringAlignment.Near;
                                    }
                                    else if (objOrigrtb.SelectionAlignment == HorizontalAlignment.Right)
                                    {
                                        objFormat.Alignment = StringAlignment.Far;
                                    }
                                }
                                catch (Exception exex)
                                { }

                                // Shifted left by twice the left margin; a margin of 3 starts the
                                // text 6 pixels before the box, level with the 6-pixel shift of
                                // the fill.
                                RectangleF objRect = new RectangleF((objNewRTB.Left - (objNewRTB.Margin.Left * 2)), objNewRTB.Top, objNewRTB.Width, objNewRTB.Height + objNewRTB.Margin.Vertical);

                                if (!objOrigrtb.BackColorTransparent)
                                {

                                    objNewRTB.AutoSize = true;
                                    SizeF objMeasureSize = g.MeasureString(strSavedText, objOrigrtb.Font);
                                    Rectangle rect = objNewRTB.Bounds;

                                    Rectangle rect0 = new Rectangle(Convert.ToInt32((rect.X - 6) / (printScale / 100)),
                                     Convert.ToInt32(objNewRTB.Bounds.Top / (printScale / 100)),
                                             Convert.ToInt32(objNewRTB.Bounds.Width / (printScale / 100)),
                                              Convert.ToInt32(objNewRTB.Bounds.Height / (printScale / 100)));

                                    SolidBrush objBackBrush = new SolidBrush(objOrigrtb.SelectionBackColor);
                                    g.FillRectangle(objBackBrush, rect0);
                                    objBackBrush.Dispose();
                                }

                                if (objOrigrtb.Effect == RichEdit50.TextEffect.None)
                                {
                                    if (objOrigrtb.Transparent)
                                    {
                                        g.DrawString(strSavedText, objOrigrtb.Font, objForeBrush, objRect, objFormat);
                                    }
                                    else
                                    {
                                        SolidBrush objBrush = new SolidBrush(objOrigrtb.SelectionColor);
                                        try
                                        {
                                            g.DrawString(strSavedText, objOrigrtb.Font, objBrush, objRect, objFormat);
                                        }
                                        finally { objBrush.Dispose(); }
                                    }

                                }
                                else if (objOrigrtb.Effect == RichEdit50.TextEffect.Edge)
                                {
                                    GraphicsPath objGPath = new GraphicsPath();
                                    try
                                    {
                                        float emSize = g.DpiY * objOrigrtb.Font.Size / 72;

                                        objGPath.AddString(strSavedText, objOrigrtb.Font.FontFamily, (int)objOrigrtb.Font.Style, emSize, objRect, objFormat);

                                        Pen objPen = new Pen(objOrigrtb.EffectColor, 2);
                                        try
                                        {
                                            g.DrawPath(objPen, objGPath);
                                        }
                                        finally { objPen.Dispose(); }
                                        g.FillPath(objForeBrush, objGPath);
                                    }
                                    finally { objGPath.Dispose(); }
                                }
                                else if (objOrigrtb.Effect == RichEdit50.TextEffect.Shadow)
                                {
                                    Matrix myMatrix = new Matrix(1, 0, 0, 1, 2, 2);
                                    try
                                    {
                                        g.Transform = myMatrix;
                                    }
                                    finally { myMatrix.Dispose(); }
                                    SolidBrush objShadowBrush = new SolidBrush(objOrigrtb.EffectColor);
                                    try
                                    {
                                        g.DrawString(strSavedText, objOrigrtb.Font, objShadowBrush, objRect, objFormat);
                                    }
                                    finally { objShadowBrush.Dispose(); }
                                    g.ResetTransform();

                                    g.DrawString(strSavedText, objOrigrtb.Font, objForeBrush, objRect, objFormat);
                                }
                            }
                            finally { objFormat.Dispose(); }
                        }
                        finally { objForeBrush.Dispose(); }
                    }
                    else if (objDisp.GetType() == typeof(PictureBox))
                    {
                        PictureBox objPic = objDisp as PictureBox;
                        // An icon not yet loaded into the PictureBox is found through its Tag, the
                        // URL given to subAddControl, first as a resource name and then by
                        // download.
                        if (objPic.Image != null)
                        {
                            g.DrawImage(objPic.Image, objPic.Location.X, objPic.Location.Y, objPic.Width, objPic.Height);
                        }
                        else
                        {
                            objPic.Image = subGetDefaultImage(objPic.Tag.ToString());
                            if (objPic.Image != null)
                            {
                                g.DrawImage(objPic.Image, objPic.Location.X, objPic.Location.Y, objPic.Width, objPic.Height);
                            }
                        }
                    }
                }
            }

            // The name is a .png path here, so the replacement only matters for an .rtf path,
            // which it sends to .png.
            bitmap.Save(strFilename.Replace(".rtf", ".png"), ImageFormat.Png);

            if (bitmap!=null)bitmap.Dispose();
            if (img!=null)img.Dispose();
            objOrigrtb.Dispose();
        }

        /// <summary>
        /// Looks the string up as a resource name first and downloads it only when no resource has
        /// that name; the result is cast to Bitmap.
        /// </summary>
        private Image subGetDefaultImage(string strImage)
        {
            object obj = GarlaFen.Properties.Resources.ResourceManager.GetObject(strImage);
            if (obj == null)
            {
                obj = subDownloadImage(strImage);
            }
            Bitmap objBitmap = (Bitmap)obj;
            return objBitmap;
        }

        /// <summary>
        /// Downloads synchronously on the calling thread. The MemoryStream is left open because
        /// Image.FromStream needs its stream for as long as the image is used.
        /// </summary>
        private Object subDownloadImage(string strImage)
        {
            WebClient client = new WebClient();
            byte[] bytes = client.DownloadData(strImage);

            var imgStream = new MemoryStream(bytes);
            Image image = Image.FromStream(imgStream);

            return image;
        }

        /// <summary>
        /// Reads an RSS document from strRSS and joins it into one string: the first channel title
        /// plus seven spaces, then for each item its title and separator and/or its description
        /// with tags and three entities replaced. Title T, items A and B, titles on and separator |
        /// give "T       A    |    B    |    ". The string becomes one segment in cllObjects, not
        /// placed on pnlCanvas, and its measured size goes into RSSFeedWidth and RSSFeedHeight. Any
        /// failure is logged and leaves cllObjects empty.
        /// </summary>
        private void subCreateRSSCrawl(string strRSS, bool blnTitle, string strTitleSeparator, bool blnDesc, string strDescSeparator)
        {
            intStartingPoint = 2;
            cllObjects.Clear();
            string strRSSFeed = string.Empty;
            try
            {
                XDocument doc;
                // DtdProcessing.Ignore skips DOCTYPE declarations, where the default Prohibit
                // setting would throw on them.
                using (XmlReader objReader = XmlReader.Create(strRSS, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
                {
                    doc = XDocument.Load(objReader);
                }


                // The query is deferred; a missing title or description element throws
                // NullReferenceException only when the loop below enumerates it.
                var items = from item in doc.Descendants("item")
                            select new
                            {
                                title = item.Element("title").Value,
                                description = item.Element("description").Value
                            };


                var title = from node in doc.Descendants("channel")
                            select new
                            {
                                FeedName = node.Element("title").Value
                            };

                // Only the first channel's title is used; with no channel, the text starts
                // straight with the items.
                foreach (var strFeed in title)
                {
                    strRSSFeed = strFeed.FeedName + "       ";
                    break;
                }

                foreach (var i in items)
                {
                    if (blnTitle)
                    {
                        strRSSFeed = strRSSFeed + i.title + "    " + strTitleSeparator + "    ";
                    }

                    if (blnDesc)
                    {
                        // Each tag becomes a space, so "<b>Hi</b> there" gives " Hi  there"; only
                        // &#39;, &raquo; and &nbsp; are decoded.
                        string strDescription = Regex.Replace(i.description, "<[^>]*>", " ");
                        strDescription = strDescription.Replace("&#39;", "'");
                        strDescription = strDescription.Replace("&raquo;", ">>");
                        strDescription = strDescription.Replace("&nbsp;", " ");

                        strRSSFeed = strRSSFeed + strDescription + "    " + strDescSeparator + "       ";
                    }
                }

                SizeF objSize = new SizeF();
                if (!string.IsNullOrEmpty(strRSSFeed))
                {
                    RichEdit50 objExisting = cllRTB[0];
                    RichEdit50 objRTB = subMatchProperties(objExisting);
                    
                    objRTB.Multiline = false;
                    objRTB.Text = strRSSFeed;
                    objRTB.Location = new Point(intStartingPoint, 2);
                    objRTB.BorderStyle = BorderStyle.None;
                    objRTB.AutoSize = false;
                    //Get the size of the text
                    using (Graphics g = objRTB .CreateGraphics())
                    {
                        objSize = g.MeasureString(objRTB.Text, objRTB.Font);
                        // The width is replaced by the character-range width, which leaves out
                        // MeasureString's extra padding; the height still comes from
                        // MeasureString.
                        objSize.Width = subMeasureStringWidth(g, objRTB.Text, objRTB.Font);
                    }

                    RSSFeedWidth = (int)Math.Ceiling(objSize.Width);
                    RSSFeedHeight = (int)Math.Ceiling(objSize.Height);
                    objRTB.Width = (int)objSize.Width + (int)objSize.Height;
                    // The height is a whole number of line heights, worked out from the text width
                    // by subCalculateRTBHeight.
                    objRTB.Height = subCalculateRTBHeight(objRTB, objSize);
                    intStartingPoint = objRTB.Right;

                    cllObjects.Add(objRTB);
                }
            }
            catch (Exception ex)
            {
                clsFunctions.subSaveLog("Unable to read this RSS Feed: " + strRSS + System.Environment.NewLine + ex.Message);
            }
        }
        /// <summary>
        /// Measures the tight width of the whole string as one character range inside a
        /// 180000-pixel square layout box. It returns the range's right edge plus one, truncated,
        /// so a right edge of 512.4 gives 513.
        /// </summary>
        public static int subMeasureStringWidth(Graphics graphics, string text, Font font)
        {
            StringFormat format = new StringFormat();
            RectangleF rect = new RectangleF(0, 0, 180000, 180000);
            CharacterRange[] ranges = { new CharacterRange(0, text.Length) };
            Region[] regions = new Region[1];

            format.SetMeasurableCharacterRanges(ranges);

            regions = graphics.MeasureCharacterRanges(text, font, rect, format);
            rect = regions[0].GetBounds(graphics);

            return (int)(rect.Right + 1.0f);
        }

        /// <summary>
        /// Returns (ceil(width / 65535) + 1) line heights. Width 100000 and height 18.2 give
        /// ceil(1.53) + 1 = 3 lines and 3 × 19 = 57; any width from 1 to 65535 gives two lines, and
        /// 0 gives one.
        /// </summary>
        private int subCalculateRTBHeight(RichEdit50 objRTB, SizeF objSize)
        {
            double dWidth = objSize.Width;

            double dXRest = dWidth / 65535;

            int iXRest = (int)Math.Ceiling(dXRest) + 1;

            return (int)(iXRest * Math.Ceiling(objSize.Height));
        }


        /// <summary>
        /// Reads an XML quote list from strUrl. For each finance element under the root, it adds a
        /// segment with the company name, the symbol in parentheses and the last price. A change
        /// segment follows, green for a positive change and red for a negative one; a change of
        /// zero adds none. Segments go through subAddControl onto pnlCanvas and into cllObjects. On
        /// any failure only the URL is logged, and segments added before it stay.
        /// </summary>
        private void subCreateFinanceCrawl(String strUrl, bool blnUseColor)
        {
            intStartingPoint = 2;
            Type = CrawlType.Finance;
            cllObjects.Clear();
            try
            {
                XDocument xdoc;
                using (XmlReader objReader = XmlReader.Create(strUrl, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
                {
                    xdoc = XDocument.Load(objReader);
                }

                var finances = from node in xdoc.Root.Elements("finance")
                            select new
                            {
                                // Each value comes from a data attribute; a missing element or
                                // attribute throws when the loop enumerates the query. "
                                // Corporation" is removed from the company name here and ", Inc."
                                // below.
                                Symbol = node.Element("symbol").Attribute("data").Value,
                                Company = node.Element("company").Attribute("data").Value.Replace(" Corporation", ""),
                            Last = node.Element("last").Attribute("data").Value.ToDecimal(),
                            High = node.Element("high").Attribute("data").Value.ToDecimal(),
                            Low = node.Element("low").Attribute("data").Value.ToDecimal(),
                            Open = node.Element("open").Attribute("data").Value.ToDecimal(),        
                            Change = node.Element("change").Attribute("data").Value};

                foreach (var f in finances)
                {
                    // Symbols that contain a dot are shown without the symbol in parentheses.
                    string strCompany = String.Format("{0} {1} {2}", f.Company.Replace(", Inc.", ""), f.Symbol.Contains(".") ? string.Empty : "(" + f.Symbol + ")", f.Last);
            
                        // Entries with an empty company name add nothing.
                        if (!string.IsNullOrEmpty(f.Company))
                        {
                            subAddControl(strCompany, string.Empty);
                            string strValue = f.Change;
                            // Convert.ToDecimal parses with the current culture; a change that
                            // does not parse throws and ends the loop through the catch.
                            if (Convert.ToDecimal(strValue) > 0)
                            {
                                subAddControl(strValue, string.Empty, "Green");
                            }
                            else if (Convert.ToDecimal(strValue) < 0)
                            {
                                subAddControl(strValue, string.Empty, "Red");
                            }
                        }
                }
            }

            catch (Exception ex)
            {
                clsFunctions.subSaveLog("Unable to read xml from this location: " + strUrl);
            }

        }

        /// <summary>
        /// Draws the RichEdit50 segments in cllObjects into a bitmap and saves it. RSS crawls use
        /// the measured feed size for both the bitmap and the text box, and skip the write entirely
        /// when the feed text equals the last text drawn for this path. Finance crawls use the
        /// pnlCanvas size.
        /// </summary>
        private void subSaveBitmap(string strFilename)
        {
            try
            {
                int height = pnlCanvas.Height;
                int width = pnlCanvas.Width;
                if (Type == CrawlType.RSSFeed)
                {
                    width = RSSFeedWidth;
                    height = RSSFeedHeight;
                }
                // A width or height of 0, as with an RSS feed that failed before RSSFeedWidth was
                // ever set, makes the Bitmap constructor throw into the outer catch.
                Bitmap bmp = new Bitmap(width, height);

                using (Graphics g = Graphics.FromImage(bmp))
                {

                    foreach (RichEdit50 objRTB in cllObjects)
                    {
                        if (objRTB.Text.Length == 0)
                        {
                            objRTB.Dispose();
                            continue;
                        }

                        g.SmoothingMode = SmoothingMode.AntiAlias;
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

                        string strSavedText = objRTB.Text;

                        // Ordinal comparison with the text stored for this path: identical RSS
                        // text returns before anything is drawn, and the file on disk stays as it
                        // is.
                        if (cllLastRSSFeedText.ContainsKey(strFilename) && strSavedText.Equals(cllLastRSSFeedText[strFilename], StringComparison.Ordinal))
                        {
                            g.Dispose();
                            bmp.Dispose();
                            return;
                        }

                        SolidBrush objForeBrush = new SolidBrush(objRTB.ForeColor);

                        try
                        {
                            StringFormat objFormat = new StringFormat();

                            try
                            {
                                float[] arrF = new float[] { 30, 30, 30, 30 };
                                objFormat.SetTabStops(0, arrF);

                                try
                                {
                                    if (objRTB.SelectionAlignment == HorizontalAlignment.Center)
                                    {
                                        objFormat.Alignment = StringAlignment.Center;
                                    }
                                    else if (objRTB.SelectionAlignment == HorizontalAlignment.Left)
                                    {
                                        objFormat.Alignment = StringAlignment.Near;
                                    }
                                    else if (objRTB.SelectionAlignment == HorizontalAlignment.Right)
                                    {
                                        objFormat.Alignment = StringAlignment.Far;
                                    }
                                }
                                catch (Exception exex)
                                { }

                                // With Left 2 and a left margin of 3, the text box starts at x =
                                // -4; for RSS, its width and height are replaced by the measured
                                // feed size.
                                RectangleF objRect = new RectangleF((objRTB.Left - (objRTB.Margin.Left * 2)), objRTB.Top, objRTB.Width, objRTB.Height + objRTB.Margin.Vertical);
                                if (Type == CrawlType.RSSFeed)
                                {
                                    objRect.Width = RSSFeedWidth;
                                    objRect.Height = RSSFeedHeight;
                                }

                                if (!objRTB.BackColorTransparent)
                                {
                                    objRTB.AutoSize = true;
                                    // The fill box is the control's bounds moved 6 pixels left,
                                    // painted in its selection back colour.
                                    Rectangle rect0 = new Rectangle(objRTB.Bounds.X - 6,
                                     objRTB.Bounds.Top,
                                             objRTB.Bounds.Width,
                                              objRTB.Bounds.Height);

                                    SolidBrush objBackBrush = new SolidBrush(objRTB.SelectionBackColor);
                                    g.FillRectangle(objBackBrush, rect0);
                                    objBackBrush.Dispose();

                                }

                                if (objRTB.Effect == RichEdit50.TextEffect.None)
                                {
                                    if (objRTB.Transparent)
                                    {
                                        g.DrawString(objRTB.Text, objRTB.Font, objForeBrush, objRect, objFormat);
                                    }
                                    else
                                    {
                                        SolidBrush objBrush = new SolidBrush(objRTB.SelectionColor);
                                        try
                                        {
                                            g.DrawString(objRTB.Text, objRTB.Font, objBrush, objRect, objFormat);
                                        }
                                        finally { objBrush.Dispose(); }
                                    }

                                }
                                else if (objRTB.Effect == RichEdit50.TextEffect.Edge)
                                {
                                    GraphicsPath objGPath = new GraphicsPath();
                                    try
                                    {
                                        float emSize = g.DpiY * objRTB.Font.Size / 72;

                                        objGPath.AddString(objRTB.Text, objRTB.Font.FontFamily, (int)objRTB.Font.Style, emSize, objRect, objFormat);

                                        Pen objPen = new Pen(objRTB.EffectColor, 2);
                                        try
                                        {
                                            g.DrawPath(objPen, objGPath);
                                        }
                                        finally { objPen.Dispose(); }
                                        g.FillPath(objForeBrush, objGPath);
                                    }
                                    finally { objGPath.Dispose(); }
                                }
                                else if (objRTB.Effect == RichEdit50.TextEffect.Shadow)
                                {
                                    Matrix myMatrix = new Matrix(1, 0, 0, 1, 2, 2);
                                    try
                                    {
                                        g.Transform = myMatrix;
                                    }
                                    finally { myMatrix.Dispose(); }
                                    SolidBrush objShadowBrush = new SolidBrush(objRTB.EffectColor);
                                    try
                                    {
                                        g.DrawString(objRTB.Text, objRTB.Font, objShadowBrush, objRect, objFormat);
                                    }
                                    finally { objShadowBrush.Dispose(); }
                                    g.ResetTransform();

                                    g.DrawString(objRTB.Text, objRTB.Font, objForeBrush, objRect, objFormat);
                                }
                            }
                            finally { objFormat.Dispose(); }
                        }
                        finally { objForeBrush.Dispose(); }

                        if (Type == CrawlType.RSSFeed)
                        {
                            // Recorded after drawing so the next pass can spot unchanged feed
                            // text.
                            cllLastRSSFeedText[strFilename] = objRTB.Text;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(strFilename))
                {
                    if (Type == CrawlType.RSSFeed)
                    {
                        try
                        {
                            ImageCodecInfo pngInfo = null;
                            // Finds the encoder whose MIME type is image/png and passes it a
                            // quality parameter of 100.
                            EncoderParameter objQuality = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)100);
                            ImageCodecInfo[] arrayICI = ImageCodecInfo.GetImageEncoders();
                            
                            EncoderParameters objEncoderParameters = new EncoderParameters(1);
                            objEncoderParameters.Param[0] = objQuality;

                            for (int a = 0; a < arrayICI.Length; a++)
                            {
                                if (arrayICI[a].MimeType == "image/png")
                                {
                                    pngInfo = arrayICI[a];
                                    break;
                                }
                            }

                            using (MemoryStream ms = new MemoryStream())
                            {
                                bmp.Save(ms, pngInfo, objEncoderParameters);
                                
                                byte[] array = ms.ToArray();
                                File.WriteAllBytes(strFilename, array);
                            }
                            objQuality.Dispose();
                            objEncoderParameters.Dispose();
                        }
                        catch (Exception ex)
                        {
                            clsFunctions.subSaveLog("An error has occurred in subSaveBitmap for " + strFilename + System.Environment.NewLine + ex.Message);
                            // Only a GDI+ ExternalException falls back to writing BMP-encoded
                            // bytes under the same .png name; other errors leave the file
                            // unchanged.
                            if (ex is System.Runtime.InteropServices.ExternalException)
                            {
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    bmp.Save(ms, ImageFormat.Bmp);
                                    byte[] array = ms.ToArray();
                                    File.WriteAllBytes(strFilename, array);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Finance output is saved as PNG directly; the .rtf replacement changes
                        // nothing for a .png name.
                        bmp.Save(strFilename.Replace(".rtf", ".png"), ImageFormat.Png);
                    }
                }
                else
                {
                    // A null or empty name is only logged; the bitmap is still disposed below.
                    clsFunctions.subSaveLog("filename is null");
                }
                bmp.Dispose();
            }
            catch (Exception ex)
            {
                clsFunctions.subSaveLog("A general error has occurred in subSaveBitmap for " + strFilename + ex.Message);
            }

        }

        /// <summary>
        /// Shows frmOptions modally and disposes it once it closes.
        /// </summary>
        private void frequencyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (frmOptions objOptions = new frmOptions())
            {
                objOptions.ShowDialog();
            }
        }

        private Font SetFontFinal(string strFontName, Font objOriginalFont)
        {

            // GDI+ puts in another family when the requested name is not installed, so a different
            // Name means the font is missing. In that case Arial of the same size and style is
            // returned, with the size read as pixels. When the name matches, the original font
            // object is returned unchanged.
            using (Font theFont = new Font(strFontName, objOriginalFont.Size, objOriginalFont.Style, GraphicsUnit.Pixel))
            if (theFont.Name == strFontName)
                return objOriginalFont; //font existed
            return new Font("Arial", objOriginalFont.Size, objOriginalFont.Style, GraphicsUnit.Pixel);

        }




        #endregion
    }

}
