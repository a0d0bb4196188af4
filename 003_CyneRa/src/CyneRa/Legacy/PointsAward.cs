/*
 * Holds one award record in eight public mutable fields, filled once by the constructor.
 */
namespace CyneRa.Legacy
{
    public class PointsAward
    {
        public int userId;
        public int pointsValue;
        public int currentPoints;
        public int levelPointsStart;
        public int levelPointsEnd;
        public int userLevel;
        public string levelName;
        public int tokens;

        /// <summary>
        /// Copies each argument unchanged with no checks, so levelName may be null and the level
        /// bounds may come in any order.
        /// </summary>
        public PointsAward(int userId, int pointsValue, int currentPoints, int levelPointsStart, int levelPointsEnd,
            int userLevel, string levelName, int tokens)
        {
            // The this prefix is required because each parameter shadows its field.
            this.userId = userId;
            this.pointsValue = pointsValue;
            this.currentPoints = currentPoints;
            this.levelPointsStart = levelPointsStart;
            this.levelPointsEnd = levelPointsEnd;
            this.userLevel = userLevel;
            this.levelName = levelName;
            this.tokens = tokens;
        }
    }
}
