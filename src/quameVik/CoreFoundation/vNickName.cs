/*
 * Represents a nickname item; it adds no behaviour beyond the base item.
 */
using System.Collections.Generic;
namespace quameVik.CoreFoundation
{
    public class vNickName : vItem
    {
        internal vNickName(string name, string parameters, string value, bool isCustom, Dictionary<string, string> dictExtend) : base(name, parameters, value, isCustom, dictExtend)
        {
        }
    }
}
