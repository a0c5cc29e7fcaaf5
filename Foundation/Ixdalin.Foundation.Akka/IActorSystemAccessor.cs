using Akka.Actor;

namespace Ixdalin.Foundation.Akka
{
    /// <summary>Gives the running actor system to those that are built before it starts.</summary>
    public interface IActorSystemAccessor
    {
        ActorSystem ActorSystem { get; }
    }
}
