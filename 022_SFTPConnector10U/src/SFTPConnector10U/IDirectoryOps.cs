/*
 * Declares four ways to pass string inputs in: by position, by name, as a named array of values,
 * or as a named header.
 */
using System;
namespace SFTPConnector10U {
    public interface IDirectoryOps
    {

        void SetIndexedInput(int index, String value);
        
        void SetInputValue(string name, String value);
        
        void SetInputValues(String name, String[] values);
        
        void SetHeaderInput(String name, String value);
    }
}
