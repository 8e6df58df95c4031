/*
 * Collection editor for route lists that labels each entry by its source and target CAN numbers.
 */
using SmartFrame.App.Settings.Editor;
using System;


namespace SmartFrame.App.Settings.Module.DataPro
{
    public class CANRouteDefinitionCollectionEditor : CustomCollectionEditor
    {
        public CANRouteDefinitionCollectionEditor(Type type)
            : base(type)
        {
        }

        protected override string GetDisplayText(object value)
        {
            CANRouteDefinition routeDefinition = value as CANRouteDefinition;
            if (routeDefinition != null)
                return "CANNr " + routeDefinition.RouteFromCANNr.ToString() + "-->" + routeDefinition.RouteToCANNr.ToString();
            return base.GetDisplayText(value);
        }
    }
}
