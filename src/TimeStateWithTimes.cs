/*
 * Immutable pairing of a TimeStates value with a sequence of WorkingTime entries; the constructor
 * stores both references as passed, without checking either for null.
 */
using System.Collections.Generic;
using SYRATO.Jps2Access.Contracts.DataContracts;

namespace SYRATO.Jps2Access.Executables.Server
{
    internal class TimeStateWithTimes
    {
        readonly TimeStates _timeState;
        readonly IEnumerable<WorkingTime> _time;

        public TimeStates TimeState { get { return _timeState; } }

        public IEnumerable<WorkingTime> Time { get { return _time; } }

        public TimeStateWithTimes(TimeStates timeState, IEnumerable<WorkingTime> time)
        {
            _timeState = timeState;
            _time = time;
        }
    }
}
