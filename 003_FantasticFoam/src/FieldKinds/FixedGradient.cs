/*
 * Boundary kind tagged "fixedGradient" that holds one gradient string and adds it to the base
 * export text as a uniform entry. Setting gradient raises an ExportText notice so that bound
 * previews rebuild.
 */
using FantasticFoam.Attributes;
using System.Text;

namespace FantasticFoam.FieldKinds
{
    [FieldNumericalKind("fixedGradient")]
    public class FixedGradient : FieldNumericalKind
    {
        #region gradient
        string _gradient;
        public string gradient
        {
            set
            {
                _gradient = value;
                NotifyPropertyChanged("ExportText");
            }
            get
            {
                return _gradient;
            }
        }
        #endregion
        #region ExportText

        public override string ExportText
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(base.ExportText);

                // A null or empty gradient writes no line. Otherwise the key is padded to 15
                // columns, followed by " uniform ", the value passed through DecorateValue, and a
                // semicolon.
                if (!string.IsNullOrEmpty(gradient))
                    sb.AppendLine("gradient".PadRight(15) + " uniform " + DecorateValue(gradient) + ";");

                return sb.ToString();
            }
        }

        #endregion
    }
}
