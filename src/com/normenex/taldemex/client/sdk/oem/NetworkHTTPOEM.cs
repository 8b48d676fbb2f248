/*
 * Provides a socket-style network interface that carries traffic over HTTP to a servlet URL.
 * Opening a socket creates a GetRequestContext and a worker thread. Writes are queued to the
 * worker, which batches them into one POST. Each context runs its own GET loop that starts after
 * the first successful POST and pours response bodies into a PipeStream, which queued reads then
 * drain. Every result goes back as an object array through the message system to handleMessage,
 * which unpacks it and calls the caller's callback. The worker threads of one instance share a
 * single lock and a single wake-up event.
 */
using System;
using com.normenex.taldemex.client.sdk.common.oem.api;

namespace com.normenex.taldemex.client.sdk.oem
{
	using System.Collections.Generic;

	using System.Threading;

	/// <summary>
	/// Implements both the network interface used by callers and the message handler that turns
	/// posted callback messages back into callback invocations.
	/// </summary>
	public class NetworkHTTPOEM : NetworkSystem, MessageHandler
	{
	    /// <summary>
	    /// Used to post callback messages and to schedule read retries; supplied by the
	    /// constructor.
	    /// </summary>
	    private MessageSystem msgSys;


        /// <summary>
        /// Guards every worker's job queue and the worker reference on each GetRequestContext, so
        /// adding, taking, clearing and stopping jobs cannot interleave.
        /// </summary>
        private readonly object syncObj  = new object( );
	    /// <summary>
	    /// Signalled whenever a job is added or a worker is stopped, to wake a worker that is
	    /// waiting for an empty queue to fill. It is shared by every worker of this instance.
	    /// </summary>
	    public AutoResetEvent jobsChanged = new AutoResetEvent(false);
 
		/// <summary>
		/// Reports a healthy network unconditionally; no connection state is checked.
		/// </summary>
		public virtual bool NetworkHealthy
		{
			get
			{
				return true;
			}
		}
		public NetworkHTTPOEM(MessageSystem msgSys)
		{
			this.msgSys = msgSys;
		}
		/// <summary>
		/// Sends the callback data to VRAddr[0] from MyAddr and passes this instance as the
		/// handler, so the caller's callback runs from handleMessage rather than directly on the
		/// worker or I/O thread that produced the result.
		/// </summary>
		private void  postCallbackMsg(MessageData msgData)
		{
			msgSys.send(msgData, this, msgSys.MyAddr, msgSys.VRAddr[0]);
		}
	
