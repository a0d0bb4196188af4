/*
 * Converts a hierarchy of scene meshes into a PicaVoxel volume by scanning it line by line.
 * Callers use the Add methods to add shapes, baked hero meshes or other exporters' trees, building
 * a ShapeDetails tree under a parentless root and nesting shapes under the shapes that list them
 * as creators. ProcessVoxels then flattens transforms, measures world bounds, and for each y and z
 * row casts a segment along x through the bounds. Leaf nodes fill a byte line from mesh collider
 * raycasts, and group nodes merge their children's lines with union, difference and intersection.
 * Nonzero cells become voxels in a volume scaled to fit the bounds, and CleanUp destroys the
 * temporary objects and meshes gathered along the way.
 */
using System.Collections.Generic;
using UnityEngine;
using PicaVoxel;
using DataModel;

namespace CyneRa.Legacy
{
    /// <summary>
    /// Holds one export's shape tree plus the objects and meshes it created; build it with the Add
    /// methods, then call ProcessVoxels, then CleanUp.
    /// </summary>
    public class VoxelExporter
    {
        /// <summary>
        /// A surface crossing on a scan line: point is the fraction of the line's length from its
        /// start, and value is 1 for an entry found by the forward pass and 0 for an exit found by
        /// the backward pass. The comparisons and CompareTo use only point, so List.Sort in
        /// DoRaycasts puts entries and exits in line order.
        /// </summary>
        private struct Edge : System.IComparable<Edge>
        {
            public float point;
            public byte value;

            public Edge(float point, byte value) {
                this.point = point;
                this.value = value;
            }

            public static bool operator >(Edge a, Edge b)
            {
                return a.point > b.point;
            }

            public static bool operator <(Edge a, Edge b)
            {
                return a.point < b.point;
            }

            public static bool operator >=(Edge a, Edge b)
            {
                return a.point >= b.point;
            }

            public static bool operator <=(Edge a, Edge b)
            {
                return a.point <= b.point;
            }

            public int CompareTo(VoxelExporter.Edge other)
            {
                return point.CompareTo(other.point);
            }
        }

        /// <summary>
        /// One node of the export tree. A node with children is a group whose line is built from
        /// theirs; a node without children is a leaf rendered by raycasting its MeshCollider.
        /// GetWorldBounds caches bounds and AllocateBuffer creates linebuf, and both must happen
        /// before RenderGeom.
        /// </summary>
        private class ShapeDetails
        {
            public GameObject       go;
            public ViewShape        viewShape;
            public Bounds           bounds;
            public MeshCollider     col;
            public List<ShapeDetails> children = new List<ShapeDetails>();
            public byte[] linebuf;
            /// <summary>
            /// Makes each node log its combine or raycast details once, on the first line it
            /// renders.
            /// </summary>
            private bool debuginfo = false;

            /// <summary>
            /// A non-null object gets a MeshCollider, reusing one it already has; a null object, as
            /// for the root and subdesign nodes, leaves col null, so such a node can only render
            /// through its children.
            /// </summary>
            public ShapeDetails(GameObject go, ViewShape viewShape) {
                this.go         = go;
                this.viewShape  = viewShape;

                if (go != null) {
                    col = go.GetComponent<MeshCollider>();
                    if (col == null) col = go.AddComponent<MeshCollider>();
                }
            }

            /// <summary>
            /// Deep copy: instantiates a new copy of the object and clones every child the same
            /// way, sharing the same ViewShape; callers must track the new objects so CleanUp
            /// destroys them.
            /// </summary>
            public ShapeDetails Clone() {
                ShapeDetails ret = new ShapeDetails(UnityEngine.Object.Instantiate(go), viewShape);
                foreach (VoxelExporter.ShapeDetails item in children) {
                    ret.children.Add(item.Clone());
                }
                return ret;
            }

