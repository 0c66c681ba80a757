/*
 * Disassembles an incoming message into a single outgoing message whose body is a zero-length
 * in-memory stream. Disassemble swaps the body part's data for a stream built from an empty
 * string, promotes MessageType and SchemaStrongName with fixed literals, and enqueues the message.
 * GetNext then returns queued messages one per call until it yields null. The queue and msgPart
 * are instance state shared across those calls. Load and Save persist a single TextProperty
 * string.
 */
namespace CustomLibraries.CustomPipelineComponent
{
    using System;
	using System.Text;
	using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Collections;
    using System.Runtime.InteropServices;
	using System.ComponentModel;
    using Microsoft.BizTalk.Message.Interop;
	using Microsoft.BizTalk.Component.Interop;
	
	[ComponentCategory(CategoryTypes.CATID_PipelineComponent)]
	[ComponentCategory(CategoryTypes.CATID_DisassemblingParser)]
    [System.Runtime.InteropServices.Guid("25984614-BCFD-4c47-82FC-4A2300B76438")]

    public class Disassembler :IBaseComponent,IPersistPropertyBag,IComponentUI,IDisassemblerComponent
    {
        
        IBaseMessagePart msgPart = null;
        /// <summary>
        /// Holds messages produced by Disassemble until GetNext dequeues them. It is first in first
        /// out and lives as long as the component instance.
        /// </summary>
        System.Collections.Queue qOutputMsgs = new System.Collections.Queue();
        private String textProperty = String.Empty;

        #region IBaseComponent Members

        public string Description
        {
            get
            {
                return "TestDisassembler";
            }
        }
        public string Name
        {
            get
            {
                return "Test Disassembler";
            }
        }
        public string Version
        {
            get
            {
                return "1.0.0.0";
            }
        }
        #endregion

        #region IPersistPropertyBag Members
        public void GetClassID(out Guid classID)
        {
            classID = new Guid("25984614-BCFD-4c47-82FC-4A2300B76438");

        }

        public void InitNew()
        {
        }

        public void Load(IPropertyBag propertyBag, int errorLog)
        {
            // A property that cannot be read comes back null and leaves textProperty as it was. A
            // non-string value would make the cast throw InvalidCastException.
            object val = this.ReadPropertyBag(propertyBag, "TextProperty");
            if ((val != null))
            {
                this.textProperty = ((string)(val));
            }
        }
        #endregion

        #region IPersistPropertyBag members
        /// <summary>
        /// Saves under "TextProperty", the name that Load reads.
        /// </summary>
        public void Save(IPropertyBag propertyBag, bool clearDirty, bool saveAllProperties)
        {
            object val = this.textProperty;
            propertyBag.Write("TextProperty", ref val);
        }

        #endregion

        #region IComponentUI members
        public IntPtr Icon
        {
            get
            {
                return System.IntPtr.Zero;
            }
        }

        public IEnumerator Validate(object projectSystem)
        {
            return null;
        }

        #endregion

        #region IDisassemblerComponent members
        /// <summary>
        /// Each call adds exactly one message to the queue. That message is pInMsg itself with its
        /// body replaced.
        /// </summary>
        public void Disassemble(IPipelineContext pContext, IBaseMessage pInMsg)
        {
            Trace.WriteLine("Pipeline Disassemble Stage Enter");
            msgPart = pInMsg.BodyPart;
            Stream originalDataStream = pInMsg.BodyPart.GetOriginalDataStream();
            try
            {
                if (msgPart != null)
                {
                    if (originalDataStream != null)
                    {
                        string strInput = String.Empty;
                        // An empty string encodes to zero bytes, so the replacement MemoryStream
                        // has Length 0. The original stream's content is not read.
                        byte[] byteArray = ConvertToByteArray(strInput);
                        originalDataStream = new MemoryStream(byteArray);
                    }
                }

            }

            catch (Exception)
            {
                Trace.WriteLine("Pipeline Disassemble Stage Exception");
                throw;
            }

            // Seeking to 0 leaves a fresh MemoryStream unchanged. It matters only for an original
            // stream that reached this line unreplaced.
            originalDataStream.Seek(0, SeekOrigin.Begin);
            msgPart.Data = originalDataStream;
            IBaseMessage outMsg = pInMsg;
            outMsg.BodyPart.Data = originalDataStream;
            // Both promoted values and their namespace are fixed string literals. Nothing here is
            // taken from the message.
            outMsg.Context.Promote("MessageType", "NameSpace", "Namespace#Root");
            outMsg.Context.Promote("SchemaStrongName", "NameSpace", "SchemaAssebly full name");

            qOutputMsgs.Enqueue(outMsg);
            Trace.WriteLine("Pipeline Disassemble Stage Exit");
        }


        /// <summary>
        /// Dequeues in the order Disassemble added messages. Null tells the caller there are no
        /// more.
        /// </summary>
        public IBaseMessage GetNext(IPipelineContext pContext)
        {
            if (qOutputMsgs.Count > 0)
            {
                return (IBaseMessage)qOutputMsgs.Dequeue();
            }
            else
                return null;
        }
        #endregion

        #region Utility Functions
        private byte[] ConvertToByteArray(string strInput)
        {
            return UTF8Encoding.ASCII.GetBytes(strInput);
        }
        /// <summary>
        /// Reads Length bytes from the current position in a single Read and decodes them as ASCII.
        /// Any byte above 127 becomes '?'.
        /// </summary>
        private string ConvertToString(System.IO.Stream inStream)
        {
            byte[] byt = new byte[inStream.Length];
            inStream.Read(byt, 0, (int)inStream.Length);
            return UTF8Encoding.ASCII.GetString(byt);
        }
        /// <summary>
        /// An ArgumentException from Read is swallowed and val is returned, so Load sees null.
        /// Other exceptions are rethrown as ApplicationException with only the message text.
        /// </summary>
        private object ReadPropertyBag(IPropertyBag propertyBag, string propName)
        {
            object val = null;
            try
            {
                propertyBag.Read(propName, out val, 0);
            }
            catch (ArgumentException)
            {
                return val;
            }
            catch (Exception e)
            {
                throw new System.ApplicationException(e.Message);
            }
            return val;
        }
        #endregion
    }
}
