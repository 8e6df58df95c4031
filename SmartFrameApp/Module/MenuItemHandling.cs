/*
 * Describes where a module's command sits in the menus and who may use it.
 */
using SmartFrame.App.Settings.Module.App;

namespace SmartFrame.App.Module
{
    public class MenuItemHandling
    {
        /// <summary>
        /// Each instance starts with its own default access control, which the four-argument
        /// constructor replaces.
        /// </summary>
        public SFPropertyAccessControlAttribute AccessControlAttribute { get; set; } = new SFPropertyAccessControlAttribute();

        public MenuSwitch Menu { get; set; }

        public MenuSwitch SubMenu { get; set; }

        public int Index { get; set; }

        public MenuItemHandling(MenuSwitch menu, MenuSwitch subMenu, int index)
        {
            this.Menu = menu;
            this.SubMenu = subMenu;
            this.Index = index;
        }

        /// <summary>
        /// Without an index, position 0 is used.
        /// </summary>
        public MenuItemHandling(MenuSwitch menu, MenuSwitch subMenu) : this(menu, subMenu, 0)
        {
        }

        /// <summary>
        /// The MenuSwitchOpen value is used as the index through its integer value.
        /// </summary>
        public MenuItemHandling(MenuSwitch menu, MenuSwitch subMenu, MenuSwitchOpen open) : this(menu, subMenu, (int)open)
        {
        }

        public MenuItemHandling(MenuSwitch menu, MenuSwitch subMenu, int index, SFPropertyAccessControlAttribute accessControlAttribute) : this(menu, subMenu, index)
        {
            this.AccessControlAttribute = accessControlAttribute;
        }
    }
}
