/*
 * Checks, without any message, the members that a host calls on a component first: its names and
 * version, its designer members, its class ID, and how its TextProperty survives Load and Save.
 * Each check builds a fresh instance by reflection from the type it is given, so one theory covers
 * several components. LoadAndSave lets the saved bag of one instance be fed into another to show a
 * round trip.
 */
using CustomLibraries.CustomPipelineComponent;
using Microsoft.BizTalk.Component.Interop;
using Xunit;

namespace CustomLibraries.Tests
{
    /// <summary>
    /// The members that the host's designer and runtime call before any message.
    /// </summary>
    public class HostFacingTests
    {
        static object Create(Type type)
        {
            return Activator.CreateInstance(type);
        }

        /// <summary>
        /// A new instance per call means nothing carries over between Load and Save except what the
        /// bag holds.
        /// </summary>
        static PropertyBag LoadAndSave(Type type, PropertyBag bag)
        {
            var component = (IPersistPropertyBag)Create(type);
            component.Load(bag, 0);
            var saved = new PropertyBag();
            component.Save(saved, true, true);
            return saved;
        }

        [Theory]
        [InlineData(typeof(Assembler))]
        [InlineData(typeof(Decoder))]
        [InlineData(typeof(Disassembler))]
        [InlineData(typeof(Encoder))]
        [InlineData(typeof(CustomPipelineDisassembler.Disassembler))]
        public void DesignerAndPersistenceMembersAnswer(Type type)
        {
            object component = Create(type);
            var info = (IBaseComponent)component;
            // Name has a space after Test and Description has none, so for Encoder they read Test
            // Encoder and TestEncoder.
            Assert.Equal("Test " + type.Name, info.Name);
            Assert.Equal("Test" + type.Name, info.Description);
            Assert.Equal("1.0.0.0", info.Version);
            var ui = (IComponentUI)component;
            Assert.Equal(IntPtr.Zero, ui.Icon);
            Assert.Null(ui.Validate(null));

            var persist = (IPersistPropertyBag)component;
            persist.InitNew();
            persist.GetClassID(out Guid classID);
            // The class ID handed out must be the type's own GUID.
            Assert.Equal(type.GUID, classID);
        }

        [Theory]
        [InlineData(typeof(Encoder))]
        [InlineData(typeof(CustomPipelineDisassembler.Disassembler))]
        public void ComponentsWithoutPropertyKeepNothing(Type type)
        {
            Assert.Empty(LoadAndSave(type, new PropertyBag { ["TextProperty"] = "some value" }));
        }

        [Theory]
        [InlineData(typeof(Assembler))]
        [InlineData(typeof(Decoder))]
        [InlineData(typeof(Disassembler))]
        public void TextPropertyIsLoadedSavedAndLoadedAgain(Type type)
        {
            PropertyBag saved = LoadAndSave(type, new PropertyBag { ["TextProperty"] = "some value" });
            Assert.Equal("some value", saved["TextProperty"]);
            Assert.Equal("some value", LoadAndSave(type, saved)["TextProperty"]);

            // The empty bag's Read throws ArgumentException for the missing name, yet the
            // component still saves TextProperty as an empty string.
            Assert.Equal("", LoadAndSave(type, new PropertyBag())["TextProperty"]);
        }

        [Theory]
        [InlineData(typeof(Assembler))]
        [InlineData(typeof(Decoder))]
        [InlineData(typeof(Disassembler))]
        public void AnyOtherReadFailureComesOutAsApplicationException(Type type)
        {
            var component = (IPersistPropertyBag)Create(type);
            // A failure from Read other than a missing name comes out as ApplicationException,
            // carrying the message of the InvalidOperationException thrown by the bag.
            var e = Assert.Throws<ApplicationException>(() => component.Load(new UnreadableBag(), 0));
            Assert.Equal("bag unreadable", e.Message);
        }

        /// <summary>
        /// Throws for every name, so Load fails on its first Read.
        /// </summary>
        class UnreadableBag : IPropertyBag
        {
            public void Read(string propName, out object value, int errorLog)
            {
                throw new InvalidOperationException("bag unreadable");
            }

            public void Write(string propName, ref object value)
            {
            }
        }
    }
}
