/*
 * Builds a layered hexahedral mesh by extruding every cell of a base quadrilateral grid along a
 * normal axis, with one layer of hexahedra per segment. Three entry points fill
 * HexahedronBlockLayers. Calculate uses a fixed height with optional geometric stretching, twist
 * and scaling, and can attach the top to a ceiling grid. EquationCalculate and ProfileCalculate
 * instead take each column's height from a symbolic equation or a curve evaluated at the column's
 * base point. Each layer's top points become the next layer's bottom points, and ExtrudedPoints
 * records every under-to-above link so shared corners are extruded once and a chain can be walked
 * back to its base point. Each call resets that map and the layer list, so a new call replaces the
 * previous result.
 */
using SymbolicAlgebra;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
namespace FantasticMesh.Modeling.Meshing
{
	/// <summary>
	/// Holds the axis and the parameters of the last calculation; the stretch helpers turn a layer
	/// index into a fraction of the total height.
	/// </summary>
	public class ExtrudedMorphedQuadGoup : HexahedralGrid
	{
		/// <summary>
		/// Direction of extrusion; its FirstPoint is the center for radius measurement and scaling,
		/// and Revolve about it applies the twist.
		/// </summary>
		private readonly Axis _NormalAxis;
		private double _height; // With or without the noticed twisted angle or scaling
		/// <summary>
		/// Layer count of the last call; the stretch helpers read it, so Calculate sets it before
		/// any layer is built.
		/// </summary>
		private int _segments;
		/// <summary>
		/// Total twist; each layer is revolved by this divided by the segment count, and the turns
		/// add up from layer to layer.
		/// </summary>
		private double _twistingAngle;
		/// <summary>
		/// Total scaling; layer i receives (i + 1) / segments of it.
		/// </summary>
		private double _scalingFactor;

		/// <summary>
		/// Maps each under point to the point extruded above it. Looking a point up before
		/// extruding it lets neighbouring cells share one corner object, and because entries link
		/// layer to layer, GetLastChainedKey can walk back to the base-grid point.
		/// </summary>
		private ViceVersaDictionary<SpacePoint> ExtrudedPoints = new ViceVersaDictionary<SpacePoint>();

		private I1DTopology _profile;
		private SymbolicVariable _Equation;

		/// <summary>
		/// The normal axis is fixed for the instance; without a ceiling grid the last layer keeps
		/// its own extruded top points.
		/// </summary>
		public ExtrudedMorphedQuadGoup(QuadrilateralGrid baseGrid, Axis normalAxis) : base(baseGrid)
		{
			_NormalAxis = normalAxis;
		}

		/// <summary>
		/// With a ceiling grid, Calculate swaps the last layer's top points for that grid's points,
		/// matched by their position in the point arrays.
		/// </summary>
		public ExtrudedMorphedQuadGoup(QuadrilateralGrid baseGrid, Axis normalAxis, QuadrilateralGrid ceilingGrid) : base(baseGrid, ceilingGrid)
		{
			_NormalAxis = normalAxis;
		}

		public double Height => _height;

		public int Segments => _segments;

		public Geometry.Angle TwistingAngle => (Geometry.Angle)_twistingAngle;

		public Axis NormalAxis => _NormalAxis;

		public double ScalingFactor => _scalingFactor;

		/// <summary>
		/// Shifts a point along the normal axis by Extend of the stored height, which
		/// EquationCalculate and ProfileCalculate set to 0.
		/// </summary>
		public override Geometry.GeneralVector TransformPoint(Geometry.GeneralVector point)
		{
			var transform = _NormalAxis.Vector.Extend(_height);
			return point + transform;
		}
		/// <summary>
		/// Fraction of the total height reached after step layers; for example, step 2 of 4 gives
		/// 0.5.
		/// </summary>
		private double UniformStretch(int step, int segments)
		{
			var s = (double)step / segments;
			return s;
		}
		/// <summary>
		/// Fraction of the height reached after step layers when each layer is stretchValue times
		/// thicker than the one below.
		/// </summary>
		private double GeometricStretch(int step, int segments, double stretchValue)
		{
			var n = segments;
			var f_s = stretchValue;

			// A factor of 1 would divide by zero in the series sum, and 0 would put the whole
			// height in the first layer, so both fall back to even spacing.
			if (f_s == 1d || f_s == 0d) return UniformStretch(step, segments);

			// Reciprocal of the series sum 1 + f + ... + f^(n-1), so all n layer thicknesses add
			// up to 1.
			var factor_zero = 1d / ((1 - Math.Pow(f_s, n)) / (1 - f_s));            

			var s = 0d;

			// Sums the first step terms, so step 0 gives 0 and step n gives 1. With n = 3 and f =
			// 2 the factor is 1/7 and steps give 1/7, 3/7 and 1.
			for (int i = 0; i < step; i++)
			{
				s += factor_zero * Math.Pow(f_s, i);
			}

			return s / 1.0;
		}