		/// <summary>
		/// Unpacks the object array built by postCallbackMsg callers: slot 0 is the callback, 1 the
		/// status, 2 the socket context and the last slot the caller's context. The command byte
		/// selects which callback interface slot 0 is cast to.
		/// </summary>
		public virtual void handleMessage(MessageData msgData, Object msgSender)
		{
			Object[] data = (Object[]) msgData.data;
	
			switch ((CALLBACK_TYPE) msgData.command)
			{

				case CALLBACK_TYPE.OPEN:

					((OpenSocketCallback) data[0]).openSocketCallback((NetworkStatus) data[1], data[2], data[3]);
					break;

				case CALLBACK_TYPE.CLOSE:

					((CloseSocketCallback) data[0]).closeSocketCallback((NetworkStatus) data[1], data[2], data[3]);
					break;

				// Read and write arrays have eight slots: callback, status, context, buffer,
				// offset, requested length, bytes actually transferred (0 on error, the full
				// length on success), then the caller's context.
				case CALLBACK_TYPE.READ:

					((ReadSocketCallback) data[0]).readSocketCallback((NetworkStatus) data[1], data[2], (byte[]) data[3], (int) data[4], (int) data[5], (int) data[6], data[7]);
					break;

				case CALLBACK_TYPE.WRITE:

					((WriteSocketCallback) data[0]).writeSocketCallback((NetworkStatus) data[1], data[2], (byte[]) data[3], (int) data[4], (int) data[5], (int) data[6], data[7]);
					break;
	
				// Commands outside the four callback types are ignored.
				default:

					return ;
			}
		}
		/// <summary>
		/// Opening sends nothing over the network. It only creates the worker and its context; the
		/// OPEN callback is posted by the worker's Run once the thread starts, and the first HTTP
		/// traffic is the first batched write.
		/// </summary>
		public virtual void  openSocket(System.String hostName, int port, OpenSocketCallback openCallback, CloseSocketCallback closeCallback, System.Object context)
		{
		    var getThread = new HttpWorkerThread(this);
		    getThread.getRequestContext = new GetRequestContext(getThread, new Uri("http://" + hostName + ":" + port + "/TALDEMEXServlet/"), openCallback, closeCallback, context, this);
		    try
		    {
		        // If starting the thread throws, no context is handed back. The error callback
		        // below leaves slot 2 null.
		        getThread.Start();
		    }
		    catch (Exception e)
		    {
		        // Reports the failed open through the same OPEN callback that a successful start
		        // would use.
		        Object[] outMsg = new Object[4];
		        outMsg[0] = openCallback;
		        outMsg[1] = NetworkStatus.NETWORK_ERROR;
		        outMsg[3] = context;



		        postCallbackMsg(new MessageData((byte) CALLBACK_TYPE.OPEN, outMsg));
		    }
		}
		public virtual void  setSessionId(System.Object socketStruct, byte[] sessionId)
		{
		}
		/// <summary>
		/// Takes the GetRequestContext handed out in the OPEN callback. Only the call that actually
		/// stops a live, not-yet-stopping worker posts a CLOSE callback, and it clears the worker
		/// reference under the lock. Any later close of the same context therefore returns early,
		/// so at most one CLOSE is posted per context.
		/// </summary>
		public virtual void  closeSocket(System.Object http)
		{
			GetRequestContext getCtx = (GetRequestContext) http;
			bool stopped = false;

		    // A null context is a no-op and posts no callback.
		    if (getCtx == null)
		    {
		        return;
            }
			
            // The check and the stop are done under syncObj, so two threads closing at once cannot
            // both see a live worker.
            lock (this.syncObj)
            {
                if (getCtx.httpWorkerThread == null)
                {
                    return;
                }

                // A worker that is already stopping belongs to another close in progress, so this
                // call posts nothing.
                if (!getCtx.httpWorkerThread.stopping)
                {
                    stopped = true;
                    getCtx.httpWorkerThread.stopThread();
                    getCtx.httpWorkerThread = null;
                }
            }

		    if (stopped)
			{
				try
				{
					if (getCtx != null)
					{
						// Setting Closed aborts the pending GET, and closing the pipe wakes any
						// reader blocked in PipeStream.Read, which then returns -1.
						getCtx.Closed = true;
						getCtx.inputStream.Close();
						getCtx.inputStream.Dispose();
					}
				}
				catch (System.Exception e)
				{

					// If tearing down the stream throws, the close is still reported, but with
					// NETWORK_ERROR, and the success message below is skipped.
					Object[] outMsg2 = new Object[4];
					outMsg2[0] = getCtx.closeCallback;
					outMsg2[1] = NetworkStatus.NETWORK_ERROR;
					outMsg2[2] = getCtx;
					outMsg2[3] = getCtx.context;


					postCallbackMsg(new MessageData((byte) CALLBACK_TYPE.CLOSE, outMsg2));


					return ;
				}

                // Normal close path: CLOSE callback with NETWORK_OK, carrying the context and the
                // caller's context.
                Object[] outMsg = new Object[4];
                outMsg[0] = getCtx.closeCallback;
                outMsg[1] = NetworkStatus.NETWORK_OK;
                outMsg[2] = getCtx;
                outMsg[3] = getCtx.context;

				postCallbackMsg(new MessageData((byte) CALLBACK_TYPE.CLOSE, outMsg));
			}
		}
		/// <summary>
		/// Queues a read on the context's worker and returns its queue status immediately. The data
		/// itself arrives later through the READ callback. A context whose worker is gone or
		/// stopping is refused at once, without a callback.
		/// </summary>
		public virtual NetworkStatus socketRead(object httpCtx, NetworkReadMode mode, byte[] buffer, int offset, int bufferLen, ReadSocketCallback socketCallback, System.Object context)
		{
            // This class does not implement non-full mode reads.
		    if (mode != NetworkReadMode.NETWORK_READ_FULL)
		    {
		        return NetworkStatus.NETWORK_ERROR;
		    }

            var getCtx = (GetRequestContext) httpCtx;

            // The worker reference is read without syncObj, so it can be cleared by closeSocket
            // just after this check; addNewJob rechecks the stopping flag and the queue itself.
            HttpWorkerThread httpWorkerThread = getCtx.httpWorkerThread;
            if (httpWorkerThread != null)
            {
                if (!httpWorkerThread.stopping)
                {
                    return httpWorkerThread.addNewJob(new ReadWriteJob(mode, buffer, offset, bufferLen, socketCallback, context));
                }
                else
                {
                    return NetworkStatus.NETWORK_ERROR;
                }
            }
            else
            {
                return NetworkStatus.NETWORK_ERROR;
            }
		}
		/// <summary>
		/// Queues a write for the worker to batch into the next POST. Unlike socketRead, a missing
		/// worker also produces a WRITE error callback before returning NETWORK_ERROR.
		/// </summary>
		public virtual NetworkStatus socketWrite(object httpCtx, byte[] buffer, int offset, int bufferLen, WriteSocketCallback socketCallback, System.Object context)
		{
			var getCtx = (GetRequestContext) httpCtx;
			HttpWorkerThread httpWorkerThread = getCtx.httpWorkerThread;
			if (httpWorkerThread != null)
			{
				return httpWorkerThread.addNewJob(new ReadWriteJob(buffer, offset, bufferLen, socketCallback, context));
			}
			else
			{
				// Reports the refused write with 0 bytes transferred, in the eight-slot write
				// layout.
				Object[] outMsg2 = new Object[8];
				outMsg2[0] = socketCallback;
				outMsg2[1] = NetworkStatus.NETWORK_ERROR;
				outMsg2[2] = getCtx;
				outMsg2[3] = buffer;
				outMsg2[4] = offset;
				outMsg2[5] = bufferLen;
				outMsg2[6] = 0;
				outMsg2[7] = context;


				postCallbackMsg(new MessageData((byte) CALLBACK_TYPE.WRITE, outMsg2));



				// Close Connection
				closeSocket(getCtx);
				return NetworkStatus.NETWORK_ERROR;
			}
		}
		/// <summary>
		/// Drops queued but unstarted reads and writes; jobs already taken by the worker still
		/// finish and post their callbacks. With no worker left, it falls back to closeSocket.
		/// </summary>
		public virtual void  clearPendingOps(object http)
		{
			GetRequestContext getRequestContext = (GetRequestContext) http;
			if (getRequestContext.httpWorkerThread != null)
			{
				getRequestContext.httpWorkerThread.cleanPendingJobs();
			}
			else
			{
				closeSocket(getRequestContext);
			}
		}
		/// <summary>
		/// Stored as the MessageData command byte (OPEN 0, CLOSE 1, READ 2, WRITE 3) and cast back
		/// in handleMessage.
		/// </summary>
		private enum CALLBACK_TYPE:System.Byte
		{
			OPEN,
			CLOSE,
			READ,
			WRITE
		}

        /// <summary>
        /// One queued read or write request. The constructor used decides the type and which
        /// callback field is set; the other callback stays null.
        /// </summary>
        public class ReadWriteJob
        {

