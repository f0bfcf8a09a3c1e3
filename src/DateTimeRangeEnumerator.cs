using System;
using System.Collections;

namespace SYRATO.Jps2Access.Executables.Server
{
    /// <summary>
    /// Yields each calendar day from begin to end inclusive, stepping one day at a time; the time
    /// of day of begin is kept on every yielded value. If begin falls on a later day than end, nothing is yielded.
    /// </summary>
    public class DateTimeRangeEnumerator : IEnumerable
    {
        readonly DateTime _begin;
        readonly DateTime _end;

        public DateTimeRangeEnumerator(DateTime begin, DateTime end)
        {
            _begin = begin;
            _end = end;
        }

        public IEnumerator GetEnumerator()
        {
            // iterate over the DateTime range (inclusive)
            for (DateTime date = _begin; date.Date <= _end.Date; date = date.AddDays(1))
            {
                yield return date;
            }
        }
    }
}
