/*
 * Holds snapshots used while editing ProBuilder meshes. MeshState copies a mesh's vertex positions
 * and records the selected vertices, widened to their coincident vertices, along with their
 * starting positions. DragState and BevelState each pair such a snapshot with an active flag, a
 * constraint ray and an offset.
 */
using UnityEngine;
using UnityEngine.ProBuilder;
using System.Collections.Generic;
using System.Linq;

namespace Sketch.Core.FSM
{
	public class MeshState
	{
		public ProBuilderMesh mesh;
		public Vector3[] vertices;
		public Vector3[] origins;
		public List<int> indices;

		public MeshState(ProBuilderMesh mesh, IList<int> selectedIndices)
		{
			this.mesh = mesh;
			vertices = mesh.positions.ToArray();
			indices = mesh.GetCoincidentVertices(selectedIndices);

			// Parallel to indices: origins[i] is the starting position of vertices[indices[i]].
			origins = new Vector3[indices.Count];

			for(int i = 0, c = indices.Count; i < c; i++)
				origins[i] = vertices[indices[i]];
		}

		public MeshState(ProBuilderMesh copyMesh)
		{
			mesh = new ProBuilderMesh();
			mesh.CopyFrom(copyMesh);
		}
	}

	public class DragState
	{
		public bool active;
		public Ray constraint;
		public float offset;
		public MeshState meshState;
	}

	public class BevelState
	{
		public bool active;
		public Ray constraint;
		public float offset;
		public MeshState meshState;
		public IList<Edge> edgesToBevel;
	}
}