            internal NetworkReadMode mode;
            internal byte[] buffer;
            internal int offset;
            internal int bufferLen;
            internal ReadSocketCallback readSocketCallback;
            internal WriteSocketCallback writeSocketCallback;
            internal Object context;

            /// <summary>
            /// Write jobs are recognised by this field when the worker batches them, so it must
            /// match the constructor used.
            /// </summary>
            public JOB_TYPE type = JOB_TYPE.READ;


            public ReadWriteJob(NetworkReadMode mode, byte[] buffer, int offset, int bufferLen, ReadSocketCallback readSocketCallback, Object context)
            {
                this.mode = mode;
                this.buffer = buffer;
                this.offset = offset;
                this.bufferLen = bufferLen;
                this.readSocketCallback = readSocketCallback;
                this.context = context;
                this.type = JOB_TYPE.READ;
            }

            public ReadWriteJob(byte[] buffer, int offset, int bufferLen, WriteSocketCallback writeSocketCallback, Object context)
            {
                this.buffer = buffer;
                this.offset = offset;
                this.bufferLen = bufferLen;
                this.writeSocketCallback = writeSocketCallback;
                this.context = context;
                this.type = JOB_TYPE.WRITE;
            }

            public enum JOB_TYPE
            {
                READ,
                WRITE,           
                CLOSE
            }

        }

        /// <summary>
        /// Runs the job loop for one context. It posts the OPEN callback, then takes jobs in queue
        /// order until stopped. Writes go out as one batched POST and reads are served from the
        /// context's pipe.
        /// </summary>
        public class HttpWorkerThread : ThreadClass
        {
            private NetworkStatus status;

            /// <summary>
            /// Set to null by stopThread. addNewJob and Run both treat a null queue as stopped.
            /// </summary>
            private List<ReadWriteJob> queue;
            private GetRequestContext context;

            private void InitBlock(NetworkHTTPOEM enclosingInstance)
            {
                this.Enclosing_Instance = enclosingInstance;
            }

            public NetworkHTTPOEM Enclosing_Instance { get; private set; }

            internal GetRequestContext getRequestContext
            {
                get
                {
                    return context;
                }

                set
                {
                    this.context = value;
                }
            }

            /// <summary>
            /// Once set, Run's loop exits and addNewJob refuses new jobs. Nothing in this code
            /// clears it again.
            /// </summary>
            internal bool stopping = false;

            public HttpWorkerThread(NetworkHTTPOEM enclosingInstance)
            {
                InitBlock(enclosingInstance);
                queue = new List<ReadWriteJob>();
            }

            /// <summary>
            /// Returns NETWORK_OK once the job is queued, or NETWORK_ERROR if the worker is
            /// stopping or its queue is gone. The event is set even on refusal, which is harmless
            /// because the worker rechecks its conditions after waking.
            /// </summary>
            public virtual NetworkStatus addNewJob(ReadWriteJob j)
            {
                if (!stopping)
                {
                    var status = NetworkStatus.NETWORK_OK;
                    lock (this.Enclosing_Instance.syncObj)
                    {
                        if (queue == null)
                        {
                            status = NetworkStatus.NETWORK_ERROR;
                        }
                        else
                        {
                            queue.Add(j);
                        }
                        // Wakes the waiting worker; without this a job added to an empty queue
                        // would wait until some other signal.
                        this.Enclosing_Instance.jobsChanged.Set();
                        return status;
                    }
                }

                
                    return NetworkStatus.NETWORK_ERROR;
                
            }

            /// <summary>
            /// Empties and discards the queue under the shared lock so no job can be taken
            /// afterwards. It then signals the event so a worker blocked on an empty queue wakes,
            /// sees stopping and leaves Run.
            /// </summary>
            public virtual void stopThread()
            {
                lock (this.Enclosing_Instance.syncObj)
                {
                    stopping = true;
                    queue.Clear();
                    queue = null;
                    this.Enclosing_Instance.jobsChanged.Set();
                }
            }

