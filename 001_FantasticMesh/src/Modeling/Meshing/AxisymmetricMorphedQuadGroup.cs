/*
 * Turns a group of morphed quads into hexahedral block layers. Each cell becomes either an
 * axisymmetric grid or an ordinary grid revolved a quarter turn about the X axis. Calculate works
 * in a fixed order: axisymmetric grids are built first and copy grid faces from neighbours built
 * before them. Ordinary grids are then revolved and take over the border strips of neighbours that
 * already have grids. Finally every grid computes its cells, and the layers are appended to
 * HexahedronBlockLayers. RevolvedCells records which stage has handled each cell.
 */
using Geometry;
using FantasticMesh.Modeling.Meshing.Elements;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using QuantitySystem.Quantities.BaseQuantities;
using OpenTK.Graphics.OpenGL;
using Boolean = System.Boolean;

namespace FantasticMesh.Modeling.Meshing
{
    public class AxisymmetricMorphedQuadGroup: HexahedralGrid
    {
        private struct QuadCellAccessInfo
        {
            public MorphedQuad OrdinaryCell;
            public MorphedQuad SourceAxiCell;
            public Int32 AxisSideIndex;
        }
        /// <summary>
        /// Per-cell state during Calculate: NotRevolved until a grid is built for the cell, then
        /// Axisymmetric or Ordinary. The border-matching step reads it to decide which neighbour's
        /// boundary to copy.
        /// </summary>
        private enum RevolveKind
        {
            NotRevolved,
            Axisymmetric,
            Ordinary
        }
        /// <summary>
        /// Keys are cells with an axis side. Values start as null and are filled as each
        /// axisymmetric grid is built, so a null value means that cell has no grid yet.
        /// </summary>
        private Dictionary<MorphedQuad,AxisymmetricMorphedQuadGrid> AxisymmetricCells = new Dictionary<MorphedQuad,AxisymmetricMorphedQuadGrid>(); 
        private Dictionary<MorphedQuad,RevolvedMorphedQuadGrid> OrdinaryCells = new Dictionary<MorphedQuad,RevolvedMorphedQuadGrid>(); 

        private readonly MorphedQuadGroup CellsGroup;

        private Dictionary<MorphedQuad,RevolveKind> RevolvedCells;

