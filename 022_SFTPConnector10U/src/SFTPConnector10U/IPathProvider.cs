/*
 * Declares a getter for banner lines as a string array and an availability check.
 */
using System;
namespace SFTPConnector10U {
    public interface IPathProvider
    {

        string[] GetBanner();

        Boolean IsAvailable();
    }
}
