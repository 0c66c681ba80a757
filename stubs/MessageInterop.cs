// Stand-in for the pipeline host's message interop types: only the members that the components
// call, and the plain message classes that the host hands in.
namespace Microsoft.BizTalk.Message.Interop
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    public interface IBaseMessage
    {
        IBaseMessagePart BodyPart { get; }
        IBaseMessageContext Context { get; }
    }

    public interface IBaseMessagePart
    {
        Stream GetOriginalDataStream();
        Stream Data { get; set; }
    }

    public interface IBaseMessageContext
    {
        void Promote(string name, string ns, object value);
    }

    /// <summary>
    /// A message as the host hands it in: a body part over the given stream and an empty context.
    /// </summary>
    public class Message : IBaseMessage
    {
        public Message(Stream body)
        {
            BodyPart = new MessagePart(body);
        }

        public IBaseMessagePart BodyPart { get; }
        public IBaseMessageContext Context { get; } = new MessageContext();
    }

    public class MessagePart : IBaseMessagePart
    {
        public MessagePart(Stream data)
        {
            Data = data;
        }

        public Stream GetOriginalDataStream()
        {
            return Data;
        }

        public Stream Data { get; set; }
    }

    /// <summary>
    /// Keeps each promoted property under its name and namespace, so that the host reads it back.
    /// </summary>
    public class MessageContext : Dictionary<(string Name, string Namespace), object>, IBaseMessageContext
    {
        public void Promote(string name, string ns, object value)
        {
            this[(name, ns)] = value;
        }
    }
}
