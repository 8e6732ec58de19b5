/*
 * Immutable pairing of a numeric error code with a message, both set only by the constructor.
 */
using TorviNex.Logger;

public class CMSError
{
    public CMSError (int code, string message)
    {
        Code = code;
        Message = message;
    }


    public int Code { get; private set; }
    public string Message { get; private set; }
}
