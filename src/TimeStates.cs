/*
 * Immutable set of three boolean flags, fixed in the constructor and exposed through read-only
 * properties; the class does not check the flags or relate them to one another.
 */
namespace SYRATO.Jps2Access.Executables.Server
{
    internal class TimeStates
    {
        readonly bool _timeIncludesStart;
        readonly bool _timeIncludesEnd;
        readonly bool _timeBetweenLimits;

        public bool TimeIncludesStart { get { return _timeIncludesStart; } }

        public bool TimeIncludesEnd { get { return _timeIncludesEnd; } }

        public bool TimeBetweenLimits { get { return _timeBetweenLimits; } }

        public TimeStates(bool timeIncludesStart, bool timeIncludesEnd, bool timeBetweenLimits)
        {
            _timeIncludesStart = timeIncludesStart;
            _timeIncludesEnd = timeIncludesEnd;
            _timeBetweenLimits = timeBetweenLimits;
        }
    }
}
