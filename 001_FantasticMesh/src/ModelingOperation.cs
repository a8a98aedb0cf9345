/*
 * Modeling operations that rebuild themselves from XML and write themselves back as one element.
 * FromXml reads the element name, parses the attributes common to both kinds, then builds an
 * ExtrudeOperation or a RevolveOperation and finally attaches an optional normal axis. Each
 * subclass's Xml getter writes the same attribute names that FromXml reads, so the two round-trip.
 * Number attributes are mostly parsed and written with the invariant culture. Operations are
 * immutable once built, except for the public MorphedShapesIndices and NormalAxis fields, which
 * are assigned after construction.
 */
using System;
using System.Collections.Generic;
using Geometry;
using FantasticMesh.Modeling;
using System.Xml.Linq;
using SymbolicAlgebra;
using System.Globalization;

namespace FantasticMesh {
    /// <summary>
    /// From a mesh or a 1D topology construct a mesh
    /// </summary>
    public abstract class ModelingOperation {

        /// <summary>
        /// Indices of the shapes the operation applies to, stored as a comma-separated "indices"
        /// attribute in XML.
        /// </summary>
        public int[] MorphedShapesIndices;
        /// <summary>
        /// The normal axis at position indicated by Vector
        /// </summary>
        public FantasticMesh.Modeling.Axis NormalAxis;

        /// <summary>
        /// One self-closing element whose name, Extrude or Revolve, selects the subclass in
        /// FromXml.
        /// </summary>
        public abstract string Xml { get; }

        /// <summary>
        /// A missing required attribute such as Segments, Twisting or indices makes .Value fail on
        /// a null XAttribute, and a malformed number throws FormatException.
        /// </summary>
        public static ModelingOperation FromXml(XElement oxml) {
            // Upper-cased, so "Extrude" and "extrude" both match.
            string name = oxml.Name.LocalName.ToUpperInvariant();
            ModelingOperation mop = null;

            int segments = int.Parse(oxml.Attribute("Segments").Value, CultureInfo.InvariantCulture);
            double twisting = double.Parse(oxml.Attribute("Twisting").Value, CultureInfo.InvariantCulture);

            // ScalingFactor is optional and falls back to 0.
            double scalingfactor = 0;
            if (oxml.Attribute("ScalingFactor") != null)
                scalingfactor = double.Parse(oxml.Attribute("ScalingFactor").Value, CultureInfo.InvariantCulture);

            // StretchingValue falls back to 1 and IsDoubleStretching to false.
            double stretchingvalue = 1;
            bool isdoublestretching = false;
            if (oxml.Attribute("StretchingValue") != null) {
                stretchingvalue = double.Parse(oxml.Attribute("StretchingValue").Value, CultureInfo.InvariantCulture);
                // Read only when StretchingValue exists, so the two attributes must appear
                // together.
                isdoublestretching = bool.Parse(oxml.Attribute("IsDoubleStretching").Value);
            }


            // An empty indices attribute splits to no entries, giving an empty index list.
            string[] arridx = oxml.Attribute("indices").Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            List<int> indices = new List<int>();
            // Example: "2,5,7" gives [2, 5, 7], and "2,,5" gives [2, 5] because empty entries are
            // dropped.
            foreach(string si in arridx) {
                indices.Add(int.Parse(si, CultureInfo.InvariantCulture));
            }


            if (name == "EXTRUDE") {
                double length = double.Parse(oxml.Attribute("Length").Value);
                mop = new ExtrudeOperation(length, twisting, scalingfactor, segments, stretchingvalue, isdoublestretching) { MorphedShapesIndices = indices.ToArray() };
            } else if (name == "REVOLVE") {
                // Both axis points are parsed from their attribute text and joined into a line
                // axis below.
                GeneralVector fp = GeneralVector.Parse(oxml.Attribute("AxisFirstPoint").Value);
                GeneralVector sp = GeneralVector.Parse(oxml.Attribute("AxisSecondPoint").Value);
                double angle = double.Parse(oxml.Attribute("Angle").Value, CultureInfo.InvariantCulture);

                Axis axis = Axis.LineAxis(fp, sp);
                mop = new RevolveOperation(axis, angle, twisting, scalingfactor, segments, stretchingvalue, isdoublestretching) { MorphedShapesIndices = indices.ToArray() };
            } else {
                // Any element name other than Extrude or Revolve ends here, before NormalAxis is
                // read.
                throw new GeometryException("Unknown solid model operation");
            }

            // Once NormalAxis_FP is present, NormalAxis_LP is required as well.
            if (oxml.Attribute("NormalAxis_FP") != null) {
                mop.NormalAxis = Axis.LineAxis(GeneralVector.Parse(oxml.Attribute("NormalAxis_FP").Value), GeneralVector.Parse(oxml.Attribute("NormalAxis_LP").Value));
            }

            return mop;
        }
    }
    /// <summary>
    /// Extrude Operation for Modeling
    /// A linear translation along one axis
    /// </summary>
    public class ExtrudeOperation : ModelingOperation {
        public readonly double Length;
        public readonly int Segments;
        public readonly Angle TwistingAngle;
        /// <summary>
        /// Stays 0 unless a constructor that takes scalingFactor sets it.
        /// </summary>
        public readonly double ScalingFactor = 0;
        /// <summary>
        /// Stays 1 unless the full constructor sets it.
        /// </summary>
        public readonly double StretchingValue = 1;
        public readonly bool IsDoubleStretching = false;

