/*
 * Holds a rectangular point array as a structured grid of quadrilaterals, drawn flat in the XY
 * plane, plus static helpers that walk neighbouring morphed quads. The constructor joins each
 * point with its i+1 and j+1 neighbours into one quad per grid cell. CreateOriginRightGrid first
 * fixes a column of cells starting at origin. It then sweeps each row rightwards from a column
 * cell, gathering inner-grid points, and finds the next row's right cell as a diagonal neighbour.
 * The gathered lines are passed to the constructor. MarkQuadsInFourDirections tags the straight
 * lines of cells leaving a cell on each side.
 */
using System;
using System.Collections.Generic;
using Geometry;
using OpenTK.Graphics.OpenGL;

namespace FantasticMesh.Modeling.Meshing
{
    public class StructuredQuadrilateralGrid : Model
    {
        private readonly SpacePoint[,] _Points;
        private readonly Quadrilateral[,] _Elements;
        /// <summary>
        /// Point counts along the first and second index of _Points.
        /// </summary>
        private readonly int i_n;
        private readonly int j_n;
        
        public StructuredQuadrilateralGrid(SpacePoint[,] points)
        {
            _Points = points;

            i_n = points.GetLength(0);
            j_n = points.GetLength(1);
            // There is one quad per grid cell, so a 3 by 2 point array gives a 2 by 1 element
            // array. A dimension of length 0 makes the size negative, and the allocation fails.
            _Elements = new Quadrilateral[i_n-1, j_n-1];
            for (int j = 0; j < j_n-1; j++)
            {
                for (int i = 0; i < i_n-1; i++)
                {
                    // Corners run (i,j), (i+1,j), (i+1,j+1), (i,j+1), which is counterclockwise
                    // when i grows rightwards and j upwards. Each corner is the point's Center.
                    Quadrilateral quad = new Quadrilateral {
                        BottomLeft = _Points[i,j].Center,
                        BottomRight = _Points[i+1,j].Center,
                        TopRight = _Points[i+1,j+1].Center,
                        TopLeft = _Points[i,j+1].Center,
                    };
                    _Elements[i,j] = quad;
                }
            }
        }

        public override void OpenGLRender()
        {
            // Only X and Y of each corner are sent, so the grid is drawn projected onto the XY
            // plane with Z dropped.
            GL.Begin(PrimitiveType.Quads);

            foreach (Quadrilateral quad in _Elements)
            {
                GL.Vertex2(quad.BottomLeft.ToVector3().Xy);
                GL.Vertex2(quad.BottomRight.ToVector3().Xy);
                GL.Vertex2(quad.TopRight.ToVector3().Xy);
                GL.Vertex2(quad.TopLeft.ToVector3().Xy);
            }
            GL.End();
        }

        public SpacePoint[,] Points => _Points;
        public Quadrilateral[,] Elements => _Elements;

        /// <summary>
        /// For each side s the walk starts at the neighbour across s. shared_i is the side that
        /// neighbour shares with the cell just left, and ccw maps it to the side two steps away, so
        /// the walk goes straight: entering through side 3, it leaves through side 1. Each visited
        /// cell gets the letter and number appended to Mark. A walk ends only at a side with no
        /// neighbour.
        /// </summary>
        public static void MarkQuadsInFourDirections(MorphedQuad mq, string number)
        {
            // U := Up, R := Right, D := Down, L := Left,
            // 1 := First Grid Morphing, 2 := Last Grid Morphing
            int[] ccw = new int[] { 2, 3, 0, 1 };
            int shared_i;
             
                MorphedQuad up = mq.GetSideCell(0, out shared_i);
                while (up != null)
                {
                    up.Mark = up.Mark + "U" + number;
                    up = up.GetSideCell(ccw[shared_i], out shared_i);
                }

                MorphedQuad right = mq.GetSideCell(1, out shared_i);
                while (right != null)
                {
                    right.Mark = right.Mark + "R" + number;
                    right = right.GetSideCell(ccw[shared_i], out shared_i);
                }

                MorphedQuad down = mq.GetSideCell(2, out shared_i);
                while (down != null)
                {
                    down.Mark = down.Mark + "D" + number;
                    down = down.GetSideCell(ccw[shared_i], out shared_i);
                }
                
                MorphedQuad left = mq.GetSideCell(3, out shared_i);
                while (left != null)
                {
                    left.Mark = left.Mark + "L" + number;
                    left = left.GetSideCell(ccw[shared_i], out shared_i);
                }
        }

