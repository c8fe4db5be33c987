// Stand-in for MaxRectsBinPack (community C# port of Jukka Jylänki's MaxRects packer, absent here): one bin whose free space is kept as maximal free rectangles; the caller scores a size, then places the rectangle it chose.
using System;
using System.Collections.Generic;
using UnityEngine;

public class MaxRectsBinPack
{
    public enum FreeRectChoiceHeuristic
    {
        RectBestShortSideFit // the free rectangle leaving the smallest short-side leftover; ties by the long side
    }

    struct Box
    {
        public int x, y, w, h;
        public Box(int x, int y, int w, int h) { this.x = x; this.y = y; this.w = w; this.h = h; }
        public int Right { get { return x + w; } }
        public int Top { get { return y + h; } }
        public bool Contains(Box b) { return b.x >= x && b.y >= y && b.Right <= Right && b.Top <= Top; }
        public bool Overlaps(Box b) { return b.x < Right && b.Right > x && b.y < Top && b.Top > y; }
    }

    readonly bool allowRotations;
    readonly List<Box> freeRects = new List<Box>();

    public MaxRectsBinPack(int width, int height, bool rotations = true)
    {
        allowRotations = rotations;
        freeRects.Add(new Box(0, 0, width, height));
    }

    // Where a width x height rectangle would go (its size is swapped when it fits only, or better, turned by 90°),
    // with its scores (lower is better). When it fits nowhere: an empty Rect and both scores int.MaxValue.
    public Rect ScoreRect(int width, int height, FreeRectChoiceHeuristic method, ref int score1, ref int score2)
    {
        score1 = int.MaxValue;
        score2 = int.MaxValue;
        Box best = new Box();
        bool found = false;
        if (width <= 0 || height <= 0) return new Rect();
        foreach (Box free in freeRects)
        {
            if (free.w >= width && free.h >= height)
                Consider(free, width, height, ref best, ref found, ref score1, ref score2);
            if (allowRotations && width != height && free.w >= height && free.h >= width)
                Consider(free, height, width, ref best, ref found, ref score1, ref score2);
        }
        if (!found)
        {
            score1 = int.MaxValue;
            score2 = int.MaxValue;
            return new Rect();
        }
        return new Rect(best.x, best.y, best.w, best.h);
    }

    static void Consider(Box free, int w, int h, ref Box best, ref bool found, ref int shortBest, ref int longBest)
    {
        int leftoverH = free.w - w;
        int leftoverV = free.h - h;
        int shortSide = Math.Min(leftoverH, leftoverV);
        int longSide = Math.Max(leftoverH, leftoverV);
        if (!found || shortSide < shortBest || (shortSide == shortBest && longSide < longBest))
        {
            best = new Box(free.x, free.y, w, h);
            shortBest = shortSide;
            longBest = longSide;
            found = true;
        }
    }

    // Marks node as used: every free rectangle it overlaps is split into the parts left around it, and free
    // rectangles lying inside others are dropped.
    public void PlaceRect(Rect node)
    {
        Box used = new Box((int)Math.Round(node.x), (int)Math.Round(node.y), (int)Math.Round(node.width), (int)Math.Round(node.height));
        if (used.w <= 0 || used.h <= 0) return;
        List<Box> pieces = new List<Box>();
        for (int i = 0; i < freeRects.Count; i++)
        {
            Box free = freeRects[i];
            if (!free.Overlaps(used)) continue;
            Split(free, used, pieces);
            freeRects.RemoveAt(i);
            i--;
        }
        freeRects.AddRange(pieces);
        Prune();
    }

    static void Split(Box free, Box used, List<Box> pieces)
    {
        if (used.y > free.y) pieces.Add(new Box(free.x, free.y, free.w, used.y - free.y));
        if (used.Top < free.Top) pieces.Add(new Box(free.x, used.Top, free.w, free.Top - used.Top));
        if (used.x > free.x) pieces.Add(new Box(free.x, free.y, used.x - free.x, free.h));
        if (used.Right < free.Right) pieces.Add(new Box(used.Right, free.y, free.Right - used.Right, free.h));
    }

    void Prune()
    {
        for (int i = 0; i < freeRects.Count; i++)
        {
            for (int j = i + 1; j < freeRects.Count; j++)
            {
                if (freeRects[j].Contains(freeRects[i]))
                {
                    freeRects.RemoveAt(i);
                    i--;
                    break;
                }
                if (freeRects[i].Contains(freeRects[j]))
                {
                    freeRects.RemoveAt(j);
                    j--;
                }
            }
        }
    }
}