            /// <summary>
            /// Bakes each group's layout into its children, depth first. For a group with a
            /// ViewShape, the child whose shapeID matches the group's booleanStyleMaster becomes
            /// the reference: the other children are re-expressed relative to it, it is reset to
            /// identity, and then all children are parented under this object with their scale
            /// multiplied by the group's currentScale. Nodes without an object or ViewShape only
            /// pass the call down.
            /// </summary>
            public void ApplyTransformToChildren() {
                if (children.Count == 0) return;
                
                // Transform children to be children of us, but then transform
                // us (and only us) to be children of the child that is the bool style master.
                // That should preserve all of the transforms and produce our final transformed output.
                if (go != null && viewShape != null) {
                    ShapeDetails newParent = null;
                    foreach (ShapeDetails item in children) {
                        // The loop does not stop early, so if several children match, the last one
                        // wins.
                        if (item.viewShape.dataModelShape.modelBase.shapeID == viewShape.dataModelShape.modelBase.booleanStyleMaster)
                            newParent = item;
                    }
                    if (newParent == null) {
                        Debug.LogError("Couldn't find boolstylemaster " + viewShape.dataModelShape.modelBase.booleanStyleMaster + " for generated shape " + go.name + ". I'll assume it's the first one.");
                        newParent = children[0];
                    }

                    // After these two calls a sibling's local transform equals its pose relative
                    // to the master, now measured from the master's parent.
                    for (int i = 0; i < children.Count; i++) if (children[i] != newParent) {
                        // Calling SetParent with worldPositionStays = false alone does not
                        // preserve the local transform here, so parent in two steps.
                        children[i].go.transform.SetParent(newParent.go.transform, true);
                        children[i].go.transform.SetParent(newParent.go.transform.parent, false);
                    }

                    // And for some reason, SetParent messes up the local transform for the new parent! Even when you tell it not to!
                    newParent.go.transform.localPosition = Vector3.zero;
                    newParent.go.transform.localRotation = Quaternion.identity;
                    newParent.go.transform.localScale    = Vector3.one;
                }

                // Parenting with worldPositionStays false keeps each child's local values, so they
                // now apply relative to this group's object.
                for (int i = 0; i < children.Count; i++) {
                    if (go != null && viewShape != null) {
                        children[i].go.transform.SetParent(go.transform, false);
                        children[i].go.transform.localScale = Vector3.Scale(children[i].go.transform.localScale, viewShape.currentScale);
                    }
                    children[i].ApplyTransformToChildren();
                }
            }

            /// <summary>
            /// Recomputes and caches this node's world-space bounds from its own mesh vertices and
            /// its children's bounds. A Bounds with zero center and zero size counts as not yet
            /// started, so the first point or child sets it and later ones are encapsulated; with
            /// no mesh and no children the result stays empty. The root's cached bounds define the
            /// scan area and the volume's placement.
            /// </summary>
            public Bounds GetWorldBounds() {
                Bounds bounds = new Bounds();

                Mesh mesh = null;

                // Shapes with a ViewShape use their display mesh; other leaves use whatever mesh
                // their collider holds.
                if (viewShape != null) mesh = viewShape.meshForDisplay;
                else if (col != null) mesh = col.sharedMesh;

                if (go != null && mesh != null) {
                    foreach (Vector3 vertex in mesh.vertices) {
                        if (bounds.center == Vector3.zero && bounds.size == Vector3.zero) {
                            bounds.center = go.transform.localToWorldMatrix.MultiplyPoint(vertex);
                        }
                        else {
                            bounds.Encapsulate(go.transform.localToWorldMatrix.MultiplyPoint(vertex));
                        }
                    }
                }
                foreach (ShapeDetails child in children) {
                    if (bounds.center == Vector3.zero && bounds.size == Vector3.zero) {
                        bounds = child.GetWorldBounds();
                    }
                    else {
                        bounds.Encapsulate(child.GetWorldBounds());
                    }
                }
                ShapeManager.Instance.DrawDebugBounds(bounds, Color.red, 10.0f);
                
                this.bounds = bounds;

                return bounds;
            }

            /// <summary>
            /// Gives every node in the tree its own line of the same length, one byte per x cell.
            /// </summary>
            public void AllocateBuffer(int size) {
                linebuf = new byte[size];
                foreach (ShapeDetails child in children) child.AllocateBuffer(size);
            }

