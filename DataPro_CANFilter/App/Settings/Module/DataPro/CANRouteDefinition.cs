/*
 * Describes one routing rule that copies messages from one CAN number to another, edited as a list
 * entry in the router settings. It serializes itself through ISerializable: GetObjectData writes
 * both numbers under fixed keys, and a private constructor reads them back.
 */
using SmartFrame.Basic;
using System;
using System.Runtime.Serialization;

namespace SmartFrame.App.Settings.Module.DataPro
{
    [Serializable]
    [System.ComponentModel.TypeDescriptionProvider(typeof(HMITypeDescriptionProvider))]
    public sealed class CANRouteDefinition : ISerializable
    {
        private int routeFromCANNr;
        private const string RouteCANBusCategory = "RouteCANBus";

        [HMIProperty(BrowsableMode.Always, typeof(CANFilterSettings), RouteCANBusCategory, "RouteFromCANNr", "RouteFromCANNr")]
        public int RouteFromCANNr
        {
            get
            {
                return this.routeFromCANNr;
            }
            set
            {
                this.routeFromCANNr = value;
            }
        }

        private int routeToCANNr;

        [HMIProperty(BrowsableMode.Always, typeof(CANFilterSettings), RouteCANBusCategory, "RouteToCANNr", "RouteToCANNr")]
        public int RouteToCANNr
        {
            get
            {
                return this.routeToCANNr;
            }
            set
            {
                this.routeToCANNr = value;
            }
        }

        /// <summary>
        /// Both numbers start at 0 until they are set.
        /// </summary>
        public CANRouteDefinition()
        {
        }

        #region serialization

        /// <summary>
        /// The keys written here must match those read in the deserialization constructor, or
        /// GetInt32 throws on restore.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("RouteFromCANNr", this.routeFromCANNr);
            info.AddValue("RouteToCANNr", this.routeToCANNr);
        }

        /// <summary>
        /// Called by the serialization formatter to restore both numbers.
        /// </summary>
        private CANRouteDefinition(SerializationInfo info, StreamingContext context)
        {
            this.routeFromCANNr = info.GetInt32("RouteFromCANNr");
            this.routeToCANNr = info.GetInt32("RouteToCANNr");
        }
        #endregion
    }
}
