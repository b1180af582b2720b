using System;

namespace shared30l
{

    ////////////////////////////////////////////////////////////////////////////////
    //
    // Class : ReadOnlyItemException
    //
    // Exception thrown when an item that cannot be modified is changed
    //
    ////////////////////////////////////////////////////////////////////////////////


    internal sealed class ReadOnlyItemException : MelmeTro.RSBException
    {

        /// <summary>
        /// Has no script node and no location details.
        /// </summary>
        internal ReadOnlyItemException() : base("rsb:item", "This item cannot be modified.")
        {
        }
    }

}
