/*
 * A contract for objects that render themselves as a JSON string.
 */
using System;

namespace SmartFrame.Basic
{
    public interface JSONObjectifc
    {
        String ToJSON();

    }
}
