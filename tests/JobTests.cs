/*
 * xUnit tests that run the converter once over a shared folder holding one media source of each
 * job type, converted every second, and check the PNGs and log lines it produces; a separate test
 * starts its own run to check that a changed media list converts at once. The fixture points the
 * weather address at local XML files, writes a feed, finance data, substitution values, RTF,
 * layouts and crawls, some of them unreadable, and lists their PNG names in Settings/Variables.txt
 * before starting. Each test waits for its own output, since all share one running process.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace GarlaFen.Tests
{
    /// <summary>
    /// One user's folder holding a media file for each conversion job, converted every second.
    /// </summary>
    public sealed class JobsFixture : IDisposable
    {
        public readonly Converter Run = new Converter();

        public JobsFixture()
        {
            string strConfig = Run.Path2("GarlaFen.exe.config");
            // Replaces every value attribute ending in {0} with a file URI of the folder plus
            // {0}.xml; with folder /tmp/garlafen-ab, location Boston reads
            // /tmp/garlafen-ab/Boston.xml.
            File.WriteAllText(strConfig, Regex.Replace(File.ReadAllText(strConfig), "value=\"[^\"]*\\{0\\}\"", "value=\"" + new Uri(Run.Folder + "/").AbsoluteUri + "{0}.xml\""));
            using (var objIcon = new Bitmap(16, 16))
            {
                // Magenta fills the icon so the weather test can find it as pixels of exactly
                // (255, 0, 255).
                using (Graphics g = Graphics.FromImage(objIcon)) g.Clear(Color.Magenta);
                objIcon.Save(Run.Path2("sunny.png"), ImageFormat.Png);
            }
            Run.Write("Boston.xml", "<xml_api_reply version=\"1\"><weather><forecast_information><city data=\"Boston, MA\"/></forecast_information>"
                + "<current_conditions><condition data=\"Clear\"/><temp_f data=\"41\"/><temp_c data=\"5\"/><humidity data=\"Humidity: 45%\"/><icon data=\"" + Run.Path2("sunny.png") + "\"/><wind_condition data=\"Wind: N at 7 mph\"/></current_conditions>"
                + "<forecast_conditions><day_of_week data=\"Sun\"/><low data=\"30\"/><high data=\"45\"/><icon data=\"" + Run.Path2("sunny.png") + "\"/><condition data=\"Clear\"/></forecast_conditions>"
                + "<forecast_conditions><day_of_week data=\"Mon\"/><low data=\"28\"/><high data=\"50\"/><icon data=\"" + Run.Path2("sunny.png") + "\"/><condition data=\"Rain\"/></forecast_conditions></weather></xml_api_reply>");
            // problem_cause makes Nowhere a place the service does not know, which the weather
            // test expects in the log.
            Run.Write("Nowhere.xml", "<xml_api_reply version=\"1\"><weather><problem_cause data=\"\"/></weather></xml_api_reply>");
            Run.Write("feed.xml", "<rss version=\"2.0\"><channel><title>Town News</title><item><title>Bridge opens</title><description>The &lt;b&gt;new&lt;/b&gt; bridge opens today.</description></item>"
                + "<item><title>Fair on Sunday</title><description>Rides and music all day.</description></item></channel></rss>");
            // One company with a positive change and one with a negative, for the green and red
            // check.
            Run.Write("finance.xml", "<finances>" + Company("UPCO", "Up Corporation", "12.50", "+0.52") + Company("DNCO", "Down, Inc.", "7.25", "-1.10") + "</finances>");

            // Replacement texts far longer than their tokens, so the width check shows they were
            // applied.
            Run.Write("Substitute.val", "[SUBSTITUTIONS]\r\nShort Day Of Week (Tue)=Wednesday, a long day indeed\r\nDay Of Month (17)=seventeenth\r\n");
            // \fs40 is 40 half-points, one 20-point line, which the test expects drawn 35 pixels
            // high.
            Run.Write("Media/x.rtf", @"{\rtf1\ansi{\fonttbl{\f0 DejaVu Sans;}}\f0\fs40 #1 news: #Tue# the #17#\par}");

            RichEdit50 objShadow = Converter.Box("Shadow", new Rectangle(10, 10, 300, 40));
            objShadow.Effect = RichEdit50.TextEffect.Shadow;
            objShadow.EffectColor = Color.Red;
            RichEdit50 objGradient = Converter.Box("#1 Gradient #17#", new Rectangle(10, 100, 300, 40));
            objGradient.Gradient = RichEdit50.GradientStyle.Vertical;
            objGradient.GradientColor1 = Color.Lime;
            objGradient.GradientColor2 = Color.Green;
            // QTY=2 matches the two boxes in the blob; one has a red shadow, the other a vertical
            // lime-to-green gradient.
            Run.Write("Media/y.var", Converter.Embedded("[PNLCANVAS]\r\nWidth=400\r\nHeight=200\r\nZoomPercentage=1\r\n[RICHTEXTBOX]\r\nQTY=2\r\n", new List<RichEdit50> { objShadow, objGradient }));
            // An empty Width and no blob: converting it is logged as an error, and its PNG must
            // not show the boxes of the layout before it.
            Run.Write("Media/v.var", "[PNLCANVAS]\r\nWidth=\r\nHeight=200\r\n[RICHTEXTBOX]\r\nQTY=1\r\n");

            // The blob follows the sections directly, without marker lines; b.rtx has text that is
            // not base64 where the blob should be.
            Run.Write("Media/z.rtx", "[SETTINGS]\r\nType=Standard\r\n" + Converter.Blob(Converter.Box("Old #17#", new Rectangle(0, 0, 200, 40))));
            Run.Write("Media/b.rtx", "[SETTINGS]\r\nType=Standard\r\nnot a blob");

            // Three weather crawls: Fahrenheit, Celsius, and a place the service does not know.
            Run.Write("Media/wf.rtx", Converter.Embedded("[SETTINGS]\r\nType=Weather\r\n[PNLCANVAS]\r\nLocation=Boston\r\nFahrenheit=True\r\n", Converter.Box("", Rectangle.Empty)));
            Run.Write("Media/wc.rtx", Converter.Embedded("[SETTINGS]\r\nType=Weather\r\n[PNLCANVAS]\r\nLocation=Boston\r\nFahrenheit=False\r\n", Converter.Box("", Rectangle.Empty)));
            Run.Write("Media/wn.rtx", Converter.Embedded("[SETTINGS]\r\nType=Weather\r\n[PNLCANVAS]\r\nLocation=Nowhere\r\nFahrenheit=True\r\n", Converter.Box("", Rectangle.Empty)));

            // {0} takes the feed's path; u.rtx points at a file that does not exist.
            string strRSS = "[SETTINGS]\r\nType=RSSFeed\r\n[RSSFEED]\r\nUrl={0}\r\nTitle=True\r\nTitleSeparator=*\r\nDescription=True\r\nDescriptionSeparator=|\r\n";
            Run.Write("Media/r.rtx", Converter.Embedded(string.Format(strRSS, Run.Path2("feed.xml")), Converter.Box("", Rectangle.Empty)));
            Run.Write("Media/u.rtx", Converter.Embedded(string.Format(strRSS, Run.Path2("missing.xml")), Converter.Box("", Rectangle.Empty)));

            Run.Write("Media/f.rtx", Converter.Embedded("[SETTINGS]\r\nType=Finance\r\n[FINANCE]\r\nUrl=" + Run.Path2("finance.xml") + "\r\n", Converter.Box("", Rectangle.Empty)));

            // LF-only lines; X.png is upper case so the rewrite to lower case can be checked.
            Run.Write("Settings/Variables.txt", "b.png\nX.png\ny.png\nv.png\nz.png\nwf.png\nwc.png\nwn.png\nr.png\nu.png\nf.png\n");
            // An interval of one second, so every job is converted again and again while the tests
            // run.
            Run.Start("1");
        }

        private static string Company(string strSymbol, string strCompany, string strLast, string strChange)
        {
            return "<finance><symbol data=\"" + strSymbol + "\"/><company data=\"" + strCompany + "\"/><last data=\"" + strLast + "\"/><high data=\"13\"/><low data=\"7\"/><open data=\"10\"/><change data=\"" + strChange + "\"/></finance>";
        }

        public void Dispose()
        {
            Run.Dispose();
        }
    }

    public class JobTests : IClassFixture<JobsFixture>
    {
        private readonly Converter Run;

        public JobTests(JobsFixture objFixture)
        {
            Run = objFixture.Run;
        }

        private static bool Dark(Color c)
        {
            // Opaque and dark in all channels, i.e. black text drawn rather than transparent
            // background.
            return c.A > 128 && c.R < 100 && c.G < 100 && c.B < 100;
        }

        [Fact]
        public void MediaListIsRewrittenInLowerCase()
        {
            // Waits for the lower-case line, then checks no upper-case one is left.
            Assert.True(Run.WaitFor(() => File.ReadAllText(Run.Path2("Settings/Variables.txt")).Contains("\nx.png")), "Variables.txt not rewritten");
            Assert.DoesNotContain("X.png", File.ReadAllText(Run.Path2("Settings/Variables.txt")));
        }

        [Fact]
        public void RtfIsDrawnSizedToItsTextWithTheSubstitutes()
        {
            Bitmap objPng = Run.Png("x.png");
            // 35 pixels is the one 20-point line; the width over 400 comes from the long
            // substitutes.
            Assert.Equal(35, objPng.Height);
            Assert.True(objPng.Width > 400, "variables not replaced: " + objPng.Width);
        }

        [Fact]
        public void LayoutDrawsEachBoxWithItsEffectAndGradientAndABrokenOneIsLoggedWithoutTheLastOnesBoxes()
        {
            Bitmap objPng = Run.Png("y.png");
            Assert.Equal(new Size(400, 200), objPng.Size);
            Assert.True(Converter.HasColor(objPng, c => c.A > 128 && c.R > 200 && c.G < 60 && c.B < 60), "no red shadow");
            Assert.True(Converter.HasColor(objPng, c => c.A > 128 && c.G > 200 && c.R < 60 && c.B < 60), "no lime gradient");
            // Png also asserts v.png was written; it must be free of dark text pixels.
            Assert.False(Converter.HasColor(Run.Png("v.png"), Dark), "the last layout's boxes drawn");
            Assert.Contains("error occurred opening " + Run.Path2("Media/v.png"), Run.Log);
        }

        [Fact]
        public void OldStandardCrawlIsDrawnAndABrokenBlobIsLogged()
        {
            Assert.True(Converter.HasColor(Run.Png("z.png"), Dark));
            Assert.Contains("error occurred opening b.png", Run.Log);
        }

        [Fact]
        public void WeatherIsDrawnWithItsIconsInEitherScaleAndAnUnknownPlaceIsLogged()
        {
            Bitmap objF = Run.Png("wf.png"), objC = Run.Png("wc.png");
            Assert.True(Converter.HasColor(objF, c => c == Color.FromArgb(255, 0, 255)), "no icon");
            // One wide, short crawl line; the two scales give different text and so different
            // widths.
            Assert.True(objF.Width > 600 && objF.Height < 60, objF.Size.ToString());
            Assert.NotEqual(objF.Width, objC.Width);
            // Polled rather than read once, so the line may appear at any time within the wait.
            Assert.True(Run.WaitFor(() => Run.Log.Contains("weather information for Nowhere.Location Not Found")), Run.Log);
        }

        [Fact]
        public void RssFeedIsOneCrawlLineNotRedrawnWhenUnchangedAndAnUnreadableFeedIsLogged()
        {
            Bitmap objPng = Run.Png("r.png");
            Assert.True(objPng.Width > 600 && objPng.Height < 60, objPng.Size.ToString());
            DateTime dtWritten = File.GetLastWriteTimeUtc(Run.Path2("Media/r.png"));
            // Three seconds span about three one-second passes; an unchanged write time means the
            // unchanged feed was not redrawn.
            Thread.Sleep(3000);
            Assert.Equal(dtWritten, File.GetLastWriteTimeUtc(Run.Path2("Media/r.png")));
            Assert.Contains("Unable to read this RSS Feed: " + Run.Path2("missing.xml"), Run.Log);
        }

        [Fact]
        public void FinanceShowsARiseInGreenAndAFallInRed()
        {
            Bitmap objPng = Run.Png("f.png");
            // G > 100 lets a mid green such as Color.Green (0, 128, 0) pass.
            Assert.True(Converter.HasColor(objPng, c => c.A > 128 && c.G > 100 && c.R < 60 && c.B < 60), "no green rise");
            Assert.True(Converter.HasColor(objPng, c => c.A > 128 && c.R > 200 && c.G < 60 && c.B < 60), "no red fall");
        }
    }

    public class WatcherTests
    {
        [Fact]
        public void ANewMediaListConvertsAtOnceWithoutWaitingForTheTimer()
        {
            using (var Run = new Converter())
            {
                Run.Write("Media/a.rtf", @"{\rtf1\ansi\f0\fs40 first\par}");
                Run.Write("Media/n.rtf", @"{\rtf1\ansi\f0\fs40 next\par}");
                Run.Write("Settings/Variables.txt", "a.png\n");
                // A 600-second interval keeps the timer from firing within the 30-second wait, so
                // n.png can only come from reacting to the changed list.
                Run.Start("600");
                // Waiting for a.png first makes the rewrite below a change made after the program
                // has started.
                Run.Png("a.png");
                Run.Write("Settings/Variables.txt", "n.png\n");
                Assert.True(Run.WaitFor(() => File.Exists(Run.Path2("Media/n.png"))), "n.png not written; log: " + Run.Log);
            }
        }
    }
}
