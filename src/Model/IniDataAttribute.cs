/*
 * Marks a property as mirroring one key in one INI section. NMBase reads every marked property,
 * but writes back only those with CanEdit set.
 */
using System;

namespace ConfigEditor.Model
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = false)]
    public class IniDataAttribute : Attribute
    {
        public IniDataAttribute(string section) {
            this.Section = section;
        }
        public string Section { get; set; }
        public string Key { get; set; }

        public bool CanEdit { get; set; }
    }
}
