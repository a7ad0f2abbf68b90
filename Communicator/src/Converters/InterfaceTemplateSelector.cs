/*
 * Chooses a DataTemplate by the item's runtime type first and then by each interface it
 * implements. It takes the first implicit template found in the container's resources.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Communicator.Converters
{
    public sealed class InterfaceTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement cont = container as FrameworkElement;
            if (item == null || cont == null) return base.SelectTemplate(item, container);

            // The concrete type comes first, so its template wins over an interface template, and
            // interface order follows GetInterfaces. With no match, a null item or a container
            // that is not a FrameworkElement, the base selector decides.
            var type = item.GetType();
            var viewModelType = Enumerable.Repeat(type, 1).Concat(type.GetInterfaces());
            return viewModelType
                .Select(t => new DataTemplateKey(t))
                .Select(cont.TryFindResource)
                .OfType<DataTemplate>()
                .FirstOrDefault() ??
                      base.SelectTemplate(item, container);
        }
    }
}
