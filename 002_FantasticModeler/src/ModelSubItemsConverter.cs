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
        /// values[0] must be the points and values[1] the sub-models. The casts throw if the
        /// binding order or types differ.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            ModelItemView miv = new ModelItemView();
            miv.Points = (IEnumerable<GeneralVector>)values[0];
            miv.SubModels = (IEnumerable<FantasticMesh.Modeling.Model>)values[1];
            return miv;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
