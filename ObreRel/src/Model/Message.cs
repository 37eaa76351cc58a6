/*
 * An empty type: Message declares no members and carries no data.
 */
namespace ObreRel.Model
{
    public class Message
    {
    }
}