        /// <summary>
        /// The constructors don't chain. Each one assigns only its own fields, and every other
        /// field keeps its initializer or its type's default.
        /// </summary>
        public ExtrudeOperation(double length, int segments) { 
            Length = length; 
            Segments = segments;
            TwistingAngle = Angle.Zero;
        }

        public ExtrudeOperation(double length, Angle twistingAngle, int segments) {
            Length = length;
            Segments = segments;
            TwistingAngle = twistingAngle; 
        }
        public ExtrudeOperation(double length, Angle twistingAngle, double scalingFactor, int segments) {
            Length = length;
            Segments = segments;
            TwistingAngle = twistingAngle;
            ScalingFactor = scalingFactor;
        }

        public ExtrudeOperation(double length, Angle twistingAngle, double scalingFactor, int segments, double stretchingValue, bool isDoubleStretching) {
            Length = length;
            Segments = segments;
            TwistingAngle = twistingAngle;
            ScalingFactor = scalingFactor;
            StretchingValue = stretchingValue;
            IsDoubleStretching = isDoubleStretching;
        }

        /// <summary>
        /// Set only by the profile constructor; it is false otherwise.
        /// </summary>
        private readonly bool _TreatAsRadial;
        public bool TreatAsRadial { get { return _TreatAsRadial; } }

        private readonly I1DTopology _profile;
        public I1DTopology Profile { get { return _profile; } }
        private readonly SymbolicVariable _Equation;
        public SymbolicVariable Equation { get { return _Equation; } }

        /// <summary>
        /// Profile form: Length stays 0, and Xml writes neither Profile nor TreatAsRadial.
        /// </summary>
        public ExtrudeOperation(I1DTopology profile, int segments, bool treatAsRadial) {
            _profile = profile;
            Segments = segments;
            _TreatAsRadial = treatAsRadial;
        }

        /// <summary>
        /// Equation form: only Equation and Segments are set, and Equation is not written by Xml.
        /// </summary>
        public ExtrudeOperation(SymbolicVariable equ, int segments) {
            _Equation = equ; Segments = segments;
        }

