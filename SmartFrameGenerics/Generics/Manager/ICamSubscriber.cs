using System.Collections.Generic;

namespace SmartFrame.Generics.Manager
{
    public interface ICamSubscriber
    {
        /// <summary>
        /// The master argument names the subscriber that starts the change, so it can be passed on
        /// to others.
        /// </summary>
        bool AddCamera(ICamSubscriber master, ICamItem camData);       // ValuesChanged=true, KeyOrderChanged = true
        bool RemoveCamera(ICamSubscriber master, int key);            // ValuesChanged=true, KeyOrderChanged = true
        /// <summary>
        /// fields lists the changed values; whether the key order changes depends on them.
        /// </summary>
        bool UpdateCamera(ICamSubscriber master, ICamItem camData, params string[] fields);   // ValuesChanged=true, KeyOrderChanged(fields)


        // Updates the index order rendering to be in the correct order (you may only see a single keys[0] item)

        bool SetIndex(ICamSubscriber master, List<int> keyOrder, int singleMode);  //ValuesChanged,KeyOrderChanged
    }
}
