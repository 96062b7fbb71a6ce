/*
 * Queues delegates posted from any thread and runs them later on whichever thread calls the poll
 * methods. Job wraps one JobDelegate. The lock on sync_obj_ guards job_q_ in post, clear and stop.
 * stop runs the remaining jobs from a snapshot and reports each exception through onRecException
 * together with the failing job.
 */
using System;
using System.Collections.Generic;



public class Job
{
    JobDelegate _jd;

    public Job(JobDelegate jd)
    {
        _jd = jd;
    }

    public JobDelegate JD
    {
        get { return _jd; }
        set { _jd = value; }
    }
}

public class IOService
{
    private Object sync_obj_ = new Object();
    
    Queue<Job> job_q_ = new Queue<Job>();

    public event on_exception_delegate onRecException;

    public IOService()
    {

    }

    public void post(Job j)
    {
        lock (sync_obj_)
        {
            job_q_.Enqueue(j);
        }
    }

    public bool poll_one()
    {
        if (job_q_.Count == 0)
        {
            return false;
        }
        Job j = null;
        lock (sync_obj_)
        {
            j = job_q_.Dequeue();
        }
        if (j == null)
        {
            return false;
        }
        j.JD();
        return true;

    }

    public void poll()
    {
        // Every queued job runs while the lock is held, so posts from other threads wait until the
        // queue is empty. A job that posts on this same thread re-enters the lock, and its new job
        // runs in the same call.
        lock (sync_obj_)
        {
            while (job_q_.Count > 0)
            {
                Job j = job_q_.Dequeue();
                j.JD();
            }
            job_q_.Clear();
        }
    }

    public int poll_old()
    {
        int cnt = 0;
        while (true)
        {
            lock (sync_obj_)
            {
                if (job_q_.Count == 0)
                {
                    break;
                }
            }
            if (poll_one())
            {
                ++cnt;
            }

        }
        return cnt;
    }

    /*
     * 停止服务 执行剩余的job
     * */
    public void stop()
    {
        Job[] jobs;
        // Copying and clearing under the lock lets the jobs run outside it, so a job can post
        // again without blocking; those new jobs stay queued.
        lock (sync_obj_)
        {
            jobs = job_q_.ToArray();
            job_q_.Clear();
        }
        foreach (Job j in jobs)
        {
            try
            {
                j.JD();
            }
            catch (Exception e)
            {
                if (onRecException != null)
                {
                    onRecException(j, "error!Execute job exception!", e);
                }
            }
        }
    }

    public void clear()
    {
        lock (sync_obj_)
        {
            job_q_.Clear();
        }
    }

    public int jobCount()
    {
        return job_q_.Count;
    }
}
