/*
 * Adapts a native COM socket component to the SDK's callback-style NetworkSystem. openSocket
 * registers and creates the COM object, opens the connection and, on success, starts one
 * SocketReadWorkerThread. That worker creates a PipeStream and a second thread running Read, which
 * pulls up to 1024 bytes at a time from COM into the pipe, while the worker serves queued ReadJobs
 * by copying the requested bytes out of the pipe. Open and write results go to their callbacks
 * directly on the calling thread, whereas read results and the close notice are posted through the
 * MessageSystem and unpacked by handleMessage. syncObj guards the job queue and closeSocket, and
 * jobsChanged wakes the worker when jobs arrive or it is stopped.
 */
using System;
using Microsoft.Phone.InteropServices;
using System.Runtime.InteropServices;
using com.normenex.taldemex.client.sdk.common.oem.api;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using GCHandle = Microsoft.Phone.InteropServices.GCHandle;

namespace com.normenex.taldemex.client.sdk.oem
{
    public partial class NetworkComWrapperOEM : NetworkSystem, MessageHandler

    {
		/// <summary>
		/// Used only by postCallbackMsg to send read and close results as messages.
		/// </summary>
		private MessageSystem msgSys;
        internal OpenSocketCallback openCallback;
        /// <summary>
        /// Saved by openSocket so closeSocket, which receives no callback of its own, can report
        /// the close to it.
        /// </summary>
        internal CloseSocketCallback closeCallback;
        internal WriteSocketCallback writeCallback;
        /// <summary>
        /// Guards the worker's job queue and stop transition, and makes closeSocket's check and
        /// clearing of networkCom atomic.
        /// </summary>
        private Object syncObj = new Object();
        /// <summary>
        /// An AutoResetEvent keeps a Set that arrives while the worker is busy until its next
        /// WaitOne, so a job queued between checks still wakes it; addNewJob and stopThread set it.
        /// </summary>
        public AutoResetEvent jobsChanged = new AutoResetEvent(false);
                
		/// <summary>
		/// COM interface view of networkComObject; null means never created or already closed, and
		/// socketWrite and Read check it before each native call.
		/// </summary>
		internal INetworkCom networkCom;
        internal NetworkCom networkComObject;
        /// <summary>
        /// Created once, by the first successful openSocket; later opens reuse the same worker.
        /// </summary>
        internal SocketReadWorkerThread socketReadWorkerThread;

        /// <summary>
        /// Created by the worker's Run, filled by the Read thread and drained by the worker while
        /// serving jobs.
        /// </summary>
        internal PipeStream inputStream;

