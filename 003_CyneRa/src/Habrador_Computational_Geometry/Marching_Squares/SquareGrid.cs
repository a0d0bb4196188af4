using System.Collections.Generic;
using UnityEngine;
using Habrador_Computational_Geometry;

namespace Habrador_Computational_Geometry.Marching_Squares
{
	public class SquareGrid
	{
		public Square[,] squares;
		
		public List<MyVector2> vertices;
		public List<int> triangles;

		public List<Edge2> contourEdges;
		

		public SquareGrid(float[,] map, float squareSize)
		{
			//Cells - start counting in bottom left corner
			int numCellsX = map.GetLength(0);
			int numCellsZ = map.GetLength(1);


			//We will create controlNodes in the square's corner
			//So we need to add some space to the map
			//We assume that the coordinates are the center of each cell
			//So we get the coordinates in the middle of the cell
			float mapWidth = numCellsX * squareSize * 0.5f;
			// mapWidth and mapDepth are half the grid's extent, so the grid is centred on the
			// origin. For example, 4 cells of size 2 give mapWidth 4 and corner x positions -3,
			// -1, 1 and 3.
			float mapDepth = numCellsZ * squareSize * 0.5f;
			
			//Half the cell size
			float squareMidPos = squareSize * 0.5f;
			
			
			//Control nodes - corners
			//The real map containing cells will be smaller than the map containing only corner nodes
			ControlNode[,] cellCornerNodes = new ControlNode[numCellsX, numCellsZ];
			
			for (int cornerX = 0; cornerX < numCellsX; cornerX++)
			{
				//Half of the first square will be outside the map if we start at coordinate 0, but it doesn't matter because we don't draw any geometry there
				//The problem is that the control nodes in the corners should be in the middle of the actual square
				//So when we create the squares with the 4 control nodes, the squares don't stretch all the way to the first node in the top 
				float xPos = -mapWidth + (cornerX * squareSize) + squareMidPos;
				
				for (int cornerZ = 0; cornerZ < numCellsZ; cornerZ++)
				{
					float zPos = -mapDepth + (cornerZ * squareSize) + squareMidPos;
					
					MyVector2 worldPos = new MyVector2(xPos, zPos);
					
					//The corner nodes in the cell grid are set to active if the heightmap value is >= to the threshold
					bool isHighestCell = map[cornerX, cornerZ] >= 1.0f - Mathf.Epsilon;
					
					// Only samples at or above 1 count as active. Lower values are still passed to
					// the node.
					cellCornerNodes[cornerX, cornerZ] = new ControlNode(worldPos, isHighestCell, squareSize, map[cornerX, cornerZ]);
				}
			}
			
			
			//Mesh
			squares = new Square[numCellsX - 1, numCellsZ - 1];
			
			// N by M samples give (N-1) by (M-1) squares, so a map with a side of 1 yields no
			// squares.
			for (int x = 0; x < numCellsX - 1; x++)
			{
				for (int z = 0; z < numCellsZ - 1; z++)
				{
					ControlNode cellBotLeft  = cellCornerNodes[x, z];
					ControlNode cellBotRight = cellCornerNodes[x + 1, z];
					ControlNode cellTopRight = cellCornerNodes[x + 1, z + 1];
					ControlNode cellTopLeft  = cellCornerNodes[x, z + 1];
					
					// Corners are passed top left, top right, bottom right, bottom left, and
					// Square receives them in that order.
					squares[x, z] = new Square(cellTopLeft, cellTopRight, cellBotRight, cellBotLeft);
				}
			}
		}
		
		
		/// <summary>
		/// This class never fills vertices or triangles, so they must be set before this is called.
		/// </summary>
		public Mesh GenerateUnityMesh(float meshHeight)
		{
			//Create the mesh
			Mesh newMesh = new Mesh();
			
			//Convert the vertices to Vector3          
			Vector3[] verticesV3 = new Vector3[vertices.Count];
            
			for (int i = 0; i < vertices.Count; i++)
			{
				Vector3 vertPosV3 = vertices[i].ToVector3(meshHeight);
				verticesV3[i] = vertPosV3;
			}
            
			newMesh.vertices = verticesV3;
			newMesh.triangles = triangles.ToArray();
			// Normals are recalculated after the triangles are set, because they are derived from
			// them.
			newMesh.RecalculateNormals();
			
			return newMesh;
		}
	}
}