            /// <summary>
            /// The pipe is created here, on the worker thread, before OPEN is posted, so it exists
            /// before any read or GET callback can touch it. Exceptions escaping the loop are
            /// swallowed and simply end the thread.
            /// </summary>
            public override void Run()
            {
                getRequestContext.inputStream = new PipeStream();
                Object[] outMsg = new Object[4];
                outMsg[0] = getRequestContext.openCallback;
                outMsg[1] = NetworkStatus.NETWORK_OK;
                outMsg[2] = getRequestContext;
                outMsg[3] = getRequestContext.context;

                Enclosing_Instance.postCallbackMsg(new MessageData((byte) CALLBACK_TYPE.OPEN, outMsg));


                ReadWriteJob job = null;
                List<ReadWriteJob> writeJobs = null;
                try
                {
                    while (!stopping)
                    {
                        lock(Enclosing_Instance.syncObj )
                        {
                            // Waits while the queue is empty. Monitor.Exit releases syncObj during
                            // the wait so that addNewJob and stopThread, which need the same lock,
                            // can add a job or stop the worker and signal the event; the lock is
                            // retaken before the queue is looked at again.
                            while ((!stopping) && queue != null && (queue.Count == 0))
                            {
                                try
                                {
                                    Monitor.Exit(Enclosing_Instance.syncObj);
                                    Enclosing_Instance.jobsChanged.WaitOne();
                                    Monitor.Enter(Enclosing_Instance.syncObj);
                                }
                                catch (Exception e1)
                                {
                                }
                            }
                            // A stop may arrive during the wait, so both conditions are checked
                            // again before the queue is touched.
                            if (stopping || queue == null)
                                break;
                        
                            job = queue[0];
                            queue.RemoveAt(0);

                            // A write pulls every later write out of the queue with it, jumping
                            // over reads. For example, queue [W1, R1, W2] leaves [R1] and sends W1
                            // then W2 in one POST body, in that order.
                            if (job.type == ReadWriteJob.JOB_TYPE.WRITE)
                            {
                                writeJobs = new List<ReadWriteJob>();
                                writeJobs.Add(job);

                                // Add all subsequent WRITE-type jobs to the list for later removal.
                                for ( int j = 0; j < queue.Count; j++)
                                {
                                    ReadWriteJob tmpJob = queue[j];
                                    if (tmpJob.type == ReadWriteJob.JOB_TYPE.WRITE)
                                    {
                                        writeJobs.Add(tmpJob);
                                    }
                                }

                                // Remove all the subsequent WRITE-type jobs
                                foreach ( ReadWriteJob j in writeJobs)
                                {
                                    queue.Remove(j);
                                }
                            }
                        }
                        // The job is handled after the lock is released, so slow HTTP or pipe
                        // reads do not block other threads from queueing jobs or closing the
                        // socket.
                        if (job.type == ReadWriteJob.JOB_TYPE.WRITE)
                        {
                            // PostRequestCombined blocks this worker until the POST completes or
                            // fails, so at most one POST per context is in flight and later jobs
                            // wait behind it.
                            var socketWriteCtx = new PostRequestContext(this.getRequestContext, writeJobs);
                            socketWriteCtx.PostRequestCombined();
                        }
                        else if (job.type == ReadWriteJob.JOB_TYPE.READ)
                        {
                            try
                            {
                                // If the pipe is open but empty, the read is not blocked here. It
                                // is rescheduled through the timer task, which calls socketRead
                                // again and so requeues the job at the back of the queue, letting
                                // the worker run other jobs meanwhile.
                                if (!(getRequestContext.inputStream as PipeStream).DataAvailable && (getRequestContext.inputStream as PipeStream).IsOpen)
                                {
                                    Enclosing_Instance.msgSys.scheduleTask(new ReadHttpTimerTask(getRequestContext, job), 20);
                                }
                                else
                                {
                                    int total = 0;
                                    // Reads only in full mode: it loops until bufferLen bytes are
                                    // copied. Each PipeStream.Read returns at most one chunk, so a
                                    // 10-byte request over chunks of 6 and 4 bytes takes two
                                    // calls, and the second may block until the GET loop writes
                                    // more.
                                    while (total < job.bufferLen)
                                    {
                                        int read = getRequestContext.inputStream.Read(job.buffer, job.offset + total, job.bufferLen - total);
                                        // The pipe returns -1 once closed. That ends the read with
                                        // a zero-byte error callback and closes the socket.
                                        if (read <= 0)
                                        {
                                            status = NetworkStatus.NETWORK_ERROR;
                                            var outMsgn = new Object[8];
                                            outMsgn[0] = job.readSocketCallback;
                                            outMsgn[1] = NetworkStatus.NETWORK_ERROR;
                                            outMsgn[2] = this.getRequestContext;
                                            outMsgn[3] = job.buffer;
                                            outMsgn[4] = job.offset;
                                            outMsgn[5] = job.bufferLen;
                                            outMsgn[6] = 0;
                                            outMsgn[7] = job.context;

                                            Enclosing_Instance.postCallbackMsg(new MessageData((byte) CALLBACK_TYPE.READ, outMsgn));
                                            Enclosing_Instance.closeSocket(getRequestContext);
                                            break;
                                        }
                                        total += read;
                                    }
                                    // The success callback is posted only while the worker's
                                    // status field equals NETWORK_OK; the error path above sets it
                                    // to NETWORK_ERROR.
                                    if (status == NetworkStatus.NETWORK_OK)
                                    {
                                        var outMsgn = new Object[8];
                                        outMsgn[0] = job.readSocketCallback;
                                        outMsgn[1] = NetworkStatus.NETWORK_OK;
                                        outMsgn[2] = this.getRequestContext;
                                        outMsgn[3] = job.buffer;
                                        outMsgn[4] = job.offset;
                                        outMsgn[5] = job.bufferLen;
                                        outMsgn[6] = job.bufferLen;
                                        outMsgn[7] = job.context;
                                        Enclosing_Instance.postCallbackMsg(new MessageData((byte) CALLBACK_TYPE.READ, outMsgn));
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // Any exception while reading reports a zero-byte READ error for
                                // this job and then closes the socket, which stops this worker.
                                var outMsg1 = new Object[8];
                                outMsg1[0] = job.readSocketCallback;
                                outMsg1[1] = NetworkStatus.NETWORK_ERROR;
                                outMsg1[2] = this.getRequestContext;
                                outMsg1[3] = job.buffer;
                                outMsg1[4] = job.offset;
                                outMsg1[5] = job.bufferLen;
                                outMsg1[6] = 0;
                                outMsg1[7] = job.context;


                                Enclosing_Instance.postCallbackMsg(new MessageData((byte) CALLBACK_TYPE.READ, outMsg1));


                                Enclosing_Instance.closeSocket(getRequestContext);
                            }
                        }
                    }
                }
                catch( Exception e)
                {}
            }

            /// <summary>
            /// Clears queued jobs but leaves the queue in place, so, unlike stopThread, new jobs
            /// can still be added.
            /// </summary>
            public virtual void  cleanPendingJobs()
            {
                lock (this.Enclosing_Instance.syncObj)
                {
                    if (queue != null)
                    {
                        queue.Clear();
                    }
                }
            }

            /// <summary>
            /// Retries a read later by calling socketRead with the job's original arguments, so the
            /// retry passes the same stopping checks as a fresh read.
            /// </summary>
            class ReadHttpTimerTask : ITimerSystemTask
            {
                private ReadWriteJob job;
                private GetRequestContext getRequestContext;

                public ReadHttpTimerTask(GetRequestContext getRequestContext, ReadWriteJob job)
                {
                    this.job = job;
                    this.getRequestContext = getRequestContext;
                }

                public void Run()
                {
                    getRequestContext.networkHTTPOEM.socketRead(getRequestContext, job.mode, job.buffer, job.offset, job.bufferLen, job.readSocketCallback, job.context);
                }
            }
        }

        /// <summary>
        /// Holds the buffer, offset, length, caller context and owner shared by the GET and POST
        /// contexts.
        /// </summary>
        internal abstract class RequestContext
        {
            internal byte[] buffer;

            internal int offset;

            internal int bufferLen;

            internal Object context;

            internal NetworkHTTPOEM networkHTTPOEM;

            private static bool httpactive = false;

            /// <summary>
            /// Backed by a static field behind a type lock, so the value is shared by every request
            /// context, not kept per connection.
            /// </summary>
            protected bool HttpActive
            {
                get
                {
                    lock (typeof(RequestContext))
                    {
                        return httpactive;
                    }
                }

                set{
                    lock (typeof(RequestContext))
                    {
                        httpactive = value;
                    }
                }

            }

            public RequestContext()
            {
                
            }

            public RequestContext(Object context, NetworkHTTPOEM networkHTTPOEM)
            {
                this.context = context;
                this.networkHTTPOEM = networkHTTPOEM;
            }

            public RequestContext(byte[] buffer, int offset, int bufferLen, Object context, NetworkHTTPOEM networkHTTPOEM)
            {
                this.buffer = buffer;
                this.offset = offset;
                this.bufferLen = bufferLen;
                this.context = context;
                this.networkHTTPOEM = networkHTTPOEM;
            }

        }

        /// <summary>
        /// Holds the state of one batched POST and passes itself as the async state to its two
        /// static callbacks.
        /// </summary>
        internal class PostRequestContext : RequestContext
        {

            internal GetRequestContext getRequestContext;

            internal System.Net.HttpWebRequest postRequest;

            internal WriteSocketCallback writeSocketCallback;
            internal List<ReadWriteJob> writeJobs;
            /// <summary>
            /// Released by whichever callback ends the POST, so that PostRequestCombined, and with
            /// it the worker, can continue.
            /// </summary>
            private AutoResetEvent postWaitHandle = new AutoResetEvent(false);

            internal System.IO.Stream postStream;

            public PostRequestContext(GetRequestContext getRequestContext, byte[] buffer, int offset, int bufferLen, WriteSocketCallback writeSocketCallback, Object context, NetworkHTTPOEM networkHTTPOEM):base(buffer, offset, bufferLen, context, networkHTTPOEM)
            {
                this.getRequestContext = getRequestContext;
                this.writeSocketCallback = writeSocketCallback;
            }

            /// <summary>
            /// Used by the worker. The base fields, including networkHTTPOEM, stay unset, so the
            /// callbacks reach the owner through getRequestContext.networkHTTPOEM.
            /// </summary>
            public PostRequestContext(GetRequestContext getRequestContext, List<ReadWriteJob> writeJobs)
            {                
                this.getRequestContext = getRequestContext;
                this.writeJobs = writeJobs;               
            }

            public void PostRequestCombined()
            {
                    //Create the web request   
                    postRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(getRequestContext.uri);

                    // Set type to POST
                    postRequest.Method = "POST";

                    // sync the cookie container            
                    postRequest.CookieContainer = getRequestContext.cookieContainer;

                    //Start the asynchronous operation 
                    postRequest.BeginGetRequestStream(PostRequestCombinedStreamCallback, this);            
                    // Blocks the calling worker until a callback sets the handle: the stream
                    // callback's catch, or the response callback's finally.
                    this.postWaitHandle.WaitOne();
            }

            /// <summary>
            /// Writes each job's bytes into one request body, closes the body and only then asks
            /// for the response. If any step throws, the worker is released and every job in the
            /// batch gets a zero-byte WRITE error.
            /// </summary>
            static private void PostRequestCombinedStreamCallback(System.IAsyncResult asynchronousResult)
            {
                PostRequestContext state = (PostRequestContext)asynchronousResult.AsyncState;
                System.IO.Stream inputStream = null;
                try
                {
                    // End the operation
                    inputStream = state.postRequest.EndGetRequestStream(asynchronousResult);

                    // Batch up all the write jobs in this one request
                    for ( int i = 0; i < state.writeJobs.Count; i++)
                    {
                        ReadWriteJob jobN = state.writeJobs[i];
                        inputStream.Write(jobN.buffer, jobN.offset, jobN.bufferLen);
                    }
                    // Closing the body is needed before BeginGetResponse. The variable is nulled
                    // so the finally block does not close the stream a second time.
                    inputStream.Close();
                    inputStream = null;

                    //Start the asynchronous operation to get the response
                    state.postRequest.BeginGetResponse(PostResponseCombinedCallback, state);
                }
                catch (Exception e)
                {
                    state.postWaitHandle.Set();

                    // Tell all the callbacks that this write has failed
                    for ( int i = 0; i < state.writeJobs.Count; i++)
                    {
                        ReadWriteJob job = state.writeJobs[i];
                        
                        Object[] outMsg = new Object[8];
                        outMsg[0] = job.writeSocketCallback;
                        outMsg[1] = NetworkStatus.NETWORK_ERROR;
                        outMsg[2] = state.getRequestContext;
                        outMsg[3] = job.buffer;
                        outMsg[4] = job.offset;
                        outMsg[5] = job.bufferLen;
                        outMsg[6] = 0;
                        outMsg[7] = job.context;
                        state.getRequestContext.networkHTTPOEM.postCallbackMsg(new MessageData((byte) CALLBACK_TYPE.WRITE, outMsg));;
                    }
                }
                finally
                {
                    if (inputStream != null)
                        inputStream.Close();
                }
            }

            /// <summary>
            /// Only an HTTP 200 counts as success for the whole batch. Any other status or
            /// exception fails every job in it; there is no partial success.
            /// </summary>
            static private void PostResponseCombinedCallback(System.IAsyncResult asynchronousResult)
            {
                PostRequestContext state = (PostRequestContext)asynchronousResult.AsyncState;
                System.Net.HttpWebResponse response = null;
                try
                {
                    response = (System.Net.HttpWebResponse)state.postRequest.EndGetResponse(asynchronousResult);

                    // CombinedWrite was successful
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        // We successfully wrote the data, so if the Get thread isn't already running, start it, because we are expecting
                        // data back in response to the write.
                        if (!state.getRequestContext.getStarted)
                        {
                            // The flag makes this the only place that starts the GET loop, once
                            // per context, after the first successful POST. From then on the loop
                            // restarts itself after each response.
                            state.getRequestContext.getStarted = true;
                            ThreadPool.QueueUserWorkItem(state.getRequestContext.GetRequest, state.getRequestContext);
                        }

                        // Tell all the write jobs associated with this post that they were successful

                        for ( int i = 0; i < state.writeJobs.Count; i++)
                        {
                            ReadWriteJob job = state.writeJobs[i];


                            Object[] outMsg = new Object[8];
                            outMsg[0] = job.writeSocketCallback;
                            outMsg[1] = NetworkStatus.NETWORK_OK;
                            outMsg[2] = state.getRequestContext;
                            outMsg[3] = job.buffer;
                            outMsg[4] = job.offset;
                            outMsg[5] = job.bufferLen;
                            // On success each job reports its full requested length as
                            // transferred.
                            outMsg[6] = job.bufferLen;
                            outMsg[7] = job.context;

                            state.getRequestContext.networkHTTPOEM.postCallbackMsg(new MessageData((byte) CALLBACK_TYPE.WRITE, outMsg));
                        }
                    }
                    else
                    {
                        // Dang, server didn't like this write!  Tell all the pending jobs associated with this write post context that this failed

                        for ( int i = 0; i < state.writeJobs.Count; i++)
                        {
                            ReadWriteJob job = state.writeJobs[i];


                            Object[] outMsg = new Object[8];
                            outMsg[0] = job.writeSocketCallback;
                            outMsg[1] = NetworkStatus.NETWORK_ERROR;
                            outMsg[2] = state.getRequestContext;
                            outMsg[3] = job.buffer;
                            outMsg[4] = job.offset;
                            outMsg[5] = job.bufferLen;
                            outMsg[6] = 0;
                            outMsg[7] = job.context;

                            state.getRequestContext.networkHTTPOEM.postCallbackMsg(new MessageData((byte) CALLBACK_TYPE.WRITE, outMsg));
                        }
                    }

                }
                catch (Exception e)
                {
                    // Dang, this write failed!  Tell all the pending jobs associated with this write post context that this failed

                    for ( int i = 0; i < state.writeJobs.Count; i++)
                    {
                        ReadWriteJob job = state.writeJobs[i];


                        Object[] outMsg = new Object[8];
                        outMsg[0] = job.writeSocketCallback;
                        outMsg[1] = NetworkStatus.NETWORK_ERROR;
                        outMsg[2] = state.getRequestContext;
                        outMsg[3] = job.buffer;
                        outMsg[4] = job.offset;
                        outMsg[5] = job.bufferLen;
                        outMsg[6] = 0;
                        outMsg[7] = job.context;

                        state.getRequestContext.networkHTTPOEM.postCallbackMsg(new MessageData((byte) CALLBACK_TYPE.WRITE, outMsg));
                    }

                }
                finally
                {
                    if (response != null)
                    {
                        response.Close();
                    }
                    // Releasing the worker in finally frees it on success, on a non-200 status and
                    // on exceptions alike.
                    state.postWaitHandle.Set();
                }

            }


        }