		/// <summary>
		/// Two-sided stretching: thicknesses grow by stretchValue over the first half and shrink by
		/// its reciprocal over the second half.
		/// </summary>
		private double GeometricDoubleStretch(int step, int segments, double stretchValue)
		{
			// Integer division: with an odd count the first half gets fewer layers (3 splits as 1
			// and 2), yet each half still spans half the height.
			var n_a = segments / 2;
			var n_b = (segments - n_a);

			var f_a = stretchValue;
			var f_b = 1 / stretchValue;

			// n_a is 0 only for fewer than 2 segments, where there is no second half to mirror.
			if (f_a == 1d || f_a == 0d || n_a == 0) return UniformStretch(step, segments);

			var factor_zero_a = 1d / ((1 - Math.Pow(f_a, n_a)) / (1 - f_a));
			// Each half is normalized to sum to 1 separately, so the halves meet exactly at the
			// midpoint of the height.
			var factor_zero_b = 1d / ((1 - Math.Pow(f_b, n_b)) / (1 - f_b));

			var s_a = 0d;
			var s_b = 0d;

			int count = 0;
			// count restarts the exponent at 0 for the second half, so its largest layer comes
			// first.
			for (int i = 0; i < step; i++)
			{
				if (i < n_a)
				{
					s_a += factor_zero_a * Math.Pow(f_a, i);
				}
				else
				{
					s_b += factor_zero_b * Math.Pow(f_b, count);
					count++;
				}
			}

			double s = s_a + s_b;

			// Both halves sum to 1, so halving maps the full run to 1. With segments 4 and f 2,
			// steps give 1/6, 1/2, 5/6 and 1, which means thicknesses of 1/6, 1/3, 1/3 and 1/6.
			return s / 2.0;
		}