            /// <summary>
            /// Fills linebuf with this node's occupancy along the segment from minX to maxX,
            /// leaving it all zero when the node's cached bounds miss the line.
            /// </summary>
            public void RenderGeom(Vector3 minX, Vector3 maxX, Vector3 resolution) {
                for (int i = 0; i < linebuf.Length; i++) linebuf[i] = 0;

                // Does this shape exist in this line? if not, we're done here
                if (!this.bounds.IntersectRay(new Ray(minX, maxX - minX))) return;
                
                // Nodes marked as merged by a boolean are never raycast themselves.
                if (children.Count > 0) CombineChildren(minX, maxX, resolution);
                else if (col != null && !(viewShape != null && viewShape.dataModelShape.modelBase.wasMergedByBoolean)) DoRaycasts(minX, maxX, resolution);
                else Debug.LogError("Node " + (go == null ? "NULL" : go.name) + " has no shape and no children");
            }

            /// <summary>
            /// Renders each child, then folds their lines into this one in fixed passes: union,
            /// then difference, then intersection, whatever the children's order. Example with
            /// cells 0 to 9: a union child covering 2 to 5 and a difference child covering 4 to 6
            /// leave 2 and 3, and an intersection child covering 3 to 9 then leaves only 3.
            /// RenderGeom clears this line before calling here, so with no union children it stays
            /// empty.
            /// </summary>
            public void CombineChildren(Vector3 minX, Vector3 maxX, Vector3 resolution) {
                if (!debuginfo) {
                    debuginfo = true;
                    Debug.Log("Combine " + children.Count + " children at " + (go == null ? "NULL" : go.name));
                    foreach (ShapeDetails item in children) {
                        Debug.Log("Child " + (item.go == null ? "NULL" : item.go.name)+ " is type " + (item.viewShape == null ? "NULL" : item.viewShape.dataModelShape.GetCSGType().ToString()));
                    }
                }
                
                // Render them to their own line buffers
                foreach (ShapeDetails shape in children) {
                    shape.RenderGeom(minX, maxX, resolution);
                }

                // Apply union operator
                foreach (ShapeDetails shape in children) {
                    // Children without a ViewShape, such as hero meshes and subdesigns, count as
                    // unions.
                    if (shape.viewShape == null || shape.viewShape.dataModelShape.GetCSGType() == ModifierType.Union) {
                        for (int i = 0; i < this.linebuf.Length; i++)
                            if (shape.linebuf[i] != 0) this.linebuf[i] = 1;
                    }
                }

                // Apply difference operator
                foreach (ShapeDetails shape in children) {
                    if (shape.viewShape != null && shape.viewShape.dataModelShape.GetCSGType() == ModifierType.Difference) {
                        for (int i = 0; i < this.linebuf.Length; i++)
                            if (shape.linebuf[i] != 0) this.linebuf[i] = 0;
                    }
                }

                // Apply intersection operator
                foreach (ShapeDetails shape in children) {
                    if (shape.viewShape != null && shape.viewShape.dataModelShape.GetCSGType() == ModifierType.Intersection) {
                        // Line values are only 0 or 1, so the bitwise AND keeps a cell only where
                        // both lines are set.
                        for (int i = 0; i < this.linebuf.Length; i++)
                            this.linebuf[i] &= shape.linebuf[i];
                    }
                }
            }

