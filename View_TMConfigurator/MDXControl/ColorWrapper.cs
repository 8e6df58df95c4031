/*
 * Boxes a Color in a shared mutable object, so lines holding one instance recolor together.
 */
using System.Drawing;

namespace SmartFrame.Modules.View.TMConfigurator.MDXControl
{
    public class ColorWrapper
    {
        public ColorWrapper(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }
}
