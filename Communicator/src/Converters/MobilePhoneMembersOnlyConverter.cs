/*
 * Filters a tree of groups, contacts and phone numbers down to the top-level nodes that hold at
 * least one mobile number somewhere below them. Values that are not a tree-node sequence pass
 * through unchanged, and null stays null.
 */
using Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Communicator.Converters
{
    class MobilePhoneMembersOnlyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                if (value is IEnumerable<Models.ITreeNode>)
                {
                    // Where is lazy, so the mobile check runs each time the result is enumerated,
                    // not here.
                    return (value as IEnumerable<Models.ITreeNode>).Where(t => TreeContainsMobile(t));
                }
                else
                    return value;
            }
            else
                return null;
        }

        private bool TreeContainsMobile(ITreeNode node)
        {
            bool valid = false;

            // Group nodes are searched by reading their Members property through reflection and
            // recursing into each member. A node of any other type than the three handled here
            // yields false.
            if (node.Type == SettingType.AbstractTreeNodeCollection)
            {
                foreach (ITreeNode n in (node.GetType().GetProperty("Members").GetValue(node) as IEnumerable<ITreeNode>))
                {
                    // The loop does not stop at the first match, and valid only ever turns from
                    // false to true. Example: members with mobile results false, true, false leave
                    // valid true.
                    valid = TreeContainsMobile(n) ? true : valid;
                }
            }
            else if (node.Type == SettingType.ContactNode)
            {
                valid = (node as Models.IContactNode).Phones.Any(p => p.IsMobile) ? true : valid;
            }
            else if (node.Type == SettingType.PhoneNumber)
            {
                valid = (node as Models.IPhoneItem).IsMobile ? true : valid;
            }

            return valid;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }
}
