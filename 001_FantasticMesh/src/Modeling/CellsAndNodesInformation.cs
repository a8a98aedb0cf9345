/*
 * Holds per-node and per-cell mesh data as plain records whose values any code can read but only
 * code in the same assembly can set, because every setter is internal. NodeInformation pairs an
 * Int32 index with x, y and z coordinates. CellInformation pairs an index with three Double
 * measures, eight Int32 values named for the corners of a two-layer cell and six Int32 values
 * named for its faces. Neither type checks anything, so keeping the values consistent is up to the
 * code that fills them.
 */
using System;

namespace FantasticMesh.Modeling
{
    public class NodeInformation
    {
        public Int32 Index
        {
            get;
            internal set;
        }
        public Double x
        {
            get;
            internal set;
        }
        public Double y
        {
            get;
            internal set;
        }
        public Double z
        {
            get;
            internal set;
        }
    }
    public class CellInformation
    {
        public Int32 Index
        {
            get;
            internal set;
        }
        public Double AspectRatio
        {
            get;
            internal set;
        }
        public Double Skewness
        {
            get;
            internal set;
        }
        public Double Volume
        {
            get;
            internal set;
        }

        #region Nodes
        /// <summary>
        /// The corner values are named by layer, Under or Above, and then by position in that
        /// layer, with each layer listed as TopLeft, BottomLeft, BottomRight, TopRight.
        /// </summary>
        public Int32 UnderTopLeft
        {
            get;
            internal set;
        }
        public Int32 UnderBottomLeft
        {
            get;
            internal set;
        }
        public Int32 UnderBottomRight
        {
            get;
            internal set;
        }
        public Int32 UnderTopRight
        {
            get;
            internal set;
        }
        public Int32 AboveTopLeft
        {
            get;
            internal set;
        }
        public Int32 AboveBottomLeft
        {
            get;
            internal set;
        }

        public Int32 AboveBottomRight
        {
            get;
            internal set;
        }
        public Int32 AboveTopRight
        {
            get;
            internal set;
        }
        #endregion

        #region Faces
        /// <summary>
        /// Top and Bottom, plus four faces named by compass direction.
        /// </summary>
        public Int32 TopFace
        {
            get;
            internal set;
        }
        public Int32 BottomFace
        {
            get;
            internal set;
        }
        
        public Int32 NorthFace
        {
            get;
            internal set;
        }
        public Int32 EastFace
        {
            get;
            internal set;
        }
        public Int32 SouthFace
        {
            get;
            internal set;
        }
        public Int32 WestFace
        {
            get;
            internal set;
        }
        #endregion

    }
}
