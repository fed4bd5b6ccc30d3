/*
 * Holds every user setting as a tree of small classes that is saved to and read from an XML file.
 * Each class sets its defaults in its parameterless constructor. XmlSerializer calls that
 * constructor before reading, so any element missing from a file keeps its default. Configuration
 * builds every sub-object and picks the two button styles, and its static Serialize and
 * Deserialize methods write and read the whole tree.
 */
using System;
using IS_Enums = LfsInSimLib.IS_Enums;
using System.Xml.Serialization;
using System.IO;

namespace LFS_TeamSpeak
{
    public class HostConfiguration
    {
        public string Host, Port, AdminPassword;
        public HostConfiguration()
        {
            Host = "127.0.0.1";
            Port = "29999";
            AdminPassword = "";
        }
        public string getHostString()
        {
            return Host + ":" + Port;
        }
    }
    public class GeneralOptionsConfiguration
    {
        public bool DrawMe, AnnouncePlayerMovements;
        public string AnnouncePrefix;
        public GeneralOptionsConfiguration()
        {
            DrawMe = true;
            AnnouncePlayerMovements = true;
            AnnouncePrefix = "^2LFS TeamSpeak: ";
        }
    }
    public class ButtonPositionConfiguration
    {
        /// <summary>
        /// These byte fields keep positions and sizes within 0–255. The offsets are int so they can
        /// be negative, as the default yOffset of -5 is.
        /// </summary>
        public byte Width, Height, xFirst, xLimit, yFirst, yLimit;
        public int xOffset, yOffset;

        public ButtonPositionConfiguration()
        {
            Width = 25;
            Height = 5;
            xFirst = 0;
            xOffset = 0;
            xLimit = 110;
            yFirst = 150;
            yOffset = -5;
            yLimit = 30;
        }
    }
    public class ButtonStyleConfiguration 
    {
        /// <summary>
        /// The constructor leaves this at its zero value, and Configuration assigns the style for
        /// each instance it creates.
        /// </summary>
        public IS_Enums.ButtonStyleFlagsEnum Style;
        public ButtonStyleConfiguration()
        {
        }
    }
    public class ButtionOptionConfiguration
    {
        public byte FirstButtonID, MaxNumberButtons;
        public ButtionOptionConfiguration()
        {
            FirstButtonID = 0;
            MaxNumberButtons = 24;
        }
    }

    [Serializable]
    public class Configuration
    {
        /// <summary>
        /// Written as an attribute on the root element rather than as a child element.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public byte ConfigFileVersion;

        // Subclass Variables
        public HostConfiguration InSimHost;
        public GeneralOptionsConfiguration GeneralOptions;
        public ButtionOptionConfiguration ButtonOptions;
        public ButtonPositionConfiguration ButtonPositions;
        public ButtonStyleConfiguration SpeakerButtonStyle;
        public ButtonStyleConfiguration InactiveButtonStyle;
        // Default constructor.
        public Configuration()
        {
            ConfigFileVersion = 1; // Doesn't ever need to change as long as our format doesn't change. So we'll just set the default

            // Initialize the sub-classes
            InSimHost = new HostConfiguration();
            GeneralOptions = new GeneralOptionsConfiguration();
            ButtonOptions = new ButtionOptionConfiguration();
            ButtonPositions = new ButtonPositionConfiguration();
            SpeakerButtonStyle = new ButtonStyleConfiguration();
            InactiveButtonStyle = new ButtonStyleConfiguration();

            // Customize the button settings
            SpeakerButtonStyle.Style = IS_Enums.ButtonStyleFlagsEnum.ISB_DARK | IS_Enums.ButtonStyleFlagsEnum.ISB_C1;
            InactiveButtonStyle.Style = IS_Enums.ButtonStyleFlagsEnum.ISB_LIGHT;
        }

        /// <summary>
        /// Overwrites any file already at the path. The serializer is built from the runtime type
        /// of the object passed in.
        /// </summary>
        public static void Serialize(string file, Configuration c)
        {
            System.Xml.Serialization.XmlSerializer s = new System.Xml.Serialization.XmlSerializer(c.GetType());
            TextWriter w = File.CreateText(file);
            s.Serialize(w, c);
            w.Flush();
            w.Close();
        }

        /// <summary>
        /// Throws if the file is missing or its XML does not match. The finally block closes the
        /// reader either way, and the exception passes on to the caller.
        /// </summary>
        public static Configuration Deserialize(string file)
        {
            System.Xml.Serialization.XmlSerializer s = new System.Xml.Serialization.XmlSerializer(typeof(Configuration));
            TextReader r = File.OpenText(file);
            Configuration c;
            try
            {
                c = (Configuration)s.Deserialize(r);
            }
            finally
            {
                r.Close();
            }
            return c;
        }
    }
}
