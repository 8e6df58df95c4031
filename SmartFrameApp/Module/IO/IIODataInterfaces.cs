/*
 * Modules that build and expose a settable list of DataIO interfaces.
 */
using System.Collections.Generic;

namespace SmartFrame.App.Module.IO
{
    public interface IIODataInterfaces
    {
        void CreateDataInterfaces();
        List<DataIO> DataInterfaces { get; set; }
    }
}
