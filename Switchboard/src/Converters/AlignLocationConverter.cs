/*
 * Turns a tree node into a left margin of 20 units per level of ancestry, found by walking the
 * node's Parents property upward through reflection. Any value that is not an ITreeNode gets a
 * zero Thickness.
 */
using Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;

namespace Switchboard.Converters;

public class AlignLocationConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        Thickness result = new Thickness();

        if ((value as ITreeNode) != null)
        {
            var parentscount = CountParents(value as ITreeNode, 0);
            // Example: a node whose single parent itself has one root parent counts 2, giving Left
            // = 40.
            result.Left = parentscount * 20;
        }

        return result;
    }

    private int CountParents(ITreeNode node, int startCount)
    {
        var properties = node.GetType().GetProperties();
        if (properties.Any())
        {
            // Looked up by name at run time, so a node type without a public Parents property
            // counts as having no ancestors.
            var foundproperty = properties.FirstOrDefault(p => p.Name == "Parents");

            if (foundproperty != null)
            {
                var parents = foundproperty.GetValue(node);
                if (parents != null && parents is IEnumerable<ITreeNode>)
                {
                    if (((parents) as IEnumerable<ITreeNode>).Any())
                    {
                        // With exactly one parent the walk continues upward; with several parents
                        // it counts that one level and stops.
                        if (((parents) as IEnumerable<ITreeNode>).Count() == 1)
                        {
                            startCount++;
                            var parent = ((parents) as IEnumerable<ITreeNode>).First();
                            return CountParents(parent, startCount);
                        }
                        else
                            startCount++;
                    }
                }
            }
        }
        return startCount;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