		/// <summary>
		/// Order of work: build layer 0 on the base cells, stack each further layer on the previous
		/// tops, scale every layer, then optionally weld the top to CeilingGrid. A stretchingValue
		/// of 1 gives even layer spacing.
		/// </summary>
		public void Calculate(double height, int segments, double twistingAngle = 0, double scalingFactor = 0, double stretchingValue = 1.0 , bool isDoubleStretching = false)
		{
			var startTicks = Environment.TickCount;
			_height = height;
			_segments = segments;
			_twistingAngle = twistingAngle;
			_scalingFactor = scalingFactor;
			ExtrudedPoints = new ViceVersaDictionary<SpacePoint>();
			ProgressMessage = "Calculating the extrusion ...";
			// One tick per extruded layer and one per scaled layer, plus one for the ceiling step
			// when a ceiling grid is set.
			ProgressMax = segments * 2;
			if (CeilingGrid != null) ProgressMax += 1; // Layers Transition Work.
			ProgressValue = 0;
			// The closure below captures this variable itself, not a copy, and the layer loop
			// assigns it, so the closure always sees the index of the layer being built.
			var times = 0;
			HexahedronBlockLayers = new List<List<Elements.HexahedronCellElement>>(segments);
			var delta_twist = _twistingAngle / segments;
			var delta_scaling = _scalingFactor / segments;
			// Moves a point by the current layer's thickness (the stretch fraction between times
			// and times + 1, times height), then revolves it by one twist step. Because the input
			// is the previous layer's already turned point, the twist accumulates up the stack.
			Func<Geometry.GeneralVector, SpacePoint> extrudePoint_Method = (g_point) =>
			{
				var stretch_len_a = 0.0;
				var stretch_len_b = 0.0;
				if(isDoubleStretching)
				{
					stretch_len_b = GeometricDoubleStretch(times + 1, _segments, stretchingValue);
					stretch_len_a = GeometricDoubleStretch(times, _segments, stretchingValue);
				}
				else
				{
					stretch_len_b = GeometricStretch(times + 1, _segments, stretchingValue);
					stretch_len_a = GeometricStretch(times, _segments, stretchingValue);
				}
				var stretch_len = stretch_len_b - stretch_len_a;

				stretch_len *= height;
				var transform = _NormalAxis.Vector.Extend(stretch_len);
				var point = g_point + transform;
				if (delta_twist != 0)
				{
					point = _NormalAxis.Revolve(point, delta_twist);
				}
				var space_p = new SpacePoint(point);
				return space_p;
			};
			List<Elements.HexahedronCellElement> block = new List<Elements.HexahedronCellElement>();
			// In layer 0 the under points are the base grid's own points. A corner already in
			// ExtrudedPoints came from a neighbouring cell and is reused, which keeps the
			// hexahedra connected.
			foreach (var cell in BaseGrid.Cells)
			{
				bool found_bl = ExtrudedPoints.TryGetValue(cell.BottomLeft, out SpacePoint new_bl);
				bool found_br = ExtrudedPoints.TryGetValue(cell.BottomRight, out SpacePoint new_br);
				bool found_tl = ExtrudedPoints.TryGetValue(cell.TopLeft, out SpacePoint new_tl);
				bool found_tr = ExtrudedPoints.TryGetValue(cell.TopRight, out SpacePoint new_tr);
				var hc = new Elements.HexahedronCellElement
				{
					UnderBottomLeft = cell.BottomLeft,
					UnderBottomRight = cell.BottomRight,
					UnderTopLeft = cell.TopLeft,
					UnderTopRight = cell.TopRight,
					AboveBottomLeft = found_bl ? new_bl : extrudePoint_Method(cell.BottomLeft.Center),
					AboveBottomRight = found_br ? new_br : extrudePoint_Method(cell.BottomRight.Center),
					AboveTopLeft = found_tl ? new_tl : extrudePoint_Method(cell.TopLeft.Center),
					AboveTopRight = found_tr ? new_tr : extrudePoint_Method(cell.TopRight.Center),
				};
				// Only newly created points are recorded, keeping one entry per under point.
				if (!found_bl) ExtrudedPoints[hc.UnderBottomLeft] = hc.AboveBottomLeft;
				if (!found_br) ExtrudedPoints[hc.UnderBottomRight] = hc.AboveBottomRight;
				if (!found_tl) ExtrudedPoints[hc.UnderTopLeft] = hc.AboveTopLeft;
				if (!found_tr) ExtrudedPoints[hc.UnderTopRight] = hc.AboveTopRight;
				block.Add(hc);
			}
			HexahedronBlockLayers.Add(block);
			ProgressValue += 1;
			// Each later layer stands on the previous layer's shared top objects, so adjacent
			// layers meet without duplicated points.
			for (times = 1; times < segments; times++)
			{
				var previous_block = HexahedronBlockLayers[times - 1];
				block = new List<Elements.HexahedronCellElement>();
				foreach (var previous_cell in previous_block)
				{
					bool found_bl = ExtrudedPoints.TryGetValue(previous_cell.AboveBottomLeft, out SpacePoint new_bl);
					bool found_br = ExtrudedPoints.TryGetValue(previous_cell.AboveBottomRight, out SpacePoint new_br);
					bool found_tl = ExtrudedPoints.TryGetValue(previous_cell.AboveTopLeft, out SpacePoint new_tl);
					bool found_tr = ExtrudedPoints.TryGetValue(previous_cell.AboveTopRight, out SpacePoint new_tr);
					var hc = new Elements.HexahedronCellElement
					{
						UnderBottomLeft = previous_cell.AboveBottomLeft,
						UnderBottomRight = previous_cell.AboveBottomRight,
						UnderTopLeft = previous_cell.AboveTopLeft,
						UnderTopRight = previous_cell.AboveTopRight,
						AboveBottomLeft = found_bl ? new_bl : extrudePoint_Method(previous_cell.AboveBottomLeft.Center),
						AboveBottomRight = found_br ? new_br : extrudePoint_Method(previous_cell.AboveBottomRight.Center),
						AboveTopLeft = found_tl ? new_tl : extrudePoint_Method(previous_cell.AboveTopLeft.Center),
						AboveTopRight = found_tr ? new_tr : extrudePoint_Method(previous_cell.AboveTopRight.Center),
					};
					if (!found_bl) ExtrudedPoints[hc.UnderBottomLeft] = hc.AboveBottomLeft;
					if (!found_br) ExtrudedPoints[hc.UnderBottomRight] = hc.AboveBottomRight;
					if (!found_tl) ExtrudedPoints[hc.UnderTopLeft] = hc.AboveTopLeft;
					if (!found_tr) ExtrudedPoints[hc.UnderTopRight] = hc.AboveTopRight;
					block.Add(hc);
				}
				HexahedronBlockLayers.Add(block);
				ProgressValue += 1;
			}
			// Scaling runs only after all layers exist, so the positions and twist computed above
			// come from unscaled points.
			ProgressMessage = "Apply The Scaling.";
			// The center starts at the axis point and rises by each layer's thickness, following
			// the height of the layer being scaled.
			var scaling_center = _NormalAxis.FirstPoint;
			var scaling_f = 0d;
			for (int i = 0; i < HexahedronBlockLayers.Count; i++)
			{
				var stretch_len_a = 0.0;
				var stretch_len_b = 0.0;
				if (isDoubleStretching)
				{
					stretch_len_b = GeometricDoubleStretch(i + 1, _segments, stretchingValue);
					stretch_len_a = GeometricDoubleStretch(i, _segments, stretchingValue);
				}
				else
				{
					stretch_len_b = GeometricStretch(i + 1, _segments, stretchingValue);
					stretch_len_a = GeometricStretch(i, _segments, stretchingValue);
				}
				var stretch_len = stretch_len_b - stretch_len_a;
				stretch_len *= height;

				var transform = _NormalAxis.Vector.Extend(stretch_len);
				scaling_center += transform;
				// Factors grow linearly: scalingFactor 0.5 over 5 segments gives 0.1 for layer 0,
				// rising to 0.5 for the top layer.
				scaling_f += delta_scaling;
				var layer = HexahedronBlockLayers[i];
				// Points are collected by Id so each shared top point is scaled once. Only top
				// points are touched, because a layer's bottom points are the previous layer's
				// tops, already scaled with that layer's factor, and the base grid stays as it is.
				var copyPoints = new Dictionary<Guid, SpacePoint>();
				foreach (var hc in layer)
				{
					foreach (var p in hc.AboveSpacePoints)
					{
						if (!copyPoints.ContainsKey(p.Id)) copyPoints.Add(p.Id, p);
					}
				}
				foreach (var p in copyPoints.Values)
				{
					p.Center = p.Center + p.Center.ScaledExtend(scaling_center, scaling_f);
				}
				ProgressValue += 1;
			}
			ProgressMessage = "Connecting the last layer with selected grids";
			// Swapping the last layer's tops for ceiling points relies on the ceiling grid listing
			// its points in the same order as the base grid.
			if (CeilingGrid != null)
			{
				// Step 1. Connect The Grid Points with the SpacePoints above
				var dictionary = new Dictionary<Guid, int>();
				var sourcePoints = BaseGrid.GetGridPoints();
				var targetPoints = CeilingGrid.GetGridPoints();
				// The assert is checked only in debug builds; otherwise a shorter ceiling array
				// fails at the index lookup below.
				Debug.Assert(sourcePoints.Length == targetPoints.Length, "Source Points doesn't Equal Target points .. can't connect the last layer with the ceiling grid");
				for (int i = 0; i < sourcePoints.Length; i++) dictionary.Add(sourcePoints[i].Id, i);
				var lastLayer = HexahedronBlockLayers.Last();
				// Each top cell's under points are walked back through ExtrudedPoints to the base
				// point they grew from; with a single layer they are already base points. That
				// base point's index picks the ceiling point, and a chain ending anywhere else
				// throws KeyNotFoundException at the lookup.
				foreach (var hc in lastLayer)
				{
					// Get last Chained Point in Directory
					var q_bl = HexahedronBlockLayers.Count > 1 ? ExtrudedPoints.GetLastChainedKey(hc.UnderBottomLeft) : hc.UnderBottomLeft;
					var q_br = HexahedronBlockLayers.Count > 1 ? ExtrudedPoints.GetLastChainedKey(hc.UnderBottomRight) : hc.UnderBottomRight;
					var q_tl = HexahedronBlockLayers.Count > 1 ? ExtrudedPoints.GetLastChainedKey(hc.UnderTopLeft) : hc.UnderTopLeft;
					var q_tr = HexahedronBlockLayers.Count > 1 ? ExtrudedPoints.GetLastChainedKey(hc.UnderTopRight) : hc.UnderTopRight;
					// Corespondding Index in Target Grid
					var index_bl = dictionary[q_bl.Id];
					var index_br = dictionary[q_br.Id];
					var index_tl = dictionary[q_tl.Id];
					var index_tr = dictionary[q_tr.Id];
					// get corespending target (to be connected with) points
					var p_bl = targetPoints[index_bl];
					var p_br = targetPoints[index_br];
					var p_tl = targetPoints[index_tl];
					var p_tr = targetPoints[index_tr];
					// Connect Them Source -> Target
					hc.AboveBottomLeft.TransferInHexaCellsTo(p_bl);
					hc.AboveBottomLeft = p_bl;
					hc.AboveBottomRight.TransferInHexaCellsTo(p_br);
					hc.AboveBottomRight = p_br;
					hc.AboveTopLeft.TransferInHexaCellsTo(p_tl);
					hc.AboveTopLeft = p_tl;
					hc.AboveTopRight.TransferInHexaCellsTo(p_tr);
					hc.AboveTopRight = p_tr;
				}
			}
			ProgressValue += 1;
			ProgressMessage = "Extrusion Done.";
			this.CalculationTimeMilliSecond = Environment.TickCount - startTicks;
		}

