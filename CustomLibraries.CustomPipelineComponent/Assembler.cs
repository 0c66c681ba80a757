/*
 * Assembles outgoing messages by giving each one an empty body and queueing it for later pickup.
 * AddDocument takes an incoming message, swaps its body part's data for an in-memory stream built
 * from an empty string, promotes MessageType and SchemaStrongName with fixed literal values, and
 * enqueues the message. Assemble then hands queued messages back one per call, in the order they
 * were added, and returns null once the queue is empty. The queue and msgPart are instance state
 * shared by those two calls. TextProperty is the only design-time setting: Load reads it and Save
 * writes it.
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

    public class Assembler: Microsoft.BizTalk.Component.Interop.IBaseComponent, Microsoft.BizTalk.Component.Interop.IPersistPropertyBag, Microsoft.BizTalk.Component.Interop.IComponentUI, Microsoft.BizTalk.Component.Interop.IAssemblerComponent
    {
        //Message Part
        IBaseMessagePart msgPart = null;
        /// <summary>
        /// First-in first-out buffer between AddDocument, which enqueues, and Assemble, which
        /// dequeues. It lives as long as the component instance, so messages added in one call stay
        /// queued until Assemble drains them.
        /// </summary>
        System.Collections.Queue qOutputMsgs = new System.Collections.Queue();
        private String textProperty = String.Empty;

        #region IBaseComponent Members
        public string Description
        {
            get
            {
                return "TestAssembler";

            }
        }

        public string Name
        {
            get
            {
                return "Test Assembler";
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
            // A missing property comes back as null and leaves textProperty at its current value.
            // A non-string value would make the cast below throw InvalidCastException.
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
            get { return System.IntPtr.Zero; }

        }

        public IEnumerator Validate(object projectSystem)
        {
            return null;
        }

        #endregion

        #region IAssembler members

        public void AddDocument(IPipelineContext pContext, IBaseMessage pInMsg)
        {
            Trace.WriteLine("Pipeline Assemble Stage Enter");
            // Both msgPart.Data and outMsg.BodyPart.Data later receive the same replacement
            // stream.
            msgPart = pInMsg.BodyPart;
            Stream originalDataStream = pInMsg.BodyPart.GetOriginalDataStream();
            try
            {
                if (msgPart != null)
                {
                    if (originalDataStream != null)
                    {
                        string strInput = String.Empty;
                        // strInput is empty, so byteArray has length 0 and the new MemoryStream
                        // carries no bytes. The original stream's content is not read.
                        byte[] byteArray = ConvertToByteArray(strInput);
                        originalDataStream = new MemoryStream(byteArray);
                    }
                }
            }
            catch (Exception) //We should not wrap exceptions in a ApplicationException.  You will lose the stack trace information
            {
                Trace.WriteLine("Pipeline Assemble Stage Exception");
                throw;
            }
            // Rewinding to position 0 leaves a fresh MemoryStream unchanged. It matters only when
            // the original stream reaches this line unreplaced.
            originalDataStream.Seek(0, SeekOrigin.Begin);
            msgPart.Data = originalDataStream;
            IBaseMessage outMsg = pInMsg;
            outMsg.BodyPart.Data = originalDataStream;
            // Both promotions write fixed literal values into the system-properties namespace.
            // Neither value is derived from the message content.
            outMsg.Context.Promote("MessageType", "http://schemas.microsoft.com/BizTalk/2003/system-properties", "Namespace#Root");
            outMsg.Context.Promote("SchemaStrongName", "http://schemas.microsoft.com/BizTalk/2003/system-properties", "SchemaAssebly full name");
            // Because outMsg is pInMsg, the queue holds the caller's own message object, not a
            // copy.
            qOutputMsgs.Enqueue(outMsg);
        }

        /// <summary>
        /// Returns one queued message per call, first in first out. Null signals that no messages
        /// are left.
        /// </summary>
        public IBaseMessage Assemble(IPipelineContext pContext)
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
        /// An ArgumentException from Read is swallowed and val is returned, so a property that
        /// cannot be read yields null to Load. Any other exception is rethrown as an
        /// ApplicationException that carries only the original message text.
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
