/*
 * Runs four parts of the program end to end against temp files, memory streams and live forms:
 * IniFile in files that also carry an embedded blob, clsEmbedImage storing and reloading a bitmap,
 * RichEdit50 read back through Version1ToVersion2DeserializationBinder, and the frmMain tray menu.
 * Each file test deletes its temp files in a finally block, so a failed assertion still cleans up.
 * The form test answers its dialog from a timer, because the menu click is expected to return only
 * after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using DalreNor;
using Xunit;

namespace GarlaFen.Tests
{
    public class PartTests
    {
        /// <summary>
        /// Builds a unique path in the temp directory from a hyphen-free Guid. The file is not
        /// created here, so a test starts from a missing file unless it writes one.
        /// </summary>
        private static string TempFile()
        {
            return Path.Combine(Path.GetTempPath(), "garlafen-" + Guid.NewGuid().ToString("N") + ".tvt");
        }

        [Fact]
        public void IniFileReadsPastABlobAndWritesWithoutTouchingTheRest()
        {
            string strPath = TempFile();
            try
            {
                var objIni = new IniFile(strPath);
                // Reading from a file that does not exist yet gives an empty string rather than
                // throwing.
                Assert.Equal("", objIni.IniReadValue("SUBSTITUTIONS", "Day Of Month (17)"));
                objIni.IniWriteValue("SUBSTITUTIONS", "Day Of Month (17)", "17");
                Assert.Equal("[SUBSTITUTIONS]\r\nDay Of Month (17)=17\r\n", File.ReadAllText(strPath));

                // The lines between BORTBEMBED and EORTBEMBED are not key=value pairs, and one
                // holds a bracket. The reads below must not parse them, and the writes must not
                // disturb them.
                File.WriteAllText(strPath, "[SETTINGS]\r\nType = Weather \r\n[PNLCANVAS]\r\nWidth=40\r\nBORTBEMBED\r\nQUJD[RA==\r\nEORTBEMBED\r\n");
                // Section and key names match regardless of case, and spaces are trimmed, so "Type
                // = Weather " reads as "Weather".
                Assert.Equal("Weather", objIni.IniReadValue("settings", "TYPE"));
                Assert.Equal("40", objIni.IniReadValue("PNLCANVAS", "Width"));
                // A key is looked up only in its own section, and a missing section also gives "".
                Assert.Equal("", objIni.IniReadValue("PNLCANVAS", "Type"));
                Assert.Equal("", objIni.IniReadValue("RSSFEED", "Width"));

                objIni.IniWriteValue("pnlcanvas", "width", "80");
                objIni.IniWriteValue("PNLCANVAS", "Height", "20");
                objIni.IniWriteValue("IMAGE", "Data", "");
                // The existing Width line is rewritten in place despite the lower-case names, and
                // the new Height key goes directly under its header. The unknown IMAGE section is
                // appended with an empty value, and every other line stays as it was, including
                // the untrimmed Type line.
                Assert.Equal("[SETTINGS]\r\nType = Weather \r\n[PNLCANVAS]\r\nHeight=20\r\nWidth=80\r\nBORTBEMBED\r\nQUJD[RA==\r\nEORTBEMBED\r\n[IMAGE]\r\nData=\r\n", File.ReadAllText(strPath));
            }
            finally { File.Delete(strPath); }
        }

        [Fact]
        public void EmbeddedImageLoadsBackFromANewFileAndFromAnIniFile()
        {
            // strIni holds INI text that must survive the embed, and strPlain never gets an image.
            string strNew = TempFile(), strIni = TempFile(), strPlain = TempFile();
            try
            {
                var objImage = new Bitmap(3, 2);
                // Only pixel (1,1) is set and (0,0) keeps the bitmap's default, so both a changed
                // and an untouched pixel are compared.
                objImage.SetPixel(1, 1, Color.FromArgb(255, 10, 200, 30));
                File.WriteAllText(strIni, "[NOTES]\r\nText=hello\r\n");
                File.WriteAllText(strPlain, "[NOTES]\r\nText=hello\r\n");
                foreach (string strPath in new[] { strNew, strIni })
                {
                    new clsEmbedImage().EmbedImageToFile(strPath, objImage);
                    var objLoaded = new clsEmbedImage();
                    objLoaded.LoadFile(strPath);
                    var objBack = (Bitmap)objLoaded.FilesImage;
                    Assert.Equal(objImage.Size, objBack.Size);
                    Assert.Equal(objImage.GetPixel(1, 1), objBack.GetPixel(1, 1));
                    Assert.Equal(objImage.GetPixel(0, 0), objBack.GetPixel(0, 0));
                }
                Assert.Equal("hello", new IniFile(strIni).IniReadValue("NOTES", "Text"));

                var objNewImage = new Bitmap(3, 2);
                objNewImage.SetPixel(1, 1, Color.FromArgb(255, 200, 10, 30));
                // A second embed into the same file must replace the first image, while Notes
                // still begins with the original INI text.
                new clsEmbedImage().EmbedImageToFile(strIni, objNewImage);
                var objReloaded = new clsEmbedImage();
                objReloaded.LoadFile(strIni);
                Assert.Equal(objNewImage.GetPixel(1, 1), ((Bitmap)objReloaded.FilesImage).GetPixel(1, 1));
                Assert.StartsWith("[NOTES]\r\nText=hello\r\n", objReloaded.Notes);

                // A file with no embedded image loads with FilesImage null.
                var objNone = new clsEmbedImage();
                objNone.LoadFile(strPlain);
                Assert.Null(objNone.FilesImage);
            }
            finally { File.Delete(strNew); File.Delete(strIni); File.Delete(strPlain); }
        }

        /// <summary>
        /// Writes RichEdit50 under the names of an earlier build: another namespace and assembly.
        /// </summary>
        private sealed class EarlierBuild : SerializationBinder
        {
            private const string strOld = "Old.Editor.RichEdit50, OldEditor, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null";

            public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                // RichEdit50 is written under the old assembly and type name. Other types keep
                // their own names, except that RichEdit50's current assembly-qualified name inside
                // them is swapped for strOld, so List<RichEdit50> is written as a list of the old
                // type.
                assemblyName = serializedType == typeof(RichEdit50) ? "OldEditor, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null" : serializedType.Assembly.FullName;
                typeName = serializedType == typeof(RichEdit50) ? "Old.Editor.RichEdit50" : serializedType.FullName.Replace(typeof(RichEdit50).AssemblyQualifiedName, strOld);
            }

            /// <summary>
            /// The binder is only used for writing.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// objWriter picks the names written, and null keeps the formatter's own. The graph is
        /// always read back through the binder under test.
        /// </summary>
        private static T RoundTrip<T>(T objGraph, SerializationBinder objWriter)
        {
            using (var objStream = new MemoryStream())
            {
                new BinaryFormatter { Binder = objWriter }.Serialize(objStream, objGraph);
                // Serialize leaves the stream at its end, so it is rewound before Deserialize.
                objStream.Position = 0;
                return (T)new BinaryFormatter { Binder = new Version1ToVersion2DeserializationBinder() }.Deserialize(objStream);
            }
        }

        [Fact]
        public void RichEdit50KeepsItsTextAndPropertiesThroughTheBinderAloneAndInAListAndNoOtherTypeBinds()
        {
            // Font size 20 and the transparency flags are never set here, so they must come from
            // Converter.Box and survive serialization.
            RichEdit50 objBox = Converter.Box("Hello #17#", new Rectangle(5, 6, 120, 30));
            // Only the first five characters turn red; checking index 1 later shows that
            // formatting, not just text, was kept.
            objBox.Select(0, 5);
            objBox.SelectionColor = Color.Red;
            objBox.Effect = RichEdit50.TextEffect.Edge;
            objBox.EffectColor = Color.Blue;
            objBox.Gradient = RichEdit50.GradientStyle.Horizontal;
            objBox.GradientColor1 = Color.Lime;
            objBox.GradientColor2 = Color.Navy;
            objBox.PanelBackColor = Color.Yellow;

            // The three cases are current names, old names for a lone box, and old names as a
            // List's element type.
            foreach (RichEdit50 objBack in new[] { RoundTrip(objBox, null), RoundTrip(objBox, new EarlierBuild()), RoundTrip(new List<RichEdit50> { objBox }, new EarlierBuild()).Single() })
            {
                Assert.Equal("Hello #17#", objBack.Text.TrimEnd('\n')); // Mono reads the closing \par as a new line
                objBack.Select(1, 1);
                Assert.Equal(Color.Red.ToArgb(), objBack.SelectionColor.ToArgb());
                Assert.Equal(new Rectangle(5, 6, 120, 30), objBack.Bounds);
                Assert.Equal(20, objBack.Font.Size);
                Assert.True(objBack.Transparent && objBack.BackColorTransparent);
                Assert.Equal(RichEdit50.TextEffect.Edge, objBack.Effect);
                Assert.Equal(RichEdit50.GradientStyle.Horizontal, objBack.Gradient);
                Assert.Equal(new[] { Color.Blue, Color.Lime, Color.Navy, Color.Yellow }, new[] { objBack.EffectColor, objBack.GradientColor1, objBack.GradientColor2, objBack.PanelBackColor });
            }
            // A Bitmap must be refused by the reading binder.
            Assert.Throws<SerializationException>(() => RoundTrip<object>(new Bitmap(2, 2), null));
        }

        [Fact]
        public void TrayMenuOptionsSetsTheIntervalOnOkKeepsItOnCancelAndExitCloses()
        {
            var objMain = new frmMain();
            ToolStripItemCollection objMenu = objMain.notifyIcon1.ContextMenuStrip.Items;
            // The interval is stored in milliseconds, so 20000 should show in the dialog as 20
            // seconds.
            frmMain.intInterval = 20000;

            Answer(objMenu["frequencyToolStripMenuItem"], 20, 3, "btnOK");
            Assert.Equal(3000, frmMain.intInterval);
            // Cancel discards the typed 7.
            Answer(objMenu["frequencyToolStripMenuItem"], 3, 7, "btnCancel");
            Assert.Equal(3000, frmMain.intInterval);

            objMenu["exitToolStripMenuItem"].PerformClick();
            Assert.True(objMain.IsDisposed);
        }

        /// <summary>
        /// Opens the dialog from the menu, checks the seconds it shows, types new ones and presses the button.
        /// </summary>
        private static void Answer(ToolStripItem objItem, decimal decShown, decimal decTyped, string strButton)
        {
            decimal decSeen = 0;
            // This timer runs on the message loop of the open dialog and answers it from inside.
            using (var objTimer = new Timer { Interval = 100 })
            {
                objTimer.Tick += (s, e) =>
                {
                    frmOptions objOptions = Application.OpenForms.OfType<frmOptions>().FirstOrDefault();
                    // Ticks that come before the dialog is shown are skipped. Stopping first keeps
                    // a later tick from answering twice.
                    if (objOptions == null || !objOptions.Visible) return;
                    objTimer.Stop();
                    // Controls.Find also searches nested controls, and [0] throws if the control
                    // is missing.
                    var objSeconds = (NumericUpDown)objOptions.Controls.Find("nudFrequency", true)[0];
                    decSeen = objSeconds.Value;
                    objSeconds.Value = decTyped;
                    ((Button)objOptions.Controls.Find(strButton, true)[0]).PerformClick();
                };
                objTimer.Start();
                objItem.PerformClick();
            }
            // decSeen is set only by a tick, so it stays 0 if the dialog never showed.
            Assert.Equal(decShown, decSeen);
        }
    }
}