		/// <summary>
		/// Raises each base point to the value of equation at its distance from the axis point, in
		/// segments equal steps. Twist and scaling are zeroed, so no revolve and no scaling pass
		/// run, and there is neither a ceiling step nor timing.
		/// </summary>
		public void EquationCalculate(SymbolicVariable equation, int segments)
		{
			_height = 0; // With or without the noticed twisted angle or scaling
			_segments = segments;
			_twistingAngle = 0;
			_scalingFactor = 0;
			_Equation = equation;
			ExtrudedPoints = new ViceVersaDictionary<SpacePoint>();
			ProgressMessage = "Calculating the extrusion ...";
			ProgressMax = segments;
			ProgressValue = 0;
			var times = 0;
			HexahedronBlockLayers = new List<List<Elements.HexahedronCellElement>>(segments);
			// Always 0 here, so the revolve branch in the closure is never taken.
			var delta_twist = _twistingAngle / segments;
			var delta_scaling = _scalingFactor / segments;
			Func<SpacePoint, SpacePoint> extrudePoint_Method = (space_point) =>
			{
				var point_height = 0.0;
				SpacePoint original_point;
				// The equation must see the base-grid point, so later layers walk the chain back
				// through ExtrudedPoints; this is why the closure reads times.
				if (times > 0) original_point = ExtrudedPoints.GetLastChainedKey(space_point); else original_point = space_point;
				var distance_from_center_axis_point = original_point.Center - NormalAxis.FirstPoint;
				var distance_from_center_axis = distance_from_center_axis_point.Length;
				// The rise is measured from the base point's Z, so each layer of a column gets the
				// same step. For example, base Z 0, an equation value of 6 and 3 segments give
				// steps of 2.
				point_height = _Equation.Execute(distance_from_center_axis) - original_point.Center.Z;
				var height = point_height / segments;
				var transform = _NormalAxis.Vector.Extend(height);
				var point = space_point.Center + transform;
				if (delta_twist != 0)
				{
					point = _NormalAxis.Revolve(point, delta_twist);
				}
				var space_p = new SpacePoint(point);
				return space_p;
			};
			List<Elements.HexahedronCellElement> block = new List<Elements.HexahedronCellElement>();
			// Layer construction matches Calculate; only the point closure differs.
			foreach (var cell in BaseGrid.Cells)
			{
				bool found_bl = ExtrudedPoints.TryGetValue(cell.BottomLeft, out SpacePoint new_bl);
				bool found_br = ExtrudedPoints.TryGetValue(cell.BottomRight, out SpacePoint new_br);
				bool found_tl = ExtrudedPoints.TryGetValue(cell.TopLeft, out SpacePoint new_tl);
				bool found_tr = ExtrudedPoints.TryGetValue(cell.TopRight, out SpacePoint new_tr);
				var hc = new Elements.HexahedronCellElement
				{
					UnderBottomLeft = cell.BottomLeft,
					UnderBottomRight = cell.BottomRight,
					UnderTopLeft = cell.TopLeft,
					UnderTopRight = cell.TopRight,
					AboveBottomLeft = found_bl ? new_bl : extrudePoint_Method(cell.BottomLeft),
					AboveBottomRight = found_br ? new_br : extrudePoint_Method(cell.BottomRight),
					AboveTopLeft = found_tl ? new_tl : extrudePoint_Method(cell.TopLeft),
					AboveTopRight = found_tr ? new_tr : extrudePoint_Method(cell.TopRight),
				};
				if (!found_bl) ExtrudedPoints[hc.UnderBottomLeft] = hc.AboveBottomLeft;
				if (!found_br) ExtrudedPoints[hc.UnderBottomRight] = hc.AboveBottomRight;
				if (!found_tl) ExtrudedPoints[hc.UnderTopLeft] = hc.AboveTopLeft;
				if (!found_tr) ExtrudedPoints[hc.UnderTopRight] = hc.AboveTopRight;
				block.Add(hc);
			}
			HexahedronBlockLayers.Add(block);
			ProgressValue += 1;
			for (times = 1; times < segments; times++)
			{
				var previous_block = HexahedronBlockLayers[times - 1];
				block = new List<Elements.HexahedronCellElement>();
				foreach (var previous_cell in previous_block)
				{
					bool found_bl = ExtrudedPoints.TryGetValue(previous_cell.AboveBottomLeft, out SpacePoint new_bl);
					bool found_br = ExtrudedPoints.TryGetValue(previous_cell.AboveBottomRight, out SpacePoint new_br);
					bool found_tl = ExtrudedPoints.TryGetValue(previous_cell.AboveTopLeft, out SpacePoint new_tl);
					bool found_tr = ExtrudedPoints.TryGetValue(previous_cell.AboveTopRight, out SpacePoint new_tr);
					var hc = new Elements.HexahedronCellElement
					{
						UnderBottomLeft = previous_cell.AboveBottomLeft,
						UnderBottomRight = previous_cell.AboveBottomRight,
						UnderTopLeft = previous_cell.AboveTopLeft,
						UnderTopRight = previous_cell.AboveTopRight,
						AboveBottomLeft = found_bl ? new_bl : extrudePoint_Method(previous_cell.AboveBottomLeft),
						AboveBottomRight = found_br ? new_br : extrudePoint_Method(previous_cell.AboveBottomRight),
						AboveTopLeft = found_tl ? new_tl : extrudePoint_Method(previous_cell.AboveTopLeft),
						AboveTopRight = found_tr ? new_tr : extrudePoint_Method(previous_cell.AboveTopRight)
					};

					if (!found_bl) ExtrudedPoints[hc.UnderBottomLeft] = hc.AboveBottomLeft;
					if (!found_br) ExtrudedPoints[hc.UnderBottomRight] = hc.AboveBottomRight;
					if (!found_tl) ExtrudedPoints[hc.UnderTopLeft] = hc.AboveTopLeft;
					if (!found_tr) ExtrudedPoints[hc.UnderTopRight] = hc.AboveTopRight;
					block.Add(hc);
				}
				HexahedronBlockLayers.Add(block);
				ProgressValue += 1;
			}
			ProgressMessage = "Extrusion Done.";

		}

