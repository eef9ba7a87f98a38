using System;
using System.Collections.Generic;
using System.Linq;
using RenveVan.Data;

namespace RenveVan.ViewModels.Events
{
    /// <summary>
    /// Holds yes/no/unknown series for the participation chart; the three lists are paired by
    /// index.
    /// </summary>
    public class GraphViewModel
    {
        #region Properties

        public List<XY> Yes { get; set; }
        public List<XY> No { get; set; }
        public List<XY> Unknown { get; set; }

        #endregion Properties

        #region Constructor

        public GraphViewModel()
        {
            Yes = new List<XY>();
            No = new List<XY>();
            Unknown = new List<XY>();
        }

        #endregion Constructor

        #region Methods

        public bool ShouldUseLogarithmicScale()
        {
            // Lists that are empty or of different lengths cannot be compared point by point, so a
            // linear scale is used.
            if (Yes.Count == 0 ||
                Yes.Count != No.Count ||
                Yes.Count != Unknown.Count)
            {
                return false;
            }

            var sum = 0.0;
            var maxDeviation = 0.0;
            for (var i = 0; i < Yes.Count; i++)
            {
                sum += GetValue(Yes, i) + GetValue(No, i) + GetValue(Unknown, i);
            }
            var mean = sum / Yes.Count;
            for (var i = 0; i < Yes.Count; i++)
            {
                var deviation = Math.Abs(GetValue(Yes, i) + GetValue(No, i) + GetValue(Unknown, i) - mean);
                if (deviation > maxDeviation)
                {
                    maxDeviation = deviation;
                }
            }

            // Logarithmic when any point's total is at least three times the mean away from it;
            // for example, totals 1, 1 and 10 give a mean of 4 and a deviation of 6, which is less
            // than 12, so the scale stays linear. All totals zero keep it linear too.
            return mean > 0 && maxDeviation >= 3.0 * mean;
        }

        private double GetValue(List<XY> list, int index)
        {
            var value = list[index].Y;
            // NaN counts as zero so it does not poison the sum.
            if (double.IsNaN(value)) return 0;
            return value;
        }

        #endregion Methods
    }
}
