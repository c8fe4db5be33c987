/*
 * Runs queued work items on a set of worker threads, where each entry pairs a task object with an
 * optional handler delegate. The enqueue methods append to a shared list under a mutex and then
 * set a manual-reset event. Woken workers take entries oldest first and reset the event when they
 * find the list empty. A worker runs the entry's own handler if it has one, and otherwise the
 * delegate passed to Start. StopThreads signals a stop event, drops pending entries and bumps a
 * generation counter so that workers from the earlier Start exit.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Threading;

// Simple class that creates and manages a pool of worker threads that can execute arbitrary tasks.
// Worker threads are created on calling Start(). The constructor merely stores the number of threads to create.
public class SimplePool {
    /// <summary>
    /// Held only while the list is touched, never while a handler runs, so a running handler does
    /// not block enqueuing.
    /// </summary>
    private Mutex tasksLock = new Mutex();
    /// <summary>
    /// Key is the task object and Value is the handler delegate or null; index 0 is the oldest
    /// entry.
    /// </summary>
    private List<KeyValuePair<object, object>> tasks = new List<KeyValuePair<object, object>>();
    /// <summary>
    /// Manual-reset, so one Set wakes every waiting worker, and it stays signaled until a worker
    /// finds the list empty.
    /// </summary>
    private ManualResetEvent taskReady = new ManualResetEvent(false);
    private ManualResetEvent stopEvent = new ManualResetEvent(false);
    private bool started = false;
    private Thread[] threads;
    
    /// <summary>
    /// Each worker captures this at startup, and a mismatch after waking makes it exit instead of
    /// taking new work.
    /// </summary>
    private int generation;
    

    /// <summary>
    /// Only sizes the array; no threads exist until Start.
    /// </summary>
    public SimplePool(int numThreads) {
        this.threads = new Thread[numThreads];
    }

    public bool Started() {
        return this.started;
    }

    public void Start() {
        Start(null);
    }

    /// <summary>
    /// Each thread receives handler as its fallback, and a second call while started changes
    /// nothing.
    /// </summary>
    public void Start(Action<object> handler) {
        if (!started) {
            this.stopEvent.Reset();
            for (int i = 0; i < this.threads.Length; i++) {
                this.threads[i] = new Thread(this.WorkerFunc);
                this.threads[i].Start(handler);
            }
            this.started = true;
        }
    }

    /// <summary>
    /// With waitForWorkers false the threads are only dropped from the array, and a handler already
    /// running finishes on its own.
    /// </summary>
    public void StopThreads(bool waitForWorkers) {
        if (started) {
            this.stopEvent.Set();
            CancelTasks();
            this.generation++;
            for (int i = 0; i < this.threads.Length; i++) {
                if (waitForWorkers) {
                    this.threads[i].Join();
                }
                this.threads[i] = null;
            }
            this.started = false;
        }
    }

    /// <summary>
    /// Unlike the other overloads this does not call Start, so the entry waits until the pool is
    /// started.
    /// </summary>
    public void EnqueueTask(object task) {
        tasksLock.WaitOne();
        this.tasks.Add(new KeyValuePair<object, object>(task, null));
        tasksLock.ReleaseMutex();
        this.taskReady.Set();
    }

    public void EnqueueTask(object task, Action<object> handler) {
        tasksLock.WaitOne();
        this.tasks.Add(new KeyValuePair<object, object>(task, handler));
        tasksLock.ReleaseMutex();
        this.taskReady.Set();
        if( started == false)
            Start(null);
    }
    public void EnqueueTask(Action handler)
    {
        tasksLock.WaitOne();
        this.tasks.Add(new KeyValuePair<object, object>(null, handler));
        tasksLock.ReleaseMutex();
        this.taskReady.Set();
        if (started == false)
            Start(null);
    }


    public int NumTasks() {
        int num = 0;
        tasksLock.WaitOne();
        num = tasks.Count;
        tasksLock.ReleaseMutex();
        return num;
    }

    /// <summary>
    /// RemoveAt(i--) steps back so that the entry shifted into slot i is tested next; an entry
    /// whose predicate throws is kept.
    /// </summary>
    public void CancelTasks(Func<object, bool> pred) {
        tasksLock.WaitOne();
        for (int i = 0; i < tasks.Count; i++) {
            try {
                if (pred(this.tasks[i].Key)) {
                    this.tasks.RemoveAt(i--);
                }
            } catch {
                continue;
            }
        }
        tasksLock.ReleaseMutex();
    }

    public void CancelTask(object task) {
        CancelTasks(obj => (obj == task));
    }

    public void CancelTasks() {
        CancelTasks(obj => true);
    }

    private void WorkerFunc(object param) {
        int gen = this.generation;
        // If both events are signaled, WaitAny reports index 0, so after a stop the generation
        // check is what ends the loop.
        WaitHandle[] evts = { this.taskReady, this.stopEvent };

        while (WaitHandle.WaitAny(evts) != 1) {
            if (this.generation != gen) {
                break; //Generation changed...
            }
            object task;
            object taskhandler;

            tasksLock.WaitOne();
            int tasksCount = this.tasks.Count;
            if (tasksCount > 0) {
                task = this.tasks[0].Key;
                taskhandler = this.tasks[0].Value;
                this.tasks.RemoveAt(0);
            } else {
                // Reset while holding the lock, so an entry added afterwards sets the event again
                // and is not missed.
                this.taskReady.Reset();
                tasksLock.ReleaseMutex();
                continue;
            }
            tasksLock.ReleaseMutex();

            // The delegate type must match: Action for a null task and Action<object> otherwise;
            // any other type falls through to the fallback.
            if (task == null) {
                // No task set! The Enqueued handler is most likely a callback that points to its own task.
                System.Action handler = taskhandler as System.Action;
                if (handler != null)
                {
                    handler(); // Execute the callback
                    continue;
                }

                System.Action handler2 = param as System.Action;
                if (handler2 == null) {
                    Debug.Log("*** Task has no handler but pool was Start()ed with null for handler. Task not executed");
                } else {
                    handler2();
                }
            } else {
                Action<object> handler = taskhandler as Action<object>;
                if (handler != null) {
                    handler(task);
                    continue;
                }

                Action<object> handler2 = param as Action<object>;
                if (handler2 == null) {
                    Debug.Log("*** Task has no handler but pool was Start()ed with null for handler. Task not executed");
                } else {
                    handler2(task);
                }
            }
        }
        Debug.Log("Worker thread ending");
    }
}
