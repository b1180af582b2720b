using System;

namespace MelmeTro
{
    /// <summary>
    /// The event argument the get raised when rsb:link is clicked.
    /// </summary>
    public class RSBPanelEventArgs : EventArgs
    {
        /// <summary>
        /// Both values are set once in the constructor and exposed read-only. They are kept as
        /// given, including null.
        /// </summary>
        private string _m_CommandName;
        private string _m_CommandValue;

        /// <summary>
        /// Initialize a new instance of the RSBPanelEventArgs class.
        /// </summary>
        /// <param name="CommandName">The command name to trigger.</param>
        /// <param name="CommandValue">The value for the command.</param>
        public RSBPanelEventArgs(string CommandName, string CommandValue)
        {
            _m_CommandName = CommandName;
            _m_CommandValue = CommandValue;
        }
        
        /// <summary>
        /// Retrieves the name of the command to be performed,
        /// if using strings.
        /// </summary>
        public string CommandName
        {
            get { return _m_CommandName; }
        }

        /// <summary>
        /// Retrieves the value of the command to be performed,
        /// if using strings.
        /// </summary>
        public string CommandValue
        {
            get { return _m_CommandValue; }
        }
    }
}