        public override string Xml {
            get {
                // Example: indices [3, 4] build "3,4," and the trim leaves "3,4".
                string indicesval = "";
                // With null indices the attribute is written empty, which FromXml reads back as
                // no indices.
                if (MorphedShapesIndices != null) {
                    foreach (int i in MorphedShapesIndices)
                        indicesval += i.ToString(CultureInfo.InvariantCulture) + ",";
                    indicesval = indicesval.TrimEnd(',');
                }

                // The placeholders are out of order: {4} (ScalingFactor) comes before {3}
                // (indices). The attribute names still match the ones FromXml reads.
                string xml = string.Format("<Extrude Length=\"{0}\" Segments=\"{1}\" Twisting=\"{2}\" ScalingFactor=\"{4}\" indices=\"{3}\" NormalAxis_FP=\"{5}\" NormalAxis_LP=\"{6}\" StretchingValue=\"{7}\"  IsDoubleStretching=\"{8}\"  />",
                    Length, Segments, TwistingAngle.Radians.ToString(CultureInfo.InvariantCulture), indicesval, ScalingFactor.ToString(CultureInfo.InvariantCulture), NormalAxis.FirstPoint.ToString(), NormalAxis.SecondPoint.ToString(), StretchingValue.ToString(CultureInfo.InvariantCulture), IsDoubleStretching.ToString(CultureInfo.InvariantCulture));
                return xml;
            }
        }

    }
    /// <summary>
    /// Revolution Operation for Modeling
    /// A circumferential rotation about one axis
    /// </summary>
    public class RevolveOperation : ModelingOperation {
        public readonly Axis RevolveAxis;
        /// <summary>
        /// Assigned from a double in each constructor, and Xml writes its Radians value.
        /// </summary>
        public readonly Angle RadianAngle;
        public readonly int Segments;
        public readonly Angle TwistingAngle;
        public readonly double ScalingFactor = 0;
        public readonly double StretchingValue = 1;
        public readonly bool IsDoubleStretching = false;

        /// <summary>
        /// As with extrusion, each constructor sets only its own fields, and the rest keep their
        /// initializers.
        /// </summary>
        public RevolveOperation(Axis revolveAxis, double radianAngle, int segments) {
            RevolveAxis = revolveAxis; RadianAngle = radianAngle; Segments = segments;
            TwistingAngle = Angle.Zero;
        }

        public RevolveOperation(Axis revolveAxis, double radianAngle, Angle twistingAngle, int segments) {
            RevolveAxis = revolveAxis; RadianAngle = radianAngle; Segments = segments;
            TwistingAngle = twistingAngle;
        }

        public RevolveOperation(Axis revolveAxis, double radianAngle, Angle twistingAngle, double scalingFactor, int segments) {
            RevolveAxis = revolveAxis; RadianAngle = radianAngle; Segments = segments;
            TwistingAngle = twistingAngle;
            ScalingFactor = scalingFactor;
        }
        public RevolveOperation(Axis revolveAxis, double radianAngle, Angle twistingAngle, double scalingFactor, int segments, double stretchingValue, bool isDoubleStretching) {
            RevolveAxis = revolveAxis; RadianAngle = radianAngle; Segments = segments;
            TwistingAngle = twistingAngle;
            ScalingFactor = scalingFactor;
            StretchingValue = stretchingValue;
            IsDoubleStretching = isDoubleStretching;

        }

        public override string Xml {
            get {
                string indicesval = "";
                if (MorphedShapesIndices != null) {
                    foreach (int i in MorphedShapesIndices)
                        indicesval += i.ToString(CultureInfo.InvariantCulture) + ",";
                    indicesval = indicesval.TrimEnd(',');
                }
                // The axis points go to AxisFirstPoint and AxisSecondPoint, which FromXml joins
                // back with Axis.LineAxis. The angle goes to Angle in radians.
                return string.Format("<Revolve AxisFirstPoint=\"{0}\" AxisSecondPoint=\"{1}\" Angle=\"{2}\" Segments=\"{3}\"  Twisting=\"{4}\" indices=\"{5}\" ScalingFactor=\"{6}\"  NormalAxis_FP=\"{7}\" NormalAxis_LP=\"{8}\" StretchingValue=\"{9}\"  IsDoubleStretching=\"{10}\" />",
                    RevolveAxis.FirstPoint.ToString(), RevolveAxis.SecondPoint.ToString(), RadianAngle.Radians.ToString(CultureInfo.InvariantCulture), Segments.ToString(CultureInfo.InvariantCulture), TwistingAngle.Radians.ToString(CultureInfo.InvariantCulture), indicesval, ScalingFactor.ToString(CultureInfo.InvariantCulture), NormalAxis.FirstPoint.ToString(), NormalAxis.SecondPoint.ToString(), StretchingValue.ToString(CultureInfo.InvariantCulture), IsDoubleStretching.ToString(CultureInfo.InvariantCulture));
            }
        }
    }
}