		/// <summary>
		/// Works like EquationCalculate, but the target height is the Z of a profile curve. The
		/// curve is sampled at a parameter found by placing the base point's radius, or its plain X
		/// or Y coordinate, within the curve's coordinate range.
		/// </summary>
		public void ProfileCalculate(I1DTopology profile, int segments, bool useRadius = false)
		{
			// The curve endpoints fix the coordinate range that maps onto parameters 0 to 1.
			Geometry.GeneralVector min_profile_point = profile.ExecuteGeneralCurveEquation(0);
			Geometry.GeneralVector max_profile_point = profile.ExecuteGeneralCurveEquation(1);
			_height = 0; // With or without the noticed twisted angle or scaling
			_segments = segments;
			_twistingAngle = 0;
			_scalingFactor = 0;
			_profile = profile;
			ExtrudedPoints = new ViceVersaDictionary<SpacePoint>();
			ProgressMessage = "Calculating the extrusion ...";
			ProgressMax = segments;
			ProgressValue = 0;
			var times = 0;
			HexahedronBlockLayers = new List<List<Elements.HexahedronCellElement>>(segments);
			// Always 0 here, so the revolve branch is skipped.
			var delta_twist = _twistingAngle / segments;
			var delta_scaling = _scalingFactor / segments;
			Func<SpacePoint, SpacePoint> extrudePoint_Method = (space_point) =>
			{
				var point_height = 0.0;
				double parameter;
				SpacePoint original_point;
				if (times > 0) original_point = ExtrudedPoints.GetLastChainedKey(space_point); else original_point = space_point;
				var distance_from_center_axis_point = original_point.Center - NormalAxis.FirstPoint;

				if (profile.DrawingPlane.IsYZPlane)
				{
					if (useRadius)
					{
						var distance_from_center_axis = distance_from_center_axis_point.Length;
						double divider = (max_profile_point.Y - min_profile_point.Y);
						// The radius is scaled into the curve's Y range; Y from 1 to 5 and radius
						// 3 give parameter 0.5. Endpoints with equal Y make the divider 0,
						// producing an infinite or NaN parameter rather than an exception.
						parameter = (distance_from_center_axis - min_profile_point.Y) / divider;
						point_height = profile.ExecuteGeneralCurveEquation(parameter).Z - original_point.Center.Z;
					}
					else
					{
						// Without useRadius, the coordinate is read from the current layer's
						// point, while the subtracted Z still comes from the base point.
						var distance_from_center_axis = space_point.Center.Y;
						double divider = (max_profile_point.Y - min_profile_point.Y);
						parameter = (distance_from_center_axis - min_profile_point.Y) / divider;
						point_height = profile.ExecuteGeneralCurveEquation(parameter).Z - original_point.Center.Z;
					}						
				} 
				else if (profile.DrawingPlane.IsXZPlane)
				{
					if(useRadius)
					{
						var distance_from_center_axis = distance_from_center_axis_point.Length;
						double divider = (max_profile_point.X - min_profile_point.X);
						parameter = (distance_from_center_axis - min_profile_point.X) / divider;
						point_height = profile.ExecuteGeneralCurveEquation(parameter).Z - original_point.Center.Z;
					}
					else
					{
						var distance_from_center_axis = space_point.Center.X; // Take the distance from zero as the x coordinate
						double divider = (max_profile_point.X - min_profile_point.X);
						parameter = (distance_from_center_axis - min_profile_point.X) / divider;
						point_height = profile.ExecuteGeneralCurveEquation(parameter).Z - original_point.Center.Z;
					}					
				}
				else
				{
					// Thrown from inside the point closure, so it surfaces while the first cell is
					// being built, after the fields and ExtrudedPoints have already been reset.
					throw new ModelingException("Profile extrude is only applicable with x-z and y-z plane topologies");
				}
				// As in EquationCalculate, each layer adds an equal share of the rise toward the
				// curve's Z.
				var height = point_height / segments;
				var transform = _NormalAxis.Vector.Extend(height);
				var point = space_point.Center + transform;
				if (delta_twist != 0)
				{
					point = _NormalAxis.Revolve(point, delta_twist);
				}
				var space_p = new SpacePoint(point);
				return space_p;
			};
			List<Elements.HexahedronCellElement> block = new List<Elements.HexahedronCellElement>();
			foreach (var cell in BaseGrid.Cells)
			{
				bool found_bl = ExtrudedPoints.TryGetValue(cell.BottomLeft, out SpacePoint new_bl);
				bool found_br = ExtrudedPoints.TryGetValue(cell.BottomRight, out SpacePoint new_br);
				bool found_tl = ExtrudedPoints.TryGetValue(cell.TopLeft, out SpacePoint new_tl);
				bool found_tr = ExtrudedPoints.TryGetValue(cell.TopRight, out SpacePoint new_tr);
				var hc = new Elements.HexahedronCellElement
				{
					UnderBottomLeft = cell.BottomLeft,
					UnderBottomRight = cell.BottomRight,
					UnderTopLeft = cell.TopLeft,
					UnderTopRight = cell.TopRight,
					AboveBottomLeft = found_bl ? new_bl : extrudePoint_Method(cell.BottomLeft),
					AboveBottomRight = found_br ? new_br : extrudePoint_Method(cell.BottomRight),
					AboveTopLeft = found_tl ? new_tl : extrudePoint_Method(cell.TopLeft),
					AboveTopRight = found_tr ? new_tr : extrudePoint_Method(cell.TopRight),
				};
				if (!found_bl) ExtrudedPoints[hc.UnderBottomLeft] = hc.AboveBottomLeft;
				if (!found_br) ExtrudedPoints[hc.UnderBottomRight] = hc.AboveBottomRight;
				if (!found_tl) ExtrudedPoints[hc.UnderTopLeft] = hc.AboveTopLeft;
				if (!found_tr) ExtrudedPoints[hc.UnderTopRight] = hc.AboveTopRight;
				block.Add(hc);
			}
			HexahedronBlockLayers.Add(block);
			ProgressValue += 1;
			for (times = 1; times < segments; times++)
			{
				var previous_block = HexahedronBlockLayers[times - 1];
				block = new List<Elements.HexahedronCellElement>();
				foreach (var previous_cell in previous_block)
				{
					bool found_bl = ExtrudedPoints.TryGetValue(previous_cell.AboveBottomLeft, out SpacePoint new_bl);
					bool found_br = ExtrudedPoints.TryGetValue(previous_cell.AboveBottomRight, out SpacePoint new_br);
					bool found_tl = ExtrudedPoints.TryGetValue(previous_cell.AboveTopLeft, out SpacePoint new_tl);
					bool found_tr = ExtrudedPoints.TryGetValue(previous_cell.AboveTopRight, out SpacePoint new_tr);
					var hc = new Elements.HexahedronCellElement
					{
						UnderBottomLeft = previous_cell.AboveBottomLeft,
						UnderBottomRight = previous_cell.AboveBottomRight,
						UnderTopLeft = previous_cell.AboveTopLeft,
						UnderTopRight = previous_cell.AboveTopRight,
						AboveBottomLeft = found_bl ? new_bl : extrudePoint_Method(previous_cell.AboveBottomLeft),
						AboveBottomRight = found_br ? new_br : extrudePoint_Method(previous_cell.AboveBottomRight),
						AboveTopLeft = found_tl ? new_tl : extrudePoint_Method(previous_cell.AboveTopLeft),
						AboveTopRight = found_tr ? new_tr : extrudePoint_Method(previous_cell.AboveTopRight)
					};

					if (!found_bl) ExtrudedPoints[hc.UnderBottomLeft] = hc.AboveBottomLeft;
					if (!found_br) ExtrudedPoints[hc.UnderBottomRight] = hc.AboveBottomRight;
					if (!found_tl) ExtrudedPoints[hc.UnderTopLeft] = hc.AboveTopLeft;
					if (!found_tr) ExtrudedPoints[hc.UnderTopRight] = hc.AboveTopRight;
					block.Add(hc);
				}
				HexahedronBlockLayers.Add(block);
				ProgressValue += 1;
			}
			ProgressMessage = "Extrusion Done.";

		}
	}
}
