using System;

namespace ObreRel.Model
{
    /// <summary>
    /// One row of the side menu: its text, icon file and the page it opens.
    /// </summary>
    public class MenuList
    {
        public string Title { get; set; }
        public string Icon { get; set; }
        public Type TargetType { get; set; }
    }
}
