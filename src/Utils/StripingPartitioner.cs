/*
 * Spreads items over a fixed number of lazily created partitions. Each item maps to a slot by
 * taking the partitioner's value modulo the count. A slot's partition is created by the factory on
 * first use and published with CompareExchange, so concurrent callers all end up with the same
 * instance. GetInUsePartitions walks the slots and yields only those already created.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Sydavan.Client.Utils
{
    internal class StripingPartitioner<T, P> where P : class
    {
        private Func<T, int> _partitioner;
        private Func<P> _factory;
        private int _partitionCount;

        private P[] _partitions;

        public StripingPartitioner(Func<T, int> partitioner, Func<P> factory, int partitionCount)
        {
            if (partitioner == null)
            {
                throw new ArgumentNullException("partitioner");
            }

            if (factory == null)
            {
                throw new ArgumentNullException("factory");
            }

            if (partitionCount <= 0)
            {
                throw new ArgumentOutOfRangeException("partitionCount");
            }

            _partitioner = partitioner;
            _factory = factory;
            _partitionCount = partitionCount;
            _partitions = new P[partitionCount];
        }

        public P GetPartition(T t)
        {
            // For example, a partitioner value of 13 with 4 partitions gives slot 1. The %
            // operator keeps the sign of its left operand, so a negative value gives a negative
            // index.
            int partitionIndex = _partitioner(t) % _partitionCount;
            P partition = _partitions[partitionIndex];
            if (partition != null)
            {
                return partition;
            }

            partition = _factory();
            // When two threads race on an empty slot, both may call the factory; only the first
            // instance stored is kept, and the other is dropped without disposal.
            P result = Interlocked.CompareExchange<P>(ref _partitions[partitionIndex], partition, default(P));
            if (result == null)
            {
                result = partition;
            }

            return result;
        }

        /// <summary>
        /// Reads each slot as the enumeration reaches it, so a partition created during enumeration
        /// appears only if its slot has not been passed yet.
        /// </summary>
        public IEnumerable<P> GetInUsePartitions()
        {
            for (int i = 0; i < _partitionCount; ++i)
            {
                P p = _partitions[i];
                if (p != null)
                {
                    yield return p;
                }
            }
        }
    }
}
