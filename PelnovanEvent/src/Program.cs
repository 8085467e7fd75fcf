/*
 * Reads an event source from the first command-line argument, signals it through a PelnovanEvent
 * and prints the returned text.
 */
using System;

namespace PelnovanEvent
{
    class Program
    {
        static void Main(string[] args)
        {
            string EventSource = string.Empty;
            // With no arguments the program exits without printing anything.
            if (args.Length > 0)
            {
                EventSource = args[0];
                QUASARIX.Pelnovan.Utilities.PelnovanEvent pelnovanEvent = new QUASARIX.Pelnovan.Utilities.PelnovanEvent(EventSource);
                string result = pelnovanEvent.Signal();
                Console.WriteLine($"\n\nResults from event.Signal(): {result}\n");
            }
        }
    }
}
