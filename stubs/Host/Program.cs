// Stand-in for the CAD host program: loads a subassembly's assembly by path, creates its class by
// full name and calls it as the host does.
using System.Reflection;

class Program
{
    static void Main(string[] args)
    {
        object subassembly = Assembly.LoadFrom(args[0]).CreateInstance(args[1]);
        foreach (string method in new string[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
            subassembly.GetType().GetMethod(method).Invoke(subassembly, null);
    }
}
