using UnityEngine;
using GardaZo.DataStructures;

namespace GardaZo.Bevel.VMesh
{
    /// <summary>
    /// Represents the vertex mesh grid for a boundary vertex during a bevel operation.
    /// Port of BMesh's BoundVert->vmesh (VMesh with BM_VERT_MESH).
    /// Grid dimensions: n x (seg/2+1) x (seg+1).
    /// For non-odd seg, the j=Ns2,k=Ns2 "double center" is collapsed to a single vertex.
    /// </summary>
    public class VMeshGrid
    {
        /// <summary>Number of boundary vertices (grid width i-axis)</summary>
        public int N;
        
        /// <summary>Bevel segment count</summary>
        public int Seg;
        
        /// <summary>Seg / 2 (floor)</summary>
        public int Ns2;
        
        /// <summary>Grid j-axis size: Ns2 + 1</summary>
        public int Nj;
        
        /// <summary>Grid k-axis size: Seg + 1</summary>
        public int Nk;
        
        /// <summary>True when segment count is odd</summary>
        public bool Odd;
        
        /// <summary>Position at each grid index (size = N * Nj * Nk)</summary>
        public Vector3[] Positions;

        /// <summary>Mesh vertex at each grid index</summary>
        public VertexHandle[] MeshVerts;
        
        /// <summary>Total allocated size of grid</summary>
        public int TotalSize => N * Nj * Nk;
        
        public VMeshGrid(int n, int seg)
        {
            N = n;
            Seg = seg;
            Ns2 = seg / 2;
            Nj = Ns2 + 1;
            Nk = seg + 1;
            Odd = (seg % 2) == 1;
            // Allocation covers every (i, j, k) slot, including the non-canonical ones that
            // CopyEquivVerts later fills. Example: n=3, seg=4 gives Ns2=2, Nj=3, Nk=5, so 45
            // slots.
            Positions = new Vector3[TotalSize];
            // MeshVerts stays null until a caller assigns it, and CopyEquivMeshVerts does nothing
            // while it is null.
            MeshVerts = null;
        }
        
        /// <summary>
        /// Grid index for position (i, j, k). i in [0,n), j in [0,Ns2], k in [0,Seg].
        /// </summary>
        public int Index(int i, int j, int k)
        {
            // Row-major layout with k varying fastest. Example: with Nj=3 and Nk=5, (1, 2, 3) maps
            // to 15 + 10 + 3 = 28.
            return (i * Nj * Nk) + (j * Nk) + k;
        }
        
        /// <summary>
        /// Canonical index for (i, j, k). For equivalent positions in the 4 quadrants,
        /// returns the index of the canonical one.
        /// Port of bev_vmesh_fill's canon_index.
        /// </summary>
        public int CanonIndex(int i, int j, int k)
        {
            // If not odd and j == ns2 && k == ns2, collapse to (0, ns2, ns2)
            if (!Odd && j == Ns2 && k == Ns2)
                return Index(0, Ns2, Ns2);
            
            // For odd seg, j may reach Ns2 and still be canonical. For even seg, the row j == Ns2
            // is canonical only at the shared center handled above.
            if (j <= Ns2 - 1 + (Odd ? 1 : 0) && k <= Ns2)
            {
                // Already canonical
                return Index(i, j, k);
            }
            
            // Non-canonical points are rotated onto a neighbouring boundary vertex's quadrant. The
            // (i + N - 1) % N and (i + 1) % N forms wrap around the ring without going negative.
            if (k <= Ns2)
            {
                // Mirrored from the previous boundary vertex
                return Index((i + N - 1) % N, k, Seg - j);
            }
            else
            {
                // Mirrored from the next boundary vertex
                return Index((i + 1) % N, Seg - k, j);
            }
        }
        
        /// <summary>
        /// Check if (i, j, k) is a canonical index.
        /// </summary>
        public bool IsCanon(int i, int j, int k)
        {
            // This must stay consistent with CanonIndex. Any slot this reports as canonical must
            // map to itself there, or the copy loops will overwrite real data.
            if (Odd)
            {
                // j <= Ns2 && k <= Ns2
                return j <= Ns2 && k <= Ns2;
            }
            else
            {
                // (j < Ns2 && k <= Ns2) || (j == Ns2 && k == Ns2 && i == 0)
                return (j < Ns2 && k <= Ns2) || (j == Ns2 && k == Ns2 && i == 0);
            }
        }
        
        /// <summary>
        /// Get the position at canonical (i, j, k).
        /// </summary>
        public Vector3 GetCanon(int i, int j, int k)
        {
            // Reads through CanonIndex, so a non-canonical coordinate returns its canonical
            // equivalent's value.
            return Positions[CanonIndex(i, j, k)];
        }
        
        /// <summary>
        /// Set the position at canonical (i, j, k).
        /// </summary>
        public void SetCanon(int i, int j, int k, Vector3 pos)
        {
            // Writes always land on the canonical slot. The non-canonical slots go stale until
            // CopyEquivVerts runs.
            Positions[CanonIndex(i, j, k)] = pos;
        }

        /// <summary>
        /// Copy position from canonical to all non-canonical equivalents (CopyEquivVerts).
        /// </summary>
        public void CopyEquivVerts()
        {
            for (int i = 0; i < N; i++)
            {
                for (int j = 0; j <= Ns2; j++)
                {
                    for (int k = 0; k <= Seg; k++)
                    {
                        if (!IsCanon(i, j, k))
                        {
                            int canonIdx = CanonIndex(i, j, k);
                            int nonCanonIdx = Index(i, j, k);
                            // Every source slot here is canonical and never written by this loop,
                            // so the visit order does not change the result.
                            Positions[nonCanonIdx] = Positions[canonIdx];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copy MeshVert (VertexHandle) from canonical to all non-canonical equivalents.
        /// Mirror of CopyEquivVerts but for MeshVerts array instead of Positions.
        /// </summary>
        public void CopyEquivMeshVerts()
        {
            if (MeshVerts == null) return;
            for (int i = 0; i < N; i++)
            {
                for (int j = 0; j <= Ns2; j++)
                {
                    for (int k = 0; k <= Seg; k++)
                    {
                        if (!IsCanon(i, j, k))
                        {
                            int canonIdx = CanonIndex(i, j, k);
                            int nonCanonIdx = Index(i, j, k);
                            // The handle is shared rather than duplicated, so mirrored grid points
                            // refer to the same mesh vertex.
                            MeshVerts[nonCanonIdx] = MeshVerts[canonIdx];
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Get center position of the grid.
        /// </summary>
        public Vector3 GetCenter()
        {
            // For even seg all quadrants collapse to one center slot. For odd seg each boundary
            // vertex keeps its own (i, Ns2, Ns2), and those are averaged.
            if (!Odd)
            {
                // Center is at index (0, ns2, ns2) which is the "double center"
                return Positions[Index(0, Ns2, Ns2)];
            }
            else
            {
                // Center is the average of n positions at (i, ns2, ns2)
                Vector3 sum = Vector3.zero;
                for (int i = 0; i < N; i++)
                {
                    sum += Positions[Index(i, Ns2, Ns2)];
                }
                // Division by N has no guard, so N is expected to be at least 1.
                return sum / N;
            }
        }
    }
}
