/*
 * Reads command-line arguments; ShouldExit becomes true when any argument equals "/exit", ignoring
 * case.
 */
using System.Collections.Generic;

namespace Elretra.Pcmover.Hosts.RemotePcmoverLoader
{
    public class RplParams
    {
        public bool ShouldExit { get; }

        public RplParams(IList<string> args)
        {
            foreach (var arg in args)
            {
                // An empty list leaves ShouldExit false.
                if (string.Compare(arg, "/exit", true) == 0)
                {
                    ShouldExit = true;
                }
            }
        }
    }
}
