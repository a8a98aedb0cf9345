using FantasticMesh.Modeling;
using Geometry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace FantasticModeler
{
    public class ModelSubItemsConverter : IMultiValueConverter
    {
        /// <summary>
        /// values[0] must be the points and values[1] the sub-models. A value of another type
        /// (e.g. an unresolved binding) is passed on as null.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            ModelItemView miv = new ModelItemView();
            miv.Points = values[0] as IEnumerable<GeneralVector>;
            miv.SubModels = values[1] as IEnumerable<FantasticMesh.Modeling.Model>;
            return miv;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
