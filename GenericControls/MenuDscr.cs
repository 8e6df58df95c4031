/*
 * Describes a menu entry as a tuple of page type, text, level and toolbar flag; the three-argument
 * constructor leaves the page type null.
 */
using System;

namespace SmartFrame.WPF.Controls;

public class MenuDscr : Tuple<Type, string, int, bool>
{
    public MenuDscr(Type pageType, string text, int level, bool isToolbarItem) : base(pageType, text, level, isToolbarItem) { }
    public MenuDscr(string text, int level, bool isToolbarItem) : base(null, text, level, isToolbarItem) { }
}
