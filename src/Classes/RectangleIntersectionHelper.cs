/*
 * Clips an unbounded line against an axis-aligned rectangle anchored at the origin and appends the
 * entry and exit points to a caller's list. SetRectangle must run first; it stores the corners in
 * order (0,0), (w,0), (w,h), (0,h) and a length bound w + h. CalcIntersections turns a point and
 * direction into a long segment and tests it against each edge with
 * Geometric.VectorIntersectsLine. Hits are collected in m_Results, which is reused across calls.
 * At most two points are appended per call.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace BGR.classes
{
    public class RectangleIntersectionHelper
    {
        private List<Point> m_RectPts = new List<Point>();
        private double m_Diameter;
        List<Point> m_Results = new List<Point>();
        Vector m_Vector;

        public void Init()
        {

        }
        public void SetRectangle(double width, double height)
        {
            m_RectPts.Clear();
            m_RectPts.Add(new Point(0, 0));
            m_RectPts.Add(new Point(width, 0));
            m_RectPts.Add(new Point(width, height));
            m_RectPts.Add(new Point(0, height));
            // w + h is never smaller than the diagonal; for 300 by 400 it is 700, against a
            // diagonal of 500.
            m_Diameter = width + height;
        }

        public void CalcIntersections(Point pt, Vector vector, List<Point> ptList)
        {
            m_Results.Clear();
            m_Vector = vector;
            // The segment runs from pt + 3d·v back to pt − 3d·v, so it spans the rectangle
            // whenever pt lies within that reach along the direction.
            Point transPt = pt + m_Diameter * 3 * m_Vector;
            m_Vector = -m_Vector * 6.0 * m_Diameter;
            Point result = new Point(0,0);

            // Edges are tested in the order y = 0, y = h, x = w, x = 0.
            if (Geometric.VectorIntersectsLine(m_RectPts[0], m_RectPts[1], transPt, m_Vector, ref result))
            {
                m_Results.Add(result);
            }
            if (Geometric.VectorIntersectsLine(m_RectPts[2], m_RectPts[3], transPt, m_Vector, ref result))
            {
                m_Results.Add(result);
            }
            if (Geometric.VectorIntersectsLine(m_RectPts[1], m_RectPts[2], transPt, m_Vector, ref result))
            {
                m_Results.Add(result);
            }
            if (Geometric.VectorIntersectsLine(m_RectPts[3], m_RectPts[0], transPt, m_Vector, ref result))
            {
                m_Results.Add(result);
            }

            // Fewer than two hits, or two at the same corner, means the line misses or only touches
            // the rectangle, and nothing is added.
            if (m_Results.Count < 2 || (m_Results.Count == 2 && Geometric.PointIsEqual(m_Results[0], m_Results[1])))
                return;

            Point pt0 = m_Results[0];

            ptList.Add(pt0);
            if(m_Results.Count == 2)
            {
                ptList.Add(m_Results[1]);
                return;
            }


            // With three or four hits, a corner has been reported by two edges; the first hit that
            // differs from the first point is taken. Example: the diagonal (0,0)–(w,h) yields
            // (0,0), (w,h), (w,h), (0,0), which appends (0,0) and then (w,h).
            for (int n = 1; n < m_Results.Count; n++)
            {
                Point pt1 = m_Results[n];
                if(!Geometric.PointIsEqual(pt1, pt0))
                {
                    ptList.Add(pt1);
                    return;
                }
            }
        }
    }
}
