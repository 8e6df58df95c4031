/*
 * Event arguments carrying a single key, set once by the constructor.
 */
using System;

namespace SmartFrame.Basic
{
    public class ObjectRemovedEventArgs<KeyType> : EventArgs
    {
        public KeyType Key { get; private set; }
        public ObjectRemovedEventArgs(KeyType key)
        {
            Key = key;
        }
    }

}