        /// <summary>
        /// Represents one open socket. It owns the worker reference, the cookie jar shared with the
        /// POSTs, and the pipe that the GET loop fills and reads drain. Its GET loop polls the
        /// servlet, feeds each response body into the pipe, and then issues the next GET.
        /// </summary>
        internal class GetRequestContext : RequestContext
        {
            public AutoResetEvent getWaitHandle = new AutoResetEvent(false);

            internal System.Net.HttpWebRequest getRequest;

            internal System.Net.HttpWebResponse response;

            internal System.IO.Stream responseStream;

            internal OpenSocketCallback openCallback;

            internal CloseSocketCallback closeCallback;

            /// <summary>
            /// Set when the GET loop is first queued, so later successful POSTs do not start a
            /// second loop.
            /// </summary>
            internal bool getStarted = false;

            internal System.Uri uri;

            /// <summary>
            /// Used by both the GETs and the POSTs, so cookies set by the server on either kind of
            /// request are sent on later requests of both kinds.
            /// </summary>
            internal System.Net.CookieContainer cookieContainer = new System.Net.CookieContainer();

            internal HttpWorkerThread httpWorkerThread;

            /// <summary>
            /// Holds the PipeStream created in Run. Closing it is how failures in the GET loop
            /// reach pending reads, which then get -1.
            /// </summary>
            internal System.IO.Stream inputStream;

