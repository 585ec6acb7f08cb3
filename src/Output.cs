/*
 * Sends every report line through one static delegate chosen by SetOutputType. SetOutputType must
 * succeed before any WriteLine call, because until then the delegate is null.
 */
using System;

namespace PerfStatus
{
    public static class Output
    {
        static	OutputDelegate	outputDel;

        public static bool SetOutputType(OutputType type)
        {
            switch (type)
            {
                case OutputType.Console:
                    outputDel = new OutputDelegate(OutputStyles.ConsoleWriteLine);
                    return true;
                case OutputType.Debug:
                    outputDel = new OutputDelegate(OutputStyles.DebugWriteLine);
                    return true;
                case OutputType.Log:
                    outputDel = new OutputDelegate(OutputStyles.LogWriteLine);
                    return true;
            }
            // An unknown type leaves any earlier choice in place.
            return false;
        }

        public static void WriteLine(string s)
        {
            // Passing the text as the argument to "{0}" keeps any braces in it from being read as
            // format items.
            outputDel("{0}", s);
        }

        public static void WriteLine(string format, params object[] objs)
        {
            outputDel(format, objs);
        }
    }
}
