/*
 * Copies a core Fault's id and message into the message-form Fault.
 */
namespace Ixdalin.Foundation.Messages.Protobuf.Utilities
{
    public static class ProtobufConverters
    {
        public static Fault ToProtobuf(this Ixdalin.Foundation.Core.Fault fault)
            => new Fault { Id = fault.Id, Message = fault.Message };
    }
}
