/*
 * Runs each stage on in-memory messages the way the example host does, and checks what it hands
 * back. Every stage returns the very instance it was given, with its body stream emptied. The
 * assembler and disassemblers also promote a message type and a schema name: under the
 * system-properties namespace for Assembler, and under NameSpace for both disassemblers. They
 * release queued messages first in, first out, ending with null.
 */
using CustomLibraries.CustomPipelineComponent;
using Microsoft.BizTalk.Component.Interop;
using Microsoft.BizTalk.Message.Interop;
using Xunit;

namespace CustomLibraries.Tests
{
    /// <summary>
    /// Each stage run on messages of the stand-in's, as the host's runtime runs it.
    /// </summary>
    public class StageTests
    {
        const string SystemProperties = "http://schemas.microsoft.com/BizTalk/2003/system-properties";
        /// <summary>
        /// One context serves every call, and no check here depends on its contents.
        /// </summary>
        readonly PipelineContext pContext = new PipelineContext();

        static Message NewMessage(string body)
        {
            return new Message(new MemoryStream(System.Text.Encoding.ASCII.GetBytes(body)));
        }

        static void AssertEmptiedAndPromoted(IBaseMessage expected, IBaseMessage actual, string ns)
        {
            Assert.Same(expected, actual);
            // Length 0 must hold whatever the input was, here three ASCII bytes for one or two.
            Assert.Equal(0, actual.BodyPart.Data.Length);
            var context = (MessageContext)actual.Context;
            Assert.Equal("Namespace#Root", context[("MessageType", ns)]);
            Assert.Equal("SchemaAssebly full name", context[("SchemaStrongName", ns)]);
        }

        [Theory]
        [InlineData(typeof(Decoder))]
        [InlineData(typeof(Encoder))]
        public void ExecuteGivesTheSameMessageWithAnEmptyBody(Type type)
        {
            var component = (Microsoft.BizTalk.Component.Interop.IComponent)Activator.CreateInstance(type);
            var msg = NewMessage("<Root>text</Root>");

            IBaseMessage outMsg = component.Execute(pContext, msg);

            Assert.Same(msg, outMsg);
            Assert.Equal(0, outMsg.BodyPart.Data.Length);
            // Position 0 as well as length 0 means a reader gets an empty body without rewinding.
            Assert.Equal(0, outMsg.BodyPart.Data.Position);
        }

        [Theory]
        [InlineData(typeof(Disassembler))]
        [InlineData(typeof(CustomPipelineDisassembler.Disassembler))]
        public void GetNextHandsOnTheDisassembledMessagesInArrivalOrder(Type type)
        {
            var disassembler = (IDisassemblerComponent)Activator.CreateInstance(type);
            var first = NewMessage("one");
            var second = NewMessage("two");

            // Both messages are disassembled before any GetNext, so the component must queue them.
            // The third GetNext finds the queue empty and gives null.
            disassembler.Disassemble(pContext, first);
            disassembler.Disassemble(pContext, second);

            AssertEmptiedAndPromoted(first, disassembler.GetNext(pContext), "NameSpace");
            AssertEmptiedAndPromoted(second, disassembler.GetNext(pContext), "NameSpace");
            Assert.Null(disassembler.GetNext(pContext));
        }

        [Fact]
        public void AssembleHandsOnTheAddedMessagesInOrder()
        {
            var assembler = new Assembler();
            var first = NewMessage("one");
            var second = NewMessage("two");

            assembler.AddDocument(pContext, first);
            assembler.AddDocument(pContext, second);

            AssertEmptiedAndPromoted(first, assembler.Assemble(pContext), SystemProperties);
            AssertEmptiedAndPromoted(second, assembler.Assemble(pContext), SystemProperties);
            Assert.Null(assembler.Assemble(pContext));
        }

        [Fact]
        public void AssembleAndGetNextGiveNullWithNothingQueued()
        {
            // Fresh instances with nothing added or disassembled must give null at once rather
            // than throw.
            Assert.Null(new Assembler().Assemble(pContext));
            Assert.Null(new Disassembler().GetNext(pContext));
        }
    }
}
