/*
 * Boundary kind tagged "fixedValue" that holds one value string and adds a uniform value line
 * after the base export text. Setting value raises an ExportText notice. Calculated and
 * InletOutlet build on this class.
 */
using FantasticFoam.Attributes;
using System.Text;

namespace FantasticFoam.FieldKinds
{
    [FieldNumericalKind("fixedValue")]
    public class FixedValue : FieldNumericalKind
    {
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
                sb.AppendLine(base.ExportText);

                // When value is null or empty, only the base text is returned, with no value line.
                if (!string.IsNullOrEmpty(value))
                    sb.AppendLine("value".PadRight(15) + " uniform " + DecorateValue(value) + ";");

                return sb.ToString();
            }
        }

        #endregion
    }
}
