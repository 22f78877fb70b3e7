using System;

namespace Privobex.Agents
{
    /// <summary>
    /// Data is the text of one line without its line terminator.
    /// </summary>
    [Serializable]
    public sealed class ProcessDataReceivedEventArgs : EventArgs
    {
        public ProcessDataReceivedEventArgs(string data)
        {
            this.Data = data;
        }

        public string Data { get; }
    }
}
