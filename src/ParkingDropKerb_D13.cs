/*
 * Wraps a subassembly whose logic lives in a separately compiled proxy library. On first use of
 * the class, the static constructor checks whether the proxy library next to this assembly is
 * missing or older than the template beside the running executable. If so, it fills the template's
 * placeholders and compiles the library with the C# code provider. It then loads the library,
 * looks up four methods by name and creates one proxy instance. The public instance methods invoke
 * those cached methods on that single instance, so every wrapper object shares one proxy.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Reflection;

namespace Subassembly
{
    class ParkingDropKerb_D13
    {
        /// <summary>
        /// The one proxy instance shared by every wrapper object; it is set once, by
        /// InitializeMethods.
        /// </summary>
        static object _subassemblyProxy = null;
        /// <summary>
        /// GetMethod returns null when the proxy type has no public method of that name.
        /// </summary>
        static MethodInfo _DrawMethod = null;
        static MethodInfo _GetLogicalNamesMethod = null;
        static MethodInfo _GetInputParametersMethod = null;
        static MethodInfo _GetOutputParametersMethod = null;

        /// <summary>
        /// Runs once per application domain, before the class is first used; an exception here
        /// surfaces as TypeInitializationException and leaves the class unusable.
        /// </summary>
        static ParkingDropKerb_D13()
        {
            // Try to find the proxy dll and compare its timestamp with the template.
            string assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string proxyDllPath = Path.Combine(assemblyPath, "e7599d4b20b3478d9433f600196733a0_Proxy.dll");

            string executingPath = Path.GetDirectoryName(Application.ExecutablePath);
            string proxyDllTemplatePath = Path.Combine(executingPath, "ProxyDllTemplate.tpl");

            bool needToRecompileProxy = false;
            if (!File.Exists(proxyDllPath))
                needToRecompileProxy = true;
            else
            {
                // When the library exists but the template is missing, the existing library is loaded.
                if (File.Exists(proxyDllTemplatePath))
                {
                    DateTime proxyDllTime = File.GetLastWriteTime(proxyDllPath);
                    DateTime proxyDllTemplateTime = File.GetLastWriteTime(proxyDllTemplatePath);

                    // A library written before the template's last edit is rebuilt; equal
                    // timestamps keep the existing library.
                    if (proxyDllTime < proxyDllTemplateTime)
                        needToRecompileProxy = true;
                }
            }

            if (needToRecompileProxy)
            {
                // When the library is missing, this read needs the template to exist, and
                // otherwise it throws.
                string proxyCodes = File.ReadAllText(proxyDllTemplatePath);

                // Replace works on literal text, so tokens absent from the template are left as
                // they are.
                proxyCodes = proxyCodes.Replace("%SubassemblyClassName_Proxy%", "ParkingDropKerb_D13");
                proxyCodes = proxyCodes.Replace("%XamlFileName_Proxy%", "e7599d4b20b3478d9433f600196733a0");
                proxyCodes = proxyCodes.Replace("%Version_Proxy%", "13.4.1358.0");

                //--- Select references here ---
                string referenceAssembly0 = "System.Windows.Forms.dll";
                string referenceAssembly1 = "Microsoft.CSharp.dll";
                string referenceAssembly2 = "System.dll";

                string[] refAssembliesPaths = new string[] { referenceAssembly0, referenceAssembly1, referenceAssembly2 };
                //--- Select references here ---

                if (File.Exists(proxyDllPath))
                    File.Delete(proxyDllPath);

                CompileCodes(proxyCodes, refAssembliesPaths, proxyDllPath);
            }

            InitializeMethods(proxyDllPath);
        }

        static void InitializeMethods(string dllFile)
        {
            // Any failure is rethrown with its cause, and the static constructor fails with it.
            try
            {
                Assembly subassemblyDynamicAssembly = Assembly.LoadFrom(dllFile);
                // Passing true makes GetType throw when the type is absent, rather than return
                // null.
                Type subassemblyType = subassemblyDynamicAssembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.ParkingDropKerb_D13", true);
                _DrawMethod = subassemblyType.GetMethod("Draw");
                _GetLogicalNamesMethod = subassemblyType.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = subassemblyType.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = subassemblyType.GetMethod("GetOutputParameters");

                // Requires the proxy type to have a public parameterless constructor.
                _subassemblyProxy = Activator.CreateInstance(subassemblyType);
            }
            catch (Exception e)
            {
                throw new ApplicationException("Failed to load the proxy library " + dllFile, e);
            }
        }

        static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // The third argument requests debug information, and GenerateExecutable set to false
            // produces a library at outputDLLPath.
            System.CodeDom.Compiler.CompilerParameters param = new System.CodeDom.Compiler.CompilerParameters(assembliesReferenced, outputDLLPath, true);
            param.GenerateExecutable = false;

            using (Microsoft.CSharp.CSharpCodeProvider provider = new Microsoft.CSharp.CSharpCodeProvider())
            {
                System.CodeDom.Compiler.CompilerResults results = provider.CompileAssemblyFromSource(param, new string[] { sourceCodes });
                if (results.Errors.HasErrors)
                {
                    // The message lists every entry of the error collection, one per line;
                    // warnings alone do not raise this.
                    throw new ApplicationException("Failed to compile assembly from source!" + string.Join(Environment.NewLine, System.Linq.Enumerable.Cast<System.CodeDom.Compiler.CompilerError>(results.Errors)));
                }
            }
        }

        public void Draw()
        {
            // Passing null supplies no arguments; exceptions from the proxy arrive wrapped in
            // TargetInvocationException, and all four wrappers discard any return value.
            _DrawMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetLogicalNames()
        {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetOutputParameters()
        {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetInputParameters()
        {
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
        }
    }
}