            /// <summary>
            /// Upper bound for each asynchronous read of a response body.
            /// </summary>
            private const int READ_CHUNK_SIZE = 8192;

            /// <summary>
            /// Static, so the flag and its lock are shared by every GetRequestContext rather than
            /// kept per connection.
            /// </summary>
            private static bool closed = false;

            public bool Closed
            {
                get
                {
                    lock (typeof(GetRequestContext))
                    {
                        return closed;
                    }
                        
                }
                // Setting the flag to true also aborts this context's pending GET, if any, which
                // ends its response callback with an exception.
                set{
                    lock (typeof(GetRequestContext))
                    {
                        closed = value;
                        if (closed && getRequest != null)
                        {
                            getRequest.Abort();
                        }
                    }                     
                }
            }

            

            public GetRequestContext(HttpWorkerThread httpWorkerThread, System.Uri uri, OpenSocketCallback openCallback, CloseSocketCallback closeCallback, Object context, NetworkHTTPOEM networkHTTPOEM)
                : base(context, networkHTTPOEM)
            {
                this.openCallback = openCallback;
                this.closeCallback = closeCallback;
                this.context = context;
                this.getStarted = false;
                this.uri = uri;
                this.httpWorkerThread = httpWorkerThread;
                // Goes through the setter, which resets the shared static flag to false for all
                // contexts.
                Closed = false;
            }

