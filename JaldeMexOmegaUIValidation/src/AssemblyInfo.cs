using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Resources;

[assembly: AssemblyTitle("JaldeMex.eConfigure.UI.Validation")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyProduct("JaldeMex.eConfigure.UI.Validation")]
[assembly: AssemblyCopyright("Copyright ©  2019")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
[assembly: ComVisible(false)]
[assembly: Guid("bf6f3533-e1cd-4cbd-8015-fd88d338a646")]
[assembly: AssemblyFileVersion("1.8.0.11")]
[assembly: NeutralResourcesLanguage("en")]
[assembly: AssemblyVersion("1.8.0.11")]
