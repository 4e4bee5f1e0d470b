using System;
using System.IO;
using Xunit;

// Console is global: the tests that swap its input or output must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PHLC.Tests {
    static class TestConsole {
        /// <summary>
        /// Runs the action with the given lines as standard input and returns what it wrote.
        /// </summary>
        public static string Run(string input, Action action) {
            TextReader oIn = Console.In;
            TextWriter oOut = Console.Out;
            StringWriter output = new StringWriter();

            Console.SetIn(new StringReader(input));
            Console.SetOut(output);
            try {
                action();
            } finally {
                Console.SetIn(oIn);
                Console.SetOut(oOut);
            }

            return output.ToString();
        }
    }
}
