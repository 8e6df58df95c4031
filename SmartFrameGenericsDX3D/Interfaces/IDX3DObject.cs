using System;

namespace SmartFrame.Generic.Interfaces
{
    /// <summary>   Values that represent DX3DLayers.   </summary>
    public enum DX3DLayers
    {
        /// <summary>   An enum constant representing the base option.   </summary>
        Base,
        /// <summary>   An enum constant representing the selected option.   </summary>
        Selected,
        // Layers the TMEM configurator draws on, below MaxLayer so they are rendered.
        VisualLayer1,
        VisualLayer2,
        VisualLayer3,
        OverObjects,
        /// <summary>   An enum constant representing the maximum layer option.   </summary>
        MaxLayer,
    }

    /// <summary>   Interface for DX3D object.   </summary>
    [Obsolete("Use definitions from SmartFrame.Generic.Interfaces.DX3D")]
    public interface IDX3DObject:IDisposable
    {
        /// <summary>   Gets the matrix.   </summary>
        Microsoft.DirectX.Matrix matrix 
        {
             get;
        }
        /// <summary>   Gets the layer.   </summary>
        DX3DLayers layer 
        {
             get;
        }
    }
}
