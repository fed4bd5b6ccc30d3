/*
 * Plain holder for one on-screen button: its click ID, position, size, style flags and label text,
 * with every field zeroed or empty by default.
 */
using IS_Enums = LfsInSimLib.IS_Enums;

namespace LFS_TeamSpeak
{
    class LFSButton
    {
        public byte clickID;
        /// <summary>
        /// Left and top are int fields, but the convenience constructor takes them as bytes, so
        /// values set through it stay within 0–255.
        /// </summary>
        public int l, t;
        public byte w, h;
        public IS_Enums.ButtonStyleFlagsEnum style;
        public string text;
        public LFSButton()
        {
            clickID = 0;
            l = 0; t = 0;
            w = 0; h = 0;
            style = 0;
            text = "";
        }
        // Convenience Constructor
        public LFSButton(byte buttonID, byte left, byte top, byte width, byte height, IS_Enums.ButtonStyleFlagsEnum btnStyle, string btnText)
        {
            clickID = buttonID;
            l = left; t = top;
            w = width; h = height;
            style = btnStyle;
            text = btnText;
        }
    }
}
