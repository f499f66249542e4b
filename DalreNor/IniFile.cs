using System.IO;
using System.Text.RegularExpressions;

namespace DalreNor
{
    /// <summary>
    /// Reads and writes the [section] key=value lines of a file in managed code. Section and key
    /// names match whatever their case; the rest of the file, an embedded blob too, stays as it was.
    /// </summary>
    public class IniFile
    {
        public string path;

        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        /// <summary>
        /// Writes the value under the key in the section, creating the file, section or key as needed.
        /// </summary>
        public void IniWriteValue(string Section, string Key, string Value)
        {
            string strText = File.Exists(path) ? File.ReadAllText(path) : string.Empty;
            Match objSection;
            Match objKey = FindKey(strText, Section, Key, out objSection);
            int intBody = objSection.Groups["body"].Index;

            if (objKey.Success)
            {
                Group objValue = objKey.Groups["value"];
                strText = strText.Remove(intBody + objValue.Index, objValue.Length).Insert(intBody + objValue.Index, Value);
            }
            else if (objSection.Success)
            {
                strText = strText.Insert(intBody, Key + "=" + Value + "\r\n");
            }
            else
            {
                if (strText.Length > 0 && !strText.EndsWith("\n"))
                {
                    strText += "\r\n";
                }
                strText += "[" + Section + "]\r\n" + Key + "=" + Value + "\r\n";
            }

            File.WriteAllText(path, strText);
        }

        /// <summary>
        /// Reads the trimmed value of the key in the section; empty when the file, section or key is missing.
        /// </summary>
        public string IniReadValue(string Section, string Key)
        {
            if (!File.Exists(path))
            {
                return string.Empty;
            }

            Match objSection;
            Match objKey = FindKey(File.ReadAllText(path), Section, Key, out objSection);
            return objKey.Success ? objKey.Groups["value"].Value.Trim() : string.Empty;
        }

        /// <summary>
        /// Finds the section (its lines up to the next section are the group "body") and the key within it.
        /// </summary>
        private static Match FindKey(string strText, string Section, string Key, out Match objSection)
        {
            const RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.Multiline;
            objSection = Regex.Match(strText, @"^[ \t]*\[" + Regex.Escape(Section) + @"\][^\n]*\n?(?<body>(?:(?![ \t]*\[)[^\n]*(?:\n|$))*)", options);
            return Regex.Match(objSection.Groups["body"].Value, @"^[ \t]*" + Regex.Escape(Key) + @"[ \t]*=(?<value>[^\r\n]*)", options);
        }
    }
}
