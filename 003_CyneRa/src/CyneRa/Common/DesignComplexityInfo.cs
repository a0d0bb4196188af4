/*
 * Holds one design's total complexity score and its separate scores for normal, text, drawn and
 * boolean shapes.
 */
using CyneRa.Legacy;
using Newtonsoft.Json;

namespace CyneRa.Common 
{
    public class DesignComplexityInfo
    {
        public string designId;
        public int totalScore;
        public int normalShapeScore;
        public int textShapeScore;
        public int drawnShapeScore;
        public int booleanShapeScore;

    }
}
