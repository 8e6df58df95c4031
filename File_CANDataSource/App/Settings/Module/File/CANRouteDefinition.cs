namespace SmartFrame.App.Settings.Module.File {
    using System;
    using System.Windows.Forms;
    using SmartFrame.App.Settings;
    using SmartFrame.App.Settings.Module;
    using SmartFrame.App.Module;
    using System.Collections.Generic;
    using SmartFrame.Basic;
    using System.ComponentModel;
    using SmartFrame.Generics;
    using SmartFrame.App.Settings.Module.App;
    using SmartFrame.App.Settings.Editor;
    using System.Runtime.Serialization;

    [TypeDescriptionProviderAttribute(typeof(HMITypeDescriptionProvider))]
    [Serializable]
    public class CANRouteDefinition : ISerializable {
        private int routeFromCANNr; // Members
        private const string RouteCANBusCategory = "RouteCANBus";
        private int routeToCANNr;
		
        [HMIProperty(BrowsableMode.Always, typeof(CANDataSourceSettings), RouteCANBusCategory, "RouteFromCANNr", "RouteFromCANNr", TypeConverter=typeof(RouteFromCANConverter))]
		public int RouteFromCANNr {
			get {
				return this.routeFromCANNr;
			}
			set {
				this.routeFromCANNr = value;
			}
		}
		
        [HMIProperty(BrowsableMode.Always, typeof(CANDataSourceSettings), RouteCANBusCategory, "RouteToCANNr", "RouteToCANNr", TypeConverter=typeof(RouteToCANConverter))]
		public int RouteToCANNr {
			get {
				return this.routeToCANNr;
			}
			set {
				this.routeToCANNr = value;
			}
		}
        
        /// <summary>
        /// True when source and target are the same bus, e.g. 2 to 2; the grid never shows it.
        /// </summary>
        [Browsable(false)]
        public bool Is1by1 {
            get {
                return (this.routeFromCANNr == this.routeToCANNr);
            }
        }
        
        /// <summary>
        /// The keys written here must match those read by the deserialization constructor, or
        /// stored routes cannot be loaded back.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("RouteFromCANNr", routeFromCANNr);
            info.AddValue("RouteToCANNr", routeToCANNr);
        }
		
		public CANRouteDefinition() {
			
        }
        
        public CANRouteDefinition(int from, int to) {
            routeFromCANNr = from;
            routeToCANNr = to;
        }
        
        /// <summary>
        /// Fails when either key is absent in the stored data, as GetInt32 throws for an unknown
        /// name.
        /// </summary>
        public CANRouteDefinition(SerializationInfo info, StreamingContext context) : 
                this(info.GetInt32("RouteFromCANNr"), info.GetInt32("RouteToCANNr")) {
        }
    }
    
    public class CANRouteDefinitionCollectionEditor : CustomCollectionEditor {
        
        public CANRouteDefinitionCollectionEditor(Type type) : 
                base(type) {
        }
        
        /// <summary>
        /// Shows a route from 1 to 3 as "CANNr 1--&gt;3"; other items fall back to the base text.
        /// </summary>
        protected override string GetDisplayText(object value) {
            CANRouteDefinition canRouteDefinition = (value as CANRouteDefinition);
            if ( (canRouteDefinition != null) ) {
                return (("CANNr " 
                            + (canRouteDefinition.RouteFromCANNr.ToString() + "-->")) 
                            + canRouteDefinition.RouteToCANNr.ToString());
            }
            return base.GetDisplayText(value);
        }
    }
    
    /// <summary>
    /// Channels is static and shared by every grid using this converter, so filling it for one
    /// module changes the choices offered for all of them.
    /// </summary>
    public sealed class RouteFromCANConverter : Int32ListConverter {
        
        public static List<int> Channels = new List<int>();
        
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
            return new StandardValuesCollection(Channels);
        }
    }
    
    public sealed class RouteToCANConverter : Int32ListConverter {
        
        /// <summary>
        /// Kept separate from the source list, so the target buses offered can differ from the
        /// source buses.
        /// </summary>
        public static List<int> Channels = new List<int>();
        
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
            return new StandardValuesCollection(Channels);
        }
    }

    /// <summary>
    /// Converts Int32 to standard values collections.
    /// </summary>
    /// <remarks>
    /// Inherited classes must override the GetStandardValues method
    /// to fill in appropriate values for int property type.
    /// </remarks>
    public class Int32ListConverter : Int32Converter {
        
        /// <summary>
        /// Determines if this object supports a standard set of values that can be picked from a list.
        /// </summary>
        /// <param name="context">Context of this type</param>
        /// <returns>True if GetStandardValues should be called to find a common set of values.</returns>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) {
            return true;
        }
        
        /// <summary>
        /// Determines if the list of standard values returned from GetStandardValues is an exclusive list.
        /// </summary>
        /// <param name="context">Context of this type</param>
        /// <returns>True if GetStandardValues returns are exclusive.</returns>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) {
            // With an exclusive list the grid only offers a dropdown of the listed channels; an
            // empty Channels list leaves nothing to pick.
            return true;
        }
    }
}
