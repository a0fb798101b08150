using System;

namespace Assets.Scripts.Tools.FileProcessing
{
    /// <summary>
    /// A world file is missing or damaged and cannot be read.
    /// </summary>
    public class FileProcessorException : Exception
    {
        public FileProcessorException(string message) : base(message)
        {
        }

        public FileProcessorException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
