namespace SeltaNia.DeviceFinder
{
    using System.Collections.Concurrent;
    using System.Net.NetworkInformation;

    /// <summary>
    /// Wrapper class for LabView interopability
    /// </summary>
    public class FinderLabViewWrapper : Finder
    {
        /// <summary>
        /// The found events may come on another thread, so a concurrent queue passes results to the
        /// polling caller without locking.
        /// </summary>
        private readonly ConcurrentQueue<FinderFoundEventArgs> _queue = new ConcurrentQueue<FinderFoundEventArgs>();

        /// <summary>
        /// Initializes a new instance of the <see cref="FinderLabViewWrapper"/> class.
        /// </summary>
        public FinderLabViewWrapper()
            : base(LOCAL_PORT)
        {
            OnFound += FinderLabViewWrapper_OnFound;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FinderLabViewWrapper"/> class.
        /// </summary>
        /// <param name="localPort">Local port to be used</param>
        public FinderLabViewWrapper(int localPort)
            : base(localPort)
        {
            OnFound += FinderLabViewWrapper_OnFound;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FinderLabViewWrapper"/> class.
        /// </summary>
        /// <param name="nic">Network interface to operate on</param>
        public FinderLabViewWrapper(NetworkInterface nic)
            : base(nic, LOCAL_PORT)
        {
            OnFound += FinderLabViewWrapper_OnFound;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FinderLabViewWrapper"/> class.
        /// </summary>
        /// <param name="nic">Network interface to operate on</param>
        /// <param name="localPort">Local port to be used</param>
        public FinderLabViewWrapper(NetworkInterface nic, int localPort)
            : base(nic, localPort)
        {
            OnFound += FinderLabViewWrapper_OnFound;
        }

        private void FinderLabViewWrapper_OnFound(object sender, FinderFoundEventArgs e)
        {
            // Every found event is queued, so the same device can show up more than once.
            _queue.Enqueue(e);
        }

        /// <summary>
        /// Gets wether a found device is in queue for dequeuing
        /// </summary>
        public bool HasFound => _queue.Count > 0;

        /// <summary>
        /// Gets the finder result
        /// </summary>
        /// <returns>The next found device, or an empty result if none is queued</returns>
        public FinderFoundEventArgs GetFinderResult()
        {
            // On an empty queue TryDequeue leaves e null, which is turned into the Empty result
            // below so the caller never gets null.
            _queue.TryDequeue(out var e);
            if (e == null)
            {
                return FinderFoundEventArgs.Empty;
            }

            return e;
        }
    }
}
