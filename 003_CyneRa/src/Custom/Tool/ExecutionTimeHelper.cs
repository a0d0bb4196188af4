/*
 * Times one synchronous call with a Stopwatch and returns the whole elapsed milliseconds; a null
 * action is skipped and measures close to zero.
 */
using System;
using System.Diagnostics;

namespace Custom.Tool
{
    public static class ExecutionTimeHelper
    {
        public static long RecordExecutionTime(Action methodToMeasure)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            methodToMeasure?.Invoke();

            stopwatch.Stop();
            return stopwatch.ElapsedMilliseconds;
        }
    }
}
