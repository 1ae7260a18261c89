/*
 * Counts in-flight SmartHTTP requests; each finished request decrements the counter. The list
 * capacity of MAX_CURRENT_WORKING_REQUEST (5) only presizes pending_workers and does not limit how
 * many entries it can hold.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SmartHTTP
{
    public class SmartHTTPManager
    {
        private static int MAX_CURRENT_WORKING_REQUEST = 5;
        public List<SmartHTTP> pending_workers;
        private int current_worker_count;

        public void DecreaseWorkerCount()
        {
            current_worker_count--;
            var outputCount = current_worker_count;
        }

        public void IncreaseWorkerCount()
        {
            current_worker_count++;
        }

        public SmartHTTPManager()
        {
            pending_workers = new List<SmartHTTP>(MAX_CURRENT_WORKING_REQUEST);
        }
    }
}
