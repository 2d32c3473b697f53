using System.Runtime.Serialization;

namespace Obbezo.WM.Models.Classes;

// An exception which won't be logged by external logging.
[Serializable]
[DataContract]
public class DontLogWithAppCenterException : Exception
{
    /// <summary>
    /// Same contract as ExceptionNoExternalLogging; the type itself is the marker that tells the
    /// logging path to skip it.
    /// </summary>
    public DontLogWithAppCenterException() : base("")
    {
    }

    public DontLogWithAppCenterException(string message) : base(message)
    {
    }

    public DontLogWithAppCenterException(string Message, Exception innerException)
        : base(Message, innerException)
    { }

    // Constructor used by .net to create from serialized data.
    protected DontLogWithAppCenterException(SerializationInfo info, StreamingContext context) :
                base(info, context)
    {
    }
}
