/*
 * Defines an attribute, allowed on any target, that stores one display name passed to its
 * constructor.
 */
using System;
using System.Linq;

namespace Daldatra.Shared.Primitives.Attributes
{
    [AttributeUsage(AttributeTargets.All)]
    public class DisplayNameAttribute : Attribute
    {
        public string Name { get; private set; }
        public DisplayNameAttribute(string name)
        {
            Name = name;
        }
    }

}
