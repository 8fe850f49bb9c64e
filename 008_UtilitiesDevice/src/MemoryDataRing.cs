using System;
using System.Collections.Generic;

namespace Utilities.Device
{
    /// <summary>
    /// Custom data structure that keeps the N number of elements passed to the constructor
    /// The elements are stored and accessed with a timestamp
    /// </summary>
    public sealed class MemoryDataRing<T>
    {
        /// <summary>
        /// A fixed ring; once full, new inserts overwrite the oldest slot.
        /// </summary>
        private MemoryDataRing<T>.RingElement<T>[] elements;
        private int nextWriteIndex;
        private bool isWrappedAround;

        /// <summary>
        /// Tracks the slot holding the highest timestamp seen, not the most recent insert, so
        /// out-of-order inserts do not move it.
        /// </summary>
        private int latestTimestampIndex = -1;
        private long latestTimestamp = Int64.MinValue;

        private bool isEmpty = true;

        private struct IndexRange
        {
            public int Start;
            public int End;

            public IndexRange(int start, int end)
            {
                this.Start = start;
                this.End = end;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="capacity">Maximum number of elements this object can store before wrapping around</param>
        public MemoryDataRing(int capacity)
        {
            // A capacity of zero makes InsertData throw IndexOutOfRangeException.
            elements = new RingElement<T>[capacity];
            for (int i = 0; i < capacity; i++)
            {
                elements[i] = new RingElement<T>();
            }
        }

        internal MemoryDataRing() : this(0)
        {
        }

        public void InsertData(long timestamp, T data)
        {
            RingElement<T> element = elements[nextWriteIndex];
            element.TimeStamp = timestamp;
            element.Data = data;

            // Only a strictly greater timestamp updates latest; an equal one keeps the earlier
            // slot.
            if (latestTimestamp < element.TimeStamp)
            {
                latestTimestamp = element.TimeStamp;
                latestTimestampIndex = nextWriteIndex;
            }

            nextWriteIndex++;
            if (nextWriteIndex >= elements.Length)
            {
                nextWriteIndex = 0;
                isWrappedAround = true;
            }
            isEmpty = false;
        }

        public T[] GetDataSince(long timestamp)
        {
            // The upper bound is long.MaxValue, so entries with that exact timestamp are
            // excluded.
            return this.GetDataFromInterval(timestamp, long.MaxValue);
        }

        /// <summary>
        /// The bounds may be given in either order. The range is half-open: [earliest, latest).
        /// </summary>
        public T[] GetDataFromInterval(long timestampBegin, long timestampEnd)
        {
            long timestampLatest = Math.Max(timestampBegin, timestampEnd);
            long timestampEarliest = Math.Min(timestampBegin, timestampEnd);
            List<T> matches = new List<T>();
            IndexRange[] backwardScanRanges = this.GetBackwardScanRanges();
            // Scans newest to oldest and stops only after ten entries older than the range, so a
            // few stragglers written out of order are still found.
            bool searchDone = false;
            //"10" margin of error implemented as it occurred for statistics ABR samples to be stored at a MS before another time wrap, and back
            //in matches, as it existed in betwen 2 requests in MW, causing a giant miss for that data from APP RUL
            int timestampErrMargin = 10;

            for (int i = 0; !searchDone && i < backwardScanRanges.Length; i++)
            {
                for (int j = backwardScanRanges[i].End; !searchDone && (j >= backwardScanRanges[i].Start); --j)
                {
                    RingElement<T> element = this.elements[j];
                    if (element.TimeStamp < timestampLatest)
                    {
                        if (element.TimeStamp >= timestampEarliest)
                        {
                            // Inserting at the front keeps the result in oldest-to-newest slot
                            // order.
                            matches.Insert(0, element.Data);
                        }
                        else
                        {
                            if (--timestampErrMargin == 0)
                            {
                                searchDone = true;
                            }
                        }
                    }
                }
            }

            return matches.ToArray();
        }

        public T RetrieveLastData()
        {
            // Returns default(T) on an empty ring.
            if (this.latestTimestampIndex >= 0)
            {
                return this.elements[this.latestTimestampIndex].Data;
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>
        /// Returns the newest run first: slots 0..nextWriteIndex-1, then the older wrapped tail
        /// nextWriteIndex..end. When nextWriteIndex is 0 the first range is empty.
        /// </summary>
        private IndexRange[] GetBackwardScanRanges()
        {
            List<IndexRange> ranges = new List<IndexRange>();
            if (!this.isEmpty)
            {
                ranges.Add(new IndexRange(0, this.nextWriteIndex - 1));
                if (this.isWrappedAround)
                {
                    ranges.Add(new IndexRange(this.nextWriteIndex, this.elements.Length - 1));
                }
            }
            return ranges.ToArray();
        }
        private class RingElement<TData>
        {
            public long TimeStamp { get; set; }
            public TData Data { get; set; }        
        }
    }
}
