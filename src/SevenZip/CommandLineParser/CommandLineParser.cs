/*
 * Holds plain data types for command-line parsing: the result for one switch, a set of allowed
 * sub-characters, and a switch form that pairs an ID string with a post-string flag; no parsing
 * logic lives here.
 */
using System.Collections;

namespace SevenZip.CommandLineParser
{
    public class SwitchResult
    {
        public bool ThereIs;
        public bool WithMinus;
        /// <summary>
        /// Created empty with each instance, so callers can add to it without a null check.
        /// </summary>
        public System.Collections.ArrayList PostStrings = new System.Collections.ArrayList();
        public int PostCharIndex;
        public SwitchResult()
        {
            ThereIs = false;
        }
    }

    class CommandSubCharsSet
    {
        public string Chars = "";
        public bool EmptyAllowed = false;
    }

    public class CommandForm
    {
        public string IDString = "";
        public bool PostStringMode = false;
        public CommandForm(string idString, bool postStringMode)
        {
            IDString = idString;
            PostStringMode = postStringMode;
        }
    }
}
