/*
 * Boundary kind tagged "mixed" that holds four strings: refValue, refGradient, valueFraction and
 * value. Setting any of them raises an ExportText notice. The export text appends the base output
 * and then one uniform line for each non-empty string, in a fixed order, so any subset of the four
 * may be left blank. DirectionMixed inherits all of this, and the export checks for that subclass
 * when it writes valueFraction.
 */
using FantasticFoam.Attributes;
using System.Text;

namespace FantasticFoam.FieldKinds
{
    [FieldNumericalKind("mixed")]
    public class Mixed : FieldNumericalKind
    {
        #region refValue
        string _refValue;

        public string refValue
        {
            set
            {
                _refValue = value;
                NotifyPropertyChanged("ExportText");
            }
            get
            {
                return _refValue;
            }
        }
        #endregion
        #region refGradient
        string _refGradient;

        public string refGradient
        {
            set
            {
                _refGradient = value;
                NotifyPropertyChanged("ExportText");
            }
            get
            {
                return _refGradient;
            }
        }
        #endregion
        #region valueFraction
        string _valueFraction;

        public string valueFraction
        {
            set
            {
                _valueFraction = value;
                NotifyPropertyChanged("ExportText");
            }
            get
            {
                return _valueFraction;
            }
        }
        #endregion
        #region value
        string _value;

        public string value
        {
            set
            {
                _value = value;
                NotifyPropertyChanged("ExportText");
            }
            get
            {
                return _value;
            }
        }
        #endregion
        #region ExportText

        public override string ExportText
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // Lines follow the order refValue, refGradient, valueFraction, value. An entry
                // that is null or empty is skipped rather than written blank, so a Mixed with only
                // value set emits just the base text and the value line.
                sb.AppendLine(base.ExportText);

                 
                if (!string.IsNullOrEmpty(refValue))
                    sb.AppendLine("refValue".PadRight(15) + " uniform " + DecorateValue(refValue) + ";");

                if (!string.IsNullOrEmpty(refGradient))
                    sb.AppendLine("refGradient".PadRight(15) + " uniform " + DecorateValue(refGradient) + ";");

                // Kept as raw text with no range check on the fraction. Mixed's fraction is a
                // scalar; DirectionMixed's is a tensor and keeps the rank-based parentheses.
                if (!string.IsNullOrEmpty(valueFraction))
                    sb.AppendLine("valueFraction".PadRight(15) + " uniform " + (this is DirectionMixed ? DecorateValue(valueFraction) : valueFraction) + ";");

                if (!string.IsNullOrEmpty(value))
                    sb.AppendLine("value".PadRight(15) + " uniform " + DecorateValue(value) + ";");

                return sb.ToString();
            }
        }

        #endregion

    }
}
