/*
 * Holds the raw value string of an internal field. It carries no kind tag, and setting Value
 * raises an ExportText notice.
 */
using FantasticFoam.FlowFields;

namespace FantasticFoam.FieldKinds
{
    public class InternalNumericalField : FieldNumericalKind
    {

        string _Value;
        public string Value
        {
            set
            {
                _Value = value;
                NotifyPropertyChanged("ExportText");
            }
            get
            {
                return _Value;
            }
        }

    }
}
