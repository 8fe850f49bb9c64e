using System;
using System.Threading;

namespace Utilities.Device
{
    /// <summary>
    /// The class that helps linux devices to ping a host.
    /// </summary>
    public static class LinuxPing
    {
        /// <summary>
        /// Describes the ping operation result value. Relies on the /bin/ping behavior, which
        /// returns to possible exit codes (0 and 1)
        /// </summary>
        public enum LinuxPingResultValue
        {
            Success,
            HostUnreachable,
            DnsLookUpFailed,
            NetworkUnreachable,
            TimedOut //Not related to the /bin/ping exit code, indicates when the time limit to ping has expired
        }

        /// <summary>
        /// Sends a maximum number of ping attempts concurrently. Ends processing when any of the ping attempts result matches success.
        /// In conditions where the network is not established, at least it will halt after a TimeSpan of timeoutPing ellapses.
        /// It will stop pinging in case of any: success of at least on of the ping attempts, timeout ellapsed or!!!! method thread is aborted!!!!
        /// </summary>
        /// <param name="networkHost">IP or host name of the host to ping</param>
        /// <param name="maxPingTry">max limit of ping attempts</param>
        /// <param name="timeoutPing">The time limit upto which wait till all ping attempts are executed.</param>
        /// <param name="maxDelayBetweenPing">The max delay between attempts.</param>
        /// <returns>A LinuxPingResultValue result value that can be: Success, HostUnreachable, DnsLookUpFailed, NetworkUnreachable or TimedOut</returns>
        public static LinuxPingResultValue ConcurrentPing(string networkHost, int maxPingTry, TimeSpan timeoutPing, TimeSpan maxDelayBetweenPing)
        {
            // Argument checks run before any work is queued, so a bad call never starts a ping.
            if (networkHost == null)
            {
                throw new ArgumentNullException("networkHost");
            }
            if (maxPingTry < 1)
            {
                throw new ArgumentOutOfRangeException("maxPingTry");
            }
            if (timeoutPing.TotalMilliseconds < 1.0)
            {
                throw new ArgumentOutOfRangeException("timeoutPing");
            }
            if (maxDelayBetweenPing.TotalMilliseconds < 1.0)
            {
                throw new ArgumentOutOfRangeException("maxDelayBetweenPing");
            }

            string outputContent = string.Empty;
            string errorContent = string.Empty;
            bool pingTimeout = false;
            bool pingSuccess = false;

            // pingEndedSemaphore counts finished attempts. The Start/End pair acts as a handoff:
            // one worker at a time writes the shared result fields, and the loop reads them before
            // letting the next worker in.
            using (var pingEndedSemaphore = new SemaphoreSlim(0)) 
            {
                using (var pingWriteDataStartMutex = new SemaphoreSlim(1, 1)) 
                {
                    using (var pingWriteDataEndMutex = new SemaphoreSlim(0, 1)) 
                    {
                        bool abortThread = false;
                        int pingCount = 0;
                        // Each iteration queues one attempt, so at most maxPingTry pings run,
                        // spaced by up to maxDelayBetweenPing.
                        for (int pingIndex = (maxPingTry - 1); pingIndex >= 0; pingIndex--)  //Begin loop to ping
                        {
                            //Send ping asynchronously
                            ThreadPool.QueueUserWorkItem( 
                                (object waitCallback) => 
                                {
                                    //***start async ping
                                    string tempOutputContent;
                                    // Each attempt is a single probe with a one-second reply wait,
                                    // and the whole process is capped at timeoutPing.
                                    string tempErrorContent;
                                    int pingExitCode;

                                    var pingCompleted = DeviceHelper.ExecuteProcess("/bin/ping", 
                                        "-q -c 1 -W 1 " + networkHost, 
                                        ProcessStartType.Wait, 
                                        out tempOutputContent, 
                                        true, 
                                        out tempErrorContent, 
                                        timeoutPing, 
                                        out pingExitCode);
                                    //***end async ping
                                    
                                    //Act upon async ping termination (success, timeout time, thread killed)
                                    try
                                    {
                                        //wait for previous ping response to be processed!
                                        while (!pingWriteDataStartMutex.Wait(maxDelayBetweenPing))
                                        {
                                            if (abortThread)
                                            {
                                                return;
                                            }
                                        }
                                        // Once a success has been seen, later workers skip
                                        // writing, so a late failure cannot overwrite it.
                                        if (!abortThread)
                                        {
                                            // A completed process with a nonzero exit code still
                                            // counts as a regular failure, and its output is kept
                                            // for classification below.
                                            if (pingCompleted) //Behavior for successfull or regular error ping
                                            {
                                                outputContent = tempOutputContent;
                                                errorContent = tempErrorContent;
                                                pingSuccess = (pingExitCode == 0);
                                                pingTimeout = false;
                                            }
                                            else //Behavior for ping timeout (timespan timeoutPing elapsed)
                                            {
                                                outputContent = string.Empty;
                                                errorContent = string.Empty;
                                                pingTimeout = true; //Send the result even if this thread still continues
                                                pingSuccess = false;
                                            }
                                            // End lets the loop read the fields; the worker does
                                            // not release Start itself, the reading loop does
                                            // after a failure.
                                            pingWriteDataEndMutex.Release();
                                            pingEndedSemaphore.Release();
                                        }
                                    }
                                    catch (ObjectDisposedException) { }
                                    catch (NullReferenceException) { } 
                                    catch (ArgumentNullException) { }
                                }
                            );
                            
                            // The last attempt is not waited on here; the drain loop below
                            // collects every remaining result.
                            if (pingIndex > 0)
                            {
                                //Only do this while there are attempts to complete and success is false && a maxDelayBetweenPings ellapsed without completion of a ping attempt
                                while (pingEndedSemaphore.Wait(maxDelayBetweenPing))
                                {
                                    // Reads a result only when the handoff arrives within the
                                    // delay; otherwise the attempt is left for the drain loop.
                                    if (pingWriteDataEndMutex.Wait(maxDelayBetweenPing))
                                    {
                                        pingCount++;

                                        if (pingSuccess)
                                        {
                                            abortThread = true;
                                            break; //terminate while loop because there was a successfull pint
                                        }
                                        else
                                        {
                                            // After a failure, reopens the gate so the next
                                            // finished worker can write its result.
                                            pingWriteDataStartMutex.Release();
                                        }
                                    }
                                }

                                if (pingSuccess)
                                {
                                    break; //terminate for loop because there was a successfull pint
                                }
                            }
                        }//End loop to ping
                        

                        // Waits on every outstanding attempt with no timeout, so the call always
                        // ends once all pings end, each bounded by timeoutPing.
                        if (!abortThread)
                        {
                            //wait until all ping attempts complete (when there was no success), to know the type of error
                            while (pingCount < maxPingTry) //Done when all threads end (with ping errors, not halted by timeout or otherwise)
                            {
                                pingEndedSemaphore.Wait(); //will have no timeout, to wait always for a Ping response
                                if (pingWriteDataEndMutex.Wait(maxDelayBetweenPing))
                                {
                                    pingCount++;
                                    if (pingSuccess)
                                    {
                                        abortThread = true;
                                        break; //terminate while loop because one of the pings succeeded
                                    }
                                    else //Act upon ping fail
                                    {
                                        pingWriteDataStartMutex.Release();
                                    }
                                }
                            }
                        }
                    }
                }//dispose mutex objects
            }//dispose semaphore

            //Behavior for ping is success
            if (pingSuccess)
            {
                // Classification uses only the last written result, so the reason reflects the
                // final failing attempt.
                return LinuxPingResultValue.Success;
            }

            //Behavior for ping fail, regularity

            if (!string.IsNullOrWhiteSpace(outputContent) && //not empty
                !outputContent.ToLowerInvariant().Contains("round-trip min/avg/max")) //invalid host
            {
                return LinuxPingResultValue.HostUnreachable;
            }

            if (!string.IsNullOrWhiteSpace(errorContent) && //not empty
                errorContent.ToLowerInvariant().Contains("bad address")) //invalid dns name - host unknown!
            {
                return LinuxPingResultValue.DnsLookUpFailed;
            }

            if (!string.IsNullOrWhiteSpace(errorContent) && //not empty
                errorContent.ToLowerInvariant().Contains("network is unreachable")) //no network route
            {
                return LinuxPingResultValue.NetworkUnreachable;
            }

            // A timeout is reported only when no error text was captured.
            if (pingTimeout)
            {
                return LinuxPingResultValue.TimedOut;
            }

            // A failure whose output and error text match none of the patterns, and that did not
            // time out, is reported as HostUnreachable.
            return LinuxPingResultValue.HostUnreachable;
        }

    }
}
