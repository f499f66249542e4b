/*
 * A text box for the canvas that keeps, beside its RichTextBox state, a transparency flag, a text
 * effect with its colour and a two-colour gradient, and serializes all of it by hand through
 * ISerializable as named values. A custom SerializationBinder lets a stream name the box by any
 * namespace-qualified RichEdit50 and accepts besides it only a list of boxes and the font, colour
 * and rectangle types the box writes, so a stream naming any other type fails with a
 * SerializationException.
 */
namespace GarlaFen
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Runtime.Serialization;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;

    /// <summary>
    /// A text box of the canvas: a RichTextBox that also carries its text effect, gradient and
    /// transparency, and serializes with its formatted text, bounds, font and colours.
    /// </summary>
    [Serializable]
    public class RichEdit50 : RichTextBox, ISerializable
    {
        /// <summary>
        /// Stored as its int value, so renumbering a member changes what already stored data means.
        /// </summary>
        public enum TextEffect
        {
            None = 0,
            Edge = 1,
            Shadow = 2
        };

        public enum GradientStyle
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2
        };

        /// <summary>
        /// Only the transparency flag is set here; Effect and Gradient start at their zero member,
        /// None.
        /// </summary>
        public RichEdit50(bool blnTransparent)
        {
            Transparent = blnTransparent;
        }

        /// <summary>
        /// Reads back every name GetObjectData writes, so a value added there must be read here
        /// too, and a name missing from the stream throws. Rtf is set after Font and the colours,
        /// so the per-run formatting it carries is what the text keeps.
        /// </summary>
        protected RichEdit50(SerializationInfo info, StreamingContext context)
        {
            Font = (Font)info.GetValue("Font", typeof(Font));
            ForeColor = (Color)info.GetValue("ForeColor", typeof(Color));
            BackColor = (Color)info.GetValue("BackColor", typeof(Color));
            Rtf = info.GetString("Rtf");
            Bounds = (Rectangle)info.GetValue("Bounds", typeof(Rectangle));
            Transparent = info.GetBoolean("Transparent");
            BackColorTransparent = info.GetBoolean("BackColorTransparent");
            PanelBackColor = (Color)info.GetValue("PanelBackColor", typeof(Color));
            Effect = (TextEffect)info.GetInt32("Effect");
            EffectColor = (Color)info.GetValue("EffectColor", typeof(Color));
            Gradient = (GradientStyle)info.GetInt32("Gradient");
            GradientColor1 = (Color)info.GetValue("GradientColor1", typeof(Color));
            GradientColor2 = (Color)info.GetValue("GradientColor2", typeof(Color));
        }

        public bool Transparent { get; set; }

        public bool BackColorTransparent { get; set; }

        public Color PanelBackColor { get; set; }

        public TextEffect Effect { get; set; }

        public Color EffectColor { get; set; }

        public GradientStyle Gradient { get; set; }

        public Color GradientColor1 { get; set; }

        public Color GradientColor2 { get; set; }

        /// <summary>
        /// Effect and Gradient go in as ints to match the GetInt32 reads in the serialization
        /// constructor.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Font", Font);
            info.AddValue("ForeColor", ForeColor);
            info.AddValue("BackColor", BackColor);
            info.AddValue("Rtf", Rtf);
            info.AddValue("Bounds", Bounds);
            info.AddValue("Transparent", Transparent);
            info.AddValue("BackColorTransparent", BackColorTransparent);
            info.AddValue("PanelBackColor", PanelBackColor);
            info.AddValue("Effect", (int)Effect);
            info.AddValue("EffectColor", EffectColor);
            info.AddValue("Gradient", (int)Gradient);
            info.AddValue("GradientColor1", GradientColor1);
            info.AddValue("GradientColor2", GradientColor2);
        }
    }

    /// <summary>
    /// Binds the RichEdit50 named in serialized data, whatever namespace and assembly an earlier
    /// build wrote, to this program's RichEdit50; of other types only a list of them and what they
    /// carry bind, and any other type is refused.
    /// </summary>
    public sealed class Version1ToVersion2DeserializationBinder : SerializationBinder
    {
        /// <summary>
        /// Compared by FullName, so a closed generic's name must carry this assembly's qualified
        /// RichEdit50 name, which the rewrite in BindToType supplies.
        /// </summary>
        private static readonly Type[] arrCarried = { typeof(List<RichEdit50>), typeof(Font), typeof(FontStyle), typeof(GraphicsUnit), typeof(Color), typeof(Rectangle) };

        public override Type BindToType(string assemblyName, string typeName)
        {
            // The assembly name is ignored: "RichEdit50" and "Any.Namespace.RichEdit50" both bind
            // to this class.
            if (Regex.IsMatch(typeName, @"^([\w.]+\.)?RichEdit50$"))
            {
                return typeof(RichEdit50);
            }

            // Rewrites a bracketed RichEdit50 argument, e.g. List`1[[Ns.RichEdit50, Asm,
            // Version=…]], to this assembly's qualified name, so the whole name equals
            // typeof(List<RichEdit50>).FullName.
            typeName = Regex.Replace(typeName, @"\[([\w.]+\.)?RichEdit50, [^\]]+\]", "[" + typeof(RichEdit50).AssemblyQualifiedName + "]");
            Type type = Array.Find(arrCarried, objType => objType.FullName == typeName);
            if (type == null)
                throw new SerializationException("Unexpected type in embedded text box data: " + typeName);
            return type;
        }
    }
}
