/*
 * Field for the cell-interior value. It stores an InternalNumericalField for each property,
 * creating one on first access, and exposes that value as FieldValue for binding. Its export
 * writes a single internalField line, with parentheses around any non-scalar value.
 */
using FantasticFoam.FieldKinds;

namespace FantasticFoam.FlowFields
{
    public class InternalField : FlowField
    {

        public InternalNumericalField CurrentNumericalValue
        {
            get
            {
                if (CurrentFieldProperty == null)
                    return null;


                // The first read for a property adds a blank entry, so even reading FieldValue
                // creates one.
                if (!FlowFieldNumericalProperties.ContainsKey(CurrentFieldProperty))
                {
                    FlowFieldNumericalProperties.Add(CurrentFieldProperty, new InternalNumericalField());
                }

                return (InternalNumericalField)this[CurrentFieldProperty];
            }
        }


        public override FieldProperty CurrentFieldProperty
        {
            set
            {
                base.CurrentFieldProperty = value;

                // FieldValue reads through the current property, so bound controls must re-read it
                // after a switch.
                NotifyPropertyChanged("FieldValue");
            }
            get
            {
                return base.CurrentFieldProperty;
            }
        }
        public string FieldValue
        {
            set
            {
                // With no current property the value is dropped, although the notice still fires.
                if (CurrentNumericalValue != null)
                    CurrentNumericalValue.Value = value;
                NotifyPropertyChanged("FieldValue");
            }
            get
            {
                if(CurrentNumericalValue==null)
                    return string.Empty;

                return CurrentNumericalValue.Value;

            }
        }

        public override string GetExportPreview(FieldProperty fieldProperty)
        {
            InternalNumericalField internalNumericalField = (InternalNumericalField)this.FlowFieldNumericalProperties[fieldProperty];


            // A scalar "0" gives the padded key then " uniform 0;". Any other rank wraps the raw
            // text, so "1 0 0" becomes " uniform (1 0 0);".
            if (fieldProperty.Rank == PropertyRank.Scalar)
                return "internalField".PadRight(15) + " uniform " + internalNumericalField.Value + ";";

            else

                return string.Format("internalField".PadRight(15) + " uniform ({0});", internalNumericalField.Value);
        }

    }
}