            /// <summary>
            /// Matches the WaitCallback signature so it can be queued on the thread pool; the
            /// argument is not used. It does nothing once Closed is set, which is how the poll loop
            /// ends after closeSocket.
            /// </summary>
            public void GetRequest(Object o)
            {
                if (Closed)
                {
                    return;
                }

                response = null;
                responseStream = null;
                try
                {
                    getStarted = true;
                    // The query value changes with the tick count, so repeated polls use different
                    // URLs and are not served from a cache.
                    getRequest = (System.Net.HttpWebRequest) System.Net.HttpWebRequest.Create(new System.Uri(uri.ToString()+"?nocache="+System.Environment.TickCount));

                    getRequest.Method = "GET";

                    // sync the cookie container            
                    getRequest.CookieContainer = this.cookieContainer;


                    // Returns at once; the response is handled in GetRespCallback on an I/O
                    // thread.
                    getRequest.BeginGetResponse(GetRespCallback, this);
                     
                }
                catch (System.Exception e)
                {
                    // A failure to start the GET closes the pipe, so waiting and later reads fail
                    // and lead to the socket closing.
                    inputStream.Close();
                    inputStream.Dispose();
                }
            }

            /// <summary>
            /// Handles one poll response. A 200 with a body starts reading it, and a 200 with no
            /// body starts the next poll. Anything else, including an abort caused by closeSocket,
            /// falls through to close the response and the pipe.
            /// </summary>
            static private void  GetRespCallback(System.IAsyncResult asynchronousResult)
            {
                GetRequestContext state = (GetRequestContext) asynchronousResult.AsyncState;
                System.Net.HttpWebRequest webRequest = state.getRequest;
                try
                {
                    state.response = (System.Net.HttpWebResponse) webRequest.EndGetResponse(asynchronousResult);
                    if (state.response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        state.responseStream = state.response.GetResponseStream();
                        long responseLength = state.response.ContentLength;
                        if (responseLength > 0)
                        {
                            // The chunk buffer holds at most READ_CHUNK_SIZE bytes: a 20000-byte
                            // body gets an 8192-byte buffer, a 300-byte body a 300-byte buffer.
                            state.buffer = new byte[(int) System.Math.Min(responseLength, READ_CHUNK_SIZE)];
                            state.responseStream.BeginRead(state.buffer, 0, state.buffer.Length, ReadCallback, state);
                            return ;
                        }
                        else
                        {
                            // Covers a zero length and an unknown length (ContentLength is -1 when
                            // the header is absent). Nothing is read; the next GET is queued right
                            // away.
                            if (state.responseStream != null)
                            {
                                state.responseStream.Close();
                            }
                            if (state.response != null)
                            {
                                state.response.Close();
                            }
                            state.HttpActive = false;
                            ThreadPool.QueueUserWorkItem(state.GetRequest, state);
                            return ;
                        }
                    }
                }
                catch (System.Exception e)
                {
                }

                // Reached on a non-200 status or any exception. Closing the pipe ends the
                // connection for readers.
                if (state.responseStream != null)
                {
                    state.responseStream.Close();
                }
                if (state.response != null)
                {
                    state.response.Close();
                }
                state.inputStream.Close();
                state.inputStream.Dispose();
            }

           

            /// <summary>
            /// Copies each chunk of the body into the pipe and keeps reading. A zero-byte read
            /// marks the end of the body and starts the next poll; an exception closes the pipe.
            /// </summary>
            static private void  ReadCallback(System.IAsyncResult asynchronousResult)
            {
                GetRequestContext state = (GetRequestContext) asynchronousResult.AsyncState;
                int bytesRead = - 1;
                try
                {
                    bytesRead = state.responseStream.EndRead(asynchronousResult);
                    if (bytesRead > 0)
                    {
                        // Bytes become visible to reads as soon as they enter the pipe, split into
                        // chunks at '>' bytes.
                        state.inputStream.Write(state.buffer, 0, bytesRead);
                        long responseLength = state.response.ContentLength;
                        if (responseLength > 0)
                        {
                            // Sized from the total ContentLength, not from what remains, so every
                            // chunk buffer of a response has the same size.
                            byte[] b = new byte[(int) System.Math.Min(responseLength, READ_CHUNK_SIZE)];
                            state.buffer = b;
                            state.responseStream.BeginRead(b, 0, b.Length, ReadCallback, state);
                            return ;
                        }
                    }
                    else if (bytesRead == 0)
                    {
                        // End of this response body; release it and queue the next GET to keep
                        // polling.
                        if (state.responseStream != null)
                        {
                            state.responseStream.Close();
                        }
                        state.response.Close();
                        state.HttpActive = false;
                        ThreadPool.QueueUserWorkItem(state.GetRequest, state);
                 
                        return ;
                    }
                }
                catch (System.Exception e)
                {
                }

                // Reached on a read exception, including one caused by closeSocket aborting the
                // request.
                if (state.responseStream != null)
                {
                    state.responseStream.Close();
                }
                if (state.response != null)
                {
                    state.response.Close();
                }
                state.inputStream.Close();
                state.inputStream.Dispose();
            }
        }

