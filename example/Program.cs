// Plays the host's part: creates one component, Loads its configuration, runs each file through
// the component's stage as one message, prints what comes out, then Saves the configuration.
// dotnet run --project example -- <component> [Name=value ...] <file>...
using System.Text;
using Microsoft.BizTalk.Component.Interop;
using Microsoft.BizTalk.Message.Interop;

if (args.Length == 0)
{
    return Fail("usage: <component> [Name=value ...] <file>...");
}
// The component name picks both the type and its assembly. For example,
// CustomPipelineComponent.Encoder asks for CustomLibraries.CustomPipelineComponent.Encoder in
// assembly CustomLibraries.CustomPipelineComponent, and a name that doesn't resolve gives null.
Type type = Type.GetType("CustomLibraries." + args[0] + ", CustomLibraries." + args[0].Split('.')[0]);
if (type == null || !typeof(IBaseComponent).IsAssignableFrom(type))
{
    return Fail("unknown component: " + args[0]);
}
object component = Activator.CreateInstance(type);

var bag = new PropertyBag();
int i = 1;
// Arguments are read as properties up to the first one without '='. Split with a count of 2 keeps
// any later '=' in the value, so TextProperty=a=b stores a=b, and a repeated name keeps its last
// value.
for (; i < args.Length && args[i].Contains('='); i++)
{
    string[] pair = args[i].Split('=', 2);
    bag[pair[0]] = pair[1];
}
if (i == args.Length)
{
    return Fail("no file given");
}
var messages = new List<IBaseMessage>();
for (; i < args.Length; i++)
{
    try
    {
        // Every file is read before Load, so an unreadable file ends the run with exit code 2
        // before the component is configured. Exceptions other than these two are not caught.
        messages.Add(new Message(new MemoryStream(File.ReadAllBytes(args[i]))));
    }
    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
    {
        return Fail("cannot read " + args[i] + ": " + e.Message);
    }
}

var persist = (IPersistPropertyBag)component;
persist.Load(bag, 0);
var info = (IBaseComponent)component;
Console.WriteLine(info.Name + " " + info.Version);

var pContext = new PipelineContext();
IBaseMessage outMsg;
// The first interface that matches decides how messages flow. A disassembler is drained after each
// input. An assembler gets every input first, and then Assemble is called until it gives null.
switch (component)
{
    case Microsoft.BizTalk.Component.Interop.IComponent stage:
        foreach (IBaseMessage msg in messages)
        {
            Print(stage.Execute(pContext, msg));
        }
        break;
    case IDisassemblerComponent disassembler:
        foreach (IBaseMessage msg in messages)
        {
            disassembler.Disassemble(pContext, msg);
            while ((outMsg = disassembler.GetNext(pContext)) != null)
            {
                Print(outMsg);
            }
        }
        break;
    case IAssemblerComponent assembler:
        foreach (IBaseMessage msg in messages)
        {
            assembler.AddDocument(pContext, msg);
        }
        while ((outMsg = assembler.Assemble(pContext)) != null)
        {
            Print(outMsg);
        }
        break;
}

var saved = new PropertyBag();
persist.Save(saved, true, true);
Console.WriteLine("saved configuration:");
foreach (var property in saved)
{
    Console.WriteLine("  " + property.Key + "=" + property.Value);
}
return 0;

static void Print(IBaseMessage msg)
{
    Stream body = msg.BodyPart.Data;
    Console.WriteLine("message: body " + body.Length + " bytes: \"" + new StreamReader(body, Encoding.UTF8).ReadToEnd() + "\"");
    foreach (var property in (MessageContext)msg.Context)
    {
        Console.WriteLine("  " + property.Key.Name + " (" + property.Key.Namespace + ") = " + property.Value);
    }
}

static int Fail(string message)
{
    Console.Error.WriteLine(message);
    // Exit code 2 marks every early stop, as opposed to 0 after a full run.
    return 2;
}
