/*
 * A label style that takes its font size from the application's RegularFontSize resource when it
 * is created.
 */
using ScottPlot;
using System;
using System.Windows;

namespace Cybevel.Core.ScottPlot
{
    internal class CybevelLabelStyle : LabelStyle
    {
        public CybevelLabelStyle()
        {
            FontSize = Convert.ToSingle(Application.Current.Resources["RegularFontSize"]);
        }
    }
}
