/*
 * An event argument with no data, passed by CustomActionBarDrawerToggle when its drawer opens or
 * closes.
 */
using System;

namespace com.lorvetec.app
{
    public class ActionBarDrawerEventArgs : EventArgs
    {
    }
}
