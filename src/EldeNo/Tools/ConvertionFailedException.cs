/*
 * Exception type with only a parameterless constructor and no message.
 */
using System;

namespace EldeNo.Tools
{
    public class ConvertionFailedException:Exception
    {
        public ConvertionFailedException()
        {
        }
    
    }
}
