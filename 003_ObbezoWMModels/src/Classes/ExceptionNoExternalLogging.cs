using System.Runtime.Serialization;

namespace Obbezo.WM.Models.Classes;

// An exception which won't be logged by external logging.
[Serializable]
[DataContract]
public class ExceptionNoExternalLogging : Exception
{
    /// <summary>
    /// Throw this for expected failures; only the type is checked to suppress external logging, so
    /// the message is still shown locally.
    /// </summary>
    public ExceptionNoExternalLogging() : base("")
    {
    }

    public ExceptionNoExternalLogging(string message) : base(message)
    {
    }

    public ExceptionNoExternalLogging(string Message, Exception innerException)
        : base(Message, innerException)
    { }

    // Constructor used by .net to create from serialized data.
    protected ExceptionNoExternalLogging(SerializationInfo info, StreamingContext context) :
                base(info, context)
    {
    }
}
