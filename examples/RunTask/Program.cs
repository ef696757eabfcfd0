/*
 * Hands four delegates and a label to TaskProcessor.SafeExecute, polls IsFinished, then prints
 * GetReport(false). SumOfSquares fills the shared static sum and Report reads it, so Report's text
 * holds the full total only after SumOfSquares has run.
 */
using System;
using System.Threading;
using Tasking;

namespace RunTask
{
    /// <summary>
    /// Runs a small computation on a worker thread through TaskProcessor and prints its report.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Never reset, so a second run of SumOfSquares would add onto the earlier total.
        /// </summary>
        static long sum;

        public static void Main()
        {
            TaskProcessor processor = new TaskProcessor();
            processor.SafeExecute(SumOfSquares, Report, "Sum of squares", Before, After);

            while (!processor.IsFinished)
            {
                Thread.Sleep(50);
            }

            Console.WriteLine(processor.GetReport(false));
        }

        static bool Before()
        {
            Console.WriteLine("Before: runs on the caller's thread");
            return true;
        }

        static bool SumOfSquares()
        {
            // Adds 1, 4, 9 and so on up to 1000000, for a total of 333833500, well within long.
            for (long i = 1; i <= 1000; i++)
            {
                sum += i * i;
            }
            return true;
        }

        static object Report()
        {
            return "Sum of the squares of 1 to 1000: " + sum;
        }

        static bool After()
        {
            Console.WriteLine("After: runs once the task has ended");
            return true;
        }
    }
}
