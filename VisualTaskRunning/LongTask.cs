/*
 * Defines a slow numeric job that reports progress through ITaskStatusProvider, plus three
 * variants that differ only in whether they accept cancellation and whether they throw partway.
 * DoTask creates a new TaskStatus, updates its Operation and Current while it runs, and checks
 * IsCanceled between subtasks. MakeReport then formats the sum that DoTask built up. Status stays
 * null until DoTask has been called.
 */
using System;

using Tasking;

namespace VisualTaskRunning
{
    abstract class LongTask :
        ITaskStatusProvider
    {
        TaskStatus _status;
        // z - результат работы
        double _z;

        abstract internal bool CanCancel();
        abstract internal bool CanRaiseException();

        #region ITaskStatusProvider

        public TaskStatus Status
        {
            get
            {
                return _status;
            }
        }

        #endregion

        /// <summary>
        /// Runs 5 subtasks of 10 steps each and adds 4,000,000 sine products per step, so the
        /// status counts steps 0..49 against a total of 50. It returns true whether it finished or
        /// stopped on cancellation.
        /// </summary>
        internal virtual bool DoTask()
        {
            // Reset so that a second run on the same instance does not add to the previous sum.
            _z = 0;

            int outerLoopCount = 5;
            int innerLoopCount = 10;
            int integralDivisions = 4000000;

            _status = new TaskStatus(CanCancel(), outerLoopCount * innerLoopCount, "Long task");

            for (int i = 0; i < outerLoopCount; ++i)
            {
                _status.Operation = "Subtask #" + i.ToString();

                for (int j = 0; j < innerLoopCount; ++j)
                {
                    // Flattened step index: for example, i=1 and j=3 give step 13 of 50.
                    _status.Current = i * innerLoopCount + j;

                    for (int k = 0; k < integralDivisions; ++k)
                    {
                        double x = Math.PI / integralDivisions * i;
                        double y = Math.PI / integralDivisions * k;
                        _z += Math.Sin(x) * Math.Sin(y);
                    }
                }

                // Cancellation is only checked after a whole subtask of 10 steps, so a cancel
                // request can wait up to 40,000,000 inner iterations before it takes effect.
                if (_status.IsCanceled)
                {
                    break;
                }

                // Raise exception after the third iteration (i > 1)
                if (i > 1 && CanRaiseException())
                {
                    // Reached when i is 2, after three subtasks are done. The cancel check comes
                    // first, so a canceled run breaks out before it gets here.
                    throw new OperationCanceledException();
                }
            }

            return true;
        }

        /// <summary>
        /// Reports only the sum, so calling it before DoTask gives "z=0".
        /// </summary>
        internal virtual object MakeReport()
        {
            return "z=" + _z.ToString();
        }
    }

    class LongCanceledTask :
        LongTask
    {
        #region LongTask

        internal override bool CanCancel() { return true; }
        internal override bool CanRaiseException() { return false; }

        #endregion
    }

    class LongUncanceledTask :
        LongTask
    {
        #region LongTask

        internal override bool CanCancel() { return false; }
        internal override bool CanRaiseException() { return false; }

        #endregion
    }

    class LongExceptionTask :
        LongTask
    {
        #region LongTask

        internal override bool CanCancel() { return true; }
        internal override bool CanRaiseException() { return true; }

        #endregion
    }
}
