/*
 * Builds layered copies of a TransversalMorphedQuads along X3 for an extrusion. MakeGrid clones
 * the original ExtrusionPartitions + 1 times, shifts the copies to k × height / partitions plus
 * one copy at the full height, and then grids each copy. Setting ExtrusionPartitions or
 * ExtrusionHeight reruns MakeGrid at once. The constructor only stores the settings, so MakeGrid
 * must run before OpenGLRender.
 */
using System;
using System.Collections.Generic;

namespace FantasticMesh.Modeling.Meshing{
    public class ExtrudedTransversalMorphedQuads : Model,IGriddable{ 
        private List<TransversalMorphedQuads> ExtrudedCells;
        private int _ExtrusionPartitions;
        private double _ExtrusionHeight;
        private readonly TransversalMorphedQuads originalTransversalQuadCells;
        public int ExtrusionPartitions{
            get{ return _ExtrusionPartitions; }
            set{
                _ExtrusionPartitions = value;
                MakeGrid();
            }
        }
        public double ExtrusionHeight{
            get{ return _ExtrusionHeight; }
            set{
                _ExtrusionHeight = value;
                MakeGrid();
            }
        }
        
        public ExtrudedTransversalMorphedQuads(TransversalMorphedQuads tqcells, double extrusionHeight, int extrusionPartitions){
            originalTransversalQuadCells = tqcells;
            _ExtrusionHeight = extrusionHeight;
            _ExtrusionPartitions = extrusionPartitions;

        }
        /// <summary>
        /// For example, height 10 with 4 partitions gives offsets 0, 2.5, 5, 7.5 and then 10. With
        /// 0 partitions the loops add nothing, and only the full-height copy remains.
        /// </summary>
        public void MakeGrid(){
            if(ExtrudedCells != null){
                ExtrudedCells.Clear();
                GC.Collect();
            }
            ExtrudedCells = new List<TransversalMorphedQuads>();
            double partition = _ExtrusionHeight / _ExtrusionPartitions;
            if(_ExtrusionHeight > 0){    
                // Each offset is computed from an integer index, so rounding cannot add an extra
                // copy just below the height next to the one placed exactly at the height below.
                for(int k = 0; k < _ExtrusionPartitions; k++){
                    double i = k * partition;
                    var extrudedCell = originalTransversalQuadCells.Clone();
                    extrudedCell.IncreaseX3(i);
                    ExtrudedCells.Add(extrudedCell);
                }
            }else{
                for(int k = 0; k < _ExtrusionPartitions; k++){
                    double i = k * partition;
                    var extrudedCell = originalTransversalQuadCells.Clone();
                    extrudedCell.IncreaseX3(i);
                    ExtrudedCells.Add(extrudedCell);
                }
            }
            var sim = originalTransversalQuadCells.Clone();
            sim.IncreaseX3(_ExtrusionHeight);
            ExtrudedCells.Add(sim);
            foreach (var cell in ExtrudedCells){
                cell.MakeGrid();
            }
        }
        /// <summary>
        /// The copies take their subdivisions from the original cells, so the counts asked for
        /// here are not used.
        /// </summary>
        public void MakeGrid(int m, int n){
            MakeGrid();
        }
        /// <summary>
        /// Also ignores its count and rebuilds with the current settings.
        /// </summary>
        public void MakeGrid(int mn){
            MakeGrid();
        }
        public void ClearGrid(){
            ExtrudedCells?.Clear();
        }
        /// <summary>
        /// ExtrudedCells stays null until MakeGrid runs, so calling this earlier throws
        /// NullReferenceException. After ClearGrid, it draws nothing.
        /// </summary>
        public override void OpenGLRender(){
            foreach (var cell in ExtrudedCells){
                cell.OpenGLRender();
            }
        }
    }
}
