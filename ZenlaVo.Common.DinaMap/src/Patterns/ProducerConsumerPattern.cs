/*
 * Runs queued tasks one at a time, in the order they were added, on a single background thread
 * started by the constructor. Producers call AddTask, which appends under a shared lock and wakes
 * the consumer through an auto-reset event. The consumer records the running task, so CancelTask
 * can reach both queued and running tasks. A manual-reset event tells WaitForIdle when the queue
 * has drained.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.Patterns
{
    public class ProducerConsumerPattern<T> where T : class, IProducerConsumerTask
    {
        private readonly object locker;
        private readonly List<T> tasks;
        private readonly AutoResetEvent waitHandle;
        private readonly ManualResetEvent idleHandle;

        private T currentTask;

        public ProducerConsumerPattern()
        {
            locker = new object();
            tasks = new List<T>();
            waitHandle = new AutoResetEvent(false);
            // Starts signalled, so WaitForIdle returns at once if it is called before any task is
            // added.
            idleHandle = new ManualResetEvent(true);

            // The thread is a background thread, so it does not keep the process alive; it loops
            // forever and nothing here stops it.
            new Thread(ConsumeTasks) { IsBackground = true }.Start();
        }

        public void AddTask(T t)
        {
            lock (locker)
            {
                tasks.Add(t);
                // Cleared inside the lock together with the add, so a WaitForIdle caller that
                // starts after AddTask returns cannot see the idle state from before this task.
                idleHandle.Reset();
            }

            // Signalled outside the lock; the auto-reset event holds one signal while the consumer
            // is busy, so its next wait returns at once and the new task is picked up.
            waitHandle.Set();
        }

        public void CancelTask(Func<T, bool> predicate)
        {
            lock (locker)
            {
                // Walks backwards so that RemoveAt does not shift the items not yet visited.
                for (int i = tasks.Count - 1; i >= 0; i--)
                {
                    if (predicate.Invoke(tasks[i]))
                    {
                        tasks[i].Cancel();
                        tasks.RemoveAt(i);
                    }
                }

                // The running task is only told to cancel; how soon it stops depends on its own
                // Execute.
                if (currentTask != null && predicate.Invoke(currentTask))
                {
                    currentTask.Cancel();
                }
            }
        }

        public void WaitForIdle()
        {
            idleHandle.WaitOne();
        }

        private void ConsumeTasks()
        {
            while (true)
            {
                try
                {
                    T task = null;

                    lock (locker)
                    {
                        if (tasks.Count > 0)
                        {
                            task = tasks[0];
                            tasks.RemoveAt(0);

                            currentTask = task;
                        }
                    }

                    if (task != null)
                    {
                        idleHandle.Reset();

                        task.Execute();

                        lock (locker)
                        {
                            currentTask = null;
                        }
                    }
                    else
                    {
                        lock (locker)
                        {
                            // Rechecked under the lock so that idle is set only when no task
                            // arrived after the dequeue attempt.
                            if (tasks.Count == 0)
                            {
                                idleHandle.Set();
                            }
                        }

                        waitHandle.WaitOne();
                    }
                }
                catch (Exception ex)
                {
                    // A throwing task is logged and the loop keeps running, so one failure does
                    // not stop later tasks.
                    ExceptionHandler.LogException(ex);
                }
            }
        }
    }
}