        public static StructuredQuadrilateralGrid BuildGridBetween(MorphedQuad firstMQ, MorphedQuad lastMQ)
        {
            // we mark all morphedQuads belong 
            MarkQuadsInFourDirections(firstMQ,"1");
            // Marks accumulate. A cell above the first cell and below the last one gets U1, then
            // D2, appended.
            MarkQuadsInFourDirections(lastMQ,"2");

            return null;
        }

        /// <summary>
        /// !!! Warning it has possibility of falling into infinite loop !!!
        /// </summary>
        public static StructuredQuadrilateralGrid CreateOriginRightGrid(MorphedQuad origin, MorphedQuad right)
        {
            //the foundation is based  on 
                    //    	      j=3
		                // 	       ^
		       // 		        |   
		            // i=0	<-----Q-----> i=2
		                //		  |
		                   //		  v
		                // 	        j=1
            List<List<SpacePoint>> points = new List<List<SpacePoint>>();
            
            // Maps side k to 3-k, which differs from k by an odd step and so is always a side next
            // to k, never k or its opposite: 0→3, 1→2, 2→1, 3→0.
            int[] largestToSmallestRC = new int[]{3,2,1,0}; //entersections right cell segment to quad (in terms of  ri_j , e.g: 2 = (left:0,top:0) )
            // Maps each side k to its opposite, (k+2) mod 4.
            int[] lastToFirst = new int[]{2,3,0,1}; //if indicator of ascent shows (i) indicator of node ordering shows (j) 
            int origin_shared_index = origin.GetSharedSideIndex(right);
            
             var previous_node = origin;
            MorphedQuad node = origin;
            MorphedQuad right_cell = right;

            //create descending traverse column nodes
            List<MorphedQuad> col = new List<MorphedQuad>();
            // The column runs along a side next to the shared one. If origin has no neighbour
            // across 3-k, the opposite side is used and is_origin_shared_index_rotate is false;
            // later rows are then prepended.
            bool is_origin_shared_index_rotate = origin.GetSideCell(largestToSmallestRC[origin_shared_index])!=null;
            var ori_ij = origin;
            var ori_i = largestToSmallestRC[origin_shared_index];
            if (!is_origin_shared_index_rotate)
                ori_i = lastToFirst[ori_i];
            col.Add(ori_ij);
            var side = ori_ij[ori_i];
            //sort column
            ori_ij = ori_ij.GetSideCell(ori_i);
            // Walks straight from origin. In each cell it looks up the curve it entered through
            // and leaves through the opposite side, stopping at a side with no neighbour. col ends
            // up holding origin followed by that line of cells.
            while (ori_ij != null)
            {
                col.Add(ori_ij);
                ori_ij.GetSideIndex(side,out ori_i);
                ori_i = lastToFirst[ori_i];
                side = ori_ij[ori_i];
                ori_ij = ori_ij.GetSideCell(ori_i);
            }
            
            int num = 0;
            
            var colEnumerator = col.GetEnumerator();
            // The enumerator now sits on origin, so each later MoveNext yields the next column
            // cell. Once col is used up, Current is null and the outer loop ends.
            colEnumerator.MoveNext();
            
            while (previous_node!=null)
            {
                    //at first time true is set 
                // 0             1             2  
                //     origin_shared_index      //shows that which node shas connectivity in the first point
                // choose corner(0) 
                var row = new List<List<SpacePoint>>();
                // Each pass of this loop fills row[i], the i-th line of points across the whole
                // row of cells.
                int i = 0;
                bool flag = true;
                int support_origin_shared_index = 0;
                // The initial 2 only lets the first pass start. It is replaced by Item2 + 1 of the
                // last cell reached in the row, so that cell sets the number of lines.
                int support_ortho_origin_shared_index = 2;
                while (i < support_ortho_origin_shared_index) //max is 3 for square and 5 for octahedra
                {
                    while (flag)
                    {
                        List<SpacePoint> element = null;
                        int conn = largestToSmallestRC[origin_shared_index];
                        
                        var row_first_column_next_node_cell_count = node.InnerGrid.GetRelative_ij_Count(origin_shared_index, conn);

                        int sup = 0;
                        
                        // After the first cell, l starts at 1, skipping the point on the side
                        // shared with the previous cell. Two cells with Item1 = 3 give 4 + 3 = 7
                        // points per line.
                        if (support_origin_shared_index > 0)
                            sup = 1;

                        
                        for (int l = sup; l < row_first_column_next_node_cell_count.Item1+1; l++)
                        {
                            if (row.Count == 0 || row.Count < i + 1)
                            {
                                element = new List<SpacePoint>();
                                row.Add(element);
                            }
                            else
                            {
                                element = row[i];
                            }
                            var entity = node.InnerGrid.GetRelativePoint(origin_shared_index, conn, l, i);
                            element.Add(entity);
                        }
                        // Moves to right_cell through the side it shares with node. The following
                        // cell lies across the opposite side. A right_cell that does not hold that
                        // side throws.
                        if(right_cell!=null)
                        {
                            var right_side = node.Sides[origin_shared_index];
                            int oth;
                            if (right_cell.GetSideIndex(right_side, out oth))
                            {
                                node = right_cell;
                                origin_shared_index = lastToFirst[oth];
                                right_cell = node.GetSideCell(origin_shared_index);
                            }
                            else
                            {
                                throw new Exception("I don't know what to do.");
                            }
                            support_origin_shared_index++;
                        }
                        else
                        {
                            flag = false;
                            support_ortho_origin_shared_index = row_first_column_next_node_cell_count.Item2 +1;
                        }
                        
                    }
                    i++;
                    flag = true;
                    // Each new line restarts the sweep from the current column cell and the row's
                    // first right cell.
                    origin_shared_index = previous_node.GetSharedSideIndex(right);
                    right_cell = right;
                    node = previous_node;
                    support_origin_shared_index = 0;
                }
                colEnumerator.MoveNext();
                MorphedQuad right_node_of_previous_node = colEnumerator.Current;
                // next_node is the right neighbour of the current column cell. The next row's
                // first right cell is sought as a cell that neighbours both next_node and the next
                // column cell, other than the current column cell.
                var next_node = previous_node.GetSideCell(origin_shared_index);
                if (right_node_of_previous_node!=null)
                {
                      // Pairs are tried in the order (0,0), (0,1) … (3,3), and the first match
                      // wins. origin_shared_index becomes the next column cell's side that leads
                      // to it. If no pair matches, right and origin_shared_index keep their old
                      // values.
                      if(IsDiagonalCell(next_node.GetSideCell(0), right_node_of_previous_node.GetSideCell(0), previous_node))
                    {
                        right = next_node.GetSideCell(0);
                        origin_shared_index = 0;
                    }
                    else if (IsDiagonalCell(next_node.GetSideCell(0), right_node_of_previous_node.GetSideCell(1), previous_node))
                    {
                        right = next_node.GetSideCell(0);
                        origin_shared_index = 1;
                    }
                    else if (IsDiagonalCell(next_node.GetSideCell(0), right_node_of_previous_node.GetSideCell(2), previous_node))
                    {
                        right = next_node.GetSideCell(0);
                        origin_shared_index = 2;
                    }
                    else if (IsDiagonalCell(next_node.GetSideCell(0), right_node_of_previous_node.GetSideCell(3), previous_node))
                    {
                        right = next_node.GetSideCell(0);
                        origin_shared_index = 3;
                    }
                    else if (IsDiagonalCell(next_node.GetSideCell(1), right_node_of_previous_node.GetSideCell(0), previous_node))
                    {
                        right = next_node.GetSideCell(1);
                        origin_shared_index = 0;
                    }
                    else if (IsDiagonalCell(next_node.GetSideCell(1), right_node_of_previous_node.GetSideCell(1), previous_node))
                    {
                        right = next_node.GetSideCell(1);
                        origin_shared_index = 1;
                    }
                    else if (IsDiagonalCell(next_node.GetSideCell(1), right_node_of_previous_node.GetSideCell(2), previous_node))
                    {
                        right = next_node.GetSideCell(1);
                        origin_shared_index = 2;
                    }
                    else if (IsDiagonalCell(next_node.GetSideCell(1), right_node_of_previous_node.GetSideCell(3), previous_node))
                    {
                        right = next_node.GetSideCell(1);
                        origin_shared_index = 3;
                    }
                    else if (IsDiagonalCell(next_node.GetSideCell(2), right_node_of_previous_node.GetSideCell(0), previous_node))
                    {
                        right = next_node.GetSideCell(2);
                        origin_shared_index = 0;
                    }
                    else if (IsDiagonalCell(next_node.GetSideCell(2), right_node_of_previous_node.GetSideCell(1), previous_node))
                    {
                        right = next_node.GetSideCell(2);
                        origin_shared_index = 1;
                    }
                    else if (IsDiagonalCell(next_node.GetSideCell(2), right_node_of_previous_node.GetSideCell(2), previous_node))
                    {
                        right = next_node.GetSideCell(2);
                        origin_shared_index = 2;
                    }
                    else if (IsDiagonalCell(next_node.GetSideCell(2), right_node_of_previous_node.GetSideCell(3), previous_node))
                    {
                        right = next_node.GetSideCell(2);
                        origin_shared_index = 3;
                    }
                    else if (IsDiagonalCell(next_node.GetSideCell(3), right_node_of_previous_node.GetSideCell(0), previous_node))
                    {
                        right = next_node.GetSideCell(3);
                        origin_shared_index = 0;
                    }
                    else if (IsDiagonalCell(next_node.GetSideCell(3), right_node_of_previous_node.GetSideCell(1), previous_node))
                    {
                        right = next_node.GetSideCell(3);
                        origin_shared_index = 1;
                    }
                    else if (IsDiagonalCell(next_node.GetSideCell(3), right_node_of_previous_node.GetSideCell(2), previous_node))
                    {
                        right = next_node.GetSideCell(3);
                        origin_shared_index = 2;
                    }
                    else if (IsDiagonalCell(next_node.GetSideCell(3), right_node_of_previous_node.GetSideCell(3), previous_node))
                    {
                        right = next_node.GetSideCell(3);
                        origin_shared_index = 3;
                    }

                    right_cell = right;
                    previous_node = right_node_of_previous_node;
                    node = previous_node;
                }
                else
                {
                    // With no column cell left, both are cleared, so the outer loop stops after
                    // this row is stored.
                    previous_node = null;
                    node = null;
                }

                // Rows after the first drop their i = 0 line, in the same way the l loop drops
                // index 0 after the first cell.
                if (num > 0)
                    row.RemoveAt(0);

                // When the column was walked through the opposite side, later rows are inserted at
                // the front so the lines stay in one order along the column.
                if (num > 0 && !is_origin_shared_index_rotate)
                {
                    for (int j = 0; j < row.Count; j++)
                    {
                        points.Insert(0,row[j]);
                    }
                }
                else
                {
                    for (int j = 0; j < row.Count; j++)
                    {
                        points.Add(row[j]);
                    }
                }
                num++;
            }
            
            // cou is the length of the first line. Every line must hold at least cou points, and
            // points past cou are not copied. The first index of points_2D runs along a line and
            // the second across the lines.
            var cou = points[0].Count;
            SpacePoint[,] points_2D = new SpacePoint[cou, points.Count];
            
            for (int i = 0; i < points.Count; i++)
            {
                List<SpacePoint> xr  = points[i];
                for (int j = 0; j < cou; j++)
                {
                    points_2D[j, i] = xr[j];
                }
            }
            StructuredQuadrilateralGrid structured2D = new StructuredQuadrilateralGrid(points_2D);
        
            return structured2D;
        }

        /// <summary>
        /// True only when a exists, is not excluded, and is the same cell as b, meaning the one
        /// cell reached from both sides.
        /// </summary>
        private static bool IsDiagonalCell(MorphedQuad a, MorphedQuad b, MorphedQuad excluded)
        {
            return a != null && a != excluded && a == b;
        }
    }
}