        /// <summary>
        /// An in-memory, non-seekable, thread-safe byte pipe between the GET callbacks, which
        /// write, and the worker's reads. Writes are split into chunks that each end at a '&gt;'
        /// byte, and a single Read never returns bytes from more than one chunk.
        /// </summary>
        internal class PipeStream : System.IO.Stream
        {
            private byte[] m_leftOver;
            private int m_leftOffset;
            /// <summary>
            /// Chunks in write order; m_leftOver and m_leftOffset hold the unread rest of a chunk
            /// that a Read only partly consumed.
            /// </summary>
            private System.Collections.Generic.Queue<byte[]> m_queue = new System.Collections.Generic.Queue<byte[]>();
            private object m_readLock = new object();

            private bool m_closed;
            /// <summary>
            /// When set, a Read on an empty pipe returns 0 instead of waiting for data.
            /// </summary>
            private bool m_autoClose;

            private AutoResetEvent dataWritten = new AutoResetEvent(false);

            public PipeStream()
                : base() { }

            public PipeStream(bool AutoClose)
                : this() { m_autoClose = AutoClose; }

            public bool AutoClose
            {
                get { return m_autoClose; }
                set { m_autoClose = value; }
            }

            public bool IsEmpty
            {
                get { return m_leftOver == null && m_queue.Count == 0; }
            }

            public bool IsOpen
            {
                get { return !m_closed; }
            }

            /// <summary>
            /// Splits at each '&gt;' byte: writing the bytes of "&lt;a&gt;&lt;b&gt;c" queues
            /// "&lt;a&gt;", "&lt;b&gt;" and "c". A tail with no '&gt;' becomes a chunk of its own
            /// and is not joined to the next write. Throws once the pipe is closed.
            /// </summary>
            public override void Write(byte[] buffer, int offset, int count)
            {
                lock (m_readLock)
                {
                    if (m_closed)
                        throw new System.InvalidOperationException("Cannot write to closed stream");

                    int last = offset + count;
                    int start = offset;
                    for (int i = offset; i < last; i++)
                    {
                        if (buffer[i] == '>')
                        {
                            byte[] msg = new byte[i - start + 1];
                            System.Buffer.BlockCopy(buffer, start, msg, 0, (i - start + 1));
                            m_queue.Enqueue(msg);
                            start = i + 1;
                        }
                    }
                    if (start < last)
                    {
                        byte[] msg = new byte[last - start];
                        System.Buffer.BlockCopy(buffer, start, msg, 0, (last - start));
                        m_queue.Enqueue(msg);
                    }
                    this.dataWritten.Set();

                }

            }

            public void Write(byte[] buffer)
            {
                Write(buffer, 0, buffer.Length);
            }

            /// <summary>
            /// Returns -1 if closed, 0 if empty with AutoClose, and otherwise blocks until a chunk
            /// arrives or the pipe closes. A partly read chunk is always finished before the next
            /// one is dequeued.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count)
            {
                try
                {
                    System.Threading.Monitor.Enter(m_readLock);
                    if (m_closed)
                        return -1;

                    byte[] read = null;
                    int copied = 0;

                    if (m_leftOver != null)
                    {
                        read = m_leftOver;
                        m_leftOver = null;
                    }
                    else
                    {

                        while (m_queue.Count == 0 && !m_closed)
                        {
                            if (m_autoClose)
                                return 0;
                            // The lock is released while waiting so Write and Close can get in and
                            // signal dataWritten.
                            Monitor.Exit(this.m_readLock);
                            this.dataWritten.WaitOne();
                            Monitor.Enter(this.m_readLock);
                        }
                        if (m_closed)
                            return -1;

                        read = m_queue.Dequeue();
                        m_leftOffset = 0;
                    }

                    // Copies what fits and keeps the rest. Example: a 10-byte chunk with count 4
                    // returns 4 and leaves offset 4, the next call returns 4 and leaves offset 8,
                    // and the third returns 2 and drops the chunk.
                    int readLength = read.Length - m_leftOffset;
                    copied = System.Math.Min(readLength, count);
                    int leftOver = readLength - copied;


                    System.Buffer.BlockCopy(read, m_leftOffset, buffer, offset, copied);
                    if (leftOver > 0)
                    {
                        m_leftOffset += copied;
                        m_leftOver = read;
                    }

                    return copied;
                }
                finally
                {
                    System.Threading.Monitor.Exit(m_readLock);
                }
            }

            public override void SetLength(long value)
            {
                throw new System.NotSupportedException();
            }

            public override long Seek(long offset, System.IO.SeekOrigin origin)
            {
                throw new System.NotSupportedException();
            }

            public override void Flush()
            {
            }

            /// <summary>
            /// Discards unread data and marks the pipe closed. Signalling wakes a blocked Read,
            /// which then sees m_closed and returns -1.
            /// </summary>
            public override void Close()
            {
                lock (m_readLock)
                {
                    m_queue.Clear();
                    m_leftOver = null;
                    m_closed = true;
                    this.dataWritten.Set();
                }
            }
            
            public override long Position
            {
                get
                {
                    throw new System.NotSupportedException();
                }
                set
                {
                    throw new System.NotSupportedException();
                }
            }
            /// <summary>
            /// Sums the lengths of the leftover chunk array and every queued chunk.
            /// </summary>
            public override long Length
            {
                get
                {
                    lock (m_readLock)
                    {
                        long size = (m_leftOver == null ? 0 : m_leftOver.Length);
                        foreach (byte[] arr in m_queue)
                            size += arr.Length;

                        return size;
                    }
                }
            }

            /// <summary>
            /// True when a leftover chunk or any queued chunk exists; the worker uses it to decide
            /// between reading now and rescheduling the read.
            /// </summary>
            public bool DataAvailable
            {
                get
                {
                    return m_leftOver != null || m_queue.Count > 0;
                }
            }
            public override bool CanWrite
            {
                get { return true; }
            }
            public override bool CanSeek
            {
                get { return false; }
            }
            public override bool CanRead
            {
                get { return true; }
            }

        }

	}
}