            /// <summary>
            /// Finds where the line enters and leaves the collider and turns that into filled
            /// cells. Forward rays from just before minX toward maxX collect entries, and backward
            /// rays from just beyond maxX toward minX collect exits. After each hit the next ray
            /// starts a small step past it, so surfaces behind the first one are found too. Each
            /// pass tries at most 127 rays.
            /// </summary>
            public void DoRaycasts(Vector3 minX, Vector3 maxX, Vector3 resolution) {
                if (!debuginfo) {
                    debuginfo = true;
                    Debug.Log("Do raycasts at " + (go == null ? "NULL" : go.name));
                }
                
                const float targetResolution = 32.0f;
                const int maxedgepoints = 128;
                
                if (viewShape != null) col.sharedMesh = viewShape.meshForDisplay; // need to set this here as the mesh we ray against will change during the boolean
                col.enabled = true;
                
                List<Edge> edgePoints = new List<Edge>();

                // The step is a 32nd of a cell: for resolution.x 64 it is (maxX-minX)/2048.
                float scaleFactor = resolution.x * targetResolution;
                Vector3 curMinX = minX - (maxX - minX) / scaleFactor;
                RaycastHit hit;
                
                // Find edges going in minX → maxX
                int edgeAttempts = 0;
                while ((++edgeAttempts) < maxedgepoints) {
                    if (!col.Raycast(new Ray(curMinX, (maxX-curMinX).normalized), out hit, (curMinX-maxX).magnitude))
                        break;                    
                    // The fraction is taken at the stepped point, so entries land one step after
                    // the hit and, in the backward pass, exits one step before it.
                    curMinX = hit.point + ((maxX-minX) / scaleFactor);
                    float fraction = (minX-curMinX).magnitude / (maxX-minX).magnitude;
                    edgePoints.Add(new Edge(fraction, 1));
                }
                
                // Find edges going in maxX → minX
                curMinX = maxX - (minX-maxX) / scaleFactor;
                edgeAttempts = 0;
                while ((++edgeAttempts) < maxedgepoints) {
                    if (!col.Raycast(new Ray(curMinX, (minX-curMinX).normalized), out hit, (curMinX-minX).magnitude))
                        break;
                    curMinX = hit.point + ((minX-maxX) / scaleFactor);
                    float fraction = (minX-curMinX).magnitude / (maxX-minX).magnitude;
                    edgePoints.Add(new Edge(fraction, 0));
                }
                
                // Sort edges
                edgePoints.Sort();
                
                // Populate bitmask
                byte currentValue = 0;
                // Walks the cells in order and consumes at most one edge per cell: a cell takes
                // the value of the first remaining edge at or before its fraction i /
                // resolution.x, and otherwise keeps the previous value. Example with resolution.x
                // 10, an entry at 0.21 and an exit at 0.55: cells 0 to 2 stay 0, cell 3 (0.3)
                // takes the entry, cells 4 and 5 stay 1, and cell 6 (0.6) takes the exit, so cells
                // 3 to 5 are filled.
                for (int i = 0; i < resolution.x; i++) {
                    float currentFraction = i / resolution.x;
                    
                    if (edgePoints.Count > 0 && edgePoints[0].point <= currentFraction) {
                        currentValue = edgePoints[0].value;
                        edgePoints.RemoveAt(0);
                        // Using up the last edge always ends filling, so a trailing entry with no
                        // matching exit leaves its cell and those after it empty.
                        if (edgePoints.Count == 0) currentValue = 0;
                    }
                    
                    linebuf[i] = currentValue;
                }
            }
        }

        // Go through the tree, apply transforms, and render to the voxel block

        // Keep a list of all objects instantiated for this task so they can be destroyed at the end
        public List<GameObject> objsToCleanUp = new List<GameObject>();

        // Meshes baked for this task, destroyed together with the objects above
        private List<Mesh> meshesToCleanUp = new List<Mesh>();

        /// <summary>
        /// Registers a cloned subtree's objects for destruction in CleanUp.
        /// </summary>
        private void TrackClone(ShapeDetails sd) {
            if (sd.go != null) objsToCleanUp.Add(sd.go);
            foreach (ShapeDetails child in sd.children) TrackClone(child);
        }

        // Root of our hierarchy, starting with the Generated Model shape
        private ShapeDetails root = new ShapeDetails(null, null);

        // so that we can get them by shape id
        private Dictionary<int, ShapeDetails> shapes = new Dictionary<int, ShapeDetails>();

        // for aliasing
        private Dictionary<int, ShapeDetails> shapesInGroups = new Dictionary<int, ShapeDetails>();

