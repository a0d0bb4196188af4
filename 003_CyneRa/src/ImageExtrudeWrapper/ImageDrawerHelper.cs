using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using Habrador_Computational_Geometry;

namespace ImageExtrudeWrapper
{
	public class ImageDrawerHelper : MonoBehaviour
	{
		/// <summary>
		/// Picks the axis with the least spread (0 = x, 1 = y, 2 = z) and outputs the mean on that
		/// axis. Ties favour y, then z. Empty input throws in Average.
		/// </summary>
		public static int CheckProjectionPlane(List<Vector3> inputCloudPoints, out float averageValue)
		{
			List<float> listOfX = new List<float>();
			List<float> listOfY = new List<float>();
			List<float> listOfZ = new List<float>();

			foreach (Vector3 point in inputCloudPoints) 
			{
				listOfX.Add(point.x);
				listOfY.Add(point.y);
				listOfZ.Add(point.z);
			}

			var stdDeviationX = StandardDeviation(listOfX);
			var stdDeviationY = StandardDeviation(listOfY);
			var stdDeviationZ = StandardDeviation(listOfZ);

			//Y is up, so it makes more sense to project the point cloud down to a plane on the x-axis 
			//Char planeAxis : x-axis = 0, y = 1, z = 2

			if (stdDeviationY <= stdDeviationX) 
			{
				//Create a surface in x direction, so return the average Y-Value for this surface
				if (stdDeviationY <= stdDeviationZ) 
				{
					averageValue = listOfY.Average();
					return 1;
				}
				else 
				{
					averageValue = listOfZ.Average();
					return 2;
				}
			}
			else if (stdDeviationZ <= stdDeviationX) 
			{
				//Create a surface in x direction, so return the average Z-Value for this surface
				averageValue = listOfZ.Average();
				return 2;
			}
			else 
			{
				//Create a surface in z direction, so return the average X-Value for this surface
				averageValue = listOfX.Average();
				return 0;
			}
		}

		public static float StandardDeviation(IEnumerable<float> sequence)
		{
			double result = 0;

			if (sequence.Any()) 
			{
				double average = sequence.Average();
				double sum = sequence.Sum(d => Math.Pow(d - average, 2));
				// This is the sample deviation, dividing by n-1. For 1, 2, 3 the mean is 2, the
				// sum is 2 and the result is sqrt(2/2) = 1. A single value gives NaN, which fails
				// every comparison above, so the x axis is chosen.
				result = Math.Sqrt((sum) / (sequence.Count() - 1));
			}
			return (float)result;
		}

		public static List<Vector3> GetConvexHull2D(List<Vector3> inputCloudPoints, int planeAxis, float planeLevel, bool quickHull = true) {

			//We need to convert the points to MyVector2 to find the convex hull
			List<Vector3> outputHullPoints = new List<Vector3>();
			// The set drops points that project to equal 2D values before the hull is built.
			HashSet<MyVector2> convexHullPoints2 = new HashSet<MyVector2>();

			//We need to convert these to a 2d plane
			for (int i = 0; i < inputCloudPoints.Count; i++) 
			{
				convexHullPoints2.Add(inputCloudPoints[i].ToMyVector2(planeAxis));	
			}

			// The hull is found in normalized space and then mapped back with the same normalizer,
			// so the output keeps the input's scale.
			var normalizer2 = new Normalizer2(new List<MyVector2> (convexHullPoints2));

			var convexHullPointsNormalized = normalizer2.Normalize(convexHullPoints2);

			List<MyVector2> convexHull2 = new List<MyVector2>();

			if (!quickHull) 
			{
				convexHull2 = _ConvexHull.JarvisMarch_2D(convexHullPointsNormalized);
			}
			else 
			{
				convexHull2 = _ConvexHull.Quickhull_2D(convexHullPointsNormalized, true); 
			}

			// When no hull is found, an empty list is returned rather than null.
			if (convexHull2 == null) 
			{
				Debug.Log("Couldnt find a convex hull");
			}
			else 
			{

				Debug.Log(String.Format("Found a hull with: {0} points", convexHull2.Count));

				var unNormalizedHull = normalizer2.UnNormalize(convexHull2);

				foreach (MyVector2 hullPoint in unNormalizedHull) 
				{
					// planeLevel restores the dropped coordinate, for example the average from
					// CheckProjectionPlane.
					outputHullPoints.Add(hullPoint.ToVector3(planeAxis, planeLevel));
				}
			}
			return outputHullPoints;
		}

		/// <summary>
		/// Wrapper less function to flip Unity's Texture2D from upside to right side up or vice versa
		/// </summary>
		/// <returns>The texture.</returns>
		/// <param name="original">Original.</param>
		public static Texture2D FlipTexture(Texture2D original, bool upSideDown = true) 
		{

			var texture2D = new Texture2D(original.width, original.height);

			int xN = original.width;
			int yN = original.height;

			// With upSideDown, rows are mirrored: at height 4, row 0 goes to row 3. Otherwise
			// columns are mirrored.
			for(int i = 0; i < xN; i++) {
				for(int j = 0; j < yN; j++){
					if (upSideDown) 
					{
						texture2D.SetPixel(i, yN - j - 1, original.GetPixel(i,j));
					}
					else { 
						texture2D.SetPixel(xN - i - 1, j, original.GetPixel(i,j));
					}
				}
			}
			// Without Apply, the SetPixel changes are never uploaded and the texture shows stale
			// data.
			texture2D.Apply();

			return texture2D;
		}
	}
}
