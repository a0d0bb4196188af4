/*
 * Reshapes flat vertex and index lists into fixed-size rows and flattens them back, and converts
 * Vector3 lists to and from flat x, y, z double sequences. Splitting and flattening undo each
 * other when the flat count divides evenly by the row size. The double round trip narrows each
 * value to float, so precision beyond float is lost.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MCut_Dotnet
{
    public static class ConversionHelper
    {
        /// <summary>
        /// Row i takes items i*rowSize through i*rowSize+rowSize-1; for example, 9 vertices with
        /// rowSize 3 give 3 rows of 3.
        /// </summary>
        public static bool ConvertToListList(List<Vector3> fromVec, int rowSize, out List<List<Vector3>> convertedResult)
        {
            // Assigned before any check, so on a false return the caller gets an empty list rather
            // than null.
            convertedResult = new List<List<Vector3>>();
            if (fromVec == null)
            {
                return false;
            }

            if (fromVec.Count == 0)
            {
                return false;
            }

            // Rejects counts that do not fill whole rows; a rowSize of zero throws
            // DivideByZeroException here instead of returning false.
            if (fromVec.Count % rowSize != 0)
            {
                return false;
            }

            int convertedRowSize = fromVec.Count / rowSize;

            for (int i = 0; i < convertedRowSize; i++)
            {
                var tempList = new List<Vector3>();
                for (int j = 0; j < rowSize; j++)
                {
                    tempList.Add(fromVec[(i * rowSize) + j]);
                }
                convertedResult.Add(tempList);
            }
            return true;
        }

        /// <summary>
        /// Integer twin of the Vector3 split, for example turning flat triangle indices into rows
        /// of three.
        /// </summary>
        public static bool ConvertToListList(List<int> fromVec, int rowSize, out List<List<int>> convertedResult)
        {
            convertedResult = new List<List<int>>();
            if (fromVec == null)
            {
                return false;
            }

            if (fromVec.Count == 0)
            {
                return false;
            }

            if (fromVec.Count % rowSize != 0)
            {
                return false;
            }

            int convertedRowSize = fromVec.Count / rowSize;

            for (int i = 0; i < convertedRowSize; i++)
            {
                var tempList = new List<int>();
                for (int j = 0; j < rowSize; j++)
                {
                    tempList.Add(fromVec[(i * rowSize) + j]);
                }
                convertedResult.Add(tempList);
            }
            return true;
        }

        /// <summary>
        /// Concatenates rows in order, so rows of differing lengths are kept as they are.
        /// </summary>
        public static List<int> ConvertToList(List<List<int>> fromVec)
        {
            var convertedResult = new List<int>();
            for (int i = 0; i < fromVec.Count; i++)
            {
                convertedResult.AddRange(fromVec[i]);
            }
            return convertedResult;
        }

        /// <summary>
        /// Each vector adds x, y and z in that order, so the output holds three times as many
        /// values as the input.
        /// </summary>
        public static List<double> ConvertToDoubleList(List<Vector3> fromVectors)
        {
            var convertedResult = new List<double>();

            for (int i = 0; i < fromVectors.Count; i++)
            {
                double x = fromVectors[i].x;
                double y = fromVectors[i].y;
                double z = fromVectors[i].z;
                convertedResult.Add(x);
                convertedResult.Add(y);
                convertedResult.Add(z);
            }

            return convertedResult;
        }

        /// <summary>
        /// Reads the input as x, y, z triples; a count that is not a multiple of three makes the
        /// read at i+1 or i+2 run past the end and throw.
        /// </summary>
        public static List<Vector3> ConvertToVecList(List<double> fromDoubles)
        {
            var convertedList = new List<Vector3>();
            for (int i = 0; i < fromDoubles.Count; i += 3)
            {
                float x = (float)fromDoubles[i];
                float y = (float)fromDoubles[i + 1];
                float z = (float)fromDoubles[i + 2];

                Vector3 tempVec = new Vector3(x, y, z);
                convertedList.Add(tempVec);
            }

            return convertedList;
        }

        public static List<Vector3> ConvertToList(List<List<Vector3>> fromVec)
        {
            var convertedResult = new List<Vector3>();
            for (int i = 0; i < fromVec.Count; i++)
            {
                convertedResult.AddRange(fromVec[i]);
            }
            return convertedResult;
        }
    }
}