        /// <summary>
        /// Adds another exporter's top-level nodes as one group under the root, hosted by t's
        /// object. The group has no ViewShape, so ApplyTransformToChildren leaves those children's
        /// transforms as they are. Its collider stays null, so it renders only by combining its
        /// children. The other exporter's cleanup lists are appended here, so CleanUp on this
        /// exporter destroys its objects too.
        /// </summary>
        public void AddSubdesign(VoxelExporter other, Transform t) {
            // Make a new subdesign that's the other exportere contents
            ShapeDetails newDesign = new ShapeDetails(null, null);
            foreach (ShapeDetails item in other.root.children) {
                newDesign.children.Add(item);
            }
            // ... and apply the transform and give it the object
            newDesign.go = t.gameObject;
            
            root.children.Add(newDesign);
            
            // Don't forget to clean up after it!
            objsToCleanUp.AddRange(other.objsToCleanUp);
            meshesToCleanUp.AddRange(other.meshesToCleanUp);
        }

        /// <summary>
        /// Adds a design shape as a top-level node, then pulls the shapes listed in its
        /// createdByShapes under it. Those shapes must already have been added, or an error is
        /// logged and they are skipped. A shape claimed by a second group is cloned for it, so each
        /// group owns its own copy.
        /// </summary>
        public void AddShape(GameObject shape) {
            // We only care about shapes that are in the design
            ViewShape vs = shape.GetComponent<ViewShape>();
            if (vs == null) {
                Debug.LogError("Shape " + shape.name + " has no viewshape. Skipping");
                return;
            }

            ShapeDetails sd = new ShapeDetails(shape, vs);
            root.children.Add(sd);

            // !!!!!!!!! Unfortunate conflict: Editor generated shapes have IDs that start beyond DataModelShape.lastShapeID ... I'll just flip it all back, but I wish this weren't a problem in the first place
            while (shapes.ContainsKey(vs.dataModelShape.modelBase.shapeID))
                vs.dataModelShape.modelBase.shapeID = DataModelShape.lastShapeID = DataModelShape.lastShapeID + 1;
            // The loop above bumps a taken ID to the next value of the shared
            // DataModelShape.lastShapeID counter, updating both the shape and the counter, until
            // the ID is free.
            shapes.Add(vs.dataModelShape.modelBase.shapeID, sd);

            // We need to make children of this shape explicit children of this shape's shapedetails
            if (vs.dataModelShape.modelBase.createdByShapes != null && vs.dataModelShape.modelBase.createdByShapes.Count > 0) {
                foreach (int id in vs.dataModelShape.modelBase.createdByShapes) {
                    if (!shapes.ContainsKey(id)) {
                        Debug.LogError("Shape " + shape.name + " contains sub-shape " + id + " which doesn't exist (or hasn't been added yet?)");
                    }
                    else if (!shapesInGroups.ContainsKey(id)) {
                        // On the first claim, the shape moves out of the root into this group and
                        // is recorded in shapesInGroups.
                        sd.children.Add(shapes[id]);
                        root.children.Remove(shapes[id]);
                        shapesInGroups.Add(id, shapes[id]);
                    }
                    else {
                        ShapeDetails clone = shapesInGroups[id].Clone();
                        sd.children.Add(clone);
                        TrackClone(clone);
                    }
                    // There's also a scenario in the app where group shapes are added to other shapes
                    // so I think we need to handle that too
                    for (int i = root.children.Count-1; i >= 0; i--) {
                        // Also pulls in any top-level node whose ViewShape has this ID, scanning
                        // backwards so RemoveAt does not skip entries.
                        if (root.children[i].viewShape != null && root.children[i].viewShape.dataModelShape.modelBase.shapeID == id) {
                            sd.children.Add(root.children[i]);
                            root.children.RemoveAt(i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Bakes the current pose of the editor hero's skinned mesh into a new mesh on a temporary
        /// object, shifted 26.5 along -z and given an extra -90 degree x rotation. The object and
        /// mesh are listed for CleanUp. The ShapeDetails constructor adds the MeshCollider, and
        /// because the node has no ViewShape it is combined as a union.
        /// </summary>
        public void AddHero() {
            GameObject go = new GameObject();
            Mesh m = new Mesh();

            SkinnedMeshRenderer smr = ReferenceManagerSplash.Instance.editorHero.GetComponentInChildren<SkinnedMeshRenderer>();
            smr.BakeMesh(m);
            go.AddComponent<MeshFilter>().sharedMesh = m;
            go.AddComponent<MeshRenderer>().material = smr.materials[0];
            go.transform.position       = ReferenceManagerSplash.Instance.editorHero.transform.position   - new Vector3(0,0,26.5f);
            go.transform.localRotation  = ReferenceManagerSplash.Instance.editorHero.transform.rotation   * Quaternion.Euler(-90,0,0);

            ShapeDetails sd = new ShapeDetails(go, null);
            root.children.Add(sd);
            objsToCleanUp.Add(go);
            meshesToCleanUp.Add(m);
        }


        /// <summary>
        /// Adds one hero part. A part with a skinned mesh is baked into a temporary object, as in
        /// AddHero. Otherwise the part's own object is moved 26.5 along -z in place and used
        /// directly, and it is not listed for CleanUp.
        /// </summary>
        public void AddHeroPart(Transform t) {
            // The MeshCollider component on heroParts doesn't contain the right mesh, but I need a consistent way to get a mesh
            if (t.GetComponentInChildren<SkinnedMeshRenderer>() != null) {

                GameObject go = new GameObject();
                Mesh m = new Mesh();

                SkinnedMeshRenderer smr = t.GetComponentInChildren<SkinnedMeshRenderer>();
                smr.BakeMesh(m);
                go.AddComponent<MeshFilter>().sharedMesh = m;
                go.AddComponent<MeshRenderer>().material = smr.materials[0];
                go.transform.position = t.position - new Vector3(0,0,26.5f);
                go.transform.localRotation = t.rotation * Quaternion.Euler(-90,0,0);

                ShapeDetails sd = new ShapeDetails(go, null);
                root.children.Add(sd);
                objsToCleanUp.Add(go);
                meshesToCleanUp.Add(m);

            }
            else {
                t.position -= new Vector3(0,0,26.5f);
                ShapeDetails sd = new ShapeDetails(t.gameObject, null);
                root.children.Add(sd);
            }

            
        }

        public void PrintTree() {
            PrintTreeInternal();
        }

        private void PrintTreeInternal(List<ShapeDetails> shapes = null, int depth = 0) {
            if (shapes == null) shapes = root.children;
            
            foreach (ShapeDetails child in shapes) {
                PrintTreeInternal(child.children, depth+1);
            }
        }

        // Get the mesh data
        public Volume ProcessVoxels(Vector3 resolution) {
            // Voxelizes the tree at resolution cells per axis, returning null when nothing was
            // added. The steps must run in this order: transforms are flattened before bounds are
            // measured, root.bounds must be cached before GetVolume places the volume, and buffers
            // must exist before RenderGeom.
            ProductCreator.Instance.usingVoxelGenForCurrentProduct = true;

            if (root.children.Count <= 0) {
                Debug.LogError("Nothing to do!");
                return null;
            }

            // Move the parts from the deepest nodes up to the top
            root.ApplyTransformToChildren();
            
            // Calculate world space bounds of the entire hierarchy
            Bounds bounds = root.GetWorldBounds();
            root.AllocateBuffer((int)resolution.x);

            Volume volume = GetVolume(resolution);
        
            // Raytrace against the mesh colliders in small parallel line sections
            Voxel voxel = new Voxel(1);
            // Each y and z pair gives one scan segment across the full x width of the bounds. Rows
            // use y / (resolution.y - 1), so both faces are sampled: with resolution.y 5, rows sit
            // at 0, 0.25, 0.5, 0.75 and 1 of the height. The x cells use i / resolution.x and stop
            // short of the far face.
            for (int z = 0; z < resolution.z; z++) {
                for (int y = 0; y < resolution.y; y++) {
                    Vector3 minX = new Vector3( bounds.center.x - bounds.extents.x + 0 * bounds.size.x,
                                                bounds.center.y - bounds.extents.y + y/(resolution.y-1) * bounds.size.y,
                                                bounds.center.z - bounds.extents.z + z/(resolution.z-1) * bounds.size.z);
                    Vector3 maxX = new Vector3( bounds.center.x - bounds.extents.x + 1 * bounds.size.x,
                                                bounds.center.y - bounds.extents.y + y/(resolution.y-1) * bounds.size.y,
                                                bounds.center.z - bounds.extents.z + z/(resolution.z-1) * bounds.size.z);
                    root.RenderGeom(minX, maxX, resolution);
                    for (int x = 0; x < resolution.x; x++) {
                        // Add voxel at point
                        if (root.linebuf[x] != 0)
                            volume.SetVoxelAtArrayPosition(x, y, z, voxel);
                    }
                }
            }

            return volume;
        }

        /// <summary>
        /// Creates a new Volume object sized to resolution in 32-cube chunks, with greedy meshing
        /// and no collision, and fits it over root.bounds. It requires GetWorldBounds to have
        /// cached root.bounds first. The returned object is not listed for CleanUp.
        /// </summary>
        private PicaVoxel.Volume GetVolume(Vector3 resolution) {
            const int chunkSize = 32;
            
            GameObject volumeGO = new GameObject("Volume") {
                transform = {
                    localPosition = Vector3.zero,
                    localRotation = Quaternion.identity,
                    localScale = Vector3.one
                }
            };
            Volume volume = volumeGO.AddComponent<Volume>();
            volume.XSize = (int)resolution.x;
            volume.YSize = (int)resolution.y;
            volume.ZSize = (int)resolution.z;
            volume.XChunkSize = chunkSize;
            volume.YChunkSize = chunkSize;
            volume.ZChunkSize = chunkSize;

            // The pivot is half the volume's full local size, XSize * VoxelSize / 2 on x and
            // likewise on y and z.
            volume.Pivot = new Vector3(volume.XSize, volume.YSize, volume.ZSize) * volume.VoxelSize / 2.0f;

            volume.ChunkLayer = LayerMask.NameToLayer("Shapes");
            volume.MeshingMode = PicaVoxel.MeshingMode.Greedy;
            volume.CollisionMode = PicaVoxel.CollisionMode.None;
            volume.MeshColliderMeshingMode = volume.MeshingMode;
            volume.GenerateMeshColliderSeparately = false;
            volume.FramePrefab = ShapeManager.Instance.picaVoxelFramePrefab;
            volume.AddFrame(0);
            volume.GetCurrentFrame().GenerateNewFrame(true);
            volume.ChunkLayer = LayerMask.NameToLayer("Shapes");

            // Fit the volume to the root of our heirarchy
            volumeGO.transform.localPosition = root.bounds.center; // includes pivot offset
            volumeGO.transform.localRotation = Quaternion.identity;

            // Each axis is scaled by the bounds size over the volume's local size, so the voxels
            // span the bounds: with a bounds width of 4, XSize 64 and a VoxelSize of 0.125, x
            // scales by 4 / 8 = 0.5.
            Vector3 scalingFactor = root.bounds.size;
            scalingFactor.Scale(new Vector3(
                1f/(volume.VoxelSize * volume.XSize), 
                1f/(volume.VoxelSize * volume.YSize),
                1f/(volume.VoxelSize * volume.ZSize) ));
                
            volumeGO.transform.localScale = scalingFactor;

            return volume;
        }
        
        /// <summary>
        /// Destroys every tracked object and baked mesh, including those adopted from subdesigns,
        /// and empties both lists so a second call destroys nothing more.
        /// </summary>
        public void CleanUp() {
            foreach (GameObject go in objsToCleanUp) {
                Object.Destroy(go);
            }

            objsToCleanUp.Clear();

            foreach (Mesh m in meshesToCleanUp) {
                Object.Destroy(m);
            }

            meshesToCleanUp.Clear();
        }
    }
}
