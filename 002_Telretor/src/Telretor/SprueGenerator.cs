/*
 * Builds a triangle mesh for a sprue made of two vertical half-elliptic columns joined by a flat
 * bridge, with a branch tube leaving each column sideways at every item height, and works out
 * those item lists from a set of parts. Generate keeps one vertex list, one index list and four
 * lists of ring end indices, all shared by its local delegates. Each column is built top ring
 * first, then one branch per sorted item, then a bottom ring. Only after both columns exist are
 * the bridge walls and the bridge's top and bottom filled in from the recorded end indices.
 * ConfigureSprue picks one connector per part, orders them, and stacks them twice through
 * ProcessConnections to measure heights and split them into a left and a right group, then hands
 * each group to a caller-supplied generator that fills the SprueItem arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telretor.Procedural;
using UnityEngine;

namespace Telretor
{
    public class SprueGenerator
    {
        /// <summary>
        /// Circle builds a fully round branch; HalfCircle keeps only the lower arc and closes it
        /// with a flat face at the branch centre height, which is why Generate uses a smaller
        /// connector height above the top branch for it.
        /// </summary>
        public enum BranchProfile
        {
            Circle,
            HalfCircle
        }

        //union of cylinder and sphere
        public float AspectRatio = 0.85f;

        /// <summary>
        /// Length in x of each branch from BranchStart to its tip, before scaling.
        /// </summary>
        public float BranchLength = 5f;


        /// <summary>
        /// Gap between the two columns; each column's straight side sits at plus or minus half of
        /// it in x.
        /// </summary>
        public float BridgeWidth = 0.1f;

        /// <summary>
        /// Extra margin, as a fraction of the scaled radius, added above and below the outermost
        /// branches.
        /// </summary>
        public float Excess = 0.1f;
        /// <summary>
        /// Joint and socket offsets are picked per connector by Type: the X value pushes the part
        /// further out along x, the Y value is handed to the part generator as its offset.
        /// </summary>
        public float JointOffsetX;
        public float JointOffsetY;

        /// <summary>
        /// Column radius in x; column depth in z and branch tube radius are half of it.
        /// </summary>
        public float Radius = 0.5f;

        /// <summary>
        /// Each column ring has Segments + 1 vertices; odd and even values take different paths in
        /// genBranch.
        /// </summary>
        public int Segments = 10;

        public float SocketOffsetX;
        public float SocketOffsetY;
        /// <summary>
        /// Fraction of the branch length at which the tube stays full size, after which it narrows
        /// to TaperScale at the tip.
        /// </summary>
        public float Taper = 0.5f;
        public float TaperScale = 0.5f;

        public BranchProfile Profile;

        /// <summary>
        /// Distance in x from the sprue centre to the outer face of a column, where a branch
        /// begins; defaults give 0.5 + 0.1 / 2 = 0.55.
        /// </summary>
        public float BranchStart
        {
            get { return Radius + BridgeWidth / 2f; }
        }

        /// <summary>
        /// Branch tip in x; defaults give 0.55 + 5 = 5.55, the same distance ProcessConnections
        /// uses to place parts.
        /// </summary>
        public float BranchEnd
        {
            get { return BranchStart + BranchLength; }
        }

        /// <summary>
        /// Defaults give Lerp(0.55, 5.55, 0.5) = 3.05, the x that taperRing gives the first tapered
        /// ring when scaling is 1.
        /// </summary>
        public float TaperStart
        {
            get { return Mathf.Lerp(BranchStart, BranchEnd, Taper); }
        }


        /// <summary>
        /// Returns null when both sides are empty; both arrays must be non-null because their
        /// lengths are read before any null handling. All lengths are multiplied by scaling first,
        /// so the mesh comes out in scaled units.
        /// </summary>
        public SprueMesh Generate(SprueItem[] leftItems, SprueItem[] rightItems, float scaling)
        {
            if (leftItems.Length == 0 && rightItems.Length == 0) return null;

            var verts = new List<Vector3>();
            var tris = new List<int>();

            var leftStartOffsets = new List<int>();
            var leftEndOffsets = new List<int>();
            var rightStartOffsets = new List<int>();
            var rightEndOffsets = new List<int>();

            var rad = Radius * scaling;
            var a = BridgeWidth * scaling;
            var branchLen = BranchLength * scaling;
            // Half the bridge width; each column's straight edge lies at x = -hOffset (left) or
            // +hOffset (right).
            var hOffset = a / 2f;

            Func<float, float, float, Vector3> V3 =
                delegate(float x, float y, float z) { return new Vector3(x, y, z); };
            //generate vertex ring
            Func<bool, float, float, List<int>> genVerts = delegate(bool left, float y, float scale)
            {
                var ring = new List<int>();
                // Records the first and last vertex of each ring so linkRing and closeSide can
                // later stitch the bridge between the columns.
                var startOffsets = left ? leftStartOffsets : rightStartOffsets;
                startOffsets.Add(verts.Count);
                var sign = left ? -hOffset : hOffset;
                // Left rings sweep theta over pi..2pi and right rings over 0..pi, so sin(theta)
                // keeps each half ring bulging away from the bridge.
                var startTheta = left ? 1f * Mathf.PI : 0f * Mathf.PI;
                for (var s = 0; s <= Segments; s++)
                {
                    ring.Add(verts.Count);
                    var theta = s * Mathf.PI / Segments + startTheta;
                    var x = rad * Mathf.Sin(theta) * scale + sign;
                    // Depth is half the radius, giving an ellipse; with scale 1 a left ring starts
                    // at z = +rad/2, ends at z = -rad/2 and is widest, x = -rad - hOffset, at s =
                    // Segments/2, while a right ring runs from -rad/2 to +rad/2.
                    var z = -rad * Mathf.Cos(theta) / 2f * scale;
                    verts.Add(V3(x, y, z));
                }
                var endOffsets = left ? leftEndOffsets : rightEndOffsets;
                endOffsets.Add(verts.Count - 1);
                return ring;
            };

            //generate vertices and triangle for mesh cap
            Action<bool, List<int>> genCap = delegate(bool top, List<int> capRing)
            {
                // Fans triangles from one end vertex of a half ring across the flat half disc it
                // bounds. A top cap fans around capRing[0], walking down from the last vertex; a
                // bottom cap fans around the last vertex, walking up from 0, so the two windings
                // face opposite ways. An 11-vertex ring gives 9 triangles either way.
                var cw = !top;
                var startIdx = cw ? 0 : capRing.Count - 1;
                var endIdx = cw ? capRing.Count - 2 : 1;
                var step = cw ? 1 : -1;

                var c = endIdx + step; //centre vertex index


                for (var s = startIdx; s != endIdx; s += step)
                {
                    tris.Add(capRing[s]);
                    tris.Add(capRing[s + step]);
                    tris.Add(capRing[c]);
                }
            };

            //connect two rings with triangles
            Action<int, int, int> addTri = delegate(int v1, int v2, int v3)
            {
                // Drops triangles that repeat an index, which happens because ring ends and
                // single-vertex branch positions are shared between rings.
                var p = v1 != v2 && v1 != v3 && v2 != v3;
                if (!p) return;
                tris.Add(v1);
                tris.Add(v2);
                tris.Add(v3);
            };
            // Builds a quad strip between equal positions of two rings, two triangles per step; r2
            // must have at least as many entries as r1.
            Action<List<int>, List<int>> connectRings = delegate(List<int> r1, List<int> r2)
            {
                for (var s = 0; s + 1 < r1.Count; s += 1)
                {
                    var r1s = r1[s];
                    var r2s = r2[s];
                    var r2s1 = r2[s + 1];
                    var r1s1 = r1[s + 1];
                    addTri(r1s, r1s1, r2s);
                    addTri(r1s1, r2s1, r2s);
                }
            };
            //generate new ring and connect with last ring
            Func<bool, float, float, List<int>, List<int>> substep = delegate(bool left, float yTop, float scale,
                List<int> lastRing)
            {
                // Used for the bottom ring, joining it below whatever ring the column ended on.
                var ring = genVerts(left, yTop, scale);

                connectRings(lastRing, ring);
                return ring;
            };
            //connect ring to neighbours and recursively connect further rings
            Action<List<int>, List<int>> linkRing = delegate(List<int> leftColumn, List<int> rightColumn)
            {
                // Zips two columns of recorded ring end vertices into one strip of triangles, in
                // the order the rings were generated, using vertex heights to choose which column
                // to advance.
                var i = 0;
                var j = 0;
                while (i < leftColumn.Count && j < rightColumn.Count)
                {
                    var l1 = leftColumn[i];
                    var r1 = rightColumn[j];
                    var l2Index = i + 1;
                    var r2Index = j + 1;
                    if (l2Index < leftColumn.Count && r2Index < rightColumn.Count)
                    {
                        //both sides still have triangles to draw
                        var l2 = leftColumn[l2Index];
                        var r2 = rightColumn[r2Index];
                        var l2Y = verts[l2].y;
                        var r2Y = verts[r2].y;
                        // Each pass advances the column whose next vertex is higher: the right one
                        // when l2 is lower, otherwise the left one, ties included.
                        if (l2Y < r2Y)
                        {
                            //step left
                            addTri(l1, r1, r2);
                            var r3Index = r2Index + 1;
                            j++;
                            //check if right side has another vertex
                            if (r3Index < rightColumn.Count)
                            {
                                var r3 = rightColumn[r3Index];

                                var r3Y = verts[r3].y;
                                // If the right column's following vertex is at or below l2, the
                                // left column catches up in the same pass with a second triangle.
                                if (r3Y <= l2Y)
                                {
                                    addTri(l1, r2, l2);
                                    i++;
                                }
                            }
                        }
                        else
                        {
                            //step right
                            addTri(l1, r1, l2);
                            i++;
                            var l3Index = i + 1;
                            if (l3Index < leftColumn.Count)
                            {
                                var l3 = leftColumn[l3Index];
                                var l3Y = verts[l3].y;
                                // Mirror of the catch-up above: the right column advances too when
                                // the left column's following vertex is at or below r2.
                                if (l3Y <= r2Y)
                                {
                                    addTri(l2, r1, r2);
                                    j++;
                                }
                            }
                        }
                    }
                    else if (l2Index < leftColumn.Count)
                    {
                        //left side remains
                        var l2 = leftColumn[l2Index];
                        // Once one column is used up, the rest of the other is fanned to the
                        // exhausted column's last vertex.
                        addTri(l1, r1, l2);
                        i++;
                    }
                    else if (r2Index < rightColumn.Count)
                    {
                        //right side remains
                        var r2 = rightColumn[r2Index];
                        addTri(l1, r1, r2);
                        j++;
                    }
                    else
                    {
                        // Both columns are at their last vertex, so the strip is complete.
                        break;
                    }
                }
            };
            //close two big sides of the mesh connecting the remaining two vertices
            Action<bool> closeSide = delegate(bool top)
            {
                // Guard for the case where either side recorded no ring.
                if (leftStartOffsets.Count == 0 || rightStartOffsets.Count == 0 || leftEndOffsets.Count == 0 ||
                    rightEndOffsets.Count == 0) return;

                int toff1, toff2, toff3, toff4;
                // Top uses the first ring recorded on each side and bottom the last, forming a
                // quad across the bridge between the four ring ends that face each other.
                if (top)
                {
                    toff1 = leftStartOffsets[0];
                    toff2 = rightEndOffsets[0];
                    toff3 = rightStartOffsets[0];
                    toff4 = leftEndOffsets[0];
                }
                else
                {
                    toff1 = leftEndOffsets[leftEndOffsets.Count - 1];
                    toff2 = rightStartOffsets[rightStartOffsets.Count - 1];
                    toff3 = rightEndOffsets[rightEndOffsets.Count - 1];
                    toff4 = leftStartOffsets[leftStartOffsets.Count - 1];
                }
                addTri(toff1, toff2, toff3);
                addTri(toff1, toff3, toff4);
            };

            //generate vertices for sprue branchLen
            Func<bool, float, List<int>, List<int>> genBranch = delegate(bool left, float y, List<int> lastRing)
            {
                //generate vertex ring
                var halfCircle = Profile == BranchProfile.HalfCircle;
                //sphere/circle (l/r)
                var firstRing = new List<int>();
                var lastBranchRing = new List<int>();
                //flatten on half (ceil half for circle, floor half for half-circle)
                var numFlat = (int) Math.Floor(0.5 * Segments);
                var sign = left ? -hOffset : hOffset;
                //we iterate on all vertices of the circle/sphere
                var branchSegs = 2 * Segments;

                //fix issue when numSegments is odd
                var phiOffset = (Segments % 2 == 0) ? 0 : (1 * Mathf.PI) / (branchSegs);


                // Places a point on the branch cross-section at the given column x. Phi steps by
                // pi/Segments, z gets radius rad/2 with its sign flipped per side, and y gets
                // rad/2/AspectRatio, so branches are taller than wide when AspectRatio is below 1
                // (and positive).
                Action<int, float> genBranchVert = delegate(int idx, float x)
                {
                    //sphere is generated based on branchSegs = 2 * numSegments
                    var phi = idx * 2 * Mathf.PI / branchSegs + phiOffset;
                    // For odd Segments phiOffset shifts phi by half a step so the column ends
                    // still land on pi/2 and 3pi/2; Segments = 9, s = 0 gives idx 4 and phi =
                    // 4pi/9 + pi/18 = pi/2.
                    var xz = rad * Mathf.Sin(phi) / 2f * (left ? 1f : -1f);
                    var y0 = rad * Mathf.Cos(phi) / 2f / AspectRatio + y;
                    verts.Add(V3(x, y0, xz));
                };
                // Walks the column's ring positions and, at each one, adds the vertices where the
                // branch tube meets the column: a single one at both ends and, in between, an
                // upper and a lower one.
                for (var s = 0; s <= Segments; s++)
                {
                    //we have numSegments + 1 vertex vectors in the x-z plane (3d polar coords)
                    //we create two vectors for each branchLen

                    //compute index for sphere vertices
                    int start;
                    int end;
                    var phiBack = s <= numFlat;
                    if (phiBack)
                    {
                        start = 0;
                        end = s; //equals idx - 0
                    }
                    else
                    {
                        start = Segments;
                        end = Segments - s; //negative -idx - (-s)
                    }

                    //vert x,z compute
                    var startTheta = left ? 1f * Mathf.PI : 0f * Mathf.PI;
                    var theta = s * Mathf.PI / Segments + startTheta;
                    var x = rad * Mathf.Sin(theta) + sign;


                    //compute index for half circle vertices
                    int idx1;
                    int idx2;
                    // HalfCircle keeps one index on the flat side (phi = pi/2 or 3pi/2) and the
                    // other on the lower arc; with Segments = 10, s = 3 gives 5 and 8, and s = 7
                    // gives 12 and 15.
                    if (halfCircle)
                    {
                        if (phiBack)
                        {
                            idx1 = numFlat;
                            idx2 = numFlat + end + start;
                        }
                        else
                        {
                            idx1 = numFlat - end + start;
                            idx2 = numFlat + start;
                        }
                    }
                    else
                    {
                        // With Segments = 10, s = 0 gives 5 and 5, a single vertex at phi = pi/2.
                        // Then s = 3 gives 2 and 8, s = 5 gives 0 and 10, s = 6 gives 11 and 19,
                        // and s = 10 gives 15 and 15. Each point has the column's own z for that
                        // s, so the branch meets the column surface.
                        idx1 = numFlat - end + start;
                        idx2 = numFlat + end + start;
                    }


                    //generate vectors starting at 
                    var circleV1I = verts.Count;

                    // Stays equal to circleV1I when only one vertex is added, so both rings share
                    // that index and addTri later skips the zero-area triangles.
                    var endV1I = circleV1I; //fix equal index for flat shadedsphere vector

                    //order all indices correctly so algo works 
                    Action<int> v1 = delegate(int idx)
                    {
                        endV1I = verts.Count;
                        var phi = idx * 2 * Mathf.PI / branchSegs + phiOffset;
                        // Puts the extra HalfCircle vertex on the column surface at the branch
                        // centre height, closing the flat face against the column; it skips
                        // AspectRatio, which has no effect at phi = pi/2 or 3pi/2 where the cosine
                        // is zero.
                        var z = -rad * Mathf.Cos(theta) / 2f;
                        var y0 = rad * Mathf.Cos(phi) / 2f + y;
                        verts.Add(V3(x, y0, z));
                    };
                    Action<int> v2 = delegate(int idx)
                    {
                        endV1I = verts.Count;
                        genBranchVert(idx, x);
                    };

                    // Order is chosen so the upper vertex comes first in the first half and last
                    // in the second half, letting the assignment below pick upper and lower by
                    // circleV1I and endV1I.
                    if (phiBack)
                    {
                        //first circle x
                        if (halfCircle && idx2 > idx1)
                        {
                            v1(idx1);
                        }
                        v2(idx1);
                        if (idx2 > idx1)
                        {
                            v2(idx2);
                        }
                    }
                    else
                    {
                        v2(idx1);
                        if (idx2 > idx1)
                        {
                            //second circle x
                            v2(idx2);
                        }
                        if (halfCircle && idx2 > idx1)
                        {
                            v1(idx2);
                        }
                    }

                    // firstRing collects the upper (for HalfCircle, flat) vertices and
                    // lastBranchRing the lower ones; the column continues below the branch from
                    // lastBranchRing.
                    if (phiBack)
                    {
                        firstRing.Add(circleV1I);
                        lastBranchRing.Add(endV1I);
                    }
                    else
                    {
                        firstRing.Add(endV1I);
                        lastBranchRing.Add(circleV1I);
                    }
                }

                // Closes the column between the previous ring and the top of this branch's
                // opening.
                connectRings(lastRing, firstRing);

                //mini-function to generate tapered rings
                Func<List<int>, float, float, bool, List<int>> taperRing = delegate(List<int> sourceRing,
                    float tubeRatio, float scale, bool skipEnds)
                {
                    //skip ends mean that you dont want to have verts on tubeEnds (for half circle heights)
                    var taperedRing = new List<int>();
                    for (var s = 0; s < sourceRing.Count; s++)
                    {
                        // skipEnds drops the two end vertices because they are shared with the
                        // lower ring, whose tapered ends get spliced in instead.
                        if (skipEnds && (s == 0 || s == sourceRing.Count - 1)) continue;
                        taperedRing.Add(verts.Count);
                        var v = verts[sourceRing[s]];
                        // x becomes a fixed distance from the centre, hOffset + branchLen *
                        // tubeRatio + rad; with defaults and scaling 1 that is 0.05 + 5 * 0.5 +
                        // 0.5 = 3.05 at the taper start and 5.55 at the tip.
                        v.x = (hOffset +
                               (branchLen * tubeRatio + rad)) * (left ? -1 : 1);
                        // y and z are scaled about the branch centre line, narrowing the tube
                        // without moving it.
                        v.y = (v.y - y) * scale + y;
                        v.z *= scale;
                        verts.Add(v);
                        //scale tube diameter
                    }
                    return taperedRing;
                };


                //generate tapered rings: 
                var offsetsList2 = new List<int>(lastBranchRing);
                // Lower half of the tube: a full-size copy at the taper start, then a copy at the
                // tip scaled by TaperScale.
                var lastTaperedRing = taperRing(offsetsList2, Taper, 1f, false);
                var lastTapTaperedRing = taperRing(offsetsList2, 1f, TaperScale, false);
                //now do the same thing again for the other side
                if (!halfCircle)
                {
                    // The upper half reuses firstRing reversed so it runs from s = Segments back
                    // to 0, continuing the lower ring into a closed loop.
                    var revRing = new List<int>(firstRing);
                    revRing.Reverse();
                    var lastRevTaperedRing = taperRing(revRing, Taper, 1f, true);
                    // Splicing in the lower tapered ring's end vertices gives each upper tapered
                    // ring Segments + 1 entries sharing both seam vertices, so connectRings can
                    // pair it with revRing index by index.
                    lastRevTaperedRing.Insert(0, lastTaperedRing[lastTaperedRing.Count - 1]);
                    lastRevTaperedRing.Add(lastTaperedRing[0]);

                    var lastRevTapTaperedRing = taperRing(revRing, 1f, TaperScale,
                        true);
                    lastRevTapTaperedRing.Insert(0, lastTapTaperedRing[lastTapTaperedRing.Count - 1]);
                    lastRevTapTaperedRing.Add(lastTapTaperedRing[0]);
                    connectRings(lastRevTaperedRing, revRing);
                    connectRings(lastRevTapTaperedRing, lastRevTaperedRing);


                    // Caps the upper half of the tip; the lower half is capped after the shared
                    // code below.
                    genCap(true, lastRevTapTaperedRing);
                }
                else
                {
                    //connect the circular cap with the half downwards; a diagonal triangle in the middle connects both halves
                    int mid = (int) Math.Ceiling(0.5 * Segments);


                    // The outer corners of the flat HalfCircle face: the last and first vertices
                    // of the taper-start and tip rings.
                    var v1 = lastTaperedRing[lastTaperedRing.Count - 1];
                    var v2 = lastTapTaperedRing[lastTapTaperedRing.Count - 1];
                    var v3 = lastTapTaperedRing[0];
                    var v4 = lastTaperedRing[0];
                    var ls = new List<int>(firstRing);
                    ls.Reverse();


                    // Fans the flat face, firstRing reversed, to those corners: positions before
                    // numFlat fan to v1, position numFlat spans across to the tip edge, and later
                    // positions fan to v4.
                    for (var s = 0; s < ls.Count - 1; s++)
                    {
                        var l3 = ls[s];
                        //outside ring; we ensure that a seamless mesh is created
                        if (s < numFlat)
                        {
                            addTri(l3, v1, ls[s + 1]);
                        }
                        else if (s == numFlat)
                        {
                            addTri(l3, v1, v2);
                            addTri(l3, v2, v3);
                            // For even Segments the whole v1-v2-v3-v4 span is covered here; for
                            // odd Segments the v3-v4 triangle waits for s == mid, so Segments = 9
                            // gives numFlat 4 and mid 5.
                            if (Segments % 2 == 0)
                            {
                                addTri(l3, v3, v4);
                                addTri(l3, v4, ls[s + 1]);
                            }
                            else
                            {
                                addTri(l3, v3, ls[s + 1]);
                            }
                        }
                        else
                        {
                            // Only reachable for odd Segments, since for even ones mid equals
                            // numFlat and this branch only sees later positions.
                            if (s == mid)
                            {
                                //middle diagonal triangle to connect both halves
                                addTri(l3, v3, v4);
                            }
                            addTri(l3, v4, ls[s + 1]);
                        }
                    }
                }
                // Lower tube walls: column opening to taper start, then taper start to tip.
                connectRings(lastTaperedRing, lastBranchRing);
                connectRings(lastTapTaperedRing, lastTaperedRing);


                // Caps the tip: the lower half for Circle, the whole tip face for HalfCircle.
                genCap(true, lastTapTaperedRing);

                // The s = 0 and s = Segments vertices are single and shared by both rings, so they
                // are the branch's points on the bridge walls and join the column's recorded ring
                // ends.
                var firstBranchIdx = firstRing[0];
                var lastBranchIdx = lastBranchRing[lastBranchRing.Count - 1];

                if (left)
                {
                    leftStartOffsets.Add(firstBranchIdx);
                    leftEndOffsets.Add(lastBranchIdx);
                }
                else
                {
                    rightStartOffsets.Add(firstBranchIdx);
                    rightEndOffsets.Add(lastBranchIdx);
                }

                return lastBranchRing;
            };

            //the following code is performed once per side
            Func<SprueItem[], SprueItem[]> sortItems = delegate(SprueItem[] items)
            {
                // Sorts a copy so the caller's array keeps its order; null and empty both become
                // an empty array.
                if (items != null && items.Length > 0)
                {
                    var sortedLeftItems = items.Clone() as SprueItem[];
                    Array.Sort(sortedLeftItems, new SprueItem.Sorter());
                    return sortedLeftItems;
                }
                return new SprueItem[0];
            };
            Func<SprueItem[], float> maxHeight = delegate(SprueItem[] sortedItems)
            {
                if (sortedItems != null && sortedItems.Length > 0)
                {
                    // Height of the last sorted item; an empty side returns float.MaxValue so the
                    // Mathf.Min below picks the other side.
                    return sortedItems[sortedItems.Length - 1].Height * scaling;
                }
                return float.MaxValue;
            };
            Func<SprueItem[], float, float> heightOffset = delegate(SprueItem[] sortedItems, float lowestY)
            {
                if (sortedItems != null && sortedItems.Length > 0)
                {
                    // Height of the first sorted item relative to lowestY; 0 for an empty side.
                    return sortedItems[0].Height * scaling - lowestY;
                }
                return 0f;
            };

            Func<SprueItem[], bool, List<int>, List<int>> generateBranch = delegate(SprueItem[] sortedItems, bool left,
                List<int> lastRing)
            {
                // Chains one branch per item, each starting from the ring the previous one ended
                // on, and returns the last ring.
                if (sortedItems == null) return lastRing;
                foreach (var item in sortedItems)
                {
                    lastRing = genBranch(left, item.Height * scaling, lastRing);
                }
                return lastRing;
            };


            var sortedLeftSide = sortItems(leftItems);
            var sortedRightSide = sortItems(rightItems);

            //get vertical spacing
            //compute height of both sides and take the max for both;
            //height difference between top and bottom;
            var minY = Mathf.Min(maxHeight(sortedLeftSide), maxHeight(sortedRightSide));

            // With scaling 1, left heights sorted to [6, 2] and right to [5, 3] give minY = min(2,
            // 3) = 2 and offsets 4 and 3. The top ring then sits at 2 + 4 + connectorHeight, above
            // the larger first height, and the bottom ring at 2 - sprueConnectorHeight.
            float leftHeightOffset = heightOffset(sortedLeftSide, minY);

            float rightHeightOffset = heightOffset(sortedRightSide, minY);

            // Half the branch's vertical extent, rad / AspectRatio / 2 as in genBranchVert, plus
            // the Excess margin; defaults give 0.5 / 0.85 / 2 + 0.1 * 0.5, about 0.344.
            var sprueConnectorHeight = rad / AspectRatio / 2f + Excess * rad;

            // A HalfCircle branch has nothing above its centre height, so only the margin is
            // needed at the top.
            var connectorHeight = Profile == BranchProfile.Circle ? sprueConnectorHeight : Excess * rad;


            // Left column: top ring and cap, one branch per item, bottom ring and cap. Both top
            // rings use the same height, and both bottom rings do too.
            var ring = genVerts(true, minY + Mathf.Max(leftHeightOffset, rightHeightOffset) + connectorHeight, 1);
            genCap(true, ring);


            ring = generateBranch(sortedLeftSide, true, ring);

            ring = substep(true, (minY - sprueConnectorHeight), 1, ring);
            genCap(false, ring);


            // Right column, built with the same steps in the same order so its offset lists line
            // up with the left ones ring by ring.
            ring = genVerts(false, minY + Mathf.Max(leftHeightOffset, rightHeightOffset) + connectorHeight, 1);
            genCap(true, ring);


            ring = generateBranch(sortedRightSide, false, ring);


            ring = substep(false, (minY - sprueConnectorHeight), 1, ring);
            genCap(false, ring);
            //link everything up


            linkRing(leftEndOffsets, rightStartOffsets);
            // The previous call builds the wall on the z = -rad/2 side, where left rings end and
            // right rings start, and this one the wall on the z = +rad/2 side.
            linkRing(rightEndOffsets, leftStartOffsets);

            // Run last, since they read the first and last recorded ring ends of both sides.
            closeSide(true);
            closeSide(false);


            return new SprueMesh(verts.ToArray(), tris.ToArray());
        }

        //build configurator for sprue joint/socket system


        //supply part gen function with list of SprueItems to fill up, anchor matrix and gap length
        public void ConfigureSprue(PartControl[] parts, ref SprueItem[] leftItems, ref SprueItem[] rightItems,
            Func<List<SprueItem>, Quaternion, float, Func<Connector, Vector3, float, float>> partGenCtor, float scaling)
        {
            // An empty parts array leaves leftItems and rightItems unchanged.
            if (parts.Length == 0) return;
            var connections = OrientAndOrderParts(parts, scaling);
            float totalHeight = 0;
            //first iteration runs this only for height
            Func<Connector, Vector3, float, float> fn = delegate(Connector conn, Vector3 pos, float offset)
            {
                // The first pass keeps only the top of the last stacked connector, the total stack
                // height.
                totalHeight = conn.OrientedBounds.max.y + pos.y;
                return totalHeight;
            };
            ProcessConnections(connections, 1, fn, scaling);


            var rightIdx = 0;
            // One slot per connector, though only indices up to rightIdx are written.
            var sprueHeights = new float[connections.Length];

            Func<Connector, Vector3, float, float> fn2 = delegate(Connector conn, Vector3 pos, float offset)
            {
                var connTotalHeight = conn.OrientedBounds.max.y + pos.y;
                // Slot rightIdx is overwritten by every connector from the first one whose top
                // reaches half the total. Four connectors 1 high with bottoms at 0 give tops 1, 2,
                // 3, 4; only the first is below 2, so rightIdx ends at 1 and sprueHeights[1] holds
                // the fourth connector's value.
                sprueHeights[rightIdx] = pos.y + offset;
                if (connTotalHeight < totalHeight / 2f)
                {
                    rightIdx++;
                }
                return connTotalHeight;
            };

            ProcessConnections(connections, 1, fn2, scaling);

            float leftLast = 0; //height we begin with on our left side; left height (last left sprue connection)
            if (rightIdx > 0)
                leftLast = sprueHeights[rightIdx - 1]; //sprue height is the height below (coord center)
            var rightLast = sprueHeights[rightIdx]; //right height (last right sprue connection)


            var commonHeight = rightLast - leftLast;
            var connectorCeiling = Mathf.Max(leftLast, commonHeight);
            var numLeftConnectors = rightIdx - 1;
            // The left group spreads (connectorCeiling - leftLast) over rightIdx - 1 gaps, and the
            // right group spreads (connectorCeiling - commonHeight) over its count minus 1. A
            // count of zero or less gives a gap of 0.
            var leftGap = (numLeftConnectors > 0) ? (connectorCeiling - leftLast) / numLeftConnectors : 0;

            var numRightConnectors = connections.Length - rightIdx - 1;
            var rightGap = (numRightConnectors > 0) ? (connectorCeiling - commonHeight) / numRightConnectors : 0;

            Func<int, int, bool, SprueItem[]> genConfig = delegate(int startIdx, int endIdx, bool left)
            {
                var sideSprueItems = new List<SprueItem>();
                // Left items are turned +90 degrees about up and placed on negative x, right items
                // -90 degrees and on positive x, matching the two branch directions Generate
                // builds.
                var rotation = left ? Quaternion.AngleAxis(90f, Vector3.up) : Quaternion.AngleAxis(-90f, Vector3.up);
                var axisSign = left ? -1 : 1;
                var gap = left ? leftGap : rightGap;

                // The caller's factory receives the list to fill, the rotation and the gap, and
                // returns the per-connector callback ProcessConnections drives.
                Func<Connector, Vector3, float, float> sprueGen = partGenCtor(sideSprueItems, rotation, gap);
                //execute the part generator
                ProcessConnections(connections.SubArray(startIdx, endIdx - startIdx), axisSign, sprueGen, scaling);

                return sideSprueItems.ToArray();
            };


            // Connectors before rightIdx, whose stacked tops lie below half the total height, go
            // left; the rest go right.
            leftItems = genConfig(0, rightIdx, true);
            rightItems = genConfig(rightIdx, connections.Length, false);
        }

        /// <summary>
        /// Among the part's connectors of type T, picks the one with the smallest oriented height;
        /// returns null when there are none.
        /// </summary>
        private Connector BestConnection<T>(PartControl part) where T : Connector, new()
        {
            T[] all = part.ConnectorsOfType<T>();
            Connector best = null;
            Bounds bboxBest = new Bounds();
            foreach (T conn in all)
            {
                Bounds bbox = conn.OrientedBounds;
                if (best == null
                    || bbox.size.y < bboxBest.size.y)
                {
                    best = conn;
                    bboxBest = bbox;
                }
            }
            return best;
        }

        /// <summary>
        /// Stacks connectors in order, starting at 0: each is moved so its oriented bottom sits at
        /// the height the previous callback returned, and pushed out in x by sign * (BranchEnd *
        /// scaling + X offset). Type 0 selects the joint offsets, any other value the socket
        /// offsets.
        /// </summary>
        void ProcessConnections(Connector[] connections, float sign, Func<Connector, Vector3, float, float> partGenFn,
            float scaling)
        {
            var heightOffset = 0f;
            for (var i = 0; i < connections.Length; ++i)
            {
                var conn = connections[i];
                var minY = conn.OrientedBounds.min.y;

                var v = Vector3.zero;
                var offsetX = (0 == conn.Type ? JointOffsetX : SocketOffsetX) * scaling;
                var offsetY = (0 == conn.Type ? JointOffsetY : SocketOffsetY) *
                              scaling;
                var dist = BranchEnd * scaling + offsetX;
                v.x += dist * sign;
                v.y = heightOffset - minY;
                heightOffset = partGenFn(conn, v, offsetY); //return total height (last connection pos) for next iteration
            }
        }

        /// <summary>
        /// Takes one connector per part, using joints when the part has joint transforms, otherwise
        /// sockets, and skipping parts with neither. Orders them ascending by the max x of their
        /// bounds after a -90 degree turn about up, plus their X offset.
        /// </summary>
        Connector[] OrientAndOrderParts(PartControl[] parts, float scaling)
        {
            var conn = new List<Connector>();
            foreach (var part in parts)
            {
                if (part.JointTransforms.Length > 0)
                    conn.Add(BestConnection<Joint>(part));
                else if (part.Sockets.Length > 0)
                    conn.Add(BestConnection<Socket>(part));
            }
            var rightRot = Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(-90f, Vector3.up), Vector3.one);
            return conn.OrderBy(
                    o =>
                        o.OrientedBounds.TransformedBy(rightRot).max.x +
                        ((0 == o.Type ? JointOffsetX : SocketOffsetX) * scaling)).ToArray();
        }

        /// <summary>
        /// Writes the ring's entries to the Unity log, each followed by "; ".
        /// </summary>
        private static void printRing<T>(List<T> ring)
        {
            string cols = "";
            foreach (T tmp in ring)
            {
                cols += tmp.ToString() + "; ";
            }
            Debug.Log(cols);
        }
    }
}
