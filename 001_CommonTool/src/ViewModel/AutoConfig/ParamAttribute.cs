using System;
using System.Windows.Media;

namespace CommonTool.ViewModel.AutoConfig
{
    /// <summary>
    /// Marks a field or property to be shown by ParamGroupViewModel. Derive from it to tell the
    /// parameters of one object type apart from another's.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ParamAttribute : Attribute
    {
        public string GroupName { get; set; }
        /// <summary>
        /// Null shows the member's own name.
        /// </summary>
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Editable { get; set; } = true;
        /// <summary>
        /// The member is an object whose own marked members are listed in its place.
        /// </summary>
        public bool IsNested { get; set; }
        public bool Visible { get; set; } = true;
        public double FontSize { get; set; } = 12;
        public Brush Foreground { get; set; } = Brushes.Black;
        public Brush Background { get; set; } = Brushes.White;
    }
}
