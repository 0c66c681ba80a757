using System;
using System.Collections;
using System.ComponentModel;
using System.IO; 
using System.Resources;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.BizTalk.Message.Interop; 
using Microsoft.BizTalk.Component.Interop;
                                                               
namespace CustomLibraries.CustomPipelineDisassembler
{    
    /// <summary>
    /// COM registration and pipeline configuration identify the component by this GUID, so it must
    /// stay stable once deployed.
    /// </summary>
    [System.Runtime.InteropServices.Guid("25984614-BCFD-4c47-82FC-4A2300B76438")]
    [Microsoft.BizTalk.Component.Interop.ComponentCategory
        (Microsoft.BizTalk.Component.Interop.CategoryTypes.CATID_DisassemblingParser)] 
    [Microsoft.BizTalk.Component.Interop.ComponentCategory
        (Microsoft.BizTalk.Component.Interop.CategoryTypes.CATID_PipelineComponent)]
    //The IDisassemblerComponent implementation is being explained here, as that is core 
    //essence of this pipeline component. 
    public class Disassembler :IBaseComponent,IPersistPropertyBag,IComponentUI,IDisassemblerComponent
    {

        private IBaseMessagePart msgPart;
        /// <summary>
        /// Messages stay queued per component instance after Disassemble returns, in the order they
        /// were enqueued.
        /// </summary>
        System.Collections.Queue qOutputMsgs = new Queue();

        public Disassembler()
        {                  
        }

        #region IDisassemblerComponent implementation
        /// <summary>
        /// Disassemble method is being called by Pipeline run time. It replaces the body of the
        /// incoming message, promotes the routing properties and queues the message.
        /// </summary>
        /// <param name="pContext"></param>
        /// <param name="pInMsg"></param>
        public void Disassemble(IPipelineContext pContext,IBaseMessage pInMsg)
        {
            System.Diagnostics.Trace.WriteLine("Pipeline Disassemble Stage Enter");

            //first need to access the body part of message that needs to divided.
            msgPart = pInMsg.BodyPart; 

            System.IO.Stream strmOrignalData = pInMsg.BodyPart.GetOriginalDataStream();

            try 
            { 
                if(null != msgPart)
                {
                    if(null != strmOrignalData)
                    {
                        String strOutput = String.Empty;     

                        // The input string is always empty, so this yields a zero-byte array and
                        // the new body stream has length 0.
                        byte[] aryOriginalData =ConvertToByteArray(strOutput);

                        // Set the stream of original message body part as Memory Buffer.
                        strmOrignalData = new System.IO.MemoryStream(aryOriginalData);
                    }
                }
            }
            catch(Exception)
            {
                System.Diagnostics.Trace.WriteLine("Pipeline Disassemble Stage Exception");
                // A bare throw rethrows with the original stack trace kept, after the exit path
                // has been traced.
                throw;
            }

            // Reset cursor Else BizTalk server throws exception in Pipeline if stream position i.e not zero;
            strmOrignalData.Seek(0,System.IO.SeekOrigin.Begin);     

            // Set the data in the original message to the memory buffer.
            msgPart.Data = strmOrignalData;

            // This copies the reference, not the message, so every change below also alters the
            // incoming message.
            IBaseMessage outMsg = pInMsg;

            //point message body to the new data stream
            outMsg.BodyPart.Data = strmOrignalData;                        

            // Set the message type and schemastrongname context property in the out bound disassembled message.
            outMsg.Context.Promote("MessageType","NameSpace",@"Namespace#Root");
            // Both promoted values are fixed literals, so every message this component emits
            // carries the same message type and schema name.
            outMsg.Context.Promote("SchemaStrongName","NameSpace","SchemaAssebly full name");

            // Enqueue the message to enumerate.
            qOutputMsgs.Enqueue(outMsg);

            System.Diagnostics.Trace.WriteLine("Pipeline Disassemble Stage Exit");
            return;                                      
        }

        public IBaseMessage GetNext(IPipelineContext pContext)
        {
            // The oldest queued message for each call; null once the queue is empty.
            return qOutputMsgs.Count > 0 ? (IBaseMessage)qOutputMsgs.Dequeue() : null;
        }
        #endregion

        #region Utility Methods
        // Converts string to byte array with ASCII encoding
        private byte[] ConvertToByteArray(string strInput)
        {
            // In ASCII encoding, characters outside 0 to 127 become '?' bytes. For example, "é"
            // gives one byte, 63.
            return System.Text.Encoding.ASCII.GetBytes(strInput);        
        }        
        
        // Converts stream to string with ASCII encoding
        private string ConvertToString(System.IO.Stream inStream)
        {

            // The length is cast to int, so this only holds for streams shorter than int.MaxValue
            // bytes. Reading starts at the stream's current position.
            int iStreamLen = (int)inStream.Length;

            byte[] byteArrayX = new byte[inStream.Length];

            inStream.Read(byteArrayX, 0, iStreamLen);

            // In ASCII decoding, any byte above 127 comes out as '?', so non-ASCII content does
            // not survive the round trip.
            return System.Text.ASCIIEncoding.ASCII.GetString(byteArrayX);
        }
        #endregion

        #region IBasic Component and Persistence implementation
        public string Description { get{ return "TestDisassembler";}}
        public string Name       {get{return "Test Disassembler";}}
        public string Version   {get{return "1.0.0.0";}}
        public void GetClassID(out Guid classID){classID = new Guid("25984614-BCFD-4c47-82FC-4A2300B76438");}
        public void InitNew(){}
        public void Load(IPropertyBag propertyBag,int errorLog){}
        public void Save(IPropertyBag propertyBag,bool clearDirty,bool saveAllProperties){}
        public IntPtr Icon {get{return System.IntPtr.Zero;}}
        public System.Collections.IEnumerator Validate(object projectSystem) {return null;}
        #endregion        

        #region Utility Methods for IPersistPropertybag
        // Helper method for reading property bag & encapsulating bag read logic to handle exceptions  
        private object ReadPropertyBag(IPropertyBag propertyBag, string propName)
        {
            // This stays null when the bag has no value or rejects the name with an
            // ArgumentException.
            object val = null;

            try
            {
                propertyBag.Read( propName,out val, 0);
            }
            catch(ArgumentException)
            {
                // the exception is eaten up by design as this method is supposed to be no-op if wrong property
                // name is passed-in; 
                return val;
            }
                // for all other exceptions just throw. Caller need to decide how to handle it.
            catch(Exception e )
            {
                // Only the message text is carried over, so the original exception type and stack
                // trace are lost to the caller.
                throw new System.ApplicationException(e.Message);
            }

            return val;
        }

        #endregion
    }
}