        /// <summary>
        /// With an IUnknown-based interface each method maps to a vtable slot in declaration order,
        /// so the order and signatures here must match the native component; buffer arguments are
        /// raw addresses of pinned managed arrays passed as int.
        /// </summary>
        [ComImport,
        Guid("fb175283-b686-4575-a7e6-158c3c30ad0c"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface INetworkCom
        {
            void Test(out int stringLength);
            void closeSocket();
            void socketWrite(int buffer, int bufferlen, out int bytesWritten, out int errorcode);
            void socketRead(int buffer, int bufferLen, int offset, out int byteRead, out int errorcode);
            void openSocket(String hostname, int port, out int value);
        }

        /// <summary>
        /// Values are cast to byte and carried in MessageData.command, then matched in
        /// handleMessage to choose which callback to call.
        /// </summary>
        private enum CALLBACK_TYPE : byte
        {
            OPEN = 0,
            CLOSE = 1,
            READ = 2,
            WRITE = 3
        }

		/// <summary>
		/// Sends from msgSys.MyAddr to the first entry of msgSys.VRAddr with this wrapper as the
		/// handler argument; the payload layouts built by the senders must match the indices
		/// handleMessage reads.
		/// </summary>
		private void  postCallbackMsg(MessageData msgData)
		{
            msgSys.send(msgData, this, msgSys.MyAddr, msgSys.VRAddr[0]);            
		}

        public void handleMessage(MessageData msgData, System.Object msgSender)		
		{
            // The payload is an object[]: index 0 the callback, 1 the NetworkStatus, 2 the wrapper
            // handed to the callback; CLOSE puts the context at 3, while READ and WRITE carry
            // buffer, offset, length, transferred count and context at 3 to 7. A command outside
            // the four cases is ignored.
            object[] data = (object[]) msgData.data;

            switch(msgData.command)
            {
                case (byte) CALLBACK_TYPE.OPEN:
                        {
                            ((OpenSocketCallback)data[0]).openSocketCallback((NetworkStatus)data[1], data[2], data[3]);
                            break;
                        }
                case (byte) CALLBACK_TYPE.CLOSE:
                        {
                            ((CloseSocketCallback)data[0]).closeSocketCallback((NetworkStatus)data[1], data[2], data[3]);
                            break;
                        }
                case (byte) CALLBACK_TYPE.READ:               
                        {
                            ((ReadSocketCallback)data[0]).readSocketCallback((NetworkStatus)data[1], data[2], (byte[])data[3], (int)data[4], (int)data[5], (int)data[6],  data[7]);
                            break;
                        }
                case (byte) CALLBACK_TYPE.WRITE:
                        {
                            ((WriteSocketCallback)data[0]).writeSocketCallback((NetworkStatus)data[1], data[2], (byte[])data[3], (int)data[4], (int)data[5], (int)data[6], data[7]);
                            break;
                        }
            }

        }
        /// <summary>
        /// Reports a healthy network without consulting any connection state.
        /// </summary>
        public virtual bool NetworkHealthy
        {
            get
            {
                return true;
            }

        }		
		
		public NetworkComWrapperOEM(MessageSystem msgSys)
        {
			this.msgSys = msgSys;

        }
        /// <summary>
        /// Registers the COM DLL under a path built from productId, creates the NetworkCom object
        /// and casts it to INetworkCom. Each step swallows its own exception, so a failure shows
        /// only as networkCom keeping its previous value, null on first use, which openSocket then
        /// reports as NETWORK_ERROR.
        /// </summary>
        public void initCom(String productId)
        {
            try
            {
                // For productId "X" the path is Applications\Install\X\Install\NetworkComOEM.dll.
                String dllFilePath = "Applications\\Install\\" + productId + "\\Install\\NetworkComOEM.dll";
                Guid reqCLSID = new Guid("75c8f496-e58e-4827-ab2b-ac27c378dea7");
                // Registration with the fixed class id runs before new NetworkCom() so that the
                // object creation can resolve the class.
                ComBridge.RegisterComDll(dllFilePath, reqCLSID);
            }
            catch (Exception e)
            {
            }

            try
            {
                networkComObject = new NetworkCom();
            }
            catch (Exception e)
            {
            }
            try
            {
                // The cast queries the COM object for the INetworkCom interface; if it fails,
                // networkCom is not reassigned.
                networkCom = (INetworkCom)networkComObject;
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// context must be the product id string: the cast runs outside any try block, so a
        /// non-string context throws to the caller before any callback. The open result is
        /// delivered by calling openCallback before this method returns, unlike read and close
        /// results, which are posted as messages.
        /// </summary>
        public void openSocket(String hostName, int port, OpenSocketCallback openCallback, CloseSocketCallback closeCallback, object context)
        {

            initCom((string)context);

            this.openCallback = openCallback;
            this.closeCallback = closeCallback;

            try
            {
                if (networkCom != null)
                {
                    int value = 0;

                    // The native call reports success with value 0; any other value becomes
                    // NETWORK_ERROR.
                    networkCom.openSocket(hostName, port, out value);

                    if (value == 0)
                    {
                        // At most one worker is started per wrapper; it creates the pipe and the
                        // native read thread, so data flows into the pipe only after a successful
                        // open.
                        if (socketReadWorkerThread == null)
                        {
                            socketReadWorkerThread = new SocketReadWorkerThread(this);
                            socketReadWorkerThread.Start();
                        }

                        openCallback.openSocketCallback(NetworkStatus.NETWORK_OK, this, context);
                    }
                    else
                    {
                        openCallback.openSocketCallback(NetworkStatus.NETWORK_ERROR, this, context);
                    }
                    // Returning here skips the fallback error callback below, so each open without
                    // an exception gets exactly one result.
                    return;
                }

            }
            catch (Exception e)
            {
            }

            // Reached when networkCom is null after initCom or when the native open throws.
            openCallback.openSocketCallback(NetworkStatus.NETWORK_ERROR, this, context);
            return;

        }

        public void setSessionId(object socketStruct, byte[] sessionId)
		{
		}
		
        /// <summary>
        /// The argument is ignored; every close acts on this wrapper's single connection. Holding
        /// syncObj makes the null check and clearing atomic, so of two concurrent closes only one
        /// proceeds, and a repeated close returns without another callback.
        /// </summary>
        public void closeSocket(object socketcontext)
		{
                       
            lock (syncObj)
            {
                if (networkCom == null)
                {
                    return;
                }
                else
                {
                    try
                    {
                        // Native close errors are swallowed; the close is still reported as
                        // NETWORK_OK.
                        networkCom.closeSocket();
                    }
                    catch (Exception e)
                    {
                    }

                    // Clearing the reference makes later socketWrite calls return NETWORK_ERROR
                    // and makes Read skip its native calls.
                    networkCom = null;
                    
                    // With no worker, which is the case until an open succeeds, the close is not
                    // reported.
                    if (socketReadWorkerThread == null)
                    {
                        return;
                    }
                }                
            }

            // Posted after leaving the lock; the trailing 0 arrives at closeSocketCallback as its
            // context argument.
            postCallbackMsg(new MessageData((byte)CALLBACK_TYPE.CLOSE, new object[] { this.closeCallback, NetworkStatus.NETWORK_OK, this, 0 }));                        

        }

        /// <summary>
        /// Writes synchronously through the native component and reports through writeCallback
        /// before returning; socketcontext is not used. The return value only says whether the
        /// native call was made: NETWORK_OK even when the callback received NETWORK_ERROR, and
        /// NETWORK_ERROR with no callback when networkCom is null or an exception occurs.
        /// </summary>
        public NetworkStatus socketWrite(object socketcontext, byte[] buffer, int offset, int bufferLen, WriteSocketCallback writeCallback, object context)
        {
            GCHandle pin = null;

            this.writeCallback = writeCallback;

            try
            {
                if(networkCom != null)
                {
                    int bytesWritten = 0;
                    int errNo = 0;
                               
                    // Pinning stops the garbage collector from moving the array while native code
                    // reads from its raw address; the pin is released in finally, so the address
                    // is valid only during the native call.
                    pin = GCHandle.Alloc(buffer, GCHandleType.Pinned);

                    // Adding offset to the pinned base gives the address of buffer[offset]; with
                    // offset 4 the native side starts at the fifth byte and sends bufferLen bytes
                    // from there.
                    networkCom.socketWrite(pin.AddrOfPinnedObject().ToInt32() + offset, bufferLen, out bytesWritten, out errNo);
   
                    switch (errNo)
                    {
                        case 0:
                            writeCallback.writeSocketCallback(NetworkStatus.NETWORK_OK, this, buffer, offset, bufferLen, bytesWritten, context);
                            break;
                        // Error code 3 closes the connection instead of calling writeCallback; the
                        // caller learns of it only through the posted close callback.
                        case 3:
                            closeSocket(this);
                            break;
                        default:
                            writeCallback.writeSocketCallback(NetworkStatus.NETWORK_ERROR, this, buffer, offset, bufferLen, bytesWritten, context);
                            break;
                    }

                    return NetworkStatus.NETWORK_OK;

                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                if(pin != null)
                {
                    pin.Free();                    
                }
            }

            return NetworkStatus.NETWORK_ERROR;
		}

        /// <summary>
        /// Queues the request for the worker and returns at once; the result arrives later as a
        /// READ message carrying the same buffer, offset and length. Returns NETWORK_ERROR without
        /// queuing when mode is not NETWORK_READ_FULL, no worker exists yet, or the worker is
        /// stopping.
        /// </summary>
        public NetworkStatus socketRead(object socketcontext, NetworkReadMode mode, byte[] buffer, int offset, int readLen, ReadSocketCallback readCallback, object context)
        {

            if (mode != NetworkReadMode.NETWORK_READ_FULL)
            {
                return NetworkStatus.NETWORK_ERROR;
            }
            else
            {
                if (socketReadWorkerThread != null)
                {
                    if (!socketReadWorkerThread.stopping)
                    {
                        return socketReadWorkerThread.addNewJob(new ReadJob(mode, buffer, offset, readLen, readCallback, context));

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
            
        }

        /// <summary>
        /// Runs on its own thread, started by the worker, and pumps native data into inputStream in
        /// reads of up to 1024 bytes until the native read reports an error or the pipe is closed.
        /// </summary>
        internal void Read()
        {
            int errNo = 0;

            while ((errNo == 0) && inputStream != null && inputStream.IsOpen) // keep reading until there is an error or the stream is closed
            {
                GCHandle pin = null;
                byte[] buffer = new byte[1024];
                try
                {

                    if (networkCom != null)
                    {
                        int bytesRead = 0;
                        pin = GCHandle.Alloc(buffer, GCHandleType.Pinned);

                        // Each call fills at most 1024 bytes at offset 0 of the pinned buffer;
                        // bytesRead tells how many are valid.
                        networkCom.socketRead(pin.AddrOfPinnedObject().ToInt32(), 1024, 0, out bytesRead, out errNo);
                        if (socketReadWorkerThread == null)
                        {
                            //Socket was closed - don't call inputStream.Write()
                            break;
                        }
                        if (errNo == 0)
                        {
                            // Only the bytesRead valid bytes are copied; the pipe splits them at
                            // '>' bytes and wakes a waiting reader.
                            inputStream.Write(buffer, 0, bytesRead);
                        }
                        else
                        {
                            // A nonzero errNo closes the connection and also ends the loop, since
                            // the while condition requires errNo 0; closeSocket ignores the
                            // argument passed here.
                            closeSocket(networkCom);
                        }

                    }
                }
                catch (Exception e)
                {
                    // An exception closes the connection, but errNo remains 0, so the loop
                    // continues while the pipe stays open.
                    closeSocket(networkCom);
                }
                finally
                {
                    if (pin != null)
                    {
                        pin.Free();
                    }
                }

            }
        }

        public void clearPendingOps(object http)
        {
        }
        
        /// <summary>
        /// Serves ReadJobs one at a time in FIFO order: addNewJob queues under syncObj and signals
        /// jobsChanged, Run waits on that event, takes the head job and copies its bytes from
        /// inputStream, and stopThread shuts the queue and pipe so Run and the Read thread both
        /// end.
        /// </summary>
        public class SocketReadWorkerThread : ThreadClass
        {
            /// <summary>
            /// Result of the job being served, reset to NETWORK_OK at the start of each job and set
            /// to NETWORK_ERROR when the pipe yields no bytes.
            /// </summary>
            private NetworkStatus status;
            private List<ReadJob> queue;
            /// <summary>
            /// Set to true only by stopThread; once true, addNewJob and socketRead refuse new jobs
            /// and Run leaves its loop.
            /// </summary>
            internal bool stopping;

			private class ReadHttpTimerTask : ITimerSystemTask
			{                
				ReadJob job;
                public ReadHttpTimerTask(ReadJob job)
				{
					this.job = job;
				}
				public void Run()
				{

				}
			}

            public SocketReadWorkerThread(NetworkComWrapperOEM enclosingInstance)
            {
                InitBlock(enclosingInstance);
                queue = new List<ReadJob>();
            }

            /// <summary>
            /// stopping is checked before taking the lock, so a stop between check and lock is
            /// caught by the null queue that stopThread leaves; either way the event is Set so the
            /// worker re-checks its state.
            /// </summary>
            public virtual NetworkStatus addNewJob(ReadJob j)
            {
                if (stopping == false)   // don't add a job if the socket is closed or being closed
                {
                    NetworkStatus retVal = NetworkStatus.NETWORK_OK;
                    lock (Enclosing_Instance.syncObj)
                    {
                        if(queue == null)
                        {
                            retVal = NetworkStatus.NETWORK_ERROR;
                        }
                        else
                        {
                            queue.Add(j);
                        }

                        Enclosing_Instance.jobsChanged.Set();
                        return retVal;
                    }
                }

                return NetworkStatus.NETWORK_ERROR;
            }

            /// <summary>
            /// The order matters: stopping and the null queue make new jobs fail, closing the pipe
            /// makes a blocked pipe Read return -1 and ends the Read thread's loop, and the final
            /// Set wakes Run if it waits for jobs. Queued jobs are dropped without callbacks.
            /// </summary>
            public virtual void stopThread()
            {
                lock (Enclosing_Instance.syncObj)
                {
                    stopping = true;
                    queue.Clear();
                    queue = null;
                    Enclosing_Instance.inputStream.Close();
                    Enclosing_Instance.inputStream.Dispose();

                    Enclosing_Instance.jobsChanged.Set();
                }
                    
            }

            /// <summary>
            /// The pipe is created before the Read thread starts because Read's loop exits at once
            /// while inputStream is null.
            /// </summary>
            override public void Run()
            {                
                Enclosing_Instance.inputStream = new NetworkComWrapperOEM.PipeStream();
                Thread t = new Thread(new ThreadStart(Enclosing_Instance.Read));
                t.Start();

                ReadJob currentJob = null;

                try
                {

                    while (!stopping)
                    {
                        // The lock is taken with Monitor calls rather than lock so it can be
                        // released around WaitOne; waiting while holding it would block addNewJob,
                        // which needs the lock to queue and signal.
                        System.Threading.Monitor.Enter(Enclosing_Instance.syncObj);
                        while (!stopping && queue != null && queue.Count == 0)
                        {
                            try
                            {
                                Monitor.Exit(Enclosing_Instance.syncObj);
                                Enclosing_Instance.jobsChanged.WaitOne();
                                Monitor.Enter(Enclosing_Instance.syncObj);
                            }
                            catch (Exception e)
                            {
                            }
                        }

                        // After stopThread the queue is null, so Run leaves the loop instead of
                        // dereferencing it.
                        if (stopping || queue == null)
                        {
                            Monitor.Exit(Enclosing_Instance.syncObj);
                            break;
                        }

                        currentJob = queue[0];
                        queue.RemoveAt(0);

                        // The lock is dropped before serving so other threads can queue jobs while
                        // this one waits for data.
                        Monitor.Exit(Enclosing_Instance.syncObj);

                        switch (currentJob.type)
                        {
                            case ReadJob.JOB_TYPE.READ:
                                // Polls every 20 ms until the pipe holds data; a stop during the
                                // wait ends Run and the job gets no callback.
                                while (!Enclosing_Instance.inputStream.DataAvailable)
                                {
                                    Thread.Sleep(20);
                                    if (stopping)
                                    {
                                        return;
                                    }
                                }

                                // A closed pipe also ends Run without a callback.
                                if (!Enclosing_Instance.inputStream.IsOpen)
                                {
                                    return;
                                }

                                try
                                {
                                    status = NetworkStatus.NETWORK_OK;
                                    int bytesRead = 0;
                                    // Loops until exactly bufferLen bytes are copied, since each
                                    // pipe Read returns at most one chunk. Requesting 5 bytes when
                                    // the pipe holds "ab>" and "cdef" takes 3 then 2 bytes,
                                    // leaving "ef" for the next job.
                                    while (bytesRead < currentJob.bufferLen)
                                    {
                                        int read = Enclosing_Instance.inputStream.Read(currentJob.buffer, currentJob.offset + bytesRead, currentJob.bufferLen - bytesRead);

                                        // The pipe returns -1 once closed, and 0 only with
                                        // AutoClose set, so any result that is not positive counts
                                        // as a failed read.
                                        if (read > 0)
                                        {
                                            bytesRead += read;
                                        }
                                        else
                                        {
                                            status = NetworkStatus.NETWORK_ERROR;
                                            // The error message reports 0 bytes even if part of
                                            // the buffer was already filled, and the connection is
                                            // closed right after.
                                            Enclosing_Instance.postCallbackMsg(new MessageData((byte)CALLBACK_TYPE.READ, new object[] { currentJob.readSocketCallback, NetworkStatus.NETWORK_ERROR, Enclosing_Instance, currentJob.buffer, currentJob.offset, currentJob.bufferLen, 0, currentJob.context }));
                                            Enclosing_Instance.closeSocket(Enclosing_Instance.networkCom);
                                            break;
                                        }
                                    }
                                    if (status == NetworkStatus.NETWORK_OK)
                                    {
                                        // Success reports bufferLen as the transferred count; the
                                        // payload order matches what handleMessage passes to
                                        // readSocketCallback.
                                        Enclosing_Instance.postCallbackMsg(new MessageData((byte)CALLBACK_TYPE.READ, new object[] { currentJob.readSocketCallback, NetworkStatus.NETWORK_OK, Enclosing_Instance, currentJob.buffer, currentJob.offset, currentJob.bufferLen, currentJob.bufferLen, currentJob.context }));
                                    }
                                }
                                catch (Exception e)
                                {
                                    // An exception during a stop ends Run without a callback;
                                    // otherwise the job fails and the connection is closed.
                                    if (stopping)
                                    {
                                        return;
                                    }
                                    Enclosing_Instance.postCallbackMsg(new MessageData((byte)CALLBACK_TYPE.READ, new object[] { currentJob.readSocketCallback, NetworkStatus.NETWORK_ERROR, Enclosing_Instance, currentJob.buffer, currentJob.offset, currentJob.bufferLen, 0, currentJob.context }));
                                    Enclosing_Instance.closeSocket(Enclosing_Instance.networkCom);
                                }
                                break;

                            default:
                                break;
                        }
                    }
                }
                catch (Exception e) 
                {
                }
            }

            /// <summary>
            /// Drops queued jobs without calling their callbacks; the job currently being served is
            /// not affected.
            /// </summary>
            public virtual void cleanPendingJobs()
            {
                lock (Enclosing_Instance.syncObj)
                {
                    if (queue != null)
                    {
                        queue.Clear();
                    }
                }
            }

            /// <summary>
            /// Stores the wrapper whose queue lock, event, pipe and message path this worker uses.
            /// </summary>
            private void InitBlock(NetworkComWrapperOEM enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            public NetworkComWrapperOEM Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }

            NetworkComWrapperOEM enclosingInstance;
        }

        /// <summary>
        /// Captures one socketRead request; Run fills buffer from offset for bufferLen bytes and
        /// passes readSocketCallback and context back in the READ message.
        /// </summary>
        public class ReadJob
        {
            internal NetworkReadMode mode;
            internal byte[] buffer;
            internal int offset;
            internal int bufferLen;
            internal ReadSocketCallback readSocketCallback;
            internal object context;

            public enum JOB_TYPE : int
            {
                READ = 0,
                CLOSE = 1
            }

            public JOB_TYPE type;

            public ReadJob(NetworkReadMode mode, byte[] buffer, int offset, int bufferLen, ReadSocketCallback readSocketCallback, object context)
            {
                this.mode = mode;
                this.buffer = buffer;
                this.offset = offset;
                this.bufferLen = bufferLen;
                this.readSocketCallback = readSocketCallback;
                this.context = context;

                // The constructor always sets READ; Run serves only READ jobs and skips any other
                // type.
                type = JOB_TYPE.READ;
            }
        }

        /// <summary>
        /// In-memory pipe from the Read thread to the worker. Write copies incoming bytes into
        /// chunks split after every '&gt;' byte, and Read hands out at most one chunk per call,
        /// keeping any unread tail in m_leftOver, so a single Read never crosses a '&gt;' boundary.
        /// Read blocks while empty unless AutoClose is set, and returns -1 once Close has run.
        /// </summary>
        internal class PipeStream : Stream
        {
            private object m_readLock = new object();
            /// <summary>
            /// FIFO of chunks still to be read; each ends with '&gt;' except possibly the last
            /// piece of a write.
            /// </summary>
            private Queue<byte[]> m_queue = new Queue<byte[]>();
            /// <summary>
            /// Chunk partly returned by an earlier Read, with m_leftOffset marking its next unread
            /// byte; null when no chunk is partly consumed.
            /// </summary>
            private byte[] m_leftOver = null;
            private int m_leftOffset = 0;
            private bool m_closed = false;
            /// <summary>
            /// When true, Read returns 0 on an empty pipe instead of waiting; the default
            /// constructor leaves it false.
            /// </summary>
            private bool m_autoClose = false;

            /// <summary>
            /// Set by every Write and by Close to wake a Read waiting on an empty queue.
            /// </summary>
            private AutoResetEvent dataWritten = new AutoResetEvent(false);

            public PipeStream()
                : base()
            {
            }
            public PipeStream(bool AutoClose)
                : this()
            {
                m_autoClose = AutoClose;
            }
            public bool AutoClose
            {
                get
                {
                    return m_autoClose;
                }
                set
                {
                    m_autoClose = value;
                }
            }
            public bool IsEmpty
            {
                get
                {
                    return (m_leftOver == null && m_queue.Count == 0);
                }
            }
            public bool IsOpen
            {
                get
                {
                    return !m_closed;
                }
            }
            /// <summary>
            /// Writing "ab&gt;cd" with offset 0 and count 5 queues "ab&gt;" then "cd"; "a&gt;&gt;"
            /// queues "a&gt;" and "&gt;". A count of 0 queues nothing but still signals.
            /// </summary>
            public override void Write(byte[] buffer, int offset, int count)
            {
                lock (m_readLock)
                {
                    // After Close any Write throws, which in Read lands in its catch block and
                    // closes the connection.
                    if (m_closed)
                        throw new InvalidOperationException("Cannot write to closed stream");

                    int pos = offset;
                    int end = offset + count;
                    int start = offset;
                    for (; pos < end; pos++)
                    {
                        if (buffer[pos] == (byte)'>')
                        {
                            byte[] tmp = new byte[pos - start + 1];
                            Buffer.BlockCopy(buffer, start, tmp, 0, pos - start + 1);
                            m_queue.Enqueue(tmp);
                            start = pos + 1;
                        }

                    }
                    // Bytes after the last '>' form their own chunk; when the input ends with '>',
                    // nothing more is queued.
                    if (start < end)
                    {
                        byte[] tmp = new byte[end - start];
                        Buffer.BlockCopy(buffer, start, tmp, 0, end - start);
                        m_queue.Enqueue(tmp);
                    }
                    dataWritten.Set();
                }
            }
            public void Write(byte[] buffer)
            {
                Write(buffer, 0, buffer.Length);
            }
            /// <summary>
            /// The lock is held with Monitor calls so it can be released while waiting for data;
            /// the wait loop re-enters it before going on, so the Exit in finally has a held lock
            /// to release.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count)
            {
                try
                {
                    Monitor.Enter(m_readLock);

                    // Returns -1 rather than 0 once closed, so callers must treat any result that
                    // is not positive as the end of data.
                    if (m_closed)
                        return -1;

                    byte[] leftover = null;
                    int copied = 0;
                    // A partly read chunk is served before any queued one, keeping bytes in
                    // arrival order.
                    if (m_leftOver != null)
                    {
                        leftover = m_leftOver;
                        m_leftOver = null;
                    }
                    else
                    {
                        // The condition is re-checked after each wake because Close also sets the
                        // event, and a signal can be left over from an earlier Write.
                        while (m_queue.Count == 0 && !m_closed)
                        {
                            if (m_autoClose)
                                return 0;
                            //data wasn't available
                            Monitor.Exit(m_readLock);
                            dataWritten.WaitOne();
                            Monitor.Enter(m_readLock);
                        }
                        if (m_closed)
                            return -1;
                        leftover = m_queue.Dequeue();
                        m_leftOffset = 0;
                    }

                    // avail counts the chunk's unread bytes from m_leftOffset. With a 3-byte
                    // chunk, offset 0 and count 2: copied 2, left 1, m_leftOffset becomes 2, and
                    // the next Read returns the last byte.
                    int avail = leftover.Length - m_leftOffset;
                    copied = Math.Min(avail, count);
                    int left = avail - copied;

                    Buffer.BlockCopy(leftover, m_leftOffset, buffer, offset, copied);
                    // When the chunk is used up m_leftOver stays null, so the next Read dequeues a
                    // new chunk and resets m_leftOffset.
                    if (left > 0)
                    {
                        m_leftOffset += copied;
                        m_leftOver = leftover;
                    }

                    return copied;
                }
                finally
                {
                    Monitor.Exit(m_readLock);
                }
            }
            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }
            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new NotSupportedException();
            }
            public override void Flush()
            {
            }
            /// <summary>
            /// Discards any unread data and marks the pipe closed; the Set wakes a blocked Read,
            /// which then returns -1.
            /// </summary>
            public override void Close()
            {
                lock (m_readLock)
                {
                    m_queue.Clear();
                    m_leftOver = null;
                    m_closed = true;

                    dataWritten.Set();
                }
            }

            public override long Position
            {
                get
                {
                    throw new NotSupportedException();
                }
                set
                {
                    throw new NotSupportedException();
                }
            }

            public override long Length
            {
                get
                {
                    lock (m_readLock)
                    {
                        long ret = (m_leftOver == null ? 0 : m_leftOver.Length);
                        foreach (byte[] chunk in m_queue)
                        {
                            ret += chunk.Length;
                        }
                        return ret;
                    }
                }
            }
            /// <summary>
            /// True while any chunk or partial chunk is held; the worker polls this before serving
            /// a job.
            /// </summary>
            public bool DataAvailable
            {
                get
                {
                    return (m_leftOver != null || m_queue.Count > 0);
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
