/*
 * A List used as a FIFO queue: Head returns the first event, or null when empty, and RemoveHead
 * drops it, doing nothing when empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using utilities;

namespace Excal.Telemetry
{
    public class EventQueue : List<LogEvent>
    {
        public LogEvent Head()
        {
            if (0 < this.Count)
                return this.ElementAt(0);
            return null;
        }

        public void RemoveHead()
        {
            if (0 < this.Count)
                this.RemoveAt(0);
        }

    }
}
