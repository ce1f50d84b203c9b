/*
 * Represents an email item; it adds no behaviour beyond the base item.
 */
using System.Collections.Generic;
namespace quameVik.CoreFoundation
{
    public class vEmail : vItem
    {
        internal vEmail(string name, string parameters, string value, bool isCustom, Dictionary<string, string> dictExtend) : base(name, parameters, value, isCustom, dictExtend)
        {
        }
    }
}
