using FantasticFoam.Attributes;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace FantasticFoam.FieldKinds
{
    /// <summary>
    /// All FieldXXX should be implement both INotifyPropertyChanged.
    /// </summary>
    public class FieldNumericalKind : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only with the name ExportText by the field kinds shown here.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// set(this) => ExportText only
        /// </summary>
        /// <param name="propertyName"></param>
        public void NotifyPropertyChanged(string propertyName)
        {
            // No subscribers means nothing is raised. The null check avoids a
            // NullReferenceException in that case.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Resolved once per instance from the runtime type's attribute, so a derived class exports
        /// its own kind name.
        /// </summary>
        private readonly string KindName;

        public FieldNumericalKind()
        {
            KindName = FieldKindName(GetType());
        }
        /// <summary>
        /// Hidden from property grids. It decides whether values get parentheses.
        /// </summary>
        [Browsable(false)]
        public FieldProperty BoundedFieldProperty { get; set; }
        /// <summary>
        /// This property is mean to use "type" attribute.
        /// </summary>
        [Browsable(false)]
        public virtual string ExportText
        {
            get
            {
                // The base output is one line, for example "type" padded to 15 characters, then "
                // epsilonWallFunction;". A type without the attribute yields an empty name here.
                return "type".PadRight(15) + " " + KindName + ";";
            }
        }
        /// <summary>
        /// Gets the numerical kind name declared on the given type, or an empty string.
        /// </summary>
        /// <param name="fieldKindType"></param>
        /// <returns></returns>
        public static string FieldKindName(Type fieldKindType)
        {
            // Inherited attributes are ignored, so each concrete class must carry its own
            // attribute. Only the first one found is used.
            var customAttrs = (fieldKindType.GetCustomAttributes(typeof(FieldNumericalKindAttribute), false));
            var kindNameAttr = customAttrs.FirstOrDefault() as FieldNumericalKindAttribute;
            if (kindNameAttr != null)
            {
                return kindNameAttr.NumericalKind;
            }
            else
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// This method is mean to get all numerical field kind (not created yet).
        /// <para>
        /// This method will cause a exception, if any class ineherit in this class properties could not be display correctly.
        /// </para>
        /// <para>
        /// So, hide the behavior before here, if it failed in later.
        /// </para>
        /// </summary>
        /// <returns></returns>
        public static Type[] GetAllNumericalFieldKinds()
        {
            Type type = typeof(FieldNumericalKind);
            // Scans only this assembly. Kinds defined in other assemblies are not found.
            Type[] types = type.Assembly.GetTypes();

            // Any type with the attribute qualifies, whatever its namespace.
            var fieldKindTypes = types
                .Where(x => x.GetCustomAttributes<FieldNumericalKindAttribute>().Count() > 0);

            return fieldKindTypes.ToArray();
        }

        /// <summary>
        /// Scalar values, and values with no bound property, pass through unchanged. Vector and
        /// Tensor values are wrapped in parentheses, so "1 0 0" becomes "(1 0 0)".
        /// </summary>
        public string DecorateValue(string value)
        {
            if (BoundedFieldProperty != null)
            {
                if (BoundedFieldProperty.Rank == PropertyRank.Scalar) return value;
                else return "(" + value + ")";
            }
            else return value;
        }
    }

}
