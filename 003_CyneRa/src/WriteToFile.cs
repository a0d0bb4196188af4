/*
 * Debug helpers that append lines to a text file; the matrix printers write a header line, then
 * all sixteen entries on one line with rows separated by "|".
 */
using UnityEngine;
using System.IO;

public static class WriteToFile {
    public static void WriteString(string lineToWrite) {
        // Write a string to a text file
        string path = "Assets/DebugLogger.txt";
        StreamWriter writer;
        if (!File.Exists(path)) {
            writer = File.CreateText(path);
        } else {
            writer = File.AppendText(path);
        }

        writer.WriteLine(lineToWrite);
        // The file is opened and closed on each call, so every line is flushed before the method
        // returns.
        writer.Close();
    }

    public static void PrintMatrix(DataModel.SerializableMatrix matrix) {
        // A null matrix writes nothing, not even the header.
        if (matrix == null) {
            return;
        }
        WriteString("Matrix Printout -------");
        // "#.##" keeps at most two decimals and drops a leading zero: 0.5 prints ".5" and 0 prints
        // an empty string; the decimal separator follows the current culture.
        WriteString(matrix.m00.ToString("#.##") + ", " + matrix.m01.ToString("#.##") + ", " + matrix.m02.ToString("#.##") + ", " + matrix.m03.ToString("#.##") + "|" +
                    matrix.m10.ToString("#.##") + ", " + matrix.m11.ToString("#.##") + ", " + matrix.m12.ToString("#.##") + ", " + matrix.m13.ToString("#.##") + "|" +
                    matrix.m20.ToString("#.##") + ", " + matrix.m21.ToString("#.##") + ", " + matrix.m22.ToString("#.##") + ", " + matrix.m23.ToString("#.##") + "|" +
                    matrix.m30.ToString("#.##") + ", " + matrix.m31.ToString("#.##") + ", " + matrix.m32.ToString("#.##") + ", " + matrix.m33.ToString("#.##"));
    }

    public static void PrintMatrix(Matrix4x4 matrix) {
        WriteString("Matrix Printout -------");
        WriteString(matrix.m00.ToString("#.##") + ", " + matrix.m01.ToString("#.##") + ", " + matrix.m02.ToString("#.##") + ", " + matrix.m03.ToString("#.##") + "|" +
                    matrix.m10.ToString("#.##") + ", " + matrix.m11.ToString("#.##") + ", " + matrix.m12.ToString("#.##") + ", " + matrix.m13.ToString("#.##") + "|" +
                    matrix.m20.ToString("#.##") + ", " + matrix.m21.ToString("#.##") + ", " + matrix.m22.ToString("#.##") + ", " + matrix.m23.ToString("#.##") + "|" +
                    matrix.m30.ToString("#.##") + ", " + matrix.m31.ToString("#.##") + ", " + matrix.m32.ToString("#.##") + ", " + matrix.m33.ToString("#.##"));
    }
}
