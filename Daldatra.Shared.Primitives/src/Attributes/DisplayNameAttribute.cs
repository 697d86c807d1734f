using System;
using System.Linq;

namespace Daldatra.Shared.Primitives.Attributes
{
    [AttributeUsage(AttributeTargets.All)]
    public class DisplayNameAttribute : Attribute
    {
        public string Name { get; private set; }
        /// <summary>
        /// Only this constructor sets Name, and it stores the value unchanged.
        /// </summary>
        public DisplayNameAttribute(string name)
        {
            Name = name;
        }
    }

}
