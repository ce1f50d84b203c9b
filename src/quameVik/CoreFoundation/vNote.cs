/*
 * Holds a note item; when the text is parsed, escaped "\n" sequences and line feeds are turned
 * into '\r'. The second public constructor also adds the note to a card's Items.
 */
using System;
using System.Collections.Generic;
namespace quameVik.CoreFoundation
{
    public class vNote : vItem
    {
        internal vNote(string name, string parameters, string value, bool isCustom, Dictionary<string, string> dictExtend) : base(name, parameters, value, isCustom, dictExtend)
        {
            this.ResolveValue(value);
        }
        public vNote(string value, vCard vcf) : this(value)
        {
            vcf.Items.Add(this);
        }
        private void ResolveValue(string v)
        {
            this.mValue = this.mValue.Replace("\\n", "\r").Replace("\n", "\r");
        }
    }
}
