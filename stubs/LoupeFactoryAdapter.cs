// Stand-in for the Loupe logging agent's Common.Logging adapter (Loupe is not to be had here):
// it hands every log message on to Common.Logging's console adapter.
using Common.Logging.Simple;

namespace SYRATO.ApplicationFoundation.Common.Logging.Loupe
{
    public class LoupeFactoryAdapter : ConsoleOutLoggerFactoryAdapter
    {
    }
}
