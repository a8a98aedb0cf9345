/*
 * Attribute that tags a field-kind class with the keyword string written for it, holding one
 * read-only string set by its constructor. It is not inherited, so a subclass such as Calculated
 * needs its own tag.
 */
using System;

namespace FantasticFoam.Attributes
{
    /// <summary>
    /// Specifies numerical kind of the FoamTreeBoundaryField.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class,
                    Inherited = false, AllowMultiple = false)]
    public sealed class FieldNumericalKindAttribute : Attribute
    {
        readonly string numericalKind;

        public FieldNumericalKindAttribute(string positionalString)
        {
            this.numericalKind = positionalString;
        }

        public string NumericalKind
        {
            get { return numericalKind; }
        }
    }
}
