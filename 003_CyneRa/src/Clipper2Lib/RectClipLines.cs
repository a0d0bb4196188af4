/*
 * Clips an open polyline to the rectangle rect_ and returns the parts that lie inside it as
 * separate paths. ExecuteInternal uses the base class's GetNextLocation to move from one region
 * change to the next along the path. At each change, GetIntersection against rectPath_ finds where
 * the segment meets the rectangle's edge. The shared buffer result_ collects the current inside
 * run and is moved into the output whenever the path leaves the rectangle.
 */
namespace Clipper2Lib
{
    public class RectClipLines : RectClip
    {
        internal RectClipLines(Rect64 rect) : base(rect) { }

        internal Paths64 ExecuteInternal(Path64 path)
        {
            result_.Clear();
            Paths64 result = new Paths64();
            // A path with fewer than two points, or an empty rectangle, gives an empty list.
            if (path.Count < 2 || rect_.IsEmpty()) return result;
            RectClip.Location prev = RectClip.Location.inside;
            int i = 1, highI = path.Count - 1;
            Location loc;
            // If GetLocation returns false for the first point, the scan below looks for the first
            // point that returns true; if no point does, the whole path is returned unchanged as
            // one piece.
            if (!RectClip.GetLocation(rect_, path[0], out loc))
            {
                // while loop equivalent in original C++ code
                for (; i <= highI && !RectClip.GetLocation(rect_, path[i], out prev); i++) ;
                if (i > highI)
                {
                    result.Add(path);
                    return result;
                }
                // If that first point found is inside, the start is treated as inside too, and i
                // goes back to 1 so the main loop walks the path from its second point.
                if (prev == RectClip.Location.inside)
                    loc = RectClip.Location.inside;
                i = 1;
            }
            if (loc == RectClip.Location.inside)
                result_.Add(path[0]);

            while (i <= highI)
            {
                prev = loc;
                // Advances i and updates loc; once i passes highI, no further change of region is
                // left.
                RectClip.GetNextLocation(path, ref loc, ref i, highI);
                if (i > highI)
                    break;
                Point64 prev_pt = path[i - 1];
                Location cross_loc = loc;
                Point64 ip;
                // A false result means this segment between two regions never meets the rectangle,
                // so it adds nothing.
                bool isteger = RectClip.GetIntersection(rectPath_, path[i], prev_pt, ref cross_loc, out ip);
                if (!isteger)
                {
                    ++i;
                    continue;  // ie no intersection
                }

                if (loc == RectClip.Location.inside)           // path must be entering rect_
                {
                    result_.Add(ip);
                    continue;
                }
                // Both ends are outside but the segment still meets the rectangle, so it crosses
                // the whole rectangle and gives a two-point piece.
                if (prev != RectClip.Location.inside)
                {
                    // passing right through rect_. 'ip' here will be the second
                    // intersection so get the first intersection too ...
                    cross_loc = prev;
                    Point64 ip2;
                    RectClip.GetIntersection(rectPath_, prev_pt, path[i], ref cross_loc, out ip2);
                    result_.Add(ip2);
                    result_.Add(ip);
                    result.Add(result_);
                    result_ = new Path64();
                }
                else
                {
                    // path must be exiting rect_
                    result_.Add(ip);
                    result.Add(result_);
                    result_ = new Path64();
                }
            } // while loop

            // A leftover run of one point is dropped, because it cannot form a line.
            if (result_.Count > 1)
            {
                result.Add(result_);
                result_ = new Path64();
            }
            return result;
        }
    } //end RectClipLines
} //namespace