        public AxisymmetricMorphedQuadGroup(MorphedQuadGroup cellsGroup)
        {
            CellsGroup = cellsGroup;

            // Every cell of the group starts as NotRevolved. A neighbour outside the group would
            // make RevolvedCells[neighboor] throw KeyNotFoundException in Calculate.
            RevolvedCells = new Dictionary<MorphedQuad, RevolveKind>(CellsGroup.Count);
            foreach (MorphedQuad cell in CellsGroup)
            {
                RevolvedCells[cell] = RevolveKind.NotRevolved;
            }
        }
        public void Calculate(Double lowerPercentage)
        {
            // Clearing both dictionaries lets a repeated call rebuild every grid. Add throws
            // ArgumentException if the group yields the same cell twice.
            AxisymmetricCells.Clear();
            OrdinaryCells.Clear();
            foreach (MorphedQuad cell in CellsGroup)
            {
                RevolvedCells[cell] = RevolveKind.NotRevolved;
                // Cells for which GetAxysimmetricSide returns true go to the axisymmetric set, and
                // all others to the ordinary set.
                if(cell.GetAxysimmetricSide(out Int32 side))
                {
                    AxisymmetricCells.Add(cell,null);
                }
                else
                    OrdinaryCells.Add(cell,null);
            }

            // Each cell accounts for two steps. Counting from 1, each axisymmetric cell after the
            // first adds one, and so does each revolved cell and each grid in the two final loops.
            // With 3 axisymmetric and 2 ordinary cells this gives 1+2+2+2+3 = 10 = ProgressMax.
            ProgressMax=CellsGroup.Count*2;
            ProgressValue = 1;

            // Stays 0 when there are no axisymmetric cells. Otherwise it takes the first
            // axisymmetric grid's CeilingRowsCount, and every ordinary grid is calculated with
            // that value.
            int ceilingCount = 0;
            if (AxisymmetricCells.Count > 0)
            {
                // The first entry in dictionary order is built outside the loop, because there is
                // no earlier grid to copy faces from; it also supplies ceilingCount.
                KeyValuePair<MorphedQuad,AxisymmetricMorphedQuadGrid> items = AxisymmetricCells.ElementAt(0);

                AxisymmetricMorphedQuadGrid axi = new AxisymmetricMorphedQuadGrid(items.Key,lowerPercentage);

                RevolvedCells[items.Key] = RevolveKind.Axisymmetric;
                AxisymmetricCells[items.Key] = axi;
                ceilingCount = axi.CeilingRowsCount;

                ProgressMessage = "Revolving Axisymmetric Cells";

                for (int i = 1; i < AxisymmetricCells.Count; i++)
                {
                    ProgressValue++;
                    KeyValuePair<MorphedQuad,AxisymmetricMorphedQuadGrid> ax = AxisymmetricCells.ElementAt(i);
                    AxisymmetricMorphedQuadGrid axn = new AxisymmetricMorphedQuadGrid(ax.Key,lowerPercentage);
                    RevolvedCells[ax.Key]=RevolveKind.Axisymmetric;
                    AxisymmetricCells[ax.Key]=axn;
                    ax.Key.GetAxysimmetricSide(out Int32 side);

                    // For the axis side index, revs gives the two sides next to it. For example,
                    // side 2 gives {3,1}, so the neighbours across sides 3 and 1 are checked.
                    Int32[] upRevs=new Int32[]{1,3};
                    Int32[] rightRovs=new Int32[]{2,0};
                    Int32[] downRovs=new Int32[]{3,1};
                    Int32[] leftRovs=new Int32[]{0,2};
                    Int32[][] revs=new Int32[][] { upRevs, rightRovs, downRovs, leftRovs };

                    MorphedQuad leftSide=ax.Key.GetSideCell(revs[side][0]);
                    MorphedQuad rightSide=ax.Key.GetSideCell(revs[side][1]);

                    AxisymmetricMorphedQuadGrid leftAxi=null;
                    AxisymmetricMorphedQuadGrid rightAxi=null;

                    Boolean isLeftAxi=false;
                    Boolean isRightAxi=false;

                    if(leftSide!=null)
                    {
                        if(!AxisymmetricCells.TryGetValue(leftSide,out leftAxi))
                            isLeftAxi=true;
                    }
                    if(rightSide!=null)
                    {
                        if(AxisymmetricCells.TryGetValue(rightSide,out rightAxi))
                            isRightAxi=true;
                    }


                    // A neighbour's grid is non-null only if it was built earlier in dictionary
                    // order. A neighbour built later copies this grid's face on its own turn.
                    if(leftAxi!=null)
                    {
                        SpaceBezierCurve curve=ax.Key[revs[side][0]];
                        // si is the neighbour's own index for the shared curve. The neighbour's
                        // face on that curve replaces axn's face on this side, so both grids meet
                        // on one face.
                        leftSide.GetSideIndex(curve,out Int32 si);
                        AxisymmetricMorphedQuadGrid.AxisymmetricGridFace leftFace=axn.GetGridFace(revs[side][0]);
                        AxisymmetricMorphedQuadGrid.AxisymmetricGridFace oppleftFace=leftAxi.GetGridFace(si);
                        axn.SetGridFace(revs[side][0],oppleftFace);
                    }

                    if(rightAxi!=null)
                    {
                        SpaceBezierCurve curve=ax.Key[revs[side][1]];
                        rightSide.GetSideIndex(curve,out Int32 si);
                        AxisymmetricMorphedQuadGrid.AxisymmetricGridFace rightFace=axn.GetGridFace(revs[side][1]);
                        AxisymmetricMorphedQuadGrid.AxisymmetricGridFace opprightFace=rightAxi.GetGridFace(si);
                        axn.SetGridFace(revs[side][1],opprightFace);
                    }
                }
            }
            
            // After the axisymmetric block, only ordinary cells are still NotRevolved. ToArray
            // fixes this list before the loop writes to RevolvedCells.
            MorphedQuad[] rotationRequiredCells=RevolvedCells.Where(c=>c.Value == RevolveKind.NotRevolved).Select(c=>c.Key).ToArray();



            //Revolve Ordinary Cells

            ProgressMessage="Revolving Non Axisymmetric Cells";

            foreach(MorphedQuad cell in rotationRequiredCells)
            {
                ProgressValue++;
                RevolvedMorphedQuadGrid rmqg=new RevolvedMorphedQuadGrid(cell,Axis.X_Axis,Angle.FromDegrees(90));
                rmqg.Calculate(ceilingCount);

                RevolvedCells[cell]=RevolveKind.Ordinary;
                OrdinaryCells[cell]=rmqg;
                //Adjust axi ordinary cells border.
                for(Int32 i=0;i<4;i++)
                {
                    Int32 oppsite;
                    // oppsite is the neighbour's index for the shared side. A neighbour that is
                    // still NotRevolved is skipped here and copies this cell's strips when its own
                    // turn comes.
                    MorphedQuad neighboor=cell.GetSideCell(i,out oppsite);
                    if(neighboor != null)
                    {
                        RevolveKind nkind=RevolvedCells[neighboor];
                        if(nkind == RevolveKind.Axisymmetric)
                        {
                            AxisymmetricMorphedQuadGrid axi=AxisymmetricCells[neighboor];
                            // The axisymmetric neighbour's upper surface lines are transposed. If
                            // the first transposed strip starts where this grid's first strip on
                            // side i ends, every strip is reversed before it replaces side i.
                            SpaceLineStrips[] axisides=axi.GetUpperSurfaceLines();
                            SpaceLineStrips[] rm=rmqg.GetSurfaceStrips(i);
                            SpaceLineStrips[] strips;
                            if(i==1||i==3)
                            {
                                strips=SurfaceLineStrips.Transpose(axisides);
                                SpacePoint p1=strips[0][0];
                                SpacePoint p2=rm[0][rm[0].PointsCount-1];
                                if(p1.Equals(p2))
                                {
                                    foreach(SpaceLineStrips s in strips)
                                        s.ReveresePointsOrder();
                                }
                                rmqg.SetSurfaceStrips(i,strips);
                            }
                            else
                            {
                                strips=SurfaceLineStrips.Transpose(axisides);
                                SpacePoint p1=strips[0][0];
                                SpacePoint p2=rm[0][rm[0].PointsCount-1];
                                if(p1.Equals(p2))
                                {
                                    foreach(SpaceLineStrips s in strips)
                                        s.ReveresePointsOrder();
                                }
                                rmqg.SetSurfaceStrips(i,strips);
                            }
                        }
                        else if(nkind == RevolveKind.Ordinary)
                        {
                            RevolvedMorphedQuadGrid nrev=OrdinaryCells[neighboor];
                            // An ordinary neighbour's strips on the shared side replace side i.
                            // They are reversed first if this grid's first strip starts where the
                            // neighbour's first strip ends.
                            SpaceLineStrips[] axisides=nrev.GetSurfaceStrips(oppsite);
                            SpaceLineStrips[] rm=rmqg.GetSurfaceStrips(i);
                            SpacePoint p1=rm[0][0];
                            SpacePoint p2=axisides[0][axisides[0].PointsCount-1];
                            if(p1.Equals(p2))
                            {
                                foreach (SpaceLineStrips s in axisides)
                                    s.ReveresePointsOrder();
                            }
                            rmqg.SetSurfaceStrips(i,axisides);
                        }
                        else
                        {
                        }
                    }
                }
                
                
            }

            // The layer list is rebuilt on each call. Ordinary layers come first, then
            // axisymmetric ones, and ClearLastLayerCache runs between the two loops.
            HexahedronBlockLayers=new List<List<HexahedronCellElement>>();
            
            ProgressMessage="Calculating Hexahederal Cells For Ordinary Cells";

            foreach (RevolvedMorphedQuadGrid rev in OrdinaryCells.Values)
            {
                ProgressValue++;
                rev.CalculateCells();
                HexahedronBlockLayers.AddRange(rev.Layers);
            }


            ProgressMessage="Calculating Hexahederal Cells For Axisymmetric Cells";
            ClearLastLayerCache();
            foreach (AxisymmetricMorphedQuadGrid axi in AxisymmetricCells.Values)
            {
                ProgressValue++;
                axi.Calculate();
                HexahedronBlockLayers.AddRange(axi.Layers);
            }

            ProgressMessage="Axisymmetric Grid Calculation Done.";
        }
        
        [Category("Debug")]
        public Boolean ShowDebug
        {
            get;
            set;
        }
        [Category("Debug")]
        public Boolean ShowOrdinaryTopBottomLines
        {
            get;
            set;
        }
        [Category("Debug")]
        public Boolean ShowAxisTopLines
        {
            get;
            set;
        }
        /// <summary>
        /// With ShowDebug off, the normal hexahedral rendering is used. With it on, only the
        /// selected debug lines are drawn; ShowAxisTopLines draws each axisymmetric grid's upper
        /// surface lines.
        /// </summary>
        public override void OpenGLRender()
        {
            if(!ShowDebug)
                base.OpenGLRender();
            else
            {
                if(ShowOrdinaryTopBottomLines)
                {
                    foreach(RevolvedMorphedQuadGrid rev in OrdinaryCells.Values)
                    {
                    }
                }

                if(ShowAxisTopLines)
                {
                    foreach(AxisymmetricMorphedQuadGrid axi in AxisymmetricCells.Values)
                    {
                        foreach(SpaceLineStrips l in axi.GetUpperSurfaceLines())
                            l.OpenGLRender();
                    }
                }
            }
        }
    }
}
