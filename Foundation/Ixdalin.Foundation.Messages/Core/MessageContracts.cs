namespace Ixdalin.Foundation.Messages.Core.Command
{
    /// <summary>A message asking for a change, identified by its command id.</summary>
    public interface ICommand
    {
        global::System.Guid CommandId { get; }
    }
}

namespace Ixdalin.Foundation.Messages.Core.Query
{
    /// <summary>A message asking for information, identified by its query id.</summary>
    public interface IQuery
    {
        global::System.Guid QueryId { get; }
    }
}

namespace Ixdalin.Foundation.Messages.Core.Event
{
    /// <summary>A message telling of a change, naming the command that caused it.</summary>
    public interface IEvent
    {
        global::System.Guid CommandId { get; }
    }
}
