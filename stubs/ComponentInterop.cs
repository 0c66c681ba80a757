// Stand-in for the pipeline host's component interop types: only the members that the components
// call, and the plain property bag and pipeline context that the host hands in.
namespace Microsoft.BizTalk.Component.Interop
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Microsoft.BizTalk.Message.Interop;

    public interface IBaseComponent
    {
        string Description { get; }
        string Name { get; }
        string Version { get; }
    }

    public interface IPersistPropertyBag
    {
        void GetClassID(out Guid classID);
        void InitNew();
        void Load(IPropertyBag propertyBag, int errorLog);
        void Save(IPropertyBag propertyBag, bool clearDirty, bool saveAllProperties);
    }

    public interface IPropertyBag
    {
        void Read(string propName, out object value, int errorLog);
        void Write(string propName, ref object value);
    }

    public interface IComponentUI
    {
        IntPtr Icon { get; }
        IEnumerator Validate(object projectSystem);
    }

    public interface IComponent
    {
        IBaseMessage Execute(IPipelineContext pContext, IBaseMessage pInMsg);
    }

    public interface IAssemblerComponent
    {
        void AddDocument(IPipelineContext pContext, IBaseMessage pInMsg);
        IBaseMessage Assemble(IPipelineContext pContext);
    }

    public interface IDisassemblerComponent
    {
        void Disassemble(IPipelineContext pContext, IBaseMessage pInMsg);
        IBaseMessage GetNext(IPipelineContext pContext);
    }

    public interface IPipelineContext
    {
    }

    /// <summary>
    /// Names a category of the host's that the component belongs to; the host reads it off the class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ComponentCategoryAttribute : Attribute
    {
        public ComponentCategoryAttribute(string categoryId)
        {
        }
    }

    public static class CategoryTypes
    {
        public const string CATID_PipelineComponent = "9d0e4100-4cce-4536-83fa-4a5040674ad6";
        public const string CATID_DisassemblingParser = "9d0e4105-4cce-4536-83fa-4a5040674ad6";
    }

    /// <summary>
    /// Keeps named values; Read of a name that it doesn't hold throws ArgumentException.
    /// </summary>
    public class PropertyBag : Dictionary<string, object>, IPropertyBag
    {
        public void Read(string propName, out object value, int errorLog)
        {
            if (!TryGetValue(propName, out value))
            {
                throw new ArgumentException("No property " + propName, nameof(propName));
            }
        }

        public void Write(string propName, ref object value)
        {
            this[propName] = value;
        }
    }

    public class PipelineContext : IPipelineContext
    {
    }
}
