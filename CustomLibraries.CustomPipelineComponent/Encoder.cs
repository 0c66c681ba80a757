/*
 * Encodes an outgoing message by replacing its body part's data with a zero-length in-memory
 * stream and returning the same message object. The component keeps no settings: Load and Save
 * have empty bodies, so nothing is read from or written to the property bag.
 */
namespace CustomLibraries.CustomPipelineComponent
{
	using System;
	using System.Text;
	using System.IO;
	using System.Collections;
	using System.Runtime.InteropServices;
	using System.ComponentModel;
	using Microsoft.BizTalk.Message.Interop;
	using Microsoft.BizTalk.Component.Interop;
	
	[ComponentCategory(CategoryTypes.CATID_PipelineComponent)]
	[ComponentCategory("9d0e4108-4cce-4536-83fa-4a5040674ad6")]
    [System.Runtime.InteropServices.Guid("25984614-BCFD-4c47-82FC-4A2300B76411")]
	
	public class Encoder:IBaseComponent,IPersistPropertyBag,IComponentUI,Microsoft.BizTalk.Component.Interop.IComponent
	{
		//Message Part
		IBaseMessagePart msgPart = null;

		#region IBaseComponent Members

		public string Description
		{
			get
			{
				return "TestEncoder";
			}
		}
		public string Name
		{
			get
			{
				return "Test Encoder";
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
			classID = new Guid("25984614-BCFD-4c47-82FC-4A2300B76411");
		
		}

		public void InitNew()
		{
		
		}

		/// <summary>
		/// Nothing is read here, so any property-bag entries configured for this component have no
		/// effect.
		/// </summary>
		public void Load(IPropertyBag propertyBag, int errorLog)
		{
		}
		#endregion

		#region IPersistPropertyBag members
		public void Save(IPropertyBag propertyBag, bool clearDirty, bool saveAllProperties)
		{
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

		#region IComponent members
		/// <summary>
		/// Returns pInMsg itself rather than a new message. msgPart and outMsg.BodyPart both
		/// receive the same empty stream.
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
						// A zero-length array gives a MemoryStream with Length 0, so later stages
						// see an empty body.
						byte[] byt = new byte[0];
						originalDataStream = new MemoryStream(byt);
					}
				}

			}

			catch (Exception)
			{
				throw;
			}

			// Seeking to 0 leaves the fresh stream unchanged. It matters only when the original
			// stream reaches this line unreplaced.
			originalDataStream.Seek(0, SeekOrigin.Begin);
			msgPart.Data = originalDataStream;
			IBaseMessage outMsg = pInMsg;
			outMsg.BodyPart.Data = originalDataStream;

			return outMsg;
		}
		#endregion
	}
}
