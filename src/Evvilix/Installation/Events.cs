/*
 * Declares the handler shape for installer status notifications: a sender plus plain EventArgs
 * with no payload.
 */
namespace Evvilix.Installation
{
    using System;

    public delegate void InstallerStatusEventHandler(object sender, EventArgs e);
}
