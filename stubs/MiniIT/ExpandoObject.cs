// Stand-in for MiniIT.ExpandoObject (the message-server client's reply object): named values.
namespace MiniIT
{
    public class ExpandoObject : CyroNor.ExpandoObject { }
}
