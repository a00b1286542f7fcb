/*
 * Exposes an integer DataValue and raises DataValueChanged when it changes.
 */
using System;

namespace BlasterPlus
{
    public interface CyIValueReflector
    {
        int DataValue
        {
            get;
            set;
        }

        event EventHandler DataValueChanged;
    }
}
