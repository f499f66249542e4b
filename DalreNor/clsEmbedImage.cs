/*
 * Stores an Image inside a text file and reads it back by binary-serializing it to Base64 and
 * appending it between lead-in and lead-out marker lines. EmbedImageToFile writes an empty
 * IMAGE/Data value through IniFile, removes any earlier marked block, then appends the new one.
 * LoadFile reads the whole file, keeps the text before the first lead-in as Notes, and decodes the
 * text between the markers into FilesImage. Deserialization goes through a binder that accepts
 * only Image-derived types.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;

namespace DalreNor
{
    class clsEmbedImage
    {
        public string Notes = "Here is some file notes";
        private string jpegDataToEmbed;
        private static string jpegLeadIn = "BOJPEGEMBED";
        private static string jpegLeadOut = "EOJPEGEMBED";
        public Image FilesImage;

        #region Convert Image to String and String to Image

        // *****************************
        // SERIALIZE IMAGE TO STRING *
        // ****************************
        private string imageToString(Image imageToEmbed)
        {
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            MemoryStream memoryStream = new MemoryStream();
            binaryFormatter.Serialize(memoryStream, imageToEmbed);
            // Base64 turns the serialized bytes into plain text, so they can go through
            // StreamWriter and ReadToEnd without being altered.
            return Convert.ToBase64String(memoryStream.ToArray());
        }
        #endregion

        #region Embed Image To File

        /// <summary>
        /// Just insert our string at the end of the tvt file.
        /// </summary>
        public void EmbedImageToFile(string path, Image imageToEmbed)
        {
            jpegDataToEmbed = imageToString(imageToEmbed);

            var tvtFile = new IniFile(path);
            // The value is written empty because the image data lives only in the marker block
            // appended below, not in the ini entry.
            tvtFile.IniWriteValue("IMAGE", "Data", string.Empty);

            //Drop an image embedded before, so that the new one is the one loaded back
            File.WriteAllText(path, Regex.Replace(File.ReadAllText(path), jpegLeadIn + @"[\s\S]*?" + jpegLeadOut + @"\r?\n?", string.Empty));

            //Create lead in and lead out strings to the file
            using (var sw = new StreamWriter(path, true))
            {
                // Each marker goes on its own line, and the removal regex also takes the line
                // break after the lead-out, so repeated embeds leave no stray blank lines.
                sw.WriteLine(jpegLeadIn);
                sw.WriteLine(jpegDataToEmbed);
                sw.WriteLine(jpegLeadOut);
                sw.Close();
            }
        }
        #endregion

        #region Load File and get Image from String
        private Image stringToImage(string inputString)
        {
            try
            {
                // GENERATE BITMAP FROM BYTE ARRAY
                var memoryStream = new MemoryStream(Convert.FromBase64String(inputString));
                var binaryFormatter = new BinaryFormatter();
                // Deserialized types are checked by ImageOnlyBinder, so data that names a
                // non-Image type throws instead of being built.
                binaryFormatter.Binder = new ImageOnlyBinder();
                var returnImage = (Image)binaryFormatter.Deserialize(memoryStream);
                return returnImage;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Looks through data File and attempts to get an image.
        /// </summary>
        public void LoadFile(string path)
        {
            string allText;

            //Open our file and grab all text.
            using (var sr = new StreamReader(path))
            {
                allText = sr.ReadToEnd();
                sr.Close();
            }

            if (allText.Contains(jpegLeadIn))
            {
                // If there is no lead-in, Notes keeps its previous value and FilesImage is left
                // unchanged.
                Notes = allText.Substring(0, allText.IndexOf(jpegLeadIn));

                // For example, with the lead-in at index 10 and the lead-out at 50, this takes 40
                // characters starting at the lead-in, which leaves out the lead-out. If the
                // lead-out is missing, IndexOf gives -1, the length is negative, and Substring
                // throws ArgumentOutOfRangeException.
                var imgStr = allText.Substring(allText.IndexOf(jpegLeadIn), allText.IndexOf(jpegLeadOut) - allText.IndexOf(jpegLeadIn));

                imgStr = imgStr.Replace(jpegLeadIn, "");
                imgStr = imgStr.Replace(jpegLeadOut, "");

                // The line breaks left around the Base64 text are harmless, because
                // Convert.FromBase64String skips whitespace.
                FilesImage = stringToImage(imgStr);
            }
        }

        private sealed class ImageOnlyBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Passing false returns null for a name that cannot be resolved, and that case is
                // rejected together with any type not assignable to Image.
                var type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !typeof(Image).IsAssignableFrom(type))
                    throw new SerializationException("Unexpected type in embedded image data.");
                return type;
            }
        }

        #endregion
    }
}
