/*
 * Keeps edge indices in a binary min-heap ordered by the cost field of a HalfEdge array it shares
 * with its caller. Slot 0 holds a placeholder, so the root sits at slot 1 and slot i has children
 * 2i and 2i+1. Every time an edge moves, its current slot is written back into that edge's
 * pqIndex, or -1 when it leaves. This lets Remove take out any edge given its pqIndex. The heap
 * reads and writes the edges array but does not dispose it.
 */
using Unity.Collections;
using Unity.Mathematics;

namespace MantisLODNativeRuntime {
    internal struct NativeMinHeap : System.IDisposable {
        private NativeList<int> _items;
        private NativeArray<HalfEdge> _edges;

        public NativeMinHeap(int capacity, NativeArray<HalfEdge> edges, Allocator allocator) {
            // The extra one is for the placeholder slot, and 8 is a floor. This is only the
            // starting capacity, because the list grows on Add.
            _items = new NativeList<int>(math.max(capacity + 1, 8), allocator);
            // The placeholder occupies index 0 so the parent and child arithmetic works from 1.
            _items.Add(-1);
            _edges = edges;
        }

        /// <summary>
        /// A length of 1 means only the placeholder is left, so the heap is empty.
        /// </summary>
        public bool HasTop => _items.IsCreated && _items.Length > 1;

        public void Dispose() {
            if (_items.IsCreated) { _items.Dispose(); }
        }

        public int Top() {
            // Top only looks at the cheapest edge and returns -1 when the heap is empty.
            return HasTop ? _items[1] : -1;
        }

        public void Push(int edgeIndex) {
            _items.Add(edgeIndex);
            SetPqIndex(edgeIndex, _items.Length - 1);
            BubbleUp(_items.Length - 1);
        }

        public int Pop() {
            if (!HasTop) { return -1; }

            int top = _items[1];
            // The popped edge is marked as out of the heap before the last entry is moved into the
            // root.
            SetPqIndex(top, -1);

            int lastIndex = _items.Length - 1;
            int lastEdge = _items[lastIndex];
            _items[1] = lastEdge;
            // With a single entry, lastIndex is 1, so the root is overwritten with itself and then
            // removed. HasTop then becomes false and no sift runs.
            _items.RemoveAt(lastIndex);

            if (HasTop) {
                SetPqIndex(_items[1], 1);
                BubbleDown(1);
            }

            return top;
        }

        /// <summary>
        /// pqIndex is a heap slot, as stored in an edge's pqIndex. A value of 0 (the placeholder),
        /// a negative value or one past the end returns false.
        /// </summary>
        public bool Remove(int pqIndex) {
            if (!HasTop || pqIndex <= 0 || pqIndex >= _items.Length) { return false; }

            int removedEdge = _items[pqIndex];
            SetPqIndex(removedEdge, -1);

            int lastIndex = _items.Length - 1;
            if (pqIndex == lastIndex) {
                _items.RemoveAt(lastIndex);
                return true;
            }

            int lastEdge = _items[lastIndex];
            _items[pqIndex] = lastEdge;
            _items.RemoveAt(lastIndex);
            SetPqIndex(lastEdge, pqIndex);
            // The moved entry may be costlier than its new children or cheaper than its new
            // parent. Running both sifts fixes either case, and at most one of them moves it.
            BubbleDown(pqIndex);
            BubbleUp(pqIndex);
            return true;
        }

        private float CostAtHeapIndex(int heapIndex) {
            return _edges[_items[heapIndex]].cost;
        }

        private void BubbleUp(int index) {
            int current = index;
            while (current > 1) {
                int parent = current >> 1;
                // Equal costs stop the climb, so ties do not swap.
                if (CostAtHeapIndex(parent) <= CostAtHeapIndex(current)) { break; }
                Swap(parent, current);
                current = parent;
            }
        }

        private void BubbleDown(int index) {
            int current = index;
            while (true) {
                // For example, slot 3 has children at slots 6 and 7.
                int left = current << 1;
                int right = left + 1;
                int smallest = current;

                if (left < _items.Length && CostAtHeapIndex(left) < CostAtHeapIndex(smallest)) {
                    smallest = left;
                }

                if (right < _items.Length && CostAtHeapIndex(right) < CostAtHeapIndex(smallest)) {
                    smallest = right;
                }

                if (smallest == current) { break; }
                Swap(current, smallest);
                current = smallest;
            }
        }

        private void Swap(int a, int b) {
            int edgeA = _items[a];
            int edgeB = _items[b];
            _items[a] = edgeB;
            _items[b] = edgeA;
            SetPqIndex(edgeB, a);
            SetPqIndex(edgeA, b);
        }

        /// <summary>
        /// HalfEdge is copied out, changed and stored back, because editing the array element in
        /// place would not persist.
        /// </summary>
        private void SetPqIndex(int edgeIndex, int pqIndex) {
            var edge = _edges[edgeIndex];
            edge.pqIndex = pqIndex;
            _edges[edgeIndex] = edge;
        }
    }
}
