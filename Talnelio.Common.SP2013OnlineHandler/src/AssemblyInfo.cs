using System.Reflection;
using System.Resources;
using System.Security;


// General Information about an assembly is controlled through the following
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("Talnelio.Common.SP2013OnlineHandler")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Talnelio Inc")]
[assembly: AssemblyProduct("Talnelio.Common.SP2013OnlineHandler")]
[assembly: AssemblyCopyright("Copyright © Talnelio Inc. 2002 - 2019")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
// The assembly version has the format "{Major}.{Minor}.{Build}.{Revision}"
[assembly: AssemblyVersion("4.0.0.0")]
[assembly: AssemblyFileVersion("4.0.0.0")]
[assembly: SecurityTransparent]
[assembly: NeutralResourcesLanguage("en")]
