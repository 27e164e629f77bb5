// Stand-in for the CAD host's proxy template: each call prints its name and the substituted names.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    public class %SubassemblyClassName_Proxy%
    {
        static void Print(string call)
        {
            Console.WriteLine("%SubassemblyClassName_Proxy% %Version_Proxy% (%XamlFileName_Proxy%): " + call);
        }

        public void GetLogicalNames() { Print("GetLogicalNames"); }
        public void GetInputParameters() { Print("GetInputParameters"); }
        public void GetOutputParameters() { Print("GetOutputParameters"); }
        public void Draw() { Print("Draw"); }
    }
}
