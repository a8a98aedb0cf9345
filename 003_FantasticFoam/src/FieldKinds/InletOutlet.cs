/*
 * Extends FixedValue with an inletValue string under the "inletOutlet" tag. Its export text is the
 * FixedValue output, which already includes the base text and any value line, followed by an
 * inletValue line when one is set.
 */
using FantasticFoam.Attributes;
using System.Text;

namespace FantasticFoam.FieldKinds
{
    [FieldNumericalKind("inletOutlet")]
    public class InletOutlet : FixedValue
    {
        #region inletValue
        string _inletValue;
        public string inletValue
        {
            set
            {
                _inletValue = value;
                NotifyPropertyChanged("ExportText");
            }
            get
            {
                return _inletValue;
            }
        }
        #endregion
        #region ExportText

        public override string ExportText
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // Calling base here means the value line always comes before inletValue.
                sb.AppendLine(base.ExportText);

                if (!string.IsNullOrEmpty(inletValue))
                    sb.AppendLine("inletValue".PadRight(15) + " uniform " + DecorateValue(inletValue) + ";");

                return sb.ToString();
            }
        }

        #endregion
    }
}
