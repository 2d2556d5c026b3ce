using System;

namespace Zentevik.EvvaVex.Private.Interfaces.Utilities.IO
{
    /// <summary>
    /// Called when a fast (background) load has finished; sender is the object that was loaded and
    /// userState what the caller gave when setting up the load.
    /// </summary>
    public delegate void FastLoadCallBack(object sender, object userState);
}
