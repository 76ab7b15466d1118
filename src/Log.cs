using System;

namespace CommonTool {
    /// <summary>
    /// Error and debug lines on the console's error stream; debug lines only in a Debug build.
    /// </summary>
    internal static class Log {
        public static void E(String message) {
            Console.Error.WriteLine("E " + message);
        }

        public static void D(String message) {
            if (IsLogD()) {
                Console.Error.WriteLine("D " + message);
            }
        }

        public static Boolean IsLogD() {
#if DEBUG
            return true;
#else
            return false;
#endif
        }
    }
}
