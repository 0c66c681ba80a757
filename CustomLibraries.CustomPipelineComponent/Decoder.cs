/*
 * Decodes an incoming message by reading its original body stream into a byte buffer and then
 * replacing the body part's data with a zero-length in-memory stream. Execute returns the same
 * message object it was given. Each call handles one message, and msgPart is the only field
 * Execute sets. Load and Save persist a single TextProperty string through the property bag.
 */
namespace CustomLibraries.CustomPipelineComponent
{
	using System;
	using System.Text;
	using System.Data;
	using System.IO;
	using System.Collections;
	using System.Runtime.InteropServices;
	using System.ComponentModel;
	using Microsoft.BizTalk.Message.Interop;
	using Microsoft.BizTalk.Component.Interop;
	
	[ComponentCategory("9d0e4103-4cce-4536-83fa-4a5040674ad6")]
    [ComponentCategory(CategoryTypes.CATID_PipelineComponent)]
    [System.Runtime.InteropServices.Guid("25984614-BCFD-4c47-82FC-4A2300B76410")]

    public class Decoder:IBaseComponent,IPersistPropertyBag,IComponentUI,Microsoft.BizTalk.Component.Interop.IComponent
    {
        
        IBaseMessagePart msgPart = null;
        private String textProperty = String.Empty;

        #region IBaseComponent Members

        public string Description
        {
            get
            {
                return "TestDecoder";
            }
        }
        public string Name
        {
            get
            {
                return "Test Decoder";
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
            classID = new Guid("25984614-BCFD-4c47-82FC-4A2300B76410");

        }

        public void InitNew()
        {

        }

        public void Load(IPropertyBag propertyBag, int errorLog)
        {
            // A property that cannot be read yields null here, so textProperty keeps its current
            // value. A non-string value would make the cast throw InvalidCastException.
            object val = this.ReadPropertyBag(propertyBag, "TextProperty");
            if ((val != null))
            {
                this.textProperty = ((string)(val));
            }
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

        #region IPersistPropertyBag members
        /// <summary>
        /// Writes under "TextProperty", the name that Load reads back.
        /// </summary>
        public void Save(IPropertyBag propertyBag, bool clearDirty, bool saveAllProperties)
        {
            object val = this.textProperty;
            propertyBag.Write("TextProperty", ref val);
        }

        #endregion

        #region IComponent members
        /// <summary>
        /// Returns pInMsg itself with its body replaced, rather than building a new message.
        /// </summary>
        public IBaseMessage Execute(IPipelineContext pContext, IBaseMessage pInMsg)
        {
            msgPart = pInMsg.BodyPart;
            Stream originalDataStream = pInMsg.BodyPart.GetOriginalDataStream();
            try
            {
                if (msgPart != null)
                {
                    if (originalDataStream != null)
                    {
                        byte[] byt = new byte[originalDataStream.Length];
                        // This Read starts at the stream's current position and asks for the full
                        // Length in one call.
                        originalDataStream.Read(byt, 0, (int)originalDataStream.Length);
                        string strInput = String.Empty;
                        // strInput is empty, so byteArray is zero bytes long and the body becomes
                        // an empty MemoryStream.
                        byte[] byteArray = ConvertToByteArray(strInput);
                        originalDataStream = new MemoryStream(byteArray);
                    }
                }

            }

            catch (Exception)
            {
                throw;
            }

            // Seeking to 0 leaves the fresh stream unchanged. It matters only if the original
            // stream arrives here unreplaced.
            originalDataStream.Seek(0, SeekOrigin.Begin);
            msgPart.Data = originalDataStream;
            IBaseMessage outMsg = pInMsg;
            // outMsg is the same object as pInMsg, so this sets the same body part that msgPart
            // points to.
            outMsg.BodyPart.Data = originalDataStream;

            return outMsg;
        }
        #endregion

        #region Utility Functions
        /// <summary>
        /// An ArgumentException from Read is swallowed and val is returned to the caller. Any other
        /// exception is rethrown as an ApplicationException holding just the message text.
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
        /// <summary>
        /// Sizes a buffer from Length, fills it with one Read from the current position, and
        /// decodes it as ASCII. UTF8Encoding.ASCII resolves to the static Encoding.ASCII, so any
        /// byte above 127 decodes as '?'.
        /// </summary>
        private string ConvertToString(System.IO.Stream inStream)
        {
            byte[] byt = new byte[inStream.Length];
            inStream.Read(byt, 0, (int)inStream.Length);
            return UTF8Encoding.ASCII.GetString(byt);
        }
        private byte[] ConvertToByteArray(string strInput)
        {
            // ASCII encoding of an empty string yields an empty array. Characters above 127 would
            // encode as '?'.
            return UTF8Encoding.ASCII.GetBytes(strInput);
        }
        #endregion
    }
}
