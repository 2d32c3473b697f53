namespace Obbezo.WM.Models.Classes.Messaging;

/// <summary>
/// Base class for all messages
/// </summary>
public abstract class Message
{
    public object MessageParameter { get; set; }

    /// <summary>
    /// The parameter is stored exactly as given; null is not rejected here.
    /// </summary>
    public Message(object messageParameter)
    {
        MessageParameter = messageParameter;
    }
}
